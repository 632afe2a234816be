/*
 * Builds a per-object statistics report of service requests. The constructor defines ten string
 * columns and chooses the group object filter. OnDoReport sends a joined query through the page's
 * service helper and copies each returned row into the supplied DataTable in column order.
 */
using System;
using Mirevel;
using System.Data.SqlClient;
using System.Resources;
using System.Data;
using System.Data.SqlTypes;
using Newtonsoft.Json.Linq;
using Mirevel.Pcn;
using FastReport;

namespace FenteRo
{
    public class Report_TechCentre_Statistic:ReportViewModel
    {

        public Report_TechCentre_Statistic()
            : base("TechCentreStatistic", "Статистика заявок", false, true, false,false,true,false, "main_templ.frx", false)
        {
            // The order of these fields must match the order of values added per row in
            // OnDoReport; every column, counts included, is typed String.
            _fields = new System.Collections.ObjectModel.ObservableCollection<ReportFieldViewModel>
            {
                new ReportFieldViewModel(1, "Объект", 2.0f, ReportFieldViewModel.FieldType.String, 270),
                new ReportFieldViewModel(2, "№ объекта", 1.5f, ReportFieldViewModel.FieldType.String, 270),
                new ReportFieldViewModel(3, "Адрес", 3.0f, ReportFieldViewModel.FieldType.String, 270),
                new ReportFieldViewModel(4, "Контрагент", 2.0f, ReportFieldViewModel.FieldType.String, 270),
                new ReportFieldViewModel(5, "Количество услуг", 2.0f, ReportFieldViewModel.FieldType.String, 270),
                new ReportFieldViewModel(6, "Заявок в статусе \"Новая\"", 3.0f, ReportFieldViewModel.FieldType.String, 270),
                new ReportFieldViewModel(7, "Заявок в статусе \"В работе\"", 3.0f, ReportFieldViewModel.FieldType.String, 270),
                new ReportFieldViewModel(8, "Заявок в статусе \"Работает инженер\"", 3.0f, ReportFieldViewModel.FieldType.String, 270),
                new ReportFieldViewModel(9, "Заявок в статусе \"Исполненные\"", 3.0f, ReportFieldViewModel.FieldType.String, 270),
                new ReportFieldViewModel(10, "Заявок в статусе \"Закрытые\"", 3.0f, ReportFieldViewModel.FieldType.String, 270)
            };
            _filterType = (int)AlmeviaObjectFilter.FilterByGroup;
        }

        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref FastReport.Report fastReport, ref DataTable dataTable)
        {
            string subquery=""; 
            // The object filter is written against the object table itself, so selected objects
            // without service requests stay in the report.
            subquery += propertyObject.GeObjectWhereString("o.object_id");
            // Services and requests are aggregated per object in derived tables before joining, so
            // each object yields one row. The LEFT JOINs keep objects with no contractor, services
            // or requests, leaving those columns NULL rather than zero. Example: an object with 3
            // objectservice rows and requests in states created, created and closed gets
            // servicecount 3, order_created 2 and order_closed 1.
            string sqlCustom = "Object o LEFT JOIN Contractor c ON c.id=o.contractor_id LEFT JOIN (SELECT object_id, COUNT(*) AS ServiceCount FROM objectservice GROUP BY object_id) os ON os.object_id=o.object_id LEFT JOIN (SELECT object_id, SUM(CASE WHEN state='created' THEN 1 ELSE 0 END) AS order_created, SUM(CASE WHEN state='inwork' THEN 1 ELSE 0 END) AS order_inwork,SUM(CASE WHEN state='inprocess' THEN 1 ELSE 0 END) AS order_inprocess,SUM(CASE WHEN state='completed' THEN 1 ELSE 0 END) AS order_completed, SUM(CASE WHEN state='closed' THEN 1 ELSE 0 END) AS order_closed FROM ServiceOrder GROUP BY object_id) so ON so.object_id=o.object_id ";
            // The address is the part of Settings after "Address=" up to the first character
            // outside the allowed set; COALESCE turns a missing match into an empty string.
            string fields = "o.name AS objectname,o.object_number::varchar AS objectnumber,COALESCE(substring(o.Settings,'Address=([a-zA-Zа-яА-Я0-9 .,/()+|-]+)'),'') AS objectaddress,c.name AS contractorname,os.servicecount,so.order_created,so.order_inwork,so.order_inprocess,so.order_completed,so.order_closed";
            // The helper takes the FROM expression, the select list and the WHERE condition, and
            // returns rows as JSON objects keyed by the column aliases.
            JArray addedTable = propertyObject._serviceHelper.GetDBObject(sqlCustom, fields, subquery);
            // A null result means the query failed; returning false leaves dataTable untouched.
            if (addedTable == null)
            {
                return false;
            }
            foreach (JObject row in addedTable)
            {
                dataTable.Rows.Add(new object[] { row["objectname"],
                                                  row["objectnumber"],
                                                  row["objectaddress"],
                                                  row["contractorname"],
                                                  row["servicecount"],
                                                  row["order_created"],
                                                  row["order_inwork"],
                                                  row["order_inprocess"],
                                                  row["order_completed"],
                                                  row["order_closed"]
                });
            }
            // An empty result still reports success, giving a report with no rows.
            return true;
        }
    }
}
