/*
 * Produces one row per object that summarises the period: whole hours armed and counts of alarms,
 * failures, mobile group events, confirmed, false and schedule alarms. It reads one event stream
 * ordered by object and time and accumulates counters for the current object. The counters are
 * flushed when the object ID changes and once more after the stream ends. A flushed object is
 * written only if it passes the threshold test, whose criteria are combined by _parameterMode as
 * AND or OR.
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

namespace FenteRo
{
    public class Report_Object_Statistic: ReportViewModel
    {
        public Report_Object_Statistic()
            : base("ObjectStatistic", "Статистика по объектам", false, true, false, true, true, false)
        {
            // Ten columns. Each row array in OnDoReport supplies values in this order, with the
            // object number wrapped in ObjectNumberType for the ObjectNumber column.
            _fields = new ObservableCollection<ReportFieldViewModel>()
            {                
                new ReportFieldViewModel( 1, "Имя объекта",         4.0f, ReportFieldViewModel.FieldType.String ),
                new ReportFieldViewModel( 2, "№ объекта",           2.0f, ReportFieldViewModel.FieldType.ObjectNumber ),
                new ReportFieldViewModel( 3, "Адрес",               4.0f, ReportFieldViewModel.FieldType.String ),
                new ReportFieldViewModel( 4, "Часов на охране",     2.0f, ReportFieldViewModel.FieldType.Integer ),
                new ReportFieldViewModel( 5, "Тревог",              2.0f, ReportFieldViewModel.FieldType.Integer ),
                new ReportFieldViewModel( 6, "Неисправностей",      4.0f, ReportFieldViewModel.FieldType.Integer ),
                new ReportFieldViewModel( 7, "Выездов ГБР",         2.0f, ReportFieldViewModel.FieldType.Integer ),
                new ReportFieldViewModel( 8, "Подтв. тревог",       2.0f, ReportFieldViewModel.FieldType.Integer ),
                new ReportFieldViewModel( 9, "Ложных тревог",       2.0f, ReportFieldViewModel.FieldType.Integer ),
                new ReportFieldViewModel(10, "Нарушений расписания",4.0f, ReportFieldViewModel.FieldType.Integer ),
            };

            // Each parameter is a lower bound compared with a strict greater-than, and an empty or
            // zero value disables that criterion. OnDoReport parses GuardTime as hours, which may
            // be fractional, and the rest as integers.
            _parameters = new ObservableCollection<ReportParameterViewModel>()
            {
                new ReportParameterViewModel("GuardTime", "Часов на охране, свыше",  "", ""),
                new ReportParameterViewModel("AlarmCount", "Тревог, свыше", "", ""),
                new ReportParameterViewModel("FailureCount", "Неисправностей, свыше", "", ""),
                new ReportParameterViewModel("MobileGroupCount", "Выездов ГБР, свыше", "", ""),
                new ReportParameterViewModel("ConfirmedAlarmCount", "Подтвержденных тревог, свыше", "", ""),
                new ReportParameterViewModel("UnconfirmedAlarmCount", "Ложных тревог, свыше", "", ""),
                new ReportParameterViewModel("ScheduleAlarmCount", "Нарушений расписания, свыше", "", ""),
            };
        }

        /// <summary>
        /// Returns false only when the event query yields no stream; otherwise it adds the
        /// qualifying rows to dataTable and returns true.
        /// </summary>
        public override bool OnDoReport( ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
        {
            DateTime dtEnd   = propertyObject.GetEndTime();
            DateTime dtStart = propertyObject.GetStartTime();
            // Types 2 and 3 are read in one pass. Ordering by object_id and then event_time is
            // needed because counters are flushed on a change of object ID and guard intervals are
            // measured between successive events.
            string strWhere = propertyObject.GetWhereString(true, false, false, "") + " AND (event_type=2 OR event_type=3) ORDER BY object_id, event_time";
            MsrjDataStream pMsrjStream = propertyObject._serviceHelper.GetEventsByFilter(strWhere);
            if(pMsrjStream == null) return false;

            double nGuardTime = 0;
            int nAlarmCount = 0;
            int nFailureCount = 0;
            int nMobileGroupCount = 0;
            int nConfirmedAlarmCount = 0;
            int nUnconrimedAlarmCount = 0;
            int nScheduleAlarmCount = 0;
            try { nGuardTime = Convert.ToDouble(GetParameterValue("GuardTime", "")) * 3600.0; } catch { }
            try { nAlarmCount = Convert.ToInt32(GetParameterValue("AlarmCount", "")); } catch { }
            try { nFailureCount = Convert.ToInt32(GetParameterValue("FailureCount", "")); } catch { }
            try { nMobileGroupCount = Convert.ToInt32(GetParameterValue("MobileGroupCount", "")); } catch { }
            try { nConfirmedAlarmCount = Convert.ToInt32(GetParameterValue("ConfirmedAlarmCount", "")); } catch { }
            try { nUnconrimedAlarmCount = Convert.ToInt32(GetParameterValue("UnconfirmedAlarmCount", "")); } catch { }
            try { nScheduleAlarmCount = Convert.ToInt32(GetParameterValue("ScheduleAlarmCount", "")); } catch { }

            AlmeviaDataEvent pAlmeviaDataEvent = new AlmeviaDataEvent();
            // dtGuard holds the start of the current armed interval, and a year of 2000 marks that
            // no interval is open.
            DateTime dtGuard = new DateTime(2000, 1, 1, 0, 0, 0);
            int nObjectID = -1;
            XDocument xml = null;
            string strName = "";
            string strAddress = "";
            // nTime accumulates armed seconds for the current object as a double; it becomes whole
            // hours only when a row is written.
            double nTime = 0;
            int nAlarms = 0;
            int nFailures = 0;
            int nMobileGroups = 0;
            int nConfirmedAlarms = 0;
            int nUnconrimedAlarms = 0;

            int nScheduleAlarms = 0;
            // nEmptyGuardTime is 1 after an arm that has not yet been followed by a disarm, so
            // repeated arm events do not move the interval start.
            int nEmptyGuardTime = 0;

            while (pAlmeviaDataEvent.LoadFromStream(pMsrjStream))
            {
                int nObjID = pAlmeviaDataEvent.ObjectId;
                int nDevNo = pAlmeviaDataEvent.DeviceNumber;
                int nObjNo = pAlmeviaDataEvent.ObjectNumber;
                int nSensorNo = pAlmeviaDataEvent.SensorNumber;
                int nSubTyp = pAlmeviaDataEvent.SubTyp;
                DateTime dtCreate = pAlmeviaDataEvent.CreateDateTime;

                if (nObjNo < 0) nObjNo = 0;
                // A creation time in year 2000 is replaced by the receive time for this event's
                // processing.
                if (dtCreate.Year == 2000) dtCreate = pAlmeviaDataEvent.ReceiveDateTime;
                // Events whose object ID is 0 or below are ignored entirely and never trigger a
                // flush.
                if (nObjID > 0)
                {
                    if (nObjID != nObjectID)
                    {
                        if (nObjectID != -1)
                        {
                            // An interval still open when the object changes is closed at the
                            // period end, not at the time of the new object's first event.
                            if (dtGuard.Year != 2000)
                            {
                                TimeSpan dtGuardTime = new TimeSpan(dtEnd.Ticks - dtGuard.Ticks);
                                nTime += dtGuardTime.TotalSeconds;
                            }

                            // nN counts the active criteria and nY the ones exceeded. With no
                            // thresholds set both are 0, so AND mode lists every object and OR
                            // mode lists none. Example: AlarmCount 3 and FailureCount 1 with 5
                            // alarms and 1 failure give nN 2 and nY 1, so the object appears only
                            // in OR mode.
                            int nN = 0;
                            int nY = 0;
                            if (nGuardTime > 0)
                            {
                                nN++;
                                if (nTime > nGuardTime) nY++;
                            }

                            if (nAlarmCount > 0)
                            {
                                nN++;
                                if (nAlarms > nAlarmCount) nY++;
                            }

                            if (nFailureCount > 0)
                            {
                                nN++;
                                if (nFailures > nFailureCount) nY++;
                            }

                            if (nMobileGroupCount > 0)
                            {
                                nN++;
                                if (nMobileGroups > nMobileGroupCount) nY++;
                            }

                            if (nConfirmedAlarmCount > 0)
                            {
                                nN++;
                                if (nConfirmedAlarms > nConfirmedAlarmCount) nY++;
                            }

                            if (nUnconrimedAlarmCount > 0)
                            {
                                nN++;
                                if (nUnconrimedAlarms > nUnconrimedAlarmCount) nY++;
                            }

                            if( nScheduleAlarmCount > 0 )
                            {
                                nN++;
                                if (nScheduleAlarms > nScheduleAlarmCount) nY++;
                            }

                            if ( _parameterMode == 0 // логическое И
                                 ? (nY == nN)        // Для логического И выводим только объекты, где выполняем все условия
                                 : (nY > 0)          // Для логического ИЛИ выводим объекты, где выполняем хотя бы одно условие
                               )
                            {
                                // (int)nTime truncates the seconds first and the integer division
                                // then floors to whole hours, so 5399 seconds shows as 1.
                                dataTable.Rows.Add(new object[] { strName,
                                    new ObjectNumberType(propertyObject.GetObjectNumberByID(nObjectID)),
                                    strAddress,
                                    (int)nTime / 3600,
                                    nAlarms,
                                    nFailures,
                                    nMobileGroups,
                                    nConfirmedAlarms, nUnconrimedAlarms, nScheduleAlarms });
                            }
                        }

                        // The previous site is flushed once: until a site with its configuration
                        // is taken, no site is held.
                        nObjectID = -1;
                        xml = propertyObject.GetObjectXmlByID(nObjID);
                        // When the site configuration is missing, the site's events are skipped
                        // and add to no site's totals.
                        if (xml == null) continue;

                        // The configuration is read from the object element under objectlist,
                        // whose Settings text holds CRLF-separated key=value lines.
                        XElement eObject = xml.Element("objectlist").Element("object");

                        string strSettings = UtilsHelper.ElementValueByNameAttribute(eObject, "Settings");
                        string[] delimiters = new string[1];
                        delimiters[0] = "\r\n";
                        // Lines without '=' are dropped, a value keeps only the text up to a
                        // second '=', and duplicate keys are reduced to one before ToDictionary.
                        Dictionary<string, string> stdParams = strSettings
                                                            .Split(delimiters, StringSplitOptions.None)
                                                            .Select(value => value.Split('='))
                                                            .Where(v => v.Length > 1)
                                                            .DistinctByEx(pair => pair[0]).ToDictionary(pair => pair[0], pair => pair[1]);

                        uint nTyp = Convert.ToUInt32(UtilsHelper.ElementValueByNameAttribute(eObject, "Type"));
                        string strType = propertyObject.GetObjectTypeName((int)nTyp);
                        strName = UtilsHelper.ElementValueByNameAttribute(eObject, "Name");
                        // A missing Address key gives a single space.
                        strAddress = stdParams.ContainsKey("Address") ? stdParams["Address"] : " ";

                        nTime = 0;
                        nAlarms = 0;
                        nFailures = 0;
                        nMobileGroups = 0;
                        nConfirmedAlarms = 0;
                        nUnconrimedAlarms = 0;
                        nScheduleAlarms = 0;

                        nObjectID = nObjID;
                        // A new object is treated as armed from the period start. If its first
                        // guard event is a disarm, the time from the period start to that disarm
                        // counts. If it is an arm, the arm's time replaces this start because
                        // nEmptyGuardTime is 0. With no guard event at all, the whole period
                        // counts at the flush.
                        dtGuard = dtStart;
                        nEmptyGuardTime = 0;
                    }

                    // Object-type events feed the confirmed, false and schedule counters; for 43
                    // and 44, continue moves straight to the next event.
                    if ( pAlmeviaDataEvent.Typ == EventTyp.Object )
                    {
                        switch( nSubTyp )
                        {
                        case 43: // Подтверждённая тревога
                            nConfirmedAlarms++;
                            continue;
                        case 44: // Тревога не подтверждена
                            nUnconrimedAlarms++;
                            continue;
                        // The schedule counter takes AlarmSchedule as well as 25 and 26. Its break
                        // reaches the Information test below, which an Object event cannot pass
                        // because Typ holds a single value.
                        case (int)EventObject.AlarmSchedule:
                        case 25:
                        case 26:
                            nScheduleAlarms++;
                            break;
                        }
                    }
                    

                    // Information events drive the guard clock and the alarm, failure and mobile
                    // group counters; a subtype in none of these lists is ignored.
                    if (pAlmeviaDataEvent.Typ == EventTyp.Information)
                    {
                        switch (nSubTyp)
                        {
                            // ВЗЯТИЕ
                            case (int)EventSubTyp.GUARD_ARMED: //13 - Объект взят на охрану
                            case (int)EventSubTyp.GUARD_PART_ARMED: //31 - Объект взят на охрану частично
                                // Only the first arm after a disarm, or after the object starts,
                                // sets dtGuard, so consecutive full and partial arms count from
                                // the earliest one.
                                if (nEmptyGuardTime == 0)
                                {
                                    dtGuard = dtCreate;  // точное время взятия на охраном, начало отсчета
                                }
                                nEmptyGuardTime = 1;
                                break;

                            // СНЯТИЕ
                            case (int)EventSubTyp.GUARD_DISARMED: //14 - Объект снят с охраны
                            case (int)EventSubTyp.INTERRUPT_ARM: //25 - Прерывание взятия
                                // A disarm closes the open interval and adds its length, and a
                                // disarm with no open interval adds nothing. Example: period 00:00
                                // to 24:00 with a disarm at 08:00 and an arm at 20:00. That gives
                                // 8 h up to the disarm plus 4 h closed at the period end, so 12
                                // appears in the hours column.
                                if (dtGuard.Year != 2000)
                                {
                                    TimeSpan dtGuardTime = new TimeSpan(dtCreate.Ticks - dtGuard.Ticks);
                                    nTime += dtGuardTime.TotalSeconds;
                                    dtGuard = new DateTime(2000, 1, 1, 0, 0, 0);
                                }
                                nEmptyGuardTime = 0;
                                break;

                            // ТРЕВОГИ
                            case (int)EventSubTyp.LOCAL_ATTFIRE: //02 - Локальная тревога: ПОЖАР
                            case (int)EventSubTyp.LOCAL_ATTMEDIC: //03 - Локальная тревога: МЕДИЦИНСКАЯ
                            case (int)EventSubTyp.LOCAL_ATTBURGLAR: //04 - Локальная тревога: ОХРАННАЯ
                            case (int)EventSubTyp.LOCAL_ATTPANIC: //05 - Локальная тревога: ТРЕВОЖНАЯ
                            case (int)EventSubTyp.SUCCESS_ALARM_CONFIRM: //28 - Успешное подтверждение тревоги
                            case (int)EventSubTyp.REQUEST_SUCCESS_ALARM:  //34 - Запрос выполнен успешно: тревога
                            case (int)EventSubTyp.ATTENTION: //60 - Внимание!
                            case (int)EventSubTyp.ALARM_BUTTON: //69 - Нажата кнопка тревоги
                            case (int)EventSubTyp.SUSPICIOUS: //91 - Пришла подозрительная тревога (быстрый сброс), добавлено в 308.55
                            case (int)EventSubTyp.FALSSE_ALARM: //92 - Пришло подтверждение ложной тревоги
                                // Each listed subtype adds one alarm, whatever sensor reported it.
                                nAlarms++;
                                break;

                            // НЕИСПРАВНОСТИ
                            case (int)EventSubTyp.BATTERY_FAULT: //06 - Неисправность батареи питания
                            case (int)EventSubTyp.POWER_FAULT: //08 - Неисправность напряжения питания
                            case (int)EventSubTyp.CONTROL_FAULT:  //10 - Запрос выполнен с ошибкой
                            case (int)EventSubTyp.INFORM_FAIL: //12 - Неисправность: информационный канал передачи данных
                            case (int)EventSubTyp.IO_FAULT: //16 - Неисправность в линии/цепи контроля
                            case (int)EventSubTyp.GROUND_FAULT: //27 - Неисправность в линии/цепи контроля: ЗАМЫКАНИЕ НА ЗЕМЛЮ
                            case (int)EventSubTyp.LACK_AC_POWER: //36 - Пропадание внешнего источника питания, добавлено в 308.50
                            case (int)EventSubTyp.POWER_BLACKOUT: //38 - Пропадание внешнего источника питания, добавлено в 308.43
                            case (int)EventSubTyp.POWER_OK: //40 - Исчезновение сетевого напряжения (восстановление)
                            case (int)EventSubTyp.BATTERY_LOW: //41 - Разряд основного аккумулятора
                            case (int)EventSubTyp.TAMPER_BOX_CASE: //43 - Объект заблокирован (взломан корпус)
                            case (int)EventSubTyp.TAMPER_ACTIVE: //45 - Вскрытие шкафа объекта охранного контрольного (ШООК)
                            case (int)EventSubTyp.TAMPER_LINE: //47 - Проникновение в линию связи
                            case (int)EventSubTyp.TAMPER_IO: //49 - Проникновение в линию/цепь контроля
                            case (int)EventSubTyp.TAMPER_DETECTOR: //65 - Проникновение в объект
                            case 66:
                            case (int)EventSubTyp.SHORT_CIRCUIT: //73 - Короткое замыкание в линии/цепи контроля
                            case (int)EventSubTyp.LACK_BATTERY: //76 - Разряд батареи ИБП, добавлено в 308.56
                            case (int)EventSubTyp.LINE_DISCONNECT: //78 - Обрыв в линиии/цепи контроля, добавлено в 308.74
                            case (int)EventSubTyp.TIMEOUT_DATA: //80 - Истекло время ожидания снятия конфигурации, добавлено в 308.80
                            case (int)EventSubTyp.LACK_TIMEGROUP: //81 - Тело группы отсутствует, добавлено в 308.81
                            case (int)EventSubTyp.LACK_AC_POWER_SHORT: //87 - Пропадание внешнего питания менее установленного времени, добавлено в 308.87
                                // Each listed subtype adds one failure, whatever sensor reported
                                // it.
                                nFailures++;
                                break;

                            // ВЫЕЗДЫ ГБР
                            case 32:
                            case 72:
                                nMobileGroups++;
                                break;
                        }
                    }
                }
            }

            // The last object is never followed by an ID change, so it is flushed here with the
            // same interval closing and threshold test as inside the loop.
            if (nObjectID != -1)
            {
                if (dtGuard.Year != 2000)
                {
                    TimeSpan dtGuardTime = new TimeSpan(dtEnd.Ticks - dtGuard.Ticks);
                    nTime += dtGuardTime.TotalSeconds;
                }

                int nN = 0;
                int nY = 0;
                if (nGuardTime > 0)
                {
                    nN++;
                    if (nTime > nGuardTime) nY++;
                }

                if (nAlarmCount > 0)
                {
                    nN++;
                    if (nAlarms > nAlarmCount) nY++;
                }

                if (nFailureCount > 0)
                {
                    nN++;
                    if (nFailures > nFailureCount) nY++;
                }

                if (nMobileGroupCount > 0)
                {
                    nN++;
                    if (nMobileGroups > nMobileGroupCount) nY++;
                }

                if (nConfirmedAlarmCount > 0)
                {
                    nN++;
                    if (nConfirmedAlarms > nConfirmedAlarmCount) nY++;
                }

                if (nUnconrimedAlarmCount > 0)
                {
                    nN++;
                    if (nUnconrimedAlarms > nUnconrimedAlarmCount) nY++;
                }

                if (nScheduleAlarmCount > 0)
                {
                    nN++;
                    if (nScheduleAlarms > nScheduleAlarmCount) nY++;
                }


                if (_parameterMode == 0 // логическое И
                     ? (nY == nN)        // Для логического И выводим только те объекты, где выполняем все условия
                     : (nY > 0)          // Для логического ИЛИ выводим объекты, где выполняем хотя бы одно условие
                   )
                {
                    // The row layout matches the in-loop flush, and the two must change together
                    // to keep the columns aligned.
                    dataTable.Rows.Add(new object[] { strName,
                                    new ObjectNumberType(propertyObject.GetObjectNumberByID(nObjectID)),
                                    strAddress,
                                    (int)nTime / 3600,
                                    nAlarms,
                                    nFailures,
                                    nMobileGroups,
                                    nConfirmedAlarms, nUnconrimedAlarms, nScheduleAlarms });
                }
            }
            // Returns true even when no event was read or no object passed the filter.
            return true;
        }
    }
}
