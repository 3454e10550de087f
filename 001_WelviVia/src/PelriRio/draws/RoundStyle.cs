namespace PelriRio.draws
{
    public enum RoundStyle
    {
        /// <summary>
        /// 不裁切
        /// </summary>
        None = 0x0,
        /// <summary>
        ///左上角裁切
        /// </summary>
        TopLeft = 0x1, //左上角裁切

        /// <summary>
        /// 右上角裁切
        /// </summary>
        TopRight = 0x2, //右上角裁切
        /// <summary>
        /// 左下角裁切
        /// </summary>
        BottomLeft = 0x4, //左下角裁切
        /// <summary>
        /// 右下角裁切
        /// </summary>
        BottomRight = 0x8, //右下角裁切
        /// <summary>
        /// 四个角都裁切
        /// </summary>
        All = 0xF,//四个角都裁切
    }
}
