/*
 * Stores named string arguments and reads them back as string, float, int or bool, returning the
 * caller's default when a key is missing or its text does not parse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using PelriRio.Utils;

namespace PelriRio.core
{
    public class BRAVATIXArgs
    {
        public  Dictionary<string, string> m_args;

        public BRAVATIXArgs()
        {
            m_args = new Dictionary<string, string>();
        }
        /// <summary>
        /// The given dictionary is kept by reference, so changes made through either side are seen
        /// by both.
        /// </summary>
        public BRAVATIXArgs(Dictionary<string, string> args)
        {
            m_args = args;
        }
         
        
        public void Put(string key, string value)
        {
            // Dictionary.Add throws on a key already present, so each key can be put only once.
            m_args.Add(key, value);
        }

        public int Length()
        {
            return m_args.Count;
        }

        /// <summary>
        /// 是否存在某个参数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Has(string key)
        {
            return m_args.ContainsKey(key);
        }

        public string GetString(string key,string def="")
        {
            m_args.TryGetValue(key, out string result);
            // A key present with an empty value gives the empty string, not the default.
            if (result == null)
            {
                return def;
            }
            // Only values containing a percent sign are URL-decoded as UTF-8: "a%20b" becomes "a
            // b", while "a+b" is returned with its plus.
            if (result.Contains("%"))return HttpUtility.UrlDecode(result, Encoding.UTF8);
            
            else
            {
                return result;
            }


        }

        public float GetFloat(String key,float def=0f)
        {
            m_args.TryGetValue(key, out string result);
            if(result == null)
            {
                return def;
            }
            try
            {
                // float.Parse follows the current culture, so a decimal separator that does not
                // match it falls back to the default.
                return float.Parse(result);
            }catch(Exception)
            {
                
            }
            return def;
        }

        public int GetInt(string key, int def = 0)
        {
            m_args.TryGetValue(key, out string result);
            if (result == null)
            {
                return def;
            }
            try
            {
                return int.Parse(result);
            }
            catch (Exception)
            {

            }
            return def;
        }

        public bool GetBool(string key, bool def = false)
        {
            m_args.TryGetValue(key, out string result);
            if (result == null)
            {
                return def;
            }
            try
            {
                return bool.Parse(result);
            }
            catch (Exception)
            {

            }
            return def;
        }
    }
}
