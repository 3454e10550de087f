/*
 * Collects named request arguments in a map that the HTTP helpers later turn into a query string,
 * form body or multipart fields.
 */
using PelriRio.json;
using PelriRio.Utils;

namespace PelriRio.net
{
    public class BRAVATIXHttpArgs
    {
        public Map<string, object> m_args;

        public BRAVATIXHttpArgs()
        {
            m_args = new Map<string, object>();
        }

        public void Put(string key, object value)
        {
            m_args.Put(key, value);
        }
    }


}
