// Replacement of GoKit's (prime31) update loop: a hidden object living across scenes that advances every live tween each frame.
using System.Collections.Generic;
using UnityEngine;

public class GoKitRunner : MonoBehaviour {
	private static GoKitRunner instance;

	private List<AbstractGoTween> tweens = new List<AbstractGoTween>();

	public static void Add(AbstractGoTween _tween) {
		if (instance == null) {
			GameObject go = new GameObject("GoKitRunner");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<GoKitRunner>();
		}
		if (!instance.tweens.Contains(_tween))
			instance.tweens.Add(_tween);
	}

	public static void Remove(AbstractGoTween _tween) {
		if (instance != null)
			instance.tweens.Remove(_tween);
	}

	void Update() {
		foreach (AbstractGoTween tween in tweens.ToArray()) {
			float dt = tween.updateType == GoUpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
			if (tween.update(dt) && (tween.isDone || tween.isDestroyed))
				tweens.Remove(tween);
		}
	}
}
