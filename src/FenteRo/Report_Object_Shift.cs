/*
 * Builds the Суточный report from server events. The constructor declares eight columns, including
 * two DateTime columns and one Integer column. OnDoReport asks the service helper for events
 * filtered on event_time, reads them one by one from the returned stream, and adds a row for each
 * with its decoded name, object number and sensor name.
 */
using System;
using Mirevel.Pcn;
using FastReport;
using System.Data;
using SharpUtils;

namespace FenteRo
{
    public class Report_Object_Shift : ReportViewModel
    {
        public Report_Object_Shift()
            : base("ObjectShift", "Суточный", true, true, false, true, true, false, "main_templ.frx", false)
        {
            _fields = new System.Collections.ObjectModel.ObservableCollection<ReportFieldViewModel>
            {
                new ReportFieldViewModel(1, "Дата/Время отпр.", 4, ReportFieldViewModel.FieldType.DateTime),
                new ReportFieldViewModel(2, "Дата/Время дост.", 4, ReportFieldViewModel.FieldType.DateTime),
                new ReportFieldViewModel(3, "Событие", 4),
                new ReportFieldViewModel(4, "Тип", 5),
                new ReportFieldViewModel(5, "Подтип", 5),
                new ReportFieldViewModel(6, "№ объекта", 2),
                new ReportFieldViewModel(7, "№ шлейфа", 2, ReportFieldViewModel.FieldType.Integer),
                new ReportFieldViewModel(8, "Имя шлейфа", 2),
            };
        }

        /// <summary>
        /// Выполнение отчета
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            // выполнение функции с сервера
            MsrjDataStream stream = propertyObject._serviceHelper.GetEventsByFilter(propertyObject.GetWhereString(true, true, false, "event_time"));
            // A null stream means there are no events to read. Returning false tells the caller
            // the report failed, and no rows are added.
            if (stream == null)
                return false;

            AlmeviaDataEvent eventData = new AlmeviaDataEvent();
            // LoadFromStream refills the same eventData object on each pass, and the loop ends
            // when it returns false.
            while (eventData.LoadFromStream(stream))
            {
                string eventName = "";
                string eventSubName = "";
                int objectID = eventData.ObjectId;
                int objectNumber = eventData.ObjectNumber;
                int deviceNumber = eventData.DeviceNumber;
                int sensorNumber = eventData.SensorNumber;
                int dataLength = eventData.Data.Length;
                string strSensorName = "";
                string strEventData = "";

                // The payload is turned into text only when it has bytes. Otherwise that cell gets
                // an empty string.
                if (dataLength > 0)
                {
                    strEventData = UtilsHelper.GetEventDataAsString(eventData);
                }

                // Type and subtype are packed into one key, with the type in the upper 16 bits.
                // For example, Typ 3 with SubTyp 7 gives 3 * 65536 + 7 = 196615. GetEventName
                // fills both name strings through ref.
                GetEventName((int)(eventData.Typ) * 65536 + eventData.SubTyp, ref eventName, ref eventSubName);

                // Sensor names are looked up only for a positive object id and a non-negative
                // sensor number. Otherwise the name stays empty.
                if (objectID > 0 && sensorNumber >= 0)
                    strSensorName = propertyObject.GetObjectSensorName(objectID, sensorNumber);

                // Values are positional and must follow the table's column order. The object
                // number is resolved from the id, and a negative sensor number becomes a null
                // int?, so that cell stays empty.
                dataTable.Rows.Add(eventData.CreateDateTime, eventData.ReceiveDateTime, strEventData, eventName, eventSubName, propertyObject.GetObjectNumberByID(objectID), sensorNumber >= 0 ? sensorNumber : new int?(), strSensorName);
            }

            return true;
        }
    }

}
