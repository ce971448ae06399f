// Stand-in for the Unity engine's ParticleSystem: keeps whether it plays and emits; no particles are drawn.
namespace UnityEngine {
	public class ParticleSystem : Component {
		public bool enableEmission = true;

		bool playing;

		public bool isPlaying { get { return playing; } }

		public void Play() { Play(true); }

		public void Play(bool _withChildren) {
			playing = true;
			if (_withChildren) {
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) {
					p.playing = true;
				}
			}
		}

		public void Stop(bool _withChildren) {
			playing = false;
			if (_withChildren) {
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) {
					p.playing = false;
				}
			}
		}
	}
}
