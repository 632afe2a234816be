namespace SharpLib
{
    public static class ExtensionByte
    {
        public static bool GetBit(this byte value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// Returns the changed byte; value itself is a copy and stays as it was.
        /// </summary>
        public static byte SetBit(this byte value, int bit, bool state)
        {
            return state ? (byte)(value | (1 << bit)) : (byte)(value & ~(1 << bit));
        }
    }
}
