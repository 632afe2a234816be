/*
 * Declares the event vocabulary used when reading events from the monitoring service: a top-level
 * EventTyp, one sub-kind enum for each category, and the channel an event arrived through.
 * IMsrjDataStream pairs saving to and loading from an MsrjDataStream, and each direction reports
 * success as a bool.
 */
using SharpLib;
using System;

namespace Mirevel.Pcn
{
    public interface IMsrjDataStream
    {
        bool SaveToStream(MsrjDataStream stream);
        bool LoadFromStream(MsrjDataStream stream);
    }

    /// <summary>
    /// Undefined is the zero value, so an unset EventTyp reads as Undefined.
    /// </summary>
    public enum EventTyp
    {
        Undefined,
        System,
        Object,
        Information,
        Telemetry,
        Adapter,
        User
    }

    public enum EventSourceTyp
    {
        System,
        Gprs_1,
        Gprs_2,
        GsmData,
        GsmSms,
        ExternalServer,
        Rs485,
        ContactId,
        Eth
    }

    public enum EventSystem
    {
        Information,
        Error
    }

    public enum EventAdapter
    {
        Information,
        Error
    }

    public enum EventUser
    {
        OpenShift,
        CloseShift
    }

    public enum EventTelemetry
    {
        InOn,
        InOff,
        InFault,
        InValue,
        OutOn,
        OutOff,
        OutFault
    }

    /// <summary>
    /// Values are implicit positions starting at zero, so inserting a member renumbers every later
    /// one and changes how stored integers map back.
    /// </summary>
    public enum EventObject
    {
        Create,
        Update,
        Remove,
        Command,
        Connect,
        Disconnect,
        Process,
        AlarmActivity,
        NormalActivity,
        AlarmTcpIp,
        NormalTcpIp,
        FailChannel,
        NormalChannel,
        AlarmSuppress,
        NormalSuppress,
        AlarmSchedule,
        NormalSchedule,
        AcceptGuardOn,
        AcceptGuardOff,
        CommandComplete,
        EventAlarmLink,
        NormalLink,
        // Chosen: no report or enum uses 50-52 as a type-2 subtype (22-24 would collide with
        // the tech-mode codes 23/24).
        IOError_Add = 50,
        IOError_Delete = 51,
        IOError_AddContinue = 52
    }

    public enum EventInformation
    {
        SysParam,
        Normal,
        Alarm,
        Attention,
        AlarmFire,
        AlarmFault,
        SensorFault,
        Rs485Normal,
        Rs485Alarm,
        AkbNormal,
        AkbAlarm,
        V220Normal,
        V220Alarm,
        GuardOn,
        GuardOff,
        TamperNormal,
        TamperAlarm,
        DeviceRestart,
        DeviceParam,
        /// <summary>
        /// Reserver_0 holds its position so that the members after it keep their numbers.
        /// </summary>
        Reserver_0,
        ActivityTest,
        LostActivity,
        Delayed,
        Refresh,
        NormalActivity,
        GuardOffForce,
        SlotNormal,
        SlotAlarm,
        SensorAlarmTech,
        NormalWarning,
        NormalFire,
        GuardOnForce,
        GuardGroup
    }
}
