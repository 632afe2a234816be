/*
 * Defines the Обслуживающий персонал report: fixed base settings and nine fields, nearly the same
 * as the client report but ending with Функция ключа.
 */
using Mirevel.Pcn;
using FastReport;
using System.Data;
using SharpUtils;

namespace FenteRo
{
    public class Report_Informer_Personal : ReportViewModel
    {
        public Report_Informer_Personal()
            : base("InformerEvent", "Обслуживающий персонал", false, true, false, true, true, false, "main_templ.frx", false)
        {
            // Ids 1 to 9 follow the listed order. E-mail takes 2 as the third argument, and every
            // other field takes 3.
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
                new ReportFieldViewModel(9, "Функция ключа", 3),
            };
        }

        /// <summary>
        /// The true result is what the caller reads as a successful run. The ref parameters allow
        /// an override to hand back different objects.
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            return true;
        }

    }

}
