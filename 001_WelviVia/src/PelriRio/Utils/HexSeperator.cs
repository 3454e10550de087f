/*
 * Three hex separator choices; None is zero, the default.
 */
namespace PelriRio.Utils
{
    public enum HexSeperator
    {
        None,
        Space,
        WithOx
    }
}
