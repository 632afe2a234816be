/*
 * Backs the ГБР report page, whose view model holds two report definitions and whose grid,
 * dataGridReport, shows the table the selected report produces. DoReport(bool) keeps the user's
 * sorting across a run: it saves the sort, lets the view model rebuild _reportTable, rebinds the
 * grid, and then formats, relabels and re-sorts the columns. The string overload lets outside code
 * run a report by id, either through ParameterDialog or directly with a template.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace FenteRo
{
    public partial class PageGBR : IReportPageBase
    {
        /// <summary>
        /// Only the constructor that takes a service helper sets this field. On a page built with
        /// the parameterless constructor it stays null, so every other member needs that
        /// constructor first.
        /// </summary>
        private ReportPageViewModel _view;

        public PageGBR()
        {
            InitializeComponent();
        }

        public PageGBR(ILorrelorServiceHelper serviceHelper)
            : this()
        {

            // One view model serves both reports. It is the DataContext of the page and, later, of
            // ParameterDialog.
            _view = new ReportPageViewModel(serviceHelper, new ObservableCollection<ReportViewModel>
            {
                new Report_GBR_Reaction(),
                new Report_GBR_ObjectReaction()
            });
            DataContext = _view;
        }

        public void Initialize()
        {
            _view.Initialize();
        }

        public void DoReport(bool bPreview)
        {
            // The grid's sort is copied out before the run, because it is cleared below and must
            // be put back once the new table is bound.
            _view._sortList.Clear();
            foreach (SortDescription sort in dataGridReport.Items.SortDescriptions)
                _view._sortList.Add(sort);

            _view.DoReport(bPreview);

            // The saved list is reapplied in two ways. Each column whose ClipboardContentBinding
            // path equals a sort's PropertyName gets its SortDirection arrow, and the descriptions
            // are re-added to Items, which does the real sorting.
            dataGridReport.Items.SortDescriptions.Clear();
            // Setting null first makes the grid see a change even when DefaultView returns the
            // same object as before.
            dataGridReport.DataContext = null;
            dataGridReport.DataContext = _view._reportTable.DefaultView;

            // автогенерирование раздела ColumnHeaderStyle
            foreach (System.Windows.Controls.DataGridColumn item in dataGridReport.Columns)
            {
                // Header is used as a column name of _reportTable, so this lookup only works
                // before the header is replaced by the padded caption.
                if (_view._reportTable.Columns[item.Header as string].DataType == typeof (System.DateTime))
                    (item as System.Windows.Controls.DataGridTextColumn).Binding.StringFormat = "dd.MM.yyyy HH:mm:ss";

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

        
            Style tableHeadersStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, _view.SkinBackground));
            // The header text is black (every channel is byte.MinValue, which is 0). Only the
            // right edge gets a 1-unit border, which draws the lines between headers.
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(byte.MinValue, byte.MinValue, byte.MinValue))));
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorBrushProperty, _view.SkinText));
            tableHeadersStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderBrushProperty, _view.SkinText));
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
            return "ГБР";
        }

        public string GetId()
        {
            return "GBR";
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
            if (!_view.SelectReportById(reportId, strTemplate))
                return;

            // Length is read with no null check, so callers must pass an empty string, not null,
            // to reach the dialog path.
            if (strTemplate.Length == 0)
            {
                bool bOk = true;
                do
                {
                    ParameterDialog dlg = new ParameterDialog { DataContext = _view };
                    // Closing the dialog without confirming (false or null) abandons the request.
                    // If PrepareReport rejects the parameters, the dialog opens again.
                    if (dlg.ShowDialog() != true)
                        return;
                    bOk = _view.PrepareReport();
                }
                while (!bOk);
            }

            _view.DoReport(false);
        }

    }

}
