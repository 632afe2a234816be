/*
 * Models telemetry records that are turned into little-endian byte arrays and parsed back from
 * them, for sending in record packets. The abstract base keeps a one-byte record type and routes
 * its Buffer property to each subclass's GetBuffer and SetBuffer, so reading Buffer builds an
 * array from the current fields and assigning one parses it. The GPS record nests a flag byte and
 * two five-byte position blocks, and the online variant differs only in its type code. Fields
 * carry no lengths of their own, so a reader must take them in exactly the order the writer emits
 * them.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Base for serializable records; each subclass defines its own wire layout, and the GPS
    /// records shown put the type byte first.
    /// </summary>
    public abstract class MsrvRecord
    {
        private MsrvRecordTyp _typ;

        public MsrvRecordTyp Typ
        {
            get { return _typ; }
            set { _typ = value; return; }
        }

        /// <summary>
        /// Holds no array of its own: each read calls GetBuffer again and each write hands the
        /// array to SetBuffer.
        /// </summary>
        public byte[] Buffer
        {
            get { return GetBuffer(); }
            set { SetBuffer(value); return; }
        }

        public MsrvRecord(MsrvRecordTyp typ)
        {
            _typ = typ;
            return;
        }

        protected abstract byte[] GetBuffer();
        protected abstract void SetBuffer(byte[] buffer);
    }

    /// <summary>
    /// Packs three flags into one byte, with bit 0 for Valid, bit 1 for Motion and bit 2 for
    /// Detect; Value is written and read whole, so any other bits travel along unchanged.
    /// </summary>
    class MsrvRecordGpsTrackInfo
    {
        private byte _value;

        public byte Value
        {
            get { return _value; }
            set { _value = value; return; }
        }

        public bool Valid
        {
            get { return (Value.GetBit(0)); }
            // The result of SetBit is stored back into Value, because the setter only sees the
            // returned byte.
            set { Value = Value.SetBit(0, value); return; }
        }

        public bool Motion
        {
            get { return (Value.GetBit(1)); }
            set { Value = Value.SetBit(1, value); return; }
        }

        public bool Detect
        {
            get { return (Value.GetBit(2)); }
            set { Value = Value.SetBit(2, value); return; }
        }

        public MsrvRecordGpsTrackInfo()
        {
            return;
        }
    }

    /// <summary>
    /// One coordinate block: X as a little-endian 32-bit value followed by the Info byte, which
    /// adds up to TOTAL_SIZE, 5.
    /// </summary>
    class MsrvRecordGpsTrackPos
    {
        public const int TOTAL_SIZE = 5;
        private uint _pos;
        private byte _info;

        public uint X
        {
            get { return _pos; }
            set { _pos = value; return; }
        }

        public byte Info
        {
            get { return _info; }
            set { _info = value; return; }
        }

        public byte[] Buffer
        {
            get { return GetBuffer(); }
            set { SetBuffer(value); return; }
        }

        public MsrvRecordGpsTrackPos()
        {
            return;
        }

        private byte[] GetBuffer()
        {
            ByteList bl = new ByteList();

            bl.AddByte32(X, Endianess.Little);
            bl.AddByte8(Info);

            return bl.Buffer;
        }

        /// <summary>
        /// Reads the two fields in the same order GetBuffer writes them, five bytes in all.
        /// </summary>
        private void SetBuffer(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            X = bl.GetByte32(Endianess.Little);
            Info = bl.GetByte8();

            return;
        }
    }

    /// <summary>
    /// Wire layout, 21 bytes in total: type at 0, timestamp 1-4, info 5, latitude 6-10, longitude
    /// 11-15, speed 16-17, course 18-19 and satellites 20, with multi-byte values little-endian.
    /// </summary>
    class MsrvRecordGps : MsrvRecord
    {
        private TimePacked _timeStamp;
        private MsrvRecordGpsTrackInfo _info;
        private MsrvRecordGpsTrackPos _lat;
        private MsrvRecordGpsTrackPos _lon;
        private ushort _speed;
        private ushort _course;
        private byte _sat;

        public TimePacked TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; return; }
        }

        public MsrvRecordGpsTrackInfo Info
        {
            get { return _info; }
            set { _info = value; return; }
        }

        public MsrvRecordGpsTrackPos Lat
        {
            get { return _lat; }
            set { _lat = value; return; }
        }

        public MsrvRecordGpsTrackPos Lon
        {
            get { return _lon; }
            set { _lon = value; return; }
        }

        public ushort Speed
        {
            get { return _speed; }
            set { _speed = value; return; }
        }

        public ushort Course
        {
            get { return _course; }
            set { _course = value; return; }
        }

        public byte Sat
        {
            get { return _sat; }
            set { _sat = value; return; }
        }

        public MsrvRecordGps()
            : base(MsrvRecordTyp.Gps)
        {
            // The nested objects must exist before SetBuffer runs, because it writes into
            // TimeStamp, Info, Lat and Lon in place instead of replacing them.
            _timeStamp = new TimePacked(0);
            _info = new MsrvRecordGpsTrackInfo();
            _lat = new MsrvRecordGpsTrackPos();
            _lon = new MsrvRecordGpsTrackPos();
        }

        protected override byte[] GetBuffer()
        {
            ByteList bl = new ByteList();

            bl.AddByte8((byte)Typ);
            bl.AddByte32(TimeStamp.Data32, Endianess.Little);
            bl.AddByte8(Info.Value);
            bl.AddBuffer(Lat.Buffer);
            bl.AddBuffer(Lon.Buffer);
            bl.AddByte16(Speed, Endianess.Little);
            bl.AddByte16(Course, Endianess.Little);
            bl.AddByte8(Sat);

            return bl.Buffer;
        }

        protected override void SetBuffer(byte[] buffer)
        {
            ByteList bl = new ByteList(buffer);

            // The type byte from the buffer overwrites Typ, so parsing data whose first byte
            // carries another code leaves the object reporting that code.
            Typ = (MsrvRecordTyp)bl.GetByte8();
            TimeStamp.Data32 = bl.GetByte32(Endianess.Little);
            Info.Value = bl.GetByte8();
            // Each position takes exactly TOTAL_SIZE bytes, which keeps speed, course and
            // satellites at their fixed offsets.
            Lat.Buffer = bl.GetBuffer(MsrvRecordGpsTrackPos.TOTAL_SIZE);
            Lon.Buffer = bl.GetBuffer(MsrvRecordGpsTrackPos.TOTAL_SIZE);
            Speed = bl.GetByte16(Endianess.Little);
            Course = bl.GetByte16(Endianess.Little);
            Sat = bl.GetByte8();

            return;
        }
    }

    /// <summary>
    /// Same layout as the GPS record; only the type byte differs.
    /// </summary>
    class MsrvRecordGpsOnline : MsrvRecordGps
    {
        public MsrvRecordGpsOnline()
            : base()
        {
            // The base constructor has already set Gps by the time this runs, so this assignment
            // decides the final type.
            Typ = MsrvRecordTyp.GpsOnline;
        }
    }
}
