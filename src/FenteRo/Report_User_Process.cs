/*
 * Defines the alarm-processing report: the constructor declares ten output columns, three
 * selectable alarm filters and a ProcessTime threshold in seconds, and OnDoReport fills the
 * supplied DataTable. OnDoReport loads the event-name list, the object tree and the shift list,
 * then reads the filtered event stream in order. Selected alarm and suppression events are kept as
 * pending entries. A later processing event for the same object closes every pending entry of that
 * object and adds a row for each one whose operator is known and whose reaction time passes the
 * threshold. Alarms still pending when the stream ends produce no row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using FastReport;
using SharpUtils;
using Mirevel.Pcn;

namespace FenteRo
{
    public class Report_User_Process : ReportViewModel
    {
        public Report_User_Process() :
            base("ProcessAlarms",
                 "Обработка тревог",
                 true,
                 true,
                 false,
                 true,
                 true,
                 false,
                 "main_templ.frx")
        {
            // Ten columns; the row array in OnDoReport supplies its values in this order.
            _fields = new ObservableCollection<ReportFieldViewModel>
            {
                new ReportFieldViewModel(1, "Смена", 1, ReportFieldViewModel.FieldType.String, 0, null),
                new ReportFieldViewModel(2, "Роль", 2.5f, ReportFieldViewModel.FieldType.String, 0, null),
                new ReportFieldViewModel(3, "Оператор", 4, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(4, "Объект", 4, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(5, "№ Объекта", 2, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(6, "Событие", 3, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(7, "Дата/Время отправки", 3, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(8, "Дата/Время доставки", 3, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(9, "Дата/Время обработки", 3, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(10, "Время обработки", 2.5f, ReportFieldViewModel.FieldType.String)
            };

            // OnDoReport reads these filters by position: index 0 is suppression, 1 is fire and 2
            // is alarm.
            _events.Clear();
            _events.Add(new ReportEventViewModel(1, "Подавление", ""));
            _events.Add(new ReportEventViewModel(2, "Пожар", ""));
            _events.Add(new ReportEventViewModel(3, "Тревога", ""));

            // A single threshold parameter, which OnDoReport reads by the key "ProcessTime".
            _parameters = new ObservableCollection<ReportParameterViewModel>
            {
                new ReportParameterViewModel("ProcessTime", "Реагирование свыше, сек.", "","")             
            };
        }
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            ObservableCollection<ReportEventViewModel> evList = new ObservableCollection<ReportEventViewModel>();
            // The event type list supplies alarm names; its entries are matched on _id against the
            // packed type/subtype key.
            propertyObject._serviceHelper.BuildEventTypeList(ref evList);                

            ObservableCollection<TreeNode> objectTree = new ObservableCollection<TreeNode>();
            ObservableCollection<ListNode> objectLines = new ObservableCollection<ListNode>();
            propertyObject._serviceHelper.BuildObjectTree(objectLines, false, false, "", ref objectTree);

            propertyObject.UpdateShiftList();

            // -- запрашиваем данные
            MsrjDataStream events = propertyObject._serviceHelper.GetEventsByFilter(propertyObject.GetWhereString( false, false, false, "event_time"));
            // A null stream fails the report; an empty one gives an empty table.
            if (events == null) return false;

            string procTimeStr = GetParameterValue("ProcessTime", "");
            double procTime = 0;
            try
            {
                procTime = Convert.ToDouble(procTimeStr);
            }
            catch{}
            

            // ev is one instance refilled by every LoadFromStream call, so events kept for later
            // are stored as clones.
            AlmeviaDataEvent ev = new AlmeviaDataEvent();

            // Pending alarms waiting for a processing event, in stream order. An alarm is paired
            // only if it appears in the stream before its processing event.
            List<AlmeviaDataEvent> alarmList = new List<AlmeviaDataEvent>();
            while (ev.LoadFromStream(events))
            {
                string evName = "";
                int objectId = ev.ObjectId;
                int deviceNumber = ev.DeviceNumber;
                int objectNumber = ev.ObjectNumber;
                int sensorNumber = ev.SensorNumber;
                int dataSize = ev.Data.Length;

                if (dataSize > 0)
                {
                    UtilsHelper.GetEventDataAsString(ev);
                }
                switch (ev.Typ)
                {
                    case AlmeviaEventTypeEnum.ET_ALMEVIA_EVENT_TYPE_ObjectTreeEvents:
                        switch (ev.SubTyp)
                        {
                            // A processing event is matched against every pending alarm of the
                            // same object, not just the first, so one processing event can produce
                            // several rows.
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ProcessEvent:
                                for (int i = 0; i < alarmList.Count; i++)
                                {
                                    AlmeviaDataEvent alarm = alarmList[i];
                                    if (alarm.ObjectId != ev.ObjectId) continue;
                                    System.DateTime sendTime = alarm.CreateDateTime; 
                                    System.DateTime confirmTime = ev.CreateDateTime; 
                                    // Reaction time is the processing event's creation time minus
                                    // the alarm's creation time.
                                    TimeSpan span = confirmTime - sendTime;
                                    // A row needs the operator named in ev.Info to be found as a
                                    // user.
                                    if (propertyObject.FindUserByName(ev.Info))
                                    {
                                        // The comparison is strict: with a threshold of 30, a
                                        // 45-second reaction (10:00:00 to 10:00:45) is reported
                                        // but one of exactly 30 seconds is not.
                                        if (procTime <= 0 || span.TotalSeconds > procTime)
                                        {
                                            string alarmName = "";
                                            ReportEventViewModel alarmEvent = null;
                                            try
                                            {
                                                // First throws when no entry has this key; the
                                                // exception is caught and the alarm name stays
                                                // empty.
                                                alarmEvent = evList.Where(x => x._id == ((int)alarm.Typ << 16) + alarm.SubTyp).First();
                                            }
                                            catch
                                            { }
                                            if (alarmEvent != null)
                                            {
                                                alarmName = alarmEvent._subtype;
                                            }
                                            else
                                            {
                                                alarmName = "";
                                            }
                                            // Shift, object and the send and delivery times come
                                            // from the alarm; role, operator and the processing
                                            // time come from the processing event. The last column
                                            // is blank for alarms created in year 2000, otherwise
                                            // it holds the span in constant format, e.g. 00:00:45.
                                            dataTable.Rows.Add(new object[] {propertyObject.GetShiftNumberByID(alarm.ShiftId), 
                                                                             propertyObject.GetUserTypeByName(ev.Info),
                                                                             ev.Info,
                                                                             propertyObject.GetObjectNameByID(alarm.ObjectId, objectTree), 
                                                                             propertyObject.GetObjectNumberByID(alarm.ObjectId, objectTree), 
                                                                             alarmName, 
                                                                             alarm.CreateDateTime.ToString("dd.MM.yyyy HH:mm:ss"),
                                                                             alarm.ReceiveDateTime.ToString("dd.MM.yyyy HH:mm:ss"),
                                                                             confirmTime.ToString("dd.MM.yyyy HH:mm:ss"),
                                                                             (alarm.CreateDateTime.Year == 2000) ? " " : span.ToString("c")});
                                        }
                                    }
                                    // The alarm is removed whether or not a row was written, so an
                                    // alarm below the threshold cannot match a later processing
                                    // event. i is decremented because RemoveAt shifts the next
                                    // entry into position i.
                                    alarmList.RemoveAt(i);
                                    i--;
                                }
                                break;
                            // Object-tree suppression events follow the suppression filter and
                            // become pending.
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_Suppression:
                                if (!_events[0].IsSelected) continue;
                                alarmList.Add((AlmeviaDataEvent)ev.Clone());
                                break;
                            default:
                                continue;
                        }
                        break;
                    case AlmeviaEventTypeEnum.ET_ALMEVIA_EVENT_TYPE_FireEvents:
                        switch (ev.SubTyp)
                        {
                            // Fire subtypes are grouped under the three filters: suppression;
                            // general alarms (alarm, indicator, guard, attention, group); and fire
                            // (fire, fire group, indicator fire). Unlisted subtypes are skipped.
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_FIRE_EVENT_SuppressionOn:
                                if (!_events[0].IsSelected) continue;
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_FIRE_EVENT_AlarmOn:
                                if (!_events[2].IsSelected) continue;
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_FIRE_EVENT_IndicatorAlarmOn:
                                if (!_events[2].IsSelected) continue;
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_FIRE_EVENT_GuardAlarmOn:
                                if (!_events[2].IsSelected) continue;
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_FIRE_EVENT_AttentionOn:
                                if (!_events[2].IsSelected) continue;
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_FIRE_EVENT_GroupAlarmOn:
                                if (!_events[2].IsSelected) continue;
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_FIRE_EVENT_FireOn:
                                if (!_events[1].IsSelected) continue;
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_FIRE_EVENT_FireGroupOn:
                                if (!_events[1].IsSelected) continue;
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_FIRE_EVENT_IndicatorFireOn:
                                if (!_events[1].IsSelected) continue;
                                break;
                            default:
                                continue;
                        }
                        // Reached only when the subtype's filter is selected.
                        alarmList.Add((AlmeviaDataEvent)ev.Clone());
                        break;
                    // Other event types are ignored.
                    default:
                        continue;
                }
            }

            // True even when no rows were added.
            return true;
        }
    }
}
