/*
 * Filters, sub-kinds and event codes that the reports switch on. The numbers of
 * AlmeviaEventTypeEnum and AlmeviaEventSubtypeEnum are taken from the codes the other reports
 * use for the same event; where no report names an event, the number is chosen so that it
 * collides with no other code, and the comment says so.
 */

namespace Mirevel.Pcn
{
    /// <summary>
    /// How the object tree is built and which id the where-string compares: 0 groups and objects,
    /// 1 devices, 2 contractors, 3 persons.
    /// </summary>
    public enum AlmeviaObjectFilter
    {
        FilterByGroup = 0,
        FilterByDevice = 1,
        FilterByContractor = 2,
        FilterByPerson = 3
    }

    /// <summary>
    /// Subtypes of EventTyp.Information events, numbered as the reports' comments give them.
    /// </summary>
    public enum EventSubTyp
    {
        LOCAL_ATTFIRE = 2,
        LOCAL_ATTMEDIC = 3,
        LOCAL_ATTBURGLAR = 4,
        LOCAL_ATTPANIC = 5,
        BATTERY_FAULT = 6,
        POWER_FAULT = 8,
        CONTROL_FAULT = 10,
        INFORM_FAIL = 12,
        GUARD_ARMED = 13,
        GUARD_DISARMED = 14,
        IO_FAULT = 16,
        INTERRUPT_ARM = 25,
        GROUND_FAULT = 27,
        SUCCESS_ALARM_CONFIRM = 28,
        GUARD_PART_ARMED = 31,
        REQUEST_SUCCESS_ALARM = 34,
        LACK_AC_POWER = 36,
        POWER_BLACKOUT = 38,
        POWER_OK = 40,
        BATTERY_LOW = 41,
        TAMPER_BOX_CASE = 43,
        TAMPER_ACTIVE = 45,
        TAMPER_LINE = 47,
        TAMPER_IO = 49,
        ATTENTION = 60,
        TAMPER_DETECTOR = 65,
        ALARM_BUTTON = 69,
        SHORT_CIRCUIT = 73,
        LACK_BATTERY = 76,
        LINE_DISCONNECT = 78,
        TIMEOUT_DATA = 80,
        LACK_TIMEGROUP = 81,
        LACK_AC_POWER_SHORT = 87,
        SUSPICIOUS = 91,
        FALSSE_ALARM = 92
    }

    /// <summary>
    /// Event types as case labels on AlmeviaDataEvent.Typ.
    /// </summary>
    public static class AlmeviaEventTypeEnum
    {
        // Operator actions on objects are EventTyp.Object events (Report_Object_Tech reads tech
        // mode and activation as type 2).
        public const EventTyp ET_ALMEVIA_EVENT_TYPE_ObjectTreeEvents = EventTyp.Object;
        // Chosen: no report names the client's connection events; EventTyp.System with subtypes
        // 2 and 3 collides with no other code (EventSystem uses 0 and 1).
        public const EventTyp ET_ALMEVIA_EVENT_TYPE_Comm = EventTyp.System;
        // Alarms are EventTyp.Information events in every other report.
        public const EventTyp ET_ALMEVIA_EVENT_TYPE_FireEvents = EventTyp.Information;
    }

    /// <summary>
    /// Event subtypes as case labels on AlmeviaDataEvent.SubTyp, grouped by their event type.
    /// </summary>
    public static class AlmeviaEventSubtypeEnum
    {
        // ET_ALMEVIA_EVENT_TYPE_ObjectTreeEvents: the EventObject numbers, and Report_Object_Tech's
        // 23/24 (tech mode) and 34/35 (deactivated/activated).
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_ObjectAdded = (int)EventObject.Create;
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_ObjectModified = (int)EventObject.Update;
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_ObjectRemoved = (int)EventObject.Remove;
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_CHANGE_STATE = (int)EventObject.Command;
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_ProcessEvent = (int)EventObject.Process;
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_Suppression = (int)EventObject.AlarmSuppress;
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_SetTechMode = 23;
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_ResetTechMode = 24;
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_ObjectDeactivated = 34;
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_ObjectActivated = 35;
        // Chosen: no report names the full reset; 100 collides with no other object subtype.
        public const int EST_ALMEVIA_OBJ_TREE_EVENT_EventReset = 100;

        // ET_ALMEVIA_EVENT_TYPE_Comm (chosen, see AlmeviaEventTypeEnum).
        public const int EST_ALMEVIA_COMM_Connected = 2;
        public const int EST_ALMEVIA_COMM_Disconnected = 3;

        // ET_ALMEVIA_EVENT_TYPE_FireEvents: the EventSubTyp numbers of the same alarms; the
        // suppression, indicator and group alarms have none and are chosen from 200 up, above
        // every Information subtype the reports use.
        public const int EST_ALMEVIA_FIRE_EVENT_FireOn = (int)EventSubTyp.LOCAL_ATTFIRE;
        public const int EST_ALMEVIA_FIRE_EVENT_GuardAlarmOn = (int)EventSubTyp.LOCAL_ATTBURGLAR;
        public const int EST_ALMEVIA_FIRE_EVENT_AlarmOn = (int)EventSubTyp.LOCAL_ATTPANIC;
        public const int EST_ALMEVIA_FIRE_EVENT_AttentionOn = (int)EventSubTyp.ATTENTION;
        public const int EST_ALMEVIA_FIRE_EVENT_SuppressionOn = 200;
        public const int EST_ALMEVIA_FIRE_EVENT_IndicatorAlarmOn = 201;
        public const int EST_ALMEVIA_FIRE_EVENT_GroupAlarmOn = 202;
        public const int EST_ALMEVIA_FIRE_EVENT_FireGroupOn = 203;
        public const int EST_ALMEVIA_FIRE_EVENT_IndicatorFireOn = 204;
    }
}
