/*
 * String helpers: a null-or-empty test and an uppercase hex form of bytes, two digits each, so
 * {0x0A, 0xFF} gives "0AFF" and an empty array gives "".
 */
using System.Text;

namespace RallaLix.Model.utils
{
    public class StringUtils
    {
        public static bool IsEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static string FromByteArrayToX2(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
    }
}
