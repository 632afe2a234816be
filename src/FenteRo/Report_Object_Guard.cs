/*
 * Fills the guard-state report in one of two ways: for a past period it adds one row per guard
 * event read from the service helper's event stream, and for the current period one row per
 * selected object, decided by a bit of its State. Both paths take the address from the object's
 * CRLF key=value Settings text, and search the object's client list for the employee when no name
 * is carried in the event or settings. _events entries 0 and 1 act as the armed and disarmed
 * filters.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using Mirevel.Pcn;
using SharpLib;
using SharpUtils;

namespace FenteRo
{
	public class Report_Object_Guard : ReportViewModel
	{
		public Report_Object_Guard() : base("ObjectGuard", "Состояние охраны объектов", true, true, false, true, true, true, "main_templ.frx")
		{
			_fields = new ObservableCollection<ReportFieldViewModel>()
			{
				new ReportFieldViewModel(1, "Дата/Время", 4, ReportFieldViewModel.FieldType.DateTime),
				new ReportFieldViewModel(2, "Состояние охраны", 4, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(3, "№ объекта", 3, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(4, "Имя объекта", 5, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(5, "Адрес", 5, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(6, "Сотрудник", 5, ReportFieldViewModel.FieldType.String)
			};

			// OnDoReport reads the two filters by position, index 0 armed and index 1 disarmed, so
			// the order of these Add calls matters.
			_events.Clear();
			_events.Add(new ReportEventViewModel(1, "На охране"));
			_events.Add(new ReportEventViewModel(2, "Снят с охраны"));
		}

		public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
		{
			if (propertyObject.GetReportPeriodType() != ReportPageViewModel.ReportPeriodType.Current)
			{
				// The where-clause from GetWhereString is extended with the event restrictions and
				// ordered by object and creation time, so rows come out grouped by object.
				var stream = propertyObject._serviceHelper.GetEventsByFilter(propertyObject.GetWhereString(true, false, false, "") + " AND object_id > 0 AND event_type=3 AND event_subtype IN (13,14,25,31) ORDER BY object_id, event_create_time");
				if (stream == null)
					return false;

				var item = new AlmeviaDataEvent();
				int nLastSelectIndex = -1;

				propertyObject._serviceHelper.NumOfIOErrorsReset();
				while (item.LoadFromStream(stream))
				{
					string eventName = "";
					int nObjectID = item.ObjectId;
					int DeviceNumber = item.DeviceNumber;
					int SensorNumber = item.SensorNumber;
					int nDataLength = item.Data.Length;
					string eventData = "";
					if (nDataLength > 0)
					{
						eventData = item.GetEventDataAsString();
					}
					string szObjectNumber = propertyObject.GetObjectNumberByID(nObjectID);
					int nSubTyp = item.SubTyp;
					DateTime nCreateTime = item.CreateDateTime;
					int nKeyNumber = item.KeyNumber;

					XElement objectInfoXml = null;
					try
					{
						// Any failure reading the description, including a missing objectlist or
						// object element, leaves objectInfoXml null, and the event is then skipped
						// without a row.
						objectInfoXml = propertyObject.GetObjectXmlByID(nObjectID).Element("objectlist").Element("object");
					}catch(System.Exception)
					{

					}
					if (objectInfoXml == null)
						continue;

					string settings = objectInfoXml.ElementValueByNameAttribute("Settings");
					string objectName = propertyObject.GetObjectNameByID(nObjectID);
					

					// Settings lines without '=' are dropped, duplicate keys are reduced by
					// DistinctByEx so ToDictionary does not meet them twice, and only the text
					// between the first and second '=' becomes the value, so 'Address=a=b' gives
					// 'a'.
					var dictSettings = settings.Split(new string[] { "\r\n" }, StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);
					string Address = dictSettings.ContainsKey("Address") ? dictSettings["Address"] : " ";


					string employee = "";
					// Text carried in the event wins; otherwise the event's key number is matched
					// against the Id of the object's client list, and the employee stays empty if
					// nothing matches.
					if (eventData.Length > 0)
					{
						employee = eventData;
					}
					else
					{
						ObservableCollection<ListNode> Nodes = new ObservableCollection<ListNode>();
						propertyObject._serviceHelper.BuildObjectClientList(nObjectID, ref Nodes);
						var EmployeeReference = Nodes.Where(x => x.Id == nKeyNumber).FirstOrDefault();
						if (EmployeeReference != null)
						{
							employee = EmployeeReference.Text;
						}
					}

					switch (nSubTyp)
					{
						// Both armed subtypes share the armed filter, and continue skips the event
						// when it is unchecked. A subtype matching none of the four cases still
						// adds a row, with an empty event name.
						case (int)EventSubTyp.GUARD_ARMED:
						case (int)EventSubTyp.GUARD_PART_ARMED:
							if (!_events[0].IsSelected)
								continue;
							eventName = "На охране";
							break;

						case (int)EventSubTyp.GUARD_DISARMED:
						case (int)EventSubTyp.INTERRUPT_ARM:
							if (!_events[1].IsSelected)
								continue;
							eventName = "Снят с охраны";
							break;
					}
					dataTable.Rows.Add(new object[] { item.CreateDateTime, eventName, nObjectID != nLastSelectIndex ? szObjectNumber : "", nObjectID != nLastSelectIndex ? objectName : "", nObjectID != nLastSelectIndex ? Address : "", employee });
				}
				propertyObject._serviceHelper.NumOfIOErrorsReport();

			}
			else
			{
				// Copy takes the columns and any existing rows; the new rows go into the copy,
				// which is later sorted and handed back through the ref parameter.
				var dataTableTemp = dataTable.Copy();

				ObservableCollection<TreeNode> Nodes = new ObservableCollection<TreeNode>();
				propertyObject.UpdateObjectTree();
				propertyObject.GetSelectedObjectNodes(null, ref Nodes);


				propertyObject._serviceHelper.NumOfIOErrorsReset();
				foreach (var item in Nodes)
				{
					XElement info = item.Info.Element("objectlist").Element("object");
					string strSettings = info.ElementValueByNameAttribute("Settings");
					// State and Key are parsed as unsigned and cast to int, so a value above
					// int.MaxValue wraps negative but keeps its bits for the mask test below.
					int nState = (int)Convert.ToUInt32(info.ElementValueByNameAttribute("State"));
					int nKeyNumber = (int)Convert.ToUInt32(info.ElementValueByNameAttribute("Key"));
					
					var strSettingsValues = strSettings.Split(new string[] { "\r\n" }, StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);
					
					// The settings 'who' entry takes precedence; only when it is absent or empty
					// is the client list searched by Key.
					string employee = strSettingsValues.ContainsKey("who") ? strSettingsValues["who"] : "";

					if (employee.Length == 0)
					{
						ObservableCollection<ListNode> EmployeeNodes = new ObservableCollection<ListNode>();
						propertyObject._serviceHelper.BuildObjectClientList(item.Id, ref EmployeeNodes);
						var EmployeeReference = EmployeeNodes.Where(x => x.Id == nKeyNumber).FirstOrDefault();
						if (EmployeeReference != null)
						{
							employee = EmployeeReference.Text;
						}
					}

					// A set 0x00010000 bit gives 'На охране' and a clear one 'Снят с охраны'; the
					// matching filter decides whether the object is listed.
					var bGuardMode = ((nState & 0x00010000) != 0);

					if (bGuardMode)
					{
						if (!this._events[0].IsSelected)
							continue;
					}
					else
					{
						if (!this._events[1].IsSelected)
							continue;
					}
					
					dataTableTemp.Rows.Add(new object[] { info.ElementValueByNameAttribute("CaptureDateTime").HexStringToDateTime(), bGuardMode ? "На охране" : "Снят с охраны", item.Number, item.Text, strSettingsValues.ContainsKey("Address") ? strSettingsValues["Address"] : " ", employee });
				}

				propertyObject._serviceHelper.NumOfIOErrorsReport();

				// Sorting the view on Field3 ascending and materialising it with ToTable replaces
				// dataTable, which is why it is passed by ref.
				DataView view = dataTableTemp.DefaultView;
				view.Sort = "Field3 ASC";
				dataTable = view.ToTable();
			}
			return true;
		}
	}
}
