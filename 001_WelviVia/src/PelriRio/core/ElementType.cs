/*
 * Lists label element kinds, and each kind carries a Description string. The nonzero kinds use a
 * T_ prefixed code, and values are implicit, so UNDEF is zero and is the default.
 */
using System.ComponentModel;

namespace PelriRio.core
{
    public enum ELEMENTTYPE
    {
        /// <summary>
        /// UNDEF alone has a Chinese word rather than a T_ code as its Description.
        /// </summary>
        [Description("未知")]
        UNDEF,
        [Description("T_BARCODE")]
        BARCODE1D,
        [Description("T_QRCODE")]
        BARCODE2D,
        [Description("T_IMAGE")]
        IMAGE,
        [Description("T_LINE")]
        LINE,
        [Description("T_TABLE")]
        TABLE,
        [Description("T_TEXT")]
        TEXT,
        [Description("T_SHAPE")]
        SHAPE,
        [Description("T_LOGO")]
        LOGO,
        [Description("T_COMPOSITE")]
        COMPOSITE,
        [Description("T_FREEDRAW")]
        FREEDRAW,
        [Description("T_OBJECT")]
        OBJECT,
        [Description("T_RING")]
        RING,
        [Description("T_RFID")]
        RFID,
        [Description("T_PARAMETER")]
        PARAMETER,
        [Description("T_HOTSPOT")]
        HOTSPOT,
        [Description("T_MODEL")]
        MODEL,
    }
}
