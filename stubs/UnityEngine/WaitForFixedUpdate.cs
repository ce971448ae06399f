// Stand-in for the Unity engine's WaitForFixedUpdate: a coroutine resumes after the next fixed (physics) step.
namespace UnityEngine {
	public sealed class WaitForFixedUpdate : YieldInstruction {
	}
}
