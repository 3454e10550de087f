/*
 * Builds, serializes and parses framed command packages: a frame is a head byte, a command byte, a
 * length field, the payload and a trailing CRC byte from BRAVATIXByte.CalCRC over everything after
 * the head. Pack writes frames starting with 0xAA, while Unpack accepts only frames starting with
 * 0xBB and rejects any whose total length or CRC does not match. GenerateDataPackage builds a
 * payload from encoded head integers followed by a pixel line, and PopEBV reads one- or two-byte
 * values back out of a payload while advancing a caller-owned offset.
 */
using System.Text;

using PelriRio.Utils;

namespace PelriRio.Print.Device
{
    public class T10DataPackage
    {
        protected const int MIN_PACKAGE_LENGTH = 4;

        protected const byte PAGE_CONTROL_GO_TO_NEXT_GAP = 1;
        protected const byte PAGE_CONTROL_STOP_PRINT_AND_MOTOR = 2;

        public byte mCMD;
        public int mLen;
        public byte[] mData;

        /// <summary>
        /// Negative lengths become 0, and mData is then null. Otherwise mData is a zero-filled
        /// buffer of exactly mLen bytes holding as much of data as fits. Shorter data leaves a zero
        /// tail, and longer data is truncated.
        /// </summary>
        public T10DataPackage(byte cmd, int len, byte[] data)
        {
            mCMD = cmd;
            mLen = len < 0 ? 0 : len;
            if (mLen > 0)
            {
                byte[] buff = new byte[mLen];
                buff = BRAVATIXByte.Clear(buff);

                if (data != null)
                {
                    len = data.Length < mLen ? data.Length : mLen;
                    buff = BRAVATIXByte.Copy(data, 0, buff, 0, len);
                }
                mData = buff;
            }
            else
            {
                mData = null;
            }
        }

        /// <summary>
        /// Counts the head, command and CRC bytes, plus the size of the length field and the
        /// payload.
        /// </summary>
        public int Length()
        {
            return 3 + BRAVATIXByte.Spaceoflen(mLen) + mLen;
        }

        public byte[] Pack()
        {
            var lenBytes = BRAVATIXByte.Int2Bytes(mLen);
            if (lenBytes == null)
            {
                return null;
            }

            // Sized for head, command, encoded length, payload and one CRC byte.
            var buff = new byte[2 + lenBytes.Length + mLen + 1];

            // 必须先清除为0;
            buff = BRAVATIXByte.Clear(buff);

            int j = 0;

            buff[j++] = (byte)0xAA;

            buff[j++] = mCMD;

            for (int i = 0; i < lenBytes.Length; i++)
            {
                buff[j++] = lenBytes[i];
            }

            for (int i = 0; i < mLen; i++)
            {
                buff[j++] = mData[i];
            }

            // The CRC covers indexes 1 through j-1, from the command byte to the last payload
            // byte, and fills the final slot.
            buff[j] = BRAVATIXByte.CalCRC(buff, 1, j - 1);

            return buff;
        }

        /// <summary>
        /// Checks only the minimum size and the trailing CRC. Unlike Unpack, it does not check the
        /// head byte or the length field.
        /// </summary>
        public static bool IsBufferDataAPackage(byte[] buff, int l)
        {
            return buff != null
                && buff.Length >= l
                && l >= MIN_PACKAGE_LENGTH
                && buff[l - 1] == BRAVATIXByte.CalCRC(buff, 1, l - 2);
        }

        public static T10DataPackage Unpack(byte[] bytes, int ll)
        {
            if (bytes == null || bytes.Length < ll || ll < MIN_PACKAGE_LENGTH || bytes[0] != (byte)0xBB)
            {
                return null;
            }

            byte CMD = bytes[1];
            int len = BRAVATIXByte.ToInt(bytes[2], bytes[3]);

            // A payload length below 0xC0 uses one length byte and a larger one uses two. For
            // example, a length of 5 needs 2+1+5+1 = 9 bytes, so ll must be exactly 9.
            if (2 // Head & CMD
                + (len < 0xC0 ? 1 : 2)
                + len
                + 1 != ll)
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

            // Payload starts right after the one- or two-byte length field, matching the size
            // check above.
            int j = (len < 0xC0) ? 3 : 4;
            for (int i = 0; i < len; i++)
            {
                data[i] = bytes[j++];
            }

            if (bytes[j] != BRAVATIXByte.CalCRC(bytes, 1, j - 1))
            {
                return null;
            }

            return new T10DataPackage(CMD, len, data);
        }

