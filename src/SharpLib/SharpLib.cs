/*
 * Declares the shared vocabulary of the SharpLib library and contains no executable logic: enums
 * prefixed Msrv for errors, data types, configuration ids, command codes and command results, then
 * module categories, thread and link states, module error codes and events, application dialog,
 * menu, locale, file and image choices, ClientLib results and control codes, and a DebugLevel bit
 * mask. The explicit numbers are the contract, since renaming a member keeps its value but
 * renumbering changes what any cast or stored integer maps to. The closing block adds a
 * byte-buffer marshalling interface and delegates for menus, GUI data, module events, received
 * bytes, thread work and trace messages. ClientLibCallbackDelegate is marked stdcall for native
 * code, so any instance handed out as a function pointer must stay referenced from managed code
 * while native code may call it, because the garbage collector does not track the native pointer.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Windows;

namespace SharpLib
{
    #region enum MsrvConstants

    /// <summary>
    /// Ok is zero, so default(MsrvError) reads as success; the other three values name separate
    /// failures, one for length and two for CRC checks, split by whether the header or the body
    /// failed.
    /// </summary>
    public enum MsrvError
    {
        Ok           = 0,
        ErrorLen     = 1,
        CrcHeader    = 2,
        CrcBody      = 3
    };

    /// <summary>
    /// Codes 0 through 9 are contiguous, 10 through 14 have no name and Error is 15; casting an
    /// unnamed integer such as 12 still yields a MsrvDataTyp whose ToString is just "12", so a
    /// switch over this type needs a default branch.
    /// </summary>
    public enum MsrvDataTyp
    {
        None         = 0,
        IntegerData  = 1,
        FloatData    = 2,
        StringData   = 3,
        Hex1000      = 4,
        IntHex       = 5,
        Param        = 6,
        CustomData   = 7,
        StrelecData  = 8,
        TelemData    = 9,
        Error        = 15
    };

    /// <summary>
    /// Internal, so visible only inside SharpLib. Each member carries Russian display text in a
    /// DescriptionAttribute that can be read through reflection on the enum field; RESTART_UNKNOW
    /// sits at 100, apart from the contiguous run 0 through 8.
    /// </summary>
    internal enum MsrvEventRestartTyp
    {
        [Description("Сброс в результате перехода по адресу 0x0000")]	
        RESTART_RJMP = 0,
        [Description("Сброс в результате команды JTAG 'AVR_RESET'")]	
        RESTART_JTAG = 1,
        [Description("Сброс от сторожевого таймера WDT")]	
        RESTART_WDT = 2,
        [Description("Сброс при понижении питания")]	
        RESTART_BOD = 3,
        [Description("Сброс от низкого уровня на линии 'RESET'")]	
        RESTART_RESET = 4,
        [Description("Сброс от выключения питания")]	
        RESTART_PWR = 5,
        [Description("Сброс при повышении напряжения ядра (1.8В)")]	
        RESTART_WAKEUP = 6,
        [Description("Программный сброс")]	
        RESTART_SOFT = 7,
        [Description("Удаленный рестарт")]	
        RESTART_REMOTE = 8,
        [Description("Неопределен")]	
        RESTART_UNKNOW = 100
    };

    /// <summary>
    /// Numbering starts at 1, so 0, the default value of a field of this type, is not a named id.
    /// </summary>
    public enum MsrvConfigId
    {
        TypClient      = 1,
        NumNetwork     = 2,
        Channel        = 3
    };

    /// <summary>
    /// Values 0 through 13 are contiguous with Unknow as the default; Gsm, Gsm_1 and Gsm_2 are
    /// three distinct values (2, 9, 10), as are Cdma, Cdma_1 and Cdma_2 (1, 11, 12).
    /// </summary>
    public enum MsrvConfigIdClient
    {
        Unknow         = 0,
        Cdma           = 1,
        Gsm            = 2,
        PcnAlmevia       = 3,
        PcnSibir       = 4,
        CfgAlmevia       = 5,
        CfgSibir 	   = 6,
        Ethernet       = 7,
        Stm            = 8,
        Gsm_1          = 9,
        Gsm_2          = 10,
        Cdma_1         = 11,
        Cdma_2         = 12,
        Usb            = 13
    };

    /// <summary>
    /// Unknow is -1 so that the first network is 0; as a result default(MsrvConfigIdNetwork) and
    /// any unassigned field read as Network_1, not Unknow, and "unknown" must be set explicitly.
    /// </summary>
    public enum MsrvConfigIdNetwork
    {
        Unknow         = -1,
        Network_1      = 0,
        Network_2      = 1
    };

    /// <summary>
    /// Values 0 through 7 are contiguous and the default is Unknow.
    /// </summary>
    public enum MsrvConfigIdChannel
    {
        Unknow     = 0,
        Sms        = 1,
        Data       = 2,
        Mi         = 3,
        Eth        = 4,
        Stm        = 5,
        Voice      = 6,
        Lcfg       = 7
    };
 
    /// <summary>
    /// Ok is 0 and every other value is a separate outcome; 0 through 36 are contiguous and Unknow
    /// stands alone at 255, so success is tested by equality with Ok, not by ordering.
    /// </summary>
    public enum MsrvCommandResult
    {
        Ok                        = 0,
        CmdUnknow                 = 1,
        DevNoAnswer               = 2,
        DevNotPresent             = 3,
        ReleNotPresent            = 4,
        ReleWrongNum              = 5,
        ReleNotRemote             = 6,
        CmdExecute                = 7,
        RazdelNotPresent          = 8,
        NotDiagnostic             = 9,
        DataLarger                = 10,
        DataSmaller               = 11,
        DataWrong                 = 12,
        PumpAlreadyOn             = 13,
        PumpAlreadyOff            = 14,
        PhaseNotPresent           = 15,
        PressureNotPresent        = 16,
        NotSupport                = 17,
        DestAdrWrong              = 18,
        ChannelOpen               = 19,
        ChannelClose              = 20,
        ChannelSend               = 21,
        NetworkInit               = 22,
        InterfaceNotPresent       = 23,
        InterfaceIdWrong          = 24,
        OperationNotSupport       = 25,
        HeapEof                   = 26,
        BankTypWrong              = 27,
        UnknowParam               = 28,
        UnknowPowerNode           = 29,
        Error                     = 30,
        UnknowConfig              = 31,
        UnknowDiagOperation       = 32,
        TypMemNotSupport          = 33,
        IdWrong                   = 34,
        DevBusy                   = 35,
        DevNoAnswerBoot           = 36,
        Unknow                    = 255
    };    

    /// <summary>
    /// Numbering has gaps at 79, 92 to 95, 101, 107 to 126, 128 and 189 to 239. MSRV_RS485_WORK_SHL
    /// is declared as MSRV_READ_STAT, a forward reference C# allows, so both names share 99:
    /// Enum.GetName or ToString for 99 may return either name, and a switch cannot carry case
    /// labels for both.
    /// </summary>
    public enum MsrvCommandCode
    {
/* 0 */		MSRV_UNKNOW = 0,
/* 1 */		MSRV_WRITE_SHLEIF = 1,
/* 2 */		MSRV_READ_SHLEIF = 2,
/* 3 */		MSRV_WRITE_POWER = 3,
/* 4 */		MSRV_READ_POWER = 4,
/* 5 */		MSRV_WRITE_KEY = 5,
/* 6 */		MSRV_READ_KEY = 6,
/* 7 */		MSRV_WRITE_OUTPUT = 7,
/* 8 */		MSRV_READ_OUTPUT = 8,	
/* 9 */		MSRV_WRITE_TAMPER = 9,
/* 10 */	MSRV_READ_TAMPER = 10,
/* 11 */	MSRV_WRITE_GUARD = 11,
/* 12 */	MSRV_READ_GUARD = 12,
/* 13 */	MSRV_WRITE_PASS_STI = 13,
/* 14 */	MSRV_READ_DEVICE = 14,
/* 15 */	MSRV_WRITE_MI = 15,
/* 16 */	MSRV_READ_MI = 16,
/* 17 */	MSRV_WRITE_DATA = 17,
/* 18 */	MSRV_READ_DATA = 18,
/* 19 */	MSRV_WRITE_SMS = 19,
/* 20 */	MSRV_READ_SMS = 20,
/* 21 */	MSRV_WRITE_DTMF = 21,
/* 22 */	MSRV_READ_DTMF = 22,
/* 23 */	MSRV_WRITE_TTL = 23,
/* 24 */	MSRV_READ_TTL = 24,
/* 25 */	MSRV_WRITE_STI = 25,
/* 26 */	MSRV_READ_STI = 26,
/* 27 */	MSRV_WRITE_RS485 = 27,
/* 28 */	MSRV_READ_RS485 = 28,
/* 29 */	MSRV_RETAKING_RAZ = 29,
/* 30 */	MSRV_REFRESH_RAZ = 30,
/* 31 */	MSRV_GUARD_ON = 31,
/* 32 */	MSRV_GUARD_OFF = 32,
/* 33 */	MSRV_FIRE_RESET = 33,
/* 34 */	MSRV_ALARM_RESET = 34,
/* 35 */	MSRV_WRITE_RELE = 35,
/* 36 */	MSRV_READ_RELE = 36,
/* 37 */	MSRV_WRITE_VOICE = 37,
/* 38 */	MSRV_READ_VOICE = 38,
/* 39 */	MSRV_RELE_ACTIVATION = 39,
/* 40 */	MSRV_RELE_DEACTIVATION = 40,
/* 41 */	MSRV_RELE_PULSE = 41,
/* 42 */	MSRV_READ_PASS_STI = 42,
/* 43 */	MSRV_WRITE_INPUT_SIBERIA = 43,
/* 44 */	MSRV_READ_INPUT_SIBERIA = 44,
/* 45 */	MSRV_WRITE_OUTPUT_SIBERIA = 45,
/* 46 */	MSRV_READ_OUTPUT_SIBERIA = 46,
/* 47 */	MSRV_WRITE_GUARD_SIBERIA = 47,
/* 48 */	MSRV_READ_GUARD_SIBERIA = 48,
/* 49 */	MSRV_WRITE_TELEMETRY_SIBERIA = 49,
/* 50 */	MSRV_READ_TELEMETRY_SIBERIA = 50,
/* 51 */	MSRV_WRITE_TOTAL_SIBERIA = 51,
/* 52 */	MSRV_READ_TOTAL_SIBERIA = 52,
/* 53 */	MSRV_WRITE_ETHERNET = 53,
/* 54 */	MSRV_READ_ETHERNET = 54,
/* 55 */	MSRV_WRITE_USART_CFG = 55,
/* 56 */	MSRV_READ_USART_CFG = 56,
/* 57 */	MSRV_WRITE_TEMPORARY_CONNECT = 57,
/* 58 */	MSRV_READ_TEMPORARY_CONNECT = 58,
/* 59 */	MSRV_REMOTE_RESTART = 59,
/* 60 */	MSRV_INTERFACE_SEND = 60,
/* 61 */	MSRV_INTERFACE_OPEN = 61,
/* 62 */	MSRV_READ_MEM = 62,
/* 63 */	MSRV_BANK_RECORD_READ_ADDR = 63,
/* 64 */	MSRV_BANK_RECORD_READ_DATA = 64,
/* 65 */	MSRV_BANK_RECORD_ERASE = 65,
/* 66 */	MSRV_READ_STATE_POWER = 66,
/* 67 */	MSRV_CLOSE_TMP_CONNECT = 67,
/* 68 */	MSRV_GET_ANALOG_INPUT_VALUE = 68,
/* 69 */	MSRV_WRITE_CALIBR_TABLE = 69,
/* 70 */	MSRV_READ_CALIBR_TABLE = 70,
/* 71 */	MSRV_WRITE_TELEMETRY_EX_SIBERIA = 71,
/* 72 */	MSRV_READ_TELEMETRY_EX_SIBERIA = 72,
/* 73 */	MSRV_WRITE_RELE_PANEL = 73,
/* 74 */	MSRV_READ_RELE_PANEL = 74,
/* 75 */	MSRV_WRITE_GPS_MOTION = 75,
/* 76 */	MSRV_READ_GPS_MOTION = 76,
/* 77 */	MSRV_WRITE_DVI = 77,	
/* 78 */	MSRV_READ_DVI = 78,	
/* 80 */	MSRV_SERVICE = 80,
/* 81 */	MSRV_WRITE_MODEL_SMKU = 81,
/* 82 */	MSRV_READ_MODEL_SMKU = 82,
/* 83 */	MSRV_WRITE_CFG_FROM_TMP_BUF = 83,
/* 84 */	MSRV_READ_CFG_TO_TMP_BUF = 84,
/* 85 */	MSRV_WRITE_TMP_BUF = 85,
/* 86 */	MSRV_READ_TMP_BUF = 86,
/* 87 */	MSRV_WRITE_KTS = 87,
/* 88 */	MSRV_READ_KTS = 88,
/* 89 */	MSRV_SET_POWER_MODE = 89,	
/* 90 */	MSRV_TEST_CHANNEL = 90,
/* 91 */	MSRV_INTERFACE_CLOSE = 91,
/* 96 */	MSRV_RS485_PING = 96,
/* 97 */	MSRV_RS485_EVENT = 97,
/* 98 */	MSRV_RS485_WORK_MODE = 98,
/* 99 */	MSRV_RS485_WORK_SHL = MSRV_READ_STAT,
/* 99 */	MSRV_READ_STAT = 99,
/* 100 */	MSRV_BANK_WORK = 100,
/* 102 */	MSRV_EXEC_AT = 102,
/* 103 */	MSRV_WRITE_MEM = 103,
/* 104 */	MSRV_MANAGE_RIELTA = 104,
/* 105 */	MSRV_SEARCH_DS1820 = 105,
/* 106 */	MSRV_POWER_CHARGE_BAT = 106,
/* 127 */	MSRV_EX_COMMAND = 127,
		/// <summary>
		/// Throughout this block, from 129 to 188, each write code is odd and its matching read
		/// code is the next even value, e.g. MSRV_CMD_WRITE_KEYS 129 and MSRV_CMD_READ_KEYS 130.
		/// </summary>
		MSRV_CMD_WRITE_KEYS = 129,
		MSRV_CMD_READ_KEYS = 130,
		MSRV_CMD_WRITE_OUTPUTS = 131,
		MSRV_CMD_READ_OUTPUTS = 132,
		MSRV_CMD_WRITE_POWER = 133,
		MSRV_CMD_READ_POWER = 134,
		MSRV_CMD_WRITE_SHLS = 135,
		MSRV_CMD_READ_SHLS = 136,
		MSRV_CMD_WRITE_TAMPER = 137,
		MSRV_CMD_READ_TAMPER = 138,
		MSRV_CMD_WRITE_RCD = 139,
		MSRV_CMD_READ_RCD = 140,
		MSRV_CMD_WRITE_PASS = 141,
		MSRV_CMD_READ_PASS = 142,
		MSRV_CMD_WRITE_STI = 143,
		MSRV_CMD_READ_STI = 144,
		MSRV_CMD_WRITE_MI = 145,
		MSRV_CMD_READ_MI = 146,
		MSRV_CMD_WRITE_SMS = 147,
		MSRV_CMD_READ_SMS = 148,
		MSRV_CMD_WRITE_DATA = 149,
		MSRV_CMD_READ_DATA = 150,
		MSRV_CMD_WRITE_VOICE = 151,
		MSRV_CMD_READ_VOICE = 152,
		MSRV_CMD_WRITE_ETH = 153,
		MSRV_CMD_READ_ETH = 154,
		MSRV_CMD_WRITE_TELECOM = 155,
		MSRV_CMD_READ_TELECOM = 156,
		MSRV_CMD_WRITE_DVN = 157,
		MSRV_CMD_READ_DVN = 158,
		MSRV_CMD_WRITE_CFG_LOG = 159,
		MSRV_CMD_READ_CFG_LOG = 160,
		MSRV_CMD_WRITE_TRANSIT = 161,
		MSRV_CMD_READ_TRANSIT = 162,
		MSRV_CMD_WRITE_USERS = 163,
		MSRV_CMD_READ_USERS = 164,
		MSRV_CMD_WRITE_STRINGS = 165,
		MSRV_CMD_READ_STRINGS = 166,
		MSRV_CMD_WRITE_SCHEDULES = 167,
		MSRV_CMD_READ_SCHEDULES = 168,
		MSRV_CMD_WRITE_DALLAS = 169,
		MSRV_CMD_READ_DALLAS = 170,
		MSRV_CMD_WRITE_TELEM = 171,
		MSRV_CMD_READ_TELEM = 172,
		MSRV_CMD_WRITE_NAVIGATE = 173,
		MSRV_CMD_READ_NAVIGATE = 174,
		MSRV_CMD_WRITE_INPUTS = 175,
		MSRV_CMD_READ_INPUTS = 176,
		MSRV_CMD_WRITE_PRESENCE = 177,
		MSRV_CMD_READ_PRESENCE = 178,
		MSRV_CMD_WRITE_SOFTWDT = 179,
		MSRV_CMD_READ_SOFTWDT = 180,
		MSRV_CMD_WRITE_TRANSCODE_KEYS = 181,
		MSRV_CMD_READ_TRANSCODE_KEYS = 182,
		MSRV_CMD_WRITE_PARTITE = 183,
		MSRV_CMD_READ_PARTITE = 184,
		MSRV_CMD_WRITE_STATS = 185,
		MSRV_CMD_READ_STATS = 186,
		MSRV_CMD_WRITE_CALIBR = 187,
		MSRV_CMD_READ_CALIBR = 188,
