using System.Globalization;

namespace SharpLib
{
    public static class ExtensionString
    {
        /// <summary>
        /// Throws FormatException or OverflowException on text that is not a decimal int.
        /// </summary>
        public static int ToIntEx(this string value)
        {
            return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Code page 1251, one byte a character, no terminating NUL. Characters outside it become '?'.
        /// </summary>
        public static byte[] ToBufferEx(this string value)
        {
            return ExtensionBuffer.Win1251.GetBytes(value);
        }
    }
}
