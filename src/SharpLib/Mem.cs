/*
 * Wraps array cloning and Array.Copy; Copy takes the destination first, which is the reverse of
 * Array.Copy's argument order.
 */
using System;

namespace SharpLib
{
    public static class Mem
    {
        public static byte[] Clone(byte[] source)
        {
            return (byte[])source.Clone();
        }

        public static void Copy(byte[] dest, byte[] source, int size)
        {
            Array.Copy(source, dest, size);
        }
    }
}
