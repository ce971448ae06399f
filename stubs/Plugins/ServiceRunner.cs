// Stand-in for the asynchronous answers of native services (store, Facebook, ads, remote configuration): a hidden object living across scenes that delivers each answer on the next frame.
using System;
using System.Collections;
using UnityEngine;

public class ServiceRunner : MonoBehaviour {
	private static ServiceRunner instance;

	public static void NextFrame(Action _answer) {
		if (instance == null) {
			GameObject go = new GameObject("ServiceRunner");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<ServiceRunner>();
		}
		instance.StartCoroutine(Answer(_answer));
	}

	private static IEnumerator Answer(Action _answer) {
		yield return null;
		_answer();
	}
}
