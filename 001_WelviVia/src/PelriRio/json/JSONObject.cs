using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelriRio.json
{
    /// <summary>
    /// JSON object in the org.json manner: keys keep their order, values are string, number, bool,
    /// JSONObject, JSONArray or null. Parsing is lenient (single quotes pass); a missing key read by
    /// Get throws JSONException, GetJSONObject/GetJSONArray answer null for it.
    /// </summary>
    public class JSONObject
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public JSONObject()
        {
        }

        public JSONObject(string text)
        {
            JToken token = Parse(text);
            if (!(token is JObject obj)) throw new JSONException("A JSONObject text must begin with '{'");
            foreach (var p in obj.Properties()) Put(p.Name, FromToken(p.Value));
        }

        internal static JToken Parse(string text)
        {
            try
            {
                return JToken.Parse(text ?? "");
            }
            catch (JsonException e)
            {
                throw new JSONException(e.Message);
            }
        }

        internal static object FromToken(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var o = new JSONObject();
                    foreach (var p in ((JObject)t).Properties()) o.Put(p.Name, FromToken(p.Value));
                    return o;
                case JTokenType.Array:
                    var a = new JSONArray();
                    foreach (var v in (JArray)t) a.Put(FromToken(v));
                    return a;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Integer:
                    long l = t.Value<long>();
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Date:
                    return ((JValue)t).ToString(CultureInfo.InvariantCulture);
                default:
                    return ((JValue)t).Value;
            }
        }

        internal static JToken ToToken(object v)
        {
            switch (v)
            {
                case null: return JValue.CreateNull();
                case JSONObject o: return o.ToToken();
                case JSONArray a: return a.ToToken();
                case JSONString s: return JToken.Parse(s.ToJSONString());
                case JToken t: return t;
                default: return JToken.FromObject(v);
            }
        }

        internal JObject ToToken()
        {
            var obj = new JObject();
            foreach (var k in keys) obj[k] = ToToken(values[k]);
            return obj;
        }

        public JSONObject Put(string key, object value)
        {
            if (key == null) throw new JSONException("Null key.");
            if (!values.ContainsKey(key)) keys.Add(key);
            values[key] = value;
            return this;
        }

        public bool Has(string key) => key != null && values.ContainsKey(key);

        public object Opt(string key) => key != null && values.TryGetValue(key, out object v) ? v : null;

        public object Get(string key)
        {
            if (!Has(key)) throw new JSONException("JSONObject[" + Quote(key) + "] not found.");
            return values[key];
        }

        public object Remove(string key)
        {
            if (!Has(key)) return null;
            object v = values[key];
            values.Remove(key);
            keys.Remove(key);
            return v;
        }

        public string GetString(string key) => ValueText(Get(key));

        public int GetInt(string key) => (int)Number(Get(key), key);

        public long GetLong(string key) => (long)Number(Get(key), key);

        public float GetFloat(string key) => (float)Number(Get(key), key);

        public double GetDouble(string key) => Number(Get(key), key);

        public bool GetBoolean(string key)
        {
            object v = Get(key);
            if (v is bool b) return b;
            if (v is string s && bool.TryParse(s, out b)) return b;
            throw new JSONException("JSONObject[" + Quote(key) + "] is not a Boolean.");
        }

        public JSONObject GetJSONObject(string key)
        {
            object v = Opt(key);
            if (v == null || v is JSONObject) return (JSONObject)v;
            if (v is string s && s.TrimStart().StartsWith("{")) return new JSONObject(s);
            throw new JSONException("JSONObject[" + Quote(key) + "] is not a JSONObject.");
        }

        public JSONArray GetJSONArray(string key)
        {
            object v = Opt(key);
            if (v == null || v is JSONArray) return (JSONArray)v;
            if (v is string s && s.TrimStart().StartsWith("[")) return new JSONArray(s);
            throw new JSONException("JSONObject[" + Quote(key) + "] is not a JSONArray.");
        }

        public List<string> GetKeys() => new List<string>(keys);

        public int Length() => keys.Count;

        public override string ToString() => ToToken().ToString(Formatting.None);

        public string ToString(int indentFactor) => ToToken().ToString(indentFactor > 0 ? Formatting.Indented : Formatting.None);

        internal static string ValueText(object v)
        {
            switch (v)
            {
                case null: return "null";
                case string s: return s;
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        internal static double Number(object v, object where)
        {
            try
            {
                if (v is string s) return double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                if (v is bool || v == null || v is JSONObject || v is JSONArray) throw new FormatException();
                return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new JSONException("JSON[" + where + "] is not a number.");
            }
        }

        private static string Quote(string s) => JsonConvert.ToString(s ?? "");
    }
}
