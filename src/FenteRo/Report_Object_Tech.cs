/*
 * Builds the technical-state report in one of two ways. For a past period it walks the event
 * history ordered by object and time and turns activation and maintenance events into intervals:
 * each change of mode closes the previous interval with a start and end time, and an interval
 * still open when the object changes or the stream ends is written with a blank end. For the
 * current period it decodes flag bits of each selected object's State into one descriptive text
 * per object. The eighteen entries of _events are the filters, read by position through the paired
 * Is...EnableEvent methods.
 */
using System;
using System.Data;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using Mirevel.Pcn;
using SharpUtils;
using System.Linq;
using SharpLib;

namespace FenteRo
{
	public class Report_Object_Tech : ReportViewModel
	{
		public Report_Object_Tech() : base("ObjectTech", "Тех. состояние", true, true, false, true, true, true, "main_templ.frx")
		{
			_fields = new ObservableCollection<ReportFieldViewModel>()
			{
				new ReportFieldViewModel(1, "Тип объекта", 3, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(2, "Имя объекта", 4, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(3, "№ объекта", 2, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(4, "Адрес", 5, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(5, "Состояние", 5, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(6, "Дата/Время начала", 4, ReportFieldViewModel.FieldType.String),
				new ReportFieldViewModel(7, "Дата/Время окончания", 4, ReportFieldViewModel.FieldType.String)
			};

			// The Add order fixes the indexes the Is...EnableEvent methods read: each pair has its
			// 'on' state at 2k and its 'off' state at 2k+1, so inserting or reordering entries
			// shifts every filter.
			_events.Clear();
			_events.Add(new ReportEventViewModel(1, "Активирован"));
			_events.Add(new ReportEventViewModel(2, "Деактивирован"));
			_events.Add(new ReportEventViewModel(3, "На техобслуживании"));
			_events.Add(new ReportEventViewModel(4, "Снят с техобслуживания"));
			_events.Add(new ReportEventViewModel(5, "На связи"));
			_events.Add(new ReportEventViewModel(6, "Не на связи"));
			_events.Add(new ReportEventViewModel(7, "Нарушение расписания"));
			_events.Add(new ReportEventViewModel(8, "Нет нарушения расписания"));
			_events.Add(new ReportEventViewModel(9, "Подавление сигнала"));
			_events.Add(new ReportEventViewModel(10, "Нет подавления сигнала"));
			_events.Add(new ReportEventViewModel(11, "Тампер - Авария"));
			_events.Add(new ReportEventViewModel(12, "Тампер - Норма"));
			_events.Add(new ReportEventViewModel(13, "Авария 220В"));
			_events.Add(new ReportEventViewModel(14, "Норма 220В"));
			_events.Add(new ReportEventViewModel(15, "Авария АКБ"));
			_events.Add(new ReportEventViewModel(16, "Норма АКБ"));
			_events.Add(new ReportEventViewModel(17, "Авария RS485"));
			_events.Add(new ReportEventViewModel(18, "Норма RS485"));
		}

		/// <summary>
		/// Mode 1 checks _events[0] and mode 0 checks _events[1]; any other mode, such as -1,
		/// returns true. The eight methods below follow the same pattern on the next pairs of
		/// indexes.
		/// </summary>
		public bool IsActivationEnableEvent(int nActivationMode)
		{
			if(nActivationMode == 1 && !this._events[0].IsSelected)
				return false;
			if (nActivationMode == 0 && !this._events[1].IsSelected)
				return false;

			return true;
		}

		public bool IsTechEnableEvent(int nTechMode)
		{
			if (nTechMode == 1 && !this._events[2].IsSelected)
				return false;
			if (nTechMode == 0 && !this._events[3].IsSelected)
				return false;

			return true;
		}

		public bool IsConnectEnableEvent(int nConnectMode)
		{
			if (nConnectMode == 1 && !this._events[4].IsSelected)
				return false;
			if (nConnectMode == 0 && !this._events[5].IsSelected)
				return false;

			return true;
		}

		public bool IsScheduleAlarmEnableEvent(int nMode)
		{
			if (nMode == 1 && !this._events[6].IsSelected)
				return false;
			if (nMode == 0 && !this._events[7].IsSelected)
				return false;

			return true;
		}

		public bool IsSuppressionAlarmEnableEvent(int nMode)
		{
			if (nMode == 1 && !this._events[8].IsSelected)
				return false;
			if (nMode == 0 && !this._events[9].IsSelected)
				return false;

			return true;
		}

		public bool IsTamperAlarmEnableEvent(int nMode)
		{
			if (nMode == 1 && !this._events[10].IsSelected)
				return false;
			if (nMode == 0 && !this._events[11].IsSelected)
				return false;

			return true;
		}

		public bool Is220AlarmEnableEvent(int nMode)
		{
			if (nMode == 1 && !this._events[12].IsSelected)
				return false;
			if (nMode == 0 && !this._events[13].IsSelected)
				return false;

			return true;
		}

		public bool IsAKBAlarmEnableEvent(int nMode)
		{
			if (nMode == 1 && !this._events[14].IsSelected)
				return false;
			if (nMode == 0 && !this._events[15].IsSelected)
				return false;

			return true;
		}

		public bool Is485AlarmEnableEvent(int nMode)
		{
			if (nMode == 1 && !this._events[16].IsSelected)
				return false;
			if (nMode == 0 && !this._events[17].IsSelected)
				return false;

			return true;
		}

		public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
		{
			if (propertyObject.GetReportPeriodType() != ReportPageViewModel.ReportPeriodType.Current)
			{
				// Events are grouped by object_id and time-ordered within each object; the
				// interval tracking below relies on this, treating a change of object_id as the
				// end of that object's events.
				var stream = propertyObject._serviceHelper.GetEventsByFilter(propertyObject.GetWhereString(true, false, false, "") + " AND event_type=2 AND event_subtype IN (23,24,34,35) ORDER BY object_id, event_time");
				if (stream == null)
					return false;

				var item = new AlmeviaDataEvent();
				// These dates are placeholders: the first event of each mode moves the tracked
				// mode off -1 and sets its start date before any interval using it is written.
				DateTime ActivationStartDate = new DateTime(2000, 1, 1, 0, 0, 0);
				DateTime TechStartDate = new DateTime(2000, 1, 1, 0, 0, 0);

				// -1 means no activation or maintenance event has been seen yet for the current
				// object; such a mode is never written as a row.
				int nActivationMode = -1;
				int nTechMode = -1;
				int nLastObjectId = -1;
				XDocument Xml = null;
				// Type, Name and Address describe the object whose intervals are pending and are
				// replaced only after those intervals are written.
				string Type="", Name="", Address="";

				while (item.LoadFromStream(stream))
				{
					int nObjectID = item.ObjectId;
					int DeviceNumber = item.DeviceNumber;
					int nObjectNumber = item.ObjectNumber;
					int SensorNumber = item.SensorNumber;
					int nSubTyp = item.SubTyp;
					DateTime nEndDate = item.CreateDateTime;
					if (nObjectNumber < 0) nObjectNumber = 0;

					// On a new object the previous object's open intervals are written first, with
					// a blank end, while Type, Name and Address still hold its values; only then
					// is the new description loaded and both modes reset.
					if (nObjectID != nLastObjectId)
					{
						if (nActivationMode != -1 && this.IsActivationEnableEvent(nActivationMode))
						{
							// The number is looked up by nLastObjectId, the object the pending
							// interval belongs to.
							dataTable.Rows.Add(new object[] { Type, Name, propertyObject.GetObjectNumberByID(nLastObjectId), Address, nActivationMode == 0 ? "Деактивирован" : "Активирован", ActivationStartDate.ToString("dd.MM.yyyy HH:mm:ss"), " " });
						}
						if (nTechMode != -1 && this.IsTechEnableEvent(nTechMode))
						{
							dataTable.Rows.Add(new object[] { Type, Name, propertyObject.GetObjectNumberByID(nLastObjectId), Address, nTechMode == 0 ? "Снят с техобслуживания" : "На техобслуживании", TechStartDate.ToString("dd.MM.yyyy HH:mm:ss"), " " });
						}

						Xml = propertyObject.GetObjectXmlByID(nObjectID);
						// If Xml is null, Type, Name and Address are left blank, as when the
						// description cannot be read.
						if (Xml != null)
						{
							try
							{
								XElement info = Xml.Element("objectlist").Element("object");
								string strSettings = info.ElementValueByNameAttribute("Settings");
								var strSettingsValues = strSettings.Split(new string[] { "\r\n" }, StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);


								Type = propertyObject.GetObjectTypeName((int)Convert.ToUInt32(info.ElementValueByNameAttribute("Type")));
								Name = info.ElementValueByNameAttribute("Name");
								Address = strSettingsValues.ContainsKey("Address") ? strSettingsValues["Address"] : " ";
							}
							catch
							{
								// Any failure reading the description leaves single spaces in all
								// three columns.
								Type = " ";
								Name = " ";
								Address = " ";
							}
						}
						else
						{
							Type = " ";
							Name = " ";
							Address = " ";
						}

						nActivationMode = -1;
						nTechMode = -1;
						nLastObjectId = nObjectID;
					}

					int activationMode = -1;
					int techMode = -1;
					// Each event sets at most one of the two modes; subtypes outside the four
					// cases leave both at -1 and change nothing.
					switch (nSubTyp)
					{
						case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_SetTechMode:
							techMode = 1;
							break;
						case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ResetTechMode:
							techMode = 0;
							break;
						case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ObjectDeactivated:
							activationMode = 0;
							break;
						case AlmeviaEventSubtypeEnum.EST_ALMEVIA_OBJ_TREE_EVENT_ObjectActivated:
							activationMode = 1;
							break;
					}


					if (activationMode != -1)
					{
						// A repeated mode extends the current interval; only a change writes the
						// old interval and starts a new one at this event's time. Example:
						// activated 10:00, deactivated 12:00, activated 15:00 gives 'Активирован'
						// 10:00–12:00 and 'Деактивирован' 12:00–15:00, with the 15:00 activation
						// written open-ended later.
						if (nActivationMode != activationMode)
						{
							if (nActivationMode != -1 && this.IsActivationEnableEvent(nActivationMode))
							{
								dataTable.Rows.Add(new object[] { Type, Name, propertyObject.GetObjectNumberByID(nLastObjectId), Address, nActivationMode == 0 ? "Деактивирован" : "Активирован", ActivationStartDate.ToString("dd.MM.yyyy HH:mm:ss"), nEndDate.ToString("dd.MM.yyyy HH:mm:ss") });
							}
							ActivationStartDate = nEndDate;
						}
						nActivationMode = activationMode;
					}

					// Maintenance is tracked independently of activation, with its own start date,
					// so intervals of both kinds can overlap for one object.
					if (techMode != -1)
					{
						if (nTechMode != techMode)
						{
							if (nTechMode != -1 && this.IsTechEnableEvent(nTechMode))
							{
								dataTable.Rows.Add(new object[] { Type, Name, propertyObject.GetObjectNumberByID(nLastObjectId), Address, nTechMode == 0 ? "Снят с техобслуживания" : "На техобслуживании", TechStartDate.ToString("dd.MM.yyyy HH:mm:ss"), nEndDate.ToString("dd.MM.yyyy HH:mm:ss") });
							}
							TechStartDate = nEndDate;
						}
						nTechMode = techMode;
					}
				}
					// After the stream ends the last object's open intervals are written with a
					// blank end; with no events at all both modes are -1 and nothing is added.
					if (nActivationMode != -1 && this.IsActivationEnableEvent(nActivationMode))
					{
						dataTable.Rows.Add(new object[] { Type, Name, propertyObject.GetObjectNumberByID(nLastObjectId), Address, nActivationMode == 0 ? "Деактивирован" : "Активирован", ActivationStartDate.ToString("dd.MM.yyyy HH:mm:ss"), " " });
					}
					if (nTechMode != -1 && this.IsTechEnableEvent(nTechMode))
					{
						dataTable.Rows.Add(new object[] { Type, Name, propertyObject.GetObjectNumberByID(nLastObjectId), Address, nTechMode == 0 ? "Снят с техобслуживания" : "На техобслуживании", TechStartDate.ToString("dd.MM.yyyy HH:mm:ss"), " " });
					}
			}
			else
			{
				ObservableCollection<TreeNode> Nodes = new ObservableCollection<TreeNode>();
				propertyObject.UpdateObjectTree();
				propertyObject.GetSelectedObjectNodes(null, ref Nodes);

				foreach (var item in Nodes)
				{
					XElement info = item.Info.Element("objectlist").Element("object");
					string strSettings = info.ElementValueByNameAttribute("Settings");
					var nState = Convert.ToUInt32(info.ElementValueByNameAttribute("State"));

					var strSettingsValues = strSettings.Split(new string[] { "\r\n" }, StringSplitOptions.None).Select(value => value.Split('=')).Where(v => v.Length > 1).DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

					int nExternalNumber = 0;
					try
					{
						nExternalNumber = item.Number.ToIntEx();
					}
					catch
					{ }

					// Activation is inverted: a clear 0x20000000 bit gives 1. The other flags are
					// 1 when their bit is set; connection uses a three-bit mask, so any bit of
					// 0x07000000 counts.
					var nActivationMode = ((nState & 0x20000000) == 0) ? 1 : 0;
					var nTechMode    = ((nState & 0x80000000) != 0) ? 1 : 0;
					var nConnectMode = ((nState & 0x07000000) != 0) ? 1 : 0 ;
					var nScheduleAlarmMode = ((nState & 0x00040000) != 0) ? 1 : 0;
					var nSuppressionAlarmMode = ((nState & 0x00008000) != 0) ? 1 : 0;
					var nTamperAlarmMode = ((nState & 0x00000800) != 0) ? 1 : 0;
					var nSigneq220AlarmMode = ((nState & 0x00000200) != 0) ? 1 : 0;
					var nSigneqAKBAlarmMode = ((nState & 0x00000100) != 0) ? 1 : 0;
					var nSigneq485AlarmMode = ((nState & 0x00000400) != 0) ? 1 : 0;

					// The object is listed when, in at least one of the nine categories, the
					// filter for its current mode is checked; it is dropped only if every such
					// filter is unchecked.
					if (this.IsActivationEnableEvent(nActivationMode) ||
				        this.IsTechEnableEvent(nTechMode) ||
						this.IsConnectEnableEvent(nConnectMode) ||
						this.IsScheduleAlarmEnableEvent(nScheduleAlarmMode) ||
						this.IsSuppressionAlarmEnableEvent(nSuppressionAlarmMode) ||
						this.IsTamperAlarmEnableEvent(nTamperAlarmMode) || 
						this.Is220AlarmEnableEvent(nSigneq220AlarmMode) || 
						this.IsAKBAlarmEnableEvent(nSigneqAKBAlarmMode) ||
						this.Is485AlarmEnableEvent(nSigneq485AlarmMode)
						)
					{
						string szState = "";
						// Deactivation outranks maintenance in the lead text, and the other flags
						// append parts only when set. Example: State 0x80000200 has 0x20000000
						// clear and 0x80000000 and 0x00000200 set, giving 'На техобслуживании,
						// Авария 220В'.
						szState += nActivationMode == 0 ? "Деактивирован" : nTechMode == 1 ? "На техобслуживании" : "Активирован";
						szState += nConnectMode == 0 ? ""                 : ", На связи";
						szState += nScheduleAlarmMode == 0 ? ""           : ", Нарушение расписания";
						szState += nSuppressionAlarmMode == 0 ? ""        : ", Подавление сигнала";
						szState += nTamperAlarmMode == 0 ? ""             : ", Тампер авария";
						szState += nSigneq220AlarmMode == 0 ? ""          : ", Авария 220В";
						szState += nSigneqAKBAlarmMode == 0 ? ""          : ", Авария АКБ";
						szState += nSigneq485AlarmMode == 0 ? ""          : ", Авария 485";

						// Columns follow the seven fields; CaptureDateTime goes through
						// HexStringToDateTimeString into the start column, and the end column is a
						// single space.
						dataTable.Rows.Add(new object[] { propertyObject.GetObjectTypeName((int)Convert.ToUInt32(info.ElementValueByNameAttribute("Type"))), item.Text, item.Number, strSettingsValues.ContainsKey("Address") ? strSettingsValues["Address"] : " ", szState, info.ElementValueByNameAttribute("CaptureDateTime").HexStringToDateTimeString(), " " });
					}
				}
			}
			return true;
		}
	}
}
