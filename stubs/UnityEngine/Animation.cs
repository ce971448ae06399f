// Stand-in for the Unity engine's legacy Animation: keeps which clip plays; nothing moves.
namespace UnityEngine {
	public class Animation : Behaviour {
		public string clipName;

		bool playing;

		public bool isPlaying { get { return playing; } }

		public bool Play() {
			playing = true;
			return true;
		}

		public bool Play(string _animation) {
			clipName = _animation;
			playing = true;
			return true;
		}

		public bool IsPlaying(string _name) { return playing && clipName == _name; }

		public void Stop() { playing = false; }
	}
}
