// Stand-in for MigraDoc's document object model (MigraDoc.DocumentObjectModel, .Tables, .Shapes),
// which no package serves under a licence this project can take. It keeps what misaFen sets, with
// only the members misaFen calls; MigraDoc.Rendering.PdfDocumentRenderer lays it out with PDFsharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;

namespace MigraDoc.DocumentObjectModel
{
    public enum ParagraphAlignment { Left, Center, Right, Justify }
    public enum LineSpacingRule { Single, OnePtFive, Double, AtLeast, Exactly, Multiple }
    public enum TabAlignment { Left, Center, Right, Decimal }
    public enum Orientation { Portrait, Landscape }
    public enum HyperlinkType { Local, Web, File }

    /// <summary>A length; it keeps the number it was given as Value and its size in points.</summary>
    public struct Unit
    {
        private double point;
        private double value;

        public double Point { get { return point; } }
        public double Millimeter { get { return point * 25.4 / 72; } }
        public double Value { get { return value; } }

        public static Unit FromPoint(double v) { return new Unit { point = v, value = v }; }
        public static Unit FromMillimeter(double v) { return new Unit { point = v * 72 / 25.4, value = v }; }
        public static implicit operator Unit(double v) { return FromPoint(v); }

        /// <summary>Reads "12mm" or "10pt".</summary>
        public static implicit operator Unit(string text)
        {
            string t = text.Trim();
            return t.EndsWith("mm") ? FromMillimeter(double.Parse(t.Substring(0, t.Length - 2), CultureInfo.InvariantCulture))
                : FromPoint(double.Parse(t.TrimEnd('p', 't'), CultureInfo.InvariantCulture));
        }
    }

    /// <summary>An ARGB colour; an alpha of 0 draws nothing.</summary>
    public struct Color
    {
        public uint Argb { get; private set; }

        public Color(uint argb) : this() { Argb = argb; }

        /// <summary>Reads a hex number such as "0xFF0072C6"; anything else throws.</summary>
        public static Color Parse(string text)
        {
            string hex = text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || text.StartsWith("#") ? text.Substring(text.StartsWith("#") ? 1 : 2) : text;
            return new Color(uint.Parse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Holds only the values that were set, so a paragraph's own format can be laid over its
    /// style's: Merge takes the other's set values, format by format.
    /// </summary>
    public class FormatObject
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        protected T Get<T>(T fallback, [CallerMemberName] string name = null)
        {
            object v;
            return values.TryGetValue(name, out v) ? (T)v : fallback;
        }

        protected void Set(object v, [CallerMemberName] string name = null) { values[name] = v; }

        protected T Part<T>([CallerMemberName] string name = null) where T : FormatObject, new()
        {
            object v;
            if (!values.TryGetValue(name, out v)) values[name] = v = new T();
            return (T)v;
        }

        internal FormatObject Copy()
        {
            FormatObject copy = (FormatObject)MemberwiseClone();
            copy.values = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> kv in values)
                copy.values[kv.Key] = kv.Value is FormatObject f ? f.Copy() : kv.Value is TabStops t ? t.Clone() : kv.Value;
            return copy;
        }

        internal FormatObject Merge(FormatObject over)
        {
            FormatObject result = Copy();
            foreach (KeyValuePair<string, object> kv in over.values)
            {
                object mine;
                result.values[kv.Key] = kv.Value is FormatObject f && result.values.TryGetValue(kv.Key, out mine) && mine is FormatObject m ? m.Merge(f) : kv.Value;
            }
            return result;
        }
    }

    public class Font : FormatObject
    {
        public string Name { get { return Get("Arial"); } set { Set(value); } }
        public Unit Size { get { return Get<Unit>(10); } set { Set(value); } }
        public bool Bold { get { return Get(false); } set { Set(value); } }
        public bool Italic { get { return Get(false); } set { Set(value); } }
        public Color Color { get { return Get(new Color(0xFF000000)); } set { Set(value); } }
    }

