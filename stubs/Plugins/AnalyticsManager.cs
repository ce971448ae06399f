// Stand-in for the analytics service: events are written to the log.
using UnityEngine;

public static class AnalyticsManager {
	public static void LogEvent(string _event) {
		Debug.Log("Analytics: " + _event);
	}
}
