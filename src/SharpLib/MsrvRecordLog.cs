/*
 * A text log record laid out as type(1), little-endian timestamp(4), a length byte, then the
 * string. Len is written as stored and is not derived from Value. SetBuffer reads back exactly Len
 * characters' worth, so Len has to be kept equal to Value's length for a round trip to return the
 * same text.
 */
using System;
using System.Text;

namespace SharpLib
{
    internal class MsrvRecordLog : MsrvRecord
    {
        private TimePacked _timeStamp;
        private byte _len;
        private string _value;      //ASCII

        //---------------------------------
        // accessors
        //---------------------------------

        public TimePacked TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        public byte Len
        {
            get { return _len; }
            set { _len = value; }
        }
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        //---------------------------------
        // constructor and destructor
        //---------------------------------

        public MsrvRecordLog()
            :base(MsrvRecordTyp.Log)
        {
            _timeStamp = new TimePacked(0);
            // Starts as an empty string, not null, so GetBuffer has something to write before
            // Value is set.
            _value = "";
        }

        //--------------------------------------
        // functions
        //--------------------------------------

        protected override byte[] GetBuffer()
        {
            ByteList result = new ByteList();

            result.AddByte8((byte)Typ);
            result.AddByte32(TimeStamp.Data32, Endianess.Little);
            // A length byte caps the text the reader will take at 255 units.
            result.AddByte8(Len);
            result.AddString(Value, 0);

            return result.Buffer;
        }

        protected override void SetBuffer(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);

            Typ = (MsrvRecordTyp)list.GetByte8();
            TimeStamp.Data32 = list.GetByte32(Endianess.Little);
            Len = list.GetByte8();
            // Len is read first because it decides how much of the remaining buffer becomes Value.
            Value = list.GetString(Len);
        }
    }

}
