/*
 * Builds three tabular device reports on top of ReportViewModel: per-device parameters with
 * optional threshold filters, per-object communication-channel timer settings, and signal-level
 * history or current values for one object. Each class declares its output columns in its
 * constructor and fills the DataTable in OnDoReport. Rows are added as positional object arrays,
 * so each array must follow the declared field order. Object and device data come as XML from the
 * tree nodes selected on the ReportPageViewModel and from its _serviceHelper, and each report
 * parses the free-form "Settings" text into a key/value dictionary the same way. The signal report
 * also edits the FastReport object directly, adding a chart and an object caption to the title
 * band.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Controls;
using FastReport.Export.Pdf;

using SharpLib;
using SharpUtils;
using Xceed.Wpf.Toolkit;

namespace FenteRo
{
/*
    Отчеты
*/
    public class Report_Device_Parameters : ReportViewModel
    {
        /// <summary>
        /// Declares the report's columns and its four optional filter parameters; OnDoReport relies
        /// on both lists staying in step with the row arrays and parameter keys it uses.
        /// </summary>
        public Report_Device_Parameters() : base("DeviceParameters", "Параметры устройств", false, true, false, false, true, true, "main_templ.frx", false)
            {
            // Column order here is the order of values in the row array built in OnDoReport;
            // inserting, removing or reordering a field requires the same change there.
            _fields = new ObservableCollection<ReportFieldViewModel>
                {
                    new ReportFieldViewModel(1, "Имя Устр-ва", 2.0f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(2, "№ устр-ва", 2.0f, ReportFieldViewModel.FieldType.Integer),
                    new ReportFieldViewModel(3, "Тип устр-ва", 2.0f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(4, "Имя объекта", 2.0f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(5, "Группа", 2.0f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(6, "Подгруппа", 2.2f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(7, "Телефон", 2.0f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(8, "№ объекта", 2.0f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(9, "Адрес", 2.0f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(10, "Раздел", 1.8f, ReportFieldViewModel.FieldType.Integer),
                    new ReportFieldViewModel(11, "Версия ПО", 1.8f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(12, "IMEI GSM модема", 3.8f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(13, "SIM 1", "Номер телефона", 1.5f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(14, "SIM 2", "Номер телефона", 1.5f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(15, "Запыл. камеры, %", 1.8f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(16, "Напряж. батареи, мВ", 1.8f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(17, "Уровень сигнала", 1.8f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(18, "Последн. сеанс связи", 2.5f, ReportFieldViewModel.FieldType.String)
                };

            // The first string of each parameter is the key that OnDoReport passes to
            // GetParameterValue, so renaming a key here silently disables that filter unless the
            // lookup is renamed too.
            _parameters = new ObservableCollection<ReportParameterViewModel>
                {
                    new ReportParameterViewModel("DirtyPercent", "Запыленность (%), свыше", "", "Только для устройств Livi FS GSM"),
                    new ReportParameterViewModel("BattaryVoltageMv", "Напряжение батареи (мВ), ниже", "", "Только для устройств Livi FS GSM"),
                    new ReportParameterViewModel("CSQ", "Уровень cигнала (CSQ), ниже", "", "Только для устройств Livi FS GSM"),
                    new ReportParameterViewModel("ActivityDays", "Нет связи в течении, дней", "", "Только для устройств Livi FS GSM")
                };
        }

        /// <summary>
        /// Walks every selected object node and collects its device, hierarchy, settings and health
        /// values. It adds one row per node that passes the optional thresholds, and always returns
        /// true.
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
        {
            // Each threshold starts at -1, meaning "filter off"; it stays -1 when the parameter is
            // blank or not numeric, because the parse exception is swallowed.
            int iParamDustyLevelMin = -1;
            int iParamVoltageLevelMax = -1;
            int iParamCSQLevelMax = -1;
            int iParamActivityDayMax = -1;

            // Values are parsed as double and then truncated, so "12.9" becomes 12; a user entry
            // of exactly -1 is indistinguishable from an unset filter.
            try { iParamDustyLevelMin = (int)Convert.ToDouble(GetParameterValue("DirtyPercent", "")); } catch { }
            try { iParamVoltageLevelMax = (int)Convert.ToDouble(GetParameterValue("BattaryVoltageMv", "")); } catch { }
            try { iParamCSQLevelMax = (int)Convert.ToDouble(GetParameterValue("CSQ", "")); } catch { }
            try { iParamActivityDayMax = (int)Convert.ToDouble(GetParameterValue("ActivityDays", "")); } catch { }

            ObservableCollection<TreeNode> nodeList = new ObservableCollection<TreeNode>();
            // GetSelectedObjectNodes fills nodeList through the ref argument, and the device type
            // list is built once here so the loop only searches it in memory.
            propertyObject.GetSelectedObjectNodes(null, ref nodeList);
            ObservableCollection<ListNode> nodeListDevType = new ObservableCollection<ListNode>();
            propertyObject._serviceHelper.BuildDeviceTypeList(ref nodeListDevType);

            // One timestamp is taken before the loop so every node's inactivity days are measured
            // against the same moment.
            DateTime currentTime = DateTime.Now;

            // The service calls made inside the loop sit between NumOfIOErrorsReset and
            // NumOfIOErrorsReport, so the reset must stay before the loop and the report after it.
            propertyObject._serviceHelper.NumOfIOErrorsReset();

            foreach (var nodeObj in nodeList)
            {
                // Each node's Info must contain objectlist/object; a missing element or a
                // non-numeric DeviceID or Partition throws here, and nothing in this method
                // catches it.
                XElement objInfo = nodeObj.Info.Element("objectlist").Element("object");
                // The unsigned value is cast to int, so an ID above int.MaxValue becomes negative
                // and later skips the device lookup.
                int iDeviceID = (int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(objInfo, "DeviceID"));
                int iDevicePartition = Convert.ToInt32(UtilsHelper.ElementValueByNameAttribute(objInfo, "Partition"));
                DateTime dtLastTime = UtilsHelper.HexStringToDateTime(UtilsHelper.ElementValueByNameAttribute(objInfo, "CaptureDateTime"));

                string[] separators1 = new string[]{"\r\n"};
                String strDeviceName = "";
                int iDeviceNumber = 0;
                String strDeviceType = "";
                String strAddress = "";
                String strIMEI = "";
                String strMainPhone = "";
                String strReservePhone = "";
                String strVersion = "";
                String strObjectName = "";
                String strObjectGroup = "";
                String strObjectPhone = "";

                // Settings is split into lines on CRLF and each line on '='; lines without '=' are
                // dropped, and only the text between the first and second '=' is kept, so
                // "Address=a=b" yields "a".
                var pairs1 = UtilsHelper.ElementValueByNameAttribute(objInfo, "Settings").Split(separators1, System.StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1);
                // Keys are reduced with DistinctByEx before ToDictionary, because ToDictionary
                // throws on a duplicate key.
                var objInfoSettings = pairs1.DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

                strAddress = objInfoSettings.ContainsKey("Address") ? objInfoSettings["Address"] : " ";
                strObjectPhone = objInfoSettings.ContainsKey("Phone") ? objInfoSettings["Phone"] : " ";

                // Climbs the parent chain: strObjectName ends as the topmost ancestor's text, and
                // strObjectGroup is the direct parent's text only when there are at least two
                // levels. For Root > Group > node this gives name "Root", group "Group"; for Root
                // > node it gives name "Root" and an empty group.
                if (nodeObj.Parent.Count > 0)
                {
                    strObjectName = nodeObj.Parent[0].Text;
                    TreeNode groupNode = nodeObj.Parent[0];
                    bool bFind = false;
                    while (groupNode.Parent.Count > 0)
                    {
                        strObjectName = groupNode.Parent[0].Text;
                        groupNode = groupNode.Parent[0];
                        bFind = true;
                    }
                    if (bFind)
                        strObjectGroup = nodeObj.Parent[0].Text;
                }

                // These stay 0 if GetObjectFsGsmInfo does not set them, and the zeros still go
                // through the filters and into the row.
                int iDeviceBatVoltage = 0;
                int iDeviceDirtyPercent = 0;
                int iDeviceCSQ = 0;

                // GetObjectFsGsmInfo returns battery voltage, dust percentage and signal level
                // through the three ref arguments; their order here must match that method's
                // signature.
                propertyObject.GetObjectFsGsmInfo(nodeObj.Id, ref iDeviceBatVoltage, ref iDeviceDirtyPercent, ref iDeviceCSQ);

                // TotalDays is truncated, so a last capture 3.9 days ago counts as 3. The filters
                // that follow keep a node only if dust is strictly above its threshold, voltage
                // and CSQ are strictly below theirs, and inactivity days are at least the day
                // threshold. With ActivityDays = 3, that node passes; with 4, it is dropped.
                int iDeviceActivityDay = (int)(currentTime - dtLastTime).TotalDays;

                //проверка на фильтрации в доп параметрах
                if (iParamDustyLevelMin == -1 || iParamDustyLevelMin < iDeviceDirtyPercent)
                    if (iParamVoltageLevelMax == -1 || iParamVoltageLevelMax > iDeviceBatVoltage)
                        if (iParamCSQLevelMax == -1 || iParamCSQLevelMax > iDeviceCSQ)
                            if (iParamActivityDayMax == -1 || iParamActivityDayMax <= iDeviceActivityDay)
                {
                    //если ид устройства не 0
                    if (iDeviceID > 0)
                    {
                        // Device details are fetched only for a positive ID and a non-null
                        // document; otherwise the row is still added with empty device name, type,
                        // version, IMEI and phones and a device number of 0.
                        XDocument xdocDevice = propertyObject._serviceHelper.GetXmlDevice(iDeviceID);
                        if (xdocDevice != null)
                        {
                            XElement devInfo = xdocDevice.Element("devicelist").Element("device");
                            strDeviceName = UtilsHelper.ElementValueByNameAttribute(devInfo, "Name");
                            // An unparsable Number leaves iDeviceNumber at 0 instead of aborting
                            // the report.
                            try { iDeviceNumber = ExtensionString.ToIntEx(UtilsHelper.ElementValueByNameAttribute(devInfo, "Number")); }
                            catch { }

                            strDeviceType = "";
                            ListNode nodeF = null;
                            try
                            {
                                // First() throws when no type matches or Type is not numeric; the
                                // catch leaves nodeF null, so the type column stays empty.
                                nodeF = nodeListDevType.Where(x => x.Id == Convert.ToInt32(UtilsHelper.ElementValueByNameAttribute(devInfo, "Type"))).First();
                            }
                            catch { }
                            if (nodeF != null)
                                strDeviceType = nodeF.Text;

                            String sInfo = UtilsHelper.ElementValueByNameAttribute(devInfo, "Settings");

                            // Device Settings are parsed the same way as the object's, with the
                            // same first-value-between-'=' behaviour and the same duplicate-key
                            // guard.
                            var pairs12 = sInfo.Split(separators1, System.StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1);
                            var devInfoSettings = pairs12.DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

                            strIMEI = devInfoSettings.ContainsKey("Imei") ? devInfoSettings["Imei"] : "";
                            strMainPhone = devInfoSettings.ContainsKey("MainPhone") ? devInfoSettings["MainPhone"] : "";
                            strReservePhone = devInfoSettings.ContainsKey("ReservePhone") ? devInfoSettings["ReservePhone"] : "";

                            strVersion = "";
                            int iVersion = 0;
                            // The State value packs the firmware version in its low three bytes:
                            // bits 16-23, 8-15 and 0-7.
                            try { iVersion = ExtensionString.ToIntEx(UtilsHelper.ElementValueByNameAttribute(devInfo, "State")); }
                            catch { }

                            // Worked examples: 0x010203 gives "1.2.3", 0x010200 gives "1.2", and
                            // 0x010261 gives "1.2.a", because a third byte of 0x61 or more is
                            // printed as its character. An all-zero State leaves the version
                            // empty.
                            int v1 = (iVersion >> 16) & 0xFF;
                            int v2 = (iVersion >> 8) & 0xFF;
                            int v3 = (iVersion >> 0) & 0xFF;
                            if (v1 != 0 || v2 != 0 || v3 != 0)
                            {
                                if (v3 == 0)
                                    strVersion = v1.ToString() + "." + v2.ToString();
                                else if (v3 < 0x61)
                                    strVersion = v1.ToString() + "." + v2.ToString() + "." + v3.ToString();
                                else
                                {
                                    char c = (char)v3;
                                    strVersion = v1.ToString() + "." + v2.ToString() + "." + c.ToString();
                                }
                            }
                        }
                    }

                    // Positions follow _fields: nodeObj.Text goes to the "Имя объекта" column, the
                    // topmost ancestor to "Группа" and the direct parent to "Подгруппа". The last
                    // capture time is formatted with the current culture.
                    dataTable.Rows.Add(new Object[] { 
                                        strDeviceName
                                        ,iDeviceNumber
                                        ,strDeviceType
                                        ,nodeObj.Text
                                        ,strObjectName
                                        ,strObjectGroup
                                        ,strObjectPhone
                                        ,nodeObj.Number
                                        ,strAddress
                                        ,iDevicePartition
                                        ,strVersion
                                        ,strIMEI
                                        ,strMainPhone
                                        ,strReservePhone
                                        ,iDeviceDirtyPercent.ToString()
                                        ,iDeviceBatVoltage.ToString()
                                        ,iDeviceCSQ.ToString()
                                        ,dtLastTime.ToString()
                                        });
                }
            }

            // Pairs with the NumOfIOErrorsReset call made before the loop.
            propertyObject._serviceHelper.NumOfIOErrorsReport();

            // The method returns true even when no node passed the filters and the table is empty.
            return true;
        }
    }

    /// <summary>
    /// Каналы связи
    /// </summary>
    public class Report_Device_Channels : ReportViewModel
    {
        /// <summary>
        /// Declares object-level columns for timers and channel flags; there are no filter
        /// parameters, so every selected object gets a row.
        /// </summary>
        public Report_Device_Channels() : base("DeviceChannels", "Контроль каналов связи", false, true, false, false, true, true, "main_templ.frx", false)
            {
            // Field order must match the value order in the row array of OnDoReport; the headers
            // mark which timers are shown in seconds and which in minutes.
            this._fields = new ObservableCollection<ReportFieldViewModel>
                {
                    new ReportFieldViewModel(1, "Имя объекта", 4.0f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(2, "№ объекта", 2.0f, ReportFieldViewModel.FieldType.String),
                    new ReportFieldViewModel(3, "Авария online-каналов, с", "Общие", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(4, "Возможное подавление, с", "Общие", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(5, "Потеря активности, мин", "Общие", 1.0f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(6, "Неисправность связи, мин", "Общие", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(7, "Тревога проходной зоны, с", "Общие", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(8, "Применяется", "Канал GPRS1", 1.0f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(9, "Выключение индикатора соединения, с", "Канал GPRS1", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(10, "Неисправность канала, мин", "Канал GPRS1", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(11, "Применяется", "Канал GPRS2", 1.0f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(12, "Выключение индикатора соединения, с", "Канал GPRS2", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(13, "Неисправность канала, мин", "Канал GPRS2", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(14, "Применяется", "Канал Ethernet", 1.0f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(15, "Выключение индикатора соединения, с", "Канал Ethernet", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(16, "Неисправность канала, мин", "Канал Ethernet", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(17, "Номер объекта", "Contact ID", 2.0f, ReportFieldViewModel.FieldType.String, 270),
                    new ReportFieldViewModel(18, "Номер раздела", "Contact ID", 1.0f, ReportFieldViewModel.FieldType.String, 270)
                };
        }

        /// <summary>
        /// Reads each selected object's Settings and adds one row of timer and channel values, then
        /// replaces dataTable with a copy sorted by object number.
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
        {
            // Rows go into a copy with the same schema, because dataTable is reassigned through
            // ref with the sorted result at the end.
            DataTable tb = dataTable.Copy();

            ObservableCollection<TreeNode> nodeList = new ObservableCollection<TreeNode>();
            propertyObject.GetSelectedObjectNodes(null, ref nodeList);
            foreach (var nodeObj in nodeList)
            {
                // As in the parameters report, each node's Info must contain objectlist/object, or
                // the lookup throws.
                XElement objInfoSettings = nodeObj.Info.Element("objectlist").Element("object");

                String sObjSettings = UtilsHelper.ElementValueByNameAttribute(objInfoSettings, "Settings");
                UInt32 uiObjState = Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(objInfoSettings, "State"));

                string[] separators1 = new string[]{"\r\n"};
                // Same parsing as the other reports: CRLF lines, the first '=' split, and
                // duplicate keys collapsed before ToDictionary.
                var pairs2 = sObjSettings.Split(separators1, System.StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1);
                var settingsDict = pairs2.DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

                // The "/60" columns use integer division from seconds to minutes, so 150 becomes 2
                // and 59 becomes 0. A UseChannel value of exactly 1 shows "Да", and any other
                // value shows an empty cell.
                tb.Rows.Add(new Object[] { 
                                        nodeObj.Text
                                        ,nodeObj.Number
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.1")
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.8")
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.0")/60
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.9")/60
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Tda")

                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict,"UseChannel.0") == 1 ? "Да" : ""
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.2")
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.5")/60

                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict,"UseChannel.1") == 1 ? "Да" : ""
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.3")
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.6")/60

                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict,"UseChannel.2") == 1 ? "Да" : ""
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.4")
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "Timer.7")/60

                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "ObjCidNumber")
                                        ,UtilsHelper.GetDictionaryValueAsInt(settingsDict, "ObjCidPartite")
                                        });
            }

            // "Field2" is the object-number column. When that column holds text, the order is
            // lexical, so "10" sorts before "9".
            DataView tbSort = tb.DefaultView;
            tbSort.Sort = "Field2 ASC";
            // ToTable builds a new table in the sorted order, and the caller receives it through
            // the ref parameter.
            dataTable = tbSort.ToTable();

            return true;
        }
    }

    /// <summary>
    /// Уровень приема сигнала
    /// </summary>
    public class Report_Device_Signal : ReportViewModel
    {
        /// <summary>
        /// Declares a date column and one level column for each of two networks.
        /// </summary>
        public Report_Device_Signal() : base("DeviceSignal", "Уровень приема сигнала", false, false, false, true, true, true, "main_templ.frx", false)
        {
            // Fields 2 and 3 also name the chart series, through _fields[1] and _fields[2].
            _fields = new ObservableCollection<ReportFieldViewModel>
            {
                new ReportFieldViewModel(1, "Дата/Время", 4.0f, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(2, "Сеть 1", 3.0f, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(3, "Сеть 2", 3.0f, ReportFieldViewModel.FieldType.String)
            };
        }

        /// <summary>
        /// Reports signal levels for the first selected object. For a past period it lists every
        /// measurement, adds averages and a chart. For the current period it adds one row with the
        /// latest level per network. It returns false if any signal query returns null.
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
        {
            XDocument xdocInfo = null;

            String strObjectName = "";
            String strObjectNumber = "";
            String strAddress = "";

            // A missing document or missing objectlist/object throws inside the try and is
            // swallowed, which leaves the name, number and address in the caption empty.
            XDocument objDocInfo = propertyObject.GetFirstSelectedObjectInfo();
            XElement objInfo = null;
            try
            {
                objInfo = objDocInfo.Element("objectlist").Element("object");
            }
            catch
            {
            }

            if (objInfo != null)
            {
                strObjectName = UtilsHelper.ElementValueByNameAttribute(objInfo, "Name");
                strObjectNumber = UtilsHelper.ElementValueByNameAttribute(objInfo, "Number");
                String sObjSettings = UtilsHelper.ElementValueByNameAttribute(objInfo, "Settings");
                string[] separators1 = new string[] { "\r\n" };
                // Parses the object's Settings the same way as the other reports, and only Address
                // is used here.
                var pairs2 = sObjSettings.Split(separators1, System.StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1);
                var settingsDict = pairs2.DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);
                strAddress = settingsDict.ContainsKey("Address") ? settingsDict["Address"] : " ";
            }

            // Any period type other than Current uses the history branch.
            if (propertyObject.GetReportPeriodType() != ReportPageViewModel.ReportPeriodType.Current)
            {
                // The where-string built by the page selects the measurements to list; a null
                // result aborts the report with false.
                xdocInfo = propertyObject._serviceHelper.GetDeviceSignalByFilter(propertyObject.GetDeviceSignalWhereString());
                if (xdocInfo == null)
                    return false;

                // These hold the last level seen on each network, and -1 means no reading yet.
                // Each row repeats the latest value of both networks, so readings net1=20,
                // net2=15, net1=22 give rows (20,""), (20,15), (22,15).
                int iLevelOld1 = -1;
                int iLevelOld2 = -1;

                var elements = xdocInfo.Element("testlist").Elements();

                int iLevel1Ave = 0;
                int iLevel2Ave = 0;
                float fLevel1Sum = 0;
                float fLevel2Sum = 0;

                foreach (var nodeTest in elements)
                {
                    // Only the lowest bit of ChannelNet chooses the network: even values count as
                    // network 1, odd values as network 2.
                    int iNetId = (int)Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(nodeTest, "ChannelNet")) & 0x0001;
                    float fLevel = 0;
                    // float.Parse uses the current culture; a reading that fails to parse is kept
                    // as 0 and still counts toward that network's average.
                    try { fLevel = float.Parse(UtilsHelper.ElementValueByNameAttribute(nodeTest, "InfoValue")); }
                    catch { }

                    if (iNetId == 0)
                    {
                        fLevel1Sum += fLevel;
                        iLevel1Ave++;
                        iLevelOld1 = (int)fLevel;
                    }
                    else
                    {
                        fLevel2Sum += fLevel;
                        iLevel2Ave++;
                        iLevelOld2 = (int)fLevel;
                    }

                    // The time column is produced from the hex CreateTime string by
                    // HexStringToDateTimeString.
                    dataTable.Rows.Add(new Object[] { 
                                                    UtilsHelper.HexStringToDateTimeString(UtilsHelper.ElementValueByNameAttribute(nodeTest, "CreateTime")),
                                                    iLevelOld1 < 0 ? "":iLevelOld1.ToString(),
                                                    iLevelOld2 < 0 ? "":iLevelOld2.ToString()
                                                    });
                }

                // The chart data is copied and registered before the blank and average rows are
                // added, so those two rows do not appear on the chart.
                DataTable tableFilter = dataTable.Copy();

                fastReport.RegisterData(tableFilter, "ChartTable");

                // The blank row separates the measurement rows from the average row.
                dataTable.Rows.Add(new Object[] { " ", " ", " " });

                // The averages are sum divided by count; with no readings for a network the sum
                // stays 0, so its average prints "0". The later Int32 cast truncates, so 20.9
                // prints as 20.
                if (iLevel1Ave > 0)
                    fLevel1Sum /= iLevel1Ave;
                if (iLevel2Ave > 0)
                    fLevel2Sum /= iLevel2Ave;
                dataTable.Rows.Add(new Object[] { "Среднее значение", ((Int32)fLevel1Sum).ToString(), ((Int32)fLevel2Sum).ToString() });

                // The report must contain a title band named ReportTitle1; otherwise reportTitle
                // is null and AddChild throws.
                FastReport.ReportTitleBand reportTitle = fastReport.FindObject("ReportTitle1") as FastReport.ReportTitleBand;

                // The chart is built in code and bound to the "ChartTable" data source registered
                // above, so it must be created after RegisterData.
                FastReport.MSChart.MSChartObject msChartObject = new FastReport.MSChart.MSChartObject();
                msChartObject.Name = "MSChart1";
                msChartObject.Chart.Titles.Clear();
                msChartObject.Chart.Titles.Add(new System.Windows.Forms.DataVisualization.Charting.Title("График уровня приема сигнала по устройству", System.Windows.Forms.DataVisualization.Charting.Docking.Top,
                        new System.Drawing.Font("Arial", 14, System.Drawing.FontStyle.Bold), Color.Black));

                msChartObject.DataSource = fastReport.GetDataSource("ChartTable");
                reportTitle.AddChild(msChartObject);
                msChartObject.Parent = reportTitle;
                // The chart is placed 12 cm from the left and 4 cm from the top, 12 cm wide and 10
                // cm high, directly under the caption box.
                msChartObject.Bounds = new RectangleF(FastReport.Utils.Units.Centimeters * 12, FastReport.Utils.Units.Centimeters * 4, 
                    FastReport.Utils.Units.Centimeters * 12, FastReport.Utils.Units.Centimeters * 10);
                msChartObject.Visible = true;

                // Both line series use the time text as X and take Y from the network 1 and
                // network 2 columns of ChartTable.
                var series1 = msChartObject.AddSeries(System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line);
                series1.XValue = "[ChartTable.Field1]";
                series1.YValue1 = "[ChartTable.Field2]";
                series1.SeriesSettings.Name = _fields[1].Name;

                var series2 = msChartObject.AddSeries(System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line);
                series2.XValue = "[ChartTable.Field1]";
                series2.YValue1 = "[ChartTable.Field3]";
                series2.SeriesSettings.Name = _fields[2].Name;

                // The caption box sits 12 cm from the left and 1 cm from the top, 12 by 3 cm, and
                // lists the object's name, number and address on three lines.
                FastReport.TextObject tObject = new FastReport.TextObject();
                tObject.Parent = reportTitle;
                tObject.Text = "Объект: " + strObjectName + "\r\nНомер объекта: " + strObjectNumber + "\r\nАдрес: " + strAddress;
                tObject.Bounds = new RectangleF(FastReport.Utils.Units.Centimeters * 12, FastReport.Utils.Units.Centimeters * 1, 
                    FastReport.Utils.Units.Centimeters * 12, FastReport.Utils.Units.Centimeters * 3);
                tObject.Visible = true;
                tObject.Font = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);
                tObject.HorzAlign = FastReport.HorzAlign.Center;
                tObject.VertAlign = FastReport.VertAlign.Center;
                reportTitle.AddChild(tObject);

            }
            else //текущий
            {
                // If a query returns no readings, its level stays -1 and the cell is left empty.
                int iLevelReport1 = -1;
                int iLevelReport2 = -1;

                //отдельными запросами инфо по двум источникам
                xdocInfo = propertyObject._serviceHelper.GetDeviceSignalByFilter(propertyObject.GetDeviceCurrentSignalWhereString(0));
                // Each network is queried separately with index 0 or 1; if either query returns
                // null, the report stops with false.
                if (xdocInfo == null) return false;
                // When several readings come back, each one overwrites the previous, so the last
                // parsable element wins.
                foreach (var nodeTest in xdocInfo.Element("testlist").Elements())
                    try { iLevelReport1 = (int)float.Parse(UtilsHelper.ElementValueByNameAttribute(nodeTest, "InfoValue")); }
                    catch { }

                xdocInfo = propertyObject._serviceHelper.GetDeviceSignalByFilter(propertyObject.GetDeviceCurrentSignalWhereString(1));
                if (xdocInfo == null) return false;
                foreach (var nodeTest in xdocInfo.Element("testlist").Elements())
                    try { iLevelReport2 = (int)float.Parse(UtilsHelper.ElementValueByNameAttribute(nodeTest, "InfoValue")); }
                    catch { }

                // The single row is stamped with the period start time rather than the measurement
                // times.
                dataTable.Rows.Add(new Object[] { 
                                                propertyObject.GetStartTime().ToString("dd.MM.yyyy HH:mm:ss"),
                                                iLevelReport1 < 0 ? "" : iLevelReport1.ToString(),
                                                iLevelReport2 < 0 ? "" : iLevelReport2.ToString()
                                                });

                // The current branch adds only the caption box and no chart; it has the same
                // ReportTitle1 requirement as the history branch.
                FastReport.ReportTitleBand reportTitle = fastReport.FindObject("ReportTitle1") as FastReport.ReportTitleBand;
                FastReport.TextObject tObject = new FastReport.TextObject();
                tObject.Parent = reportTitle;
                tObject.Text = "Объект: " + strObjectName + "\r\nНомер объекта: " + strObjectNumber + "\r\nАдрес: " + strAddress;
                tObject.Bounds = new RectangleF(FastReport.Utils.Units.Centimeters * 12, FastReport.Utils.Units.Centimeters * 1, 
                    FastReport.Utils.Units.Centimeters * 12, FastReport.Utils.Units.Centimeters * 3);
                tObject.Visible = true;
                tObject.Font = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);
                tObject.HorzAlign = FastReport.HorzAlign.Center;
                tObject.VertAlign = FastReport.VertAlign.Center;
                reportTitle.AddChild(tObject);
            }

            return true;
        }

    }
}
