// Stand-in for the Fyber SDK's FyberPlugin namespace: imported by the game, nothing in it is used.
namespace FyberPlugin {
	internal static class Fyber {
	}
}
