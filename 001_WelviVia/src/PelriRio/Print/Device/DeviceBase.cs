/*
 * Provides the shared base for printer device classes. Each device sends query and print commands
 * through MChannel and parses the printer's replies in DoAnalysisRespond. The RESPOND_ codes are
 * the second byte of a reply frame, and the frame's first byte is CMD_RESP_STATUS (0x1e). The two
 * static helpers turn a label image into printer rows: CompressBitmap first scales the image to
 * the label size, then GetPixelsToByteArray packs one pixel row at a time into 1-bit bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using PelriRio.Bean;
using PelriRio.Print.Channel;
using PelriRio.Print.Flow;
using PelriRio.Utils;

namespace PelriRio.Print.Device
{
    /// <summary>
    /// HandlerPacketFilter 分包处理以及转发，由设备类具体处理，并组装请求中的数据发给处理类
    /// 解析需要的命令或者参数转换之类的
    /// 设备信息
    /// </summary>
    public abstract class DeviceBase
    {
        /// <summary>
        /// Subclasses send every command through this channel, and their reply parsing writes
        /// printer state such as status, style and page counts back onto it.
        /// </summary>
        public BRAVATIXChannelBase MChannel;
        public BRAVATIXPrintFlow MPrint;
        public const int MAX_WIDTH = 100;//用于打印机显示转换由bmp转换为黑白图片的alpha限制范围
        public string printStatusStr;
        
        #region print-state

        public int mRemainSendBytes;// m_remainsend;剩余未发送的

        #endregion
        /// <summary>
        /// Each value is matched against byte 1 of a frame that starts with 0x1e.
        /// </summary>
        public const byte RESPOND_PROGRESS = 1;
        public const byte RESPOND_STATUS = 2;
        public const byte RESPOND_BUFFERSIZE = 3;
        public const byte RESPOND_USBCTRL = 4;
        public const byte RESPOND_CANCEL = 5;
        public const byte RESPOND_PRINTERNAME = 6;
        public const byte RESPOND_RANDOM = 7;
        public const byte RESPOND_STYLE = 8;
        public const byte RESPOND_BATTERY = 9;
        public const byte RESPOND_VERSION = 10;
        public const byte RESPOND_SPEED = 11;
        public const byte RESPOND_GAPTYPE = 12;
        public const byte RESPOND_COMPOSITE = 13;
        public const byte RESPOND_DENSITY = 14;
        public const byte RESPOND_ACK = 0x20;
        public const byte RESPOND_DATASIZE = 0x79;
        public const byte CMD_SET_PARMS = 0x1d;
        public const byte CMD_RESP_STATUS = 0x1e;


        /// <summary>
        /// m is the number of valid bytes in buffer, which can be fewer than buffer.Length.
        /// </summary>
        public abstract void DoAnalysisRespond(byte[] buffer, int m);
        public abstract bool SendInitialCmds(bool bOnlyOpen);
        public abstract void DoCancelPrint();
        public abstract void GetPrinterName();
        public abstract void GetPrinterBattery();
        public abstract void GetPrinterVersion();
        public abstract void GetPrinterStyle();
        public abstract void QueryPrinterSetting();
        public abstract void QueryPrintingStatus();

        public abstract bool PrintLabel(BeanPage prtPage, int pageWidth, int pageHeight, int totalPage, int labelIdx);

        public abstract bool BuildLabelPrintSendData(int printerwidth, int dpi, Bitmap m_bmp, int pageWidth, int pageHeight, int totalPage, int labelIdx, List<byte> outData, out int lineCount);
        public abstract void SetPrintSuccess(int totalPage, int pageno);
        public abstract void SetDeviceStatus(uint status);

        /// <summary>
        /// Packs pixels most significant bit first, 8 pixels per byte. A set bit marks a dark
        /// pixel. useRowWidth is counted in pixels and is clipped to the bitmap width. Bits are
        /// ORed into a fresh accumulator, and bytes past the written ones are left untouched, so
        /// the caller should pass a zeroed array that holds at least width/8 bytes. Example: 10
        /// pixels wide, with columns 0 and 9 dark, gives rowData[0]=0x80 and rowData[1]=0x40.
        /// </summary>
        protected static void GetPixelsToByteArray(Bitmap bitmap, int row, int useRowWidth, ref byte[] rowData)
        {
            int singleByte = 0;
            int writeIndex = 0;
            int btWidthReal = Math.Min(useRowWidth, bitmap.Width);
            for (int col = 0; col < btWidthReal; col++)
            {
                Color pixelColor = bitmap.GetPixel(col, row);
                // A pixel counts as dark only if its alpha exceeds 100 and its gray value is 192
                // or less, so transparent or light pixels stay 0.
                if (pixelColor.A > MAX_WIDTH && BRAVATIXBitmap.ToGrayColor(pixelColor.R, pixelColor.G, pixelColor.B) <= 192)
                {
                    singleByte |= (1 << (7 - (col % 8)));
                }
                if ((col+1) % 8 == 0)
                {
                    rowData[writeIndex++] = (byte)singleByte;
                    singleByte = 0;
                }
            }
            // Writes the leftover bits of an incomplete last byte, for example the 2 bits of a
            // 10-pixel row, if the array has room for them.
            if (btWidthReal % 8 != 0 && writeIndex < rowData.Length)
            {
                rowData[writeIndex] = (byte)singleByte;
            }
        }

        /**
         * 图片原始宽度，需要取压缩后，设备能接收的打印数据
         */
        protected static Bitmap CompressBitmap(Bitmap bitmap, int labelWidth, int labelHeight)
        {
            // Returns the same Bitmap instance when no scaling is needed. The caller then gets
            // back the object it passed in, not a copy.
            if(labelWidth == bitmap.Width && labelHeight == bitmap.Height){
                return bitmap;
            }

            int width = labelWidth;
            int height = labelHeight;
            Bitmap bm = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            //计算 原图转 w h 需要缩放比例 需要注意的是，实际图层绘制其实缩小一半就可以取得较好效果，但是职业标签条码容易失真。
            using (Graphics g = Graphics.FromImage(bm))
            {
                // Stretches the whole source onto the full target rectangle, so the aspect ratio
                // changes whenever the label proportions differ from the image's.
                g.DrawImage(bitmap, new Rectangle(0, 0, width, height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel);
            }
            return bm;
        }
    }
}
