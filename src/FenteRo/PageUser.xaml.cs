/*
 * Drives the staff ("Users") report page. The constructor that takes a service helper builds a
 * ReportPageViewModel with two user reports and makes it the DataContext. The parameterless
 * constructor leaves _view null, so every other member needs the other constructor. DoReport(bool)
 * saves the grid's current sort and lets the view model run the report. It then rebinds the grid
 * to the result table and restores captions, date formats, sort arrows and a header style.
 * DoReport(string, string) selects a report by id and, when the template is empty, asks for
 * parameters before running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FenteRo
{
    /// <summary>
    /// Interaction logic for PageUser.xaml
    /// </summary>
    public partial class PageUser : UserControl, IReportPageBase
    {
        /// <summary>
        /// Page view model that every member below reads or forwards to; only the service-helper
        /// constructor assigns it.
        /// </summary>
        ReportPageViewModel _view;
        public PageUser()
        {
            InitializeComponent();
        }

        public PageUser(ILorrelorServiceHelper serviceHelper)
        {

            InitializeComponent();
            // The service helper and a collection holding the two user report view models go to
            // the page view model, which owns them from here on.
            _view = new ReportPageViewModel(serviceHelper, new ObservableCollection<ReportViewModel>{
                    new Report_User_Action(),
                    new Report_User_Process()
                    });


            // Set after InitializeComponent so the XAML bindings resolve against _view.
            DataContext = _view;
        }

        public void Initialize()
        {
            _view.Initialize();
        }

        public void DoReport(bool bPreview)
        {
            // The sort the user set by clicking headers is copied into the view model before the
            // report runs, because rebinding the grid below drops it. Clearing first makes the
            // list hold exactly the grid's current sort.
            _view._sortList.Clear();
            foreach (SortDescription sd in this.dataGridReport.Items.SortDescriptions)
            {
                _view._sortList.Add(sd);
            }
            _view.DoReport(bPreview);

            // показываем
            this.dataGridReport.Items.SortDescriptions.Clear();

            // Going through null makes sure the DataContext really changes, even when DefaultView
            // returns the same view object as the previous run, so the grid rebinds.
            this.dataGridReport.DataContext = null;
            this.dataGridReport.DataContext = _view._reportTable.DefaultView;

            // Each column's Header is used as the DataTable column name, so it must still hold
            // that name here. The loop then replaces the header with the padded caption.
            foreach (DataGridColumn c in this.dataGridReport.Columns)
            {
                // DateTime columns get a fixed day.month.year 24-hour format. The cast expects
                // such columns to be DataGridTextColumn.
                if (_view._reportTable.Columns[c.Header as string].DataType == typeof(System.DateTime))
                {
                    (c as DataGridTextColumn).Binding.StringFormat = "dd.MM.yyyy HH:mm:ss";
                }

                // Two spaces on each side widen the header around the caption text.
                c.Header = "  " + _view._reportTable.Columns[c.Header as string].Caption + "  ";

                foreach (SortDescription sd in _view._sortList)
                {
                    // Columns are matched to saved sorts by binding path, so the header arrow
                    // shows the saved direction.
                    if ( (c.ClipboardContentBinding as Binding).Path.Path == sd.PropertyName )
                    {
                        c.SortDirection = sd.Direction;
                    }
                }
            }
            // Re-adding the saved descriptions reapplies the user's sort to the new view.
            foreach (SortDescription sd in _view._sortList)
            {
                this.dataGridReport.Items.SortDescriptions.Add(sd);
            }

            // Стиль для столбцов            
            Style myHeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            // Header style: skin background, black text, and skin text brush for the separator and
            // a 1-pixel right border, so adjacent columns are visibly divided.
            myHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, _view.SkinBackground ));
            myHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, new SolidColorBrush(Color.FromRgb(0, 0, 0))));
            myHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorBrushProperty, _view.SkinText));
            myHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderBrushProperty, _view.SkinText));
            myHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0,0,1,0)));
            
            myHeaderStyle.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorVisibilityProperty, Visibility.Visible));
            this.dataGridReport.ColumnHeaderStyle = myHeaderStyle;

        }

        public void OnSelected()
        {
            _view.OnSelected();
        }

        public string GetName()
        {
            // Display name of the page; GetId below returns the fixed key "Users".
            return "Персонал";
        }
        public string GetId()
        {
            return "Users";
        }

        public ReportPageViewModel GetViewModel()
        {
            return _view;
        }

        /// <summary>
        /// Runs a report by id without touching the grid. If SelectReportById returns false,
        /// nothing happens.
        /// </summary>
        public void DoReport(string reportId, string strTemplate)
        {
            if (_view.SelectReportById(reportId, strTemplate) == false)
            {
                return;
            }

            // An empty template means the parameters must come from the user through the dialog;
            // any other template skips the dialog.
            if ( strTemplate.Length == 0 )
            {
                bool prepResult = true;
                // Each pass opens a fresh dialog bound to _view. Cancel or close returns without
                // running. If PrepareReport rejects the parameters, the dialog reopens so the user
                // can correct them.
                do
                {
                    var dlg = new UserParameterDialog();
                    dlg.DataContext = _view;

                    bool? result = dlg.ShowDialog();
                    if (result != true)
                    {
                        return;
                    }
                    prepResult = _view.PrepareReport();
                }
                while (prepResult == false);
            }
            // Always runs with bPreview false.
            _view.DoReport(false);
        }

    }
}
