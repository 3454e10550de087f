using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelriRio.json
{
    /// <summary>
    /// JSON array in the org.json manner, read by index; see JSONObject for the value kinds.
    /// </summary>
    public class JSONArray
    {
        private readonly List<object> list = new List<object>();

        public JSONArray()
        {
        }

        public JSONArray(string text)
        {
            JToken token = JSONObject.Parse(text);
            if (!(token is JArray arr)) throw new JSONException("A JSONArray text must start with '['");
            foreach (var v in arr) list.Add(JSONObject.FromToken(v));
        }

        public JSONArray Put(object value)
        {
            list.Add(value);
            return this;
        }

        public int Length() => list.Count;

        public object Get(int index)
        {
            if (index < 0 || index >= list.Count) throw new JSONException("JSONArray[" + index + "] not found.");
            return list[index];
        }

        public object Opt(int index) => index >= 0 && index < list.Count ? list[index] : null;

        public string GetString(int index) => JSONObject.ValueText(Get(index));

        public int GetInt(int index) => (int)JSONObject.Number(Get(index), index);

        public long GetLong(int index) => (long)JSONObject.Number(Get(index), index);

        public float GetFloat(int index) => (float)JSONObject.Number(Get(index), index);

        public double GetDouble(int index) => JSONObject.Number(Get(index), index);

        public JSONObject GetJSONObject(int index)
        {
            object v = Get(index);
            if (v is JSONObject o) return o;
            if (v is string s && s.TrimStart().StartsWith("{")) return new JSONObject(s);
            throw new JSONException("JSONArray[" + index + "] is not a JSONObject.");
        }

        public JSONArray GetJSONArray(int index)
        {
            object v = Get(index);
            if (v is JSONArray a) return a;
            if (v is string s && s.TrimStart().StartsWith("[")) return new JSONArray(s);
            throw new JSONException("JSONArray[" + index + "] is not a JSONArray.");
        }

        internal JArray ToToken()
        {
            var arr = new JArray();
            foreach (var v in list) arr.Add(JSONObject.ToToken(v));
            return arr;
        }

        public override string ToString() => ToToken().ToString(Formatting.None);
    }
}
