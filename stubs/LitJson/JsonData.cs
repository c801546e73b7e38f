// Stands in for LitJson's JsonData: a parsed JSON value (here a Newtonsoft JToken).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace LitJson
{
    public class JsonData
    {
        internal readonly JToken Token;

        internal JsonData(JToken token)
        {
            Token = token;
        }

        public ICollection<string> Keys
        {
            // On a value that is not a JSON object this throws InvalidCastException, where LitJson
            // throws InvalidOperationException.
            get { return ((IDictionary<string, JToken>)(JObject)Token).Keys; }
        }

        public JsonData this[string key]
        {
            get
            {
                JToken value = ((JObject)Token)[key];
                if (value == null)
                {
                    throw new KeyNotFoundException(key);
                }
                return new JsonData(value);
            }
        }
    }
}
