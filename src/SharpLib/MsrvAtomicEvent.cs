/*
 * Packs one event into a fixed 12-byte little-endian block made of a 2-byte code, a 1-byte data
 * type, a 1-byte length and 8 data bytes. The Data8 through DataDouble properties are overlapping
 * views of the start of the same 8-byte Data array, so setting one changes what the others read.
 * Buffer converts the whole object to or from the 12-byte block, which is how MsrvRecordEvent
 * embeds it.
 */
using System;

namespace SharpLib
{
    public class MsrvAtomicEvent
    {
        private const int DATA_SIZE = 8;   //байт
        /// <summary>
        /// Equals 2 + 1 + 1 + DATA_SIZE bytes, the size produced by GetBuffer; readers use it to
        /// cut exactly one event out of a larger buffer.
        /// </summary>
        public const int TOTAL_SIZE = 12;

        private ushort _code;
        private MsrvDataTyp _typ;
        private byte _len;
        private byte[] _data;

        public ushort Code
        {
            get { return _code; }
            set { _code = value; }
        }
        public MsrvDataTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }
        public byte Len
        {
            get { return _len; }
            set { _len = value; }
        }
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }
        public byte Data8
        {
            // Reads byte 0 only; Len is not consulted or updated by any of these views.
            get { return Data[0]; }
            set { Data[0] = value; }
        }
        public ushort Data16
        {
            get { return Data.GetByte16Ex(0, Endianess.Little); }
            set { Data.PutByte16(0, value, Endianess.Little); }
        }
        public uint Data32
        {
            get { return Data.GetByte32Ex(0, Endianess.Little); }
            set { Data.PutByte32(0, value, Endianess.Little); }
        }
        public ulong Data64
        {
            get { return Data.GetByte64Ex(0, Endianess.Little); }
            set { Data.PutByte64(0, value, Endianess.Little); }
        }
        public float DataFloat
        {
            get { return Data.GetFloat(0); }
            set { Data.PutFloat(0, value); }
        }
        public double DataDouble
        {
            get { return Data.GetDouble(0); }
            set { Data.PutDouble(0, value); }
        }
        public byte[] Buffer
        {
            get { return GetBuffer(); }
            set { SetBuffer(value); }
        }

        //---------------------------------
        // constructor and destructor
        //---------------------------------

        public MsrvAtomicEvent()
        {
            // The typed views index into Data without checking its length, so Data must stay at
            // least DATA_SIZE bytes long; this allocation gives 8 zero bytes.
            _data = new byte[DATA_SIZE];
        }

        //--------------------------------------
        // functions
        //--------------------------------------       

        private byte[] GetBuffer()
        {
            ByteList result = new ByteList();
            
            result.AddByte16(Code, Endianess.Little);
            result.AddByte8((byte)Typ);
            result.AddByte8(Len);
            // Writes exactly DATA_SIZE bytes from Data, regardless of Len, so the block is always
            // 12 bytes.
            result.AddBuffer(Data, 0, DATA_SIZE);

            return result.Buffer;
        }
        private void SetBuffer(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);

            Code = list.GetByte16(Endianess.Little);
            Typ = (MsrvDataTyp)list.GetByte8();
            Len = list.GetByte8();
            // Replaces the Data array instead of filling the old one, so a reference to the
            // previous array no longer tracks this event.
            Data = list.GetBuffer(DATA_SIZE);
        }
       
    }

}
