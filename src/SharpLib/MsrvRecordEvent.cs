/*
 * A full event record laid out as type(1), timestamp(4), StiId(4), StiRazdel(1), StiMsgId(2),
 * DevId(4), DevAdr(1), DevTyp(1), then a 12-byte MsrvAtomicEvent, 30 bytes in all. Multi-byte
 * fields are little-endian. GetBuffer and SetBuffer must keep this field order in step with each
 * other. Generate builds a record stamped with the current time from plain ints, with an optional
 * one-byte integer payload.
 */
using System;

namespace SharpLib
{
    public class MsrvRecordEvent : MsrvRecord
    {
        private TimePacked _timeStamp;
        private MirevelDeviceTyp _devTyp;
        private uint _devId;
        private byte _devAdr;
        private uint _stiId;
        private byte _stiRazdel;
        private ushort _stiMsgId;
        private MsrvAtomicEvent _event;

        //---------------------------------
        // accessors
        //---------------------------------

        public TimePacked TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }
        public uint StiId
        {
            get { return _stiId; }
            set { _stiId = value; }
        }
        public byte StiRazdel
        {
            get { return _stiRazdel; }
            set { _stiRazdel = value; }
        }
        public ushort StiMsgId
        {
            get { return _stiMsgId; }
            set { _stiMsgId = value; }
        }
       
        public uint DevId
        {
            get { return _devId; }
            set { _devId = value; }
        }
        public byte DevAdr
        {
            get { return _devAdr; }
            set { _devAdr = value; }
        }
        public MirevelDeviceTyp DevTyp
        {
            get { return _devTyp; }
            set { _devTyp = value; }
        }
        public MsrvAtomicEvent Event
        {
            get { return _event; }
            set { _event = value; }
        }       

        //---------------------------------
        // constructor and destructor
        //---------------------------------

        public MsrvRecordEvent()
            :base(MsrvRecordTyp.Event)
        {
            // Both objects must exist before SetBuffer runs, because it fills them in place rather
            // than replacing them.
            _event = new MsrvAtomicEvent();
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
            result.AddByte32(StiId, Endianess.Little);
            result.AddByte8(StiRazdel);
            result.AddByte16(StiMsgId, Endianess.Little);
            result.AddByte32(DevId, Endianess.Little);
            result.AddByte8(DevAdr);
            result.AddByte8((byte)DevTyp);            
            // Event.Buffer is always 12 bytes, which matches the fixed MsrvAtomicEvent.TOTAL_SIZE
            // read back in SetBuffer.
            result.AddBuffer(Event.Buffer);

            return result.Buffer;
        }

        protected override void SetBuffer(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);

            Typ = (MsrvRecordTyp)list.GetByte8();
            TimeStamp.Data32 = list.GetByte32(Endianess.Little);
            StiId = list.GetByte32(Endianess.Little);
            StiRazdel = list.GetByte8();
            StiMsgId = list.GetByte16(Endianess.Little);
            DevId = list.GetByte32(Endianess.Little);
            DevAdr = list.GetByte8();
            DevTyp = (MirevelDeviceTyp)list.GetByte8();
            // Reads exactly TOTAL_SIZE bytes and hands them to the existing event object, which
            // then replaces its own Data array.
            Event.Buffer = list.GetBuffer(MsrvAtomicEvent.TOTAL_SIZE);
        }

        /// <summary>
        /// The same serial fills both StiId and DevId, and DevAdr is always 0. The narrowing casts
        /// keep only the low bits, so msgId 70000 becomes 4464 and razdel 300 becomes 44.
        /// </summary>
        public static MsrvRecordEvent Generate(MirevelDeviceTyp typ, int serial, int msgId, int razdel, MsrvEventTyp code, int data = -1)
        {
            MsrvRecordEvent msgEvent = new MsrvRecordEvent();
            msgEvent.TimeStamp = TimePacked.Now();
            msgEvent.StiId = (uint)serial;
            msgEvent.StiMsgId = (ushort)msgId;
            msgEvent.StiRazdel = (byte)razdel;

            msgEvent.DevId = (uint)serial;
            msgEvent.DevAdr = 0;
            msgEvent.DevTyp = typ;

            msgEvent.Event.Code = (ushort)code;
            // -1 means no payload; Typ and Len then keep their defaults and Data stays all zero.
            // Any other value sets type IntegerData, length 1 and stores only the low byte, so 300
            // is stored as 44.
            if (data != -1)
            {
                msgEvent.Event.Typ = MsrvDataTyp.IntegerData;
                msgEvent.Event.Len = 1;
                msgEvent.Event.Data8 = (byte)data;
            }
            return msgEvent;
        }

    }

}