        /// <summary>
        /// If heads and pixelLine are both empty, returns a zero-length package. Otherwise each
        /// head is encoded with Int2Bytes and appended in order, then pixelLine is appended.
        /// Returns null when an encoding comes back empty.
        /// </summary>
        public static T10DataPackage GenerateDataPackage(int[] heads, byte CMD, byte[] pixelLine)
        {
            if ((heads == null || heads.Length == 0) && (pixelLine == null || pixelLine.Length == 0))
            {
                return new T10DataPackage(CMD, 0, null);
            }

            byte[] headBs = null;

            if (heads != null && heads.Length > 0)
            {
                headBs = null;

                for (int i = 0; i < heads.Length; i++)
                {
                    if (headBs == null || headBs.Length == 0)
                    {
                        headBs = BRAVATIXByte.Int2Bytes(heads[i]);
                    }
                    else
                    {
                        byte[] bsTmp = BRAVATIXByte.Int2Bytes(heads[i]);

                        if (bsTmp == null || bsTmp.Length == 0)
                        {
                            return null;
                        }

                        var bsTmp1 = new byte[headBs.Length + bsTmp.Length];

                        int k = 0;
                        for (int j = 0; j < headBs.Length; j++)
                        {
                            bsTmp1[k++] = headBs[j];
                        }

                        for (int j = 0; j < bsTmp.Length; j++)
                        {
                            bsTmp1[k++] = bsTmp[j];
                        }

                        headBs = bsTmp1;
                    }

                    if (headBs == null || headBs.Length == 0)
                    {
                        return null;
                    }
                }

                if (pixelLine != null && pixelLine.Length > 0)
                {
                    var bsAll = new byte[headBs.Length + pixelLine.Length];

                    int j = 0;
                    for (int i = 0; i < headBs.Length; i++)
                    {
                        bsAll[j++] = headBs[i];
                    }

                    for (int i = 0; i < pixelLine.Length; i++)
                    {
                        bsAll[j++] = pixelLine[i];
                    }

                    headBs = bsAll;
                }

                return new T10DataPackage(CMD, headBs.Length, headBs);
            }

            // Reached only when heads is empty, so the payload is the pixel line alone.
            byte[] retBs = (byte[])pixelLine.Clone();
            return new T10DataPackage(CMD, retBs.Length, retBs);
        }

        /// <summary>
        /// If offset is null or already at or past mLen, returns defValue unchanged. A first byte
        /// with both top bits set, followed by another byte, forms a 14-bit value: 0xC1 0x02 gives
        /// (0x01&lt;&lt;8)|0x02 = 258, and offset advances by 2. Any other byte is returned as is,
        /// and offset advances by 1.
        /// </summary>
        public short PopEBV(BRAVATIXInteger offset, short defValue)
        {
            if (offset != null && offset.value < mLen)
            {
                defValue = (short)BRAVATIXInteger.ToInteger(mData[offset.value]);
                if ((defValue & 0xC0) == 0xC0 && offset.value + 1 < mLen)
                {
                    defValue = (short)(((defValue & 0x3F) << 8)
                                    | BRAVATIXInteger.ToInteger(mData[offset.value + 1]));
                    offset.value += 2;
                }
                else
                {
                    offset.value++;
                }
            }
            return defValue;
        }

        public int DescribeContents()
        {
            return 0;
        }

        public override string ToString()
        {
            // The payload is decoded as text with the platform default encoding.
            return "T10DataPackage [mCMD=" + mCMD + ", mLen=" + mLen
                    + ", mData=" + (mData == null ? "" : Encoding.Default.GetString(mData)) + "]";
        }

        public T10DataPackage[] NewArray(int size)
        {
            return new T10DataPackage[size];
        }
    }
}
