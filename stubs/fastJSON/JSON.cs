/*
 * Stand-in for fastJSON, which NuGet does not serve: only the members the older mobile tester
 * (BXMobileTesterFastJSON) calls, handing the work on to Newtonsoft.Json. Objects are written
 * with their type inline as "$type": "Namespace.Type, Assembly", so ToObject rebuilds the same
 * class; Parse gives the plain tree (dictionaries, lists and values) that the type check walks
 * before that.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
    public class JSONParameters
    {
        /// <summary>Types are always written inline here; a global type table is not written.</summary>
        public bool UsingGlobalTypes { get; set; }
    }

    public static class JSON
    {
        static JsonSerializerSettings GetSettings(JSONParameters parameters)
        {
            return new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple };
        }

        public static string ToJSON(object obj, JSONParameters parameters)
        {
            return JsonConvert.SerializeObject(obj, GetSettings(parameters));
        }

        public static object ToObject(string json, JSONParameters parameters)
        {
            return JsonConvert.DeserializeObject(json, GetSettings(parameters));
        }

        /// <summary>An object becomes a Dictionary&lt;string, object&gt;, an array a List&lt;object&gt;.</summary>
        public static object Parse(string json)
        {
            return ToPlain(JToken.Parse(json));
        }

        static object ToPlain(JToken token)
        {
            if (token is JObject)
                return ((JObject)token).Properties().ToDictionary(property => property.Name, property => ToPlain(property.Value));
            if (token is JArray)
                return token.Select(ToPlain).ToList();
            return ((JValue)token).Value;
        }
    }
}
