using System.Net.Http;

namespace PelriRio.net
{
    public class NetEffect
    {
        public bool Error { get; set; }

        public string ErrorCode { get; set; }

        public string Message { get; set; }
    }
}
