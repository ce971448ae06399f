// Replacement of UnityHTTP's HTTP.JsonSerializer: JSON to Hashtable/ArrayList/int/long/double/bool/string/null and back, through Newtonsoft.Json.
using System.Collections;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

namespace HTTP {
	public static class JsonSerializer {
		// null when the text is not JSON (as UnityHTTP does).
		public static object Decode(string _json) {
			try {
				JsonTextReader reader = new JsonTextReader(new StringReader(_json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
				if (!reader.Read())
					return null;
				object value = Read(reader);
				return reader.Read() ? null : value;
			} catch (JsonException) {
				return null;
			}
		}

		private static object Read(JsonTextReader _reader) {
			switch (_reader.TokenType) {
				case JsonToken.StartObject:
					Hashtable table = new Hashtable();
					while (_reader.Read() && _reader.TokenType == JsonToken.PropertyName) {
						string key = (string)_reader.Value;
						_reader.Read();
						table[key] = Read(_reader);
					}
					return table;
				case JsonToken.StartArray:
					ArrayList list = new ArrayList();
					while (_reader.Read() && _reader.TokenType != JsonToken.EndArray)
						list.Add(Read(_reader));
					return list;
				case JsonToken.Integer:
					if (_reader.Value is long) {
						long l = (long)_reader.Value;
						return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
					}
					return (double)(BigInteger)_reader.Value;
				case JsonToken.Float:
				case JsonToken.String:
				case JsonToken.Boolean:
				case JsonToken.Null:
					return _reader.Value;
				default:
					throw new JsonReaderException("unexpected " + _reader.TokenType);
			}
		}

		public static string Encode(object _value) {
			return JsonConvert.SerializeObject(_value);
		}
	}
}
