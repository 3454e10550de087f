/*
 * Wraps a JSONObject with lenient getters that return an empty string, 0 or null instead of
 * throwing, and defines the success rule the HTTP helpers apply to replies: a 'code' of '10000' or
 * 'OK'.
 */
using System;
using System.Text;
using PelriRio.json;

namespace PelriRio.Utils
{
    public class Cjson
    {
        private readonly JSONObject json;

        /// <summary>
        /// A null, empty or unparseable string yields an empty object, so this constructor always
        /// leaves json non-null.
        /// </summary>
        public Cjson(string jstr)
        {
            try
            {
                if (!string.IsNullOrEmpty(jstr))
                {
                    json = new JSONObject(jstr);
                }
                else
                {
                    json = new JSONObject();
                }
            }
            catch (JSONException e)
            {
                json = new JSONObject();
            }
        }

        /// <summary>
        /// May store null, which is why GetStr, GetInt and GetArray test json first.
        /// </summary>
        public Cjson(JSONObject jobj)
        {
            json = jobj;
        }

        public object GetObject(string key)
        {
            return json.Get(key);
        }

        public Cjson GetJsonObject(string key)
        {
            return new Cjson(json.GetJSONObject(key));
        }

        public string GetStr(string key)
        {
            if (json != null)
            {
                try
                {
                    var str = json.GetString(key);
                    // A value whose text is 'null' is returned as an empty string, so callers see
                    // the same result as for a missing key.
                    if ("null".Equals(str)) str = "";
                    return str;
                }
                catch (JSONException e)
                {
                }
            }

            return "";
        }

        /// <summary>
        /// Returns 0 whenever JSONObject.GetInt throws, so a stored 0 cannot be told apart from a
        /// failed read.
        /// </summary>
        public int GetInt(string key)
        {
            if (json != null)
            {
                try
                {
                    return json.GetInt(key);
                }
                catch (JSONException e)
                {
                }
            }

            return 0;
        }

        public JSONArray GetArray(string key)
        {
            if (json == null) return null;
            try
            {
                return json.GetJSONArray(key);
            }
            catch (JSONException e)
            {
                return null;
            }
        }

        public static Cjson ChkNetRespond(string respond, bool bSilent = true)
        {
            var jr = new Cjson(respond);
            var code = jr.GetStr("code");
            if (IsOK(code))
            {
                return jr;

            }
            return null;
        }

        public static bool IsOK(string code)
        {
            // The comparison is exact and case-sensitive, so 'ok' fails.
            return "10000".Equals(code) || "OK".Equals(code);
        }
    }
}
