/*
 * Drives one family of label printers over a byte-command protocol. Query methods send short
 * commands. DoAnalysisRespond splits the incoming bytes into 0x1e-led frames and copies status,
 * name, style, page progress and settings onto the channel or forwards them to its callback.
 * PrintLabel checks the stop and cancel flags, waits once for a status reply on the first page,
 * and then either sends ready-made commands or calls BuildLabelPrintSendData. That method converts
 * the image into run-length-compressed row commands. The style reply must arrive before printing,
 * because it supplies the dot width, DPI and RFID flag that the print path reads from the channel.
 */
using PelriRio.Bean;
using PelriRio.Print.Channel;
using PelriRio.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace PelriRio.Print.Device
{
    public class DeviceDPrinter : DeviceBase
    {
        #region device-information
        #region 需要判断的打印机状态
        /// <summary>
        /// In this class only CMD_ASK_STATUS, CMD_ASK_NAME, CMD_ASK_VERSION, CMD_ASK_STYLE and
        /// CMD_CANCEL_PRINT are sent, and their replies come back as 0x1e frames.
        /// </summary>
        public static readonly byte[] CMD_ASK_STATUS = { 16, 4, 1 };
        public static readonly byte[] CMD_ASK_ONSTATUS = { 16, 4, 2 };
        public static readonly byte[] CMD_ASK_ERRSTATUS = { 16, 4, 3 };
        public static readonly byte[] CMD_ASK_PAPERSTATUS = { 16, 4, 4 };
        public static readonly byte[] CMD_CANCEL_PRINT = { 16, 5, 1 };
        public static readonly byte[] CMD_ASK_NAME = { (byte)16, (byte)7, (byte)1 };
        public static readonly byte[] CMD_ASK_VERSION = { (byte)16, (byte)7, (byte)3 };
        public static readonly byte[] CMD_ASK_STYLE = { (byte)16, (byte)7, (byte)4 };

        /// <summary>
        /// 一行的数据
        /// </summary>
        public static readonly byte[] CMD_SPACE_LINE = { 27, 74, 1 };
        /// <summary>
        /// Appended as the footer after the row data of every label in BuildLabelPrintSendData.
        /// </summary>
        public static readonly byte[] ORDER_END_CMD = { 12 };
        public static readonly byte[] ORDER_BMPLINE = { 22 };
        public static readonly byte[] ORDER_COMPRESSLINE = { 24 };
        public static readonly byte[] ORDER_HEADER = { 23 };
        public static readonly byte ORDER_SAME_LINE = 26;
        public static readonly byte ORDER_SPACE_LINE = 21;

        #region 未补充文档的节点
        /// <summary>
        /// CMD_CAP_CTRL and CMD_ASK_BUFFER hold identical bytes. Of this group, CMD_CAP_BATTERY,
        /// CMD_CAP_DENSITY and CMD_CAP_COMPOSITE are the ones this class sends.
        /// </summary>
        public static readonly byte[] CMD_CAP_CTRL = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 80 };
        public static readonly byte[] CMD_ASK_BUFFER = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 80 };

        public static readonly byte[] CMD_CAP_QUALITY = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 81 };

        public static readonly byte[] CMD_CAP_BATTERY = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 82 };

        public static readonly byte[] CMD_CAP_DENSITY = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 83 };

        public static readonly byte[] CMD_CAP_SPEED = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 84 };

        public static readonly byte[] CMD_CAP_GAPTYPE = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 85 };

        public static readonly byte[] CMD_CAP_COMPOSITE = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 86 };

        public static readonly byte[] CMD_CAP_DATASIZE = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 87 };

        //查询标签长度
        public static readonly byte[] ORDER_QUERY_LEN = { 29, 40, 72, 2, 0, 49, 48 };
        //查询打印机电量
        public static readonly byte[] ORDER_QUERY_BATTERY = { 29, 40, 72, 2, 0, 50, 48 };
        //查询连接方式
        public static readonly byte[] ORDER_QUERY_CONNECT_TYPE = { 29, 40, 72, 2, 0, 51, 48 };

        public static readonly byte[] CMD_CAP_GETUPGRADECODE = { 16, 27, 16, 27, 32, 22, 9, 48, 2, 16, 88 };

        public static readonly byte[] CMD_CAP_SETUPGRADECODE = { 16, 27, 16, 27, 32, 22, 9, 48, 6, 16, 89 };
        #endregion
        #endregion
        #endregion

        public const byte CMD_PRINT_STEP = 91;
        public const byte CMD_FLOW_OFF = 92;
        public const byte CMD_FLOW_ON = 93;
        public const byte CMD_PRINT_CANCEL = 94;

        /// <summary>
        /// Becomes true once any style reply has been parsed, even one with fewer than four fields.
        /// While false, a status reply does not trigger a fresh style query.
        /// </summary>
        private bool HasGottenStyle = false;



        public DeviceDPrinter(BRAVATIXChannelBase channel)
        {
            MChannel = channel;
        }

        /// <summary>
        /// Always true, so the first page of every job waits for a status reply.
        /// </summary>
        private readonly bool isCheckPrintState = true;//CPCL打印流程中，是否检查打印机当前状态

        

        /// <summary>
        /// 拆分一行位图信息，去掉首尾的空白字节
        /// </summary>
        private byte[] BitmapRowToBytesArray(Bitmap bitmap, int row, int useRowWidth)
        {
            // The buffer holds exactly useRowWidth bytes, so trailing zero bytes can be trimmed.
            // The resulting row command either skips leading zero bytes by offset or, for short
            // rows, sends them all.
            byte[] buffer = new byte[useRowWidth];//由于要过滤末尾的0，定义一个一行刚好接受的字节数量
            // The width is passed in pixels, hence the factor of 8. Pixels beyond the bitmap leave
            // their bytes at 0.
            GetPixelsToByteArray(bitmap, row, useRowWidth * 8, ref buffer);//获取文件字节，如果宽度大，还是会全部填充0;  只有1与0，相当于getpixel==black与white，不判断a及brightness

            int effectiveIndex = buffer.Length - 1;//定义尾部跳过
            int preIdx = 0;//头部跳过字节
            for (; effectiveIndex >= 0; effectiveIndex--)
            {
                if (buffer[effectiveIndex] != 0)
                {
                    break;
                }
            }
            // An all-blank row returns the shared static array. BuildLabelPrintSendData recognises
            // a blank row by this exact 3-byte shape, and the array must not be modified.
            if (effectiveIndex < 0)
            {
                return CMD_SPACE_LINE;
            }
            // Stops at effectiveIndex, so at least one byte of data is always sent.
            while (preIdx < effectiveIndex && buffer[preIdx] == 0)//preIdx可以为effectiveIndex
            {
                preIdx++;
            }
            int incre = 0;
            byte[] byteCmd;
            // Offset form 31,43,offset,count,data. Example: bytes [0,0,0,0x0F,0xF0,0...] give
            // effectiveIndex 4 and preIdx 3, which produce 31,43,3,2,0x0F,0xF0.
            if (effectiveIndex > 2)
            {
                byteCmd = new byte[4 + effectiveIndex - preIdx + 1];
                byteCmd[incre++] = 31;
                byteCmd[incre++] = 43;
                byteCmd[incre++] = (byte)preIdx;
                byteCmd[incre++] = (byte)(effectiveIndex - preIdx + 1);
                for (int i = preIdx; i <= effectiveIndex; i++)
                {
                    byteCmd[incre++] = buffer[i];
                }
            }
            else
            {
                // When the last non-zero byte is at index 2 or lower, the short form
                // 31,42,count,data is used and leading zeros are kept. Example: [0,0x80,0...]
                // gives 31,42,2,0,0x80.
                byteCmd = new byte[3 + effectiveIndex + 1];
                byteCmd[incre++] = 31;
                byteCmd[incre++] = 42;
                byteCmd[incre++] = (byte)(effectiveIndex + 1);

                for (int i = 0; i <= effectiveIndex; i++)
                {
                    byteCmd[incre++] = buffer[i];
                }
            }
            return byteCmd;
        }

        /// <summary>
        /// Turns the label bitmap into a header, the compressed row commands and a footer. With
        /// outData null the result goes straight to MChannel, and when MChannel is also null
        /// nothing is sent; otherwise it is appended to outData. lineCount counts emitted row
        /// commands, not pixel rows. Returns false only if an exception is thrown.
        /// </summary>
        public override bool BuildLabelPrintSendData(int printerwidth, int dpi, Bitmap bmpsrc, int labelWidth, int labelHeight, int pageTotal, int pageIdx, List<byte> outData, out int lineCount)
        {
            // Writes the source image to a temp file on every call.
            BRAVATIXFile.SaveBitmapToTempFile("dzimg_a.png", bmpsrc);

            // A DPI of 0, which is the channel default before a style reply, falls back to 203. A
            // label size of 0 or less falls back to the image size.
            if (dpi == 0)
            {
                dpi = 203;
            }
            if (labelWidth <= 0){
                labelWidth = bmpsrc.Width;
            }
            if (labelHeight <= 0){
                labelHeight = bmpsrc.Height;                
            }
            //进行图片压缩
            Bitmap bitmap = CompressBitmap(bmpsrc, labelWidth, labelHeight);//压缩之后，就是printer点阵数据了

            // After CompressBitmap the bitmap is at label size. printerwidth is in millimetres; 0
            // derives it from the bitmap width plus 1 mm, so the printer limit never clips the
            // image.
            if (printerwidth == 0){
                printerwidth = (int)(UnitConvert.Px2MMByDpi(bitmap.Width, dpi) + 1);
            }
            // The row width in bytes is taken from the narrower of the printer and the image.
            // Example: 380 px gives 47.5, rounded up to 48 bytes.
            int useRowWidth = (int)Math.Ceiling((Math.Min(UnitConvert.MM2PxByDpi(printerwidth, dpi), bitmap.Width) / 8.0f));

            List<byte> PrintCmds = new List<byte>();//每一行，都作为cmds的一条

            int bitmapHeightIndex = bitmap.Height;
            lineCount = 0;//打印行数
            try
            {
                // lastspaceline counts pending blank rows and lastsameline counts pending repeats
                // of datalast. At most one of the two is non-zero when a run is flushed.
                int lastspaceline = 0;
                int lastsameline = 0;
                byte[] datalast = null;

                for (int m = 0; m < bitmapHeightIndex; m++)
                {
                    byte[] data = BitmapRowToBytesArray(bitmap, m, useRowWidth);
                    // Blank row. Pending repeats are flushed first so they stay in order before
                    // the feed.
                    if (data.Length == 3 && data[0] == 27 && data[1] == 74)
                    {
                        // Repeats go out as 31,46,n in chunks of at most 255, because n is a
                        // single byte. Example: 300 repeats become n=255 then n=45, adding 2 to
                        // lineCount.
                        while(lastsameline > 0)
                        {
                            int len = lastsameline > 255 ? 255 : lastsameline;
                            PrintCmds.AddRange(new byte[3] { 31, 46, (byte)len });
                            lineCount++;
                            lastsameline -= len;
                        }
                        lastsameline = 0;

                        lastspaceline++;
                        continue;
                    }
                    // A data row ends the blank run, which is sent as 27,74,n feeds in chunks of
                    // at most 255.
                    while (lastspaceline > 0)
                    {
                        int lastspace = lastspaceline > 255 ? 255 : lastspaceline;
                        PrintCmds.AddRange(new byte[3] { 27, 74, (byte)lastspace });
                        lineCount++;
                        lastspaceline -= lastspace;
                    }

                    // datalast survives blank runs, so a row equal to the last printed row is
                    // encoded as a repeat even after a gap of blank lines.
                    if (BRAVATIXByte.Same(datalast, data))
                    {
                        lastsameline++;
                        continue;
                    }
                    while (lastsameline > 0)
                    {
                        int lastsame = lastsameline > 255 ? 255 : lastsameline;
                        PrintCmds.AddRange(new byte[3] { 31, 46, (byte)lastsame });
                        lineCount++;
                        lastsameline -= lastsame;
                    }

                    lastsameline = 0;
                    // A new distinct row is sent in full and becomes the reference for repeat
                    // detection.
                    PrintCmds.AddRange(data);
                    lineCount++;
                    datalast = data;
                }

                //处理尾部可能剩余的空白行
                if (lastsameline > 0)
                {
                    // Flushes whichever run is still open at the bottom of the image.
                    while (lastsameline > 0)
                    {
                        int lastsame = lastsameline > 255 ? 255 : lastsameline;
                        PrintCmds.AddRange(new byte[3] { 31, 46, (byte)lastsame });
                        lineCount++;
                        lastsameline -= lastsame;
                    }
                }
                if (lastspaceline > 0)
                {
                    while (lastspaceline > 0)
                    {
                        int lastspace = lastspaceline > 255 ? 255 : lastspaceline;
                        PrintCmds.AddRange(new byte[3] { 27, 74, (byte)lastspace });
                        lineCount++;
                        lastspaceline -= lastspace;
                    }
                }

                // The header bytes are fixed and do not depend on the label.
                byte[] imgbytes = PrintCmds.ToArray();

                byte[] HeaderCmds = new byte[] { 27, 64, 31, 39, 1, 48, 0x88 };
                byte[] FooterCmds = ORDER_END_CMD;

                // outData lets a caller collect the full data for several labels and send it
                // together, per the comment below.
                if (outData == null){
                    if (MChannel != null){
                        MChannel.SendData(HeaderCmds);
                        MChannel.SendData(imgbytes);
                        MChannel.SendData(FooterCmds);
                    }
                }
                else
                {//切圆时。要统一传出打印数据
                    outData.AddRange(HeaderCmds);
                    outData.AddRange(imgbytes);
                    outData.AddRange(FooterCmds);
                }

                //测试代码
                List<byte> bytes = new List<byte>();
                // Builds a second copy of the data, renders it back to an image, and writes that
                // image plus a command dump to temp files on every call. This happens after the
                // data has already been sent.
                bytes.AddRange(HeaderCmds);
                bytes.AddRange(imgbytes);
                bytes.AddRange(FooterCmds);

                List<string> zcmds;
                var bitmapdr = BRAVATIXBitmap.DPrinterDataToBmp(bytes, out zcmds);
                BRAVATIXFile.SaveBitmapToTempFile("dpimg_z.png", bitmapdr);
                BRAVATIXFile.SaveStringToFile("dpimg_z.txt", BRAVATIXString.ListStrToStr(zcmds, " "));
            }
            catch (Exception ex)
            {
                // lineCount was set before the try, so on failure it holds the commands counted so
                // far.
                Clog.V(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// buffer必然以30开头，否则丢弃。
        /// </summary>
        public override void DoAnalysisRespond(byte[] buffer, int m)
        {
            // Works through m bytes frame by frame. Each frame is 0x1e, a RESPOND_ code and a
            // code-specific payload, and skipNum is the frame's length. Frames too short for their
            // code make the method return, leaving the rest unparsed.
            while (m > 0)
            {
                Clog.V("应答:" + BRAVATIXString.ByteToHexStr(buffer, m));

                // Resynchronises by dropping bytes up to the next 0x1e. If there is none, m
                // becomes 0 and the loop ends.
                if (buffer[0] != 0x1e){
                    int i = 0;
                    for (; i < m; i++)
                    {
                        if (buffer[i] == 0x1e){
                            break;
                        }
                    }
                    buffer = buffer.Skip(i).ToArray();
                    m -= i;
                }
                else
                {
                    // A single 0x1e byte cannot be parsed yet.
                    if (m < 2)
                    {
                        Clog.V("????");
                        return;//再继续接收，其实不可能有小于2位的了
                    }
                    int skipNum = 1;
                    int allnum = m;
                    // An unknown code keeps skipNum at 1, so only the 0x1e byte is dropped and the
                    // scan resumes at the next 0x1e.
                    switch (buffer[1])
                    {
                        case RESPOND_PROGRESS:
                            if (allnum < 3)//如果只取到进度应答的前1个字节，强行尾部去掉1
                            {
                                return;
                            }
                            skipNum = 3;
                            // The byte is the printer's page count, and it saturates at 255.
                            int total = buffer[2];
                            //量太大，尝试跳过
                            Clog.D("PROGRESS:" + BRAVATIXString.ByteToHexStr(buffer, 3));
                            if (MChannel != null){
                                MChannel.MCallback?.OnProgressFinishPage(MChannel.MDoPrint, total);//在UI中显示已打印的总页数，就好了
                                if (total == 255){
                                    MChannel.PageNum255++;
                                }
                                // Each report of 255 counts one more page past 254. The first 255
                                // gives 255 and the second gives 256.
                                MChannel.PagePrintNum = total < 255 ? total : 254 + MChannel.PageNum255;//返回的是任务起始的页序，如6小于255则无所谓，大于
                                // When the count reaches TotalPageNum (set by PrintLabel on page
                                // 1), the callback decides whether the whole job is done and the
                                // print flow is stopped.
                                if (MChannel.PagePrintNum >= (MChannel.TotalPageNum))
                                {//任务最后1张完成时，返回的总页码就是任务总量时，在这里开始判断一次是否结束，以免有的打印机打印结束后不考虑断开连接。
                                    //开始判断是否全部完成
                                    if (MChannel?.MCallback?.OnProgressFinishAll(MChannel.MDoPrint, false) == true)
                                        MChannel.MDoPrint?.StopPrint();
                                }
                            }
                            break;
                        case RESPOND_STATUS:
                            if (allnum < 4)//如果只取到进度应答的前1个字节，强行尾部去掉1
                            {
                                return;
                            }
                            skipNum = 4;
                            // Frame 0x1e,2,status,flag. Any non-zero status sets isstopwritedata,
                            // which PrintLabel checks before and after each page.
                            uint status = buffer[2];
                            SetDeviceStatus(status);
                            // Clearing isquerystate releases the up-to-60-second wait in
                            // PrintLabel.
                            MChannel.isstopwritedata = status != 0; //除了缺电告警，缺纸缺带，开盖告警之外的状态，都发送停止
                            //缺电告警这里，只控制一下程序电量即可。暂时不弹界面。
                            MChannel.isquerystate = false;

                            // With no error and a non-zero flag byte, the style is queried again,
                            // but only after an earlier style reply has set HasGottenStyle.
                            if (!MChannel.isstopwritedata && buffer[3] > 0) //没有致命错误，并且也没缺纸缺带
                            {//当走这里的时候，还没打印，所以DoAnalysisRespond没有来获取StyleLabel信息，等打印准备好了，再永久获取一次
                                if (HasGottenStyle)
                                    GetPrinterStyle();//记数型号，每次都去获取更新是否缺纸缺带。
                            }
                            break;
                        case RESPOND_BUFFERSIZE:
                            // These three codes are only consumed, at fixed lengths of 4, 3 and 3
                            // bytes.
                            skipNum = 4;
                            break;
                        case RESPOND_USBCTRL:
                            skipNum = 3;
                            break;
                        case RESPOND_CANCEL:
                            skipNum = 3;
                            // The cancel acknowledgement that follows DoCancelPrint clears the
                            // channel status and records that it arrived.
                            MChannel.ClearStatus();
                            MChannel.hasRespondCancel = true;
                            break;
                        case RESPOND_PRINTERNAME:
                            if (allnum < (3))
                            {
                                return;
                            }
                            // Frame 0x1e,6,len,name. The full len bytes must be present. The name
                            // is passed to callback code 6 and fills PrinterName only when that is
                            // empty.
                            int len1 = buffer[2];
                            if (allnum < (len1 + 3))
                            {
                                return;
                            }
                            byte[] name = new byte[len1];
                            Array.Copy(buffer, 3, name, 0, len1);
                            MChannel.respondName = Encoding.ASCII.GetString(name);
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 6, MChannel.respondName);
                            if (string.IsNullOrEmpty(MChannel.PrinterName))
                            {
                                MChannel.PrinterName = MChannel.respondName;
                            }
                            skipNum = 3 + len1; //总长不同，降低兼容性了
                            break;
                        case RESPOND_RANDOM:
                            if (allnum < 6)//获取打印机随机数
                            {
                                return;
                            }
                            name = new byte[4];
                            Array.Copy(buffer, 2, name, 0, 4);
                            skipNum = 6;
                            // The four bytes at offset 2 are read in machine byte order and
                            // reported as callback code 7.
                            uint random = BitConverter.ToUInt32(name, 0);
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 7, random + "");
                            break;
                        case RESPOND_STYLE:
                            if (allnum < (3))
                            {
                                return;
                            }
                            // Frame 0x1e,8,len,text. Hyphens become underscores before splitting,
                            // so "PRN-380-203-..." yields style PRN, maximum dots 380 and DPI 203.
                            // These values become the printerwidth and dpi passed to
                            // BuildLabelPrintSendData.
                            len1 = buffer[2];
                            if (allnum < (len1 + 3))
                            {
                                return;
                            }
                            skipNum = 3 + len1;
                            name = new byte[len1];
                            Array.Copy(buffer, 3, name, 0, len1);
                            HasGottenStyle = true;
                            string name1 = Encoding.ASCII.GetString(name);//PRN-380-203-31,xxxxxxx
                            name1 = name1.Replace("-", "_");
                            string[] ss = name1.Split('_');//获取样式名
                            if (ss.Length >= 4)
                            {
                                MChannel.m_Style = ss[0];

                                MChannel.m_MAXDOT = BRAVATIXString.Str2Int(ss[1], 0);
                                MChannel.m_DPI = BRAVATIXString.Str2Int(ss[2], 0);
                                int rfidcompress = BRAVATIXString.Str2Int(ss[3], 0);
                                // The fourth field is a code: 11 sets RFID only, 21 compression
                                // only, 31 both, and any other value neither.
                                switch (rfidcompress)//把标签压缩定义切换过来
                                {
                                    case 11:
                                        MChannel.m_RFID = true;
                                        MChannel.m_COMPRESS = false;
                                        break;
                                    case 21:
                                        MChannel.m_RFID = false;
                                        MChannel.m_COMPRESS = true;
                                        break;
                                    case 31:
                                        MChannel.m_RFID = true;
                                        MChannel.m_COMPRESS = true;
                                        break;
                                    default:
                                        MChannel.m_RFID = false;
                                        MChannel.m_COMPRESS = false;
                                        break;
                                }
                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 8, name1);
                            }
                            break;
                        case RESPOND_BATTERY:
                            // Frame 0x1e,9,level. The level is reported as callback code 9.
                            if (buffer.Length < (3))
                            {
                                return;
                            }
                            skipNum = 3;
                            int batteryV = buffer[2];
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 9, batteryV + "");
                            break;
                        case RESPOND_VERSION:
                            if (allnum <= (3))
                            {
                                return;//再继续接收，其实不可能有小于2位的了
                            }
                            // The version text has no length byte, so the last received byte must
                            // be 0. Everything after the two header bytes, capped at 32, is taken
                            // as the version.
                            if (buffer[allnum - 1] != 0)
                            {//这个设备一定会给一个0结尾。
                                return;
                            }
                            // Example: 10 bytes received gives strlen 8 and skipNum 10, so the
                            // whole read is consumed.
                            int strlen = (allnum - 2) > 32 ? 32 : allnum - 2;
                            skipNum = strlen + 2;//实际上这里不会小于
                            name = new byte[strlen];
                            Array.Copy(buffer, 2, name, 0, strlen);
                            string version = Encoding.ASCII.GetString(name);
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 10, version);
                            break;
                        case RESPOND_SPEED:
                            if (allnum < 3)
                            {
                                return;
                            }
                            skipNum = 3;
                            var speed = buffer[2];
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 11, speed + "");
                            break;
                        case RESPOND_GAPTYPE:
                            if (allnum < 3)
                            {
                                return;
                            }
                            skipNum = 3;
                            var type = buffer[2];
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 12, type + "");
                            break;
                        case RESPOND_DENSITY:
                            if (allnum < 3)
                            {
                                return;
                            }
                            skipNum = 3;
                            var density = buffer[2];
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 14, density + "");
                            break;
                        case RESPOND_COMPOSITE:
                            if (allnum < 6)
                            {
                                return;
                            }
                            skipNum = 6;
                            name = new byte[4];
                            Array.Copy(buffer, 2, name, 0, 4);
                            if (MChannel?.MCallback != null){
                                // The four composite bytes are reported under the same codes as
                                // the single replies: battery 9, density 14, speed 11 and gap type
                                // 12.
                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 9, name[0] + "");
                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 14, name[1] + "");
                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 11, name[2] + "");
                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 12, name[3] + "");
                            }
                            break;
                        case RESPOND_ACK:
                            if (allnum < 3)
                            {
                                return;
                            }
                            skipNum = 3;
                            break;
                        // Code 255 frames are 6 bytes long and are consumed without any callback.
                        case 255:
                            if (allnum < 6)
                            {
                                return;
                            }
                            skipNum = 6;
                            name = new byte[4];
                            Array.Copy(buffer, 2, name, 0, 4);
                            break;
                    }
                    // Returns when the frame used up the remaining data; otherwise the next frame
                    // is parsed.
                    if (m <= skipNum) //如果当前数据全都应答了，返回接收下一次
                    {
                        return;
                    }
                    buffer = buffer.Skip(skipNum).ToArray();
                    m -= skipNum;
                }
            }
        }

        public override void SetDeviceStatus(uint status)
        {
            // Keeps the raw status on the channel and reports it as callback code 2.
            MChannel.status = status;
            MChannel?.MCallback?.OnPrintRespond(MChannel?.MDoPrint, 2, MChannel.status + "");
        }

        public override bool PrintLabel(BeanPage prtPage, int labelWidth, int labelHeight, int totalPage, int curPageNo)
        {
            // TotalPageNum is set only on page 1. The progress branch of DoAnalysisRespond
            // compares page counts against it.
            if (curPageNo == 1)
            {
                if (MChannel != null)
                {
                    MChannel.TotalPageNum = totalPage; //在这里设置总页数被很多地方用，包括打印速度等等
                }
            }
            // Stops before sending anything if an earlier status reply reported an error.
            if (MChannel.isstopwritedata == true)
            {
                printStatusStr = Clang.Get("STATE_STOPWRITE"); //包含缺纸、缺带告警
                Clog.V(printStatusStr);
                return false;
            }
            if (MChannel.NeedCancelPrint())
            {
                DoCancelPrint();
                return false;
            }
            //追加ESTPL查询状态
            if (isCheckPrintState && curPageNo == 1)
            {
                // Sends a status query and sleeps 1 s, then polls once a second for up to 60 s
                // until a status reply clears isquerystate. If no reply comes, printing continues
                // after the timeout.
                MChannel.isquerystate = true;
                QueryPrintingStatus();
                BRAVATIXTask.Sleep(1000);
                int queryNum = 0;
                while (MChannel.isquerystate && queryNum < 60)
                {
                    BRAVATIXTask.Sleep(1000);
                    queryNum++;
                }
                Clog.V("等待打印机状态应答=" + queryNum);
                if (MChannel.isstopwritedata == true)
                {
                    printStatusStr = Clang.Get("STATE_STOPWRITE"); //包含缺纸、缺带告警
                    Clog.V(printStatusStr);
                    return false;
                }
            }

            // CPCL pages carry ready-made commands, and these are sent as they are without
            // building an image.
            if (prtPage.useCPCL){ //本来属于TemplateCPCL，为了效率，特此处理一下，不去进行两次文件读写得来。
                if (prtPage.m_cmds != null && prtPage.m_cmds.Count > 0)
                {
                    for (int n = 0; n < prtPage.m_cmds.Count; n++)
                    {
                        MChannel?.SendData(prtPage.m_cmds[n]);
                    }
                }
            }else{
                // For RFID printers the page's commands are sent before the image data.
                if (MChannel != null && MChannel.m_RFID && prtPage.m_cmds != null && prtPage.m_cmds.Count > 0)
                {
                    for (int n = 0; n < prtPage.m_cmds.Count; n++)
                    {
                        MChannel?.SendData(prtPage.m_cmds[n]);
                    }
                }

                int lineCount;
                // Passing null for outData makes BuildLabelPrintSendData send directly through
                // MChannel.
                if (!BuildLabelPrintSendData(MChannel.m_MAXDOT, MChannel.m_DPI, prtPage.m_bmp, labelWidth, labelHeight, totalPage, curPageNo, null, out lineCount))
                {
                    return false;
                }
            }

            // Checks again after sending, so a cancel or error raised during the page makes this
            // page report failure.
            if (MChannel.NeedCancelPrint()){
                DoCancelPrint();
                return false;
            }
            if (MChannel.isstopwritedata == true)
            {
                printStatusStr = Clang.Get("STATE_STOPWRITE");
                Clog.V(printStatusStr);
                return false;
            }
            return true;
        }


        public override bool SendInitialCmds(bool bGetInfo = true)
        {
            //获取一次打印机名称和样式
            //开启再关掉连接，也不要重复获取打印机信息，因为有时候没插入标签，连接打印机不成功，要使用离线标签参数设置
            if (bGetInfo)
            {
                // Replies arrive later through DoAnalysisRespond; the style reply fills the dot
                // width, DPI and RFID settings. The status query is sent even when bGetInfo is
                // false.
                GetPrinterName();
                GetPrinterStyle();
            }
            QueryPrintingStatus();
            return true;
        }

        public override void DoCancelPrint()
        {
            printStatusStr = Clang.Get("STATE_USERCANCEL");
            Clog.V(printStatusStr);
            // The printer's RESPOND_CANCEL reply then clears the channel status in
            // DoAnalysisRespond.
            MChannel.SendData(CMD_CANCEL_PRINT);

            MChannel.needcanceling = false;//必须在这里取消标志，以免多离线任务打不了
        }

        public override void GetPrinterName()
        {
            MChannel.SendData(CMD_ASK_NAME);
        }

        public override void GetPrinterBattery()
        {
            MChannel.SendData(CMD_CAP_BATTERY);
        }

        public override void GetPrinterVersion()
        {
            MChannel.SendData(CMD_ASK_VERSION);
        }

        public override void GetPrinterStyle()
        {
            MChannel.SendData(CMD_ASK_STYLE);
        }

        public override void QueryPrintingStatus()
        {
            MChannel.SendData(CMD_ASK_STATUS);
        }

        /// <summary>
        /// 查询打印机的综合设置和浓度
        /// </summary>
        public override void QueryPrinterSetting()
        {
            // Composite and density replies are parsed as RESPOND_COMPOSITE and RESPOND_DENSITY.
            MChannel.SendData(CMD_CAP_COMPOSITE);
            MChannel.SendData(CMD_CAP_DENSITY);
        }
        /// <summary>
        /// 设置接收打印成功的消息。
        /// </summary>
        public override void SetPrintSuccess(int totalpage, int curpage)
        {
            // Builds a progress frame and parses it like a real reply, so the page count and
            // job-finish checks run the same way. curpage is cast to byte, so only its low 8 bits
            // are kept, and 255 goes through the PageNum255 counting.
            byte[] printRecordSimulate = new byte[] { 0x1e, 0x01, (byte)curpage };
            //此应答相对CPCL来说，响应较快，可以给打印引擎执行，简化打印引擎代码
            DoAnalysisRespond(printRecordSimulate, 3);
        }
    }
}
