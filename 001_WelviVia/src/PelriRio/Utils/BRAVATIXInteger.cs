/*
 * Small numeric helpers: a mutable int holder, ceiling division, two-digit hex formatting,
 * byte-to-int conversion and combining, and clamping of doubles. Every hex overload funnels into
 * the int version, where the separator enum picks the prefix.
 */
namespace PelriRio.Utils
{
    public class BRAVATIXInteger
    {
        /// <summary>
        /// Public and mutable; the parameterless constructor leaves it at 0.
        /// </summary>
        public int value;

        public BRAVATIXInteger()
        {

        }
        public BRAVATIXInteger(int num)
        {
            value = num;
        }

        /// <summary>
        /// div the first para by the second para to be an int that greater than or equals the div result
        /// </summary>
        /// <param name="v"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        public static int Ceiling(int v,int m)
        {
            // A zero or negative divisor returns 0 instead of dividing.
            if(m <= 0)
            {
                return 0;
            }
            // For non-negative v: 7 and 2 give 3 with remainder 1, so 4 is returned; 6 and 2 give
            // exactly 3.
            int result = v / m;
            if (v % m == 0)
            {
                return result;
            }
            else
            {
                return result + 1;
            }
        }
        public static string ToHexString(byte b)
        {
            return ToHexString(b, false);
        }
        public static string ToHexString(byte b, bool upperCase)
        {
            return ToHexString(b, upperCase, HexSeperator.None);
        }
        public static string ToHexString(byte b, bool upperCase, HexSeperator seperator)
        {
            // b & 0xFF turns the byte into its 0–255 int value and selects the int overload.
            return ToHexString(b & 0xFF, upperCase, seperator);
        }
        public static string ToHexString(int i)
        {
            return ToHexString(i, false);
        }
        public static string ToHexString(int i, bool upperCase)
        {
            return ToHexString(i, upperCase, HexSeperator.None);
        }
        public static string ToHexString(int i, bool upperCase, HexSeperator seperator)
        {
            string result = "";
            switch (seperator)
            {
                case HexSeperator.Space:
                    result += " ";
                    break;
                case HexSeperator.WithOx:
                    result += "0x";
                    break;
                case HexSeperator.None:
                default:
                    break;
            }
            if (upperCase)
            {
                // X2 pads to at least two digits and a trailing space is always added, e.g. 10
                // with upper case and WithOx gives "0x0A "; wider values are not cut, so 300 gives
                // "12C ".
                return result + string.Format("{0:X2} ", i);
            }
            else
            {
                return result + string.Format("{0:x2} ", i); ;
            }
        }
        public static int ToInteger(byte b)
        {
            return b & 0xFF;
        }
        public static int CombineToInteger(byte high, byte low)
        {
            int result = 0;
            // The shift binds tighter than |, so high fills bits 8–15 and low bits 0–7, e.g. 0x12
            // and 0x34 give 0x1234, which is 4660.
            result = result | ToInteger(high) << 8 | ToInteger(low);
            return result;
        }

        public static double GetValidValue(double dval, double minimum, double maximum)
        {
            // Clamps into the range, e.g. 5 with limits 0 and 3 gives 3.
            if (dval < minimum) return minimum;
            if (dval > maximum) return maximum;
            return dval ;
        }
    }
}
