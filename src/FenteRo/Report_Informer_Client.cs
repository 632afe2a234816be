/*
 * Defines the Клиенты report: a ReportViewModel subclass whose constructor passes fixed settings
 * to the base class and declares nine fields.
 */
using Mirevel.Pcn;
using FastReport;
using System.Data;
using SharpUtils;

namespace FenteRo
{
    public class Report_Informer_Client : ReportViewModel
    {
        public Report_Informer_Client()
            : base("InformerEvent", "Клиенты", false, true, false, true, true, false, "main_templ.frx", false)
        {
            // Field ids run from 1 to 9 in the order listed. The third argument is 3 for every
            // field except E-mail, which uses 2.
            _fields = new System.Collections.ObjectModel.ObservableCollection<ReportFieldViewModel>
            {
                new ReportFieldViewModel(1, "ФИО", 3),
                new ReportFieldViewModel(2, "Номер ключа", 3),
                new ReportFieldViewModel(3, "Должность", 3),
                new ReportFieldViewModel(4, "Основной телефон", 3),
                new ReportFieldViewModel(5, "Резервный телефон", 3),
                new ReportFieldViewModel(6, "E-mail", 2),
                new ReportFieldViewModel(7, "Комментарий", 3),
                new ReportFieldViewModel(8, "Адрес", 3),
                new ReportFieldViewModel(9, "Снятие под принуждением", 3),
            };
        }

        /// <summary>
        /// The report and table arrive by ref, so an override may replace either object. A true
        /// result tells the caller the run succeeded.
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            return true;
        }

    }

}
