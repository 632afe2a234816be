// Stand-in for FastReport's Report: loads the named pages, bands and texts of a .frx file and renders them as plain text.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using FastReport.Data;
using FastReport.Export;
using FastReport.Format;
using FastReport.MSChart;
using FastReport.Preview;

namespace FastReport
{
    public class Base
    {
        public string Name { get; set; }
        /// <summary>
        /// Setting Parent only stores the reference; in FastReport it also moves the object into
        /// the new parent's child list.
        /// </summary>
        public Base Parent { get; set; }

        public void SetParent(Base value)
        {
            Parent = value;
        }
    }

    public class Report : Base, IDisposable
    {
        private readonly List<ReportPage> _pages = new List<ReportPage>();
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private readonly Dictionary<string, DataSourceBase> _dataSources = new Dictionary<string, DataSourceBase>();
        private PreviewControl _preview;

        /// <summary>
        /// This stub never reads it and always renders null and DBNull as empty text; FastReport
        /// uses it to turn nulls into default values.
        /// </summary>
        public bool ConvertNulls { get; set; }
        public PreviewControl Preview { get { return _preview; } }

        /// <summary>
        /// Only pages, the five band kinds, text objects and parameter names are read; FastReport
        /// loads every object and property in the file.
        /// </summary>
        public void Load(string fileName)
        {
            _pages.Clear();
            _parameters.Clear();
            _dataSources.Clear();
            ReportPage page = null;
            foreach (XElement element in XDocument.Load(fileName).Root.Descendants())
            {
                string name = (string)element.Attribute("Name");
                BandBase band = element.Name.LocalName switch
                {
                    "ReportTitleBand" => new ReportTitleBand(),
                    "PageHeaderBand" => new PageHeaderBand { Height = (float?)element.Attribute("Height") ?? 0 },
                    "GroupHeaderBand" => new GroupHeaderBand(),
                    "DataBand" => new DataBand(),
                    "DataFooterBand" => new DataFooterBand(),
                    _ => null
                };
                if (band != null)
                {
                    band.Name = name;
                    band.Parent = page;
                    page.Bands.Add(band);
                }
                else if (element.Name == "ReportPage")
                {
                    page = new ReportPage { Name = name, Parent = this };
                    page.PaperWidth = (float?)element.Attribute("PaperWidth") ?? 210;
                    page.LeftMargin = (float?)element.Attribute("LeftMargin") ?? 10;
                    page.RightMargin = (float?)element.Attribute("RightMargin") ?? 10;
                    _pages.Add(page);
                }
                else if (element.Name == "TextObject")
                {
                    BandBase owner = FindObject((string)element.Parent.Attribute("Name")) as BandBase;
                    owner.Objects.Add(new TextObject { Name = name, Parent = owner, Text = (string)element.Attribute("Text") });
                }
                else if (element.Name == "Parameter")
                    _parameters[name] = null;
            }
        }

        public Base FindObject(string name)
        {
            foreach (ReportPage page in _pages)
            {
                if (page.Name == name)
                    return page;
                foreach (BandBase band in page.Bands)
                {
                    if (band.Name == name)
                        return band;
                    foreach (ReportComponentBase item in band.Objects)
                        if (item.Name == name)
                            return item;
                }
            }
            return null;
        }

        public void RegisterData(DataTable data, string name)
        {
            _dataSources[name] = new DataSourceBase(name, data);
        }

        public DataSourceBase GetDataSource(string name)
        {
            DataSourceBase dataSource;
            return _dataSources.TryGetValue(name, out dataSource) ? dataSource : null;
        }

        public void SetParameterValue(string name, object value)
        {
            _parameters[name] = value;
        }

        /// <summary>
        /// Does nothing here; FastReport's Prepare runs the report engine and builds the prepared
        /// pages, which this stub renders only in Export and Show.
        /// </summary>
        public void Prepare()
        {
        }

        /// <summary>
        /// The export object is ignored, and plain text is written whatever its type; FastReport
        /// writes the format of the given export, such as PDF.
        /// </summary>
        public void Export(ExportBase export, string fileName)
        {
            File.WriteAllText(fileName, Render());
        }

