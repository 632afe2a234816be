/*
 * Defines the operator-actions report: the constructor declares eight output columns and sixteen
 * selectable action filters, and OnDoReport fills the supplied DataTable from the event stream.
 * OnDoReport refreshes the shift list, fetches filtered events through the service helper and
 * builds the object tree used to resolve object names and numbers. Each event is read in turn and
 * mapped by type and subtype to an action label. It is dropped when its filter is not selected or
 * when it matches no known action; otherwise it is written as one row whose values follow the
 * column order of _fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using FastReport;
using SharpUtils;
using Mirevel.Pcn;

namespace FenteRo
{
    public class Report_User_Action : ReportViewModel
    {
        /// <summary>
        /// The id "UserAction", its title and the template file main_templ.frx are passed to
        /// ReportViewModel together with six flags whose meaning is defined there.
        /// </summary>
        public Report_User_Action() :
            base("UserAction",
                 "Действия оператора",
                 true,
                 true,
                 false,
                 true,
                 true,
                 false,
                 "main_templ.frx")
        {
            // Eight columns. OnDoReport adds each row's values in exactly this order, so
            // reordering or adding a field here needs the same change to the row array there.
            _fields = new ObservableCollection<ReportFieldViewModel>
            {
                new ReportFieldViewModel(1, "Смена", 2, ReportFieldViewModel.FieldType.String, 0,null),
                new ReportFieldViewModel(2, "Роль", 3, ReportFieldViewModel.FieldType.String, 0, null),
                new ReportFieldViewModel(3, "Оператор", 3, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(4, "Действие", 4, ReportFieldViewModel.FieldType.String, 0, null),
                new ReportFieldViewModel(5, "Дата/Время", 4, ReportFieldViewModel.FieldType.String, 0, null),
                new ReportFieldViewModel(6, "Результат", 3, ReportFieldViewModel.FieldType.String, 0, null),
                new ReportFieldViewModel(7, "Объект", 4, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(8, "№ Объекта", 3, ReportFieldViewModel.FieldType.String)
            };

            // The list is cleared before filling so that only these sixteen entries exist.
            // OnDoReport looks them up by position, not by id: the entry with id n sits at index
            // n-1, e.g. id 11 "Добавление объекта" is _events[10]. Inserting or reordering entries
            // shifts every index used there.
            _events.Clear();
            _events.Add(new ReportEventViewModel(1, "Обработка", ""));
            _events.Add(new ReportEventViewModel(2, "Перевзять", ""));
            _events.Add(new ReportEventViewModel(3, "Обновить", ""));
            _events.Add(new ReportEventViewModel(4, "Постановка на охрану", ""));
            _events.Add(new ReportEventViewModel(5, "Снятие с охраны", ""));
            _events.Add(new ReportEventViewModel(6, "Сброс пожарных тревог и неисправностей", ""));
            _events.Add(new ReportEventViewModel(7, "Режим: Деактивирован", ""));
            _events.Add(new ReportEventViewModel(8, "Режим: Активирован", ""));
            _events.Add(new ReportEventViewModel(9, "Режим: На тех. обслуживании", ""));
            _events.Add(new ReportEventViewModel(10, "Режим: Снят с тех. обслуживания", ""));
            _events.Add(new ReportEventViewModel(11, "Добавление объекта", ""));
            _events.Add(new ReportEventViewModel(12, "Редактирование объекта", ""));
            _events.Add(new ReportEventViewModel(13, "Удаление объекта", ""));
            _events.Add(new ReportEventViewModel(14, "Полный сброс", ""));
            _events.Add(new ReportEventViewModel(15, "Подключение к серверу", ""));
            _events.Add(new ReportEventViewModel(16, "Отключение от сервера", ""));


        }
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            // The shift list is refreshed first so that GetShiftNumberByID can resolve the shift
            // ids of the events read below.
            propertyObject.UpdateShiftList();

            // -- запрашиваем данные
            MsrjDataStream events = propertyObject._serviceHelper.GetEventsByFilter(propertyObject.GetWhereString(false, false, true, "event_time"));
            // A null stream from the service helper makes the whole report fail; an empty stream
            // still returns true with no rows.
            if (events == null) return false;

            ObservableCollection<TreeNode> objectTree = new ObservableCollection<TreeNode>();
            ObservableCollection<ListNode> objectLines = new ObservableCollection<ListNode>();
            // The object tree is built once per run and passed to every object name and number
            // lookup.
            propertyObject._serviceHelper.BuildObjectTree(objectLines, false, false, "", ref objectTree);

            AlmeviaDataEvent ev = new AlmeviaDataEvent();
            // LoadFromStream refills the same ev instance on each pass and returns false when the
            // stream is exhausted.
            while (ev.LoadFromStream(events))
            {
                string evType = "";
                string evSubtype = "";
                int objectId = ev.ObjectId;
                int deviceNumber = ev.DeviceNumber;
                int objectNumber = ev.ObjectNumber;
                int sensorNumber = ev.SensorNumber;
                int dataSize = ev.Data.Length;

                string evData = "";
                // Event data is decoded to text only when the event carries data; otherwise evData
                // stays empty and no state-change label can match.
                if (dataSize > 0)
                {
                    evData = UtilsHelper.GetEventDataAsString(ev);
                }

                // The name lookup key packs the type into the upper 16 bits and the subtype into
                // the lower ones, e.g. type 2 with subtype 7 gives 2*65536+7 = 131079.
                GetEventName(((int)ev.Typ << 16) + ev.SubTyp, ref evType, ref evSubtype);

                string actionName = "";
                // Inside these switches, continue applies to the enclosing while loop, so it skips
                // the event and no row is added. Break only leaves the switch and goes on to add
                // the row. Every case therefore either sets actionName or skips.
                switch (ev.Typ)
                {
                    case AlmeviaEventTypeEnum.ET_ALMEVIA_EVENT_TYPE_ObjectTreeEvents:
                        switch (ev.SubTyp)
                        {
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ObjectAdded:
                                if (!_events[10].IsSelected) continue;
                                actionName = "Добавление объекта";
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ObjectModified:
                                if (!_events[11].IsSelected) continue;
                                actionName = "Редактирование объекта";
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ObjectRemoved:
                                if (!_events[12].IsSelected) continue;
                                actionName = "Удаление объекта";
                                break;
                            // For state changes the action comes from the decoded data text, which
                            // must equal one of five labels exactly, and that label's filter must
                            // be selected; the text itself becomes the action name. Any other
                            // text, or a match whose filter is off, skips the event.
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_CHANGE_STATE:
                                if (evData == "Перевзять" && _events[1].IsSelected)
                                {
                                    actionName = evData;
                                }
                                else if (evData == "Обновить" && _events[2].IsSelected)
                                {
                                    actionName = evData;
                                }
                                else if (evData == "Постановка на охрану" && _events[3].IsSelected)
                                {
                                    actionName = evData;
                                }
                                else if (evData == "Снятие с охраны" && _events[4].IsSelected)
                                {
                                    actionName = evData;
                                }
                                else if (evData == "Сброс пожарных тревог и неисправностей" && _events[5].IsSelected)
                                {
                                    actionName = evData;
                                }
                                else continue;
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ProcessEvent:
                                if (!_events[0].IsSelected) continue;
                                actionName = "Обработка";
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_SetTechMode:
                                if (!_events[8].IsSelected) continue;
                                actionName = "Режим: На тех. обслуживании";
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ResetTechMode:
                                if (!_events[9].IsSelected) continue;
                                actionName = "Режим: Снят с тех. обслуживания";
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ObjectDeactivated:
                                if (!_events[6].IsSelected) continue;
                                actionName = "Режим: Деактивирован";
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ObjectActivated:
                                if (!_events[7].IsSelected) continue;
                                actionName = "Режим: Активирован";
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_EventReset:
                                if (!_events[13].IsSelected) continue;
                                actionName = "Полный сброс";
                                break;
                            default:
                                continue;
                        }
                        break;
                    // Connection events are kept only for the two connection subtypes whose
                    // filters are selected.
                    case AlmeviaEventTypeEnum.ET_ALMEVIA_EVENT_TYPE_Comm:
                        switch (ev.SubTyp)
                        {
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_COMM_Connected:
                                if (!_events[14].IsSelected) continue;
                                actionName = "Подключение к серверу";
                                break;
                            case AlmeviaEventSubtypeEnum.EST_ALMEVIA_COMM_Disconnected:
                                if (!_events[15].IsSelected) continue;
                                actionName = "Отключение от сервера";
                                break;
                            default:
                                continue;
                        }
                        break;
                    // Event types other than object-tree and connection events never produce a
                    // row.
                    default:
                        continue;
                }

                int shiftRef = ev.ShiftId;

                // Row values follow _fields: the shift number, then the role and name of the
                // operator taken from ev.Info, and the action label. Next come the receive time
                // pre-formatted as text and the fixed result "Выполнено". Last are the object name
                // and number, resolved through objectTree by the event's object id.
                dataTable.Rows.Add(new object[] {propertyObject.GetShiftNumberByID(shiftRef), 
                                                 propertyObject.GetUserTypeByName(ev.Info),
                                                 ev.Info,
                                                 actionName, 
                                                 ev.ReceiveDateTime.ToString("dd.MM.yyyy HH:mm:ss"),
                                                 "Выполнено",
                                                 propertyObject.GetObjectNameByID(objectId,objectTree),
                                                 propertyObject.GetObjectNumberByID(objectId, objectTree)});
            }
            // True means the report ran, even if every event was filtered out.
            return true;
        }

    }
}
