/*
 * Decodes a single byte into a char using the shared ExtensionBuffer.Win1251 encoding.
 */
namespace SharpLib
{
    public static class Conv
    {
        // Символ кодовой страницы 1251
        public static char ByteToChar(byte value)
        {
            return ExtensionBuffer.Win1251.GetChars(new[] { value })[0];
        }
    }
}
