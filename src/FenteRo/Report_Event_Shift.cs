/*
 * Turns a time-ordered event stream into rows of a shift report, one row per incident. OnDoReport
 * reads events sorted by object and time and collects, for each object, one start event followed
 * by message events. A group is flushed when the object changes, when another start event arrives
 * after the group has grown, or when the stream ends. A group is passed on only if it has at least
 * two events and its first two were created less than 20 minutes apart. BuildDataSetByEventList
 * then looks up the object's details and scans the messages for a dispatch and an arrival, and it
 * adds a row only when both are found.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using Mirevel.Pcn;
using SharpUtils;
using System.Xml.Linq;

namespace FenteRo
{
	public class Report_Event_Shift : ReportViewModel
	{
		public Report_Event_Shift():
			base("EventShift", "Сменный отчёт", false, true, false, true, true, false, "main_templ.frx", false)
		{
			// These fifteen columns are in the same order as the values in the object array that
			// BuildDataSetByEventList adds to the table.
			_fields = new ObservableCollection<ReportFieldViewModel>() {
				new ReportFieldViewModel(1, "Дата получения сигнала",  2.4f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(2, "Время получения сигнала", 1.5f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(3, "№ объекта",               1.5f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(4, "Тип объекта",             2.0f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(5, "Группа"			     , 2.0f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(6, "Объект",				   2.0f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(7, "Место обнарeнияя",		   1.5f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(8, "Описание проишествия",	   2.0f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(9, "Время передачи",			 1.5f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(10, "Организация принявшая сигнал",  2.0f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(11, "Время прибытия ГБР",            1.5f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(12, "Время ГБР в пути",              2.0f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(13, "Действия ГБР",          2.0f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(14, "Оператор", 2.0f, ReportFieldViewModel.FieldType.String, 270, null),
				new ReportFieldViewModel(15, "Комментарий",           2.0f, ReportFieldViewModel.FieldType.String, 270, null),
			};
		}

		/// <summary>
		/// Expects eventList[0] to be the start event and the rest to be follow-up messages for the
		/// same object. It adds at most one row, and it returns without adding one if the object
		/// XML cannot be read or if the dispatch or arrival message is missing.
		/// </summary>
		public void BuildDataSetByEventList(ReportPageViewModel propertyObject, ObservableCollection<ReportEventViewModel> eventTypes, List<AlmeviaDataEvent> eventList, ObservableCollection<TreeNode> objectTree, ref DataTable dataTable)
		{
			if (eventList.Count == 0) return;

			string strEventType = "";
			string shortEventType = "";
			string strSensorName = "";
			// When the creation time's year is 2000, the start time falls back to the receive
			// time.
			DateTime t0 = eventList[0].CreateDateTime;
			if (t0.Year == 2000)
                t0 = eventList[0].ReceiveDateTime;
			String objectType_ = " ";
			String objectGroup_ = " ";
			String objectNum_ = " ";
			String objectName_ = " ";
			string strDateTimeReceive;
			string strDateTimeCreate;
			string gbr;
			string reason;
			string action = "";
			string villanName = "";
			string Trevog;
			string Prib;
			string TimePass;
			XElement objXml = null;
			// Any exception from the lookup or a missing element leaves objXml null, and the
			// incident is then skipped.
			try
			{
				objXml = propertyObject.GetObjectXmlByID(eventList[0].ObjectId, objectTree).Element("objectlist").Element("object");
			}
			catch { }
			if (objXml == null) return;
			string strSettings = objXml.ElementValueByNameAttribute("Settings");
			int almeviaType = (int)Convert.ToUInt32(objXml.ElementValueByNameAttribute("Type"));
			objectName_ = propertyObject.GetObjectNameByID(eventList[0].ObjectId, objectTree);
			objectGroup_ = propertyObject.GetObjectGroupNameByObjectID(eventList[0].ObjectId);
			objectNum_ = propertyObject.GetObjectNumberByID(eventList[0].ObjectId, objectTree);
			objectType_ = propertyObject.GetObjectTypeName(almeviaType);
			strDateTimeCreate = t0.ToString("dd.MM.yyyy HH:mm:ss");
			strDateTimeReceive = eventList[0].ReceiveDateTime.ToString("dd.MM.yyyy HH:mm:ss");
			System.TimeSpan tm = eventList[0].ReceiveDateTime - t0;
			string t = tm.ToString("c");
			// The lookup key is type * 65536 + subtype, the same key the switch in OnDoReport
			// uses. For example, Typ 1 with SubTyp 5 gives 65541.
			GetEventName(eventTypes, (int)(eventList[0].Typ) * 65536 + eventList[0].SubTyp, ref strEventType, ref shortEventType);
			if (eventList[0].Data.Length > 0)
				eventList[0].GetEventDataAsString();

			gbr = objXml.ElementValueByNameAttribute("GBR");
			if (eventList[0].ObjectId > 0 && eventList[0].SensorNumber >= 0)
				strSensorName = propertyObject.GetObjectSensorName(eventList[0].ObjectId, eventList[0].SensorNumber);

			AlmeviaDataEvent ev1GBR = null;
			AlmeviaDataEvent ev2GBR = null;
			
			// The loop starts at 1 because index 0 is the start event. A later matching message
			// overwrites an earlier one, so the last dispatch, arrival and result messages win.
			for (int inx = 1; inx < eventList.Count; ++inx)
			{
				AlmeviaDataEvent e = eventList[inx];
				
				string actionInfo = "";
				string infoMessage = "";

				if (e.Data.Length > 0)
					infoMessage = e.GetEventDataAsString();
				if (e.Typ == EventTyp.Object)
				{
					if (e.SubTyp == 43 || e.SubTyp == 44)
					{
						// Messages are split as "[key]rest": the bracketed text is what gets
						// matched, and the text after ']' becomes actionInfo. For example,
						// "[Результат]ложная" gives infoMessage "Результат" and actionInfo
						// "ложная". Without brackets, the whole message is searched and actionInfo
						// stays empty.
						int index1action = infoMessage.IndexOf("[" );
						int index2action = infoMessage.IndexOf("]" );
						if (index1action >= 0 && index2action >= index1action)
						{
							actionInfo = infoMessage.Substring(index2action + 1);
							infoMessage = infoMessage.Substring( index1action+ 1, index2action-index1action -1);
						}
						if (infoMessage.IndexOf("Необходимо выслать ГБР") != -1)
						{
							ev1GBR = eventList[inx];
						}
						if (infoMessage.IndexOf("Прибытие ГБР") != -1)
						{
							ev2GBR = eventList[inx];
							villanName = actionInfo;
						}
						if (infoMessage.IndexOf("Результат") != -1)
						{
							action = actionInfo;
						}
					}
				}
			}

			// Without both a dispatch message and an arrival message, no row is produced for this
			// incident.
			if (ev1GBR == null || ev2GBR == null)
				return;

			Trevog = ev1GBR.ReceiveDateTime.ToString("HH:mm");
			Prib = ev2GBR.ReceiveDateTime.ToString("HH:mm");
			reason = ev1GBR.Info;
			// Travel time is arrival receive time minus dispatch receive time, formatted as "c".
			// For example, 10:05:00 to 10:17:30 gives 00:12:30.
			TimeSpan time2 = ev2GBR.ReceiveDateTime - ev1GBR.ReceiveDateTime;
			TimePass = time2.ToString("c");
			// The seventh column always holds a fixed text rather than a value from the event.
			dataTable.Rows.Add( 
				new object[] {
				eventList[0].ReceiveDateTime.ToString("dd.MM.yyyy"),	eventList[0].ReceiveDateTime.ToString("HH:mm"),	objectNum_,	objectType_,	objectGroup_,	objectName_,
				"Мираж" ,				strSensorName,			Trevog,				gbr,				Prib,			TimePass,
				villanName,				reason,					action
				});
		}

		/// <summary>
		/// Returns false only when the event stream cannot be obtained; otherwise it returns true,
		/// even if no rows were added.
		/// </summary>
		public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
		{
			// Ordering by object_id and then event_time is required, because grouping only works
			// when an object's events arrive consecutively.
			MsrjDataStream eventStream = propertyObject._serviceHelper.GetEventsByFilter(propertyObject.GetWhereString(true, false, false, "") +
				" ORDER BY object_id, event_time");

			if (eventStream == null) return false;

			ObservableCollection<ReportEventViewModel> eventTypes = new ObservableCollection<ReportEventViewModel>();
			propertyObject._serviceHelper.BuildEventTypeList(ref eventTypes);

			// The object tree is built here, since the page's tree may be filtered or hold devices.
			ObservableCollection<TreeNode> objectTree = new ObservableCollection<TreeNode>();
			ObservableCollection<ListNode> objectList = new ObservableCollection<ListNode>();
			propertyObject._serviceHelper.BuildObjectTree(objectList, false, false, "", ref objectTree);

			AlmeviaDataEvent ev = new AlmeviaDataEvent();
			AlmeviaDataEvent evPrev = new AlmeviaDataEvent();
			List<AlmeviaDataEvent> evList = new List<AlmeviaDataEvent>();   //фильтрованный список событий

			// The I/O error counter is reset before the read loop and reported after it, so the
			// report covers only this read.
			propertyObject.NumOfIOErrorsReset();
			while (ev.LoadFromStream(eventStream))
			{
				Int32 objId = ev.ObjectId;

				if (objId != evPrev.ObjectId)
				{
					// Twenty-minute filter on the first two events: a start at 10:00 with the
					// first message at 10:15 passes, while a first message at 10:25 drops the
					// group.
					if (evList.Count >= 2)
					{
						TimeSpan timeInterval = evList[1].CreateDateTime - evList[0].CreateDateTime;
						if (timeInterval.TotalMinutes < 20)
							BuildDataSetByEventList(propertyObject, eventTypes, evList, objectTree, ref dataTable);
					}
					evList.Clear();			//сбрасываем список событий
				}

				switch ((int)(ev.Typ) * 65536 + ev.SubTyp)
				{
					case 196610:
					case 196611:
					case 196612:
					case 196613:
					case 196636:
					case 196642:
					case 196668:
					case 196677:
					case 196699:
					case 196700:
						// When a start event arrives and a group of two or more is waiting, that
						// group is flushed and the new start event begins the next group. With
						// only a start event held, the newer start replaces it, so a group always
						// begins at the latest start event.
						if (evList.Count >= 2)
						{
							TimeSpan timeInterval = evList[1].CreateDateTime - evList[0].CreateDateTime;
							if (timeInterval.TotalMinutes < 20)
								BuildDataSetByEventList(propertyObject, eventTypes, evList, objectTree, ref dataTable);
							evList.Clear();			//сбрасываем список событий
							evList.Add((AlmeviaDataEvent)ev.Clone());
						}
						else if (evList.Count == 0)
						{
							evList.Add((AlmeviaDataEvent)ev.Clone());
						}
						else if (evList.Count == 1)
						{
							evList[0] = (AlmeviaDataEvent)ev.Clone();
						}
						break;
					// These messages are appended only once a start event is held; any that come
					// before one are dropped.
					case 131115:
						if (evList.Count > 0)
						{
							evList.Add((AlmeviaDataEvent)ev.Clone());
						}
						break;
					case 131116:
						break;
					}
					// Cloned because LoadFromStream refills the same ev object on every pass.
					evPrev = (AlmeviaDataEvent)ev.Clone();
			}
			// The last group has no following object change to trigger it, so it is flushed here
			// after the stream ends.
			if (evList.Count >= 2)
			{
				TimeSpan timeInterval = evList[1].CreateDateTime - evList[0].CreateDateTime;
				if (timeInterval.TotalMinutes < 20)
					BuildDataSetByEventList(propertyObject, eventTypes, evList, objectTree, ref dataTable);
			}
			propertyObject.NumOfIOErrorsReport();
			return true;
		}
	}
}
