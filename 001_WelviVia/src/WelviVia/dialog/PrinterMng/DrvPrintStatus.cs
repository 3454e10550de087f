/*
 * Values start at 1, so zero, the default, matches no member. 离线 is 7 although it is listed last.
 */
namespace WelviVia.dialog.PrinterMng
{
    using System.Management;
    using PelriRio.Print;
    using PelriRio.Print.Drv;

    internal enum DrvPrintStatus
    {
        其他状态 = 1,
        未知 = 2,
        空闲 = 3,
        正在打印 = 4,
        预热 = 5,
        停止打印 = 6,
        打印中 = 8,
        离线 = 7
    }
}
