/*
 * Keeps a growable byte list with a separate read cursor. Add methods append to the end and never
 * move Offset. Get methods read from Offset and advance it, so bytes come back in the order they
 * were appended. Buffer and ToBuffer both return a new array each time.
 */
using System;
using System.Collections.Generic;

namespace SharpLib
{
    public class ByteList
    {
        private readonly List<byte> _list;
        /// <summary>
        /// Starts at 0 and moves only in GetBuffer, which the other Get methods all go through.
        /// </summary>
        private int _offset;

        public byte[] Buffer
        {
            // ToArray copies the list, so editing the returned array leaves the list as it was.
            get { return _list.ToArray(); }
        }

        public int Offset
        {
            get { return _offset; }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public ByteList()
        {
            _list = new List<byte>();
        }

        public ByteList(byte[] buffer)
        {
            // A null buffer gives an empty list, and otherwise the bytes are copied in.
            _list = (buffer == null) ? new List<byte>() : new List<byte>(buffer);
        }

        public byte[] ToBuffer()
        {
            return _list.ToArray();
        }

        public void AddByte8(byte value)
        {
            _list.Add(value);
        }

        public void AddByte16(ushort value, Endianess endian)
        {
            var buffer = new byte[2];
            buffer.PutByte16(0, value, endian);
            _list.AddRange(buffer);
        }

        public void AddByte32(uint value, Endianess endian)
        {
            var buffer = new byte[4];
            buffer.PutByte32(0, value, endian);
            _list.AddRange(buffer);
        }

        public void AddByte64(ulong value, Endianess endian)
        {
            var buffer = new byte[8];
            buffer.PutByte64(0, value, endian);
            _list.AddRange(buffer);
        }

        public void AddFloat(float value)
        {
            var buffer = new byte[4];
            buffer.PutFloat(0, value);
            _list.AddRange(buffer);
        }

        public void AddDouble(double value)
        {
            var buffer = new byte[8];
            buffer.PutDouble(0, value);
            _list.AddRange(buffer);
        }

        public void AddBuffer(byte[] buffer)
        {
            _list.AddRange(buffer);
        }

        public void AddBuffer(byte[] buffer, int offset, int size)
        {
            // ArraySegment throws when offset plus size runs past the buffer. For example, a
            // 10-byte buffer with offset 8 and size 4 throws.
            _list.AddRange(new ArraySegment<byte>(buffer, offset, size));
        }

        /// <summary>
        /// Code page 1251, one byte a character. A size above 0 pads with NULs or cuts to that many
        /// bytes; 0 writes the text as it is.
        /// </summary>
        public void AddString(string value, int size)
        {
            var buffer = value.ToBufferEx();
            // A negative size is treated like 0, and the text is written unpadded.
            if (size > 0)
            {
                Array.Resize(ref buffer, size);
            }
            _list.AddRange(buffer);
        }

        public byte GetByte8()
        {
            return GetBuffer(1)[0];
        }

        public ushort GetByte16(Endianess endian)
        {
            return GetBuffer(2).GetByte16Ex(0, endian);
        }

        public uint GetByte32(Endianess endian)
        {
            return GetBuffer(4).GetByte32Ex(0, endian);
        }

        /// <summary>
        /// Always reads little-endian, unlike GetByte16 and GetByte32, which take the byte order as
        /// an argument.
        /// </summary>
        public float GetFloat()
        {
            return GetBuffer(4).GetFloat(0);
        }

        /// <summary>
        /// Throws when fewer than size bytes remain after Offset.
        /// </summary>
        public byte[] GetBuffer(int size)
        {
            // GetRange throws before _offset is advanced, so a failed read leaves Offset
            // unchanged. For example, with Count 6 and Offset 4, a size of 4 throws.
            var buffer = _list.GetRange(_offset, size).ToArray();
            _offset += size;
            return buffer;
        }

        /// <summary>
        /// Reads size bytes as code page 1251 text, without the NUL padding AddString writes.
        /// </summary>
        public string GetString(int size)
        {
            // TrimEnd removes only trailing NULs, so NULs in the middle of the text stay.
            return GetBuffer(size).ToStringEx().TrimEnd('\0');
        }
    }
}
