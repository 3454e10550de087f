/*
 * Printer states with explicit values. Each nonzero member is a distinct power of two, and IsOK is
 * zero, so IsOK is the case with no bit set.
 */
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
    }
}
