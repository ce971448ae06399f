// Stand-in for the Unity engine's legacy Animation: keeps which clip plays; nothing moves.
namespace UnityEngine {
	public class Animation : Behaviour {
		public string clipName;

		public bool Play(string _animation) {
			clipName = _animation;
			return true;
		}

		public void Stop() { }
	}
}
