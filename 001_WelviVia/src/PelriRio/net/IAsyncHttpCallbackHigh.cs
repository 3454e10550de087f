/*
 * Declares one callback, OnHighResponse, whose implementers are handed a Cjson value.
 */
using PelriRio.Utils;


namespace PelriRio.net
{
    public interface IAsyncHttpCallbackHigh
    {


        void OnHighResponse(Cjson json);

    }
}
