/*
 * Holds a fixed catalogue of device entries, each pairing a numeric code, a MirevelDeviceTyp
 * value and a display description, and converts between the three. Every lookup is a linear scan
 * of one static array in declaration order, so the first match wins. A miss falls back to the
 * entry at index 0 (code 0, Unknow), or to 0 or Unknow directly. The MirevelDeviceInfo objects in
 * the array are the same objects the lookups hand back, so changing Desc on a returned entry
 * changes what every later lookup reports. MirevelDeviceTypConverter uses the same catalogue to
 * show a type as its description in one-way WPF bindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SharpLib
{
    /// <summary>
    /// One catalogue row: code and type are fixed once it is built, while the description can be
    /// reassigned.
    /// </summary>
    public class MirevelDeviceInfo
    {
        /// <summary>
        /// The device's numeric code. It is not the entry's position in the array, because the
        /// codes skip values.
        /// </summary>
        int _code;
        MirevelDeviceTyp _typ;
        string _desc;

        public int Code { get { return this._code; } }
        public MirevelDeviceTyp Typ { get { return this._typ; } }
        /// <summary>
        /// Public setter: when this object is a catalogue element, a new value is seen by GetDesc,
        /// GetCode, GetTyp and IsSiberia across the whole program.
        /// </summary>
        public string Desc { get { return this._desc; } set { _desc = value; } }

        /// <summary>
        /// Builds an entry from explicit values. The static table initializer uses this
        /// constructor, so it must not read the catalogue itself.
        /// </summary>
        public MirevelDeviceInfo(int code, MirevelDeviceTyp typ, string desc)
        {
            this._code = code;
            this._typ = typ;
            this._desc = desc;
        }

        /// <summary>
        /// Copies code, type and description out of the catalogue entry for typ, so the new object
        /// is separate from the array and a later Desc change on it does not reach the catalogue. A
        /// type that is not in the table yields a copy of the code 0 entry.
        /// </summary>
        public MirevelDeviceInfo(MirevelDeviceTyp typ)
        {
            MirevelDeviceInfo deviceInfo = MirevelDevices.IndexOf(typ);
            this._code = deviceInfo.Code;
            this._typ = deviceInfo.Typ;
            this._desc = deviceInfo.Desc;
        }

        /// <summary>
        /// Lets WPF item controls and string formatting show the description instead of the type
        /// name; a null Desc gives null.
        /// </summary>
        public override string ToString()
        {
            return _desc;
        }
    }

    /// <summary>
    /// Static lookup functions over the device catalogue; the class has no instance state.
    /// </summary>
    public class MirevelDevices
    {
        /// <summary>
        /// Declaration order matters because lookups return the first match. Codes rise but are not
        /// contiguous (81 is followed by 85, and 113 by 245), so a code cannot be used as an array
        /// index. Mirag_A4_04 appears twice, with codes 59 and 99, so a lookup by type always
        /// yields the code 59 entry; the code 99 entry is reached only by its code or its
        /// description. Index 0 must stay the code 0 Unknow entry, because the lookup misses return
        /// _devices[0].
        /// </summary>
        static MirevelDeviceInfo[] _devices = new MirevelDeviceInfo[] { new MirevelDeviceInfo(0, MirevelDeviceTyp.Unknow, "Не определено"),
                                                     new MirevelDeviceInfo(1, MirevelDeviceTyp.Mirag_T4_01, "Мираж T4"), 
                                                     new MirevelDeviceInfo(2, MirevelDeviceTyp.Mirag_C4_01, "Мираж С4"), 
                                                     new MirevelDeviceInfo(3, MirevelDeviceTyp.Mirag_M8_01, "Мираж M8"), 
                                                     new MirevelDeviceInfo(4, MirevelDeviceTyp.Mirag_S, "Мираж GSM-S (ВЭРС24)"), 
                                                     new MirevelDeviceInfo(5, MirevelDeviceTyp.Mirag_T, "Мираж GSM-T (ВЭРС1)"), 
                                                     new MirevelDeviceInfo(6, MirevelDeviceTyp.Reserved_6, "Код 6"), 
                                                     new MirevelDeviceInfo(7, MirevelDeviceTyp.SKP_08, "Мираж-CКП-08"), 
                                                     new MirevelDeviceInfo(8, MirevelDeviceTyp.Reserved_8, "Код 8"), 
                                                     new MirevelDeviceInfo(9, MirevelDeviceTyp.STM_01, "СТМ"), 
                                                     new MirevelDeviceInfo(10, MirevelDeviceTyp.SMKU_01, "СМКУ-01"), 
                                                     new MirevelDeviceInfo(11, MirevelDeviceTyp.USPD_01, "Мираж УСПД"), 
                                                     new MirevelDeviceInfo(12, MirevelDeviceTyp.OTK_01, "ОТК"), 
                                                     new MirevelDeviceInfo(13, MirevelDeviceTyp.DTMF_Receiver, "DTMF Reciever"), 
                                                     new MirevelDeviceInfo(14, MirevelDeviceTyp.SKP_08_01, "Мираж-CКП-08-01"), 
                                                     new MirevelDeviceInfo(15, MirevelDeviceTyp.SKP_08_02, "Мираж-CКП-08-02"), 
                                                     new MirevelDeviceInfo(16, MirevelDeviceTyp.LineConc, "Линейный концентратор"), 
                                                     new MirevelDeviceInfo(17, MirevelDeviceTyp.Sibir_100, "Терминал Сибирь-100"), 
                                                     new MirevelDeviceInfo(18, MirevelDeviceTyp.Sibir_Term_Flying, "Модуль CDMA (Flying)"), 
                                                     new MirevelDeviceInfo(19, MirevelDeviceTyp.Sibir_Term_TR800, "Модуль GSM (TR800)"), 
                                                     new MirevelDeviceInfo(20, MirevelDeviceTyp.Sibir_Term_SIM300, "Модуль GSM (SIM300)"), 
                                                     new MirevelDeviceInfo(21, MirevelDeviceTyp.Radio_Module, "Радио-модуль"), 
                                                     new MirevelDeviceInfo(22, MirevelDeviceTyp.StrelecConv, "Конвертор протоколов Стрелец"), 
                                                     new MirevelDeviceInfo(23, MirevelDeviceTyp.SMKU_Water, "Система телемеханики Водозабор"), 
                                                     new MirevelDeviceInfo(24, MirevelDeviceTyp.Mirag_CDMA, "Мираж-CDMA-M8"), 
                                                     new MirevelDeviceInfo(25, MirevelDeviceTyp.Mirag_HDD_01, "Мираж-HDD"), 
                                                     new MirevelDeviceInfo(26, MirevelDeviceTyp.Sibir_Term_TM2, "Модуль GSM (TM2)"), 
                                                     new MirevelDeviceInfo(27, MirevelDeviceTyp.Mirag_SD_01, "Мираж-GSM-SD-01"), 
                                                     new MirevelDeviceInfo(28, MirevelDeviceTyp.EvalBoard_Sam7, "Отладочная плата ARM7"),
                                                     new MirevelDeviceInfo(29, MirevelDeviceTyp.STM_01_OEM, "СТМ (модуль ОЕМ)"),
                                                     new MirevelDeviceInfo(30, MirevelDeviceTyp.ET_01_OEM, "Ethernet (модуль ОЕМ)"),
                                                     new MirevelDeviceInfo(31, MirevelDeviceTyp.Sibir_Term_WM6615, "Модуль CDMA (WM6615)"), 
                                                     new MirevelDeviceInfo(32, MirevelDeviceTyp.Privat_A4_01, "Мираж-GSM-A4-01"),
                                                     new MirevelDeviceInfo(33, MirevelDeviceTyp.SMKU_02_Univ, "СМКУ-02 (Универсал)"),
                                                     new MirevelDeviceInfo(34, MirevelDeviceTyp.LigthDevice, "Light Device"),
                                                     new MirevelDeviceInfo(35, MirevelDeviceTyp.SMKU_02_Prof, "Мираж-СМКУ-02"),
                                                     new MirevelDeviceInfo(36, MirevelDeviceTyp.STM_02, "СТМ-02 (пультовая часть)"),
                                                     new MirevelDeviceInfo(37, MirevelDeviceTyp.Mirag_M8_02, "Мираж-GSM-M8-02"),
                                                     new MirevelDeviceInfo(38, MirevelDeviceTyp.Mirag_M4_02, "Мираж-GSM-M4-02"),
                                                     new MirevelDeviceInfo(39, MirevelDeviceTyp.Mirag_KD_01, "Мираж-KD-01"),
                                                     new MirevelDeviceInfo(40, MirevelDeviceTyp.Mirag_M8_02_CDMA, "Мираж-CDMA-M8-02"),
                                                     new MirevelDeviceInfo(41, MirevelDeviceTyp.Mirag_M4_02_CDMA, "Мираж-CDMA-M4-02"),
                                                     new MirevelDeviceInfo(42, MirevelDeviceTyp.Sibir_Term_Wismo218, "Модуль GSM (Wismo218)"),
                                                     new MirevelDeviceInfo(43, MirevelDeviceTyp.Mirag_T4_02, "Мираж-GSM-T4-02"),
                                                     new MirevelDeviceInfo(44, MirevelDeviceTyp.Mirag_T4_02_CDMA, "Мираж-CDMA-T4-02"),
                                                     new MirevelDeviceInfo(45, MirevelDeviceTyp.Transcoder, "Транскодер"),
                                                     new MirevelDeviceInfo(46, MirevelDeviceTyp.Mirag_M4_03, "Мираж-GSM-M4-03"),
                                                     new MirevelDeviceInfo(47, MirevelDeviceTyp.Mirag_KTS_01, "Мираж-GSM-KTC-01"),
                                                     new MirevelDeviceInfo(48, MirevelDeviceTyp.Mirag_A4_03, "Мираж-GSM-A4-03"),
                                                     new MirevelDeviceInfo(49, MirevelDeviceTyp.Mirag_KD_02, "Мираж-КД-02"),
                                                     new MirevelDeviceInfo(50, MirevelDeviceTyp.Mirag_SD_02, "Мираж-GSM-SD-02"),
                                                     new MirevelDeviceInfo(51, MirevelDeviceTyp.Mirag_M8_03, "Мираж-GSM-M8-03"),
                                                     new MirevelDeviceInfo(52, MirevelDeviceTyp.Mirag_A8_01, "Мираж-GSM-A8-01"),
                                                     new MirevelDeviceInfo(53, MirevelDeviceTyp.KKP_04, "ККП-04"),
                                                     new MirevelDeviceInfo(54, MirevelDeviceTyp.Mirag_A4_02, "Мираж-GSM-A4-02"),
                                                     new MirevelDeviceInfo(55, MirevelDeviceTyp.Sibir_Term_Glonas, "Модуль ГЛОНАСС"),
                                                     new MirevelDeviceInfo(56, MirevelDeviceTyp.Mirag_GE_X8_01, "Мираж-GE-X8-01"),
                                                     new MirevelDeviceInfo(57, MirevelDeviceTyp.Mirag_GE_X4_01, "Мираж-GT-X4-01"),
                                                     new MirevelDeviceInfo(58, MirevelDeviceTyp.Mirag_M0_01, "Мираж-M0-01"),
                                                     new MirevelDeviceInfo(59, MirevelDeviceTyp.Mirag_A4_04, "Мираж-A4-04"),
                                                     new MirevelDeviceInfo(60, MirevelDeviceTyp.Mirag_SD_03, "Мираж-GSM-SD-03"),
                                                     new MirevelDeviceInfo(61, MirevelDeviceTyp.Sibir_120, "Терминал Сибирь-120"),
                                                     new MirevelDeviceInfo(62, MirevelDeviceTyp.Mirag_M8_10, "Мираж-GSM-M8-10"),
                                                     new MirevelDeviceInfo(63, MirevelDeviceTyp.Mirag_GE_RX4_01, "Мираж-GE-RX4-01"),
                                                     new MirevelDeviceInfo(64, MirevelDeviceTyp.SKP_12_01, "Мираж-СКП-12-01"),
                                                     new MirevelDeviceInfo(65, MirevelDeviceTyp.EvalBoard_Sam3, "Atmel Board (SAM3)"),
                                                     new MirevelDeviceInfo(66, MirevelDeviceTyp.EvalBoard_Sam9, "Olimex L256-SAM9261)"),
                                                     new MirevelDeviceInfo(67, MirevelDeviceTyp.EvalBoard_Devkit8000, "Devkit8000"),
                                                     new MirevelDeviceInfo(68, MirevelDeviceTyp.SP_01, "SP-01"),
                                                     new MirevelDeviceInfo(69, MirevelDeviceTyp.S_ETH, "S-ETH"),
                                                     new MirevelDeviceInfo(70, MirevelDeviceTyp.Mirag_DT_01, "Мираж-DT-01"),
                                                     new MirevelDeviceInfo(71, MirevelDeviceTyp.Mirag_GE_X0_01, "Мираж-GE-X0-01"),
                                                     new MirevelDeviceInfo(72, MirevelDeviceTyp.Mirag_TR_433L, "Мираж-TR-Ladoga"),
                                                     new MirevelDeviceInfo(73, MirevelDeviceTyp.Mirag_T4_03, "Мираж-GSM-T4-03"),
                                                     new MirevelDeviceInfo(74, MirevelDeviceTyp.Mirag_AXR_01, "Мираж-GSM-AXR-01"),
                                                     new MirevelDeviceInfo(75, MirevelDeviceTyp.SKP_08_03, "Мираж-CКП-08-03"),
                                                     new MirevelDeviceInfo(76, MirevelDeviceTyp.Mirag_DT_02, "Мираж-DT-02"),
                                                     new MirevelDeviceInfo(77, MirevelDeviceTyp.Mirag_GE_RX4_02, "Мираж-GE-RX4-02"),
                                                     new MirevelDeviceInfo(78, MirevelDeviceTyp.Mirag_AX4_01, "Мираж-GSM-AX4-01"),
                                                     new MirevelDeviceInfo(79, MirevelDeviceTyp.Mirag_GE_iX_01, "Мираж-GE-iX-01"),
                                                     new MirevelDeviceInfo(80, MirevelDeviceTyp.Mirag_GET_01, "Мираж-GET-01"),
                                                     new MirevelDeviceInfo(81, MirevelDeviceTyp.Mirag_KTS_02, "Мираж-GSM-KTC-02"),
                                                     new MirevelDeviceInfo(85, MirevelDeviceTyp.Mirag_A8_03, "Мираж-GSM-A8-03"),
                                                     new MirevelDeviceInfo(86, MirevelDeviceTyp.Mirag_iT_01, "Мираж-GSM-iT-01"),
                                                     new MirevelDeviceInfo(87, MirevelDeviceTyp.LORRELOR_SX820, "LORRELOR SX820"),
                                                     new MirevelDeviceInfo(88, MirevelDeviceTyp.Mirag_KD_04, "Мираж-КД-04"),
                                                     new MirevelDeviceInfo(89, MirevelDeviceTyp.Lorrelor_TR_Pyronix, "Мираж-TR-Enforcer"),
                                                     new MirevelDeviceInfo(90, MirevelDeviceTyp.F_USB_01, "F-USB-01"),
                                                     new MirevelDeviceInfo(91, MirevelDeviceTyp.Lorrelor_TR_Astra, "Мираж-TR-Astra"),
                                                     new MirevelDeviceInfo(92, MirevelDeviceTyp.LORRELOR_SX810, "LORRELOR SX810"),
                                                     new MirevelDeviceInfo(93, MirevelDeviceTyp.Mirag_M8_11, "Мираж-GSM-M8-11"),
                                                     new MirevelDeviceInfo(95, MirevelDeviceTyp.LORRELOR_MX810, "LORRELOR MX810"),
                                                     new MirevelDeviceInfo(96, MirevelDeviceTyp.LORRELOR_SX410, "LORRELOR SX410"),
                                                     new MirevelDeviceInfo(98, MirevelDeviceTyp.LORRELOR_SX400, "LORRELOR SX400"),
                                                     new MirevelDeviceInfo(99, MirevelDeviceTyp.Mirag_A4_04, "Мираж-GSM-A4-04"),
                                                     new MirevelDeviceInfo(102, MirevelDeviceTyp.LORRELOR_FX810, "LORRELOR FX810"),
                                                     new MirevelDeviceInfo(103, MirevelDeviceTyp.Lorrelor_UPS122, "Lorrelor UPS122"),
                                                     new MirevelDeviceInfo(104, MirevelDeviceTyp.Lorrelor_RZE_Livi, "Lorrelor RZE Livi"),
                                                     new MirevelDeviceInfo(107, MirevelDeviceTyp.Mirag_S4, "Мираж-S4"),
                                                     new MirevelDeviceInfo(108, MirevelDeviceTyp.LORRELOR_MX820, "LORRELOR MX820"),
                                                     new MirevelDeviceInfo(110, MirevelDeviceTyp.Mirag_A8_04, "Мираж-GSM-A8-04"),
                                                     new MirevelDeviceInfo(111, MirevelDeviceTyp.LORRELOR_MX830, "LORRELOR MX830"),
                                                     new MirevelDeviceInfo(112, MirevelDeviceTyp.LORRELOR_RX410, "LORRELOR RX410"),
                                                     new MirevelDeviceInfo(113, MirevelDeviceTyp.Mirag_M8_04, "Мираж-GSM-M8-04"),
                                                     new MirevelDeviceInfo(245, MirevelDeviceTyp.M_AZE_LEO, "UN Leonardo"),
                                                     new MirevelDeviceInfo(246, MirevelDeviceTyp.LiviFsGsmCom, "Livi FS GSM (COM порт)"),
                                                     new MirevelDeviceInfo(247, MirevelDeviceTyp.LiviFsGsm, "Livi FS GSM (SMS)"),
                                                     new MirevelDeviceInfo(248, MirevelDeviceTyp.UN_Ladoga, "UN Ladoga"),
                                                     new MirevelDeviceInfo(249, MirevelDeviceTyp.UN_Ethernet, "UN Ethernet"),
                                                     new MirevelDeviceInfo(250, MirevelDeviceTyp.UN_WiFi, "UN WiFi"),
                                                     new MirevelDeviceInfo(251, MirevelDeviceTyp.Sibir_Term_Unknown, "Не определен"),
                                                     new MirevelDeviceInfo(252, MirevelDeviceTyp.M_ALT_01, "M-ALT-01"),
                                                     new MirevelDeviceInfo(253, MirevelDeviceTyp.M_STR_01, "M-STR-01"),
                                                     new MirevelDeviceInfo(254, MirevelDeviceTyp.M_ET_01, "M-ET-01") 
                                                    };
        /// <summary>
        /// Returns the array itself rather than a copy, so replacing an element through it changes
        /// every later lookup.
        /// </summary>
        public static MirevelDeviceInfo [] Devices { get { return _devices; } }

        /// <summary>
        /// Finds the first entry whose type equals typ. A type not in the table gets the code 0
        /// entry instead of null, so callers never receive null but cannot tell a miss from a real
        /// Unknow.
        /// </summary>
        public static MirevelDeviceInfo IndexOf(MirevelDeviceTyp typ)
        {
            foreach(MirevelDeviceInfo info in _devices)
            {
                if (info.Typ == typ)
                    return info;
            }
            return _devices[0];
        }

        /// <summary>
        /// Linear search by numeric code: code 61 returns the Sibir_120 entry, while codes with no
        /// row, such as 82 or 200, return the code 0 entry.
        /// </summary>
        public static MirevelDeviceInfo IndexOf(int code)
        {
            foreach (MirevelDeviceInfo info in _devices)
            {
                if (info.Code == code)
                    return info;
            }
            return _devices[0];
        }

        /// <summary>
        /// Goes through IndexOf, so an unknown code yields the code 0 description rather than null
        /// or an exception.
        /// </summary>
        public static string GetDesc(int code)
        {
            return IndexOf(code).Desc;
        }

        /// <summary>
        /// Same as the code overload but keyed by type; MirevelDeviceTypConverter and IsSiberia
        /// both rely on it.
        /// </summary>
        public static string GetDesc(MirevelDeviceTyp typ)
        {
            return IndexOf(typ).Desc;
        }

        /// <summary>
        /// Reverse lookup by description using string ==, an ordinal, case-sensitive comparison, so
        /// only the exact description text matches. The two Mirag_A4_04 rows have different
        /// descriptions, so each text maps back to its own code, 59 or 99.
        /// </summary>
        public static int GetCode(string desc)
        {
            foreach (MirevelDeviceInfo info in _devices)
            {
                if (info.Desc == desc)
                    return info.Code;
            }
            // A miss returns 0, which is also the Unknow row's code, so a result of 0 means either
            // no match or the Unknow description.
            return 0;
        }

        /// <summary>
        /// Same scan as GetCode but returns the type; a null desc matches only an entry whose Desc
        /// has been set to null.
        /// </summary>
        public static MirevelDeviceTyp GetTyp(string desc)
        {
            foreach (MirevelDeviceInfo info in _devices)
            {
                if (info.Desc == desc)
                    return info.Typ;
            }
            // A miss falls back to Unknow, the type of the code 0 row.
            return MirevelDeviceTyp.Unknow;
        }

        /// <summary>
        /// True only for the exact description of the Sibir_120 row (code 61). Other Sibir types,
        /// such as Sibir_100 (code 17) or the Sibir_Term modules, return false.
        /// </summary>
        public static bool IsSiberia(string desc)
        {
            // Compares against the catalogue's current text, so reassigning that row's Desc
            // changes which strings pass.
            if (desc == MirevelDevices.GetDesc(MirevelDeviceTyp.Sibir_120))
                return true;
            return false;
        }
    }

    /// <summary>
    /// Declares the source and target types of the conversion for WPF tooling; it does not check
    /// values at run time.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(MirevelDeviceTyp), typeof(string))]
    public class MirevelDeviceTypConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Unboxes the bound value as MirevelDeviceTyp, so a null source throws. A value that no
        /// row lists yields the code 0 description.
        /// </summary>
        public object Convert(object value, System.Type targetType,
           object parameter, System.Globalization.CultureInfo culture)
        {
            return MirevelDevices.GetDesc((MirevelDeviceTyp)value);
        }
        /// <summary>
        /// There is no conversion from description back to type, so bindings that use this
        /// converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
