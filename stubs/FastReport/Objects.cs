// Stand-in for FastReport's pages, bands and text objects: they hold what the app sets.
using System;
using System.Collections.Generic;
using System.Drawing;
using FastReport.Data;
using FastReport.Format;

namespace FastReport
{
    public class ReportPage : Base
    {
        internal List<BandBase> Bands { get; } = new List<BandBase>();

        /// <summary>
        /// A new page here has zero width and zero margins, whereas FastReport's ReportPage starts
        /// 210 mm wide with 10 mm margins.
        /// </summary>
        public float PaperWidth { get; set; }
        public float LeftMargin { get; set; }
        public float RightMargin { get; set; }
    }

    public class BandBase : Base
    {
        public ReportComponentCollection Objects { get; } = new ReportComponentCollection();
    }

    public class ReportTitleBand : BandBase
    {
        public void AddChild(Base child)
        {
            child.Parent = this;
            Objects.Add((ReportComponentBase)child);
        }
    }

    public class PageHeaderBand : BandBase
    {
        public PrintOn PrintOn { get; set; }
        public float Height { get; set; }
    }

    public class GroupHeaderBand : BandBase
    {
        public string Condition { get; set; }
    }

    public class DataBand : BandBase
    {
        public DataSourceBase DataSource { get; set; }
    }

    public class DataFooterBand : BandBase
    {
    }

    public class ReportComponentCollection : List<ReportComponentBase>
    {
    }

    public class ReportComponentBase : Base
    {
        public RectangleF Bounds { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class TextObject : ReportComponentBase
    {
        public string Text { get; set; }
        public HorzAlign HorzAlign { get; set; }
        public VertAlign VertAlign { get; set; }
        /// <summary>
        /// Font stays null unless it is set, whereas FastReport's TextObject starts with Arial 10.
        /// </summary>
        public Font Font { get; set; }
        public Border Border { get; set; } = new Border();
        public Color FillColor { get; set; }
        public int Angle { get; set; }
        public bool CanGrow { get; set; }
        public bool CanShrink { get; set; }
        public bool GrowToBottom { get; set; }
        public FormatBase Format { get; set; }
    }

    public class Border
    {
        public BorderLines Lines { get; set; }
    }

    [Flags]
    public enum BorderLines
    {
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8
    }

    public enum HorzAlign
    {
        Center = 1
    }

    public enum VertAlign
    {
        Center = 1
    }

    public enum PrintOn
    {
        FirstPage = 1
    }
}
