using System;
using System.Windows;

namespace SharpLib
{
    //-=-=-=-=-=-=-=-=-=-=-=
    //Поддержка паковки времени в формат uint32 (MIREVEL-4G)
    //-=-=-=-=-=-=-=-=-=-=-=

    /// <summary>
    /// Время упакованное в 32-битное целое,
    /// передавать в бинарных пакетах и хранить в БД, формат СТЕЛС (Little endian):
    /// год: 0..63 (добавляется к 2000 при распаковке)
    /// месяц: 1..12
    /// день: 1..31
    /// час: 0..23
    /// минута: 0..59
    /// секунда: 0..59
    /// миллисекунда: 0..999 (не упаковываются)
    /// </summary>
    public class TimePacked
    {
        private int _year;
        private int _month;
        private int _day;
        private int _hour;
        private int _min;
        private int _sec;
        private int _msec;

        public int Year { get { return _year; } }
        public int Month { get { return _month; } }
        public int Day { get { return _day; } }
        public int Hour { get { return _hour; } }
        public int Min { get { return _min; } }
        public int Sec { get { return _sec; } }
        /// <summary>
        /// Values outside 0..999 become 0 rather than throwing.
        /// </summary>
        public int Msec
        {
            get { return _msec; }
            set
            {
                if (value < 0 || value > 999)
                {
                    _msec = 0;
                }
                else
                {
                    _msec = value;
                }
            }
        }

        /// <summary>
        /// Данные упакованные в 32-битный int
        /// </summary>
        public UInt32 Data32
        {
            // Milliseconds are never part of the packed value, so a get after a set loses them.
            get { return Pack(_year, _month, _day, _hour, _min, _sec); }
            // Unpack resets Msec to 0 and corrects out-of-range fields, so a set is not a raw bit
            // store.
            set { Unpack(value); }
        }

        /// <summary>
        /// Создать из упакованного значения, без миллисекунд
        /// </summary>
        public TimePacked(UInt32 value)
        {
            Unpack(value);
            Validate();
        }

        /// <summary>
        /// Создать из упакованного значения, с миллисекундами
        /// </summary>
        public TimePacked(UInt32 value, int msec)
        {
            Unpack(value);
            Msec = msec;
        }

        /// <summary>
        /// Создать по компонентам даты/времени
        /// </summary>
        public TimePacked(int year, int month, int day, int hour, int min, int sec, int msec)
        {
            _year = year;
            _month = month;
            _day = day;
            _hour = hour;
            _min = min;
            _sec = sec;
            _msec = msec;

            // Out-of-range parts are replaced with their minimum rather than rejected, for example
            // month 13 becomes 1. A day of 31 is kept even for shorter months.
            Validate();
        }

        /// <summary>
        /// Исправить компоненты на более реальные
        /// </summary>
        private void Validate()
        {
            // Year is not capped from above here. Pack masks it to 6 bits only when the value is
            // packed.
            if (_year < 0) { _year = 0; }
            if (_month < 1 || _month > 12) { _month = 1; }
            if (_day < 1 || _day > 31) { _day = 1; }

            if (_hour < 0 || _hour > 23) { _hour = 0; }
            if (_min < 0 || _min > 59) { _min = 0; }
            if (_sec < 0 || _sec > 59) { _sec = 0; }
            if (_msec < 0 || _msec > 999) { _msec = 0; }
        }

        /// <summary>
        /// Упаковать компоненты
        /// </summary>
        private UInt32 Pack(int year, int month, int day, int hour, int min, int sec)
        {
            // Год может быть как двухзначным так и полным
            if (year >= 2000) { year -= 2000; }
            // Only full years from 2000 are shifted down. The mask then keeps the low 6 bits, so any
            // year past 63 wraps rather than failing.
            year &= 0x3F;

            // Месяц 4 бита, значение 0..15, используются 1-12
            month &= 0x0F;

            // День 5 бит, значение 0..31, используются 1-31
            day &= 0x1F;

            // Час 5 бит, значение 0-31, используются 0-23
            hour &= 0x1F;

            // Минута 6 бит, значение 0..63, используются 0..59
            min &= 0x3F;

            // Секунда 6 бит, значение 0..63, используются 0..59
            sec &= 0x3F;

            // Год + младшие 2 бита месяца
            byte b0 = (byte)(year | (month << 6));

            // Остаток месяца + день + час
            byte b1 = (byte)((month >> 2) | (day << 2) | (hour << 7));

            // Остаток часа + минута
            byte b2 = (byte)((hour >> 1) | (min << 4));

            // Остаток минуты + секунда
            byte b3 = (byte)((min >> 4) | (sec << 2));

            // Little endian: b0 is the lowest byte. Unpack reads the bytes back in the same order,
            // so the two methods must change together.
            return ((UInt32)b0) | (((UInt32)b1) << 8) | (((UInt32)b2) << 16) | (((UInt32)b3) << 24);
        }

