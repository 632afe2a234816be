/*
 * A WPF control that hosts the device reports. The service-helper constructor puts three report
 * view models into one ReportPageViewModel and makes it the DataContext; Initialize, OnSelected
 * and both DoReport overloads pass their work to that view model. DoReport(bool) keeps the grid's
 * current sort, runs the report, rebinds the grid to the result table, restores the sort and
 * restyles the column headers. DoReport(string, string) selects a report by id and, when no
 * template is given, shows the parameter dialog until the parameters are accepted.
 */
using Mirevel.Pcn;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit;
using FastReport;
using FastReport.Preview;
using FastReport.Data;

namespace FenteRo
{
    /// <summary>
    /// Interaction logic for PageDevice.xaml
    /// </summary>
    public partial class PageDevice : UserControl, IReportPageBase
    {
        public PageDevice()
        {
            InitializeComponent();
        }


	    /// <summary>
	    /// Shared page view model. Only the service-helper constructor assigns it, and every other
	    /// member uses it.
	    /// </summary>
	    ReportPageViewModel _view;

	    public PageDevice(ILorrelorServiceHelper serviceHelper)
	    {
		    InitializeComponent();

		    ObservableCollection<ReportViewModel> reports = new ObservableCollection<ReportViewModel>();

		    // The reports are added in this order to the collection that is passed to the page
		    // view model.
		    reports.Add(new Report_Device_Parameters());
		    reports.Add(new Report_Device_Channels());
		    reports.Add(new Report_Device_Signal());

		    _view = new ReportPageViewModel(serviceHelper, reports);

		    DataContext = _view;
	    }

		public void Initialize()
        {
            _view.Initialize();
        }

        public void DoReport(bool bPreview)
        {
            // The grid's sort descriptions are copied out first because the sort is cleared and
            // the grid is rebound below, which would otherwise lose the user's ordering.
            _view._sortList.Clear();
            foreach(var it in this.dataGridReport.Items.SortDescriptions)
                _view._sortList.Add(it);

            _view.DoReport(bPreview);

            dataGridReport.Items.SortDescriptions.Clear();
            // Setting DataContext to null first forces a rebind even when DefaultView returns the
            // same view object, since assigning an equal value raises no change.
            this.dataGridReport.DataContext = null;
            this.dataGridReport.DataContext = _view._reportTable.DefaultView;

            foreach (DataGridColumn column in dataGridReport.Columns)
            {
                // At this point the header still holds the table column name used for the lookup,
                // so both lookups must run before the header is replaced with the caption.
                if (_view._reportTable.Columns[(string)column.Header].DataType == typeof(DateTime))
                    ((DataGridTextColumn)column).Binding.StringFormat = "dd.MM.yyyy HH:mm:ss";

                // Pads the caption with two spaces on each side. For example, a caption of
                // "Channel" becomes "  Channel  ".
                column.Header = "  " + _view._reportTable.Columns[(string)column.Header].Caption + "  ";
                // Matches each saved sort to its column by binding path so the header shows the
                // sort arrow again.
                foreach (SortDescription sortDescription in _view._sortList)
                    if (((Binding)column.ClipboardContentBinding).Path.Path == sortDescription.PropertyName)
                        column.SortDirection = sortDescription.Direction;
            }

            // Adding the saved descriptions back reapplies the same ordering to the new view.
            foreach (SortDescription description in _view._sortList)
                dataGridReport.Items.SortDescriptions.Add(description);

            // The header style is rebuilt on every call from the current skin brushes. It uses
            // black text and a 1-pixel right border as a column separator.
            System.Windows.Style _style = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            _style.Setters.Add(new Setter(DataGridColumnHeader.BackgroundProperty, _view.SkinBackground));
            _style.Setters.Add(new Setter(DataGridColumnHeader.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0))));
            _style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorBrushProperty, _view.SkinText));
            _style.Setters.Add(new Setter(DataGridColumnHeader.BorderBrushProperty, _view.SkinText));
            _style.Setters.Add(new Setter(DataGridColumnHeader.BorderThicknessProperty, new Thickness(0, 0, 1, 0)));
            _style.Setters.Add(new Setter(System.Windows.Controls.Primitives.DataGridColumnHeader.SeparatorVisibilityProperty, System.Windows.Visibility.Visible));
            dataGridReport.ColumnHeaderStyle = _style;
        }

	    public void OnSelected()
	    {
		    _view.OnSelected();
	    }

        public string GetName()
        {
            return "Устройства";
        }

        public string GetId()
        {
            return "Device";
        }

        public ReportPageViewModel GetViewModel()
        {
	        return _view;
        }

        public void DoReport(string reportId, string strTemplate)
        {
            // If the report id or template cannot be selected, nothing is shown.
            if (!_view.SelectReportById(reportId, strTemplate))
                return;

            // An empty template means the report is run interactively and needs parameters from
            // the user.
            if(strTemplate.Length == 0)
            {
                bool bLoop = true;
                while (bLoop)
                {
                    // The dialog shares the page view model, so values the user enters go straight
                    // into it.
                    Window parameterDialog = new ParameterDialog { DataContext = _view };
                    bool? rez = parameterDialog.ShowDialog();
                    if (rez != true) // Cancel was pressed or canceled by X
                        return;

                    // The dialog reopens until PrepareReport returns true. Cancel or closing the
                    // window leaves without running the report.
                    bLoop = !_view.PrepareReport();
                }
            }

            // Always runs without preview, whether or not parameters were requested.
            _view.DoReport(false);
        }
    }
}
