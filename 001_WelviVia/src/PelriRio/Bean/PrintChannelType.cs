/*
 * Lists the print channel kinds. Values count up from zero, so CHANNEL_DRIVER is the default.
 */
namespace PelriRio.Bean
{
    /// <summary>
    /// 打印通道类型
    /// </summary>
    public enum PrintChannelType
    {
        CHANNEL_DRIVER,
        CHANNEL_USB,
        CHANNEL_SPP,
        CHANNEL_BLE,
        CHANNEL_NET,
        CHANNEL_SPPTEST,
        CHANNEL_USBTEST,
        CHANNEL_USB_BULK_SPP,
        USB,
        CPCL_WIFI,
        LINETSC_WIFI,
        TSPL_WIFI,
        TSPL32_WIFI,
        ZPL_WIFI,
        ZPL_300DPI_WIFI,
        T20_WIFI,
        /// <summary>
        /// NONE has the value 16, not zero, and any member inserted above it shifts that number.
        /// </summary>
        NONE,
    }
}
