/*
 * A raw ADC telemetry sample laid out as record type(1), little-endian timestamp(4), channel
 * number(1) and a little-endian 16-bit reading, 8 bytes in all. It mirrors the float telemetry
 * record, with the value stored as a raw ushort from 0 to 65535. SetBuffer reads the fields in
 * write order and fills the existing TimePacked in place.
 */
using System;

namespace SharpLib
{
    internal class MsrvRecordTelemetryAdc : MsrvRecord
    {
        private TimePacked _timeStamp;
        private byte _num;
        private ushort _value;

        //---------------------------------
        // accessors
        //---------------------------------

        public TimePacked TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        public byte Num
        {
            get { return _num; }
            set { _num = value; }
        }
        public ushort Value
        {
            get { return _value; }
            set { _value = value; }
        }

        //---------------------------------
        // constructor and destructor
        //---------------------------------

        public MsrvRecordTelemetryAdc()
            :base(MsrvRecordTyp.TelemetryAdc)
        {
            _timeStamp = new TimePacked(0);
        }

        //--------------------------------------
        // functions
        //--------------------------------------

        protected override byte[] GetBuffer()
        {
            ByteList result = new ByteList();

            result.AddByte8((byte)Typ);
            result.AddByte32(TimeStamp.Data32, Endianess.Little);
            result.AddByte8(Num);
            // A reading of 1000 (0x03E8) is written as bytes E8 03.
            result.AddByte16(Value, Endianess.Little);

            return result.Buffer;
        }

        protected override void SetBuffer(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);

            Typ = (MsrvRecordTyp)list.GetByte8();
            TimeStamp.Data32 = list.GetByte32(Endianess.Little);
            Num = list.GetByte8();
            // Must be read last, after the 6 header bytes, to match the write order.
            Value = list.GetByte16(Endianess.Little);
        }
    }

}
