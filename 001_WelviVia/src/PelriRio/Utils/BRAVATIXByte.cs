namespace PelriRio.Utils
{
    /// <summary>
    /// 字节数组工具：比较、清零、复制，以及T10/KP100数据包用的变长长度(EBV)和校验字节
    /// </summary>
    public class BRAVATIXByte
    {
        public static bool Same(byte[] a, byte[] b)
        {
            if (a == null || b == null || a.Length != b.Length)
            {
                return false;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i]) return false;
            }
            return true;
        }

        public static byte[] Clear(byte[] buf)
        {
            if (buf != null)
            {
                System.Array.Clear(buf, 0, buf.Length);
            }
            return buf;
        }

        public static byte[] Copy(byte[] src, int srcOffset, byte[] dst, int dstOffset, int len)
        {
            System.Array.Copy(src, srcOffset, dst, dstOffset, len);
            return dst;
        }

        //长度小于0xC0用一个字节，否则用两个字节
        public static int Spaceoflen(int len)
        {
            return len < 0xC0 ? 1 : 2;
        }

        //EBV: 小于0xC0为一个字节，否则两个字节 0xC0|高6位, 低8位；超过14位无法表示
        public static byte[] Int2Bytes(int len)
        {
            if (len < 0 || len > 0x3FFF)
            {
                return null;
            }
            if (len < 0xC0)
            {
                return new[] { (byte)len };
            }
            return new[] { (byte)(0xC0 | (len >> 8)), (byte)(len & 0xFF) };
        }

        public static int ToInt(byte b0, byte b1)
        {
            if ((b0 & 0xC0) != 0xC0)
            {
                return b0;
            }
            return ((b0 & 0x3F) << 8) | b1;
        }

        //数据包校验：从start起count个字节的异或
        public static byte CalCRC(byte[] buf, int start, int count)
        {
            byte crc = 0;
            for (int i = start; i < start + count && i < buf.Length; i++)
            {
                crc ^= buf[i];
            }
            return crc;
        }
    }
}
