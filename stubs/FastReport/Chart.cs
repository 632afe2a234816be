// Stand-in for FastReport's MS chart object and the WinForms chart types it uses (not in .NET 10): they hold what the app sets.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms.DataVisualization.Charting;
using FastReport.Data;

namespace FastReport.MSChart
{
    public class MSChartObject : ReportComponentBase
    {
        internal List<MSChartSeries> Series { get; } = new List<MSChartSeries>();

        public Chart Chart { get; } = new Chart();
        public DataSourceBase DataSource { get; set; }

        /// <summary>
        /// chartType is ignored here; FastReport applies it to the new series.
        /// </summary>
        public MSChartSeries AddSeries(SeriesChartType chartType)
        {
            MSChartSeries series = new MSChartSeries();
            Series.Add(series);
            return series;
        }
    }

    public class MSChartSeries
    {
        public string XValue { get; set; }
        public string YValue1 { get; set; }
        public Series SeriesSettings { get; } = new Series();
    }
}

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart
    {
        public List<Title> Titles { get; } = new List<Title>();
    }

    public class Title
    {
        internal string Text { get; }

        /// <summary>
        /// Docking, font and color are dropped, unlike WinForms Title, which keeps them.
        /// </summary>
        public Title(string text, Docking docking, Font font, Color color)
        {
            Text = text;
        }
    }

    public enum Docking
    {
        Top
    }

    public enum SeriesChartType
    {
        Line
    }

    public class Series
    {
        public string Name { get; set; }
    }
}