/* 240: */	MSRV_CMD_DIAG = 240
    };	    
    
    #endregion

    #region enum ... Constants

    /// <summary>
    /// Little is 0, so an unset Endianess field means little-endian.
    /// </summary>
    public enum Endianess
    {
        Little = 0,
        Big    = 1
    };

    /// <summary>
    /// Each category base is a multiple of 100 and its members follow as base plus 1, 2 and so on;
    /// integer-dividing a value by 100 and multiplying back gives its base, e.g. ChannelSerial 104
    /// gives 100 (Channel), PluginSocket 501 gives 500 (Plugin) and Unknow 0 stays 0.
    /// </summary>
    public enum ModuleTyp
    {
        Unknow               = 0,

        // channels
        Channel              = 100,
        ChannelTcp           = 101,
        ChannelUdp           = 102,
        ChannelUsb           = 103,
        ChannelSerial        = 104,
        ChannelModem         = 105,
        ChannelData          = 106,
        ChannelVoice         = 107,
        ChannelSms           = 108,
        ChannelSocket        = 109,

        // protocols
        Proto                = 200,
        ProtoMsrv            = 201,
        ProtoBrmi            = 202,
        ProtoCid             = 203,
        ProtoMjgs            = 204,
        ProtoXmodem          = 205,
        ProtMscLib           = 206,

        // devices
        Device               = 300,
        DeviceConnect        = 301,
        DeviceConnectManagerUsb = 302,
        DeviceConnectManagerTcp = 303,
        DeviceConnectManagerPcn = 304,

        // sockets
        Socket               = 400,
        SocketTcp            = 401,
        SocketUdp            = 402,

        // plugins
        Plugin               = 500,
        PluginSocket         = 501
    }

    /// <summary>
    /// Unknow is 0 and the default; the named states run 1 through 6, each settled state Suspend
    /// and Stop preceded by its in-progress form.
    /// </summary>
    public enum ModuleThreadState
    {
        Unknow      = 0,
        Run         = 1,
        Runing      = 2,
        Suspending  = 3,
        Suspend     = 4,
        Stoping     = 5,
        Stop        = 6
    }

    /// <summary>
    /// None and Exception are 0 and 1; the specific errors run contiguously from 50 through 60.
    /// </summary>
    public enum ModuleErrorCode
    {
        None            = 0,
        Exception       = 1,
        AccessDenied    = 50,
        WrongParam      = 51,
        WrongPortName   = 52,
        NotOpened       = 53,
        AlreadyOpen     = 54,
        PortNotPresent  = 55,
        SendToClosed    = 56,
        SendError       = 57,
        BufferIsNull    = 58,
        Timeout         = 59,
        Interrupted     = 60
    }    
    
    /// <summary>
    /// Uses the same hundreds grouping as ModuleTyp: ChannelBase 100 and MirevelDeviceBase 200 name
    /// the groups, channel events are 101 to 103 and the two USB device events are 201 and 202.
    /// </summary>
    public enum ModuleEvent
    {
        None                = 0,

        // общие события каналов
        ChannelBase         = 100,
        ChannelOpened       = 101,
        ChannelClosed       = 102,
        ChannelError        = 103,

        // события устройств
        MirevelDeviceBase     = 200,

        // пришло событие от диспетчера usb устройств
        MirevelUsbConnect     = 201,

        // отключение usb устройства
        MirevelUsbDisconnect  = 202
    }

    /// <summary>
    /// Closed is 0, so a fresh field starts closed; Listen, Opening and Closing are separate values
    /// beyond Opened.
    /// </summary>
    public enum LinkState
    {
        Closed  = 0,
        Opened  = 1,
        Listen  = 2,
        Opening = 3,
        Closing = 4
    }

    #endregion

    #region enum Applications consts


    /// <summary>
    /// Values 0 through 15 are contiguous, then 16 to 19 are unnamed and Wxml and Pxml are 20 and
    /// 21; iterating with Enum.GetValues avoids landing on the unnamed gap.
    /// </summary>
    public enum DialogFileTyp
    {
        All          = 0,
        Xml          = 1,
        Txt          = 2,
        Log          = 3,
        Hex          = 4,
        Sbin         = 5,
        Exe          = 6,
        Dll          = 7,
        PcadLib      = 8,
        Images       = 9,
        File         = 10,
        Backup       = 11,
        Cpp_Source   = 12,
        Cpp_Headers  = 13,
        Cpp_Files    = 14,
        Asm_Files    = 15,
        Wxml         = 20,		// файл конфигурации представления узла
        Pxml         = 21 		// файл конфигурации объекта
    };
    /// <summary>
    /// Two ways of naming a folder, with SpecialFolder as the default 0.
    /// </summary>
    public enum DialogFolderType
    {
        SpecialFolder  = 0,
        Path           = 1
    };

    /// <summary>
    /// These are the values passed to a MainMenuHandler.
    /// </summary>
    public enum MainMenuOperation
    {
        Exit  = 0,
        Config = 1,
        About = 2
    }
    
    /// <summary>
    /// Unknow is 0, so an unset language is explicitly unknown rather than Russian.
    /// </summary>
    public enum LocaleLanguage
    {
        Unknow        = 0,
        Russian       = 1,
        English       = 2,
        French        = 3,
        German        = 4,
        Kazakh        = 5,
        Ukrain        = 6
    };
     
    /// <summary>
    /// Unknow is -1 so that None is 0; the default value therefore means no error, and "unknown"
    /// must be assigned.
    /// </summary>
    public enum FileError
    {
        Unknow              = -1,
        None                = 0,
        WrongFormat         = 1,
        FileNotFound        = 2,
        DirNotFound         = 3,
        IoException         = 4
    }
  
    #endregion

    #region enum ImageTyp

    /// <summary>
    /// Unknow is the default 0; the five formats are 1 through 5.
    /// </summary>
    public enum ImageTyp
    {
        Unknow = 0,
        Png    = 1,
        Bmp	   = 2,
        Tif	   = 3,
        Jpg	   = 4,
        Gif	   = 5
    }
    
    #endregion

    #region enum ClientLibResult

    /// <summary>
    /// Ok is 0 and each of 1 through 8 is a distinct failure kind.
    /// </summary>
    public enum ClientLibResult
    {
        Ok             = 0,
        Error          = 1,
        InvalidParam   = 2,
        Timeout        = 3,  
        ConnectFailed  = 4,  
        AuthFailed     = 5,  
        QueueEmpty     = 6,
        Cancelation	   = 7,  
        InvalidHandle  = 8
    };

    #endregion

    #region enum ClientLibIoctrl
    
    /// <summary>
    /// Codes are grouped by hundreds according to their prefix: 0 to 24 for GET queries, 100 to 106
    /// CREATE, 200 to 205 SET, 300 to 305 REMOVE, 400 to 402 attach, detach and object command, and
    /// 500 for selecting a database object.
    /// </summary>
    public enum ClientLibIoctrl
    {
        CLIENT_LIB_IOCTRL_GET_OBJECT_LIST          = 0,     
        CLIENT_LIB_IOCTRL_GET_DEVICE_LIST          = 1,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_BY_ID         = 2,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_BY_NUMBER     = 3,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_BY_DEVICE     = 4,     
        CLIENT_LIB_IOCTRL_GET_DEVICE_BY_ID         = 5,     
        CLIENT_LIB_IOCTRL_GET_DEVICE_BY_NUMBER     = 6,     
        CLIENT_LIB_IOCTRL_SEND_DEVICE_COMMAND      = 7,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_SENSORS       = 8,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_CLIENTS       = 9,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_PINS          = 10,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_SCHEDULES     = 11,     
        CLIENT_LIB_IOCTRL_GET_SERVER_ID            = 12,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_IMAGES        = 13,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_GROUP_LIST    = 14,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_GROUP_BY_ID   = 15,     
        CLIENT_LIB_IOCTRL_GET_OBJECT_GROUP_BY_NUMBER = 16,     
        CLIENT_LIB_IOCTRL_GET_EVENT_LIST           = 17,     
        CLIENT_LIB_IOCTRL_GET_DICTIONARY           = 18,     
        CLIENT_LIB_IOCTRL_SET_CLI_TYPE             = 19,     
        CLIENT_LIB_IOCTRL_GET_DEVICE_TEST_LIST     = 20,     
        CLIENT_LIB_IOCTRL_GET_USER_LIST            = 21,     
        CLIENT_LIB_IOCTRL_GET_DICTIONARY_DEVICES   = 22,     
        CLIENT_LIB_IOCTRL_GET_SHIFT_LIST           = 23,     
        CLIENT_LIB_IOCTRL_GET_EVENT_LIST_RAW       = 24,     
                                                       
        CLIENT_LIB_IOCTRL_CREATE_OBJECT            = 100,     
        CLIENT_LIB_IOCTRL_CREATE_DEVICE            = 101,     
        CLIENT_LIB_IOCTRL_CREATE_OBJECT_SENSOR     = 102,     
        CLIENT_LIB_IOCTRL_CREATE_OBJECT_CLIENT     = 103,     
        CLIENT_LIB_IOCTRL_CREATE_OBJECT_PIN        = 104,     
        CLIENT_LIB_IOCTRL_CREATE_GROUP             = 105,     
        CLIENT_LIB_IOCTRL_CREATE_USER              = 106,     
                                         
        CLIENT_LIB_IOCTRL_SET_OBJECT               = 200,     
        CLIENT_LIB_IOCTRL_SET_DEVICE               = 201,     
        CLIENT_LIB_IOCTRL_SET_OBJECT_SENSOR        = 202,     
        CLIENT_LIB_IOCTRL_SET_OBJECT_CLIENT        = 203,     
        CLIENT_LIB_IOCTRL_SET_OBJECT_PIN           = 204,     
        CLIENT_LIB_IOCTRL_SET_GROUP                = 205,     
                                
        CLIENT_LIB_IOCTRL_REMOVE_OBJECT            = 300,     
        CLIENT_LIB_IOCTRL_REMOVE_DEVICE            = 301,     
        CLIENT_LIB_IOCTRL_REMOVE_OBJECT_SENSOR     = 302,     
        CLIENT_LIB_IOCTRL_REMOVE_OBJECT_CLIENT     = 303,     
        CLIENT_LIB_IOCTRL_REMOVE_OBJECT_PIN        = 304,     
        CLIENT_LIB_IOCTRL_REMOVE_GROUP             = 305,     
                                   
        CLIENT_LIB_IOCTRL_ATTACH_OBJECT            = 400,     
        CLIENT_LIB_IOCTRL_DETACH_OBJECT            = 401,     
        CLIENT_LIB_IOCTRL_OBJECT_COMMAND           = 402,     
        CLIENT_LIB_IOCTRL_SELECT_DB_OBJECT         = 500
    };

    #endregion

