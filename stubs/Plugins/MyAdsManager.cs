// Stand-in for the ads wrapper: no ad is shown here; requests are counted and logged.
using UnityEngine;

public class MyAdsManager : MonoBehaviour {
	private static MyAdsManager instance;

	public int adsRequested;

	public static MyAdsManager Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("MyAdsManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<MyAdsManager>();
			}
			return instance;
		}
	}

	void Awake() {
		instance = this;
	}

	public void ShowAds(eMyAdsTypes _type) {
		adsRequested++;
		Debug.Log("Ads: no ad shown (" + _type + ")");
	}
}
