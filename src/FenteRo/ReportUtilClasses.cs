using System;
using System.Drawing;

namespace FenteRo
{
    public class ColorConstans
    {
        public static Color ColorHeader = Color.FromArgb(254, 141, 180, 227);
        public static Color ColorHeader2 = Color.FromArgb(254, 255, 164, 164);

    }


    //
    // Тип номера объекта
    //
    public class ObjectNumberType : IComparable
    {
        /// <summary>
        /// The text is split on '.' into a number and a sub-number, for example "1.24" gives 1 and
        /// 24, and "7" gives 7 with a sub-number of -1.
        /// </summary>
        String _Value;  // 1.24 
        int _Number;    // 1
        int _SubNumber; // 24

        public ObjectNumberType(String s)
        {
            this.Value = s;

            _Number = -1;
            _SubNumber = -1;

            // A part that is not an integer makes Convert.ToInt32 throw; an empty string throws as
            // well.
            string[] words = this.Value.Split('.');
            
            if (words.Length > 0)
                _Number = Convert.ToInt32(words[0]);

            if (words.Length > 1)
                _SubNumber = Convert.ToInt32(words[1]);
        }

        /// <summary>
        /// Compares numerically, number first and then sub-number, so "1.9" sorts before "1.24" and
        /// "2" comes before "2.1". Throws if obj is not an ObjectNumberType.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            ObjectNumberType another = (ObjectNumberType)obj;
            if (this._Number > another._Number)
                return 1;
            if (this._Number < another._Number)
                return -1;
            if (this._SubNumber > another._SubNumber)
                return 1;
            if (this._SubNumber < another._SubNumber)
                return -1;
            return 0;
        }

        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public override string ToString()
        {
            return _Value;
        }
    }


    /// <summary>
    /// Bit flags in a uint object state; several can be set at once and are tested with a bitwise
    /// AND.
    /// </summary>
    class LorrelorConstans
    {
        public const uint MS_OBJECT_STATE_ALARM_AKB = 0x00000100; // тревога усроот.батарей.
        public const uint MS_OBJECT_STATE_ALARM_220 = 0x00000200; // тревога проп.питания 220
        public const uint MS_OBJECT_STATE_ALARM_RS485 = 0x00000400; // тервога потери связи RS485
        public const uint MS_OBJECT_STATE_ALARM_TAMPER = 0x00000800; // вскрытие корпуса ПКП
        public const uint MS_OBJECT_STATE_ALARM_SLOT = 0x00001000; // вскрытие корпуса БР-1
        public const uint MS_OBJECT_STATE_ALARM_GUARD = 0x00002000; // Взлом объекта в режиме охраны
        public const uint MS_OBJECT_STATE_ALARM_ACTIVITY = 0x00004000; // Тревога активности объекта
        public const uint MS_OBJECT_STATE_ALARM_SUPPRESSION = 0x00008000; // Идет процесс подавления тревоги
        public const uint MS_OBJECT_STATE_ON_GUARD = 0x00010000; // Объект на охране
        public const uint MS_OBJECT_STATE_ALARM_TCPIP = 0x00020000; // Переход на связь через резервн.канал
        public const uint MS_OBJECT_STATE_ALARM_SCHEDULE = 0x00040000;
        public const uint MS_OBJECT_STATE_VOICE = 0x00080000; // Прослушка объекта (выбрана опция)
        public const uint MS_OBJECT_STATE_FAIL_TCPIP_GSM = 0x00100000; // неисправен или отсутств. GSM
        public const uint MS_OBJECT_STATE_FAIL_TCPIP_CDMA = 0x00200000; // неисправен или отсутств. CDMA
        public const uint MS_OBJECT_STATE_FAIL_TCPIP_EM = 0x00400000; // неисправен или отсутств. ЭФИР
        public const uint MS_OBJECT_STATE_TCPIP_GSM = 0x01000000; // связь через GSM
        public const uint MS_OBJECT_STATE_TCPIP_CDMA = 0x02000000; // связь через CDMA
        public const uint MS_OBJECT_STATE_TCPIP_EM = 0x04000000; // связь через ЭФИР
        public const uint MS_OBJECT_STATE_STATE_UPDATED = 0x10000000; // состояние автомат. обновлено
        public const uint MS_OBJECT_STATE_STATE_DISABLED = 0x20000000; // состояние замаскировано (запрещено)
        /// <summary>
        /// Needs uint because this value does not fit in a signed int.
        /// </summary>
        public const uint MS_OBJECT_STATE_MAINTENANCE = 0x80000000; // На объекте проводятся ремонтные работы и поэтому весь обмен заблокирован	
    }


    //
    // Обертка для показа на родительском окне
    //
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }

}
