// Replacement of JsonFx's JsonFx.Json.JsonReader: reads JSON into the game's classes (public fields, enums as numbers or names) through Newtonsoft.Json.
using Newtonsoft.Json;

namespace JsonFx.Json {
	public static class JsonReader {
		public static T Deserialize<T>(string _json) {
			return JsonConvert.DeserializeObject<T>(_json);
		}
	}
}
