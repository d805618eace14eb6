// Stand-in for the Facebook SDK's MiniJSON: reads and writes JSON through Newtonsoft.Json, giving dictionaries, lists, long, double, bool and string as MiniJSON does.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON {
	public static class Json {
		public static object Deserialize(string json) {
			if (json == null) {
				return null;
			}
			try {
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None }) {
					return ToObject(JToken.ReadFrom(reader));
				}
			} catch (JsonException) {
				return null;
			}
		}

		public static string Serialize(object obj) {
			return JsonConvert.SerializeObject(obj);
		}

		private static object ToObject(JToken token) {
			switch (token.Type) {
			case JTokenType.Object:
				var dictionary = new Dictionary<string, object>();
				foreach (var property in ((JObject)token).Properties()) {
					dictionary[property.Name] = ToObject(property.Value);
				}
				return dictionary;
			case JTokenType.Array:
				return token.Select(ToObject).ToList();
			case JTokenType.Integer:
				var value = ((JValue)token).Value;
				return value is long ? value : (object)(double)token;
			case JTokenType.Float:
				return token.Value<double>();
			case JTokenType.Boolean:
				return token.Value<bool>();
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return (string)token;
			}
		}
	}
}
