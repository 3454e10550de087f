/*
 * Drives one label-printer protocol: a label bitmap becomes row commands with run counts for blank
 * rows and repeated rows and optional per-row run-length compression, framed by a 13-byte header
 * and an end byte and written through the owning channel. The same object parses the printer's
 * 0x1E-prefixed response frames, updating the channel's status flags, page counters and learned
 * capabilities (DPI, maximum dots, RFID, compression) and reporting values through the channel's
 * callback. PrintLabel ties both together by waiting for a status answer before the first page and
 * checking the channel's cancel and stop flags before and after sending.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using PelriRio.Bean;
using PelriRio.Print.Channel;
using PelriRio.Utils;

namespace PelriRio.Print.Device
{
    public class DeviceT20 : DeviceBase
    {
        /// <summary>
        /// Set once a style frame (type 8) has been parsed; a later status frame asks for the style
        /// again only when this is true.
        /// </summary>
        private bool HasGottenStyle;

        public DeviceT20(BRAVATIXChannelBase channel)
        {
            MChannel = channel;
        }

        /// <summary>
        /// Returns false only when an exception is thrown, after logging its message. With outData
        /// null the header, row data and end byte go out as three SendData calls (nothing is sent
        /// if MChannel is null, yet true is returned); otherwise the same bytes are appended to
        /// outData. lineCount counts emitted commands, not bitmap rows.
        /// </summary>
        public override bool BuildLabelPrintSendData(int printerwidth, int dpi, Bitmap bmpsrc, int labelWidth, int labelHeight, int pageTotal, int pageIdx, List<byte> outData, out int lineCount)
        {
            BRAVATIXFile.SaveBitmapToTempFile("t20img_a.png", bmpsrc);
            if (dpi == 0)
            {
                dpi = 203;
            }
            // Non-positive label sizes fall back to the bitmap's own size before CompressBitmap
            // scales it.
            if (labelWidth <= 0) labelWidth = bmpsrc.Width;
            if (labelHeight <= 0) labelHeight = bmpsrc.Height;
            Bitmap bmparg = CompressBitmap(bmpsrc, labelWidth, labelHeight);

            // With no printer width given, it is derived from the scaled bitmap's width in
            // millimetres plus one, truncated; a converted width of 50.04 becomes 51.
            if (printerwidth == 0)
            {
                printerwidth = (int)(UnitConvert.Px2MMByDpi(bmparg.Width, dpi) + 1);
            }
            // Bytes per row: the narrower of the printer width in pixels and the bitmap width,
            // divided by 8 and rounded up, e.g. 401 pixels give 51 bytes.
            int useRowWidth = (int)Math.Ceiling((Math.Min(UnitConvert.MM2PxByDpi(printerwidth, dpi), bmparg.Width)) / 8.0f);

            List<byte> sendbuf = new List<byte>();
            int imgwidth = bmparg.Width;
            int imgheight = bmparg.Height;
            int orgheight = imgheight;
            int heightBlankPixel = 0;
            lineCount = 0;
            try
            {
                // bHasNotWrite stays true until the first non-blank row, so leading blank rows are
                // only counted in heightBlankPixel and reported in the header rather than sent;
                // nBlankSpaceCount and nSameTimes hold pending runs of blank rows and of rows
                // equal to the last emitted one.
                bool bHasNotWrite = true;
                int nBlankSpaceCount = 0;
                int nSameTimes = 0;
                byte[] oldbuffer = null;
                for (int index = 0; index < imgheight; index++)
                {
                    byte[] buffer;
                    if (MChannel.m_COMPRESS)
                    {
                        buffer = BitmapRowToBytesArrayCompress(bmparg, index, useRowWidth);
                    }
                    else
                    {
                        buffer = BitmapRowToBytesArray(bmparg, index, useRowWidth);
                    }
                    // Both row encoders return exactly ORDER_ONE_LINE for an all-zero row, and no
                    // non-blank encoding is two bytes starting with 0x15, so this test picks out
                    // blank rows.
                    if (buffer.Length == 2 && buffer[0] == DeviceT20.ORDER_ONE_LINE[0])
                    {
                        // A pending run of repeated rows is flushed before the blank run starts so
                        // the printer replays rows in order; runs longer than 255 are split, e.g.
                        // 300 becomes counts 255 and 45.
                        while (nSameTimes > 0)
                        {
                            int repeat = (nSameTimes > 255) ? 255 : nSameTimes;
                            sendbuf.AddRange(new[] { DeviceT20.ORDER_SAME_LINE, (byte)repeat });
                            lineCount++;
                            nSameTimes -= repeat;
                        }
                        nSameTimes = 0;
                        if (bHasNotWrite)
                        {
                            heightBlankPixel++;
                        }
                        else
                        {
                            nBlankSpaceCount++;
                        }
                        continue;
                    }
                    while (nBlankSpaceCount > 0)
                    {
                        int repeat = (nBlankSpaceCount > 255) ? 255 : nBlankSpaceCount;
                        sendbuf.AddRange(new[] { DeviceT20.ORDER_SPACE_LINE, (byte)repeat });
                        lineCount++;
                        nBlankSpaceCount -= repeat;
                    }
                    nBlankSpaceCount = 0;
                    bHasNotWrite = false;
                    // Repeat detection only runs in compressed mode and compares with the last
                    // emitted row, which blank rows do not replace: rows A, A, blank, A produce A,
                    // same 1, space 1, same 1.
                    if (MChannel.m_COMPRESS && BRAVATIXByte.Same(oldbuffer, buffer))
                    {
                        nSameTimes++;
                        continue;
                    }
                    while (nSameTimes > 0)
                    {
                        int repeat = (nSameTimes > 255) ? 255 : nSameTimes;
                        sendbuf.AddRange(new[] { DeviceT20.ORDER_SAME_LINE, (byte)repeat });
                        lineCount++;
                        nSameTimes -= repeat;
                    }
                    nSameTimes = 0;
                    sendbuf.AddRange(buffer);
                    lineCount++;
                    oldbuffer = buffer;
                }
                // Trailing runs are flushed after the loop; at most one of the two can be pending,
                // and trailing blank rows are sent as space lines rather than dropped like leading
                // ones.
                if (nSameTimes > 0)
                {
                    while (nSameTimes > 0)
                    {
                        int repeat = (nSameTimes > 255) ? 255 : nSameTimes;
                        sendbuf.AddRange(new[] { DeviceT20.ORDER_SAME_LINE, (byte)repeat });
                        lineCount++;
                        nSameTimes -= repeat;
                    }
                }
                if (nBlankSpaceCount > 0)
                {
                    while (nBlankSpaceCount > 0)
                    {
                        int repeat = (nBlankSpaceCount > 255) ? 255 : nBlankSpaceCount;
                        sendbuf.AddRange(new[] { DeviceT20.ORDER_SPACE_LINE, (byte)repeat });
                        lineCount++;
                        nBlankSpaceCount -= repeat;
                    }
                }
                // height covers every row after the leading blank ones and is split into low and
                // high bytes: 600 rows give nHL 88 and nHH 2.
                int height = orgheight - heightBlankPixel;
                int nHL = height % 256;
                int nHH = height / 256;
                int sL = heightBlankPixel % 256;
                int sH = heightBlankPixel / 256;
                int imgL = 0, imgH = 0, imgM = 0, imgM2 = 0;
                byte[] aData = sendbuf.ToArray();

                // The body length goes into the header as four little-endian bytes; 70000
                // (0x011170) gives 0x70, 0x11, 0x01, 0x00.
                int tmp0 = aData.Length;
                imgL = tmp0 & 0xFF;
                imgH = (tmp0 >> 8) & 0xFF;
                imgM = (tmp0 >> 16) & 0xFF;
                imgM2 = (tmp0 >> 24) & 0xFF;
                // The printer width is stored as a single byte, and the page total and index are
                // clamped to 255 before the same cast.
                byte[] cmdattr = BuildPrintBitmapHeadCmd(nHL, nHH, sL, sH, printerwidth, 0, Math.Min(255, pageTotal), Math.Min(255, pageIdx), imgL, imgH, imgM, imgM2);
                byte[] end = DeviceT20.ORDER_END_CMD;

                if (outData == null)
                {
                    if (MChannel != null)
                    {
                        MChannel.SendData(cmdattr);
                        MChannel.SendData(aData);
                        MChannel.SendData(end);
                    }
                }
                else
                {
                    outData.AddRange(cmdattr);
                    outData.AddRange(aData);
                    outData.AddRange(end);
                }
            }
            catch (Exception ex)
            {
                Clog.V(ex.Message);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Encodes one row as ORDER_ONE_LINE when blank, as a plain 0x16 line when no run of equal
        /// bytes from the first non-zero byte onward exceeds 2, or else as a 0x18 line of
        /// run-length groups ended by a 0 byte. Zero bytes after the last non-zero byte are never
        /// sent. Example: 00 00 00 00 FF FF FF FF FF 12 34 becomes 18 84 00 85 FF 02 12 34 00.
        /// </summary>
        private byte[] BitmapRowToBytesArrayCompress(Bitmap bitmap, int row, int useRowWidth)
        {
            //step1:读取一行，求取最后一个非0像素
            //step2:将得到的数据按照游程编码算法编码
            byte[] orginalBuffer = new byte[useRowWidth];
            GetPixelsToByteArray(bitmap, row, useRowWidth * 8, ref orginalBuffer);

            int endIndex = orginalBuffer.Length - 1;
            for (; endIndex >= 0; endIndex--)
            {
                if (orginalBuffer[endIndex] != 0)
                {
                    break;
                }
            }
            if (endIndex < 0)      //处理1：所有数据都是0的情况
            {
                return ORDER_ONE_LINE;
            }

            // The search stops at endIndex, which is known to be non-zero, so startIndex never
            // passes it.
            int startIndex = 0;
            for (; startIndex < endIndex; startIndex++)
            {
                if (orginalBuffer[startIndex] != 0)
                {
                    break;
                }
            }
            //将相同的数字计数
            List<RepeatCount> columnCounts = new List<RepeatCount>();
            int maxColumnCount = 0;
            //先把连续的0处理掉
            if (startIndex > 0)
            {
                // The leading zero run is recorded as a group but left out of maxColumnCount, so
                // on its own it never switches the row to compressed form.
                RepeatCount column = new RepeatCount() { Count = startIndex, Value = 0 };
                columnCounts.Add(column);
            }
            // start marks the beginning of the current run and each change of byte value closes
            // it; the loop leaves the last run open, so it is closed after the loop.
            int start = startIndex, end = startIndex + 1;
            for (; end <= endIndex; end++)
            {
                //遇到后一个数据和前一个数据不一样
                if (orginalBuffer[start] != orginalBuffer[end])
                {
                    RepeatCount column = new RepeatCount() { Count = end - start, Value = orginalBuffer[start] };
                    columnCounts.Add(column);
                    start = end;
                    if (column.Count > maxColumnCount)
                    {
                        maxColumnCount = column.Count;
                    }
                }
            }
            RepeatCount lastColumn = new RepeatCount() { Count = end - start, Value = orginalBuffer[start] };
            columnCounts.Add(lastColumn);
            if (lastColumn.Count > maxColumnCount)
            {
                maxColumnCount = lastColumn.Count;
            }

            // In plain form the row is sent from byte 0, leading zeros included, after a one-byte
            // count of endIndex + 1.
            if (maxColumnCount <= 2) //如果没有数据超过3个，则使用普通方法发送
            {
                int i = 0;
                byte[] senddata = new byte[2 + endIndex + 1];
                senddata[i++] = ORDER_BMPLINE[0];
                senddata[i++] = (byte)(endIndex + 1);
                for (int index = 0; index <= endIndex; index++)
                {
                    senddata[i++] = orginalBuffer[index];
                }
                return senddata;
            }
            List<byte> sendbuf2 = new List<byte>(1) { (byte)(DeviceT20.ORDER_COMPRESSLINE[0]) };
            for (int i = 0; i < columnCounts.Count;)
            {
                int repeatCount = columnCounts[i].Count;
                // Runs of 3 or more become pairs of (count | 0x80, value) in chunks of at most
                // 127: a run of 300 gives FF v, FF v, AE v.
                if (repeatCount > 2) //如果大于2，则用重复模式编码
                {
                    while (repeatCount > 0)
                    {
                        if (repeatCount > 127)
                        {
                            int v = 127;
                            sendbuf2.Add((byte)(v | 0x80)); //压缩表示重复个数
                            sendbuf2.Add((columnCounts[i].Value)); //压缩表示重复
                            repeatCount -= v;
                        }
                        else
                        {
                            sendbuf2.Add((byte)(repeatCount | 0x80)); //压缩表示重复个数
                            sendbuf2.Add((columnCounts[i].Value)); //压缩表示重复
                            repeatCount = 0;
                        }

                    }
                    i++;
                }
                else                   //必须用普通模式编码, 原本这里是小于3次的重复。
                {
                    // Runs of 1 or 2 are merged with following short runs while the total is below
                    // 126, so the count byte ends at most 127 and never has the high bit set nor
                    // equals the 0 terminator; the raw bytes of the merged runs follow it.
                    int combineCount = repeatCount;
                    int j = i + 1;
                    for (; j < columnCounts.Count && combineCount < 126; j++)
                    {
                        if (columnCounts[j].Count > 2)
                            break;
                        combineCount += columnCounts[j].Count;
                    }
                    sendbuf2.Add((byte)combineCount);
                    for (int k = i; k < j; k++)
                    {
                        for (int m = 0; m < columnCounts[k].Count; m++)
                        {
                            sendbuf2.Add(columnCounts[k].Value);
                        }
                    }
                    i = j;
                }
            }
            sendbuf2.Add(0);                //MODE_TERMINATE
            return sendbuf2.ToArray();
        }
        /// <summary>
        /// Uncompressed row form: blank rows give ORDER_ONE_LINE, others 0x16, a count byte and
        /// bytes 0 through the last non-zero byte; e.g. 00 3C 00 00 becomes 16 02 00 3C.
        /// </summary>
        private byte[] BitmapRowToBytesArray(Bitmap bitmap, int row, int useRowWidth)
        {
            //step1:读取一行，求取最后一个非0像素
            byte[] orginalBuffer = new byte[useRowWidth];
            GetPixelsToByteArray(bitmap, row, useRowWidth * 8, ref orginalBuffer);

            int endIndex = orginalBuffer.Length - 1;
            for (; endIndex >= 0; endIndex--)
            {
                if (orginalBuffer[endIndex] != 0)
                {
                    break;
                }
            }
            if (endIndex < 0)      //处理1：所有数据都是0的情况
            {
                return ORDER_ONE_LINE;
            }

            int offset = 0;
            byte[] senddata = new byte[2 + endIndex + 1];
            senddata[offset++] = ORDER_BMPLINE[0];
            senddata[offset++] = (byte)(endIndex + 1);
            for (int index = 0; index <= endIndex; index++)
            {
                senddata[offset++] = orginalBuffer[index];
            }
            return senddata;
        }
        /// <summary>
        /// Builds the 13-byte image header starting with the ORDER_HEADER opcode 0x17; each
        /// argument is cast to a byte, keeping only its low 8 bits.
        /// </summary>
        private static byte[] BuildPrintBitmapHeadCmd(int nL, int nH, int sL, int sH, int fw, int m, int L1, int L2, int D1, int D2, int D3, int D4)
        {
            return new[] { (byte)0x17, (byte)nL, (byte)nH, (byte)sL, (byte)sH, (byte)fw, (byte)m, (byte)L1, (byte)L2, (byte)D1, (byte)D2, (byte)D3, (byte)D4 };
        }



        /// <summary>
        /// Walks a buffer that may hold several response frames, each a 0x1E byte followed by a
        /// type byte. Bytes before a 0x1E are skipped; a frame too short for its type ends parsing
        /// and drops the rest; an unknown type consumes only the 0x1E, after which the scan resumes
        /// at the next 0x1E. Each parsed frame is removed from the front until len is used up.
        /// </summary>
        public override void DoAnalysisRespond(byte[] buffer, int len)
        {
            while (len > 0)
            {
                Clog.V("应答:" + BRAVATIXString.ByteToHexStr(buffer, len));
                if (buffer[0] != 0x1E)
                {
                    // If no 0x1E exists, i reaches len and len becomes 0, ending the loop.
                    int i = 0;
                    for (; i < len; i++)
                    {
                        if (buffer[i] == 0x1E)
                        {
                            break;
                        }
                    }
                    buffer = buffer.Skip(i).ToArray();
                    len = len - i;
                    continue;
                } else
                {
                    if (len < 2)
                    {
                        Clog.V("????");
                        return;
                    }

                }
                // nHeaderlen is the whole frame length to drop after the switch; it stays 1 for
                // unknown types.
                int nHeaderlen = 1;
                int lenLeft = len;
                switch (buffer[1])
                {
                    case 1://### 打印信息
                        {
                            if (lenLeft < 3)
                                return;
                            nHeaderlen = 3;
                            // Progress frame: one page-counter byte, passed to the per-page
                            // callback first.
                            int printedTimes = buffer[2];
                            Clog.D("PROGRESS:" + BRAVATIXString.ByteToHexStr(buffer, 3));
                            if (MChannel != null)
                            {
                                MChannel.MCallback?.OnProgressFinishPage(MChannel.MDoPrint, printedTimes);
                                // The counter byte stops at 255, so each further 255 report adds
                                // one page: reports 254, 255, 255 give PagePrintNum 254, 255, 256.
                                if (printedTimes == 255)
                                {
                                    MChannel.PageNum255++;
                                }
                                MChannel.PagePrintNum = printedTimes < 255 ? printedTimes : 254 + MChannel.PageNum255;
                                // Once the count reaches TotalPageNum the finish callback runs,
                                // and the print flow is stopped only if that callback returns
                                // true.
                                if (MChannel.PagePrintNum >= MChannel.TotalPageNum)
                                {
                                    bool bhandled = MChannel?.MCallback?.OnProgressFinishAll(MChannel.MDoPrint, false) == true;
                                    if (bhandled)
                                    {
                                        MChannel.MDoPrint?.StopPrint();
                                    }
                                }

                            }
                        }
                        break;
                    case 2://### 打印机状态
                        if (lenLeft < 4)
                            return;
                        nHeaderlen = 4;
                        // Status frame: a non-zero status byte blocks further page writes, and
                        // clearing isquerystate releases the wait loop in PrintLabel.
                        uint status = buffer[2];
                        SetDeviceStatus(status);
                        MChannel.isstopwritedata = (status != 0);
                        MChannel.isquerystate = false;
                        if (!MChannel.isstopwritedata)
                        {
                            // With a zero status, a non-zero fourth byte asks for the style again,
                            // but only after a style frame has already been parsed.
                            if (buffer[3] > 0 && HasGottenStyle)
                            {
                                GetPrinterStyle();
                            }
                        }


                        break;
                    case 3:
                        nHeaderlen = 4;
                        break;
                    case 4:
                        nHeaderlen = 3;
                        break;
                    case 5:
                        nHeaderlen = 3;
                        // Cancel acknowledgement: ClearStatus also resets hasRespondCancel, so the
                        // flag is set after it.
                        MChannel.ClearStatus();
                        MChannel.hasRespondCancel = true;
                        break;
                    case 6:
                        if (lenLeft < 3)
                            return;
                        {
                            // Name frame: a length byte then ASCII text; a final 0x00 inside that
                            // length is dropped, e.g. length 5 ending in 0x00 yields 4 characters.
                            int namelen = buffer[2];
                            if (lenLeft < namelen + 3 || buffer.Length < namelen + 3)
                                return;
                            int checkCutByte = ((namelen > 0 && buffer[namelen + 2] == 0x00) ? (namelen - 1) : namelen);    //  ??Android手機傳來的名字 字符串最後一個字符可能是 0x00
                            byte[] name = new byte[checkCutByte];
                            Array.Copy(buffer, 3, name, 0, checkCutByte);
                            MChannel.respondName = Encoding.ASCII.GetString(name);
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 6, MChannel.respondName);

                            // A name already set on the channel is kept, and the DPI guess below
                            // uses that name, not the one just received.
                            if (string.IsNullOrEmpty(MChannel.PrinterName))
                                MChannel.PrinterName = MChannel.respondName;

                            nHeaderlen = 3 + namelen;
                            // When no DPI is known yet, names containing one of the listed
                            // substrings get 300 dpi and any other name 203.
                            if (MChannel.m_DPI == 0)
                            {
                                string name2 = MChannel.PrinterName;
                                if (name2.Contains("900C") ||
                                    name2.Contains("C168") ||
                                    name2.Contains("PC300") ||
                                    name2.Contains("600B") ||
                                    name2.Contains("600b") ||
                                    name2.Contains("800"))
                                {
                                    MChannel.m_DPI = 300;
                                }
                                else
                                {
                                    MChannel.m_DPI = 203;
                                }
                            }
                        }
                        break;
                    case 7:
                        if (lenLeft < 6)
                            return;
                        {
                            byte[] data = new byte[4];
                            Array.Copy(buffer, 2, data, 0, 4);
                            nHeaderlen = 6;
                            // Four-byte value read in BitConverter's host byte order and reported
                            // under type 7 as a decimal string.
                            uint ss = BitConverter.ToUInt32(data, 0);
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 7, ss.ToString());
                        }
                        break;
                    case 8:
                        if (lenLeft < 3)
                            return;
                        {
                            // Style frame: a length byte then ASCII text whose parts, separated by
                            // '-' or '_', are style, maximum dots, DPI and a feature code; e.g.
                            // ABC-384-203-21 passes 384 and 203 to Str2Int for m_MAXDOT and m_DPI
                            // and selects compression without RFID. Fewer than four parts leaves
                            // the settings unchanged and skips the callback.
                            int pre_type_size = buffer[2];
                            if (lenLeft < pre_type_size + 3)
                                return;
                            byte[] pre_name = new byte[pre_type_size];
                            Array.Copy(buffer, 3, pre_name, 0, pre_type_size);
                            HasGottenStyle = true;
                            string name = Encoding.ASCII.GetString(pre_name);
                            name = name.Replace("-", "_");
                            string[] parmas = name.Split('_');
                            if (parmas.Length >= 4)
                            {
                                MChannel.m_Style = parmas[0];
                                MChannel.m_MAXDOT = BRAVATIXString.Str2Int(parmas[1]);
                                MChannel.m_DPI = BRAVATIXString.Str2Int(parmas[2]);

                                // Code 11 means RFID only, 21 compression only, 31 both; 1 and any
                                // other value turn both off.
                                switch (BRAVATIXString.Str2Int(parmas[3]))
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
                                    case 1:
                                    default:
                                        MChannel.m_RFID = false;
                                        MChannel.m_COMPRESS = false;
                                        break;
                                }

                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 8, name);
                            }
                        }
                        // The frame length comes from the length byte whether or not the text had
                        // four parts.
                        nHeaderlen = 3 + buffer[2];
                        break;
                    case 0x09:
                        if (buffer.Length < 3)
                            return;
                        nHeaderlen = 3;
                        {
                            // Single value byte reported under type 0x09 as a decimal string.
                            int Voltage = buffer[2];
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 0x09, Voltage.ToString());
                        }
                        break;
                    case 0x0A:
                        // Text frame: the last byte of the remaining data must be 0; the text
                        // after the type byte, up to 32 bytes and including that 0 when shorter,
                        // is reported under 0x0A and sets the frame length.
                        if (lenLeft <= 3)
                            return;
                        if (buffer[lenLeft - 1] != 0)
                            return;
                        {
                            int pre_type_size = lenLeft - 2;
                            if (pre_type_size > 32)
                            {
                                pre_type_size = 32;
                            }
                            nHeaderlen = pre_type_size + 2;
                            byte[] pre_name = new byte[pre_type_size];
                            Array.Copy(buffer, 2, pre_name, 0, pre_type_size);
                            string name = Encoding.ASCII.GetString(pre_name);
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 0x0A, name);
                        }

                        break;
                    case 0x0B:
                        // Types 0x0B, 0x0C and 0x0E each carry one value byte, forwarded under the
                        // frame's own type.
                        if (lenLeft < 3)
                            return;
                        nHeaderlen = 3;
                        {
                            int res = buffer[2];
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 0x0B, res.ToString());
                        }

                        break;
                    case 0x0C:
                        if (lenLeft < 3)
                            return;
                        nHeaderlen = 3;
                        {
                            int res = buffer[2];
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 0x0C, res.ToString());
                        }

                        break;
                    case 0x0E:
                        if (lenLeft < 3)
                            return;
                        nHeaderlen = 3;
                        {
                            int res = buffer[2];
                            MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 0x0E, res.ToString());
                        }
                        break;
                    case 0x0D:
                        if (lenLeft < 6)
                            return;
                        nHeaderlen = 6;
                        {
                            // Combined frame: its four bytes are reported separately as types
                            // 0x09, 0x0E, 0x0B and 0x0C, in that order.
                            byte[] data = new byte[4];
                            Array.Copy(buffer, 2, data, 0, 4);
                            if (MChannel?.MCallback != null)
                            {
                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 0x09, data[0].ToString());
                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 0x0E, data[1].ToString());
                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 0x0B, data[2].ToString());
                                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, 0x0C, data[3].ToString());
                            }
                        }

                        break;
                    case 0x20:  //当前存储容量，以及总容量
                        // Capacity frame: 3 bytes consumed with no further handling.
                        if (lenLeft < 3)
                            return;
                        nHeaderlen = 3;
                        break;
                    case 0xFF:  //错误情况
                        // Error frame: 6 bytes consumed without any callback.
                        if (lenLeft < 6)
                            return;
                        nHeaderlen = 6;
                        {
                            byte[] data = new byte[4];
                            Array.Copy(buffer, 2, data, 0, 4);
                        }


                        break;
                }
                // Stops once the frame reaches the end of the data; otherwise the consumed bytes
                // are dropped by copying the remainder.
                if (len <= nHeaderlen)
                    break;
                buffer = buffer.Skip(nHeaderlen).ToArray();
                len -= nHeaderlen;
            }
        }

        /// <summary>
        /// Stores the raw status on the channel and reports it as type 2 in decimal; MChannel must
        /// be set, since the first line dereferences it.
        /// </summary>
        public override void SetDeviceStatus(uint status)
        {
            MChannel.status = status;
            MChannel?.MCallback?.OnPrintRespond(MChannel?.MDoPrint, 2, MChannel.status.ToString());
        }
        public const byte CMD_PRINT_STEP = 0x5B;

        /// <summary>
        /// Sends one page and returns false if it was not sent or the printer asked to stop. Page 1
        /// records the total page count, waits for a status answer and sends the gap, density and
        /// speed settings; CPCL pages send only their prepared commands, other pages send optional
        /// RFID commands and then the bitmap through BuildLabelPrintSendData.
        /// </summary>
        public override bool PrintLabel(BeanPage prtPage, int labelWidth, int labelHeight, int totalPage, int curPageNo)
        {
            if (curPageNo == 1 && MChannel != null)
                MChannel.TotalPageNum = totalPage;
            if (MChannel.isstopwritedata)
            {
                printStatusStr = Clang.Get("STATE_STOPWRITE");
                Clog.V(printStatusStr);
                return false;
            }
            if (MChannel.NeedCancelPrint())
            {
                DoCancelPrint();
                return false;
            }
            if (isCheckPrintState)
            {
                if (curPageNo == 1)
                {
                    MChannel.isquerystate = true;
                    QueryPrintingStatus();
                    // Waits one second, then polls up to 60 more seconds for the status frame; if
                    // none arrives it carries on, since only isstopwritedata can abort here.
                    BRAVATIXTask.Sleep(1000);
                    int loop2 = 0;
                    while (MChannel.isquerystate && loop2 < 60)
                    {
                        BRAVATIXTask.Sleep(1000);
                        loop2++;
                    }
                    Clog.V("等待打印机状态应答=" + loop2);
                    if (MChannel.isstopwritedata)
                    {
                        printStatusStr = Clang.Get("STATE_STOPWRITE");
                        Clog.V(printStatusStr);
                        return false;
                    }
                }
            }
            if (prtPage.useCPCL)
            {
                if (prtPage.m_cmds != null && prtPage.m_cmds.Count > 0)
                {
                    for (int i = 0; i < prtPage.m_cmds.Count; i++)
                    {
                        MChannel?.SendData(prtPage.m_cmds[i]);
                    }
                }
            }
            else
            {
                if (curPageNo == 1)
                {
                    if (MChannel != null)
                    {
                        // The setup commands share one prefix and differ in a function byte and
                        // value; density and speed go out minus one, so density 6 is sent as 5.
                        MChannel.SendData(new byte[] { 0x1D, 0x28, 0x4B, 03, 0x00, 0x33, 0x30, (byte)MChannel.GapType });
                        MChannel.SendData(new byte[] { 0x1D, 0x28, 0x4B, 03, 0x00, 0x30, 0x30, (byte)(MChannel.PrintDensity - 1) });
                        MChannel.SendData(new byte[] { 0x1D, 0x28, 0x4B, 03, 0x00, 0x31, 0x30, (byte)(MChannel.PrintSpeed - 1) });
                    };

                }
                if (MChannel != null && MChannel.m_RFID)
                {
                    if (prtPage.m_cmds != null && prtPage.m_cmds.Count > 0)
                    {
                        for (int i = 0; i < prtPage.m_cmds.Count; i++)
                        {
                            MChannel?.SendData(prtPage.m_cmds[i]);
                        }
                    }
                }
                // m_MAXDOT, learned from the style frame, serves as the printer width, and 0 lets
                // the width be derived from the bitmap; outData null makes the data go straight to
                // the channel.
                if (!BuildLabelPrintSendData(MChannel.m_MAXDOT, MChannel.m_DPI, prtPage.m_bmp, labelWidth, labelHeight, totalPage, curPageNo, null, out _))
                {
                    return false;
                }
            }

            // Flags are checked again because responses parsed while the page was being sent may
            // have requested a cancel or reported a stop.
            if (MChannel.NeedCancelPrint())
            {
                DoCancelPrint();
                return false;
            }
            if (MChannel.isstopwritedata)
            {
                printStatusStr = Clang.Get("STATE_STOPWRITE");
                Clog.V(printStatusStr);
                return false;
            }
            return true;
        }

        public const byte CMD_PRINT_CANCEL = 0x5E;
        public const byte CMD_FLOW_OFF = 0x5C;
        public const byte CMD_FLOW_ON = 0x5D;

        /// <summary>
        /// Always true, so the first page always waits for a status answer.
        /// </summary>
        private readonly bool isCheckPrintState = true;


        /// <summary>
        /// Queries name and style when asked, then always status; the answers arrive later through
        /// DoAnalysisRespond, and the method always returns true.
        /// </summary>
        public override bool SendInitialCmds(bool bGetInfo = true)
        {
            if (bGetInfo)
            {
                GetPrinterName();
                GetPrinterStyle();
            }
            QueryPrintingStatus();
            return true;
        }

        public static readonly byte[] CMD_ASK_STATUS = { 0x10, 0x04, 0x01 };
        public static readonly byte[] CMD_ASK_ONSTATUS = { 0x10, 0x04, 0x02 };
        public static readonly byte[] CMD_ASK_ERRSTATUS = { 0x10, 0x04, 0x03 };
        public static readonly byte[] CMD_ASK_PAPERSTATUS = { 0x10, 0x04, 0x04 };
        public static readonly byte[] CMD_CANCEL_PRINT = { 0x10, 0x05, 0x01 };
        public static readonly byte[] CMD_ASK_NAME = { 0x10, 0x07, 0x01 };
        public static readonly byte[] CMD_ASK_VERSION = { 0x10, 0x07, 0x03 };
        public static readonly byte[] CMD_ASK_STYLE = { 0x10, 0x07, 0x04 };

        /// <summary>
        /// Same opcode as ORDER_SPACE_LINE with a count of 1; both row encoders return this array
        /// for a blank row, which the bitmap builder detects by its length and first byte.
        /// </summary>
        public static readonly byte[] ORDER_ONE_LINE = { 0x15, 0x01 };
        public static readonly byte[] ORDER_END_CMD = { 0x0C };
        public static readonly byte[] ORDER_BMPLINE = { 0x16 };
        public static readonly byte[] ORDER_COMPRESSLINE = { 0x18 };
        public static readonly byte[] ORDER_HEADER = { 0x17 };
        /// <summary>
        /// Opcodes followed by a one-byte count of 1 to 255 rows: repeat the last emitted row, or
        /// advance blank rows.
        /// </summary>
        public static readonly byte ORDER_SAME_LINE = 0x1A;
        public static readonly byte ORDER_SPACE_LINE = 0x15;


        public static readonly byte[] CMD_CAP_CTRL = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x50 };
        public static readonly byte[] CMD_ASK_BUFFER = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x50 };
        public static readonly byte[] CMD_CAP_QUALITY = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x51 };
        public static readonly byte[] CMD_CAP_BATTERY = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x52 };
        public static readonly byte[] CMD_CAP_DENSITY = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x53 };
        public static readonly byte[] CMD_CAP_SPEED = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x54 };
        public static readonly byte[] CMD_CAP_GAPTYPE = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x55 };
        public static readonly byte[] CMD_CAP_COMPOSITE = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x56 };
        public static readonly byte[] CMD_CAP_DATASIZE = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x57 };
        public static readonly byte[] ORDER_QUERY_LEN = { 0x1D, 0x28, 0x48, 0x02, 0x00, 0x31, 0x30 };
        public static readonly byte[] ORDER_QUERY_BATTERY = { 0x1D, 0x28, 0x48, 0x02, 0x00, 0x32, 0x30 };
        public static readonly byte[] ORDER_QUERY_CONNECT_TYPE = { 0x1D, 0x28, 0x48, 0x02, 0x00, 0x33, 0x30 };

        public static readonly byte[] CMD_CAP_GETUPGRADECODE = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x02, 0x10, 0x58 };
        public static readonly byte[] CMD_CAP_SETUPGRADECODE = { 0x10, 0x1B, 0x10, 0x1B, 0x20, 0x16, 0x09, 0x30, 0x06, 0x10, 0x59 };

        /// <summary>
        /// Sends the cancel command and clears the request flag so the same request is not sent
        /// twice.
        /// </summary>
        public override void DoCancelPrint()
        {
            printStatusStr = Clang.Get("STATE_USERCANCEL");
            Clog.V(printStatusStr);
            MChannel.SendData(CMD_CANCEL_PRINT);
            MChannel.needcanceling = false;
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

        public override void QueryPrinterSetting()
        {
            MChannel.SendData(CMD_CAP_COMPOSITE);
            MChannel.SendData(CMD_CAP_DENSITY);
        }

        /// <summary>
        /// Feeds a synthetic progress frame to DoAnalysisRespond so a locally known page completion
        /// runs the same counting and finish logic as a printer report; curpage is cast to a byte,
        /// so 300 becomes 44.
        /// </summary>
        public override void SetPrintSuccess(int totalpage, int curpage)
        {
            byte[] suc = { 0x1E, 0x01, (byte)curpage };
            DoAnalysisRespond(suc, 3);
        }
    }
    /// <summary>
    /// One run of equal bytes within a row: the byte and how many times it repeats.
    /// </summary>
    public class RepeatCount
    {
        public byte Value { get; set; }

        public int Count { get; set; }
    }

}
