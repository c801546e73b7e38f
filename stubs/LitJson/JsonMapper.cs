// Stands in for LitJson's JsonMapper: reading and writing JSON, handed on to Newtonsoft.Json.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LitJson
{
    public static class JsonMapper
    {
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static JsonData ToObject(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return new JsonData(JToken.ReadFrom(reader));
            }
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        /// <summary>
        /// LitJson's ToJson takes any object; this one takes only JsonData and writes its token
        /// unindented.
        /// </summary>
        public static string ToJson(JsonData data)
        {
            return data.Token.ToString(Formatting.None);
        }
    }
}
