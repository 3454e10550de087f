namespace WelviVia.dialog.MngPrinter
{
    /// <summary>
    /// PrinterInfo.PrintDirect 的取值: 0..3 = 顺时针 0/90/180/270 度 (见 UnitConvert.NormalDirection)
    /// </summary>
    public static class PrintDirect
    {
        public const int CLOCKWISE_90 = 1;
        public const int CLOCKWISE_270 = 3;
    }
}
