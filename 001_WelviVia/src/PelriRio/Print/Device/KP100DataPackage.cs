/*
 * Builds and parses framed command packages for a print device: Pack writes a 0xaa header byte,
 * the command, an encoded length, the payload and a trailing checksum byte. Unpack and
 * IsBufferDataAPackage work on received frames, which must start with 0xbb and whose checksum is
 * computed with CalCRC starting at offset 1. GenerateDataPackage assembles a payload from integer
 * head values followed by a pixel line, and PopEBV walks mData with a shared offset object to read
 * one- or two-byte values.
 */
using System.Text;

namespace PelriRio.Print.Device
{
    public class KP100DataPackage
    {
        protected const int MIN_PACKAGE_LENGTH = 4;
        protected const byte PAGE_CONTROL_GO_TO_NEXT_GAP = 0x01;        //跳转到间隙模式
        protected const byte PAGE_CONTROL_STOP_PRINT_AND_MOTOR = 0x02;  //停止打印，关闭电机

        public byte mCMD;
        public int mLen;
        public byte[] mData;

        public KP100DataPackage(byte cmd, int len, byte[] data)
        {
            this.mCMD = cmd;
            // A negative length is clamped to 0, which leaves mData null.
            this.mLen = len < 0 ? 0 : len;
            if (this.mLen > 0)
            {
                byte[] temp = PelriRio.Utils.BRAVATIXByte.Clear(new byte[this.mLen]);
                if (data != null)
                {
                    // Copies at most mLen bytes, so longer data is truncated; for example mLen 4
                    // with 2 bytes of data copies 2 and leaves the other 2 as Clear left them.
                    len = data.Length < this.mLen ? data.Length : this.mLen;
                    temp = PelriRio.Utils.BRAVATIXByte.Copy(data, 0, temp, 0, len);
                }
                this.mData = temp;
            }
            else
            {
                this.mData = null;
            }
        }

        public int Length()
        {
            // Frame size is three fixed bytes (header, command, checksum) plus the size Spaceoflen
            // reports for the length field plus the payload.
            return (3 + PelriRio.Utils.BRAVATIXByte.Spaceoflen(this.mLen) + this.mLen);
        }

        public byte[] Pack()
        {
            byte[] lens = PelriRio.Utils.BRAVATIXByte.Int2Bytes(this.mLen);
            // A length that Int2Bytes cannot encode yields no frame.
            if (lens == null)
            {
                return null;
            }
            byte[] ret = PelriRio.Utils.BRAVATIXByte.Clear(new byte[((2 + lens.Length) + this.mLen) + 1]);
            int index = 0;
            ret[index++] = (byte)0xaa;
            ret[index++] = this.mCMD;
            for (int i = 0; i < lens.Length; i++)
            {
                ret[index++] = lens[i];
            }
            for (int j = 0; j < this.mLen; j++)
            {
                ret[index++] = this.mData[j];
            }
            // The checksum goes in the last slot and covers the bytes from the command onward,
            // excluding the 0xaa header.
            ret[index] = PelriRio.Utils.BRAVATIXByte.CalCRC(ret, 1, index - 1);
            return ret;
        }

        /// <summary>
        /// 判断一段数据是否为一个完整的数据包，
        /// </summary>
        /// <param name="buff">接收到的数据</param>
        /// <returns></returns>
        public static bool IsBufferDataAPackage(byte[] buff, int l)
        {
            // Only the checksum is checked here; the header byte and the length field are not.
            if (buff != null && buff.Length >= l && l >= MIN_PACKAGE_LENGTH)
            {
                return buff[l - 1] == PelriRio.Utils.BRAVATIXByte.CalCRC(buff, 1, l - 2); ;
            }
            return false;
        }

        public static T10DataPackage Unpack(byte[] bytes, int ll)
        {
            int i;
            if (((bytes == null) || (bytes.Length < ll)) || ((ll < MIN_PACKAGE_LENGTH) || (bytes[0] != (byte)0xbb)))
            {
                return null;
            }
            byte cmd = bytes[1];
            int index = 2;
            int len = PelriRio.Utils.BRAVATIXByte.ToInt(bytes[index], bytes[index + 1]);
            // Lengths below 0xc0 use one length byte, larger ones two, so csLen is 3 or 4 bytes of
            // header, command and length.
            int csLen = 2 + (len < 0xc0 ? 1 : 2);
            // The declared length must match the frame exactly; for example len 5 gives csLen 3,
            // so ll must be 3 + 5 + 1 = 9.
            if (((csLen + len) + 1) != ll)
            {
                return null;
            }
            byte[] data = null;
            if (len < 0)
            {
                len = 0;
            }
            else if (len > 0)
            {
                data = new byte[len];
            }
            // Payload starts right after the one- or two-byte length field.
            index = len < 0xc0 ? 3 : 4;
            for (i = 0; i < len; i++)
            {
                data[i] = bytes[index++];
            }
            // After the copy, index points at the checksum byte that follows the payload.
            if (bytes[index] != PelriRio.Utils.BRAVATIXByte.CalCRC(bytes, 1, index - 1))
            {
                return null;
            }
            return new T10DataPackage(cmd, len, data);
        }

