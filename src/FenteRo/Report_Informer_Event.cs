/*
 * Defines the Сообщения report: fixed base settings and six fields, in the same pattern as the
 * other informer reports.
 */
using Mirevel.Pcn;
using FastReport;
using System.Data;
using SharpUtils;

namespace FenteRo
{
    public class Report_Informer_Event : ReportViewModel
    {
        public Report_Informer_Event()
            : base("InformerEvent", "Сообщения", false, true, false, true, true, false, "main_templ.frx", false)
        {
            // Ids 1 to 6 follow the listed order. The three count fields use 5 as the third
            // argument, and the text fields use 4.
            _fields = new System.Collections.ObjectModel.ObservableCollection<ReportFieldViewModel>
            {
                new ReportFieldViewModel(1, "ФИО", 4),
                new ReportFieldViewModel(2, "Абонент", 4),
                new ReportFieldViewModel(3, "Канал доставки", 4),
                new ReportFieldViewModel(4, "Общее количество", 5),
                new ReportFieldViewModel(5, "Количество доставленных", 5),
                new ReportFieldViewModel(6, "Количество недоставленных", 5),
            };
        }

        /// <summary>
        /// Returning true signals success to the caller, and the ref parameters let an override
        /// replace the report or table.
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            return true;
        }

    }

}
