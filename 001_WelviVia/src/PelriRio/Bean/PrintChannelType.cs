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
    }
}
