/*
 * Fills a FastReport "object card" template for every object selected in the tree. Each object's
 * XML record, and the record of its linked device, are read into report parameters. The object's
 * staff, sensors, schedules and plan images become rows in four DataTables, which collect rows
 * from all selected objects. The four selectable fields set up in the constructor decide, by
 * position, which of those sections receive rows, and settings text throughout is parsed as
 * CRLF-separated key=value lines. Plan images get sensor icons drawn on them and are re-encoded as
 * JPEG. Only after every object is processed are the tables registered with the report and bound
 * to the template's bands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using System.Data;
using SharpLib;
using SharpUtils;
using System.Windows.Forms;

using System.Drawing;
using FastReport;

namespace FenteRo
{
    /// <summary>
    /// Report definition for the object card; apart from construction its behaviour is OnDoReport,
    /// which reads _fields by index, so the order of the four field entries matters.
    /// </summary>
    public class Report_Object_Info : ReportViewModel
    {
        /// <summary>
        /// Registers the report under the key "ObjectInfo" with the Russian title "object card" and
        /// the template obj_info_templ.frx, whose bands and parameters OnDoReport looks up by name.
        /// </summary>
        public Report_Object_Info() : base("ObjectInfo", "Карточка объекта", false, false, false, false, false, false, "obj_info_templ.frx", true)
        {
            // The four fields are section toggles (object staff, loops, guard schedule, object
            // plan); OnDoReport tests _fields[0] to _fields[3] in this order, so reordering or
            // inserting entries changes which section each checkbox controls.
            _fields = new ObservableCollection<ReportFieldViewModel>()
            {
                new ReportFieldViewModel(1, "Персонал объекта",     3.0f, ReportFieldViewModel.FieldType.String, 0, null),
                new ReportFieldViewModel(2, "Шлейфы",               3.0f, ReportFieldViewModel.FieldType.String, 0, null),
                new ReportFieldViewModel(3, "Расписание охраны объекта",        3.0f, ReportFieldViewModel.FieldType.String, 0, null),
                new ReportFieldViewModel(4, "План объекта",         3.0f, ReportFieldViewModel.FieldType.String, 0, null)
            };
        }

        /// <summary>
        /// Walks the selected objects, fills parameters and tables, then binds them. fastReport
        /// must already hold the template, because the named bands are fetched from it and used
        /// without null checks. Returns true whenever it runs to the end; any parse or lookup
        /// failure surfaces as an exception instead.
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            // Only CRLF splits settings lines; text that uses bare LF stays one line and yields at
            // most one key, which is why the device signal text is normalised below.
            string[] NewLine = { "\r\n" };
            ObservableCollection<TreeNode> ltSelectedObjects = new ObservableCollection<TreeNode>();

            // The selected tree nodes are collected into ltSelectedObjects and processed in that
            // collection's order.
            propertyObject.GetSelectedObjectNodes(null, ref ltSelectedObjects);

            // The sensor type, sensor state and schedule type lookup lists are built once here and
            // reused for every object, mapping numeric ids to display text.
            ObservableCollection<ListNode> ltSensorTypes = new ObservableCollection<ListNode>();
            propertyObject._serviceHelper.BuildSensorTypeList(ref ltSensorTypes);

            ObservableCollection<ListNode> ltSensorStates = new ObservableCollection<ListNode>();
            propertyObject._serviceHelper.BuildSensorStateList(ref ltSensorStates);

            ObservableCollection<ListNode> ltScheduleTypes = new ObservableCollection<ListNode>();
            propertyObject._serviceHelper.BuildScheduleTypeList(ref ltScheduleTypes);

            // Columns are filled positionally by Rows.Add below, so each table's column order must
            // match the argument order there; all columns hold strings except Image, which holds
            // encoded JPEG bytes.
            DataTable tableClients = new DataTable();
            tableClients.Columns.Add(new DataColumn("KeyNumber"));
            tableClients.Columns.Add(new DataColumn("Name"));
            tableClients.Columns.Add(new DataColumn("Workplace"));
            tableClients.Columns.Add(new DataColumn("Phone1"));
            tableClients.Columns.Add(new DataColumn("Phone2"));
            tableClients.Columns.Add(new DataColumn("Address"));
            tableClients.Columns.Add(new DataColumn("Comment"));

            DataTable tableSensors = new DataTable();
            tableSensors.Columns.Add(new DataColumn("Number"));
            tableSensors.Columns.Add(new DataColumn("Type"));
            tableSensors.Columns.Add(new DataColumn("Comment")); 
            tableSensors.Columns.Add(new DataColumn("State"));

            DataTable tableSchedules = new DataTable();
            tableSchedules.Columns.Add(new DataColumn("Number"));
            tableSchedules.Columns.Add(new DataColumn("Name"));
            tableSchedules.Columns.Add(new DataColumn("Type"));
            tableSchedules.Columns.Add(new DataColumn("Day"));
            tableSchedules.Columns.Add(new DataColumn("Time"));
            tableSchedules.Columns.Add(new DataColumn("Interval"));

            DataTable tableImages = new DataTable();
            tableImages.Columns.Add(new DataColumn("Number"));
            tableImages.Columns.Add(new DataColumn("Name"));
            tableImages.Columns.Add(new DataColumn("Image", typeof(byte[])));

            // Bands are looked up by name in the template; a missing name gives null through "as"
            // and only fails later, at the DataSource assignments.
            DataBand dataBandClient = fastReport.FindObject("DataClient") as DataBand;
            DataBand dataBandSensor = fastReport.FindObject("DataSensor") as DataBand;
            DataBand dataBandSchedule = fastReport.FindObject("DataSchedule") as DataBand;
            GroupHeaderBand groupHeaderBandSchedule = fastReport.FindObject("GroupHeaderSchedule") as GroupHeaderBand;
            DataFooterBand groupFooterBandSchedule = fastReport.FindObject("GroupFooterSchedule") as DataFooterBand;
            DataBand dataBandImage = fastReport.FindObject("DataImage") as DataBand;

            // The service's IO error counter is reset before the per-object service calls and
            // reported after them, so the report covers just this run's requests.
            propertyObject._serviceHelper.NumOfIOErrorsReset();

            foreach (TreeNode node in ltSelectedObjects)
            {
                // Only the first object element under objectlist is read; Convert.ToUInt32 on
                // State, DeviceID or Type throws on a non-numeric value, aborting the whole
                // report.
                XElement itemObject = node.Info.Element("objectlist").Element("object");
                string strOject_Settings = UtilsHelper.ElementValueByNameAttribute(itemObject, "Settings");
                string strOject_Name = UtilsHelper.ElementValueByNameAttribute(itemObject, "Name");
                string strOject_Descr = UtilsHelper.ElementValueByNameAttribute(itemObject, "Descr");
                UInt32 nObject_State = Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(itemObject, "State"));
                int nDeviceId = (int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(itemObject, "DeviceID"));

                // Each line is split on '=' and lines without one are dropped; only the part
                // between the first and second '=' is kept, so "A=b=c" gives A -> "b". Pairs are
                // deduplicated by key first because ToDictionary throws on a repeated key.
                Dictionary<string, string> dictObject_Settings_Description = strOject_Settings.Split(NewLine, StringSplitOptions.None).Select(value => value.Split(new[] { '=' })).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);
                string sObject_type = propertyObject.GetObjectTypeName((int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(itemObject, "Type")));
                // Missing Phone or Address keys fall back to a single space rather than an empty
                // string.
                string sObject_phone = dictObject_Settings_Description.ContainsKey("Phone") ? dictObject_Settings_Description["Phone"] : " ";
                string sObject_address = dictObject_Settings_Description.ContainsKey("Address") ? dictObject_Settings_Description["Address"] : " ";
                string sObject_gbr = UtilsHelper.ElementValueByNameAttribute(itemObject, "GBR");
                int nScheduleIntervalOption = (int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(itemObject, "ScheduleInterval"));

                // Device values default to empty strings, which is what the report shows when the
                // object has no device (DeviceID 0) or the device record cannot be fetched.
                string sDevice_id = "";
                string sDevice_type = "";
                string sDevice_phone = "";
                string sDevice_firmware = "";
                string sDevice_phone1 = "";
                string sDevice_phone2 = "";
                if (nDeviceId > 0)
                {
                    XDocument xmlDevice = propertyObject._serviceHelper.GetXmlDevice(nDeviceId);
                    if (xmlDevice != null)
                    {
                        // информация о устройстве
                        XElement itemDevice = xmlDevice.Element("devicelist").Element("device");
                        String strDeviceSignalInfo = UtilsHelper.ElementValueByNameAttribute(itemDevice, "SignalInfo");
                        String strDeviceInfo = UtilsHelper.ElementValueByNameAttribute(itemDevice, "Info");
                        String strDeviceSettings = UtilsHelper.ElementValueByNameAttribute(itemDevice, "Settings");

                        // The split below uses CRLF only, so signal text with bare LF separators
                        // is converted first; text that already contains a CRLF anywhere is left
                        // alone.
                        if (strDeviceSignalInfo.IndexOf("\r\n") == -1)
                        {
                            strDeviceSignalInfo = strDeviceSignalInfo.Replace("\n", "\r\n");
                        }

                        // The stored device type is reduced by 1000 before being passed to
                        // MirevelDevices.GetDesc for its description.
                        sDevice_type = MirevelDevices.GetDesc(Convert.ToInt32(UtilsHelper.ElementValueByNameAttribute(itemDevice, "Type")) - 1000);
                        sDevice_id = UtilsHelper.ElementValueByNameAttribute(itemDevice, "Number");
                        Dictionary<string, string> dictDeviceSignal = strDeviceSignalInfo.Split(NewLine, StringSplitOptions.None).Select(value => value.Split(new[] { '=' })).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);
                        Dictionary<string, string> dictDeviceInfo_Settings_Description = strDeviceInfo.Split(NewLine,  StringSplitOptions.None).Select(value => value.Split(new[] { '=' })).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);
                        Dictionary<string, string> dictDeviceSettings_Description = strDeviceSettings.Split(NewLine, StringSplitOptions.None).Select(value => value.Split(new[] { '=' })).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

                        // State stays 0 when the value cannot be converted, since the exception is
                        // swallowed; a zero state leaves the firmware text empty.
                        int state = 0;
                        try
                        {
                            state = UtilsHelper.ElementValueByNameAttribute(itemDevice, "State").ToIntEx();
                        }
                        catch { }

                        // Firmware is packed into the low three bytes of State as major, minor and
                        // a third byte. Example: 0x010203 gives "1.2.3"; 0x010200 gives "1.2";
                        // 0x010261 has a third byte of 97, shown as the character 'a', giving
                        // "1.2.a". The top byte is ignored.
                        int one_byte = (state >> 16) & 0xFF;
                        int two_byte = (state >> 8) & 0xFF;
                        int three_byte = (state) & 0xFF;
                        if (one_byte != 0 || two_byte != 0 || three_byte != 0)
                        {
                            if (three_byte == 0)
                            {
                                sDevice_firmware = (state >> 16 & 0xff).ToString() + "." + (state >> 8 & 0xff).ToString();
                            }
                            else if (three_byte < 97)
                            {
                                sDevice_firmware = (state >> 16 & 0xff).ToString() + "." + (state >> 8 & 0xff).ToString() + "." + (state & 0xff).ToString();
                            }
                            else
                            {
                                char cLit = (char)(state & 0xff);
                                sDevice_firmware = (state >> 16 & 0xff).ToString() + "." + (state >> 8 & 0xff).ToString() + "." + cLit.ToString();
                            }
                        }

                        // MainPhone and ReservePhone come from the device Settings text and are
                        // empty when absent.
                        sDevice_phone1 = dictDeviceSettings_Description.ContainsKey("MainPhone") ? dictDeviceSettings_Description["MainPhone"] : "";
                        sDevice_phone2 = dictDeviceSettings_Description.ContainsKey("ReservePhone") ? dictDeviceSettings_Description["ReservePhone"] : "";

                        String sGsmSignalStr = dictDeviceSignal.ContainsKey("L.0.0") ? dictDeviceSignal["L.0.0"] : "";
                        String sGsmNetworkErrorStr = dictDeviceSignal.ContainsKey("L.0.1") ? dictDeviceSignal["L.0.1"] : "";

                        // The last ';'-separated field of each signal value is parsed with the
                        // invariant culture, so a decimal point is expected; a non-numeric last
                        // field throws FormatException.
                        if (sGsmSignalStr.Length > 0)
                        {
                            string[] ls0 = sGsmSignalStr.Split(';');
                            if ((ls0 != null) && (ls0.Length > 0))
                            {
                                double dGsm = Double.Parse(ls0[ls0.Length - 1], CultureInfo.InvariantCulture);
                            }
                        }

                        if (sGsmNetworkErrorStr.Length > 0)
                        {
                            string[] ls0 = sGsmNetworkErrorStr.Split(';');
                            if ((ls0 != null) && (ls0.Length > 0))
                            {
                                double dNetworkError = Double.Parse(ls0[ls0.Length - 1], CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }

                // Joins the two device phones with ", " only when both are non-empty; for example
                // "111" and "222" give "111, 222", while an empty first phone gives just the
                // second.
                string sFirstPhone = "";
                if (sFirstPhone.Length > 0) sFirstPhone += ", ";
                sFirstPhone += sDevice_phone1;
                if (sFirstPhone.Length > 0 && sDevice_phone2.Length > 0) sFirstPhone += ", ";
                sFirstPhone += sDevice_phone2;

                // Parameters are overwritten on every pass of the loop, so with several objects
                // selected they hold the last object's values while the tables hold rows from all
                // of them.
                fastReport.SetParameterValue("ObjectNumber", node.Number);
                fastReport.SetParameterValue("ObjectName", strOject_Name);
                fastReport.SetParameterValue("ObjectAddress", sObject_address);
                fastReport.SetParameterValue("ObjectPhone", sObject_phone);
                fastReport.SetParameterValue("ObjectGbr", sObject_gbr);
                fastReport.SetParameterValue("DeviceNumber", sDevice_id);
                fastReport.SetParameterValue("DeviceType", sDevice_type);
                fastReport.SetParameterValue("DevicePhoneNumber", sFirstPhone);
                fastReport.SetParameterValue("DeviceFirmware", sDevice_firmware);
                fastReport.SetParameterValue("ObjectDescription", strOject_Descr);

                ObservableCollection<ListNode> ltObjectClients = new ObservableCollection<ListNode>();
                propertyObject._serviceHelper.BuildObjectClientList(node.Id, ref ltObjectClients);

                // Unticked sections still query their lists but then drop them (a new empty list,
                // since the query may hand back the cached one). Their tables end up with no rows,
                // while the bands stay bound to them.
                if (!_fields[0].IsSelected)
                    ltObjectClients = new ObservableCollection<ListNode>();

                // Missing client settings keys default to a single space; Number and Name come
                // straight from attributes of the client element.
                foreach (ListNode itemClient in ltObjectClients)
                {
                    XElement client = itemClient.Info.Element("clientlist").Element("client");
                    Dictionary<string, string> dictClient_Settings_Description = UtilsHelper.ElementValueByNameAttribute(client, "Settings").Split(NewLine, StringSplitOptions.None).Select(value => value.Split(new[] { '=' })).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

                    string sUserWorkplace = dictClient_Settings_Description.ContainsKey("Wrk") ? dictClient_Settings_Description["Wrk"] : " ";
                    string sClient_phone1 = dictClient_Settings_Description.ContainsKey("Phone1") ? dictClient_Settings_Description["Phone1"] : " ";
                    string sClient_phone2 = dictClient_Settings_Description.ContainsKey("Phone2") ? dictClient_Settings_Description["Phone2"] : " ";
                    string sClient_address = dictClient_Settings_Description.ContainsKey("Address") ? dictClient_Settings_Description["Address"] : " ";
                    string sClient_comment = dictClient_Settings_Description.ContainsKey("Comment") ? dictClient_Settings_Description["Comment"] : " ";
                    tableClients.Rows.Add(UtilsHelper.ElementValueByNameAttribute(client, "Number"), UtilsHelper.ElementValueByNameAttribute(client, "Name"), sUserWorkplace, sClient_phone1, sClient_phone2, sClient_address, sClient_comment);
                }

                ObservableCollection<ListNode> ltObjectSensors = new ObservableCollection<ListNode>();
                propertyObject._serviceHelper.BuildObjectSensorList(node.Id, ref ltObjectSensors);

                if (!_fields[1].IsSelected)
                    ltObjectSensors = new ObservableCollection<ListNode>();

                // Sensor rows are (number, type text, sensor name in the Comment column, state
                // text); a type or state id missing from the lookup lists yields an empty string.
                foreach (ListNode itemSensor in ltObjectSensors)
                {
                    XElement sensor = itemSensor.Info.Element("sensorlist").Element("sensor");
                    Dictionary<string, string> dictSensor_Settings_Description = UtilsHelper.ElementValueByNameAttribute(sensor, "Settings").Split(NewLine, StringSplitOptions.None).Select(value => value.Split(new[] { '=' })).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

                    string sSensorWorkplace = dictSensor_Settings_Description.ContainsKey("Wrk") ? dictSensor_Settings_Description["Wrk"] : " ";
                    string sPhone1 = dictSensor_Settings_Description.ContainsKey("Phone1") ? dictSensor_Settings_Description["Phone1"] : " ";
                    string sPhone2 = dictSensor_Settings_Description.ContainsKey("Phone2") ? dictSensor_Settings_Description["Phone2"] : " ";
                    string sAddress = dictSensor_Settings_Description.ContainsKey("Address") ? dictSensor_Settings_Description["Address"] : " ";
                    string sComment = dictSensor_Settings_Description.ContainsKey("Comment") ? dictSensor_Settings_Description["Comment"] : " ";

                    int nType = (int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(sensor, "Type"));
                    int nState = (int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(sensor, "State"));

                    // FirstOrDefault returns null when no lookup entry matches, which the row
                    // below turns into empty text.
                    ListNode lnType = ltSensorTypes.Where(v => v.Id == nType).FirstOrDefault();
                    ListNode lnState = ltSensorStates.Where(v => v.Id == nState).FirstOrDefault();

                    tableSensors.Rows.Add(UtilsHelper.ElementValueByNameAttribute(sensor, "Number"), (lnType != null) ? lnType.Text : "", UtilsHelper.ElementValueByNameAttribute(sensor, "Name"), (lnState != null) ? lnState.Text : "");
                }

                ObservableCollection<ListNode> ltObjectSchedules = new ObservableCollection<ListNode>();
                propertyObject._serviceHelper.BuildObjectScheduleList(node.Id, ref ltObjectSchedules);

                if (!_fields[2].IsSelected)
                    ltObjectSchedules = new ObservableCollection<ListNode>();

                // Each schedule adds one row per day label per time item, all sharing the
                // schedule's Number, which the group header below groups on.
                foreach (ListNode itemSchedule in ltObjectSchedules)
                {
                    XElement schedule = itemSchedule.Info.Element("schedulelist").Element("schedule");
                    int nType = (int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(schedule, "Type"));
                    int nDayOfWeek = (int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(schedule, "DayOfWeek"));
                    ListNode lnType = ltScheduleTypes.Where(v => v.Id == nType).FirstOrDefault();
                    DateTime dtTime = UtilsHelper.HexStringToDateTime(UtilsHelper.ElementValueByNameAttribute(schedule, "Time"));

                    Dictionary<string, string> dictSchedule_Settings_Description = UtilsHelper.ElementValueByNameAttribute(schedule, "Settings").Split( NewLine, StringSplitOptions.None).Select(value => value.Split(new[] { '=' })).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

                    // Items is split on ';' into time entries; when the key is absent the single
                    // entry " " still produces one row per day.
                    string strSchedule_Settings_Items = dictSchedule_Settings_Description.ContainsKey("Items") ? dictSchedule_Settings_Description["Items"] : " ";
                    string[] ltStrSchedule_Settings_Items = strSchedule_Settings_Items.Split(new string[] { ";" }, StringSplitOptions.None);
                    if (ltStrSchedule_Settings_Items == null || ltStrSchedule_Settings_Items.Length == 0)
                    {
                        ltStrSchedule_Settings_Items = new string[1];
                        ltStrSchedule_Settings_Items[0] = "";
                    }

                    List<string> weeks = new List<string>();
                    // Type picks the day label: 0 working days, 1 weekend, 2 inactive, 3 a weekday
                    // bitmask, 4 day of month from Time, 5 day.month from Time. Any other type
                    // leaves the list empty, and the schedule adds no rows.
                    switch (nType)
                    {
                        case 0:
                            weeks.Add("Рабочие дни");
                            break;
                        case 1:
                            weeks.Add("Выходные дни");
                            break;
                        case 2:
                            weeks.Add("Не активно");
                            break;
                        case 3:
                            // Bit 0 is Monday up to bit 6 Sunday. Example: DayOfWeek 5 (bits 0 and
                            // 2) with Items "08:00;20:00" gives Monday and Wednesday, each with
                            // both times, so four rows.
                            int bit = 1;
                            string[] strweeks = new[] { "Понедельник", "Вторник", "Среда", "Четверг", "Пятница", "Суббота", "Воскресенье" };
                            for (int i = 0; i < 7; i++)
                            {
                                if ((nDayOfWeek & bit) != 0)
                                {
                                    weeks.Add(strweeks[i]);
                                }
                                bit <<= 1;
                            }
                            break;
                        case 4:
                            weeks.Add("Число месяца: " + dtTime.Day);
                            break;
                        case 5:
                            weeks.Add("Число: " + dtTime.Day + "." + dtTime.Month);
                            break;
                    }

                    if (weeks.Count > 0)
                    {
                        foreach (string day in weeks)
                        {
                            foreach (string itemStr in ltStrSchedule_Settings_Items)
                            {
                                // Interval takes the object's ScheduleInterval option and is the
                                // same on every row of that object.
                                tableSchedules.Rows.Add(UtilsHelper.ElementValueByNameAttribute(schedule, "Number"), UtilsHelper.ElementValueByNameAttribute(schedule, "Name"), ((lnType != null) ? lnType.Text : ""), day, itemStr, nScheduleIntervalOption);
                            }
                        }
                    }
                }

                // Plan images are read even when the sensors section is unticked, but then
                // ltObjectSensors is empty, so no icons are drawn on the plans.
                ObservableCollection<ListNode> ltObjectImages = new ObservableCollection<ListNode>();
                propertyObject._serviceHelper.BuildObjectImageList(node.Id, ref ltObjectImages);

                if (!_fields[3].IsSelected)
                    ltObjectImages.Clear();

                // Images with DataSize 0 are skipped and add no row; otherwise the hex Data
                // attribute is decoded and loaded with Image.FromStream, which throws if the bytes
                // are not a supported image.
                foreach (ListNode itemImage in ltObjectImages)
                {
                    XElement image = itemImage.Info.Element("imagelist").Element("image");
                    UInt32 nDataSize = Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(image, "DataSize"));

                    Dictionary<string, string> dictImage_Settings_Description = UtilsHelper.ElementValueByNameAttribute(image, "Settings").Split(NewLine, StringSplitOptions.None).Select(value => value.Split(new[] { '=' })).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);
                    string strImage_Settings_Objects = UtilsHelper.ElementValueByNameAttribute(image, "Objects");

                    if (nDataSize != 0)
                    {
                        System.Drawing.Image imageTmp = System.Drawing.Image.FromStream(new MemoryStream(UtilsHelper.HexStringToByteArray(UtilsHelper.ElementValueByNameAttribute(image, "Data"))));
                        // Objects is a comma-separated list of hex records, one per sensor placed
                        // on the plan; empty entries are skipped.
                        string[] ltImage_Settings_Objects = strImage_Settings_Objects.Split(new string[] { "," }, StringSplitOptions.None);
                        if (ltImage_Settings_Objects == null || ltImage_Settings_Objects.Length == 0)
                        {
                            ltImage_Settings_Objects = new string[1];
                            ltImage_Settings_Objects[0] = "";
                        }

                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(imageTmp))
                        {
                            foreach (string str in ltImage_Settings_Objects)
                            {
                                if (str.Length == 0)
                                    continue;

                                // Each record must decode to at least 30 bytes: byte 8 is the
                                // sensor number, and bytes 24-25 and 28-29 are little-endian x and
                                // y. Example: bytes 24 = 0x10 and 25 = 0x01 give x = 16 + 256 =
                                // 272.
                                byte[] letters = UtilsHelper.HexStringToByteArray(str);
                                byte bSensorId = letters[8];
                                int x = letters[24] + (letters[25] * 256);
                                int y = letters[28] + (letters[29] * 256);

                                string alarmName = "";
                                string[] iconNames = new string[] {"sensor_undefine", "sensor_area", "sensor_volume", "sensor_fire", "sensor_button",
	                                                   "sensor_tech", "sensor_fire_heat", "sensor_fire_button", "sensor_entrance", "sensor_curtain",
	                                                   "sensor_glass", "video_cam_00", "video_cam_07", "video_cam_15", "video_cam_22",
	                                                   "video_cam_30", "video_cam_37", "video_cam_45", "video_cam_52" };
                                // The icon name comes from the Type of the sensor whose number
                                // matches, indexing 19 names (0 to 18); a later sensor with the
                                // same number overrides an earlier one, and if none matches
                                // nothing is drawn.
                                foreach (ListNode itemSensor in ltObjectSensors)
                                {
                                    XElement sensor = itemSensor.Info.Element("sensorlist").Element("sensor");
                                    int nSensorType = (int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(sensor, "Type"));
                                    uint nSensorId = Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(sensor, "Number"));
                                    if (nSensorId == bSensorId)
                                        alarmName = iconNames[nSensorType];
                                }

                                if (alarmName.Length > 0)
                                {
                                    // The icon is loaded from the resources by that name, drawn
                                    // with its top-left corner at (x, y) on the plan, and disposed
                                    // right after drawing.
                                    using (System.Drawing.Icon alarmImage = (System.Drawing.Icon)FenteRo.Properties.Resources.ResourceManager.GetObject(alarmName))
                                    {
                                        g.DrawIcon(alarmImage, x, y);
                                    }
                                }
                            }
                        }

                        // The annotated plan is re-encoded as JPEG and the source image disposed;
                        // the bytes go into the Image column.
                        byte[] toByteArray;
                        using (MemoryStream ms = new MemoryStream())
                        {
                            imageTmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            toByteArray = ms.ToArray();
                        }
                        imageTmp.Dispose();

                        tableImages.Rows.Add(UtilsHelper.ElementValueByNameAttribute(image, "Number"), UtilsHelper.ElementValueByNameAttribute(image, "Name"), toByteArray);
                    }
                }
            }

            propertyObject._serviceHelper.NumOfIOErrorsReport();

            // Данные для клиентов
            fastReport.RegisterData(tableClients, "TableClient");
            // Each table is registered under its name, enabled so the report iterates it, and then
            // assigned to its band; a band missing from the lookups above throws here.
            fastReport.GetDataSource("TableClient").Enabled = true;
            dataBandClient.DataSource = fastReport.GetDataSource("TableClient");

            // Данные для сенсоров
            fastReport.RegisterData(tableSensors, "TableSensor");
            fastReport.GetDataSource("TableSensor").Enabled = true;
            dataBandSensor.DataSource = fastReport.GetDataSource("TableSensor");

            // Данные для расписаний
            fastReport.RegisterData(tableSchedules, "TableSchedule");
            fastReport.GetDataSource("TableSchedule").Enabled = true;
            dataBandSchedule.DataSource = fastReport.GetDataSource("TableSchedule");
            // Grouping on the schedule number keeps all rows of one schedule under a single
            // header.
            groupHeaderBandSchedule.Condition = "[TableSchedule.Number]";

            // Данные для графики
            fastReport.RegisterData(tableImages, "TableImage");
            fastReport.GetDataSource("TableImage").Enabled = true;
            dataBandImage.DataSource = fastReport.GetDataSource("TableImage");
            (dataBandImage.DataSource as FastReport.Data.Column).Columns[2].BindableControl = FastReport.Data.ColumnBindableControl.Picture;

            return true;
        }
    }
}
