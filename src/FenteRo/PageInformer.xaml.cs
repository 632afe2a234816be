/*
 * Backs the Информатор report page, which offers four reports through one shared view model and
 * shows the result in dataGridReport. Before each run the current column sort is saved and then
 * restored after the grid is rebound. Column captions are padded, and the header style is built
 * from the view model's skin brushes. Outside callers run a report by id through the string
 * overload of DoReport, which may loop on ParameterDialog until the parameters are accepted.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace FenteRo
{
    public partial class PageInformer : IReportPageBase
    {
        /// <summary>
        /// This is null unless the service-helper constructor ran. Initialize, OnSelected and both
        /// DoReport overloads read it without a check.
        /// </summary>
        private ReportPageViewModel _view;

        public PageInformer()
        {
            InitializeComponent();
        }

        public PageInformer(ILorrelorServiceHelper serviceHelper)
            : this()
        {

            // The four report definitions are added in this order to the view model's collection.
            // The view model is also bound as the page's DataContext.
            _view = new ReportPageViewModel(serviceHelper, new ObservableCollection<ReportViewModel>
            {
                new Report_Informer_Event(),
                new Report_Informer_Client(),
                new Report_Informer_Personal(),
                new Report_Informer_Object()
            });
            DataContext = _view;
        }

        public void Initialize()
        {
            _view.Initialize();
        }

        /// <summary>
        /// Run report
        /// </summary>
        /// <param name="bPreview"></param>
        public void DoReport(bool bPreview)
        {
            // The list is reused on every run, so it is cleared first. Otherwise sorts from an
            // earlier run would pile up.
            _view._sortList.Clear();
            foreach (SortDescription sort in dataGridReport.Items.SortDescriptions)
                _view._sortList.Add(sort);

            _view.DoReport(bPreview);

            // The old descriptions are dropped before rebinding. The saved copy is re-added once
            // the new columns exist.
            dataGridReport.Items.SortDescriptions.Clear();
            dataGridReport.DataContext = null;
            // DefaultView is a view over the table the view model has just filled. The column loop
            // below depends on the headers still naming that table's columns.
            dataGridReport.DataContext = _view._reportTable.DefaultView;

            // автогенерирование раздела ColumnHeaderStyle
            foreach (System.Windows.Controls.DataGridColumn item in dataGridReport.Columns)
            {
                // добавляем пробелы к заголовкам для увеличения ширины печатного текста в принтере
                item.Header = ("  " + _view._reportTable.Columns[item.Header as string].Caption + "  ");

                // восстановливаем сортировку
                foreach (SortDescription sort in _view._sortList)
                    if ((item.ClipboardContentBinding as Binding).Path.Path == sort.PropertyName)
                        item.SortDirection = sort.Direction;
            }

            // восстановливаем сортировку
            foreach (SortDescription sort in _view._sortList)
                dataGridReport.Items.SortDescriptions.Add(sort);

      
            // The style is rebuilt on every run, so a skin change in the view model shows up on
            // the next report.
            Style tableHeadersStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, _view.SkinBackground));
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(byte.MinValue, byte.MinValue, byte.MinValue))));
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorBrushProperty, _view.SkinText));
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderBrushProperty, _view.SkinText));
            // The border is drawn only on the right side (left, top, right, bottom = 0, 0, 1, 0),
            // so adjacent headers share one separator line.
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0, 0, 1, 0)));
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorVisibilityProperty, Visibility.Visible));

            dataGridReport.ColumnHeaderStyle = tableHeadersStyle;
        }

        public void OnSelected()
        {
            _view.OnSelected();
        }

        public string GetName()
        {
            return "Информатор";
        }

        public string GetId()
        {
            return "Informer";
        }

        public ReportPageViewModel GetViewModel()
        {
            return _view;
        }

        // Запрос на формирование отчета через внешний интерфейс
        // strTemplate = "" - диалоги - параметры печати берутся из диалога
        // strTemplate задает имя шаблона отчета - печать идет без диалогов в файл
        public void DoReport(string reportId, string strTemplate)
        {
            // If the id does not match a report, the request is dropped and nothing runs.
            if (!_view.SelectReportById(reportId, strTemplate))
                return;

            // An empty template means the parameters must come from the user before the run.
            if (strTemplate.Length == 0)
            {
                bool bOk = true;
                do
                {
                    ParameterDialog dlg = new ParameterDialog { DataContext = _view };
                    if (dlg.ShowDialog() != true)
                        return;
                    // A false result keeps the loop going, and the dialog opens again on the same
                    // view model.
                    bOk = _view.PrepareReport();
                }
                while (!bOk);
            }

            // Both paths end here with preview off.
            _view.DoReport(false);
        }

    }

}
