// Stand-in for Windows.Data.Json: JSON values read over Newtonsoft.Json.
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public enum JsonValueType
    {
        Null,
        Boolean,
        Number,
        String,
        Array,
        Object,
    }

    public interface IJsonValue
    {
        JsonValueType ValueType { get; }

        JsonArray GetArray();

        JsonObject GetObject();

        double GetNumber();

        string GetString();
    }

    public class JsonValue : IJsonValue
    {
        protected readonly JToken Token;

        internal JsonValue(JToken token)
        {
            Token = token;
        }

        public JsonValueType ValueType
        {
            get
            {
                switch (Token?.Type)
                {
                    case JTokenType.Boolean: return JsonValueType.Boolean;
                    case JTokenType.Integer:
                    case JTokenType.Float: return JsonValueType.Number;
                    case JTokenType.String: return JsonValueType.String;
                    case JTokenType.Array: return JsonValueType.Array;
                    case JTokenType.Object: return JsonValueType.Object;
                    default: return JsonValueType.Null;
                }
            }
        }

        public JsonArray GetArray() => new JsonArray((JArray)Token);

        public JsonObject GetObject() => new JsonObject((JObject)Token);

        public double GetNumber() => Token.Value<double>();

        public string GetString() => Token.Value<string>();
    }

    public class JsonObject : JsonValue
    {
        internal JsonObject(JObject token) : base(token)
        {
        }

        public static JsonObject Parse(string input) => new JsonObject(JObject.Parse(input));

        /// <summary>
        /// A missing key gives a value whose ValueType is Null in this stub, unlike
        /// Windows.Data.Json, which throws for a key that is not in the object.
        /// </summary>
        public IJsonValue this[string key] => new JsonValue(((JObject)Token)[key]);
    }

    public class JsonArray : JsonValue
    {
        internal JsonArray(JArray token) : base(token)
        {
        }

        public IJsonValue this[int index] => new JsonValue(((JArray)Token)[index]);
    }
}
