/*
 * A symmetric byte scrambler with a running 32-bit key. For each byte, the top byte of ((key << 1)
 * ^ (key << 4)) is XORed with the data. The scrambled byte is then shifted into the key's low end,
 * with 0x00 replaced by 0x80 and 0xFF by 0x7F. Decode shifts in the incoming scrambled byte the
 * same way, so both sides evolve the same key. The key is passed by ref so a stream can continue
 * across calls.
 */
namespace SharpLib
{
    public class SKey
    {
        public static byte[] Encode(byte[] bufIn, int offset, int size, ref uint key)
        {
            // Null or empty input, a zero size, or a range that runs past the end all return null.
            if ((bufIn == null) || (bufIn.Length == 0) || (size == 0))
                return null;
            if ((offset + size) > bufIn.Length)
                return null;

            // Only positions from offset up to offset + size are overwritten in the result; the
            // rest keep bufIn's values.
            byte[] bufOut = Mem.Clone(bufIn);

            for (int i = offset; i < (offset + size); i++)
            {
                // With key 0 the mask byte is 0, so the first byte passes through unchanged.
                byte tmp = (byte)(bufIn[i] ^ (byte)(((key << 1) ^ (key << 4)) >> 24));

                bufOut[i] = tmp;

                if (tmp == 0)
                    tmp |= 0x80;
                if (tmp == 0xFF)
                    tmp &= 0x7F;

                key = (uint)((key << 8) | tmp);
            }
            return bufOut;
        }
        
        public static byte[] Encode(byte[] bufIn, ref uint key)
        {
            return Encode(bufIn, 0, bufIn.Length, ref key);
        }

        public static byte[] Decode(byte[] bufIn, int offset, int size, ref uint key)
        {
            if ((bufIn == null) || (bufIn.Length == 0) || (size == 0))
                return null;
            if ((offset + size) > bufIn.Length)
                return null;

            byte[] bufOut = Mem.Clone(bufIn);

            for (int i = offset; i < (offset + size); i++)
            {
                byte se_byte = (byte)(((key << 1) ^ (key << 4)) >> 24);
                byte tmp = bufIn[i];

                if (tmp == 0)
                    tmp |= 0x80;
                if (tmp == 0xFF)
                    tmp &= 0x7F;

                // The key is fed with the scrambled input byte, the same value Encode fed, which
                // keeps the two keys in step.
                key = (uint)((key << 8) | tmp);

                bufOut[i] = (byte)(bufIn[i] ^ se_byte);
            }
            return bufOut;
        }
        
        public static byte[] Decode(byte[] bufIn, ref uint key)
        {
            return Decode(bufIn, 0, bufIn.Length, ref key);
        }
        
    }

}
