/*
 * Serializes a string-keyed dictionary to JSON text with Json.NET's default settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Rebar.Util
{
    public static class JSONExtensions
    {
        public static string ToJson(this IDictionary<string, object> dict)
        {
            return JsonConvert.SerializeObject(dict);
        }
    }
}
