/*
 * Hosts the guarded-site report page and three service-order reports. PageObject builds a
 * ReportPageViewModel holding seven Report_Object_* reports and makes it the control's
 * DataContext. DoReport(bool) has the view model fill its table, then rebinds the auto-generating
 * grid and restores the user's sort, column captions and header style. DoReport(string, string)
 * picks a report by id, asks for parameters through a dialog unless a template is given, and runs
 * it without touching the grid. Each Report_TechCentre_* class declares eleven string columns; in
 * OnDoReport it builds a WHERE clause from the page's filters, fetches rows as JSON through the
 * page's service helper and adds them by position to the supplied table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Data.SqlTypes;
using System.IO;
using System.ComponentModel;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace FenteRo
{
    /// <summary>
    /// Логика взаимодействия для PageObject.xaml
    /// </summary>
    public partial class PageObject : UserControl, IReportPageBase
    {
        /// <summary>
        /// View model used by both DoReport paths and by Initialize and OnSelected. It stays null
        /// when the parameterless constructor runs, so those members need the other constructor.
        /// </summary>
        private ReportPageViewModel _view;

        public PageObject()
        {
            InitializeComponent();
        }

        public PageObject(ILorrelorServiceHelper serviceHelper)
        {
            InitializeComponent();
            // The page's report set is fixed here. SelectReportById later picks among these
            // instances by id, so a new report must be added to this list.
            _view = new ReportPageViewModel(serviceHelper,
                new ObservableCollection<ReportViewModel>() {
                    new Report_Object_Shift(),
                    new Report_Object_Guard(),
                    new Report_Object_Parameters(),
                    new Report_Object_Tech(),
                    new Report_Object_Statistic(),
                    new Report_Object_CheckState(),
                    new Report_Object_Info()
                }
            );
            // Set on the whole control so the XAML parameter controls bind to the view model; the
            // grid gets its own DataContext in DoReport.
            DataContext = _view;
        }

        public void Initialize()
        {
            _view.Initialize();
        }

        public void DoReport(bool bPreview)
        {
            // Saves the grid's current sort so it can be put back after the grid is rebound to the
            // freshly filled table.
            _view._sortList.Clear();
            foreach (System.ComponentModel.SortDescription desc in dataGridReport.Items.SortDescriptions)
            {
                _view._sortList.Add(desc);
            }
            // Fills _view._reportTable, which the grid is rebound to below.
            _view.DoReport(bPreview);
            dataGridReport.Items.SortDescriptions.Clear();
            dataGridReport.DataContext = null;
            dataGridReport.DataContext = _view._reportTable.DefaultView;
            foreach (DataGridColumn col in dataGridReport.Columns)
            {
                if (_view._reportTable.Columns[col.Header as String].DataType == typeof(DateTime))
                {
                    (col as DataGridTextColumn).Binding.StringFormat = "dd.MM.yyyy HH:mm:ss";
                }
                // Swapped to the padded caption only after the lookups by name, because from here
                // on the header no longer matches a column name.
                col.Header = "  " + _view._reportTable.Columns[col.Header as String].Caption + "  ";
                foreach (System.ComponentModel.SortDescription desc in _view._sortList)
                {
                    if ((col.ClipboardContentBinding as Binding).Path.Path == desc.PropertyName)
                    {
                        col.SortDirection = desc.Direction;
                    }
                }
            }
            // The arrows alone do not reorder rows; adding the descriptions back to the new view
            // sorts the rows as before.
            foreach (System.ComponentModel.SortDescription desc in _view._sortList)
            {
                dataGridReport.Items.SortDescriptions.Add(desc);
            }

            // The header style is rebuilt on every run from the view model's skin brushes: black
            // text, and a 1-unit right border that acts as the column separator.
            Style style = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            style.Setters.Add(new Setter(Control.BackgroundProperty, _view.SkinBackground));
            style.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 0, 0))));
            style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorBrushProperty, _view.SkinText));
            style.Setters.Add(new Setter(Control.BorderBrushProperty, _view.SkinText));
            style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0.0, 0.0, 1.0, 0.0)));
            style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorVisibilityProperty, Visibility.Visible));
            dataGridReport.ColumnHeaderStyle = style;
        }

        public void OnSelected()
        {
            _view.OnSelected();
        }

        public string GetName()
        {
            return "Объекты";
        }

        public string GetId()
        {
            return "Object";
        }

        public ReportPageViewModel GetViewModel()
        {
            return _view;
        }

        /// <summary>
        /// Runs a report by id through the view model only, with no sort capture, rebinding or
        /// header styling. Nothing happens if SelectReportById returns false.
        /// </summary>
        public void DoReport(string reportId, string strTemplate)
        {
            if (!_view.SelectReportById(reportId, strTemplate)) return;
            // An empty template means parameters must be asked for. The dialog repeats until
            // PrepareReport accepts them. ShowDialog returns a nullable bool, so both cancel
            // (false) and a closed window (null) leave without running the report.
            if (strTemplate.Length == 0)
            {
                bool doPrepare = true;
                do
                {
                    ParameterDialog dialog = new ParameterDialog();
                    dialog.DataContext = _view;
                    if (dialog.ShowDialog() != true) return;
                    doPrepare = _view.PrepareReport();
                } while (!doPrepare);
            }

            _view.DoReport(false);
        }

    }

    /// <summary>
    /// Service orders listed per guarded object and filtered by object and start time. The base
    /// arguments and _filterType configure ReportViewModel.
    /// </summary>
    public class Report_TechCentre_Object : ReportViewModel
    {
        public Report_TechCentre_Object()
            : base("TechCentreObject", "Заявки по объектам", false, true, false, true, true, false, "main_templ.frx", false)
        {
            // Caption order here must match the value order passed to Rows.Add in OnDoReport,
            // because rows are filled by position. Moving one without the other puts data under
            // the wrong caption.
            _fields = new ObservableCollection<ReportFieldViewModel>() {
                new ReportFieldViewModel(1,"Объект",2.0F,ReportFieldViewModel.FieldType.String,270) ,
                new ReportFieldViewModel(2,"№ объекта",1.5F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(3,"Адрес",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(4,"Номер заявки",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(5,"Состояние",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(6,"Услуги",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(7,"Комментар.",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(8,"Исполнители",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(9,"Дата/Время нач.",2.5F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(10,"Дата/Время оконч.",2.5F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(11,"Отчет",2.0F,ReportFieldViewModel.FieldType.String,270)
            };
            _filterType = (int)Mirevel.Pcn.AlmeviaObjectFilter.FilterByGroup;
        }

        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
        {
            // The WHERE text is built from the object filter on so.object_id and the start-time
            // filter. " AND " is inserted only when the object filter produced text, so an empty
            // object filter leaves no leading AND.
            String sWhere = "";
            sWhere += propertyObject.GeObjectWhereString("so.object_id");
            if (sWhere.Length > 0) sWhere += " AND ";
            sWhere += propertyObject.GetDateTimeWhereString("so.starttime");

            // FROM, SELECT list and WHERE go to GetDBObject as separate strings. The LEFT JOINs
            // keep orders that lack an object, contractor, services or engineers, and those values
            // come back null. string_agg collapses services and engineers into one comma-joined
            // cell per order, so services A and B give "A,B". The CASE maps state codes to labels;
            // a code it does not list becomes NULL because there is no ELSE. The address is the
            // Settings text matched after "Address=", or an empty string when there is no match.
            JArray jReportData = propertyObject._serviceHelper.GetDBObject("ServiceOrder so LEFT JOIN Object o ON o.object_id=so.object_id LEFT JOIN Contractor c ON c.id=o.contractor_id LEFT JOIN (SELECT sos.serviceorder_id, string_agg(s.name, ',') as Services FROM serviceorderservice sos LEFT JOIN service s ON s.id = sos.service_id GROUP BY sos.serviceorder_id) ss ON ss.serviceorder_id=so.id LEFT JOIN (SELECT sosp.serviceorder_id, string_agg(p.name, ',') as Persons FROM serviceorderserviceperson sosp LEFT JOIN person p ON p.id = sosp.serviceperson_id GROUP BY sosp.serviceorder_id) sp ON sp.serviceorder_id=so.id"
                , "o.name AS objectname,o.object_number::varchar AS objectnumber,COALESCE(substring(o.Settings,'Address=([a-zA-Zа-яА-Я0-9 .,/()+|-]+)'),'') AS objectaddress,so.number AS ordernumber,CASE so.state WHEN 'created' THEN 'Новая' WHEN 'inwork' THEN 'В работе' WHEN 'inprocess' THEN 'Работает инженер' WHEN 'completed' THEN 'Исполнена' WHEN 'closed' THEN 'Закрыта' WHEN 'markbydelete' THEN 'Помечена на удаление' WHEN 'delete' THEN 'Удалена' END AS orderstate,ss.services AS orderservices,so.comment AS comment,sp.persons AS orderpersons,to_char(so.starttime, 'DD.MM.YYYY HH24:MI:SS') AS starttime,to_char(so.endtime, 'DD.MM.YYYY HH24:MI:SS') AS endtime,so.report"
                , sWhere);
            // A null result makes the report return false. An empty array adds no rows and still
            // returns true.
            if (jReportData == null)
            {
                return false;
            }
            foreach (JToken rowitem in jReportData)
            {
                JObject jItem = (JObject)rowitem;
                // Values go in by position and line up one-for-one with the captions declared in
                // the constructor.
                dataTable.Rows.Add(
                    jItem["objectname"],
                    jItem["objectnumber"],
                    jItem["objectaddress"],
                    jItem["ordernumber"],
                    jItem["orderstate"],
                    jItem["orderservices"],
                    jItem["comment"],
                    jItem["orderpersons"],
                    jItem["starttime"],
                    jItem["endtime"],
                    jItem["report"]
                    );
            }
            return true;
        }
    }

    /// <summary>
    /// Service orders listed per contractor, using the same joins as the object report plus the
    /// contractor name.
    /// </summary>
    public class Report_TechCentre_Contrctor : ReportViewModel
    {
        public Report_TechCentre_Contrctor()
            : base("TechCentreContractor", "Заявки по контрагентам", false, true, false, true, true, false, "main_templ.frx", false)
        {
            _fields = new ObservableCollection<ReportFieldViewModel>() {
                new ReportFieldViewModel(1,"Контрагент",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(2,"Номер заявки",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(3,"Состояние",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(4,"Услуги",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(5,"Комментар.",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(6,"Объект",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(7,"№ объекта",1.5F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(8,"Дата/Время нач.",2.5F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(9,"Дата/Время оконч.",2.5F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(10,"Исполнители",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(11,"Отчет",2.0F,ReportFieldViewModel.FieldType.String,270)
            };
            _filterType = (int)Mirevel.Pcn.AlmeviaObjectFilter.FilterByContractor;
        }

        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
        {
            String sWhere = "";
            // Filters on the object's contractor_id rather than on the order itself; the joining
            // rule is the same as in the object report.
            sWhere += propertyObject.GetContractorWhereString("o.contractor_id");
            if (sWhere.Length > 0) sWhere += " AND ";
            sWhere += propertyObject.GetDateTimeWhereString("so.starttime");

            // Same query as the object report with c.name added. The contractor comes from the
            // object's contractor_id, so an order without an object has a null contractor.
            JArray jReportData = propertyObject._serviceHelper.GetDBObject("ServiceOrder so LEFT JOIN Object o ON o.object_id=so.object_id LEFT JOIN Contractor c ON c.id=o.contractor_id LEFT JOIN (SELECT sos.serviceorder_id, string_agg(s.name, ',') as Services FROM serviceorderservice sos LEFT JOIN service s ON s.id = sos.service_id GROUP BY sos.serviceorder_id) ss ON ss.serviceorder_id=so.id LEFT JOIN (SELECT sosp.serviceorder_id, string_agg(p.name, ',') as Persons FROM serviceorderserviceperson sosp LEFT JOIN person p ON p.id = sosp.serviceperson_id GROUP BY sosp.serviceorder_id) sp ON sp.serviceorder_id=so.id"
                , "o.name AS objectname,o.object_number::varchar AS objectnumber,COALESCE(substring(o.Settings,'Address=([a-zA-Zа-яА-Я0-9 .,/()+|-]+)'),'') AS objectaddress,so.number AS ordernumber,CASE so.state WHEN 'created' THEN 'Новая' WHEN 'inwork' THEN 'В работе' WHEN 'inprocess' THEN 'Работает инженер' WHEN 'completed' THEN 'Исполнена' WHEN 'closed' THEN 'Закрыта' WHEN 'markbydelete' THEN 'Помечена на удаление' WHEN 'delete' THEN 'Удалена' END AS orderstate,ss.services AS orderservices,so.comment AS comment,sp.persons AS orderpersons,to_char(so.starttime, 'DD.MM.YYYY HH24:MI:SS') AS starttime,to_char(so.endtime, 'DD.MM.YYYY HH24:MI:SS') AS endtime,so.report,c.name AS contractorname"
                , sWhere);
            if (jReportData == null)
            {
                return false;
            }
            foreach (JToken rowitem in jReportData)
            {
                JObject jItem = (JObject)rowitem;
                // The contractor comes first here, and the engineers move after the times,
                // matching the constructor's caption order.
                dataTable.Rows.Add(
                    jItem["contractorname"],
                    jItem["ordernumber"],
                    jItem["orderstate"],
                    jItem["orderservices"],
                    jItem["comment"],
                    jItem["objectname"],
                    jItem["objectnumber"],
                    jItem["starttime"],
                    jItem["endtime"],
                    jItem["orderpersons"],
                    jItem["report"]
                    );
            }
            return true;
        }
    }

    /// <summary>
    /// Service orders listed per engineer. Unlike the other two reports, each row holds one
    /// engineer, not an aggregated list.
    /// </summary>
    public class Report_TechCentre_Person : ReportViewModel
    {
        public Report_TechCentre_Person()
            : base("TechCentrePerson", "Заявки по инженерам", false, true, false, true, true, false, "main_templ.frx", false)
        {
            _fields = new ObservableCollection<ReportFieldViewModel>() {
                new ReportFieldViewModel(1,"Исполнитель",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(2,"Номер заявки",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(3,"Состояние",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(4,"Услуги",3.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(5,"Комментар.",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(6,"Объект",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(7,"№ объекта",1.5F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(8,"Дата/Время нач.",2.5F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(9,"Дата/Время оконч.",2.5F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(10,"Контрагент",2.0F,ReportFieldViewModel.FieldType.String,270),
                new ReportFieldViewModel(11,"Отчет",2.0F,ReportFieldViewModel.FieldType.String,270)
            };
            _filterType = (int)Mirevel.Pcn.AlmeviaObjectFilter.FilterByPerson;
        }

        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
        {
            String sWhere = "";
            // Filters on sp.person_id, which only this report's persons subquery exposes.
            sWhere += propertyObject.GetPersoneWhereString("sp.person_id");
            if (sWhere.Length > 0) sWhere += " AND ";
            sWhere += propertyObject.GetDateTimeWhereString("so.starttime");

            // The persons subquery is not aggregated, so it yields one row per engineer
            // assignment. An order with two engineers appears twice, once under each, and an order
            // with none yields one row with a null engineer.
            JArray jReportData = propertyObject._serviceHelper.GetDBObject("ServiceOrder so LEFT JOIN Object o ON o.object_id=so.object_id LEFT JOIN Contractor c ON c.id=o.contractor_id LEFT JOIN (SELECT sos.serviceorder_id, string_agg(s.name, ',') as Services FROM serviceorderservice sos LEFT JOIN service s ON s.id = sos.service_id GROUP BY sos.serviceorder_id) ss ON ss.serviceorder_id=so.id LEFT JOIN (SELECT sosp.serviceorder_id,sosp.serviceperson_id as person_id, p.name as person  FROM serviceorderserviceperson sosp LEFT JOIN person p ON p.id = sosp.serviceperson_id) sp ON sp.serviceorder_id=so.id"
                , "o.name AS objectname,o.object_number::varchar AS objectnumber,COALESCE(substring(o.Settings,'Address=([a-zA-Zа-яА-Я0-9 .,/()+|-]+)'),'') AS objectaddress,so.number AS ordernumber,CASE so.state WHEN 'created' THEN 'Новая' WHEN 'inwork' THEN 'В работе' WHEN 'inprocess' THEN 'Работает инженер' WHEN 'completed' THEN 'Исполнена' WHEN 'closed' THEN 'Закрыта' WHEN 'markbydelete' THEN 'Помечена на удаление' WHEN 'delete' THEN 'Удалена' END AS orderstate,ss.services AS orderservices,so.comment AS comment,sp.person AS orderperson,to_char(so.starttime, 'DD.MM.YYYY HH24:MI:SS') AS starttime,to_char(so.endtime, 'DD.MM.YYYY HH24:MI:SS') AS endtime,so.report,c.name AS contractorname"
                , sWhere);
            if (jReportData == null)
            {
                return false;
            }
            foreach (JToken rowitem in jReportData)
            {
                JObject jItem = (JObject)rowitem;
                // The single engineer name (orderperson) leads the row, and the contractor sits in
                // the tenth position, matching the constructor's caption order.
                dataTable.Rows.Add(
                    jItem["orderperson"],
                    jItem["ordernumber"],
                    jItem["orderstate"],
                    jItem["orderservices"],
                    jItem["comment"],
                    jItem["objectname"],
                    jItem["objectnumber"],
                    jItem["starttime"],
                    jItem["endtime"],
                    jItem["contractorname"],
                    jItem["report"]
                    );
            }
            return true;
        }
    }
}
