// Stand-in for Prime31's JSON helpers: prettyPrint indents with tabs and toJson writes through Newtonsoft.Json; P31.Json is only named by a using.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prime31 {
	public static class JsonFormatter {
		public static string prettyPrint(string input) {
			JToken token;
			try {
				token = JToken.Parse(input);
			} catch (JsonException) {
				return input;
			}
			using (var text = new StringWriter()) {
				using (var writer = new JsonTextWriter(text) { Formatting = Formatting.Indented, IndentChar = '\t', Indentation = 1 }) {
					token.WriteTo(writer);
				}
				return text.ToString();
			}
		}
	}

	public static class JsonExtensions {
		public static string toJson(this System.Collections.IDictionary obj) {
			return JsonConvert.SerializeObject(obj);
		}
	}
}

namespace P31.Json {
}
