// Stand-in for ex2D's exUtils.SpriteKit namespace: imported by MenuState2, nothing in it is used.
namespace exUtils.SpriteKit {
	internal static class SpriteKit {
	}
}
