// Stand-in for the Unity engine's Debug: messages go to the console (standard error) with their kind; lines drawn for the editor are ignored.
using System;

namespace UnityEngine {
	public static class Debug {
		public static bool isDebugBuild = Environment.GetEnvironmentVariable("TRN2_DEBUG_BUILD") == "1";

		public static void Log(object _message) { Write("Log", _message); }
		public static void LogWarning(object _message) { Write("Warning", _message); }
		public static void LogError(object _message) { Write("Error", _message); }

		public static void LogException(Exception _exception) {
			Engine.exceptions.Add(_exception);
			Write("Exception", _exception);
		}

		public static void DrawLine(Vector3 _start, Vector3 _end, Color _color) { }

		static void Write(string _kind, object _message) { Console.Error.WriteLine("[" + _kind + "] " + _message); }
	}
}
