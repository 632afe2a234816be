// Stand-in for FastReport's exports and preview: an export writes the plain text rendering, the preview shows it.
using System.Windows.Forms;

namespace FastReport.Export
{
    public abstract class ExportBase
    {
    }
}

namespace FastReport.Export.Pdf
{
    public class PDFExport : FastReport.Export.ExportBase
    {
    }
}

namespace FastReport.Export.Html
{
    // Only imported by the app; this keeps the namespace.
    internal static class HtmlExport
    {
    }
}

namespace FastReport.Export.Image
{
    // Only imported by the app; this keeps the namespace.
    internal static class ImageExport
    {
    }
}

namespace FastReport.Table
{
    // Only imported by the app; this keeps the namespace.
    internal static class TableObject
    {
    }
}

namespace FastReport.Preview
{
    public class PreviewControl : TextBox
    {
        public PreviewControl()
        {
            Multiline = true;
            ReadOnly = true;
            WordWrap = false;
            ScrollBars = ScrollBars.Both;
            Dock = DockStyle.Fill;
        }
    }
}