    public class Shading : FormatObject
    {
        public Color Color { get { return Get(new Color(0)); } set { Set(value); } }
        public Unit Radius { get { return Get<Unit>(0); } set { Set(value); } }
        public Shading Clone() { return (Shading)Copy(); }
    }

    public class Border : FormatObject
    {
        public Unit Width { get { return Get<Unit>(0); } set { Set(value); } }
        public Color Color { get { return Get(new Color(0xFF000000)); } set { Set(value); } }
        public Border Clone() { return (Border)Copy(); }
    }

    public class Borders : FormatObject
    {
        public Border Top { get { return Part<Border>(); } set { Set(value); } }
        public Border Right { get { return Part<Border>(); } set { Set(value); } }
        public Border Bottom { get { return Part<Border>(); } set { Set(value); } }
        public Border Left { get { return Part<Border>(); } set { Set(value); } }
        public Unit DistanceFromTop { get { return Get<Unit>(0); } set { Set(value); } }
        public Unit DistanceFromRight { get { return Get<Unit>(0); } set { Set(value); } }
        public Unit DistanceFromBottom { get { return Get<Unit>(0); } set { Set(value); } }
        public Unit DistanceFromLeft { get { return Get<Unit>(0); } set { Set(value); } }
    }

    public class TabStop
    {
        public Unit Position { get; internal set; }
        public TabAlignment Alignment { get; internal set; }
    }

    public class TabStops
    {
        internal List<TabStop> stops = new List<TabStop>();
        public void ClearAll() { stops.Clear(); }
        internal TabStops Clone() { return new TabStops { stops = new List<TabStop>(stops) }; }
    }

    public class ParagraphFormat : FormatObject
    {
        public ParagraphAlignment Alignment { get { return Get(ParagraphAlignment.Left); } set { Set(value); } }
        public Unit LeftIndent { get { return Get<Unit>(0); } set { Set(value); } }
        public Unit RightIndent { get { return Get<Unit>(0); } set { Set(value); } }
        public LineSpacingRule LineSpacingRule { get { return Get(LineSpacingRule.Single); } set { Set(value); } }
        public Unit LineSpacing { get { return Get<Unit>(0); } set { Set(value); } }
        public Unit SpaceBefore { get { return Get<Unit>(0); } set { Set(value); } }
        public Unit SpaceAfter { get { return Get<Unit>(0); } set { Set(value); } }
        public bool KeepTogether { get { return Get(false); } set { Set(value); } }
        public bool KeepWithNext { get { return Get(false); } set { Set(value); } }
        public Font Font { get { return Part<Font>(); } set { Set(value); } }
        public Shading Shading { get { return Part<Shading>(); } set { Set(value); } }
        public Borders Borders { get { return Part<Borders>(); } set { Set(value); } }

        public TabStops TabStops
        {
            get
            {
                object v;
                if (!values.TryGetValue("TabStops", out v)) values["TabStops"] = v = new TabStops();
                return (TabStops)v;
            }
        }

        public TabStop AddTabStop(Unit position, TabAlignment alignment)
        {
            TabStop stop = new TabStop { Position = position, Alignment = alignment };
            TabStops.stops.Add(stop);
            return stop;
        }
    }

    public class Style
    {
        public string Name { get; internal set; }
        public ParagraphFormat ParagraphFormat { get; internal set; }
        public Font Font { get { return ParagraphFormat.Font; } }
    }

    /// <summary>A new style starts as a copy of its base style.</summary>
    public class Styles
    {
        private readonly Dictionary<string, Style> styles = new Dictionary<string, Style>();

        public Style this[string name]
        {
            get
            {
                Style style;
                return name != null && styles.TryGetValue(name, out style) ? style : null;
            }
        }

        /// <summary>
        /// The base's format is copied once, when the style is added, so later changes to the base
        /// never reach this style. In MigraDoc a style keeps taking unset values from its base.
        /// </summary>
        public Style AddStyle(string name, string baseStyle)
        {
            Style parent = this[baseStyle];
            Style style = new Style { Name = name, ParagraphFormat = parent != null ? (ParagraphFormat)parent.ParagraphFormat.Copy() : new ParagraphFormat() };
            styles[name] = style;
            return style;
        }
    }

