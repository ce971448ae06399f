// Stand-in for ex2D's exSprite: keeps the atlas and the element index it shows (blank placeholder art, nothing drawn).
public class exSprite : exSpriteBase {
	public exAtlas atlas;
	public int index;
	public bool useTextureOffset = true;

	public void SetSprite(exAtlas _atlas, int _index, bool _useTextureOffset = true) {
		atlas = _atlas;
		index = _index;
		useTextureOffset = _useTextureOffset;
	}
}