        /// <summary>
        /// The rendered text appears in a read-only text box instead of FastReport's preview
        /// window, and the Buttons preview setting is not used.
        /// </summary>
        public void Show(bool modal, IWin32Window owner)
        {
            Form form = new Form { Text = EnvironmentSettings.Preview.Text, ShowInTaskbar = EnvironmentSettings.Preview.ShowInTaskbar, Width = 800, Height = 600 };
            _preview = new PreviewControl { Text = Render() };
            form.Controls.Add(_preview);
            if (modal)
            {
                form.ShowDialog(owner);
                form.Dispose();
            }
            else
                form.Show(owner);
        }

        public void Dispose()
        {
            _preview?.Dispose();
        }

        // One line per band: the texts of its visible objects, or for a data band one line per row of its source.
        private string Render()
        {
            StringBuilder text = new StringBuilder();
            foreach (BandBase band in _pages.SelectMany(x => x.Bands))
            {
                IEnumerable<ReportComponentBase> items = band.Objects.Where(x => x.Visible);
                DataSourceBase source = (band as DataBand)?.DataSource;
                if (source == null)
                {
                    if (items.Any())
                        text.AppendLine(string.Join(" | ", items.Select(x => RenderItem(x, null, null))));
                    continue;
                }
                DataTable table = source.Table;
                if (!items.Any())
                    text.AppendLine(string.Join(" | ", table.Columns.Cast<DataColumn>().Select(x => x.ColumnName)));
                foreach (DataRow row in table.Rows)
                {
                    if (items.Any())
                        text.AppendLine(string.Join(" | ", items.Select(x => RenderItem(x, source, row))));
                    else
                        text.AppendLine(string.Join(" | ", row.ItemArray.Select(x => RenderValue(x, null))));
                }
            }
            return text.ToString();
        }

        private string RenderItem(ReportComponentBase item, DataSourceBase source, DataRow row)
        {
            if (item is MSChartObject chart)
                return string.Join(" ", chart.Chart.Titles.Select(x => x.Text)) + " (" + string.Join(", ", chart.Series.Select(x => x.SeriesSettings.Name)) + ")";
            TextObject textObject = item as TextObject;
            if (textObject == null)
                return "";
            // [Parameter] and [Source.Column] are replaced by their values; other brackets stay as they are.
            return Regex.Replace(textObject.Text ?? "", @"\[([^\[\]]+)\]", match =>
            {
                string name = match.Groups[1].Value;
                object value;
                if (_parameters.TryGetValue(name, out value))
                    return RenderValue(value, textObject.Format);
                string column = row == null ? null : name.Substring(name.IndexOf('.') + 1);
                if (row != null && name == source.Name + "." + column && row.Table.Columns.Contains(column))
                    return RenderValue(row[column], textObject.Format);
                return match.Value;
            });
        }

        private static string RenderValue(object value, FormatBase format)
        {
            if (value is byte[] bytes)
                return "(" + bytes.Length + " bytes)";
            if (value == null || value is DBNull)
                return "";
            return format == null ? Convert.ToString(value) : format.FormatValue(value);
        }
    }

    public class EnvironmentSettings
    {
        internal static readonly PreviewSettings Preview = new PreviewSettings();
        private static readonly ReportSettings _report = new ReportSettings();

        public PreviewSettings PreviewSettings { get { return Preview; } }
        public ReportSettings ReportSettings { get { return _report; } }
    }

    public class PreviewSettings
    {
        public PreviewButtons Buttons { get; set; }
        public bool ShowInTaskbar { get; set; }
        public string Text { get; set; } = "Preview";
    }

    public class ReportSettings
    {
        public bool ShowProgress { get; set; } = true;
    }

    [Flags]
    public enum PreviewButtons
    {
        Print = 1,
        Save = 2,
        Email = 4,
        Find = 8,
        Zoom = 16,
        PageSetup = 32,
        Close = 64
    }
}