    public class PageSetup : FormatObject
    {
        public Orientation Orientation { get { return Get(Orientation.Portrait); } set { Set(value); } }
        public Unit PageWidth { get { return Get(Unit.FromMillimeter(210)); } set { Set(value); } }
        public Unit PageHeight { get { return Get(Unit.FromMillimeter(297)); } set { Set(value); } }
        public Unit TopMargin { get { return Get(Unit.FromMillimeter(25)); } set { Set(value); } }
        public Unit RightMargin { get { return Get(Unit.FromMillimeter(25)); } set { Set(value); } }
        public Unit BottomMargin { get { return Get(Unit.FromMillimeter(25)); } set { Set(value); } }
        public Unit LeftMargin { get { return Get(Unit.FromMillimeter(25)); } set { Set(value); } }
        public Unit HeaderDistance { get { return Get(Unit.FromMillimeter(12.5)); } set { Set(value); } }
        public Unit FooterDistance { get { return Get(Unit.FromMillimeter(12.5)); } set { Set(value); } }
        public bool DifferentFirstPageHeaderFooter { get { return Get(false); } set { Set(value); } }
        public PageSetup Clone() { return (PageSetup)Copy(); }
    }

    public class DocumentObject
    {
    }

    /// <summary>What holds paragraphs, tables, text frames and page breaks, in order.</summary>
    public class Container : DocumentObject
    {
        internal readonly List<object> Items = new List<object>();
        internal static readonly object PageBreak = new object();

        public Paragraph AddParagraph()
        {
            Paragraph p = new Paragraph();
            Items.Add(p);
            return p;
        }

        public Paragraph AddParagraph(string text)
        {
            Paragraph p = AddParagraph();
            p.AddText(text);
            return p;
        }

        public Paragraph AddParagraph(string text, string style)
        {
            Paragraph p = AddParagraph(text);
            p.Style = style;
            return p;
        }

        public TextFrame AddTextFrame()
        {
            TextFrame frame = new TextFrame();
            Items.Add(frame);
            return frame;
        }

        public Table AddTable()
        {
            Table table = new Table();
            Items.Add(table);
            return table;
        }

        public void AddPageBreak() { Items.Add(PageBreak); }
    }

    public class Document : DocumentObject
    {
        public Styles Styles { get; private set; }
        public List<Section> Sections { get; private set; }

        /// <summary>
        /// PDFsharp's core build needs a font resolver; the failsafe one is installed with the
        /// first document, where none is set yet.
        /// </summary>
        static Document()
        {
            if (PdfSharp.Fonts.GlobalFontSettings.FontResolver == null)
                PdfSharp.Fonts.GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
        }

        public Document()
        {
            Styles = new Styles();
            Styles.AddStyle("Normal", null);
            Sections = new List<Section>();
        }

        public Section AddSection()
        {
            Section section = new Section();
            Sections.Add(section);
            return section;
        }
    }

    public class Section : Container
    {
        public PageSetup PageSetup { get; set; }
        public HeadersFooters Headers { get; private set; }
        public HeadersFooters Footers { get; private set; }

        public Section()
        {
            PageSetup = new PageSetup();
            Headers = new HeadersFooters(this);
            Footers = new HeadersFooters(this);
        }
    }

    public class HeadersFooters
    {
        public HeaderFooter Primary { get; private set; }
        public HeaderFooter FirstPage { get; private set; }

        internal HeadersFooters(Section section)
        {
            Primary = new HeaderFooter { Section = section };
            FirstPage = new HeaderFooter { Section = section };
        }
    }

    public class HeaderFooter : Container
    {
        public Section Section { get; internal set; }
    }

    /// <summary>Elements are texts, Hyperlinks, image streams and the marks below.</summary>
    public class Paragraph : DocumentObject
    {
        internal enum Mark { LineBreak, Tab, Page, NumPages }

