/*
 * Provides extension methods that read and write fixed-size integers, floats and doubles at an
 * offset in a byte array. They also convert bytes to code page 1251 text. The integer helpers
 * choose byte order by Endianess: Big gives big-endian and any other value gives little-endian.
 * Floats and doubles are always little-endian. Every accessor goes through AsSpan(offset, n),
 * which throws ArgumentOutOfRangeException when fewer than n bytes follow offset, so no bytes are
 * read or written in that case.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace SharpLib
{
    public static class ExtensionBuffer
    {
        // Серверный текст: кодовая страница 1251, байт на символ (провайдер регистрирует Program.InitFields)
        internal static Encoding Win1251
        {
            // Looked up on every access and not cached.
            get { return Encoding.GetEncoding(1251); }
        }

        public static ushort GetByte16Ex(this byte[] buffer, int offset, Endianess endian)
        {
            var span = buffer.AsSpan(offset, 2);
            // For example, bytes 0x34 0x12 read as 0x1234 little-endian and as 0x3412 big-endian.
            return (endian == Endianess.Big) ? BinaryPrimitives.ReadUInt16BigEndian(span) : BinaryPrimitives.ReadUInt16LittleEndian(span);
        }

        public static uint GetByte32Ex(this byte[] buffer, int offset, Endianess endian)
        {
            var span = buffer.AsSpan(offset, 4);
            return (endian == Endianess.Big) ? BinaryPrimitives.ReadUInt32BigEndian(span) : BinaryPrimitives.ReadUInt32LittleEndian(span);
        }

        public static ulong GetByte64Ex(this byte[] buffer, int offset, Endianess endian)
        {
            var span = buffer.AsSpan(offset, 8);
            return (endian == Endianess.Big) ? BinaryPrimitives.ReadUInt64BigEndian(span) : BinaryPrimitives.ReadUInt64LittleEndian(span);
        }

        public static void PutByte16(this byte[] buffer, int offset, ushort value, Endianess endian)
        {
            var span = buffer.AsSpan(offset, 2);
            // Writes in place into the caller's array, which must already hold offset plus 2
            // bytes.
            if (endian == Endianess.Big) { BinaryPrimitives.WriteUInt16BigEndian(span, value); }
            else { BinaryPrimitives.WriteUInt16LittleEndian(span, value); }
        }

        public static void PutByte32(this byte[] buffer, int offset, uint value, Endianess endian)
        {
            var span = buffer.AsSpan(offset, 4);
            if (endian == Endianess.Big) { BinaryPrimitives.WriteUInt32BigEndian(span, value); }
            else { BinaryPrimitives.WriteUInt32LittleEndian(span, value); }
        }

        public static void PutByte64(this byte[] buffer, int offset, ulong value, Endianess endian)
        {
            var span = buffer.AsSpan(offset, 8);
            if (endian == Endianess.Big) { BinaryPrimitives.WriteUInt64BigEndian(span, value); }
            else { BinaryPrimitives.WriteUInt64LittleEndian(span, value); }
        }

        // float и double - little endian
        public static float GetFloat(this byte[] buffer, int offset)
        {
            return BinaryPrimitives.ReadSingleLittleEndian(buffer.AsSpan(offset, 4));
        }

        public static void PutFloat(this byte[] buffer, int offset, float value)
        {
            BinaryPrimitives.WriteSingleLittleEndian(buffer.AsSpan(offset, 4), value);
        }

        public static double GetDouble(this byte[] buffer, int offset)
        {
            return BinaryPrimitives.ReadDoubleLittleEndian(buffer.AsSpan(offset, 8));
        }

        public static void PutDouble(this byte[] buffer, int offset, double value)
        {
            BinaryPrimitives.WriteDoubleLittleEndian(buffer.AsSpan(offset, 8), value);
        }

        /// <summary>
        /// GetFloatEx and GetDoubleEx only forward to GetFloat and GetDouble, so they use the same
        /// little-endian layout.
        /// </summary>
        public static float GetFloatEx(this byte[] buffer, int offset)
        {
            return GetFloat(buffer, offset);
        }

        public static double GetDoubleEx(this byte[] buffer, int offset)
        {
            return GetDouble(buffer, offset);
        }

        /// <summary>
        /// Every byte becomes one character, trailing NULs included. ExtensionString.ToBufferEx is
        /// the inverse.
        /// </summary>
        public static string ToStringEx(this byte[] buffer)
        {
            // An empty array gives an empty string.
            return Win1251.GetString(buffer);
        }
    }
}
