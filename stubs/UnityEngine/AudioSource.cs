// Stand-in for the Unity engine's AudioSource: keeps its settings and whether it plays (a clip plays for its length unless it loops); no sound comes out.
namespace UnityEngine {
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float volume = 1f;
		public float pitch = 1f;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

		bool playing;
		float startedAt;

		public bool isPlaying {
			get { return playing && clip != null && (loop || Time.realtimeSinceStartup - startedAt < clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f)); }
		}

		public void Play() {
			playing = true;
			startedAt = Time.realtimeSinceStartup;
		}

		public void Stop() { playing = false; }

		/// <summary>
		/// Plays nothing, while Unity's PlayOneShot plays the clip once.
		/// </summary>
		public void PlayOneShot(AudioClip _clip) { }

		public void PlayOneShot(AudioClip _clip, float _volumeScale) { }
	}
}
