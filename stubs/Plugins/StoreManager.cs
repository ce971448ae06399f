// Stand-in for the app store (in-app purchases): no prices are available and every purchase answers unpaid,
// unless a test's own call GrantNextPurchase() makes the next one succeed. Answers arrive on the next frame.
using System;
using UnityEngine;

public static class StoreManager {
	private static bool grantNextPurchase;

	// Test hook only: the next PurchaseProduct succeeds.
	public static void GrantNextPurchase() {
		grantNextPurchase = true;
	}

	public static void Initialize(Action _onSuccess, Action<string> _onFail) {
		ServiceRunner.NextFrame(_onSuccess);
	}

	public static void GetProductInfo(string _id, Action<string, IStore.PublicProductInfo> _onSuccess, Action<string, string> _onFail) {
		ServiceRunner.NextFrame(() => _onFail(_id, "prices are not available here"));
	}

	public static void PurchaseProduct(string _id, Action<string> _onSuccess, Action<string> _onFail) {
		bool granted = grantNextPurchase;
		grantNextPurchase = false;
		Debug.Log("Store: purchase of " + _id + (granted ? " granted by the test" : " not available: unpaid"));
		ServiceRunner.NextFrame(() => {
			if (granted)
				_onSuccess(_id);
			else
				_onFail("purchase not available: unpaid");
		});
	}
}
