/*
 * Produces one row per selected object with its type name, group code, name, number, external
 * number, GBR value, address, phone and two signal levels. Object values come from the node's Info
 * XML and its CRLF key=value Settings text; signal levels come from a separate device description
 * fetched by the object's DeviceID.
 */
using System;
using System.Data;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;
using SharpLib;
using SharpUtils;

namespace FenteRo
{
	public class Report_Object_Parameters : ReportViewModel
	{
		public Report_Object_Parameters() : base("ObjectParameters", "Параметры объектов", false, true, false, false, true, true, "main_templ.frx")
		{
			_fields = new ObservableCollection<ReportFieldViewModel>()
			{
				new ReportFieldViewModel(1, "Тип объекта", 3, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(2, "№ группы", 2, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(3, "Имя объекта", 4, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(4, "№ объекта", 2, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(5, "Внешн. № объекта", 2, ReportFieldViewModel.FieldType.Integer),
				new ReportFieldViewModel(6, "Опер. группа", 3, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(7, "Адрес", 3, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(8, "Телефон", 3, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(9, "SIM 1", "Уровень приема", 2, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(10, "SIM 2", "Уровень приема", 2, ReportFieldViewModel.FieldType.String)
			};
		}

		public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
		{
			string[] separator = { "\r\n" };

			ObservableCollection<TreeNode> Nodes = new ObservableCollection<TreeNode>();
			propertyObject.GetSelectedObjectNodes(null, ref Nodes);

			// This reset and NumOfIOErrorsReport after the loop bracket the per-object device and
			// description lookups.
			propertyObject._serviceHelper.NumOfIOErrorsReset();
			foreach (var item in Nodes)
			{
				XElement info = item.Info.Element("objectlist").Element("object");
				string strSettings = info.ElementValueByNameAttribute("Settings");
				var nState = Convert.ToUInt32(info.ElementValueByNameAttribute("State"));
				int nDeviceID = (int)Convert.ToUInt32(info.ElementValueByNameAttribute("DeviceID"));
				
				var strSettingsValues = strSettings.Split(separator, StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

				int nSignalLevelPrim = 0, nSignalLevelSec = 0;
				// Without a positive DeviceID, or when GetXmlDevice returns null, both signal
				// levels stay 0.
				if (nDeviceID > 0)
				{
					XDocument deviceXml = propertyObject._serviceHelper.GetXmlDevice(nDeviceID);
					if (deviceXml != null)
					{
						string szDeviceSignalInfo = deviceXml.Element("devicelist").Element("device").ElementValueByNameAttribute("SignalInfo");
						// SignalInfo that has only LF line breaks is converted to CRLF so the
						// shared CRLF separator still splits it into one entry per line.
						if (szDeviceSignalInfo.IndexOf("\r\n") == -1)
						{
							szDeviceSignalInfo = szDeviceSignalInfo.Replace("\n", "\r\n");
						}

						Dictionary<string, string> DeviceSignalInfo = szDeviceSignalInfo.Split(separator, StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

						// Entries L.0.0 and L.0.1 feed the SIM 1 and SIM 2 columns; a missing
						// entry leaves its level at 0.
						var szPrim = DeviceSignalInfo.ContainsKey("L.0.0") ? DeviceSignalInfo["L.0.0"] : "";
						var szSec = DeviceSignalInfo.ContainsKey("L.0.1") ? DeviceSignalInfo["L.0.1"] : "";

						if (szPrim.Length > 0)
						{
							var strPrimValues = szPrim.Split(';');
							if (strPrimValues.Length > 0)
							{
								// Only the last ';'-separated part is parsed, with invariant
								// culture so '.' is the decimal point, then truncated toward zero:
								// 'x;y;-71.8' gives -71.
								nSignalLevelPrim = (int)double.Parse(strPrimValues[strPrimValues.Length-1], CultureInfo.InvariantCulture);
							}
						}

						if (szSec.Length > 0)
						{
							var strSecValues = szSec.Split(';');
							if (strSecValues.Length > 0)
							{
								nSignalLevelSec = (int)double.Parse(strSecValues[strSecValues.Length - 1], CultureInfo.InvariantCulture);
							}
						}
					}
				}
				
				int nExternalNumber = 0;
				try
				{
					// Any failure in ToIntEx is swallowed and the column keeps 0.
					nExternalNumber = info.ElementValueByNameAttribute("ExternalNumber").ToIntEx();
				}
				catch
				{ }

				// The ten values follow the ten fields of the constructor in order; Type goes
				// through GetObjectTypeName, Group through GetObjectGroupCodeByID, and a missing
				// Address or Phone becomes a single space.
				dataTable.Rows.Add(new object[] { propertyObject.GetObjectTypeName((int)Convert.ToUInt32(info.ElementValueByNameAttribute("Type"))), propertyObject.GetObjectGroupCodeByID(Convert.ToInt32(info.ElementValueByNameAttribute("Group"))), item.Text, item.Number, nExternalNumber, info.ElementValueByNameAttribute("GBR"), strSettingsValues.ContainsKey("Address") ? strSettingsValues["Address"] : " ", strSettingsValues.ContainsKey("Phone") ? strSettingsValues["Phone"] : " ", nSignalLevelPrim, nSignalLevelSec });
			}
			propertyObject._serviceHelper.NumOfIOErrorsReport();
			return true;
		}
	}
}
