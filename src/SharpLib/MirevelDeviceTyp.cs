/*
 * Lists the device model codes the program recognises, as one integer-backed enum. Every member
 * has an explicit value, so the numbers are fixed codes rather than positions, and reordering or
 * inserting members does not shift them.
 */
namespace SharpLib
{
    /// <summary>
    /// The codes are not contiguous: several numbers between 80 and 110 have no member, and there
    /// is a wide jump before the 245 to 254 block. Casting an unlisted integer to this type still
    /// succeeds but yields an unnamed value, so mapping codes from outside needs Enum.IsDefined or
    /// a default branch.
    /// </summary>
    public enum MirevelDeviceTyp
    {
        /// <summary>
        /// Zero is the enum's default, so an uninitialised field or a failed Enum.TryParse lands
        /// here.
        /// </summary>
        Unknow               = 0,
        Mirag_T4_01          = 1,
        Mirag_C4_01          = 2,
        Mirag_M8_01          = 3,
        Mirag_S              = 4,
        Mirag_T              = 5,
        /// <summary>
        /// The reserved placeholders keep 6, 8 and 59 resolving to a defined member.
        /// </summary>
        Reserved_6           = 6,
        SKP_08               = 7,
        Reserved_8           = 8,
        STM_01               = 9,
        SMKU_01              = 10,
        USPD_01              = 11,
        OTK_01               = 12,
        DTMF_Receiver        = 13,
        SKP_08_01            = 14,
        SKP_08_02            = 15,
        LineConc             = 16,
        Sibir_100            = 17,
        Sibir_Term_Flying    = 18,
        Sibir_Term_TR800     = 19,
        Sibir_Term_SIM300    = 20,
        Radio_Module         = 21,
        StrelecConv          = 22,
        SMKU_Water           = 23,
        Mirag_CDMA           = 24,
        Mirag_HDD_01         = 25,
        Sibir_Term_TM2       = 26,
        Mirag_SD_01          = 27,
        EvalBoard_Sam7       = 28,
        STM_01_OEM           = 29,
        ET_01_OEM            = 30,
        Sibir_Term_WM6615    = 31,
        Privat_A4_01         = 32,
        SMKU_02_Univ         = 33,
        LigthDevice          = 34,
        SMKU_02_Prof         = 35,
        STM_02               = 36,
        Mirag_M8_02          = 37,
        Mirag_M4_02          = 38,
        Mirag_KD_01          = 39,
        Mirag_M8_02_CDMA     = 40,
        Mirag_M4_02_CDMA     = 41,
        Sibir_Term_Wismo218  = 42,
        Mirag_T4_02          = 43,
        Mirag_T4_02_CDMA     = 44,
        Transcoder           = 45,
        Mirag_M4_03          = 46,
        Mirag_KTS_01         = 47,
        Mirag_A4_03          = 48,
        Mirag_KD_02          = 49,
        Mirag_SD_02          = 50,
        Mirag_M8_03          = 51,
        Mirag_A8_01          = 52,
        KKP_04               = 53,
        Mirag_A4_02          = 54,
        Sibir_Term_Glonas    = 55,
        Mirag_GE_X8_01       = 56,
        Mirag_GE_X4_01       = 57,
        Mirag_M0_01          = 58,
        Reserved_59          = 59,
        Mirag_SD_03          = 60,
        Sibir_120            = 61,
        Mirag_M8_10          = 62,
        Mirag_GE_RX4_01      = 63,
        SKP_12_01            = 64,
        EvalBoard_Sam3       = 65,
        EvalBoard_Sam9       = 66,
        EvalBoard_Devkit8000 = 67,
        SP_01                = 68,
        S_ETH                = 69,
        Mirag_DT_01          = 70,
        Mirag_GE_X0_01       = 71,
        Mirag_TR_433L        = 72,
        Mirag_T4_03          = 73,
        Mirag_AXR_01         = 74,
        SKP_08_03            = 75,
        Mirag_DT_02          = 76,
        Mirag_GE_RX4_02      = 77,
        Mirag_AX4_01         = 78,
        Mirag_GE_iX_01       = 79,
        /// <summary>
        /// There is no member for 80, and 82 and 83 are also missing before 84.
        /// </summary>
        Mirag_KTS_02         = 81,
        Mirag_GET_01         = 84,
        Mirag_A8_03          = 85,
        Mirag_iT_01          = 86,
        /// <summary>
        /// From here the same prefix appears in both upper and mixed case. The spelling changes
        /// ToString output and name-based parsing, which is case-sensitive by default, but not the
        /// stored value.
        /// </summary>
        LORRELOR_SX820         = 87,
        Mirag_KD_04          = 88,
        Lorrelor_TR_Pyronix    = 89,
        F_USB_01             = 90,
        Lorrelor_TR_Astra      = 91,
        LORRELOR_SX810         = 92,
        Mirag_M8_11          = 93,
        LORRELOR_MX810         = 95,
        LORRELOR_SX410         = 96,
        LORRELOR_SX400         = 98,
        Mirag_A4_04          = 99,
        LORRELOR_FX810         = 102,
        Lorrelor_UPS122        = 103,
        Lorrelor_RZE_Livi      = 104,
        Mirag_S4             = 107,
        LORRELOR_MX820         = 108,
        Mirag_A8_04          = 110,
        LORRELOR_MX830         = 111,
        LORRELOR_RX410         = 112,
        Mirag_M8_04          = 113,
        /// <summary>
        /// After 113 the codes jump to 245, so everything in between is undefined.
        /// </summary>
        M_AZE_LEO            = 245,
        LiviFsGsmCom         = 246,
        LiviFsGsm            = 247,
        UN_Ladoga            = 248,
        UN_Ethernet          = 249,
        UN_WiFi              = 250,
        Sibir_Term_Unknown   = 251,
        M_ALT_01             = 252,
        M_STR_01             = 253,
        M_ET_01              = 254,
    }
}
