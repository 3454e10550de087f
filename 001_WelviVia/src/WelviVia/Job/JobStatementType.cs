/*
 * Lists the statement kinds a print job can contain, numbered 1 to 17: job and print start and
 * stop, page start and finish, drawing statements and format statements. Each member carries a
 * Description attribute with display text and a JobOpName attribute with an operation name. The
 * operation names do not always match the member names: DrawBarcode1D is named DrawBarcode,
 * DrawBarcode2D is DrawQrcode, and the Set members drop their Set prefix. Code that maps names to
 * values therefore has to read the attribute rather than use ToString.
 */
using System.ComponentModel;

namespace WelviVia.Job
{
    /// <summary>
    /// 作业语句
    /// </summary>
    public enum JobStatementType
    {
        /// <summary>
        /// Zero is the value of an enum field that was never assigned, and it is the only member
        /// with neither attribute.
        /// </summary>
        None = 0,
        /// <summary>
        /// 作业开始 
        /// </summary>
        [Description("作业开始"), JobOpName("JobStart")]
        JobStart = 1,
        /// <summary>
        /// 作业完成
        /// </summary>
        [Description("作业完成"), JobOpName("JobFinish")]
        JobFinish = 2,
        /// <summary>
        /// 打印开始
        /// </summary>
        [Description("打印开始"), JobOpName("JobPrintStart")]
        JobPrintStart = 3,
        /// <summary>
        /// 打印结束
        /// </summary>
        [Description("打印结束"), JobOpName("JobPrintStop")]
        JobPrintStop = 4,

        /// <summary>
        /// 页开始
        /// </summary>
        [Description("页开始"), JobOpName("PageStart")]
        PageStart = 5,

        /// <summary>
        /// 页结束
        /// </summary>
        [Description("页结束"), JobOpName("PageFinish")]
        PageFinish = 6,

        /// <summary>
        /// 画一维码
        /// </summary>
        [Description("画一维码"), JobOpName("DrawBarcode")]
        DrawBarcode1D = 7,

        /// <summary>
        /// 画二维码
        /// </summary>
        [Description("画二维码"), JobOpName("DrawQrcode")]
        DrawBarcode2D = 8,

        /// <summary>
        /// 画线条
        /// </summary>
        [Description("画线条"), JobOpName("DrawLine")]
        DrawLine = 9,

        /// <summary>
        /// 画形状
        /// </summary>
        [Description("画形状"), JobOpName("DrawShape")]
        DrawShape = 10,

        /// <summary>
        /// 画图片
        /// </summary>
        [Description("画图片"), JobOpName("DrawImage")]
        DrawImage = 11,

        /// <summary>
        /// 画文本
        /// </summary>
        [Description("画文本"), JobOpName("DrawText")]
        DrawText = 12,
        /// <summary>
        /// 画表格
        /// </summary>
        [Description("画表格"), JobOpName("DrawTable")]
        DrawTable = 13,
        /// <summary>
        /// 线条格式
        /// </summary>
        [Description("线条格式"), JobOpName("LineFormat")]
        SetLineFormat = 14,

        /// <summary>
        /// 文本格式
        /// </summary>
        [Description("文本格式"), JobOpName("TextFormat")]
        SetTextFormat = 15,

        /// <summary>
        /// 形状格式
        /// </summary>
        [Description("形状格式"), JobOpName("ShapeFormat")]
        SetShapeFormat = 16,

        /// <summary>
        /// 图片格式
        /// </summary>
        [Description("图片格式"), JobOpName("ImageFormat")]
        SetImageFormat = 17,
    }
}
