/*
 * Builds the event protocol report. The constructor registers thirteen typed columns with the base
 * report model. OnDoReport fetches the events that match the page's time filter, builds the object
 * tree once and then reads the events one by one. For each event it resolves type and subtype
 * names, the sensor name and the object's address from its Settings text, and splits operator data
 * out of I/O error events. It then appends one row per event to the supplied table.
 * NumOfIOErrorsReset and NumOfIOErrorsReport run before and after the read loop.
 */
using System;
using System.Linq;
using Mirevel.Pcn;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using FastReport;
using FastReport.Data;
using SharpUtils;
using SharpLib;
using System.Data;

namespace FenteRo
{
    public class Report_Event_Protocol : ReportViewModel
    {
        public Report_Event_Protocol()
            : base("EventProtocol", "События", true, true, false, true, true, false, "main_templ.frx", false)
        {
            // Each field has an id from 1 to 13, a caption, a width and a value type. OnDoReport
            // adds rows by position with thirteen values each, so any change to this list must
            // stay in step with those row values.
            _fields = new ObservableCollection<ReportFieldViewModel>{ new ReportFieldViewModel(1,  "Дата/Время отпр.",   2.4f,  ReportFieldViewModel.FieldType.DateTime,      0, null),
                                                                      new ReportFieldViewModel(2, "Дата/Время дост.",   2.4f,  ReportFieldViewModel.FieldType.DateTime,      0, null),
                                                                      new ReportFieldViewModel(3, "Событие",       2.5f,  ReportFieldViewModel.FieldType.String,    0, null),
                                                                      new ReportFieldViewModel(4, "Комментарий",   2.75f, ReportFieldViewModel.FieldType.String,    0, null),
                                                                      new ReportFieldViewModel(5, "Оператор",      2f,    ReportFieldViewModel.FieldType.String,    0, null),
                                                                      new ReportFieldViewModel(6, "Тип",    2f,    ReportFieldViewModel.FieldType.String,       0, null),
                                                                      new ReportFieldViewModel(7, "Подтип",    2.5f,  ReportFieldViewModel.FieldType.String,    0, null),
                                                                      new ReportFieldViewModel(8, "№ объекта",    1.75f, ReportFieldViewModel.FieldType.String,    0, null),
                                                                      new ReportFieldViewModel(9, "Имя объекта",   2f,    ReportFieldViewModel.FieldType.String,    0, null),
                                                                      new ReportFieldViewModel(10, "Адрес",         2f,    ReportFieldViewModel.FieldType.String,    0, null),
                                                                      new ReportFieldViewModel(11, "№ устр-ва",    2f,    ReportFieldViewModel.FieldType.Integer,   0, null),
                                                                      new ReportFieldViewModel(12, "№ шлейфа",      1.75f, ReportFieldViewModel.FieldType.Integer,   0, null),
                                                                      new ReportFieldViewModel(13, "Имя шлейфа",    2f,    ReportFieldViewModel.FieldType.String,    0, null),
            };
        }

        /// <summary>
        /// Returns false only when no event stream is returned. Otherwise it appends the rows to
        /// dataTable and returns true, even when no events were read.
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            // The filter is built by the page view model from its own settings for the event_time
            // column.
            MsrjDataStream stream = propertyObject._serviceHelper.GetEventsByFilter(propertyObject.GetWhereString(true, true, false, "event_time"));

            if (stream == null)
                return false;

            ObservableCollection<TreeNode> objectTree = new ObservableCollection<TreeNode>();
            ObservableCollection<ListNode> objectList = new ObservableCollection<ListNode>();

            // The object tree is built once per report and then searched for every event, rather
            // than rebuilt per event.
            propertyObject._serviceHelper.BuildObjectTree(objectList, false, false, "", ref objectTree);

            AlmeviaDataEvent msg = new AlmeviaDataEvent();

