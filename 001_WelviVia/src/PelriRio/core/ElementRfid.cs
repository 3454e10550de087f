/*
 * Holds an RFID label element's type, password and digit length alongside the shared element
 * fields, and turns its content into printer command byte blocks. It draws nothing on the label.
 * Its output comes only from BuildRFIDCmd, which packs up to 24 decimal digits from the data, two
 * per byte, into one framed block with a trailing checksum, and only when the style argument is
 * empty.
 */
using NPOI.OpenXmlFormats.Dml;
using PelriRio.draws;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace PelriRio.core
{
    [BRAVATIXField(TableName = "电子标签")]
    public class ElementRfid : ElementBase
    {
        [BRAVATIXField(Name = "rfidtype", Type = "Integer", Default = "0")]
        public int RfidType { get { return this._rfidtype; } set { this._rfidtype = value; } }
        private int _rfidtype = 1;

        //读写密码
        [BRAVATIXField(Name = "rfidpswd", Type = "String")]
        public string RfidPswd { get { return this._rfidpswd; } set { this._rfidpswd = value; } }
        private string _rfidpswd = "";

        //长度
        [BRAVATIXField(Name = "rfidlen", Type = "Integer", Default = "24")]
        public int RfidLen { get; set; } = 24;

        public ElementRfid(LabelModel label) : base(label, ELEMENTTYPE.RFID, "", 0, 0, 1, 1, false)
        {
        }

        public ElementRfid(LabelModel label, int rtype, string rdata, string rpswd) : base(label, ELEMENTTYPE.RFID, "", 0, 0, 0, 0, true)
        {
            this.Content = rdata;
            RfidType = rtype;
            RfidPswd = rpswd;
        }

        public override void DrawInLabel(Graphics g, BuildMode mode, bool bScreen)
        {
        }

        public List<byte[]> BuildRFIDCmd(string rfidstyle)
        {
            List<byte[]> list= new List<byte[]>();

            // Raising a short length to 12 is written back to RfidLen itself, so a stored value
            // below 12 stays changed after the first build.
            if (RfidLen < 12) RfidLen = 12;
            // 指令总是12字节(24位数字)，不足的位为0xFF
            int[] bits = new int[Math.Max(RfidLen, 24)];
            // Unfilled slots keep 0xFF. When packed, only the low four bits survive in either
            // nibble, so padding always comes out as F nibbles.
            for (int i = 0; i < bits.Length; i++) bits[i] = 0xFF;

            int bitLen = 0;
            // Non-digit characters are skipped without taking a slot. For example, data "12-34"
            // with RfidLen 24 fills slots 0 to 3 with 1, 2, 3, 4 and leaves the other 20 slots at
            // 0xFF.
            for (int i = 0; i < this.data.Length && bitLen < RfidLen; i++)
            {
                char ch = this.data[i];
                if (!Char.IsDigit(ch)) continue;
                bits[bitLen++] = (int)(ch - '0');
            }

            // Only the empty style builds a block; any other style returns an empty list.
            if ("".Equals(rfidstyle))
            {
                int len2 = 12;
                // The block is 17 bytes: command 0x19, a two-byte length, the type byte, 12 packed
                // digit bytes, and a checksum.
                byte[] rfidhm = new byte[len2 + 5];
                rfidhm[0] = 0x19;
                // The length counts the type byte plus the 12 data bytes, which is 13, so byte 1
                // is 0 and byte 2 is 13.
                rfidhm[1] = (byte)((len2 + 1) >> 16);
                rfidhm[2] = (byte)((len2 + 1) & 0xff);
                rfidhm[3] = (byte)RfidType;

                byte chksum = rfidhm[3];
                for (int j = 0; j < len2; j++)
                {
                    // Slot 2j fills the high nibble and slot 2j+1 the low nibble, so digits 1 and
                    // 2 give 0x12. Only slots 0 to 23 are read, so digits beyond 24 are dropped
                    // when RfidLen is larger.
                    byte v = (byte)(((byte)(bits[2 * j] << 4 & 0xff)) + ((byte)(bits[2 * j + 1] & 0x0f)));
                    rfidhm[j + 4] = v;
                    // The checksum is the type byte plus every data byte, modulo 256 through the
                    // byte cast. For example, type 1 with bytes 0x12, 0x34 and ten 0xFF gives 1 +
                    // 18 + 52 + 2550 = 2621, which is 0x3D.
                    chksum = (byte)(chksum + (v & 0xff));
                }
                rfidhm[len2 + 4] = chksum;
                list.Add(rfidhm);
            }


            return list;
        }

        public override void FromXml(XmlNode mm)
        {
            base.FromXml(mm);
        }

        public static ElementBase NewElement(LabelModel lb, int rtype, string rdata, string rpswd)
        {
            return new ElementRfid(lb, rtype, rdata, rpswd);
        }

    }
}
