using System.ComponentModel;

namespace PelriRio.Print
{
    //Connection with printer
    public enum ConnectionState
    {
        [Description("STATE_DISCONNECT")]
        Disconnect = 0,   // Printer status is disconnect
        [Description("STATE_CONNECT")]
        Connect,          // Printer status is connect
        [Description("STATE_CONNECTING")]
        Connecting,       // Printer status is now connecting
        [Description("STATE_DISCONNECTING")]
        Disconnecting,    // Printer status is now disconnecting
    }
}