#region enum DebugLevel

    /// <summary>
    /// Marked Flags so members combine bitwise; a level is tested with (level &amp;
    /// DebugLevel.Warn) != 0. HasFlag(DebugLevel.Off) is always true because Off is zero, so Off is
    /// checked by equality instead.
    /// </summary>
    [Flags]
    public enum DebugLevel 
    {
        Off    = 0,   // деактивирован.
        Debug  = 1,   // отладочная информация.
        Info   = 2,   // информация.
        Warn   = 4,   // предупреждения.
        Error  = 8,   // ошибки.

        /// <summary>
        /// In is 0x400 (1024) and Out is 0x800 (2048), far above the level bits 1 to 8, so they can
        /// be added to any level without overlapping it.
        /// </summary>
        In     = 0x00000400,
        Out    = 0x00000800,

        /// <summary>
        /// On is 1|2|4|8 = 15 and leaves In and Out clear; All adds both, giving 15 + 1024 + 2048 =
        /// 3087 (0xC0F).
        /// </summary>
        On     = Debug | Error | Warn | Info,  // обычный режим (по умолчанию)
        All    = Debug | Info | Warn | Error | In | Out // максимальный режим (отладка).
    }

#endregion

    #region delegate	... Handlers

    /// <summary>
    /// Pairs conversion of an object to a byte array with filling it back from one; the interface
    /// fixes no length or layout, so each implementation defines its own.
    /// </summary>
    public interface IMarshalBuffer
    {
        byte [] ToBuffer ();

        void FromBuffer (byte [] buffer);
    };

    /// <summary>
    /// Receives one MainMenuOperation per menu action.
    /// </summary>
    public delegate void MainMenuHandler (MainMenuOperation operation);

    /// <summary>
    /// The payload is an untyped object, so the receiver casts it to whatever type the sender
    /// passed.
    /// </summary>
    public delegate void GuiSynchronizeHandler (object data);

    // Обработчик события от подключенных объектов
    public delegate void ModuleEventHandler (object sender, ModuleEventArgs args);

    // Обработчик события в приемном потоке.
    public delegate void ModuleDataReceivedEventHandler (object sender, byte [] buffer);

    // Обработчик события в потоке.
    public delegate void ModuleThreadDelegate(object sender, object data);

    // Обработчик сообщений из библиотеки в программу
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate int ClientLibCallbackDelegate(IntPtr parameter, int eventCode, IntPtr pInBuffer, 
                                                  int pInBufferSize, IntPtr pOutBuffer, int pOutBufferSize, IntPtr returnBytes);

    /// <summary>
    /// Обработчик для информирования о событиях в объекте.
    /// </summary>
    public delegate void ModuleTraceDelegate (ModuleTraceMessage message);

    #endregion



}
