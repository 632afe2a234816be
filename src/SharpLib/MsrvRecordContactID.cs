/*
 * A ContactID record serialized as a 1-byte record type, a 4-byte little-endian timestamp and a
 * data block. GetBuffer writes Data at whatever length it has, while SetBuffer always reads back
 * exactly 8 data bytes. The two therefore agree only while Data stays at DATA_SIZE, which the
 * constructor provides (13 bytes in total).
 */
using System;

namespace SharpLib
{
    internal class MsrvRecordContactID : MsrvRecord
    {
        private const int DATA_SIZE = 8;   //байт        

        private TimePacked _timeStamp;
        private byte[] _data;

        //---------------------------------
        // accessors
        //---------------------------------

        public TimePacked TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        //---------------------------------
        // constructor and destructor
        //---------------------------------

        public MsrvRecordContactID()
            :base(MsrvRecordTyp.ContactID)
        {
            _timeStamp = new TimePacked(0);
            _data = new byte[DATA_SIZE];
        }

        //--------------------------------------
        // functions
        //--------------------------------------

        protected override byte[] GetBuffer()
        {
            ByteList result = new ByteList();

            result.AddByte8((byte)Typ);
            result.AddByte32(TimeStamp.Data32, Endianess.Little);
            result.AddBuffer(Data);

            return result.Buffer;
        }

        protected override void SetBuffer(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);

            // Overwrites the type set by the base constructor with whatever byte the buffer
            // carries.
            Typ = (MsrvRecordTyp)list.GetByte8();
            // Assigning through TimeStamp.Data32 changes the TimePacked object already held, so
            // another record sharing that instance sees the new time too.
            TimeStamp.Data32 = list.GetByte32(Endianess.Little);
            Data = list.GetBuffer(DATA_SIZE);
        }
    }

}
