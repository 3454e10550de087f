/*
 * T10-style printers: every command is a packet AA cmd EBVlen data crc (T10DataPackage). A page
 * is sent as its height (0x26, dots) and row width (0x27, bytes), then its rows: 0x21 carries
 * EBV(repeat-1), EBV(start byte) and the row bits from that byte on, 0x22 skips n blank rows.
 * The printer's replies (BB cmd EBVlen data crc) are passed on as responds by command; it reports
 * no page progress, so a page counts as printed once it has been sent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PelriRio.Bean;
using PelriRio.Print.Channel;
using PelriRio.Utils;

namespace PelriRio.Print.Device
{
    public class DeviceT10 : DeviceBase
    {
        public const byte CMD_LINE = 0x21;
        public const byte CMD_SKIP = 0x22;
        public const byte CMD_HEIGHT = 0x26;
        public const byte CMD_WIDTH = 0x27;

        public DeviceT10(BRAVATIXChannelBase channel)
        {
            MChannel = channel;
        }

        protected static byte[] Packet(byte cmd, byte[] data, params int[] heads)
        {
            return T10DataPackage.GenerateDataPackage(heads, cmd, data).Pack();
        }

        //页头：高度(点)和行宽(字节)
        protected virtual void AddPageHead(List<byte[]> pkgs, int rowBytes, int height, int pageTotal, int pageIdx)
        {
            pkgs.Add(Packet(CMD_HEIGHT, null, height));
            pkgs.Add(Packet(CMD_WIDTH, null, rowBytes));
        }

        protected virtual byte[] LinePacket(int row, int repeat, int start, byte[] bits)
        {
            return Packet(CMD_LINE, bits, repeat - 1, start);
        }

        public override bool BuildLabelPrintSendData(int printerwidth, int dpi, Bitmap bmpsrc, int labelWidth, int labelHeight, int pageTotal, int pageIdx, List<byte> outData, out int lineCount)
        {
            if (labelWidth <= 0) labelWidth = bmpsrc.Width;
            if (labelHeight <= 0) labelHeight = bmpsrc.Height;
            Bitmap bmp = CompressBitmap(bmpsrc, labelWidth, labelHeight);
            int rowBytes = (bmp.Width + 7) / 8;
            List<byte[]> pkgs = new List<byte[]>();
            AddPageHead(pkgs, rowBytes, bmp.Height, pageTotal, pageIdx);

            int blank = 0, same = 0, sameRow = 0;
            byte[] last = null;
            void FlushSame()
            {
                if (same > 0)
                {
                    int start = 0;
                    while (last[start] == 0) start++;
                    byte[] bits = new byte[last.Length - start];
                    Array.Copy(last, start, bits, 0, bits.Length);
                    pkgs.Add(LinePacket(sameRow, same, start, bits));
                    same = 0;
                }
            }
            for (int row = 0; row < bmp.Height; row++)
            {
                byte[] buf = new byte[rowBytes];
                GetPixelsToByteArray(bmp, row, rowBytes * 8, ref buf);
                int end = buf.Length - 1;
                while (end >= 0 && buf[end] == 0) end--;
                if (end < 0)
                {
                    FlushSame();
                    last = null;
                    blank++;
                    continue;
                }
                if (blank > 0)
                {
                    pkgs.Add(Packet(CMD_SKIP, null, blank));
                    blank = 0;
                }
                byte[] row1 = new byte[end + 1];
                Array.Copy(buf, row1, end + 1);
                if (BRAVATIXByte.Same(last, row1) && same < 0x3FFF)
                {
                    same++;
                    continue;
                }
                FlushSame();
                last = row1;
                sameRow = row;
                same = 1;
            }
            FlushSame();
            if (blank > 0)
            {
                pkgs.Add(Packet(CMD_SKIP, null, blank));
            }
            lineCount = pkgs.Count;
            foreach (byte[] p in pkgs)
            {
                if (outData != null) outData.AddRange(p);
                else MChannel?.SendData(p);
            }
            return true;
        }

        public override bool PrintLabel(BeanPage prtPage, int labelWidth, int labelHeight, int totalPage, int curPageNo)
        {
            if (curPageNo == 1)
                MChannel.TotalPageNum = totalPage;
            if (MChannel.NeedCancelPrint())
            {
                DoCancelPrint();
                return false;
            }
            if (!BuildLabelPrintSendData(MChannel.m_MAXDOT, MChannel.m_DPI, prtPage.m_bmp, labelWidth, labelHeight, totalPage, curPageNo, null, out _))
            {
                return false;
            }
            SetPrintSuccess(totalPage, curPageNo);
            return true;
        }

        public override void DoAnalysisRespond(byte[] buffer, int len)
        {
            int i = 0;
            while (i < len)
            {
                if (buffer[i] != 0xBB || i + 3 > len)
                {
                    i++;
                    continue;
                }
                int dlen = BRAVATIXByte.ToInt(buffer[i + 2], i + 3 < len ? buffer[i + 3] : (byte)0);
                int plen = 3 + BRAVATIXByte.Spaceoflen(dlen) + dlen;
                byte[] one = new byte[Math.Min(plen, len - i)];
                Array.Copy(buffer, i, one, 0, one.Length);
                T10DataPackage pkg = T10DataPackage.Unpack(one, one.Length);
                if (pkg == null)
                {
                    i++;
                    continue;
                }
                MChannel?.MCallback?.OnPrintRespond(MChannel.MDoPrint, pkg.mCMD, pkg.mData == null ? "" : BRAVATIXString.ByteToHexStr(pkg.mData));
                i += plen;
            }
        }

        public override bool SendInitialCmds(bool bOnlyOpen)
        {
            return true;
        }

        public override void DoCancelPrint()
        {
            printStatusStr = Clang.Get("STATE_USERCANCEL");
            MChannel.needcanceling = false;
            MChannel.hasRespondCancel = true;
        }

        public override void GetPrinterName()
        {
        }

        public override void GetPrinterBattery()
        {
        }

        public override void GetPrinterVersion()
        {
        }

        public override void GetPrinterStyle()
        {
        }

        public override void QueryPrinterSetting()
        {
        }

        public override void QueryPrintingStatus()
        {
        }

        public override void SetPrintSuccess(int totalPage, int pageno)
        {
            MChannel.PagePrintNum = pageno;
            MChannel.MCallback?.OnProgressFinishPage(MChannel.MDoPrint, pageno);
            if (pageno >= MChannel.TotalPageNum && MChannel.MCallback?.OnProgressFinishAll(MChannel.MDoPrint, false) == true)
            {
                MChannel.MDoPrint?.StopPrint();
            }
        }

        public override void SetDeviceStatus(uint status)
        {
            MChannel.status = status;
            MChannel.MCallback?.OnPrintRespond(MChannel.MDoPrint, 2, status.ToString());
        }
    }
}
