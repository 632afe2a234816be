/*
 * A log-event record laid out as type(1), little-endian timestamp(4), code(2), data type(1),
 * length(1), then a variable data block. Unlike MsrvAtomicEvent, the data here is not padded to a
 * fixed size. GetBuffer writes Data at its actual length, while SetBuffer reads back exactly Len
 * bytes. Len must therefore equal Data.Length for the two to match. A fresh record has empty data
 * and Len 0, which gives a 9-byte buffer.
 */
using System;

namespace SharpLib
{
    internal class MsrvRecordLogEvent : MsrvRecord
    {
        private TimePacked _timeStamp;
        private ushort _code;
        private MsrvDataTyp _typData;
        private byte _len;
        private byte[] _data;

        //---------------------------------
        // accessors
        //---------------------------------

        public TimePacked TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        public ushort Code
        {
            get { return _code; }
            set { _code = value; }
        }
        public MsrvDataTyp TypData
        {
            get { return _typData; }
            set { _typData = value; }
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

//---------------------------------
// constructor and destructor
//---------------------------------

        public MsrvRecordLogEvent()
            :base(MsrvRecordTyp.LogEvent)
        {
            _timeStamp = new TimePacked(0);
            // An empty array rather than null, so GetBuffer can append it before any data is set.
            _data = new byte[0];
        }        

//--------------------------------------
// functions
//--------------------------------------

        protected override byte[] GetBuffer()
        {
            ByteList result = new ByteList();

            result.AddByte8((byte)Typ);
            result.AddByte32(TimeStamp.Data32, Endianess.Little);
            result.AddByte16(Code, Endianess.Little);
            result.AddByte8((byte)TypData);
            result.AddByte8(Len);
            result.AddBuffer(Data);

            return result.Buffer;
        }

        protected override void SetBuffer(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);

            Typ = (MsrvRecordTyp)list.GetByte8();
            TimeStamp.Data32 = list.GetByte32(Endianess.Little);
            Code = list.GetByte16(Endianess.Little);
            TypData = (MsrvDataTyp)list.GetByte8();
            Len = list.GetByte8();
            // Data is sized from the length byte just read, so at most 255 bytes come back.
            Data = list.GetBuffer(Len);
        }
    }
}
