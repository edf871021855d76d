using System;
using System.Linq;
using System.Text;

namespace ByteHelpers
{
    internal static class ByteArrayUtils
    {
        /// <summary>
        /// Compares arrays.
        /// </summary>
        /// <param name="one"></param>
        /// <param name="two"></param>
        /// <returns></returns>
        public static bool ByteArrayEquals(byte[] one, byte[] two)
        {
            if (one.Length != two.Length)
                return false;
            for (int i = 0; i < one.Length; i++)
            {
                if (one[i] != two[i])
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Copies range from source array to target.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void CopyBytes(byte[] source, byte[] target, int offset, int count)
        {
            int index = 0;
            for (int i = offset; i < offset + count; i++)
            {
                target[index++] = source[i];
            }
        }
        /// <summary>
        /// Divides, rounding the result up.
        /// </summary>
        /// <param name="number"></param>
        /// <param name="divider"></param>
        /// <returns></returns>
        public static int DivideRoundUp(int number, int divider)
        {
            int remainder = 0;
            //if number is not greater than divider, one unit is enough.
            if (number <= divider)
                return 1;
            else
            {
                int result = Math.DivRem(number, divider, out remainder);
                if (remainder != 0)
                    result++;
                return result;
            }
        }
        /// <summary>
        /// Converts byte array into string value.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string FormatBytes(byte[] array, string format)
        {
            if (array == null)
                return string.Empty;
            StringBuilder builder = new StringBuilder();
            foreach (byte b in array)
            {
                builder.Append(b.ToString(format));
            }
            return builder.ToString();
        }
    }
}
