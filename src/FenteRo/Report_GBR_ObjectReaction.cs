/*
 * Builds the rows of a GBR reaction report by object. OnDoReport reads the filtered events, sorted
 * by object and time, and groups each alarm event with the action events that follow it for the
 * same object. It passes each group to BuildDataSetByEventList, which fills the table with alarm
 * details on the first row and one action per row with its timings. A group is kept only if it has
 * at least one action and that first action was created less than 20 minutes after the alarm.
 * Event kinds are told apart by the key Typ * 0x10000 + SubTyp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpLib;
using SharpUtils;
using Mirevel.Pcn;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Data;
using FastReport;

namespace FenteRo
{
    /// <summary>
    /// Класс отчета Реагирование по объектам ГБР
    /// </summary>
    public class Report_GBR_ObjectReaction : ReportViewModel
    {
        /// <summary>
        /// Defines 17 report columns: 1–10 describe the alarm and its object, 11–17 describe the
        /// actions and use ColorConstans.ColorHeader2 for their header. The value array built in
        /// BuildDataSetByEventList must keep this exact order.
        /// </summary>
        public Report_GBR_ObjectReaction() : 
            base("GBRObjectReaction", "Реагирование по объектам", false, true, false, true, true, false, "main_templ.frx", false)
        {
            _fields = new ObservableCollection<ReportFieldViewModel>
                          {
                              new ReportFieldViewModel(1, "Объект", 2.0f),
                              new ReportFieldViewModel(2, "№ объекта", 1.5f),
                              new ReportFieldViewModel(3, "Адрес", 2.0f),
                              new ReportFieldViewModel(4, "Дата/Время отпр.", 2.5f),
                              new ReportFieldViewModel(5, "Дата/Время дост.", 2.5f),
                              new ReportFieldViewModel(6, "Время дост.", 1.7f),
                              new ReportFieldViewModel(7, "Событие", 2.0f),
                              new ReportFieldViewModel(8, "Комментар.", 2.0f),
                              new ReportFieldViewModel(9, "№ шлейфа.", 1.0f),
                              new ReportFieldViewModel(10, "Имя шлейфа", 2.0f),
                              new ReportFieldViewModel(11, "Имя ГБР", 2.0f, ReportFieldViewModel.FieldType.String, 270, ColorConstans.ColorHeader2),
                              new ReportFieldViewModel(12, "Пользов-ль", 2.0f, ReportFieldViewModel.FieldType.String, 270, ColorConstans.ColorHeader2),
                              new ReportFieldViewModel(13, "Действие", 2.0f, ReportFieldViewModel.FieldType.String, 270, ColorConstans.ColorHeader2),
                              new ReportFieldViewModel(14, "Комментар.", 2.0f, ReportFieldViewModel.FieldType.String, 270, ColorConstans.ColorHeader2),
                              new ReportFieldViewModel(15, "Дата/Время", 2.5f, ReportFieldViewModel.FieldType.String, 270, ColorConstans.ColorHeader2),
                              new ReportFieldViewModel(16, "Время опер.", 1.7f, ReportFieldViewModel.FieldType.String, 270, ColorConstans.ColorHeader2),
                              new ReportFieldViewModel(17, "Время реагир.", 1.7f, ReportFieldViewModel.FieldType.String, 270, ColorConstans.ColorHeader2)
                          };
        }

        /// <summary>
        /// Заполнить таблицу данных
        /// </summary>
        public void BuildDataSetByEventList(ReportPageViewModel propertyObject, ObservableCollection<ReportEventViewModel> eventTypes, List<AlmeviaDataEvent> eventList, ref DataTable dataTable)
        {
            // Both are filled by reference on every GetEventName call and reused for the alarm and
            // for each action.
            string eventGroup = "";
            string eventName = "";
            // The list must not be empty: entry 0 is the alarm and the later entries are its
            // actions in time order.
            DateTime createDateTime = eventList[0].CreateDateTime;
            // When the alarm's create time has year 2000, its receive time becomes the send time,
            // and the arrive duration below becomes zero.
            if (createDateTime.Year == 2000)
            {
                createDateTime = eventList[0].ReceiveDateTime;
            }
            // The first action's operation time is measured from the send time, and each later one
            // from the previous action's receive time.
            DateTime previousTime = createDateTime;
            // Runs Count times. Pass 1 holds the alarm plus the first action, and each later pass
            // holds one action. The last pass (i == Count) has no action, so it adds a row with
            // every column blank and the object name set to a single space. For example, an alarm
            // with two actions gives three rows.
            for (int i = 1; i < (eventList.Count + 1); i++)
            {
                string objectName = " ";
                string sendTime = "";
                string arriveTime = "";
                string arriveDuration = "";
                string eventTypeName = "";
                string eventData = "";
                string dataInfo = "";
                string info = "";
                string actionName = "";
                string actionComment = "";
                string actionTime = "";
                string reactionTime = "";
                string operationTime = "";
                string objetAdress = "";
                string objectNumber = "";
                string objectSensorNumber = "";
                string objectSensorName = "";
                // Only the first row gets the alarm and object columns; later rows leave them
                // empty.
                if (i == 1)
                {
                    objectNumber = propertyObject.GetObjectNumberByID(eventList[0].ObjectId);
                    XDocument objectXmlByID = propertyObject.GetObjectXmlByID(eventList[0].ObjectId);
                    if (objectXmlByID == null)
                    {
                        // Without the object's XML the whole group adds no rows.
                        return;
                    }
                    XElement objectElement = objectXmlByID.Element("objectlist").Element("object");
                    string settings = SharpUtils.UtilsHelper.ElementValueByNameAttribute(objectElement, "Settings");
                    string[] separator = { "\r\n" };
                    // Settings is read as CRLF-separated key=value lines, and lines without '='
                    // are dropped. The value is the text between the first and second '='. For
                    // example, "Address=Main St 5" gives key Address and value "Main St 5".
                    var tempIter = from v in (from value in settings.Split(separator, StringSplitOptions.None) select value.Split('=')) where v.Length > 1 select v;
                    // Lines with the same key are reduced to one before ToDictionary, which would
                    // otherwise throw on a repeated key.
                    Dictionary<string, string> dictionary = tempIter.DistinctByEx(v => v[0]).ToDictionary(pair => pair[0], pair => pair[1]);
                    objectName = SharpUtils.UtilsHelper.ElementValueByNameAttribute(objectElement, "Name");
                    // A missing Address key shows as a single space.
                    objetAdress = dictionary.ContainsKey("Address") ? dictionary["Address"] : " ";
                    sendTime = createDateTime.ToString("dd.MM.yyyy HH:mm:ss");
                    arriveTime = eventList[0].ReceiveDateTime.ToString("dd.MM.yyyy HH:mm:ss");
                    // For example, created at 10:00:00 and received at 10:00:05 gives "00:00:05"
                    // in the "c" format.
                    TimeSpan arriveSpan = eventList[0].ReceiveDateTime - createDateTime;
                    arriveDuration = arriveSpan.ToString("c");
                    GetEventName(eventTypes, ((int)(eventList[0].Typ) * 0x10000) + eventList[0].SubTyp, ref eventGroup, ref eventName);
                    eventTypeName = eventName;
                    if (eventList[0].Data.Length != 0)
                    {
                        eventData = SharpUtils.UtilsHelper.GetEventDataAsString(eventList[0]);
                    }
                    // The sensor name is looked up only for a positive object id and a
                    // non-negative sensor number. A negative sensor number leaves both sensor
                    // columns empty.
                    if ((eventList[0].ObjectId > 0) && (eventList[0].SensorNumber >= 0))
                    {
                        objectSensorName = propertyObject.GetObjectSensorName(eventList[0].ObjectId, eventList[0].SensorNumber);
                    }
                    objectSensorNumber = (eventList[0].SensorNumber >= 0) ? eventList[0].SensorNumber.ToString() : "";
                }
                // This is skipped on the final pass, which leaves that row's action columns empty.
                if (i < eventList.Count)
                {
                    // The action's data string is split on ';'. The first part goes to the "Имя
                    // ГБР" column, the second to the action comment, and any further parts are
                    // ignored.
                    string[] dataParts = SharpUtils.UtilsHelper.GetEventDataAsString(eventList[i]).Split(';');
                    if ((dataParts != null) && (dataParts.Length >= 1))
                    {
                        dataInfo = dataParts[0];
                    }
                    if ((dataParts != null) && (dataParts.Length >= 2))
                    {
                        actionComment = dataParts[1];
                    }
                    info = eventList[i].Info;
                    GetEventName(eventTypes, ((int)(eventList[i].Typ) * 0x10000) + eventList[i].SubTyp, ref eventGroup, ref eventName);
                    actionName = eventName;
                    actionTime = eventList[i].ReceiveDateTime.ToString("dd.MM.yyyy HH:mm:ss");
                    // Reaction time is counted from the alarm's receive time. For example, with
                    // the alarm received at 10:00:05, an action at 10:03:00 gives reaction
                    // 00:02:55. With a send time of 10:00:00 it gives operation 00:03:00, and a
                    // next action at 10:04:00 gives reaction 00:03:55 and operation 00:01:00.
                    TimeSpan reactionSpan = eventList[i].ReceiveDateTime - eventList[0].ReceiveDateTime;
                    reactionTime = reactionSpan.ToString("c");
                    TimeSpan operationSpan = eventList[i].ReceiveDateTime - previousTime;
                    operationTime = operationSpan.ToString("c");
                    previousTime = eventList[i].ReceiveDateTime;
                }
                // The 17 values follow the order of the _fields columns, with operation time
                // before reaction time.
                dataTable.Rows.Add(new object[] { 
                    objectName, objectNumber, objetAdress, sendTime, arriveTime, arriveDuration, eventTypeName, eventData, objectSensorNumber, objectSensorName, dataInfo, info, actionName, actionComment, actionTime, operationTime, 
                    reactionTime
                 });
            }
        }

        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            // The grouping below depends on this ORDER BY: each object's events must be contiguous
            // and in time order.
            MsrjDataStream eventsByFilter = propertyObject._serviceHelper.GetEventsByFilter(propertyObject.GetWhereString(true, false, false, "") + " ORDER BY object_id, event_time");
            if (eventsByFilter == null)
            {
                // Without a stream, the report fails and no rows are added.
                return false;
            }
            ObservableCollection<ReportEventViewModel> eventTypes = new ObservableCollection<ReportEventViewModel>();
            propertyObject._serviceHelper.BuildEventTypeList(ref eventTypes);
            // currentEvent is the single instance that LoadFromStream reloads on each pass, so the
            // list stores clones. Otherwise every entry would be the same object.
            AlmeviaDataEvent currentEvent = new AlmeviaDataEvent();
            AlmeviaDataEvent previousEvent = new AlmeviaDataEvent();
            List<AlmeviaDataEvent> eventList = new List<AlmeviaDataEvent>();
            propertyObject.NumOfIOErrorsReset();
            while (currentEvent.LoadFromStream(eventsByFilter))
            {
                int objectId = currentEvent.ObjectId;
                // When the object id changes, the previous object's group is flushed before the
                // switch. The current event then starts the new object's group, or is dropped if
                // it is an action.
                if (objectId != previousEvent.ObjectId)
                {
                    if (eventList.Count >= 2)
                    {
                        // The group is kept only if the first action was created less than 20
                        // minutes after the alarm. For example, an alarm at 10:00 and a first
                        // action at 10:25 (25 minutes) is dropped.
                        TimeSpan span = eventList[1].CreateDateTime - eventList[0].CreateDateTime;
                        if (span.TotalMinutes < 20.0)
                        {
                            BuildDataSetByEventList(propertyObject, eventTypes, eventList, ref dataTable);
                        }
                    }
                    eventList.Clear();
                }
                // Only the codes listed below matter. Any other event is skipped but still becomes
                // previousEvent.
                switch (((int)(currentEvent.Typ) * 0x10000) + currentEvent.SubTyp)
                {
                    case 0x2002b:
                    case 0x2002c:
                    case 0x30002:
                    case 0x30003:
                    case 0x30004:
                    case 0x30005:
                    case 0x3001c:
                    case 0x30022:
                    case 0x3003c:
                    case 0x30045:
                    case 0x3005b:
                    case 0x3005c:
                        // An alarm arriving after actions have been collected closes the current
                        // list. The arriving alarm starts the next one.
                        if (eventList.Count >= 2)
                        {
                            TimeSpan alarmSpan = eventList[1].CreateDateTime - eventList[0].CreateDateTime;
                            if (alarmSpan.TotalMinutes < 20.0)
                            {
                                BuildDataSetByEventList(propertyObject, eventTypes, eventList, ref dataTable);
                            }
                            eventList.Clear();
                            eventList.Add((AlmeviaDataEvent)currentEvent.Clone());
                            break;
                        }
                        if (eventList.Count == 0)
                        {
                            eventList.Add((AlmeviaDataEvent)currentEvent.Clone());
                            break;
                        }
                        // An alarm with no actions yet is replaced by the newer alarm, so the
                        // earlier one never reaches the report.
                        if (eventList.Count == 1)
                        {
                            eventList[0] = (AlmeviaDataEvent)currentEvent.Clone();
                        }
                        break;

                    // Action codes are added only after an alarm has started a list. Actions with
                    // no preceding alarm for this object are ignored.
                    case 0x2001b:
                    case 0x2001c:
                    case 0x2001d:
                    case 0x2001e:
                    case 0x2001f:
                    case 0x20020:
                    case 0x20021:
                    case 0x2002d:
                    case 0x20031:
                    case 0x30020:
                    case 0x30048:
                        if (eventList.Count > 0)
                        {
                            eventList.Add((AlmeviaDataEvent)currentEvent.Clone());
                        }
                        break;
                }
                // A copy is kept so the next pass compares against this event's object id.
                previousEvent = (AlmeviaDataEvent)currentEvent.Clone();
            }
            // After the stream ends, the last open group is flushed under the same two-entry and
            // 20-minute rules.
            if ((eventList.Count >= 2) && ((eventList[1].CreateDateTime - eventList[0].CreateDateTime).TotalMinutes < 20.0))
            {
                BuildDataSetByEventList(propertyObject, eventTypes, eventList, ref dataTable);
            }
            // This is paired with NumOfIOErrorsReset before the read loop.
            propertyObject.NumOfIOErrorsReport();
            return true;
        }
    }
}
