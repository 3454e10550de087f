/*
 * Names the job script statements, and each member except None carries a Chinese Description and a
 * JobOpName string. Values are implicit and follow the declared order.
 */
using System.ComponentModel;
using NPOI.HSSF.Record.PivotTable;

namespace PelriRio.Primitive
{
    //作业脚本
    public enum JobStatementType
    {
        /// <summary>
        /// None is zero, the default value, and has neither attribute, so an attribute lookup on it
        /// finds nothing.
        /// </summary>
        None,//未知命令

        [Description("作业开始"), JobOpName("JobStart")]
        JobStart,//JobStart
        [Description("作业完成"), JobOpName("JobFinish")]
        JobFinish,//JobFinish

        [Description("打印开始"), JobOpName("JobPrintStart")]
        JobPrintStart,
        [Description("打印结束"), JobOpName("JobPrintStop")]
        JobPrintStop,

        [Description("页开始"), JobOpName("PageStart")]
        PageStart,//PageStart
        [Description("页结束"), JobOpName("PageFinish")]
        PageFinish,//PageFinish

        /// <summary>
        /// The JobOpName text here and on the next member differs from the member name:
        /// DrawBarcode1D is tagged DrawBarcode and DrawBarcode2D is tagged DrawQrcode.
        /// </summary>
        [Description("画一维码"), JobOpName("DrawBarcode")]
        DrawBarcode1D,//DrawBarcode
        [Description("画二维码"), JobOpName("DrawQrcode")]
        DrawBarcode2D,//DrawQrcode

        [Description("画线条"), JobOpName("DrawLine")]
        DrawLine,//DrawLine
        [Description("画形状"), JobOpName("DrawShape")]
        DrawShape,//DrawShape
        [Description("画图片"), JobOpName("DrawImage")]
        DrawImage,//DrawImage
        [Description("画文本"), JobOpName("DrawText")]
        DrawText,//DrawText

        [Description("画表格"), JobOpName("DrawTable")]
        DrawTable,//DrawTable

        /// <summary>
        /// Format members drop the Set prefix in their JobOpName, so SetLineFormat is tagged
        /// LineFormat.
        /// </summary>
        [Description("线条格式"), JobOpName("LineFormat")]
        SetLineFormat,//线条格式
        [Description("文本格式"), JobOpName("TextFormat")]
        SetTextFormat,//写文本格式
        [Description("形状格式"), JobOpName("ShapeFormat")]
        SetShapeFormat,//画形状格式
        [Description("图片格式"), JobOpName("ImageFormat")]
        SetImageFormat,//画图片格式
    }
}
