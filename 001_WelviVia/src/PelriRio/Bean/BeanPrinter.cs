namespace PelriRio.Bean
{
    /// <summary>
    /// 打印机列表中的一项：名称和联接通道
    /// </summary>
    public class BeanPrinter
    {
        public string PrinterName { get; set; }
        public PrintChannelType ChannelType { get; set; }

        public BeanPrinter(string printerName, PrintChannelType channelType)
        {
            PrinterName = printerName;
            ChannelType = channelType;
        }

        //列表和选择框以名称显示
        public override string ToString()
        {
            return PrinterName;
        }
    }
}
