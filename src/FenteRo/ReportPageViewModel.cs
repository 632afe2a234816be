/*
 * Backs a report page: it holds the report list and selected report, the period choice, an
 * object/device/contractor/person tree, a user list and type filters, and turns the current
 * selections into SQL WHERE fragments and report runs. Trees and lists are built through the
 * service helper, so a caller creates the page with the helper constructor and calls Initialize
 * before showing it. Most members index _reports with _selectedReport and expect at least one
 * report to exist. The period index and the manual start and end times are static, so every
 * instance of the page shares them. Property setters chain list rebuilds and then raise change
 * notifications for the bindings.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SharpUtils;
using System.Windows.Media;
using System.Data;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Mirevel.Pcn;

namespace FenteRo
{
    /// <summary>
    /// Most properties here are computed from the selected report or from the tree, and their
    /// setters are empty or only raise notifications. The data lives in the public fields, which
    /// ReportViewModel also reads and writes through the this reference passed to it.
    /// </summary>
    public class ReportPageViewModel : ViewModelBase
    {
        /// <summary>
        /// The numeric values are stored as ListNode.Id in _periodTypeList. The static _periodType
        /// holds a position in that list, not one of these values, and GetReportPeriodType maps the
        /// position back to a value.
        /// </summary>
        public enum ReportPeriodType
        {
            /// <summary>
            /// Means "now": the start and end both fall within today.
            /// </summary>
            Current     = 0,
            /// <summary>
            /// The only kind that takes its bounds from the user-editable _startTime and _endTime
            /// rather than from today's date.
            /// </summary>
            Manual      = 1,
            OneDay      = 2,
            ThreeDay    = 3,
            OneWeek     = 4,
            TwoWeek     = 5,
            OneMonth    = 6,
            TwoMonth    = 7,
            ThreeMonth  = 8
        }

        /// <summary>
        /// Тип периода
        /// </summary>
        static public int _periodType = (int) ReportPeriodType.Current;
        /// <summary>
        /// Начало произвольного периода
        /// </summary>
        static public DateTime _startTime;
        /// <summary>
        /// Конец произвольного периода
        /// </summary>
        static public DateTime _endTime;
        /// <summary>
        /// Выбранный отчет
        /// </summary>
        public int _selectedReport;

        /// <summary>
        /// Тип пользователя
        /// </summary>
        public int _userType;
        /// <summary>
        /// Использовать в отчете все объекты
        /// </summary>
        public bool _isSelectedAllObjects;
        /// <summary>
        /// Использовать в отчете все параметры
        /// </summary>
        public bool _isSelectedAllParameters;
        /// <summary>
        /// Использовать в отчете все события
        /// </summary>
        public bool _isSelectedAllEvents;
        /// <summary>
        /// Использовать в отчете всех пользователей
        /// </summary>
        public bool _isSelectedAllUsers;
        /// <summary>
        /// Модальное окно
        /// </summary>
        public bool _isModalMode;

        /// <summary>
        /// Раскрыт список типов объектов
        /// </summary>
        public bool _objectTypeDropOpen;
        /// <summary>
        /// Фильтр объектов
        /// </summary>
        public string _filter;
        /// <summary>
        /// Тип фильтра объектов
        /// </summary>
        public int _filterType;
        /// <summary>
        /// Объектный фильтр списков
        /// </summary>
        public string _objectFilter;

        /// <summary>
        /// Every tree, list, skin colour, config and event query goes through this helper. The
        /// parameterless constructor leaves it null, so only the skin brushes and GetConfig handle
        /// its absence.
        /// </summary>
        public ILorrelorServiceHelper _serviceHelper;
        /// <summary>
        /// Список отчетов
        /// </summary>
        public ObservableCollection<ReportViewModel> _reports;

        /// <summary>
        /// Список объектов
        /// </summary>
        public ObservableCollection<TreeNode> _objectList;
        /// <summary>
        /// Список пользователей
        /// </summary>
        public ObservableCollection<ReportUserViewModel> _userList;
        /// <summary>
        /// Список клиентов
        /// </summary>
        public ObservableCollection<TreeNode> _clientList;
        /// <summary>
        /// Список типов объектов
        /// </summary>
        public ObservableCollection<ListNode> _objectTypeList;
        /// <summary>
        /// Список типов пользователей
        /// </summary>
        public ObservableCollection<ListNode> _userTypeList;
        /// <summary>
        /// Список типов клиентов
        /// </summary>
        public ObservableCollection<ListNode> _clientTypeList;
        /// <summary>
        /// Список смен
        /// </summary>
        public ObservableCollection<ListNode> _shiftList;
        /// <summary>
        /// Сортировка
        /// </summary>
        public SortDescriptionCollection _sortList;
        /// <summary>
        /// Список типов периода
        /// </summary>
        public ObservableCollection<ListNode> _periodTypeList;     // Список типов периода

        /// <summary>
        /// Таблица с данными отчета
        /// </summary>
        public DataTable _reportTable;                         // Список строк

        /// <summary>
        /// Выходной файл отчета
        /// </summary>
        public string _outFileName;                       // Выходной файл отчета

        #region Constructors

        /// <summary>
        /// Creates empty collections but no user type list, no client type list and no service
        /// helper. The shared _startTime and _endTime are not touched here.
        /// </summary>
        public ReportPageViewModel()
        {
            // The report table is passed by ref to ReportViewModel.DoReport, which fills it.
            _reportTable = new DataTable();

            _reports = new ObservableCollection<ReportViewModel>();
            _objectList = new ObservableCollection<TreeNode>();
            _userList = new ObservableCollection<ReportUserViewModel>();
            _objectTypeList = new ObservableCollection<ListNode>();
            _clientList = new ObservableCollection<TreeNode>();
            _shiftList = new ObservableCollection<ListNode>();
            _sortList = new SortDescriptionCollection();
            _periodTypeList = new ObservableCollection<ListNode>();

            _filter = "";
            _objectFilter = "";
            _outFileName = "";

            // Filtering starts by object group, so UpdateObjectTree takes the BuildObjectTree
            // branch until FilterType changes.
            _filterType = (int)AlmeviaObjectFilter.FilterByGroup;
        }

        /// <summary>
        /// The reports collection is kept by reference, not copied, so templates, fields and events
        /// edited here change the caller's ReportViewModel objects.
        /// </summary>
        public ReportPageViewModel(ILorrelorServiceHelper serviceHelper, ObservableCollection<ReportViewModel> reports)
    {
            _reports = reports;

            _reportTable = new DataTable();

            _objectList = new ObservableCollection<TreeNode>();
            _objectTypeList = new ObservableCollection<ListNode>();
            _userTypeList = new ObservableCollection<ListNode>();
            _userList = new ObservableCollection<ReportUserViewModel>();
            _clientList = new ObservableCollection<TreeNode>();
            _shiftList = new ObservableCollection<ListNode>();
            _sortList = new SortDescriptionCollection();
            _periodTypeList = new ObservableCollection<ListNode>();

            // _startTime and _endTime are static, so building any page resets the manual period of
            // every page to today.
            _startTime = DateTime.Now.Date;
            _endTime = DateTime.Now.Date;

            // With 23:59:59 added the end bound covers the whole of today to the second. The query
            // strings are formatted without fractions, so nothing later in that second is lost.
            TimeSpan tm = new TimeSpan(23, 59, 59);
            _endTime += tm;

            _serviceHelper = serviceHelper;

            // -1 is passed to BuildUserList as the user type until UserType is set.
            _userType = -1;

            _filter = "";
            _objectFilter = "";
            _outFileName = "";

            _filterType = (int)AlmeviaObjectFilter.FilterByGroup;
    }

        #endregion // Constructors

        #region SevDeskModel Handling

        /// <summary>
        /// Re-raises the four skin brush properties so bindings fetch new colours from the helper.
        /// It then rebuilds the object tree with the current filter type, keeping checked objects.
        /// </summary>
        public void OnUpdateSkin()
        {
            OnPropertyChanged("SkinBackground");
            OnPropertyChanged("SkinBackgroundDark");
            OnPropertyChanged("SkinText");
            OnPropertyChanged("SkinTextInvers");

            UpdateObjectTree();
        }

    #region Общие функции

        // Получить название типа объекта по его коду
        public string GetObjectTypeName(int nID)
        {
            ListNode objectType = null;
            try {
                // Where(...).First() throws InvalidOperationException when no type has this id.
                // The catch turns that into "". With duplicate ids the first entry wins.
                objectType = _objectTypeList.Where(x => x.Id == nID).First();
            }
            catch {
                //May be InvalidOperationException
            }
            if (objectType == null) return "";
            return objectType.Text;
        }

        // Получить название типа пользователя по его коду
        public string GetUserTypeName(int nID)
        {
            // Reads _userTypeList, which only the helper constructor creates and Initialize fills.
            ListNode userType = null;
            try {
                userType = _userTypeList.Where(x => x.Id == nID).First();
            }
            catch {
                // May be InvalidOperationException
            }
            if (userType == null) return "";
            return userType.Text;
        }

        // Получить тип пользователя по имени пользователя
        // возвращает строку содержащую код типа
        public string GetUserTypeByName(string name)
        {
            // Matches on the exact user name, case included, and returns that user's type code as
            // a string. An unknown name gives "".
            ReportUserViewModel user = null;
            try {
                user = _userList.Where(x => x._name == name).First();
            }
            catch {
                // May be InvalidOperationException
            }
            if (user == null) return "";
            return user._type;
        }

        // Определение, выбран ли пользователь в списке
        public bool FindUserByName(string name)
        {
            // Reports whether the first user with this name is checked in the list. A name that is
            // not in the list counts as not checked.
            ReportUserViewModel user = null;
            try {
                user = _userList.Where(x => x._name == name).First();
            }
            catch {
                // May be InvalidOperationException
            }
            if (user == null) return false;
            return user.IsSelected;
        }

        // Получить выбранный типа отчета
        public ReportPeriodType GetReportPeriodType()
        {
            // _periodType is an index into the current period list, which differs per report. For
            // a report with IsPeriod but without IsCurrentState, index 0 maps to Manual and index
            // 2 to ThreeDay. An index outside the list, including any index while the list is
            // empty, falls back to Current.
            if (_periodType < 0 || _periodType >= _periodTypeList.Count)
                return ReportPeriodType.Current;
            return (ReportPeriodType)_periodTypeList[_periodType].Id;
        }

        // Получить время начала выбранного периода времени
        public DateTime GetStartTime()
        {
            // Every preset period counts back from today at 00:00, not from the current time of
            // day.
            DateTime startTime = DateTime.Now.Date;
            switch (GetReportPeriodType())
            {
                // Rebuilds midnight of a value that is already midnight, so OneDay starts exactly
                // like Current.
                case ReportPeriodType.OneDay: startTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, 0, 0, 0); break;
                case ReportPeriodType.ThreeDay: startTime = startTime.AddDays(-3); break;
                case ReportPeriodType.OneWeek: startTime = startTime.AddDays(-7); break;
                case ReportPeriodType.TwoWeek: startTime = startTime.AddDays(-14); break;
                // AddMonths keeps the day of month when it can and otherwise clamps it. Counting
                // one month back from day 31 into a 30-day month gives day 30.
                case ReportPeriodType.OneMonth: startTime = startTime.AddMonths(-1); break;
                case ReportPeriodType.TwoMonth: startTime = startTime.AddMonths(-2); break;
                case ReportPeriodType.ThreeMonth: startTime = startTime.AddMonths(-3); break;
                case ReportPeriodType.Current: break;
                // Only Manual reaches this branch, because every other enum value has its own
                // case.
                default: startTime = _startTime; break;
            }
            return startTime;
        }

        // Получить время конца выбранного периода времени
        public DateTime GetEndTime()
        {
            // Preset periods all end at today 23:59:59. ThreeDay therefore spans from three days
            // ago at 00:00 through the end of today.
            DateTime endTime = DateTime.Now.Date;
            TimeSpan tm = new TimeSpan(23, 59, 59);
            endTime += tm;
            switch (GetReportPeriodType())
            {
                case ReportPeriodType.Current:
                case ReportPeriodType.OneDay:
                case ReportPeriodType.ThreeDay:
                case ReportPeriodType.OneWeek:
                case ReportPeriodType.TwoWeek:
                case ReportPeriodType.OneMonth:
                case ReportPeriodType.TwoMonth:
                case ReportPeriodType.ThreeMonth:
                    break;
                // Manual returns the shared _endTime, which the EndTime property or the helper
                // constructor last set.
                default: endTime = _endTime; break;
            }
            return endTime;
        }

        // Получить список выбранных объектов
        public string GetObjectListAsString()
        {
            // Joins the ids of checked object leaves in tree order: checked objects 3, 8 and 15
            // give "3,8,15". With no checked objects the result is "", and the WHERE builders then
            // skip their object clause.
            string strObjectList = "";

            ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
            GetSelectedObjectNodes(null, ref selectedObjectList);
            foreach (TreeNode node in selectedObjectList)
            {
                if (strObjectList.Length > 0) strObjectList += ",";
                strObjectList += node.Id.ToString();
            }

            return strObjectList;
        }

        // Получить список выбранных объектов
        public string GetContractorListAsString()
        {
            string strObjectList = "";

            ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
            GetSelectedObjectNodes(null, ref selectedObjectList);
            foreach (TreeNode node in selectedObjectList)
            {
                if (strObjectList.Length > 0) strObjectList += ",";
                strObjectList += "\'";
                // Single quotes are doubled so that each number stays one string literal: O'Neil
                // becomes 'O''Neil'. A null Number appends nothing, which leaves the empty literal
                // ''.
                strObjectList += node.Number == null ? null : node.Number.Replace("'", "''");
                strObjectList += "\'";
            }

            return strObjectList;
        }

        // Получить список выбранных объектов
        public string GetPersoneListAsString()
        {
            string strObjectList = "";

            ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
            GetSelectedObjectNodes(null, ref selectedObjectList);
            foreach (TreeNode node in selectedObjectList)
            {
                if (strObjectList.Length > 0) strObjectList += ",";
                strObjectList += "\'";
                strObjectList += node.Number == null ? null : node.Number.Replace("'", "''");
                strObjectList += "\'";
            }

            return strObjectList;
        }
        // Получить список выбранных событий
        public string GetEventListAsString()
        {
            string strEventIDList = "";

            // These counters are incremented but never read. The result depends only on which
            // events are checked.
            int nSelectedCount = 0;
            int nCount = 0;
            // Reads the events of the selected report. Each _id is joined unchanged, and
            // GetWhereString compares it with event_type*65536 + event_subtype.
            foreach (ReportEventViewModel evt in _reports[_selectedReport]._events)
            {
                if (evt.IsSelected)
                {
                    if (strEventIDList.Length > 0) strEventIDList += ",";
                    strEventIDList += evt._id.ToString();
                    nSelectedCount++;
                }
                nCount++;
            }

            return strEventIDList;
        }

        // Получить список выбранных пользователей
        public string GetUserListAsString()
        {
            string strUserList = "";

            int nSelectedCount = 0;
            int nCount = 0;
            // Unlike the object lists, users come from the flat _userList, not from the tree.
            foreach (ReportUserViewModel user in _userList)
            {
                if (user.IsSelected)
                {
                    if (strUserList.Length > 0) strUserList += ",";
                    // User names are quoted and their apostrophes doubled, so a list with two
                    // checked users reads 'a','b''c'.
                    strUserList += "\'" + (user._name == null ? null : user._name.Replace("'", "''")) + "\'";
                    nSelectedCount++;
                }
                nCount++;
            }

            return strUserList;
        }

        #endregion // Общие функции

    #region Объекты
        // Выделенные объекты
        public void GetSelectedObjectNodes(ObservableCollection<TreeNode> objectList, ref ObservableCollection<TreeNode> selectedObjectList)
        {
            ObservableCollection<TreeNode> tempObjectList = objectList;
            // A null list means "start at the root", so callers pass null to search the whole
            // tree.
            if (tempObjectList == null) tempObjectList = _objectList;
            foreach (TreeNode objectNode in tempObjectList)
            {
                if (!objectNode.IsObject)
                    GetSelectedObjectNodes(objectNode.Children, ref selectedObjectList);
                // Объект?
                else
                {
                    // Выделен?
                    if (objectNode.IsChecked == true)
                        selectedObjectList.Add(objectNode);
                }
            }
        }
        // Все объекты
        public void GetObjectNodes(ObservableCollection<TreeNode> objectList, ref ObservableCollection<TreeNode> fullObjectList)
        {
            ObservableCollection<TreeNode> tempObjectList = objectList;
            if (tempObjectList == null) tempObjectList = _objectList;
            foreach (TreeNode objectNode in tempObjectList)
            {
                if (!objectNode.IsObject)
                    GetObjectNodes(objectNode.Children, ref fullObjectList);
                // Объект?
                else
                {
                    fullObjectList.Add(objectNode);
                }
            }
        }
        // Найти объект по ID
        public TreeNode GetObjectNodeByID(ObservableCollection<TreeNode> objectList, int nID)
        {
            ObservableCollection<TreeNode> tempObjectList = objectList;
            if (tempObjectList == null) tempObjectList = _objectList;
            foreach (TreeNode objectNode in tempObjectList)
            {
                if (!objectNode.IsObject)
                {
                    TreeNode node = GetObjectNodeByID(objectNode.Children, nID);
                    if (node != null)
                        return node;
                }
                // Объект?
                else
                {
                    if (objectNode.Id == nID)
                        return objectNode;
                }
            }
            return null;
        }
        // Пометить объект по ID
        public TreeNode SelectObjectNodeByID(ObservableCollection<TreeNode> objectList, int nID, bool selected)
        {
            ObservableCollection<TreeNode> tempObjectList = objectList;
            if (tempObjectList == null) tempObjectList = _objectList;
            foreach (TreeNode objectNode in tempObjectList)
            {
                if (!objectNode.IsObject)
                {
                    TreeNode node = SelectObjectNodeByID(objectNode.Children, nID, selected);
                    if (node != null)
                        return node;
                }
                // Объект?
                else
                {
                    if (objectNode.Id == nID)
                    {
                        objectNode.IsChecked = selected;
                        return objectNode;
                    }
                }
            }
            return null;
        }
        // Получить имя объекта по ID
        public string GetObjectNameByID(int nID)
        {
            string strName = "";
            TreeNode node = GetObjectNodeByID(null, nID);
            if (node != null) strName = node.Text;
            return strName;
        }

        // Получить название группы объектов по ID объекта
        public string GetObjectGroupNameByObjectID(int nID)
        {
            string strName = "";
            foreach (TreeNode node in _objectList)
            {
                if (GetObjectNodeByID(node.Children, nID) != null)
                {
                    strName = node.Text;
                    break;
                }
            }
            return strName;
        }
        // Получить имя объекта по ID
        public string GetObjectNameByID(int nID, ObservableCollection<TreeNode> objectGroupList)
        {
            string strName = "";
            TreeNode node = GetObjectNodeByID(objectGroupList, nID);
            if (node != null) strName = node.Text;
            return strName;
        }
        // Получить имя объекта по ID
        public string GetObjectNumberByID(int nID, ObservableCollection<TreeNode> objectList)
        {
            string strName = "";
            TreeNode node = GetObjectNodeByID(objectList, nID);
            if (node != null) strName = node.Number;
            return strName;
        }

        // Получить информацию об объекте по ID
        public System.Xml.Linq.XDocument GetObjectXmlByID(int nID, ObservableCollection<TreeNode> objectList)
        {
            System.Xml.Linq.XDocument nodeInfo = null;
            TreeNode node = GetObjectNodeByID(objectList, nID);
            if (node != null) nodeInfo = node.Info;
            return nodeInfo;
        }

        // Получить имя объекта по ID
        public string GetObjectNumberByID(int nID)
        {
            string strNumber = "";
            TreeNode node = GetObjectNodeByID(null, nID);
            if (node != null) strNumber = node.Number;
            return strNumber;
        }

        /// <summary>
        /// Only the top-level nodes are checked here, not leaves. An id that matches none of them,
        /// or a group whose Code is 0, both give 0.
        /// </summary>
        public int GetObjectGroupCodeByID(int nID)
        {
            foreach (TreeNode node in _objectList)
            {
                if (node.Id == nID)
                {
                    return node.Code;
                }
            }
            return 0;
        }

        // Получить код объекта по ID
        public int GetObjectCodeByID(int nID)
        {
            TreeNode node = GetObjectNodeByID(null, nID);
            if (node != null)
            {
                return node.Code;
            }
            return 0;
        }

        // Получить информацию об объекте по ID
        public System.Xml.Linq.XDocument GetObjectXmlByID(int nID)
        {
            TreeNode node = GetObjectNodeByID(null, nID);
            if (node != null)
                return node.Info;
            return null;
        }
        #endregion // Объекты

    #region Запросы
        // Построить выражение WHERE без фильтрации по времени
        public string GetWhereString(bool bUseObjectList = false, bool bUseEventList = false, bool bUseUserList = false, string order_by = "event_time")
        {
            string strWhereString = "";

            // The start and end are each computed twice. Rows pass when event_create_time lies in
            // the period, or when that column's year is 2000 and event_time lies in the period
            // instead. Only event_type values below 255 are kept.
            strWhereString = string.Format("event_type < 255 AND ((event_create_time>=\'{0}\' AND event_create_time<=\'{1}\') OR (date_part(\'year\',event_create_time)=2000 AND event_time>=\'{2}\' AND event_time<=\'{3}\'))", GetStartTime().ToString("yyyy-MM-dd HH:mm:ss"), GetEndTime().ToString("yyyy-MM-dd HH:mm:ss"), GetStartTime().ToString("yyyy-MM-dd HH:mm:ss"), GetEndTime().ToString("yyyy-MM-dd HH:mm:ss"));

            if (bUseObjectList)
            {
                string selectedObjects = GetObjectListAsString();
                if (selectedObjects.Length > 0)
                {
                    strWhereString += " AND ";
                    // Any filter type other than FilterByGroup, including contractor and person,
                    // filters on the device columns.
                    if ((AlmeviaObjectFilter)_filterType == AlmeviaObjectFilter.FilterByGroup)
                        strWhereString += "(object_id IN (" + selectedObjects + "))";
                    else
                        strWhereString += "(device_id IN (" + selectedObjects + "))";
                }

                string objectFilterString = _filter;
                objectFilterString = objectFilterString.Trim(' ');
                if (objectFilterString.Length > 0)
                {
                    int nFilter = -1;
                    // The free-text filter must be a whole number: " 12 " gives object_number =
                    // 12, while "ab" fails to parse and gives object_number = -1.
                    try { nFilter = int.Parse(objectFilterString); } catch { nFilter = -1; }
                    strWhereString += " AND ";
                    if ((AlmeviaObjectFilter)_filterType == AlmeviaObjectFilter.FilterByGroup)
                        strWhereString += "(object_number = " + nFilter + ")";
                    else
                        strWhereString += "(device_number = " + nFilter + ")";
                }
            }

            if (bUseEventList)
            {
                string selectedEvents = GetEventListAsString();
                if (selectedEvents.Length > 0)
                {
                    strWhereString += " AND ";
                    // Event ids are compared with the type in the high 16 bits plus the subtype.
                    // Type 3 with subtype 98 gives 3*65536 + 98 = 196706.
                    strWhereString += "((event_type*65536 + event_subtype) IN (" + selectedEvents + "))";
                }
            }

            if (bUseUserList)
            {
                string selectedUsers = GetUserListAsString();
                if (selectedUsers.Length > 0)
                {
                    strWhereString += " AND ";
                    strWhereString += "info IN (" + selectedUsers + ")";
                }
                else
                {
                    // With user filtering on and no user checked, the always-false 1=0 makes the
                    // query return no rows. Empty object or event selections, by contrast, add no
                    // clause at all.
                    strWhereString += " AND 1=0";
                }
            }

            if (order_by.Length > 0)
                strWhereString = strWhereString + " ORDER BY " + order_by;

            return strWhereString;
        }

        // Построить выражение WHERE по интервалу времени
        public string GetDateTimeWhereString(string strDateTimeFiled = "")
        {
            // strWhereString is still "" at the next check, so the result is either "" (empty
            // field name) or one range clause such as "(t>='start' AND t<='end')".
            string strWhereString = "";

            if (strDateTimeFiled.Length > 0)
            {
                if (strWhereString.Length > 0) strWhereString += " AND ";
                strWhereString += "(" + strDateTimeFiled + ">=\'" + GetStartTime().ToString("yyyy-MM-dd HH:mm:ss")
                    + "\' AND " + strDateTimeFiled + "<=\'" + GetEndTime().ToString("yyyy-MM-dd HH:mm:ss") + "\')";
            }

            return strWhereString;
        }

        // Построить выражение WHERE по выбранным объектам
        public string GeObjectWhereString(string strObjectIdField = "")
        {
            string strWhereString = "";

            if (strObjectIdField.Length > 0)
            {
                // Все выбранные объекты
                string strObjectList = GetObjectListAsString();
                if (strObjectList.Length > 0)
                {
                    if (strWhereString.Length > 0) strWhereString += " AND ";
                    strWhereString += "(" + strObjectIdField + " IN (" + strObjectList + "))";
                }
            }

            return strWhereString;
        }
        // Построить выражение WHERE по выбранным объектам
        public string GetContractorWhereString(string strContractorIdField = "")
        {
            string strWhereString = "";

            if (strContractorIdField.Length > 0)
            {
                // Все выбранные объекты
                string strObjectList = GetContractorListAsString();
                if (strObjectList.Length > 0)
                {
                    if (strWhereString.Length > 0) strWhereString += " AND ";
                    strWhereString += "(" + strContractorIdField + " IN (" + strObjectList + "))";
                }
            }

            return strWhereString;
        }

        // Построить выражение WHERE по выбранным объектам
        public string GetPersoneWhereString(string strPersoneIdField = "")
        {
            string strWhereString = "";

            if (strPersoneIdField.Length > 0)
            {
                // Все выбранные объекты
                string strObjectList = GetPersoneListAsString();
                if (strObjectList.Length > 0)
                {
                    if (strWhereString.Length > 0) strWhereString += " AND ";
                    strWhereString += "(" + strPersoneIdField + " IN (" + strObjectList + "))";
                }
            }

            return strWhereString;
        }

        /// <summary>
        /// Takes the device of the first checked object and builds a query for its newest row on
        /// one channel. Device 17 and channel 2 give "device_id=17 AND channel_net=2 ORDER BY
        /// create_time DESC LIMIT 1". With nothing checked the device id stays -1.
        /// </summary>
        public string GetDeviceCurrentSignalWhereString(int nChannelNet)
        {
            // Выбранный объект
            int nDeviceID = -1;

            // Здесь будет выбранный объект
            ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
            GetSelectedObjectNodes(null, ref selectedObjectList);
            foreach (TreeNode node in selectedObjectList)
            {
                // The id is read with UtilsHelper.ElementValueByNameAttribute from the
                // objectlist/object element of the node's Info. A node without that XML makes
                // Element(...) return null before the lookup.
                nDeviceID = Convert.ToInt32(UtilsHelper.ElementValueByNameAttribute(node.Info.Element("objectlist").Element("object"), "DeviceID"));
                break;
            }
            return String.Format("device_id={0} AND channel_net={1} ORDER BY create_time DESC LIMIT 1", nDeviceID, nChannelNet);
        }

        /// <summary>
        /// Same device lookup as above, but it returns every row for that device in the selected
        /// period, oldest first.
        /// </summary>
        public string GetDeviceSignalWhereString()
        {
            // Выбранный объект
            int nDeviceID = -1;

            // Здесь будет выбранный объект
            ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
            GetSelectedObjectNodes(null, ref selectedObjectList);
            foreach (TreeNode node in selectedObjectList)
            {
                nDeviceID = Convert.ToInt32(UtilsHelper.ElementValueByNameAttribute(node.Info.Element("objectlist").Element("object"), "DeviceID"));
                break;
            }

            return "(create_time>=\'" + GetStartTime().ToString("yyyy-MM-dd HH:mm:ss")
                   + "\' AND create_time<=\'" + GetEndTime().ToString("yyyy-MM-dd HH:mm:ss")
                   + "\') AND device_id=" + nDeviceID
                   + " ORDER BY create_time";
        }
        #endregion //Запросы

        #endregion SevDeskModel Handling

        #region SevDeskViewModel Properties

    #region Объекты
        /// <summary>
        /// Список объектов
        /// </summary>
        public ObservableCollection<TreeNode> ObjectGroupList
        {
            // These list properties hand out the live collections. Their empty setters let two-way
            // bindings write without effect.
            get { return _objectList; }
            set { }
        }

        /// <summary>
        /// Список клиентов
        /// </summary>
        public ObservableCollection<TreeNode> ClientList
        {
            get { return _clientList; }
            set { }
        }

        /// <summary>
        /// Список пользователей
        /// </summary>
        public ObservableCollection<ReportUserViewModel> UserList
        {
            get { return _userList; }
            set { }
        }

        /// <summary>
        /// Counts checked leaves across the whole tree. PrepareReport uses it to require exactly
        /// one object for single-selection reports.
        /// </summary>
        public int GetSelectedObjectCount()
        {
            int nCount = 0;

            ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
            GetSelectedObjectNodes(null, ref selectedObjectList);
            nCount = selectedObjectList.Count;

            return nCount;
        }

        /// <summary>
        /// The first checked leaf in depth-first order, or -1 when none is checked.
        /// </summary>
        public int GetFirstSelectedObjectID()
        {
            int nObjID = -1;

            ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
            GetSelectedObjectNodes(null, ref selectedObjectList);
            if (selectedObjectList.Count > 0)
                nObjID = selectedObjectList[0].Id;

            return nObjID;
        }

        public string GetFirstSelectedObjectName()
        {
            string strName = "";

            ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
            GetSelectedObjectNodes(null, ref selectedObjectList);
            if (selectedObjectList.Count > 0)
                strName = selectedObjectList[0].Text;

            return strName;
        }

        public System.Xml.Linq.XDocument GetFirstSelectedObjectInfo()
        {
            System.Xml.Linq.XDocument nodeInfo = null;

            ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
            GetSelectedObjectNodes(null, ref selectedObjectList);
            if (selectedObjectList.Count > 0)
                nodeInfo = selectedObjectList[0].Info;

            return nodeInfo;
        }

        /// <summary>
        /// Each command is created once on first read and then reused. Its can-execute check always
        /// returns true.
        /// </summary>
        ICommand _checkParameterListCommand;

        public ICommand CheckParameterListCommand
        {
            get
            {
                if (_checkParameterListCommand == null)
                {
                    _checkParameterListCommand = new RelayCommand(
                        () => CheckParameterList(),
                        () => CanCheckParameterList());
                }
                return _checkParameterListCommand;
            }
        }

        ICommand _checkEventListCommand;

        public ICommand CheckEventListCommand
        {
            get
            {
                if (_checkEventListCommand == null)
                {
                    _checkEventListCommand = new RelayCommand(
                        () => CheckEventList(),
                        () => CanCheckEventList());
                }
                return _checkEventListCommand;
            }
        }

        ICommand _checkUserListCommand;

        public ICommand CheckUserListCommand
        {
            get
            {
                if (_checkUserListCommand == null)
                {
                    _checkUserListCommand = new RelayCommand(
                        () => CheckUserList(),
                        () => CanCheckUserList());
                }
                return _checkUserListCommand;
            }
        }

        ICommand _checkObjectListCommand;

        public ICommand CheckObjectListCommand
        {
            get
            {
                if (_checkObjectListCommand == null)
                {
                    _checkObjectListCommand = new RelayCommand(
                        () => CheckObjectList(),
                        () => CanCheckObjectList());
                }
                return _checkObjectListCommand;
            }
        }

        private bool CanCheckParameterList()
        {
            return true;
        }
        private void CheckParameterList()
        {
            // The Check* handlers change nothing themselves. They only prompt the bound
            // IsSelectedAll* getter to recount, after the user has changed a single check box.
            OnPropertyChanged("IsSelectedAllParameters");
        }

        private bool CanCheckEventList()
        {
            return true;
        }
        private void CheckEventList()
        {
            OnPropertyChanged("IsSelectedAllEvents");
        }

        private bool CanCheckUserList()
        {
            return true;
        }
        private void CheckUserList()
        {
            OnPropertyChanged("IsSelectedAllUsers");
        }

        private bool CanCheckObjectList()
        {
            return true;
        }
        private void CheckObjectList()
        {
            OnPropertyChanged("IsSelectedAllObjects");
        }

        ICommand _addTemplateCommand;

        public ICommand AddTemplateCommand
        {
            get
            {
                if (_addTemplateCommand == null)
                {
                    _addTemplateCommand = new RelayCommand(
                        () => DoAddTemplate(),
                        () => CanAddTemplate());
                }
                return _addTemplateCommand;
            }
        }

        ICommand _saveTemplateCommand;

        public ICommand SaveTemplateCommand
        {
            get
            {
                if (_saveTemplateCommand == null)
                {
                    _saveTemplateCommand = new RelayCommand(
                        () => DoSaveTemplate(),
                        () => CanSaveTemplate());
                }
                return _saveTemplateCommand;
            }
        }

        ICommand _saveasTemplateCommand;

        public ICommand SaveAsTemplateCommand
        {
            get
            {
                if (_saveasTemplateCommand == null)
                {
                    _saveasTemplateCommand = new RelayCommand(
                        () => DoSaveAsTemplate(),
                        () => CanSaveAsTemplate());
                }
                return _saveasTemplateCommand;
            }
        }

        ICommand _delTemplateCommand;

        public ICommand DelTemplateCommand
        {
            get
            {
                if (_delTemplateCommand == null)
                {
                    _delTemplateCommand = new RelayCommand(
                        () => DoDelTemplate(),
                        () => CanDelTemplate());
                }
                return _delTemplateCommand;
            }
        }

        private bool CanAddTemplate()
        {
            return true;
        }
        private void DoAddTemplate()
        {
            // The suggested name is the report name with " - Новый шаблон" appended. The user may
            // edit it in the dialog.
            string strNewName = _reports[_selectedReport]._name + " - Новый шаблон";
            bool bSaveByObjects = false;
            bool bIsUnique = true;
            // The dialog reopens until the name is unique among the report's templates, compared
            // exactly. Cancelling at any point returns without adding anything.
            do
            {
                PromptDialog dlg = new PromptDialog("Сохранение шаблона", "Имя шаблона", strNewName, "Сохранять выбранные объекты");
                if (dlg.ShowDialog() != true) return;
                strNewName = dlg.resultText;
                bSaveByObjects = dlg.resultFlag;

                IEnumerable<ListNode> query = _reports[_selectedReport]._templates.Where(x => x.Text == strNewName);
                if (query != null && query.Count() > 0)
                {
                    MessageBox.Show("Шаблон с таким именем уже существует", "Внимание");
                    bIsUnique = false;
                }
                else bIsUnique = true;
            } while (!bIsUnique);
            // InsertTemplate receives this page, so it can read the current selections. Its return
            // value becomes the current template index before the bindings are notified.
            _reports[_selectedReport].TemplateIndex = _reports[_selectedReport].InsertTemplate(this, strNewName, bSaveByObjects);
            OnPropertyChanged("TemplateList");
            OnPropertyChanged("TemplateIndex");
        }

        private bool CanSaveTemplate()
        {
            return true;
        }
        private void DoSaveTemplate()
        {
            // A null file name is passed here, while Save As passes a chosen path. Both routes use
            // the current TemplateIndex, even when it is -1.
            _reports[_selectedReport].SaveTemplate(this, _reports[_selectedReport].TemplateIndex, null);
        }

        private bool CanSaveAsTemplate()
        {
            return true;
        }
        private void DoSaveAsTemplate()
        {
            // A negative index means no template is selected, so there is no name to offer in the
            // dialog.
            if (_reports[_selectedReport].TemplateIndex < 0) return;

            // Uses the Windows Forms file dialog, whose result is compared with DialogResult.OK
            // rather than a WPF bool?.
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();

            dlg.FileName = _reports[_selectedReport]._templates[_reports[_selectedReport].TemplateIndex].Text;
            dlg.DefaultExt = ".ptpl";
            dlg.Filter = "Файлы шаблонов (*.ptpl)|*.ptpl|Все файлы (*.*)|*.*";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = dlg.FileName;
                _reports[_selectedReport].SaveTemplate(this, _reports[_selectedReport].TemplateIndex, fileName);
            }
        }

        private bool CanDelTemplate()
        {
            return true;
        }
        private void DoDelTemplate()
        {
            // Only -1 counts as "none". After deletion the index returns to -1 and the list and
            // index bindings refresh.
            if (_reports[_selectedReport].TemplateIndex == -1) return;

            if (MessageBox.Show("Вы действительно хотите удалить шаблон?", "Удаление шаблона", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            _reports[_selectedReport].DeleteTemplate(_reports[_selectedReport].TemplateIndex);
            _reports[_selectedReport].TemplateIndex = -1;
            OnPropertyChanged("TemplateList");
            OnPropertyChanged("TemplateIndex");
        }
        #endregion // Объекты

    #region Списки
        public ObservableCollection<ListNode> ObjectTypeList
        {
            get { return _objectTypeList; }
            set { }
        }

        public ObservableCollection<ListNode> PeriodTypeList
        {
            get { return _periodTypeList; }
            set { }
        }

        public ObservableCollection<ListNode> UserTypeList
        {
            get { return _userTypeList; }
            set { }
        }

        public ObservableCollection<ListNode> ClientTypeList
        {
            get { return _clientTypeList; }
            set { }
        }

        public ObservableCollection<ListNode> TemplateList
        {
            get
            {
                // A negative _selectedReport is not checked, but the SelectedReport setter never
                // stores one.
                if (_selectedReport >= _reports.Count) return null;
                return _reports[_selectedReport]._templates;
            }
            set { }
        }

        #endregion // Списки

        #region Отчеты
        /// <summary>
        /// Список отчетов
        /// </summary>
        public ObservableCollection<ReportViewModel> Reports
        {
            get { return _reports; }
            set { }
        }

        /// <summary>
        /// Поля отчета
        /// </summary>
        public ObservableCollection<ReportFieldViewModel> ReportFields
        {
            get
            {
                if (_selectedReport >= _reports.Count) return null;
                return _reports[_selectedReport]._fields;
            }
            set { }
        }

        /// <summary>
        /// События отчета
        /// </summary>
        public ObservableCollection<ReportEventViewModel> ReportEvents
        {
            get
            {
                if (_selectedReport >= _reports.Count) return null;
                return _reports[_selectedReport]._events;
            }
            set { }
        }

        /// <summary>
        /// Параметры отчета
        /// </summary>
        public ObservableCollection<ReportParameterViewModel> ReportParameters
        {
            get
            {
                if (_selectedReport >= _reports.Count) return null;
                return _reports[_selectedReport]._parameters;
            }
            set { }
        }

        /// <summary>
        /// Высота окна списка параметров
        /// </summary>
        public int ReportParameterListHeigt
        {
            get
            {
                if (_selectedReport >= _reports.Count) return 0;
                // Grows linearly with the number of report parameters: three parameters give 3*26
                // + 38 = 116, and none gives 38.
                return _reports[_selectedReport]._parameters.Count * 26 + 38;
            }
            set { }
        }

        public int SkinType
        {
            // Throws when there is no service helper, because GetConfig then returns null.
            get { return GetConfig()._skin; }
            set { }
        }
        public string ObjectSelectionType
        {
            get
            {
                if (_selectedReport >= _reports.Count) return "";
                // Reports limited to mobile objects get a different caption for the object picker.
                if (!_reports[_selectedReport].IsOnlyMobileObjects)
                    return "Выбор объектов";
                return "Выбор ГБР";
            }
            set { }
        }
        public string ReportTitle
        {
            get
            {
                if (_selectedReport >= _reports.Count) return "";
                return "Отчет \"" + _reports[_selectedReport].Name + "\"";
            }
            set { }
        }
        public int FilterType
        {
            get
            {
                return _filterType;
            }
            // Switching the filter type clears the free-text filter. It then reloads the type
            // list, whose UpdateObjectTypeText step already rebuilds the tree once, and rebuilds
            // the tree again with the old type so the old selection is not carried over.
            set
            {
                if (_filterType != value)
                {
                    int nOldFilterType = _filterType;
                    _filterType = value;
                    _filter = "";
                    UpdateObjectTypeList();
                    UpdateObjectTree(nOldFilterType);
                    OnPropertyChanged("FilterType");
                    OnPropertyChanged("ObjectType");
                    OnPropertyChanged("Filter");
                }
            }
        }
        public int PeriodType
        {
            get
            {
                return _periodType;
            }
            set
            {
                if (_periodType != value)
                {
                    // Stores a list index. The shared start and end times are then recomputed for
                    // the new period, which leaves them unchanged when the new period is Manual.
                    _periodType = value;
                    OnPropertyChanged("PeriodType");
                    OnPropertyChanged("IsPeriodEnabled");
                    _startTime = GetStartTime();
                    _endTime = GetEndTime();
                    OnPropertyChanged("StartTime");
                    OnPropertyChanged("EndTime");
                }
            }
        }

        public bool IsPeriodTypeEnabled
        {
            get
            {
                if (_selectedReport >= _reports.Count) return false;
                return _reports[_selectedReport].IsPeriod;
            }
            set { }
        }
        public bool IsPeriodEnabled
        {
            get
            {
                if (_selectedReport >= _reports.Count) return false;
                // The date pickers are enabled only for Manual, and only if the report supports
                // periods.
                return _reports[_selectedReport].IsPeriod && GetReportPeriodType() == ReportPeriodType.Manual;
            }
            set { }
        }
        public bool IsObjectExpanded
        {
            // The tree is expanded for device filtering or whenever an object filter string is
            // set.
            get { return _filterType == (int)AlmeviaObjectFilter.FilterByDevice || _objectFilter.Length > 0; }
            set { }
        }
        public string OutFileName
        {
            get
            {
                return _outFileName;
            }
            set
            {
                _outFileName = value;
            }
        }
        public bool IsModalMode
        {
            get
            {
                return _isModalMode;
            }
            set
            {
                _isModalMode = value;
            }
        }
        public bool IsEventList
        {
            get
            {
                if (_selectedReport >= _reports.Count) return true;
                return _reports[_selectedReport].IsEventList;
            }
            set { }
        }
        public bool IsParameterList
        {
            get
            {
                if (_selectedReport >= _reports.Count) return true;
                return _reports[_selectedReport]._parameters.Count > 0;
            }
            set { }
        }
        public bool IsSortable
        {
            get
            {
                if (_selectedReport >= _reports.Count) return true;
                return _reports[_selectedReport].IsSortable;
            }
            set { }
        }
        public bool IsObjectMultiSelection
        {
            get
            {
                if (_selectedReport >= _reports.Count) return true;
                return _reports[_selectedReport].IsObjectMultiSelection;
            }
            set { }
        }
        
        public int UserType
        {
            get
            {
                return _userType;
            }
            set
            {
                // A new user type rebuilds the user list, which replaces the users and their
                // checks.
                if (_userType != value)
                {
                    _userType = value;
                    OnPropertyChanged("UserType");
                    UpdateUserList();
                }
            }
        }
        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                // The free-text filter only feeds GetWhereString, so changing it does not rebuild
                // the tree.
                if (_filter != value)
                {
                    _filter = value;

                    OnPropertyChanged("Filter");
                    OnPropertyChanged("IsObjectExpanded");
                }
            }
        }
        public string ObjectFilter
        {
            get
            {
                return _objectFilter;
            }
            set
            {
                // The object filter narrows both the tree and the user list, so both are rebuilt
                // before the notifications.
                if (_objectFilter != value)
                {
                    _objectFilter = value;
                    UpdateObjectTree();
                    UpdateUserList();

                    OnPropertyChanged("ObjectFilter");
                    OnPropertyChanged("IsObjectExpanded");
                }
            }
        }
        public int TemplateIndex
        {
            get
            {
                if (_selectedReport >= _reports.Count) return 0;
                return _reports[_selectedReport].TemplateIndex;
            }
            // No equality check is made, so writing the same index reloads the template and
            // overwrites unsaved selection changes. Fields, comment and event checks are then
            // re-raised.
            set
            {
                if (_selectedReport >= _reports.Count) return;
                _reports[_selectedReport].TemplateIndex = value;
                _reports[_selectedReport].LoadTemplate(this, _reports[_selectedReport].TemplateIndex);
                OnPropertyChanged("ReportFields");
                OnPropertyChanged("IsSelectedAllParameters");
                OnPropertyChanged("Comment");
                OnPropertyChanged("IsSelectedAllEvents");
                OnPropertyChanged("TemplateIndex");
            }
        }
        public int ParameterMode
        {
            get
            {
                if (_selectedReport >= _reports.Count) return 0;
                return _reports[_selectedReport].ParameterMode;
            }
            set
            {
                if (_selectedReport >= _reports.Count) return;
                _reports[_selectedReport].ParameterMode = value;
                OnPropertyChanged("ParameterMode");
            }
        }
        public int SelectedReport
        {
            get
            {
                return _selectedReport;
            }
            // The old report's flags are read before the index changes, which needs the current
            // index to be a valid report.
            set
            {
                // A negative index (the list's selection cleared) keeps the selected report.
                if (_selectedReport != value && value >= 0)
                {
                    // Запомним, был ли у отчета признак IsOnlyMobileObjects
                    bool bOldOnlyMobileObjects = _reports[_selectedReport].IsOnlyMobileObjects;
                    bool bOldObjectMultiSelection = _reports[_selectedReport].IsObjectMultiSelection;
                    int nOldFilterType = _filterType;
  
                    _selectedReport = value;

                    // A report whose FilterType is -1 keeps the page's current filter type.
                    if (_reports[_selectedReport].FilterType != -1)
                    {
                        _filterType = _reports[_selectedReport].FilterType;
                    }

                    // У отчета "Подключения" (IsOnlyMobileObjects) должны быть в списке только ГБР
                    // У отчетов "Матрицы" (IsOnlyMobileObjects) должны быть в списке только ГБР
                    // А в остальных все объекты.
                    // Если изменился признак, надо перестроить дерево объектов
                    if (_reports[_selectedReport].IsOnlyMobileObjects != bOldOnlyMobileObjects ||
                        _reports[_selectedReport].IsObjectMultiSelection != bOldObjectMultiSelection ||
                        nOldFilterType != _filterType)
                    {
                        // The old filter type is passed so UpdateObjectTree restores checks only
                        // when the filter type stays the same.
                        UpdateObjectTree(nOldFilterType);
                    }
                    // The period list is rebuilt before notifying, because index positions depend
                    // on this report's IsCurrentState flag.
                    UpdatePeriodTypeList();
                    OnPropertyChanged("SelectedReport");
                    OnPropertyChanged("ReportFields");
                    OnPropertyChanged("ReportEvents");
                    OnPropertyChanged("ReportParameters");
                    OnPropertyChanged("IsEventList");
                    OnPropertyChanged("IsParameterList");
                    OnPropertyChanged("ReportParameterListHeigt");
                    // The report's template index is saved before TemplateList is notified and
                    // written back directly afterwards. Whatever listeners set in between, the
                    // report keeps its index, and the direct write skips LoadTemplate.
                    int nSaveTemplateIndex = _reports[_selectedReport].TemplateIndex;
                    OnPropertyChanged("TemplateList");
                    _reports[_selectedReport].TemplateIndex = nSaveTemplateIndex;
                    OnPropertyChanged("IsObjectMultiSelection");
                    OnPropertyChanged("ObjectSelectionType");
                    OnPropertyChanged("ReportTitle");
                    OnPropertyChanged("IsPeriodTypeEnabled");
                    OnPropertyChanged("IsSelectedAllParameters");
                    OnPropertyChanged("IsSelectedAllEvents");
                    OnPropertyChanged("IsSelectedAllUsers");
                    OnPropertyChanged("IsSelectedAllObjects");
                    OnPropertyChanged("IsSortable");
                    OnPropertyChanged("PeriodTypeList");
                    OnPropertyChanged("IsPeriodEnabled");
                    OnPropertyChanged("Comment");
                    OnPropertyChanged("TemplateIndex");

                    // This selects list position 0, not the enum value. That is Current when the
                    // report has IsCurrentState and Manual otherwise. If _periodType is already 0,
                    // the setter does nothing and the shared times are not recomputed.
                    PeriodType = (int)ReportPeriodType.Current;
                }
            }
        }
        public DateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                // Writes the shared static _startTime, which affects every page using Manual.
                if (_startTime != value)
                {
                    _startTime = value;
                    OnPropertyChanged("StartTime");
                }
            }
        }
        public DateTime EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                if (_endTime != value)
                {
                    _endTime = value;
                    OnPropertyChanged("EndTime");
                }
            }
        }
        public bool IsSelectedAllObjects
        {
            get
            {
                // Recomputed on every read by comparing the checked leaf count with the total leaf
                // count. An empty tree gives 0 == 0, which is true.
                ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
                GetSelectedObjectNodes(null, ref selectedObjectList);
                ObservableCollection<TreeNode> objectList = new ObservableCollection<TreeNode>();
                GetObjectNodes(null, ref objectList);
                _isSelectedAllObjects = (selectedObjectList.Count == objectList.Count);
                return _isSelectedAllObjects;
            }
            set
            {
                // Compares against the value cached by the last get. Only top-level nodes are set
                // here; their leaves change only if TreeNode passes IsChecked down.
                if (_isSelectedAllObjects != value)
                {
                    _isSelectedAllObjects = value;
                    foreach (TreeNode node in _objectList)
                        node.IsChecked = _isSelectedAllObjects;
                    OnPropertyChanged("IsSelectedAllObjects");
                }
            }
        }

        public bool IsSelectedAllParameters
        {
            get
            {
                _isSelectedAllParameters = true;
                // Despite the name, this checks the report's fields, not _parameters. A report
                // with no fields gives true.
                foreach (ReportFieldViewModel fld in _reports[_selectedReport]._fields)
                {
                    if (!fld.IsSelected) _isSelectedAllParameters = false;
                }
                return _isSelectedAllParameters;
            }
            set
            {
                if (_isSelectedAllParameters != value)
                {
                    _isSelectedAllParameters = value;
                    foreach (ReportFieldViewModel fld in _reports[_selectedReport]._fields)
                        fld.IsSelected = _isSelectedAllParameters;
                    OnPropertyChanged("IsSelectedAllParameters");
                }
            }
        }
        public bool IsSelectedAllEvents
        {
            get
            {
                _isSelectedAllEvents = true;
                foreach (ReportEventViewModel evt in _reports[_selectedReport]._events)
                {
                    if (!evt.IsSelected) _isSelectedAllEvents = false;
                }
                return _isSelectedAllEvents;
            }
            set
            {
                if (_isSelectedAllEvents != value)
                {
                    _isSelectedAllEvents = value;
                    foreach (ReportEventViewModel evt in _reports[_selectedReport]._events)
                        evt.IsSelected = _isSelectedAllEvents;
                    OnPropertyChanged("IsSelectedAllEvents");
                }
            }
        }
        public bool IsSelectedAllUsers
        {
            get
            {
                _isSelectedAllUsers = true;
                foreach (ReportUserViewModel user in _userList)
                {
                    if (!user.IsSelected) _isSelectedAllUsers = false;
                }
                // Unlike objects and fields, an empty user list gives false, so the "all" box is
                // unchecked when there are no users.
                if (_userList.Count == 0) _isSelectedAllUsers = false;
                return _isSelectedAllUsers;
            }
            set
            {
                if (_isSelectedAllUsers != value)
                {
                    _isSelectedAllUsers = value;
                    foreach (ReportUserViewModel user in _userList)
                        user.IsSelected = _isSelectedAllUsers;
                    OnPropertyChanged("IsSelectedAllUsers");
                }
            }
        }

        #region Обработчики событий в dropdown списке

        public bool ObjectTypeDropOpen
        {
            get
            {
                return _objectTypeDropOpen;
            }
            set
            {
                _objectTypeDropOpen = value;
                // Closing the type dropdown applies the checked types: the caption is recomputed
                // and the tree is rebuilt.
                if (!_objectTypeDropOpen)
                {
                    UpdateObjectTypeText();
                }
            }
        }

        // Имя выпадающего objecttype списка
        public string _objectTypeText = "";

        public string ObjectTypeText
        {
            get
            {
                return _objectTypeText;
            }
            // The written value is ignored. The text comes only from UpdateObjectTypeText, and a
            // write just re-raises the notification.
            set
            {
                OnPropertyChanged("ObjectTypeText");
            }
        }

        #endregion // Обработчики событий в dropdown списке

        #region Комментарий к отчету
        public string Comment
        {
            get
            {
                if (_selectedReport >= _reports.Count) return "";
                return _reports[_selectedReport].Comment;
            }
            set
            {
                // With no valid report the value is dropped, but the notification is still raised.
                if (_selectedReport < _reports.Count)
                    _reports[_selectedReport].Comment = value;
                OnPropertyChanged("Comment");
            }
        }
        #endregion // Комментарий к отчету

        #region Цвета скина

        // Фон темной панели
        public Brush SkinBackgroundDark
        {
            get
            {
                // Without a helper each skin brush is a new SolidColorBrush with default settings.
                if (_serviceHelper == null)
                    return new SolidColorBrush();
                return _serviceHelper.GetSkinColor(SkinColorType.SkinColorTypeBackgroundDark);
            }
            set { }
        }

        // Основной фон
        public Brush SkinBackground
        {
            get
            {
                if (_serviceHelper == null)
                    return new SolidColorBrush();
                return _serviceHelper.GetSkinColor(SkinColorType.SkinColorTypeBackground);
            }
            set { }
        }

        // Тест в на основной панели и основном фоне
        public Brush SkinText
        {
            get
            {
                if (_serviceHelper == null)
                    return new SolidColorBrush();
                return _serviceHelper.GetSkinColor(SkinColorType.SkinColorTypeText);
            }
            set { }
        }

        // Текст на темной панели
        public Brush SkinTextInvers
        {
            get
            {
                if (_serviceHelper == null)
                    return new SolidColorBrush();
                return _serviceHelper.GetSkinColor(SkinColorType.SkinColorTypeTextInvers);
            }
            set { }
        }

        #endregion // Цвета скина

        #endregion // Отчеты

        #endregion SevDeskViewModel Properties

        #region Internal Methods

        // Построить дерево объектов по условиям
        public void UpdateObjectTree(int prevFilterType = -1)
        {
            // Only group filtering keeps checked objects across a rebuild. The device, contractor
            // and person trees are rebuilt without restoring checks, and an unknown filter type
            // leaves the tree as it is but still notifies.
            if (_filterType == (int)AlmeviaObjectFilter.FilterByGroup)
            {
                // Checked objects are remembered before the rebuild and re-checked afterwards by
                // id. Objects missing from the new tree lose their check. After a change of the
                // filter type the old tree holds other items, whose ids are not taken over.
                ObservableCollection<TreeNode> selectedObjectList = new ObservableCollection<TreeNode>();
                if (prevFilterType == -1 || prevFilterType == _filterType)
                    GetSelectedObjectNodes(null, ref selectedObjectList);
                // This flag is passed to BuildObjectTree. It is cleared when checks were collected
                // from a same-type tree, because those checks are restored below by id.
                bool bRecoverChecked = _reports[_selectedReport].IsObjectMultiSelection;
                if (selectedObjectList.Count > 0 && (prevFilterType == -1 || prevFilterType == _filterType))
                {
                    bRecoverChecked = false;
                }
                
                ObservableCollection<ListNode> objectTypeList = new ObservableCollection<ListNode>();
                int selected = 0;
                foreach (ListNode item in _objectTypeList)
                {
                    if (item.IsChecked)
                    {
                        selected++;
                    }
                }
                // When every type is checked, and also when the type list is empty, an empty list
                // is passed instead of _objectTypeList. Otherwise the full list with its check
                // flags goes to the helper.
                _serviceHelper.BuildObjectTree(selected == _objectTypeList.Count ? objectTypeList : _objectTypeList, _reports[_selectedReport].IsOnlyMobileObjects
                                                , bRecoverChecked, _objectFilter, ref _objectList);
                foreach (TreeNode node in selectedObjectList)
                {
                    // Ids are looked up in the rebuilt tree, so an object that the new filter
                    // removed is simply skipped.
                    TreeNode foundNode = GetObjectNodeByID(null, node.Id);
                    if (foundNode != null) foundNode.IsChecked = true;
                }
            }
            else if (_filterType == (int)AlmeviaObjectFilter.FilterByDevice)
                _serviceHelper.BuildDeviceTree(_objectTypeList, true, _objectFilter, ref _objectList);
            else if (_filterType == (int)AlmeviaObjectFilter.FilterByContractor)
                _serviceHelper.BuildContractorTree(_objectTypeList, true, _objectFilter, ref _objectList);
            else if (_filterType == (int)AlmeviaObjectFilter.FilterByPerson)
                _serviceHelper.BuildPersonTree(_objectTypeList, true, _objectFilter, ref _objectList);
            OnPropertyChanged("ObjectGroupList");
        }

        // Построить список типов объектов
        public void UpdateObjectTypeList()
        {
            // Groups use object types. Every other filter type uses device types.
            if ((AlmeviaObjectFilter)_filterType == AlmeviaObjectFilter.FilterByGroup)
                _serviceHelper.BuildObjectTypeList(ref _objectTypeList);
            else
                _serviceHelper.BuildDeviceTypeList(ref _objectTypeList);
            UpdateObjectTypeText();
        }

        // Построить подпись списка отфильтрованных типов объектов
        public void UpdateObjectTypeText()
        {
            // The caption is built from the checked types: none gives "", one gives its text, and
            // three such as A, B, C give "A/B/C".
            int cnt = _objectTypeList.Count(x => x.IsChecked);
            switch (cnt)
            {
                case 0:
                    _objectTypeText = "";
                    break;
                case 1:
                    _objectTypeText = _objectTypeList.Where(x => x.IsChecked).First().Text;
                    break;
                default:
                    _objectTypeText = _objectTypeList.Where(x => x.IsChecked).Select(x => x.Text).Aggregate((i, j) => i + "/" + j);
                    break;
            }
            OnPropertyChanged("ObjectTypeText");
            // Every caption update rebuilds the tree (keeping checks) and then re-raises the "all
            // objects" state, since the set of leaves may have changed.
            UpdateObjectTree();
            OnPropertyChanged("IsSelectedAllObjects");
        }

        // Построить список пользователей
        public void UpdateUserList()
        {
            // Uses the current user type, the type list and the object filter. The rebuilt list
            // replaces any earlier user checks.
            _serviceHelper.BuildUserList(_userType, _userTypeList, _objectFilter, ref _userList);
            OnPropertyChanged("UserList");
        }

        // Построить список смен
        public void UpdateShiftList()
        {
            // -1 is passed as the first argument; shifts are then looked up by GetCurrentShift and
            // GetShiftNumberByID.
            _serviceHelper.BuildShiftList(-1, ref _shiftList);
        }
        public void NumOfIOErrorsReset()
        {
            _serviceHelper.NumOfIOErrorsReset();
        }
        public void NumOfIOErrorsReport()
        {
            _serviceHelper.NumOfIOErrorsReport();
        }

        // Получить имя датчика объекта по номеру
        public string GetObjectSensorName(int nObjectID, int nSensorNumber)
        {
            string strName = "";
            ObservableCollection<ListNode> objectSensorList = new ObservableCollection<ListNode>();
            _serviceHelper.BuildObjectSensorList(nObjectID, ref objectSensorList);
            try
            {
                strName = objectSensorList.Where(x => x.Id == nSensorNumber).First().Text;
            }
            catch
            {
                // May be InvalidOperationException
            }
            return strName;
        }

        /// <summary>
        /// Fills the values from the newest event of that type and subtype for the object. The
        /// result is false only when the helper returns no stream. When no event loads, the voltage
        /// and percent stay 0 and nCSQ keeps the caller's value.
        /// </summary>
        public bool GetObjectFsGsmInfo(int nObjectID, ref int nBattaryVoltageMv, ref int nDirtyPercent, ref int nCSQ)
        {
            nBattaryVoltageMv = 0;
            nDirtyPercent = 0;
            MsrjDataStream dataStream = _serviceHelper.GetEventsByFilter("object_id = " + nObjectID.ToString() + " AND event_type=3 AND event_subtype=98 ORDER BY event_create_time DESC LIMIT 1");
            if (dataStream == null) return false;
            AlmeviaDataEvent evtData = new AlmeviaDataEvent();
            while (evtData.LoadFromStream(dataStream))
            {
                if (evtData.Data.Length >= 8)
                {
                    // Bytes 3 and 4 form a little-endian 16-bit value: Data[3] = 44 and Data[4] =
                    // 14 give 44 + 14*256 = 3628.
                    nCSQ = evtData.Data[2];
                    nBattaryVoltageMv = evtData.Data[3];
                    nBattaryVoltageMv += evtData.Data[4] * 256;

                    nDirtyPercent = evtData.Data[6];
                }
            }
            return true;
        }

        // Построить отчет
        public void DoReport(bool bPreview)
        {
            if (_selectedReport >= _reports.Count) return;
            // On default show a simple visual indication that we are busy.
            if (OutFileName.Length == 0)
            {
                SplashScreen sp = new SplashScreen("WaitScreen.png");
                sp.Show(true);
            }

            // Построить отчет
            if (!_reports[_selectedReport].DoReport(this, bPreview, _outFileName, ref _reportTable))
                MessageBox.Show("Невозможно получить данные для отчёта", "Ошибка");
        }
        // Выбрать отчет по ID отчета
        public bool SelectReportById(string reportId, string strTemplate)
        {
            // index tracks the position in _reports. The first report whose Id matches wins.
            int index = 0;
            foreach (ReportViewModel report in _reports)
            {
                if (report.Id == reportId)
                {
                    // Goes through the SelectedReport setter so the tree, period list and
                    // notifications update. If the report is already selected, the setter does
                    // nothing.
                    this.SelectedReport = index;
                    // The named template is loaded only for a non-empty name. A name that does not
                    // exist is left to LoadTemplateByName.
                    if (strTemplate.Length > 0) report.LoadTemplateByName(this, strTemplate);
                    return true;
                }
                ++index;
            }
            return false;
        }
        // Инициализация ReportsPage
        public void Initialize()
        {
            // Заполнить список типов пользователей
            _serviceHelper.BuildUserTypeList(ref _userTypeList);
            // Заполнить список типов объектов
            UpdateObjectTypeList();
            // UpdateObjectTypeList above already rebuilt the tree through UpdateObjectTypeText, so
            // this builds it a second time.
            UpdateObjectTree();
            // The user list needs the user types filled in the first step, since BuildUserList
            // receives _userTypeList.
            UpdateUserList();
            UpdateShiftList();
            UpdatePeriodTypeList();
            foreach (ReportViewModel report in _reports)
            {
                // Event lists are filled only for reports that use them and that have no events
                // yet, so events already set by the caller are kept.
                if (report.IsEventList && report._events.Count == 0)
                    // Заполнить список типов событий
                    _serviceHelper.BuildEventTypeList(ref report._events);
            }
        }

        public Config GetConfig()
        {
            if (_serviceHelper != null)
                return _serviceHelper.GetConfig();
            return null;
        }
        // Выполнить приготовления перед построением отчета
        public bool PrepareReport()
        {
            // Single-selection reports must have exactly one object checked. Zero or two both show
            // the message and stop the report.
            if (!IsObjectMultiSelection && GetSelectedObjectCount() != 1)
            {
                MessageBox.Show("Необходимо выбрать один объект", "Внимание");
                return false;
            }
            return true;
        }

        public string GetCurrentUserType()
        {
            // This default is returned when the configured user is not in _userList, which
            // includes the case of an empty list.
            string user_type = "Суперадминистратор";
            foreach (ReportUserViewModel user in _userList)
            {
                if (user.Name == GetConfig()._user)
                {
                    user_type = user.Type;
                    break;
                }
            }
            return user_type;
        }

        public string GetCurrentShift()
        {
            string shift_name = "";
            int userID = -1;
            // Сначала по имени найдём ID текущего пользователя
            foreach (ReportUserViewModel user in _userList)
            {
                // GetConfig() is called again for each user in the loop. Names are compared
                // exactly.
                if (user.Name == GetConfig()._user)
                {
                    userID = user._id;
                    break;
                }
            }
            // Затем получим ID текущей смены
            foreach (ListNode shift in _shiftList)
            {
                try
                {
                    // A shift's Guid is read as the id of the user it belongs to. A Guid that
                    // cannot be parsed as an integer is skipped, and with several matches the last
                    // one wins.
                    if (Int32.Parse(shift.Guid) == userID)
                        shift_name = shift.Text;
                }
                catch
                {
                    // May be FormatException
                }
            }

            return shift_name;
        }

        /// <summary>
        /// Returns the shift's Text for the first shift with a matching Id, or "" when none
        /// matches.
        /// </summary>
        public string GetShiftNumberByID(int nShiftID)
        {
            string shift_name = "";
            foreach (ListNode shift in _shiftList)
            {
                try
                {
                    if (shift.Id == nShiftID)
                    {
                        shift_name = shift.Text;
                        break;
                    }
                }
                catch
                {
                }
            }
            return shift_name;
        }

        public void UpdatePeriodTypeList()
        {
            // Positions in this list become the _periodType values. With both flags set there are
            // nine entries and each position equals its enum value; with only IsPeriod, Manual is
            // at 0 and ThreeMonth at 7.
            _periodTypeList.Clear();
            if (_reports[_selectedReport].IsCurrentState) _periodTypeList.Add(new ListNode() { Text = "Текущий", Id = (int)ReportPeriodType.Current });
            if (_reports[_selectedReport].IsPeriod)
            { 
                _periodTypeList.Add(new ListNode() { Text = "Произвольно", Id = (int)ReportPeriodType.Manual });
                _periodTypeList.Add(new ListNode() { Text = "Сегодня", Id = (int)ReportPeriodType.OneDay });
                _periodTypeList.Add(new ListNode() { Text = "3 дня", Id = (int)ReportPeriodType.ThreeDay });
                _periodTypeList.Add(new ListNode() { Text = "1 неделя", Id = (int)ReportPeriodType.OneWeek });
                _periodTypeList.Add(new ListNode() { Text = "2 недели", Id = (int)ReportPeriodType.TwoWeek });
                _periodTypeList.Add(new ListNode() { Text = "1 месяц", Id = (int)ReportPeriodType.OneMonth });
                _periodTypeList.Add(new ListNode() { Text = "2 месяца", Id = (int)ReportPeriodType.TwoMonth });
                _periodTypeList.Add(new ListNode() { Text = "3 месяца", Id = (int)ReportPeriodType.ThreeMonth });
            }
        }
        #endregion Internal Methods

        /// <summary>
        /// Re-raises the period bindings when the page is shown, because the static period index
        /// and times may have been changed through another page instance.
        /// </summary>
        public void OnSelected()
        {
            OnPropertyChanged("PeriodTypeList");
            OnPropertyChanged("StartTime");
            OnPropertyChanged("EndTime");
            OnPropertyChanged("PeriodType");
            OnPropertyChanged("IsPeriodEnabled");
        }
    }
}