            propertyObject.NumOfIOErrorsReset();
            // Reads events one at a time from the stream, reusing the same message object, until
            // LoadFromStream returns false.
            while (msg.LoadFromStream(stream))
            {
                string sType = "";
                string sSubType = "";

                int nObjId = msg.ObjectId;
                int nDeviceNumber = msg.DeviceNumber;
                int nObjNumber = msg.ObjectNumber;
                int nSensorNumber = msg.SensorNumber;
                int nDataLen = msg.Data.Length;
                string sEventDataText = "";

                string sObjectSensorName = "";
                string sObjectDescrText = "";

                string sPassword = "";
                string sOperator = "";

                // Events with no data keep an empty event text.
                if (nDataLen > 0)
                    sEventDataText = msg.GetEventDataAsString();

                // The lookup key puts the type in the upper 16 bits and the subtype in the lower
                // bits. For example, type 3 with subtype 5 gives 3*65536+5 = 196613.
                GetEventName((int)(msg.Typ) * 65536 + msg.SubTyp, ref sType, ref sSubType);
                // Name of Sensor
                if (nObjId > 0 && nSensorNumber >= 0)
                    sObjectSensorName = propertyObject.GetObjectSensorName(nObjId, nSensorNumber);

                string sAdress = "";
                XElement elObject = null;

                // Element returns null when the element is missing, and the chained call then
                // throws. The empty catch turns any lookup failure into a null object, so the
                // address stays empty.
                try
                {
                    elObject = propertyObject
                        .GetObjectXmlByID(nObjId, objectTree)
                            .Element("objectlist")
                        .Element("object");
                }
                catch { }

                if (elObject != null)
                {
                    // Parse Settings
                    var sSettings = elObject.ElementValueByNameAttribute("Settings");
                    // Splits Settings into CRLF lines and each line on '='. Lines without '=' are
                    // dropped, duplicate keys are reduced before ToDictionary, and only the text
                    // between the first and second '=' is kept. For example,
                    // "Address=12\r\nMode=1" gives Address "12" and Mode "1".
                    var dic = sSettings.Split(new string[] { "\r\n" }, StringSplitOptions.None)
                                       .Select(value => value.Split(new char[] { '=' }))
                                       .Where(v => v.Length > 1)
                                       .DistinctByEx(pair => pair[0])
                                       .ToDictionary(pair => pair[0], pair => pair[1]);
                    // A known object with no Address key gives a single space, while an unresolved
                    // object leaves an empty string.
                    sAdress = dic.ContainsKey("Address") ? dic["Address"] : " ";
                }

                if (msg.Typ == EventTyp.Object)
                {
                    // For the three I/O error subtypes, Info fills the password slot and the data
                    // text is split at its brackets. For "[abc]def", se=0 and ee=4, so the
                    // operator becomes "def" and the event text becomes "abc". Without a '['
                    // before a ']', the text is left unchanged and the operator stays empty.
                    if (msg.SubTyp == (int)EventObject.IOError_Add || msg.SubTyp == (int)EventObject.IOError_Delete || msg.SubTyp == (int)EventObject.IOError_AddContinue)
                    {
                        sPassword = msg.Info;
                        int se = sEventDataText.IndexOf('[');
                        int ee = sEventDataText.IndexOf(']');
                        if (se >= 0 && ee >= se)
                        {
                            sOperator = sEventDataText.Substring(ee + 1);
                            sEventDataText = sEventDataText.Substring(se + 1, ee - se - 1);
                        }
                    }
                }

                // Negative device or sensor numbers are stored as null, so those cells are left
                // blank rather than showing -1.
                dataTable.Rows.Add(
                    msg.CreateDateTime,
                    msg.ReceiveDateTime,
                    sEventDataText,
                    sOperator,
                    sPassword,
                    sType,
                    sSubType,
                    propertyObject.GetObjectNumberByID(nObjId, objectTree),
                    propertyObject.GetObjectNameByID(nObjId, objectTree),
                    sAdress,
                    (nDeviceNumber >= 0) ? (int?)nDeviceNumber : null,
                    (nSensorNumber >= 0) ? (int?)nSensorNumber : null,
                    sObjectSensorName
                );
            }
            // Closes the I/O error count that was reset before the loop.
            propertyObject.NumOfIOErrorsReport();
            return true;
        }
    }
}
