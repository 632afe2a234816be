/*
 * Defines the enums that describe the Msrv packet protocol: signature, packet direction, subpacket
 * kind, version, test parameter, record type and error codes. It also declares a delegate for
 * delivering a received packet. Values are written explicitly in hex, so they stay fixed
 * regardless of member order.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Controls;

namespace SharpLib
{
    public delegate void MsrvPacketReveivedHandler(object sender, MsrvPacket packet);

    /// <summary>
    /// MSRV and MSRS differ in a single byte of the 32-bit value, so a signature check must compare
    /// the whole value.
    /// </summary>
    public enum MsrvSign
    {
        MSRV  = 0x5652534D,
        MSRS  = 0x5352534D,
        MGPS  = 0x01
    };

    public enum MsrvTyp
    { 
        Req     = 0x01, 
        Ack     = 0x02, 
        Async   = 0x03,
    };

    /// <summary>
    /// Subpacket codes run contiguously from 0x00 to 0x10, and Unknow is zero, so it is the default
    /// for an unset field.
    /// </summary>
    public enum MsrvSubpacket
    {
        Unknow      = 0x00,
        Test        = 0x01,
        Auth        = 0x02,

        Config      = 0x03,

        Diag        = 0x04,
        Service     = 0x05,
        Record      = 0x06,
        Gps         = 0x07,

        Event       = 0x08,
        Command     = 0x09,
        Mftp        = 0x0A,

        Info        = 0x0B,

        Sync        = 0x0C,
        NotHappy    = 0x0D,
        Rmi         = 0x0E,
        PostgreSql  = 0x0F,
        Close       = 0x10
    };

    public enum MsrvVersion
    {
        Ver_10          = 0x10,
        Ver_11	   	= 0x11,
        Ver_20          = 0x20,
    };

    public enum MsrvTestParam
    {
        Unknow          = 0x00,
        Csq             = 0x01
    };

    /// <summary>
    /// Each member carries an EnumText attribute holding its Russian display label.
    /// </summary>
    public enum MsrvRecordTyp
    {
        [EnumText("Неопределено")]
        Unknow          = 0x00,

        [EnumText("Координаты")]
        Gps             = 0x01,

        [EnumText("Событие")]
        Event           = 0x02,

        [EnumText("Телеметрия (АЦП)")]
        TelemetryAdc    = 0x03,

        [EnumText("Телеметрия (float)")]
        TelemetryFloat  = 0x04,
    
        [EnumText("ContactID")]
        ContactID       = 0x05,

        [EnumText("Координаты (онлайн)")]
        GpsOnline       = 0x06,

        [EnumText("Лог + данные")]
        LogEvent        = 0x07,

        [EnumText("Лог")]
        Log             = 0x08,
    }

    /// <summary>
    /// Ok is zero, so an unset ProtoError reads as success. Every other code names a failure and
    /// carries its own Russian message through EnumText.
    /// </summary>
    public enum ProtoError
    {
        [EnumText("")]
        Ok              = 0x00,

        [EnumText("Неверная длина пакета")]
        LenWrong        = 0x01,

        [EnumText("Ошибка контрольной суммы при декодировании заголовка")]
        CrcHeader       = 0x02,

        [EnumText("Ошибка контрольной суммы при декодировании всего пакета")]
        CrcBody         = 0x03,

        [EnumText("Истекло время ожидания пакета")]
        Timeout         = 0x04,

        [EnumText("Неверные параметры")]
        WrongParam      = 0x05,

        [EnumText("Ошибка выполнения команды")]
        CmdError        = 0x06,

        [EnumText("Операция отменена")]
        Interrupted     = 0x07,
    }
}
