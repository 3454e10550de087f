namespace PelriRio.draws
{
    /// <summary>
    /// EAN-13 编码表(标准): 每个模块一个字节, 1=条, 0=空
    /// </summary>
    public static class EAN13Constant
    {
        public static readonly byte[] START_PATTERN = { 1, 0, 1 };
        public static readonly byte[] MIDDLE_PATTERN = { 0, 1, 0, 1, 0 };
        public static readonly byte[] END_PATTERN = { 1, 0, 1 };

        // 首位数字决定左侧6位用 L(0) 还是 G(1) 编码, 右侧6位都用 R(2)
        public static readonly byte[][] FIRST_DIGIT =
        {
            new byte[] { 0, 0, 0, 0, 0, 0, 2, 2, 2, 2, 2, 2 },
            new byte[] { 0, 0, 1, 0, 1, 1, 2, 2, 2, 2, 2, 2 },
            new byte[] { 0, 0, 1, 1, 0, 1, 2, 2, 2, 2, 2, 2 },
            new byte[] { 0, 0, 1, 1, 1, 0, 2, 2, 2, 2, 2, 2 },
            new byte[] { 0, 1, 0, 0, 1, 1, 2, 2, 2, 2, 2, 2 },
            new byte[] { 0, 1, 1, 0, 0, 1, 2, 2, 2, 2, 2, 2 },
            new byte[] { 0, 1, 1, 1, 0, 0, 2, 2, 2, 2, 2, 2 },
            new byte[] { 0, 1, 0, 1, 0, 1, 2, 2, 2, 2, 2, 2 },
            new byte[] { 0, 1, 0, 1, 1, 0, 2, 2, 2, 2, 2, 2 },
            new byte[] { 0, 1, 1, 0, 1, 0, 2, 2, 2, 2, 2, 2 },
        };

        public static readonly byte[][] L_CODE_PATTERN =
        {
            new byte[] { 0, 0, 0, 1, 1, 0, 1 },
            new byte[] { 0, 0, 1, 1, 0, 0, 1 },
            new byte[] { 0, 0, 1, 0, 0, 1, 1 },
            new byte[] { 0, 1, 1, 1, 1, 0, 1 },
            new byte[] { 0, 1, 0, 0, 0, 1, 1 },
            new byte[] { 0, 1, 1, 0, 0, 0, 1 },
            new byte[] { 0, 1, 0, 1, 1, 1, 1 },
            new byte[] { 0, 1, 1, 1, 0, 1, 1 },
            new byte[] { 0, 1, 1, 0, 1, 1, 1 },
            new byte[] { 0, 0, 0, 1, 0, 1, 1 },
        };

        public static readonly byte[][] G_CODE_PATTERN =
        {
            new byte[] { 0, 1, 0, 0, 1, 1, 1 },
            new byte[] { 0, 1, 1, 0, 0, 1, 1 },
            new byte[] { 0, 0, 1, 1, 0, 1, 1 },
            new byte[] { 0, 1, 0, 0, 0, 0, 1 },
            new byte[] { 0, 0, 1, 1, 1, 0, 1 },
            new byte[] { 0, 1, 1, 1, 0, 0, 1 },
            new byte[] { 0, 0, 0, 0, 1, 0, 1 },
            new byte[] { 0, 0, 1, 0, 0, 0, 1 },
            new byte[] { 0, 0, 0, 1, 0, 0, 1 },
            new byte[] { 0, 0, 1, 0, 1, 1, 1 },
        };

        public static readonly byte[][] R_CODE_PATTERN =
        {
            new byte[] { 1, 1, 1, 0, 0, 1, 0 },
            new byte[] { 1, 1, 0, 0, 1, 1, 0 },
            new byte[] { 1, 1, 0, 1, 1, 0, 0 },
            new byte[] { 1, 0, 0, 0, 0, 1, 0 },
            new byte[] { 1, 0, 1, 1, 1, 0, 0 },
            new byte[] { 1, 0, 0, 1, 1, 1, 0 },
            new byte[] { 1, 0, 1, 0, 0, 0, 0 },
            new byte[] { 1, 0, 0, 0, 1, 0, 0 },
            new byte[] { 1, 0, 0, 1, 0, 0, 0 },
            new byte[] { 1, 1, 1, 0, 1, 0, 0 },
        };
    }
}
