// Stand-in for the Unity engine's Behaviour: a component that can be enabled and disabled (OnEnable/OnDisable for scripts).
namespace UnityEngine {
	public class Behaviour : Component {
		[SerializeField] bool m_enabled = true;

		public bool enabled {
			get { return m_enabled; }
			set {
				m_enabled = value;
				if (this is MonoBehaviour) {
					Engine.SyncEnabled((MonoBehaviour)this);
				}
			}
		}
	}
}
