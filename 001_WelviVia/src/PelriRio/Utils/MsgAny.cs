/*
 * Wraps a single string; a default instance has str null.
 */
namespace PelriRio.Utils
{
    public struct MsgAny
    {
        public string str;
    }
}
