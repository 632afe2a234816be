/*
 * Hosts the technical-centre report page. The constructor builds a fixed list of four report view
 * models and wraps them in a ReportPageViewModel, which becomes the DataContext; the interface
 * methods forward to it. DoReport(bool) saves the grid's current sort and lets the view model
 * produce _reportTable. It then rebinds the grid to that table, reformats its columns and headers
 * and reapplies the saved sort. DoReport(string, string) selects a report by id and, when no
 * template text is given, repeats the parameter dialog until preparation succeeds before running
 * the report.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.ComponentModel;
using FastReport;
using Xceed.Wpf.Toolkit;


namespace FenteRo
{
    public partial class PageTechCentre : UserControl,IReportPageBase
    {

        /// <summary>
        /// Stays null when the parameterless constructor is used; Initialize, OnSelected and both
        /// DoReport overloads dereference it.
        /// </summary>
        private ReportPageViewModel _view = null;


        public PageTechCentre()
        {
            InitializeComponent();
         }

        public PageTechCentre(ILorrelorServiceHelper serviceHelper)
        {
            InitializeComponent();

            // формируем список доступных отчетов
            ObservableCollection<ReportViewModel> reps = new ObservableCollection<ReportViewModel>();
            reps.Add(new Report_TechCentre_Object());
            reps.Add(new Report_TechCentre_Contrctor());
            reps.Add(new Report_TechCentre_Person());
            reps.Add(new Report_TechCentre_Statistic());
            // The view model receives the service helper and this list. It is then set as
            // DataContext so the XAML bindings resolve against it.
            _view = new ReportPageViewModel(serviceHelper, reps);
            DataContext = _view;

        }

        public void Initialize()
        {
            _view.Initialize();
        }

        public void DoReport(bool bPreview)
        {
            // The grid's sort is copied into the view model before the report runs, because the
            // grid is rebound below and its sort descriptions are cleared; this copy is what gets
            // restored.
            _view._sortList.Clear();
            foreach(SortDescription sd in dataGridReport.Items.SortDescriptions)
            {
                _view._sortList.Add(sd);
            }
            _view.DoReport(bPreview);
            dataGridReport.Items.SortDescriptions.Clear();

            // Setting DataContext to null first forces a change even when DefaultView returns the
            // same view object as before, so the grid rebinds.
            dataGridReport.DataContext = null;
            dataGridReport.DataContext = _view._reportTable.DefaultView;
            foreach (DataGridColumn c in dataGridReport.Columns)
            {
                // The header text is used as the DataTable column name here, so each header must
                // still hold that name when this runs; the next step replaces it with the padded
                // caption. DateTime columns get a fixed day-month-year format, and the cast
                // assumes they are text columns.
                if(_view._reportTable.Columns[c.Header as string].DataType == typeof(DateTime))
                {
                    (c as DataGridTextColumn).Binding.StringFormat = "dd.MM.yyyy HH:mm:ss";
                }
                c.Header = "  " + _view._reportTable.Columns[c.Header as string].Caption + "  ";

                // A column whose binding path equals a saved sort property gets that direction, so
                // its header shows the sort arrow again.
                foreach(SortDescription sd in _view._sortList)
                {
                    if((c.ClipboardContentBinding as Binding).Path.Path == sd.PropertyName)
                    {
                        c.SortDirection = sd.Direction;
                    }
                }
            }

            // Re-adding the saved descriptions to the items view reapplies the actual sort order.
            foreach(SortDescription sd in _view._sortList)
            {
                dataGridReport.Items.SortDescriptions.Add(sd);
            }

            // Header style built in code from the view model's skin brushes: background from
            // SkinBackground, black text, and a one-pixel right border and separator in SkinText.
            System.Windows.Style colStyle = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            colStyle.Setters.Add(new Setter(BackgroundProperty, _view.SkinBackground));
            colStyle.Setters.Add(new Setter(ForegroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0))));
            colStyle.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorBrushProperty, _view.SkinText));
            colStyle.Setters.Add(new Setter(BorderBrushProperty, _view.SkinText));
            colStyle.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0,0,1,0)));
            colStyle.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorVisibilityProperty, Visibility.Visible));

            dataGridReport.ColumnHeaderStyle = colStyle;

        }


        public void OnSelected()
        {
            _view.OnSelected();
        }

        public string GetName()
        {
            return "Тех.Центр";
        }
        public string GetId()
        {
            return "TechCentre";
        }
        public ReportPageViewModel GetViewModel()
        {
            return _view;
        }


        public void DoReport(string reportId, string strTemplate)
        {
            // An unknown report id ends here without showing anything.
            if (!_view.SelectReportById(reportId, strTemplate))
            {
                return;
            }

            // With an empty template the user must supply parameters. The dialog is shown again
            // each time PrepareReport returns false, and a dialog result of false or null leaves
            // without running the report. strTemplate must not be null.
            if (strTemplate.Length == 0)
            {
                bool bSucsess = true;
                do
                {
                    ParameterDialog pd = new ParameterDialog() { DataContext = _view };
                    bool? bRes = pd.ShowDialog();
                    if (bRes != true)
                    {
                        return;
                    }
                    bSucsess = _view.PrepareReport();
                } while (bSucsess != true);
            }

            // Only the view model runs here; unlike DoReport(bool), the grid is not rebound or
            // restyled.
            _view.DoReport(false);
        }
    }
}
