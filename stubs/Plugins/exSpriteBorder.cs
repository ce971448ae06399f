// Stand-in for ex2D's exSpriteBorder: a nine-sliced sprite that keeps its width and height (blank placeholder art, nothing drawn).
public class exSpriteBorder : exSpriteBase {
	public float width = 100;
	public float height = 100;
}
