/*
 * Builds the response-team report table from events returned by the service, one row per event
 * read from the stream. Each row holds the object name and number, the event's Info text, creation
 * and receipt times, the delivery gap between them and the event's name. The constructor fixes the
 * seven output fields and replaces the inherited event list with this report's seven event codes.
 */
using System;
using System.Collections.ObjectModel;

using System.Data;

using Mirevel.Pcn;
using FastReport;

namespace FenteRo
{
    public class Report_GBR_Reaction : ReportViewModel
    {
        public Report_GBR_Reaction()
            : base("GBRReaction", "Реагирование ГБР", true, true, true, true, true, false)
        {
            _fields = new ObservableCollection<ReportFieldViewModel> {
                    new ReportFieldViewModel(1, "Имя ГБР", 4),
                    new ReportFieldViewModel(2, "№ объекта", 3),
                    new ReportFieldViewModel(3, "Пользователь", 4),
                    new ReportFieldViewModel(4, "Дата/Время отпр.", 4, ReportFieldViewModel.FieldType.DateTime),
                    new ReportFieldViewModel(5, "Дата/Время дост.", 4, ReportFieldViewModel.FieldType.DateTime),
                    new ReportFieldViewModel(6, "Время доставки", 3, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(7, "Событие", 4),
                    };
            _events.Clear();
            _events.Add(new ReportEventViewModel(131099, "Свободен"));
            _events.Add(new ReportEventViewModel(131100, "Неисправен"));
            _events.Add(new ReportEventViewModel(131101, "Запрос реагирования"));
            _events.Add(new ReportEventViewModel(131102, "Реагирование"));
            _events.Add(new ReportEventViewModel(131103, "Отказ реагирования"));
            _events.Add(new ReportEventViewModel(131104, "Обед"));
            _events.Add(new ReportEventViewModel(131105, "На объекте"));
        }

        public override Boolean OnDoReport(ReportPageViewModel propertyObject, Boolean bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            // A null stream reports failure and leaves the table empty.
            MsrjDataStream stream = propertyObject._serviceHelper.GetEventsByFilter(propertyObject.GetWhereString(true, true));
            if (stream == null)
            {
                return false;
            }
            AlmeviaDataEvent evt = new AlmeviaDataEvent();
            // One AlmeviaDataEvent instance is reused and refilled on each pass. Reading stops when
            // LoadFromStream returns false.
            while (evt.LoadFromStream(stream))
            {
                String strUserEventName = "";
                String strUserEventData = "";
                int nObjectId = evt.ObjectId;
                int nDeviceNumber = evt.DeviceNumber;
                int nObjectNumber = evt.ObjectNumber;
                int nSensorNumber = evt.SensorNumber;
                if (evt.Data.Length > 0)
                {
                    SharpUtils.UtilsHelper.GetEventDataAsString(evt);
                }
                // Type and subtype are packed into one code. For example, Typ 2 and SubTyp 27 give
                // 2*65536+27 = 131099, the code listed as "Свободен" in the constructor.
                GetEventName((int)(evt.Typ) * 65536 + evt.SubTyp, ref strUserEventName, ref strUserEventData);
                DateTime dtCreate = evt.CreateDateTime;
                // The delivery time is receipt minus creation. Created at 10:00:00 and received at
                // 10:01:30 gives "00:01:30" with the "c" format. If receipt is earlier than
                // creation, the result starts with "-".
                TimeSpan diff = evt.ReceiveDateTime - dtCreate;
                // Rows.Add with an array fills columns by position, so these values follow the
                // order of the fields declared in the constructor. Info lands under
                // "Пользователь", and the formatted gap is stored as text.
                dataTable.Rows.Add(new object[]{
                                   propertyObject.GetObjectNameByID(nObjectId)
                                 , propertyObject.GetObjectNumberByID(nObjectId)
                                 , evt.Info
                                 , evt.CreateDateTime
                                 , evt.ReceiveDateTime
                                 , diff.ToString("c")
                                 , strUserEventName});
            }
            return true;
        }
    }
}
