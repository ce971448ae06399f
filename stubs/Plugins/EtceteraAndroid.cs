// Stand-in for Prime31's Etcetera (Android native dialogs and gallery): the review prompt is only logged; images are copied into <data folder>/gallery.
using System.IO;
using UnityEngine;

public static class EtceteraAndroid {
	public static void askForReview(int _launchesUntilPrompt, int _hoursUntilFirstPrompt, int _hoursBetweenPrompts, string _title, string _message, bool _showNeverAgain) {
		Debug.Log("Etcetera: review prompt not shown here: " + _title + " - " + _message);
	}

	public static bool saveImageToGallery(string _path, string _title) {
		if (!File.Exists(_path))
			return false;
		string gallery = Path.Combine(Application.persistentDataPath, "gallery");
		Directory.CreateDirectory(gallery);
		File.Copy(_path, Path.Combine(gallery, _title), true);
		return true;
	}
}
