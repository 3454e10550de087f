/*
 * Declares a contract for types that can render themselves as a JSON string.
 */
namespace PelriRio.json
{
    public interface JSONString
    {
        string ToJSONString();
    }
}
