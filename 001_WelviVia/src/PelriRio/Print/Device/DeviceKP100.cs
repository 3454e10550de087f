/*
 * KP100 printers: the T10 packet framing with their own page head (0x10 job copies, 0x11 job
 * name, 0x17 height in bytes, 0x20 page copies) and row packets 0x21 that start with the two-byte
 * row number before EBV(repeat-1) and EBV(start byte), as the captured-data decoder reads them.
 */
using System.Collections.Generic;
using System.Text;
using PelriRio.Print.Channel;

namespace PelriRio.Print.Device
{
    public class DeviceKP100 : DeviceT10
    {
        public const byte CMD_WORKCOPY = 0x10;
        public const byte CMD_JOBNAME = 0x11;
        public const byte CMD_HEIGHT8 = 0x17;
        public const byte CMD_PAGECOPY = 0x20;

        public DeviceKP100(BRAVATIXChannelBase channel) : base(channel)
        {
        }

        protected override void AddPageHead(List<byte[]> pkgs, int rowBytes, int height, int pageTotal, int pageIdx)
        {
            if (pageIdx <= 1)
            {
                pkgs.Add(Packet(CMD_WORKCOPY, null, 1));
                pkgs.Add(Packet(CMD_JOBNAME, Encoding.ASCII.GetBytes(MChannel?.PrinterName ?? "")));
            }
            pkgs.Add(Packet(CMD_HEIGHT8, null, (height + 7) / 8));
            pkgs.Add(Packet(CMD_PAGECOPY, null, 1));
        }

        protected override byte[] LinePacket(int row, int repeat, int start, byte[] bits)
        {
            List<byte> line = new List<byte>(bits.Length + 6) { (byte)(row >> 8), (byte)row };
            line.AddRange(Utils.BRAVATIXByte.Int2Bytes(repeat - 1));
            line.AddRange(Utils.BRAVATIXByte.Int2Bytes(start));
            line.AddRange(bits);
            return Packet(CMD_LINE, line.ToArray());
        }
    }
}