        private ParagraphFormat format;
        public string Style { get; set; }
        public ParagraphFormat Format { get { return format ?? (format = new ParagraphFormat()); } }
        public List<object> Elements { get; private set; }

        public Paragraph() { Elements = new List<object>(); }

        public void AddText(string text) { Elements.Add(text ?? ""); }
        /// <summary>
        /// This stub returns nothing and keeps no formatting of its own, unlike MigraDoc, where it
        /// returns a FormattedText.
        /// </summary>
        public void AddFormattedText(string text) { AddText(text); }
        public void AddLineBreak() { Elements.Add(Mark.LineBreak); }
        public void AddTab() { Elements.Add(Mark.Tab); }
        public void AddPageField() { Elements.Add(Mark.Page); }
        public void AddNumPagesField() { Elements.Add(Mark.NumPages); }
        /// <summary>
        /// This stub takes a stream and returns nothing. MigraDoc's AddImage takes a file name and
        /// returns an Image.
        /// </summary>
        public void AddImage(MemoryStream stream) { Elements.Add(stream); }

        /// <summary>
        /// The type is ignored, and the renderer turns every link into a web link, Local and File
        /// included.
        /// </summary>
        public Hyperlink AddHyperlink(string url, HyperlinkType type)
        {
            Hyperlink link = new Hyperlink { Url = url };
            Elements.Add(link);
            return link;
        }
    }

    public class Hyperlink
    {
        internal string Url;
        internal List<string> Texts = new List<string>();
        public void AddFormattedText(string text) { Texts.Add(text ?? ""); }
    }
}

namespace MigraDoc.DocumentObjectModel.Shapes
{
    public enum RelativeVertical { Line, Paragraph, Margin, Page }
    public enum RelativeHorizontal { Character, Column, Margin, Page }

    public class Shape : Container
    {
        internal Unit? width;
        public Unit Width { get { return width ?? 0; } set { width = value; } }
    }

    /// <summary>Placed at its margins from the page, or from the current line.</summary>
    public class TextFrame : Shape
    {
        public RelativeVertical RelativeVertical { get; set; }
        public RelativeHorizontal RelativeHorizontal { get; set; }
        public Unit MarginTop { get; set; }
        public Unit MarginLeft { get; set; }
    }
}

namespace MigraDoc.DocumentObjectModel.Tables
{
    public class Table : DocumentObject
    {
        public Columns Columns { get; private set; }
        public Rows Rows { get; private set; }
        public Borders Borders { get; private set; }
        public Shading Shading { get; set; }
        public Unit TopPadding { get; set; }
        public Unit RightPadding { get; set; }
        public Unit BottomPadding { get; set; }
        public Unit LeftPadding { get; set; }

        public Table()
        {
            Columns = new Columns();
            Rows = new Rows();
            Borders = new Borders();
            Shading = new Shading();
            LeftPadding = RightPadding = Unit.FromMillimeter(1.2);
        }

        /// <summary>
        /// This stub returns nothing, unlike MigraDoc, which returns the new Column.
        /// </summary>
        public void AddColumn(Unit width) { Columns.widths.Add(width); }

        public Row AddRow()
        {
            Row row = new Row { Table = this };
            for (int i = 0; i < Columns.Count; i++)
                row.Cells.Add(new Cell());
            Rows.rows.Add(row);
            return row;
        }
    }

    public class Columns
    {
        internal List<Unit> widths = new List<Unit>();
        public int Count { get { return widths.Count; } }
    }

    public class Rows
    {
        internal List<Row> rows = new List<Row>();
        public Unit LeftIndent { get; set; }
    }

    public class Row : DocumentObject
    {
        public Table Table { get; internal set; }
        public List<Cell> Cells { get; private set; }
        public bool HeadingFormat { get; set; }
        public Cell this[int index] { get { return Cells[index]; } }

        public Row() { Cells = new List<Cell>(); }
    }

    public class Cell : Container
    {
    }
}
