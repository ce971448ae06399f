using UnityEngine;
using System;

public static class SceneLoader {
	public static void LoadScene(string _name) {
		LoadScene(_name, false, null);
	}

	// _showLoading puts up the loading pop-up while the scene loads; _onLoaded runs once the load is asked for.
	public static void LoadScene(string _name, bool _showLoading, Action _onLoaded) {
		if (_showLoading) {
			TRN2Utils.ShowLoadingPopUp("Loading...");
		}
		// A scene left from a pause (retry, exit) starts with the clock running again.
		Time.timeScale = 1f;
		Application.LoadLevel(_name);
		if (_onLoaded != null) {
			_onLoaded();
		}
	}
}
