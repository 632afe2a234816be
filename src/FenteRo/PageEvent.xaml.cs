/*
 * Hosts the event reports in a WPF page and links its grid to a ReportPageViewModel built from the
 * service helper. DoReport(bool) saves the grid's current sort and lets the view model rebuild its
 * report table. It then rebinds the grid to that table's view and restores captions, date formats,
 * sort order and header style. DoReport(string, string) runs a chosen report without touching the
 * grid: it selects the report by id and, when no template is given, asks for parameters until they
 * pass preparation. Only the constructor that takes a service helper creates the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

using FastReport;
using System.Collections.ObjectModel;
using System.IO;
using Xceed.Wpf.Toolkit;
using Mirevel.Pcn;

namespace FenteRo
{
    /// <summary>
    /// Interaction logic for PageEvent.xaml
    /// </summary>
    public partial class PageEvent : UserControl, IReportPageBase
    {
        ReportPageViewModel _view;
        /// <summary>
        /// Leaves _view null, so any later member that uses the view model throws
        /// NullReferenceException.
        /// </summary>
        public PageEvent()
        {
            InitializeComponent();
        }
        public PageEvent(ILorrelorServiceHelper serviceHelper)
        {
            InitializeComponent();
            // In extended mode the shift report is offered next to the event protocol; otherwise
            // only the protocol is available.
            this._view = new ReportPageViewModel(serviceHelper,
               serviceHelper.GetConfig()._extendedMode
                ? new ObservableCollection<ReportViewModel>() { new Report_Event_Protocol(), new Report_Event_Shift() }
                : new ObservableCollection<ReportViewModel>() { new Report_Event_Protocol() });
            // The XAML binds the grid with ItemsSource="{Binding}", so until DoReport sets the
            // grid's own DataContext it inherits this view model.
            this.DataContext = this._view;
        }
        public void Initialize()
        {
            _view.Initialize();
        }
        public void DoReport(Boolean bPreview)
        {
            _view._sortList.Clear();
            foreach (System.ComponentModel.SortDescription sort in this.dataGridReport.Items.SortDescriptions)
            {
                _view._sortList.Add(sort);
            }
            _view.DoReport(bPreview);
            this.dataGridReport.Items.SortDescriptions.Clear();
            // DataTable.DefaultView returns the same DataView for the same table, so going through
            // null makes the binding refresh even when the table object is unchanged.
            this.dataGridReport.DataContext = null;
            this.dataGridReport.DataContext = _view._reportTable.DefaultView;
            foreach (DataGridColumn column in this.dataGridReport.Columns)
            {
                // Until the next statement the header still holds the DataTable column name, which
                // is why the lookup here works. Swapping the two statements would look up the
                // caption instead.
                if (_view._reportTable.Columns[column.Header as string].DataType == typeof(DateTime))
                {
                    (column as DataGridTextColumn).Binding.StringFormat = "dd.MM.yyyy HH:mm:ss";
                }
                // For example, a column whose caption is "Событие" gets the header "  Событие  ".
                column.Header = "  " + _view._reportTable.Columns[column.Header as string].Caption + "  ";
                foreach (System.ComponentModel.SortDescription sort in _view._sortList)
                {
                    // The sort arrow is restored by matching the column's binding path to the
                    // saved property name.
                    if (((Binding)column.ClipboardContentBinding).Path.Path == sort.PropertyName)
                    {
                        column.SortDirection = sort.Direction;
                    }
                }
            }
            // Setting SortDirection only draws the arrow. Adding the descriptions again is what
            // actually sorts the rows.
            foreach (System.ComponentModel.SortDescription sort in _view._sortList)
            {
                this.dataGridReport.Items.SortDescriptions.Add(sort);
            }

            Style columnHeaderStyle = new Style(typeof(DataGridColumnHeader));
            columnHeaderStyle.Setters.Add(new Setter(
                Control.BackgroundProperty
                , _view.SkinBackground)
                );
            columnHeaderStyle.Setters.Add(new Setter(
                Control.ForegroundProperty
                , new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x00, 0x00, 0x00)))
                );
            columnHeaderStyle.Setters.Add(new Setter(
              DataGridColumnHeader.SeparatorBrushProperty
              , _view.SkinText)
              );
            columnHeaderStyle.Setters.Add(new Setter(
              Control.BorderBrushProperty
              , _view.SkinText)
              );
            columnHeaderStyle.Setters.Add(new Setter(
              Control.BorderThicknessProperty
              , new Thickness(0, 0, 1, 0))
              );
            columnHeaderStyle.Setters.Add(new Setter(
              DataGridColumnHeader.SeparatorVisibilityProperty
              , Visibility.Visible)
              );

            this.dataGridReport.ColumnHeaderStyle = columnHeaderStyle;
        }
        public void OnSelected()
        {
            _view.OnSelected();
        }
        public string GetName()
        {
            return "События";
        }
        public string GetId()
        {
            return "Event";
        }
        public ReportPageViewModel GetViewModel()
        {
            return _view;
        }
        public void DoReport(string reportId, string strTemplate)
        {
            if (!_view.SelectReportById(reportId, strTemplate))
            {
                return;
            }
            // An empty template means no saved settings, so the user must supply parameters.
            // Cancelling the dialog aborts without running the report.
            if (strTemplate.Length == 0)
            {
                Boolean bPreparingOk = true;
                do
                {
                    ExParameterDialog pDlg = new ExParameterDialog();
                    pDlg.DataContext = _view;
                    if (pDlg.ShowDialog() != true)
                    {
                        return;
                    }
                    // A failed preparation reopens the dialog, so the loop ends only on success or
                    // cancel.
                    bPreparingOk = _view.PrepareReport();
                } while (bPreparingOk == false);
            }
            _view.DoReport(false);
        }
    }
}
