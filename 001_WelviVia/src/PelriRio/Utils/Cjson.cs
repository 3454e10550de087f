/*
 * Wraps a JSONObject so that reading a missing or mistyped key yields "", 0 or null instead of an
 * exception. It also adds static helpers that check network responses and convert between XML and
 * JSON with Newtonsoft.Json. A null, empty or unparsable string gives an empty object.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using PelriRio.json;

namespace PelriRio.Utils
{
	public class Cjson
	{

		 readonly JSONObject json;

		public Cjson(string jstr)
		{
			try
			{
				if (BRAVATIXString.IsNullOrEmpty(jstr))
				{
					json = new JSONObject();
				}
				else
				{
					json = new JSONObject(jstr);

				}
			}
			catch (JSONException)
			{
				json = new JSONObject();
			}
		}

		public Cjson(JSONObject jobj)
		{
			// The object is stored as given, so it can be null; the typed getters check for that.
			json = jobj;

		}

		public object GetObject(string key)

		{
			// Unlike the typed getters, GetObject and GetJsonObject let a JSONException propagate.
			return json.Get(key);
		}

		public Cjson GetJsonObject(string key)
		{
			return new Cjson(json.GetJSONObject(key));
		}

		/// <summary>
		/// 读取字符串部分
		/// </summary>
		public string GetStr( string key)
		{
			if (json != null)
			{
				try
				{
					string value = json.GetString(key);
					// A literal "null" string is reported as empty.
					if ("null".Equals(value)) value = "";
					return value;
				}
				catch (JSONException)
				{ }
			}

			return "";
		}

		public string GetDateString(string key)
		{
			if (json != null)
			{
				try
				{
					var value = json.Get(key);
					Int64 time = 0;
					// Accepts an int, or any value whose text parses as a 64-bit number once
					// double quotes are removed, so a quoted "123" becomes 123. The number is then
					// formatted by BRAVATIXTime.Timestamp2timestr.
					if (value is int ints)
					{
						time = (int)value;
					}
					else
					{
						String timestr = value.ToString();
						if (timestr.Contains("\""))
						{
							timestr = timestr.Replace("\"", "");
						}
						time = Convert.ToInt64(timestr);
					}

					return BRAVATIXTime.Timestamp2timestr(time);
				}
				catch (JSONException)
				{ }
				catch (FormatException)
				{ }
			}
			return "";
		}

		/// <summary>
		/// 读取整形部分
		/// </summary>
		public  int GetInt(string key)
		{
			if (json != null)
			{
				try
				{
					return json.GetInt(key);
				}
				catch (JSONException)
				{

				}
			}
			return 0;
		}

		/// <summary>
		///获取json数组
		/// </summary>
		public JSONArray GetArray( string key)
		{
			if (json == null) return null;
			try
			{
				return json.GetJSONArray(key);

			}
			catch (JSONException)
			{
				return null;
			}
		}

		/// <summary>
		/// 功能：检查Respond里的code项是否表示成功
		/// </summary>
		/// <param name="respond">网络通用接口的返回</param>
		/// <param name="bSilent">为 false 时提示返回的 msg</param>
		/// <returns>成功时返回解析后的对象，否则为 null</returns>
		public static Cjson ChkNetRespond(string respond, bool bSilent = true)
		{
			 Cjson json =  new Cjson(respond);
			// Success is a code of "10000" or "OK". Otherwise the msg field is shown as a toast
			// only when bSilent is false, and null is returned.
			if (IsOK(json.GetStr("code")))
			{
				return json;
			}
			else
			{
				if (!bSilent)
					BRAVATIXToast.Show(json.GetStr("msg"),2);
			}
			return null;
		}

	

		public static bool IsOK(string code)
		{
			return "10000".Equals(code) ||
				 "OK".Equals(code);
		}


		/// <summary>
		/// xml转json
		/// </summary>
		public static string Xml2Json(string xml)
		{
			XmlDocument docText = new XmlDocument();
			try
			{
				docText.LoadXml(xml);
				string jsonText = JsonConvert.SerializeXmlNode(docText);
				return jsonText;
			}
			catch
			{ }
			// Any load or conversion failure gives an empty JSON object.
			return "{}";
		}

		/// <summary>
		/// json转为xml
		/// </summary>
		public static string Json2Xml(string json)
		{

			// Nothing is caught here, so invalid JSON raises an exception to the caller.
			return JsonConvert.DeserializeXmlNode(json).OuterXml;

		}
	}
}
