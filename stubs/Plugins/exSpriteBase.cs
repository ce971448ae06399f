// Stand-in for ex2D's exSpriteBase: the colour shared by sprites and bordered sprites (blank placeholder art, nothing drawn).
using UnityEngine;

public class exSpriteBase : MonoBehaviour {
	public Color color = Color.white;
}
