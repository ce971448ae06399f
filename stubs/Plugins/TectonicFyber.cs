// Stand-in for the com.tectonic.fyber namespace (Fyber bridge): imported by Rankings, nothing in it is used.
namespace com.tectonic.fyber {
	internal static class FyberBridge {
	}
}