        /// <summary>
        /// Распаковать значение
        /// </summary>
        private void Unpack(UInt32 value)
        {
            byte b0 = (byte)(value & 0x000000FF);
            byte b1 = (byte)((value & 0x0000FF00) >> 8);
            byte b2 = (byte)((value & 0x00FF0000) >> 16);
            byte b3 = (byte)((value & 0xFF000000) >> 24);

            // год 6 бит
            // месяц 4 бита, младшие 2 бита
            _year = b0 & 0x3F;
            // Month is split: 2 bits at the top of b0 and 2 bits at the bottom of b1. For
            // 0xD8/0x3C this gives 3 | (0 << 2) = 3.
            _month = (b0 >> 6) | ((b1 & 0x03) << 2);

            // день 5 бит
            // час 5 бит, младший бит
            _day = (b1 >> 2) & 0x1F;
            // Hour is split: the top bit of b1 is bit 0 of the hour, and the low nibble of b2
            // holds bits 1..4. For 0x3C/0xE5 this gives 0 | (5 << 1) = 10.
            _hour = (b1 >> 7) | ((b2 & 0x0F) << 1);

            // минута 6 бит, остаток
            // секунда 6 бит
            _min = (b2 >> 4) | ((b3 & 0x03) << 4);
            _sec = (b3 >> 2);

            // The packed format has no milliseconds, so any earlier value is discarded.
            _msec = 0;

            // Raw bits can decode to month 0 or 13..15, day 0, hour 24..31 or min/sec 60..63.
            // These are corrected here.
            Validate();
        }

        /// <summary>
        /// Создать дату и время для текущего значения
        /// </summary>
        public DateTime ToDateTime()
        {
            // The DateTime constructor throws ArgumentOutOfRangeException for a day that doesn't
            // exist in the month, such as 31 in April. Validate does not catch that case. A full
            // year, as FromDateTime keeps it, is taken as it is.
            return new DateTime(Year >= 2000 ? Year : Year + 2000, Month, Day, Hour, Min, Sec, Msec);
        }

        static public DateTime ToDateTime(UInt32 value)
        {
            var td = new TimePacked(value);
            return td.ToDateTime();
        }

        static public TimePacked FromDateTime(DateTime dt)
        {
            return new TimePacked(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
        }

        /// <summary>
        /// Создать текущую дату/время
        /// </summary>
        static public TimePacked Now()
        {
            return FromDateTime(DateTime.Now);
        }

        /// <summary>
        /// Reads 4 little-endian bytes at offset. Returns null instead of throwing when fewer than
        /// 4 bytes remain.
        /// </summary>
        static public TimePacked Extract(byte[] buffer, int offset)
        {
            if (offset + 4 <= buffer.Length)
            {
                return new TimePacked(ExtensionBuffer.GetByte32Ex(buffer, offset, Endianess.Little));
            }

            return null;
        }

        /// <summary>
        /// The time is followed by a 2-byte millisecond field that is big endian, unlike the
        /// little-endian time before it. Returns null when either field doesn't fit, even if the
        /// time alone could be read.
        /// </summary>
        static public TimePacked ExtractWithMs(byte[] buffer, int offset)
        {
            TimePacked tp = Extract(buffer, offset);
            if (tp != null && offset + 6 <= buffer.Length)
            {
                tp.Msec = ExtensionBuffer.GetByte16Ex(buffer, offset + 4, Endianess.Big);
                return tp;
            }
            return null;
        }

        public override string ToString()
        {
            // Throws in the same cases as ToDateTime.
            return ToDateTime().ToString();
        }
    }
}
