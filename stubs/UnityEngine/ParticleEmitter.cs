// Stand-in for the Unity engine's legacy ParticleEmitter: counts what it is asked to emit; no particles are drawn.
namespace UnityEngine {
	public class ParticleEmitter : Component {
		public int particleCount;

		public void Emit() { particleCount++; }
	}
}
