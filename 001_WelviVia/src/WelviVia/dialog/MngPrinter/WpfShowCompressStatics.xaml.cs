/*
 * Shows how much a label shrinks when encoded with compression. The label is built in print mode
 * and rotated for 90 or 270 degree print directions. The bitmap is then encoded twice through a
 * T20 device on a USB channel object, first with m_COMPRESS off and then on. The window shows both
 * line counts, both byte totals and the ratio.
 */
using System.Collections.Generic;
using System.Windows;
using WelviVia.gl;
using PelriRio.core;
using PelriRio.Print.Channel;
using PelriRio.Print.Device;
using PelriRio.Utils;

namespace WelviVia.dialog.MngPrinter
{
    /// <summary>
    /// WpfShowCompressStatics.xaml 的交互逻辑
    /// </summary>
    public partial class WpfShowCompressStatics : Window
    {
        public WpfShowCompressStatics(LabelModel MyLabel)
        {
            InitializeComponent();

            MyLabel.BuildPage(PelriRio.core.BuildMode.PRINT);
            System.Drawing.Bitmap tmp = MyLabel.m_page.m_bmp;
            if (MyLabel.printerInfo.PrintDirect == PrintDirect.CLOCKWISE_90 || MyLabel.printerInfo.PrintDirect == PrintDirect.CLOCKWISE_270)
            {
                // Rotation yields a different bitmap, which the check below disposes. The label's
                // own page bitmap is never disposed here.
                tmp = BRAVATIXBitmap.BmpRotate(tmp, 90);
            }
            PelriRio.Print.Channel.BRAVATIXChannelUsb mChannel = new BRAVATIXChannelUsb();
            PelriRio.Print.Device.DeviceT20 dev = new DeviceT20(mChannel);
            int mWidth = tmp.Width;
            int mHeight = tmp.Height;
            List<byte> output0 = new List<byte>();
            List<byte> output1 = new List<byte>();
            mChannel.m_COMPRESS = false;
            dev.BuildLabelPrintSendData(0, 300, tmp, mWidth, mHeight, 1, 1, output0, out int lineCnt0);
            mChannel.m_COMPRESS = true;
            dev.BuildLabelPrintSendData(0, 300, tmp, mWidth, mHeight, 1, 1, output1, out int lineCnt1);
            if (!ReferenceEquals(tmp, MyLabel.m_page.m_bmp))
            {
                tmp.Dispose();
            }
            // The compressed size as a percentage of the uncompressed size: 2500 bytes out of
            // 10000 gives 25. Float division means an empty uncompressed output yields NaN or
            // Infinity rather than an exception.
            float fr = output1.Count * 100.0f / output0.Count;
            string buf = "打印压缩率：\n压缩前：" + lineCnt0.ToString() + "行，总" + output0.Count.ToString() + "字节\n" +
                "压缩后：" + lineCnt1.ToString() + "行，总" + output1.Count.ToString() + "字节" + "\n" + "压缩率为：" + fr.ToString();
            this.VMsg.Text = buf;
        }

    }
}
