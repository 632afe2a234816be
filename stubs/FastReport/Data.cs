// Stand-in for FastReport's data sources, formats and units: a data source is a registered DataTable.
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FastReport.Data
{
    public class Column
    {
        public List<Column> Columns { get; } = new List<Column>();
        public ColumnBindableControl BindableControl { get; set; }
    }

    public class DataSourceBase : Column
    {
        internal string Name { get; }
        internal DataTable Table { get; }

        internal DataSourceBase(string name, DataTable table)
        {
            Name = name;
            Table = table;
            // Each table column gets a bare Column with no name or type, unlike FastReport's
            // columns, which carry both.
            Columns.AddRange(table.Columns.Cast<DataColumn>().Select(x => new Column()));
        }

        public bool Enabled { get; set; }
    }

    public enum ColumnBindableControl
    {
        Picture = 1
    }
}

namespace FastReport.Format
{
    public abstract class FormatBase
    {
        internal abstract string FormatValue(object value);
    }

    public class DateFormat : FormatBase
    {
        public string Format { get; set; }

        internal override string FormatValue(object value)
        {
            return value is System.IFormattable date ? date.ToString(Format, null) : value.ToString();
        }
    }
}

namespace FastReport.Utils
{
    public static class Units
    {
        public static readonly float Centimeters = 37.8f;
    }
}
