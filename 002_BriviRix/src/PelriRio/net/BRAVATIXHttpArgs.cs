/*
 * Holds named request parameters as a key-to-object map that HttpSyncUtils writes into query
 * strings, form bodies or multipart fields.
 */
using PelriRio.json;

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
