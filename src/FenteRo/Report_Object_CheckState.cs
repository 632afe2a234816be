/*
 * Builds a per-day check report for each object from two event streams ordered by object and time.
 * The first pass reads arm and disarm events. For each object it records in ObjectInfo the
 * calendar days on which the object was not armed. The second pass runs a small per-object state
 * machine over check-related events and attaches each result, through ObjectInfo.InsertState, to
 * the matching object and day. Each recorded day then becomes table rows, with a "not performed"
 * row for a day that has no status, and totals rows close the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.Data;
using System.Collections.ObjectModel;
using SharpLib;
using SharpUtils;
using FastReport;
using FastReport.Table;
using Mirevel.Pcn;
using Mirevel;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace FenteRo
{
    public class Report_Object_CheckState : ReportViewModel
    {              
        public Report_Object_CheckState()
            :base("ObjectCheckState", "Проверка КТС", true, true, false, true, true, false)
        {
            // Column order here fixes the value order of every row array in OnDoReport: name,
            // number, address, status, date/time, sensor number, sensor name. The sensor number
            // column is Integer, which is why rows pass null rather than a blank string there.
            _fields = new ObservableCollection<ReportFieldViewModel>()
            {                
                new ReportFieldViewModel(1, "Имя объекта",          4.0f, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(2, "№ объекта",            2.0f, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(3, "Адрес",                4.0f, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(4, "Статус",               5.0f, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(5, "Дата/Время проверки",  3.0f, ReportFieldViewModel.FieldType.String),
                new ReportFieldViewModel(6, "№ шлейфа",             2.0f, ReportFieldViewModel.FieldType.Integer),
                new ReportFieldViewModel(7, "Имя шлейфа",           2.5f, ReportFieldViewModel.FieldType.String),
            };

            // OnDoReport reads these choices by index: _events[0] enables passed rows, _events[1]
            // failed rows and _events[2] rows for days without any check. Reordering these Add
            // calls changes which choice controls which rows.
            _events.Clear();
        	_events.Add(new ReportEventViewModel(1, "Прошедшие проверку", "") );
            _events.Add(new ReportEventViewModel(2, "Не прошедшие проверку", "") );
            _events.Add(new ReportEventViewModel(3, "Проверка не выполнялась", "") );
        }

        /// <summary>
        /// One status on a day: when it occurred, its text and a sensor number. A negative sensor
        /// number leaves the sensor number column empty in the table.
        /// </summary>
        public class ObjectDayStateInfo
        {
            public DateTime         dtTime;             // Время появления статуса
            public string           strState;           // Статус
            public int              nSensorNumber;      // Для статуса "Проверка выполнена": номер шлейфа, по которому прошла проверка
        }        
        
        /// <summary>
        /// One calendar day (time part zero) and the statuses recorded on it. A day whose stateList
        /// stays empty is reported as a day with no check.
        /// </summary>
        public class ObjectDayInfo
        {
            public DateTime                       dtDay;
            public List<ObjectDayStateInfo>       stateList;

            public ObjectDayInfo()
            {
                stateList   = new List<ObjectDayStateInfo>();
            }

            /// <summary>
            /// Appends without checking for duplicates, so statuses keep the order in which
            /// InsertState is called.
            /// </summary>
            public void InsertState(DateTime dtState, string strState, int nSensorNumber)
            {
                ObjectDayStateInfo stateInfo = new ObjectDayStateInfo();

                stateInfo.dtTime            = dtState;
                stateInfo.strState          = strState;
                stateInfo.nSensorNumber     = nSensorNumber;
                stateList.Add(stateInfo);
            }
        }

        /// <summary>
        /// Per-object record built in the first pass. dayList holds only the days that fall inside
        /// the object's disarmed ranges, and the second pass can attach statuses only to those
        /// days.
        /// </summary>
        public class ObjectInfo
        {
            public int                      nObjectID;
            public int                      nObjectNumber;
            public string                   strAddress;
            public string                   strName;
            public List<ObjectDayInfo>      dayList;


            public ObjectInfo()
            {
                dayList = new List<ObjectDayInfo>();
            }

            /// <summary>
            /// Adds every calendar day from dtStart to dtEnd inclusive, comparing dates without
            /// their time, and skips days already present so overlapping ranges add no duplicates.
            /// For example, a range from day 1 at 22:00 to day 3 at 01:00 yields days 1, 2 and 3.
            /// If dtEnd's date is before dtStart's, nothing is added.
            /// </summary>
            public void InsertRange(DateTime dtStart, DateTime dtEnd)
            {                
                DateTime dtS = new DateTime(dtStart.Year, dtStart.Month, dtStart.Day);
                DateTime dtE = new DateTime(dtEnd.Year, dtEnd.Month, dtEnd.Day);
                while(dtS <= dtE)
                {
                    ObjectDayInfo dayInfo = dayList.Where( x => x.dtDay == dtS ).FirstOrDefault();
                    if (dayInfo == null)
                    {
                        dayInfo = new ObjectDayInfo();
                        dayInfo.dtDay = new DateTime(dtS.Year, dtS.Month, dtS.Day);
                        dayList.Add(dayInfo);
                    }

                    dtS = dtS.AddDays(1.0);
                }                
            }

            /// <summary>
            /// Files a status under its calendar date. A status whose date has no ObjectDayInfo,
            /// because no inserted range covered that day, is dropped without notice.
            /// </summary>
            public void InsertState(DateTime dtState, string strState, int nSensorNumber)
            {
                DateTime        dtS = new DateTime(dtState.Year, dtState.Month, dtState.Day);
                ObjectDayInfo   dayInfo = dayList.Where(x => x.dtDay == dtS).FirstOrDefault();
                if (dayInfo != null)
                {
                    dayInfo.InsertState(dtState, strState, nSensorNumber);
                }
            }
        }




        public override bool OnDoReport( ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
        {
            DateTime dtStart = propertyObject.GetStartTime();
            DateTime dtEnd = propertyObject.GetEndTime();

            List<ObjectInfo> objectList = new List<ObjectInfo>();
            // Ordering by object_id and then event_time is required. The loop detects a new object
            // only when ObjectId differs from the previous event's, and the arm/disarm logic
            // assumes the events come in time order.
            String strWhere = propertyObject.GetWhereString(true, false, false, "") + " AND ((event_type=3 AND event_subtype IN (13,14))) ORDER BY object_id, event_time";
            MsrjDataStream msrjStreamGuard = propertyObject._serviceHelper.GetEventsByFilter(strWhere);
            if (msrjStreamGuard == null) return false;

            // Сначала собираем информацию о времени взятия/снятия под охрану
            AlmeviaDataEvent almeviaDataEvent = new AlmeviaDataEvent();
            // Holds a copy of the previous event so the object-change test can compare ObjectIds.
            AlmeviaDataEvent almeviaDataEvent_last = new AlmeviaDataEvent();
            // dtStartGuard and nLastEvent start again from the period start for each object.
            DateTime        dtStartGuard = dtStart;
            // nLastEvent is -1 when no arm or disarm has been seen yet for the current object, 0
            // when the last one seen was a disarm and 1 when it was an arm.
            int             nLastEvent  = -1;
            ObjectInfo      objectInfo  = null;
            string          strName = "";
            string          strAddress = "";
            int             numOfPassed = 0;
            int             numOfFailed = 0;
            int             numOfNotPerformed = 0;
            
            // The error count is reset before the streams are read and reported after each pass.
            propertyObject.NumOfIOErrorsReset();

            while (almeviaDataEvent.LoadFromStream(msrjStreamGuard))
            {
                int             nObjID  = almeviaDataEvent.ObjectId;
                int             nDevNo  = almeviaDataEvent.DeviceNumber;
                int             nSensorNo = almeviaDataEvent.SensorNumber;

                // An event whose creation time falls in year 2000 takes its receive time instead,
                // and all later time logic uses the substituted value.
                if (almeviaDataEvent.CreateDateTime.Year == 2000) almeviaDataEvent.CreateDateTime = almeviaDataEvent.ReceiveDateTime;

                // On a new object the previous one is closed: if its last event was a disarm, the
                // days from that disarm to the period end are added, and then it is stored. An
                // object with no arm or disarm event in the period never gets an ObjectInfo, so
                // its check events later find no match and produce no rows.
                if ( almeviaDataEvent.ObjectId != almeviaDataEvent_last.ObjectId)
                {
                    // Делаем вставку в периоды, при этом дни сравниваем без учета времени
                    if (objectInfo != null) {
                        
                        if (nLastEvent == 0)
                        {
                            // Объект снят с охраны, а выбранный период еще не закончился.
                            // Вставляем интервал от последнего времени снятия с охраны до конца выбранного периода.
                            objectInfo.InsertRange(dtStartGuard, dtEnd);
                        }
                        objectList.Add(objectInfo);
                    }

                    objectInfo = new ObjectInfo();
                    // Each object starts as if disarmed at the period start, so its first arm adds
                    // the days from the period start up to that arm.
                    dtStartGuard = dtStart;
                    nLastEvent = -1;
                    XDocument xml = null;
                    // Получаем конфигурацию объекта и определяем его тип
                    xml = propertyObject.GetObjectXmlByID(nObjID);
                    if (xml == null) continue;

                    XElement eObject = xml.Element("objectlist").Element("object");
                    string strSettings = UtilsHelper.ElementValueByNameAttribute(eObject, "Settings");
                    string[] delimiters = new string[1];
                    delimiters[0] = "\r\n";
                    // Settings text is split into CRLF-separated key=value lines. Lines without
                    // '=' are dropped, and only the text between the first and second '=' is kept
                    // as the value. Duplicate keys are reduced to one before ToDictionary, so it
                    // does not throw on them.
                    Dictionary<string, string> stdParams = strSettings
                                                        .Split(delimiters, StringSplitOptions.None)
                                                        .Select(value => value.Split('='))
                                                        .Where(v => v.Length > 1)
                                                        .DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

                    uint nTyp = Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(eObject, "Type"));
                    string strType = propertyObject.GetObjectTypeName((int)nTyp);
                    strName = UtilsHelper.ElementValueByNameAttribute(eObject, "Name");
                    // A missing Address key gives a single space in the address column.
                    strAddress = stdParams.ContainsKey("Address") ? stdParams["Address"] : " ";
                    objectInfo.nObjectID = almeviaDataEvent.ObjectId;
                    objectInfo.nObjectNumber = almeviaDataEvent.ObjectNumber;
                    objectInfo.strAddress = strAddress;
                    objectInfo.strName = strName;
                }
                
                // Only arm and disarm events change the state; any other subtype leaves nLastEvent
                // and the day list as they are.
                switch (almeviaDataEvent.SubTyp)
                {
                    case (int)EventSubTyp.GUARD_ARMED:
                        if (nLastEvent == -1 || nLastEvent == 0)
                        {
                            // Объект был снят с охраны раньше начала отчетного периода,
                            // или до этого последний статус был "Снят с охраны".
                            // В этом случае надо начать проверку на выполнение/невыполнение проверки
                            // с начала отчетного периода.
                            // Для этого вставляем диапазон от начала отчетного периода до времени взятия на охрану                            
                            objectInfo.InsertRange(dtStartGuard, almeviaDataEvent.CreateDateTime);
                        }
                        nLastEvent = 1;

                        break;

                    case (int)EventSubTyp.GUARD_DISARMED:                        
                        if (nLastEvent != 0)
                        {
                            // До этого последний статус был "Взят на охрану".
                            // Запоминаем время снятия с охраны
                            dtStartGuard = almeviaDataEvent.CreateDateTime;
                        }
                        nLastEvent = 0;
                        break;
                }

                // Takes a snapshot, because the same almeviaDataEvent instance is loaded again on
                // the next iteration.
                almeviaDataEvent_last = (AlmeviaDataEvent)almeviaDataEvent.Clone();
            }

            propertyObject.NumOfIOErrorsReport();

            // Добавляем информацию по последнему объекту
            if (objectInfo != null)
            {
                if (nLastEvent == 0)
                {
                    // Объект снят с охраны, а выбранный период еще не закончился.
                    // Вставляем интервал от последнего времени снятия с охраны до конца выбранного периода.
                    objectInfo.InsertRange(dtStartGuard, dtEnd);
                }
                objectList.Add(objectInfo);
            }

            // У нас есть информация: за какие дни объект был снят с охраны.
            // Теперь в статусах объекта запишем значение в в конкретное поле дня.

            strWhere = propertyObject.GetWhereString(true, false, false, "") 
                + " AND ((event_type=3 AND event_subtype IN (96,97)) OR (event_type=2 AND event_subtype=40))"
                + " ORDER BY object_id, event_time";
            // The second query selects the check-related events. Ordering by object and time again
            // drives the object-change detection and the state machine below.
            MsrjDataStream msrjStreamChecks = propertyObject._serviceHelper.GetEventsByFilter(strWhere);
            if (msrjStreamChecks == null) return false;
            
            AlmeviaDataEvent almeviaTestEvent = new AlmeviaDataEvent();
            AlmeviaDataEvent almeviaTestEvent_last = new AlmeviaDataEvent();
            
            AlmeviaDataEvent testEvent = null;

            // nTestLastEvent holds the pending subtype for the current object: -1 for none, or 40
            // or 96 while waiting for a closing event. testEvent keeps a copy of the latest
            // subtype 40 event, and when present its time and sensor are used for the row.
            int nTestLastEvent = -1;
            string strObjectStatus = "";
            

            while (almeviaTestEvent.LoadFromStream(msrjStreamChecks))
            {
                int             nObjID  = almeviaTestEvent.ObjectId;
                int             nDevNo  = almeviaTestEvent.DeviceNumber;
                int             nSensorNo = almeviaTestEvent.SensorNumber;
                
                int             len = almeviaTestEvent.Data.Length;
                
                // On an object change, a check still pending on the previous object (state not -1)
                // is reported as failed when failed rows are enabled. That row is dated at the
                // previous object's last event, and then the state and testEvent are cleared.
                if (almeviaTestEvent.ObjectId != almeviaTestEvent_last.ObjectId)
                {
                    // Делаем обработку предыдущего объекта, если это возможно
                    strObjectStatus = "";

                    if(nTestLastEvent != -1 && _events[1].IsSelected)
                    {
                        strObjectStatus = "Проверка не выполнена";
                    }
                    if (strObjectStatus.Length > 0)
                    {
                        // Ищем объект в списке
                        ObjectInfo ii = objectList.Where( x => x.nObjectID == almeviaTestEvent_last.ObjectId ).FirstOrDefault();
                        if (ii != null)
                        {
                            ii.InsertState(almeviaTestEvent_last.CreateDateTime, strObjectStatus, almeviaTestEvent_last.SensorNumber);
                        }
                    }

                    nTestLastEvent = -1;
                    testEvent = null;
                }

                strObjectStatus = "";
                switch (almeviaTestEvent.SubTyp)
                {
                    // A new subtype 40 arriving while another is pending reports the pending one
                    // as failed. The row uses testEvent, which still holds the earlier 40 because
                    // testEvent is replaced only after the row is added.
                    case 40:
                        if (nTestLastEvent != -1 && _events[1].IsSelected)
                        {
                            strObjectStatus = "Проверка не выполнена";
                        }
                        nTestLastEvent = almeviaTestEvent.SubTyp;
                        break;

                    case 96:
                        nTestLastEvent = almeviaTestEvent.SubTyp;
                        // The sensor number of a 96 is copied onto the kept 40 event, so the
                        // eventual row shows the sensor of the later event.
                        if (testEvent != null) testEvent.SensorNumber = almeviaTestEvent.SensorNumber;
                        break;

                    case 97:
                        // Subtype 97 directly after 96 counts as passed, and 97 after nothing or
                        // after 40 counts as failed; either way the state is reset. Example: 40,
                        // 96, 97 gives one passed row at the 40's time with the 97's sensor, while
                        // 40, 97 gives one failed row.
                        if (nTestLastEvent == 96)
                        {
                            if (_events[0].IsSelected)
                            {
                                strObjectStatus = "Проверка выполнена";
                            }
                        }
                        else
                        {
                            if (_events[1].IsSelected)
                            {
                                strObjectStatus = "Проверка не выполнена";
                            }
                        }
                        // The 97's sensor overwrites the kept 40's before the row is written
                        // below, so the row shows it.
                        if (testEvent != null) testEvent.SensorNumber = almeviaTestEvent.SensorNumber;
                        nTestLastEvent = -1;
                        break;
                }
                
                if (strObjectStatus.Length > 0)
                {
                    // Ищем объект в списке
                    ObjectInfo ii = objectList.Where(x => x.nObjectID == almeviaTestEvent.ObjectId).FirstOrDefault();
                    if (ii != null)
                    {                        
                        // The row takes the time of the last request when there is one, so the
                        // result is put on the day of the request. testEvent is cleared when the
                        // object changes.
                        ii.InsertState(testEvent != null ? testEvent.CreateDateTime : almeviaTestEvent.CreateDateTime, strObjectStatus,
                            testEvent != null ? testEvent.SensorNumber : almeviaTestEvent.SensorNumber);
                    }
                }

                // The kept 40 is replaced only after this event's row has been written, which is
                // why the row for a repeated 40 uses the earlier one.
                if (almeviaTestEvent.SubTyp == 40)
                {
                    testEvent = (AlmeviaDataEvent)almeviaTestEvent.Clone();
                }

                almeviaTestEvent_last = (AlmeviaDataEvent)almeviaTestEvent.Clone();
            }
            
            strObjectStatus = "";
            // When the stream ends, a pending 40 or 96 on the last object is reported as failed at
            // the time of its last event. A 97 can never be pending, because it resets the state
            // to -1.
            switch( nTestLastEvent )
            {
                case 40:
                case 96:
                    if (_events[1].IsSelected)
                    {
                        strObjectStatus = "Проверка не выполнена";
                    }
                    break;

                case 97:
                    break;
            }

            if (strObjectStatus.Length > 0)
            {
                // Ищем объект в списке
                ObjectInfo ii = objectList.Where(x => x.nObjectID == almeviaTestEvent_last.ObjectId).FirstOrDefault();
                if (ii != null)
                {
                    ii.InsertState(almeviaTestEvent_last.CreateDateTime, strObjectStatus, almeviaTestEvent_last.SensorNumber);
                }
            }



            // Теперь на осованиии объекта objectList заполняем таблицу
            foreach (ObjectInfo oi in objectList)
            {
                // Objects come in first-pass order and each object's days in insertion order, so
                // rows are grouped by object and then by disarmed range.
                foreach (ObjectDayInfo di in oi.dayList)
                {
                    // A day with no status gets a "not performed" row, dated without a time and
                    // with empty sensor columns. It is counted only when that row is actually
                    // written.
                    if (di.stateList.Count == 0)
                    {
                        if (_events[2].IsSelected)
                        {
                            dataTable.Rows.Add(new Object[] { oi.strName, propertyObject.GetObjectNumberByID(oi.nObjectID), oi.strAddress, "Проверка не выполнялась", di.dtDay.ToString("dd.MM.yyyy"), null, " " });
                            numOfNotPerformed++;
                        }
                    }
                    else
                    {
                        foreach (ObjectDayStateInfo si in di.stateList)
                        {
                            // The object number is looked up by ID for each row rather than taken
                            // from nObjectNumber, and a negative sensor number becomes null in the
                            // Integer column.
                            dataTable.Rows.Add(new Object[] { oi.strName, propertyObject.GetObjectNumberByID(oi.nObjectID), oi.strAddress, si.strState, si.dtTime.ToString("dd.MM.yyyy HH:mm:ss"),
                            si.nSensorNumber >=0 ? (int?)si.nSensorNumber : null, propertyObject.GetObjectSensorName(oi.nObjectID, si.nSensorNumber) });

                            // Any state other than "Проверка выполнена" counts as failed.
                            if (si.strState == "Проверка выполнена") numOfPassed++; else numOfFailed++;
                        }
                    }                    
                }
            }
            
            // Подводим итоги
            dataTable.Rows.Add(new Object[] { " ", " ", " ", " ", " ", null, " "});
            // The totals rows put their labels in the status column and their counts in the
            // date/time column, which is a string column.
            dataTable.Rows.Add(new Object[] { "ИТОГО", " ", " ", " ", " ", null, " " });
            dataTable.Rows.Add(new Object[] { " ", " ", " ", "Проверка выполнена:", numOfPassed.ToString(), null, " " });
            dataTable.Rows.Add(new Object[] { " ", " ", " ", "Проверка не выполнена:", numOfFailed.ToString(), null, " " });
            dataTable.Rows.Add(new Object[] { " ", " ", " ", "Проверка не выполнялась:", numOfNotPerformed.ToString(), null, " " });
            
            propertyObject.NumOfIOErrorsReport();
            
            return true;
        }
    }
}
