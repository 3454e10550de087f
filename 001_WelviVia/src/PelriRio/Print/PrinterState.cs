using System.ComponentModel;

namespace PelriRio.Print
{
    /// <summary>
    /// 打印机状态
    /// </summary>
    public enum PrinterState
    {
        [Description("STATE_ISOK")]
        IsOK = 0,
        [Description("STATE_NOPAPER")]
        NoPaper = 1,
        [Description("STATE_HEADHOT")]
        HeadHot = 2,
        [Description("STATE_COVEROPEN")]
        CoverOpen = 4,
        [Description("STATE_RFIDERR")]
        WriteRfidFailed = 128,
        [Description("STATE_DISCONNECT")]
        Disconnect = 1024,
        [Description("STATE_ERROR")]
        Error = 2048,

        // Names the flows use for the same states: the channels report ready as 0 and a lost
        // connection as 1024; the driver flow maps the spooler's queue state onto them.
        [Description("STATE_ISOK")]
        PS_NORMAL = IsOK,
        [Description("STATE_DISCONNECT")]
        PS_UNCONNECT = Disconnect,
        [Description("STATE_ISOK")]
        PRINTER_STATE_OK = IsOK,
        [Description("STATE_DISCONNECT")]
        PRINTER_STATE_OFFLINE = Disconnect,
        [Description("STATE_ERROR")]
        PRINTER_STATE_ERROR = Error,
    }
}