        public static T10DataPackage GenerateDataPackage(int[] heads, byte CMD, byte[] pixelLine)
        {
            // With neither heads nor pixels, the result is a command-only package with no payload.
            if (((heads == null) || (heads.Length == 0)) && ((pixelLine == null) || (pixelLine.Length == 0)))
            {
                return new T10DataPackage(CMD, 0, null);
            }
            byte[] data;
            if ((heads != null) && (heads.Length != 0))
            {
                data = null;
                for (int i = 0; i < heads.Length; i++)
                {
                    if ((data == null) || (data.Length == 0))
                    {
                        // The first head starts the buffer; each later head's encoding is appended
                        // after it.
                        data = PelriRio.Utils.BRAVATIXByte.Int2Bytes(heads[i]);
                    }
                    else
                    {
                        byte[] tHead = PelriRio.Utils.BRAVATIXByte.Int2Bytes(heads[i]);
                        if ((tHead == null) || (tHead.Length == 0))
                        {
                            // An empty encoding of any later head aborts the whole package.
                            return null;
                        }
                        byte[] temp = new byte[data.Length + tHead.Length];
                        int index = 0;
                        for (int j = 0; j < data.Length; j++)
                        {
                            temp[index++] = data[j];
                        }
                        for (int k = 0; k < tHead.Length; k++)
                        {
                            temp[index++] = tHead[k];
                        }
                        data = temp;
                    }
                    if ((data == null) || (data.Length == 0))
                    {
                        return null;
                    }
                }
                if ((pixelLine != null) && (pixelLine.Length != 0))
                {
                    var temp2 = new byte[data.Length + pixelLine.Length];
                    int index = 0;
                    int l = 0;
                    while (l < data.Length)
                    {
                        temp2[index++] = data[l];
                        ++l;
                    }
                    l = 0;
                    while (l < pixelLine.Length)
                    {
                        temp2[index++] = pixelLine[l];
                        ++l;
                    }
                    data = temp2;
                }
                return new T10DataPackage(CMD, data.Length, data);
            }
            // Without heads the payload is a copy of pixelLine, so later changes to the caller's
            // array do not reach the package.
            data = (byte[])pixelLine.Clone();
            return new T10DataPackage(CMD, data.Length, data);
        }

        public short PopEBV(PelriRio.Utils.BRAVATIXInteger offset, short defValue)
        {
            // An offset that is null or past the end leaves defValue unchanged and the offset
            // unmoved.
            if ((offset != null) && (offset.value < this.Length()))
            {
                defValue = (short)PelriRio.Utils.BRAVATIXInteger.ToInteger(this.mData[offset.value]);
                // A byte with either of its top two bits set starts a two-byte value when another
                // byte follows; otherwise the single byte is returned.
                if (((defValue & 0xc0) != 0) && ((offset.value + 1) < this.Length()))
                {
                    // The low six bits form the high byte, so bytes 0xC1 0x02 give (0x01 << 8) |
                    // 0x02 = 0x0102, and the offset advances by 2.
                    defValue = (short)((((byte)(defValue & 0x3f)) << 8) | PelriRio.Utils.BRAVATIXInteger.ToInteger(this.mData[offset.value + 1]));
                    offset.value += 2;
                    return defValue;
                }
                offset.value++;
            }
            return defValue;
        }

        public int DescribeContents()
        {
            return 0;
        }

        public override string ToString()
        {
            // mData is decoded as text with the platform default encoding; a null payload prints
            // as an empty string.
            return ("T10DataPackage [mCMD=" + this.mCMD.ToString() + ", mLen=" + this.mLen.ToString() + ", mData=" + (this.mData == null ? "" : Encoding.Default.GetString(this.mData)) + "]");
        }

        public T10DataPackage[] NewArray(int size)
        {
            // Allocates an array of size slots, all null.
            return new T10DataPackage[size];
        }
    }
}
