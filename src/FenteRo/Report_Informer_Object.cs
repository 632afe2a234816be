/*
 * Defines the Объекты report. Unlike the Client, Event and Personal reports, it passes true as the
 * third base-constructor argument, and it declares ten fields.
 */
using Mirevel.Pcn;
using FastReport;
using System.Data;
using SharpUtils;

namespace FenteRo
{
    public class Report_Informer_Object : ReportViewModel
    {
        public Report_Informer_Object()
            : base("InformerEvent", "Объекты", true, true, false, true, true, false, "main_templ.frx", false)
        {
            // Ids run from 1 to 10 in order. Объект and E-mail use 2 as the third argument, and
            // the rest use 3.
            _fields = new System.Collections.ObjectModel.ObservableCollection<ReportFieldViewModel>
            {
                new ReportFieldViewModel(1, "Объект", 2),
                new ReportFieldViewModel(2, "Абонент", 3),
                new ReportFieldViewModel(3, "ФИО", 3),
                new ReportFieldViewModel(4, "Номер ключа", 3),
                new ReportFieldViewModel(5, "Должность", 3),
                new ReportFieldViewModel(6, "Основной телефон", 3),
                new ReportFieldViewModel(7, "Резервный телефон", 3),
                new ReportFieldViewModel(8, "E-mail", 2),
                new ReportFieldViewModel(9, "Комментарий", 3),
                new ReportFieldViewModel(10, "Адрес", 3),
            };
        }

        /// <summary>
        /// Because fastReport and dataTable are passed by ref, an override could swap them for new
        /// objects. A true result reports success.
        /// </summary>
        public override bool OnDoReport(ReportPageViewModel propertyObject, bool bPreview, ref Report fastReport, ref DataTable dataTable)
        {
            return true;
        }

    }

}
