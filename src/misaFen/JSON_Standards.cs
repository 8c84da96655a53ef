/*
 * Defines the configuration model that Newtonsoft.Json fills from JSON. ConfigurationDocument
 * holds lists, page setups, styles and content items, and each style nests font, paragraph, border
 * and tab-stop settings. Constructors set defaults that remain whenever the JSON omits a property.
 * Properties marked with StringEnumConverter are read by enum name, such as "Landscape", instead
 * of by number. Once deserialization finishes, the OnDeserialized hook of PageSetupJson turns its
 * fields into a MigraDoc PageSetup; the other hooks do nothing. ContextMenuItem is a separate name
 * and text pair that can be sorted by its text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace misaFen
{
    internal class ContextMenuItem : IComparable
    {
        public string Name { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Orders items by Text using the culture-sensitive string comparison. Any item sorts after
        /// null, and comparing with an object of another type throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            if (obj is ContextMenuItem otherContextMenuItem)
            {
                return Text.CompareTo(otherContextMenuItem.Text);
            }
            throw new ArgumentException("Object is not a ContextMenuItem");
        }
    }
    /// <summary>
    /// Only pagesetups is created in the constructor. The other lists stay null when the JSON omits
    /// them, which is why ApplyStyles checks styles for null.
    /// </summary>
    class ConfigurationDocument
    {
        public List<Lists> lists { get; set; }
        public List<Lists> startlists { get; set; }
        public List<PageSetupJson> pagesetups { get; set; }
        public List<StyleJson> styles { get; set; }
        public List<ContentItemJson> content { get; set; }

        public ConfigurationDocument()
        {
            this.pagesetups = new List<PageSetupJson>();
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
    }

    /// <summary>
    /// The constructor defaults apply to any item, including ones nested in items. An item with no
    /// properties is therefore a body-level, relative TextItem.
    /// </summary>
    class ContentItemJson
    {
        [JsonConverterAttribute(typeof(StringEnumConverter))]
        public ContentItemType type { get; set; }
        [JsonConverterAttribute(typeof(StringEnumConverter))]
        public ContentItemAsType astype { get; set; }
        [JsonConverterAttribute(typeof(StringEnumConverter))]
        public ContentItemLocation location { get; set; }
        [JsonConverterAttribute(typeof(StringEnumConverter))]
        public ContentItemPosition position { get; set; }
        [JsonConverterAttribute(typeof(StringEnumConverter))]
        public ContentItemDataTemplate template { get; set; }
        public double top { get; set; }
        public double left { get; set; }
        public double height { get; set; }
        public double width { get; set; }
        public string style { get; set; }
        public string pagesetup { get; set; }
        public string text { get; set; }
        public string url { get; set; }
        public string format { get; set; }
        public List<Columns> columns { get; set; }
        public List<ContentItemJson> items { get; set; }

        public ContentItemJson()
        {
            this.type = ContentItemType.TextItem;
            this.astype = ContentItemAsType.Url;
            this.location = ContentItemLocation.body;
            this.position = ContentItemPosition.relative;
            this.template = ContentItemDataTemplate.none;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
    }

    /// <summary>
    /// The position is in millimetres, as ApplyParagraphStyles converts it with FromMillimeter, and
    /// the alignment defaults to Left.
    /// </summary>
    class TabStopJson
    {
        public  double position { get; set; }
        [JsonConverterAttribute(typeof(StringEnumConverter))]
        public MigraDoc.DocumentObjectModel.TabAlignment alignment { get; set; }


        public TabStopJson()
        {
            this.alignment = MigraDoc.DocumentObjectModel.TabAlignment.Left;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
    }

    /// <summary>
    /// Width and distance are millimetres, and the colour is hex digits without a "0x" prefix. When
    /// the colour is omitted, the constructor value "00000000" is used.
    /// </summary>
    class BorderJson
    {
        public double width { get; set; }
        public double distance { get; set; }
        public string color { get; set; }

        public BorderJson()
        {
            this.color = "00000000";
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
    }

    /// <summary>
    /// Lengths are in millimetres, while linespacing is a multiplier. The constructor creates all
    /// four borders, so ApplyParagraphStyles can read each side without a null check when the JSON
    /// leaves it out.
    /// </summary>
    class ParagraphJson
    {
        public double leftindent { get; set; }
        public double rightindent { get; set; }
        public double linespacing { get; set; }
        public double spacebefore { get; set; }
        public double spaceafter { get; set; }
        [JsonConverterAttribute(typeof(StringEnumConverter))]
        public MigraDoc.DocumentObjectModel.ParagraphAlignment alignment { get; set; }
        public string shadingcolor { get; set; }
        public double shadingradius { get; set; }
        public bool keeptogether { get; set; }
        public bool keepwithnext { get; set; }
        public BorderJson bordertop { get; set; }
        public BorderJson borderright { get; set; }
        public BorderJson borderbottom { get; set; }
        public BorderJson borderleft { get; set; }
        public List<TabStopJson> tabstops { get; set; }

        public ParagraphJson()
        {
            this.bordertop = new BorderJson();
            this.borderright = new BorderJson();
            this.borderbottom = new BorderJson();
            this.borderleft = new BorderJson();

            this.alignment = MigraDoc.DocumentObjectModel.ParagraphAlignment.Left;
            this.shadingcolor = "00000000";
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
    }

    /// <summary>
    /// Font and paragraph are created here, so the paragraph check in ApplyStyles passes even when
    /// the JSON has no paragraph block. The paragraph defaults are then applied to the style.
    /// </summary>
    class StyleJson
    {
        public string name { get; set; }
        public FontJson font { get; set; }
        public ParagraphJson paragraph { get; set; }

        public StyleJson()
        {
            this.font = new FontJson();
            this.paragraph = new ParagraphJson();
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
        }
    }

    /// <summary>
    /// The fields are nullable so ApplyStyles can tell an omitted value from a set one, and size is
    /// in millimetres.
    /// </summary>
    class FontJson
    {
        public string name { get; set; }
        public double? size { get; set; }
        public string color { get; set; }
        public bool? bold { get; set; }
        public bool? italic { get; set; }
    }

    /// <summary>
    /// Margins and distances are in millimetres. Unless the JSON says otherwise, the defaults are
    /// A4, portrait, 32 mm top, right and bottom margins, and a 40 mm left margin.
    /// </summary>
    class PageSetupJson
    {
        public string name { get; set; }
        [JsonConverterAttribute(typeof(StringEnumConverter))]
        public PdfSharp.PageSize pageformat { get; set; }
        public double height { get; set; }
        public double width { get; set; }
        [JsonConverterAttribute(typeof(StringEnumConverter))]
        public MigraDoc.DocumentObjectModel.Orientation orientation { get; set; }
        public double topmargin { get; set; }
        public double rightmargin { get; set; }
        public double bottommargin { get; set; }
        public double leftmargin { get; set; }
        public double headerdistance { get; set; }
        public double footerdistance { get; set; }
        public bool differentfirstpageheaderfooter { get; set; }
        public string backgroundpdf { get; set; }
        public string backgroundpdffirstpage { get; set; }
        public double imagewidth { get; set; }
        public int imagemaxdpi { get; set; }

        /// <summary>
        /// This is filled only by OnDeserializedMethod, so it is null on an instance that was built
        /// in code and not deserialized.
        /// </summary>
        public MigraDoc.DocumentObjectModel.PageSetup _pagesetup      { get; set; }

        public PageSetupJson()
        {
            this.pageformat   = PdfSharp.PageSize.A4;
            this.orientation  = MigraDoc.DocumentObjectModel.Orientation.Portrait;
            this.topmargin    = 32;
            this.rightmargin = 32;
            this.bottommargin = 32;
            this.leftmargin   = 40;
            this.imagewidth   = 512;
        }

        /// <summary>
        /// Runs after all JSON properties have been assigned, so the constructor defaults and the
        /// JSON values are both settled by then.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            this._pagesetup = new MigraDoc.DocumentObjectModel.PageSetup();
            this._pagesetup.Orientation = this.orientation;

            // A height or width of exactly 1, or one left out (0), means the named page format is
            // used instead of explicit millimetre dimensions.
            if ((this.height == 1) || (this.width == 1) || (this.height == 0) || (this.width == 0))
            {
                // A page format equal to the enum's zero value is replaced by A4.
                if (this.pageformat == 0)
                {
                    this.pageformat = PdfSharp.PageSize.A4;
                }
                // ToSize gives the size in points, hence FromPoint; A4 comes out at about 595 by
                // 842 pt.
                PdfSharp.Drawing.XSize _psize = PdfSharp.PageSizeConverter.ToSize(this.pageformat);
                this._pagesetup.PageHeight = MigraDoc.DocumentObjectModel.Unit.FromPoint(_psize.Height);
                this._pagesetup.PageWidth = MigraDoc.DocumentObjectModel.Unit.FromPoint(_psize.Width);
            }
            else
            {
                // Otherwise height and width are millimetres.
                this._pagesetup.PageHeight = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(this.height);
                this._pagesetup.PageWidth = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(this.width);
            }

            this._pagesetup.TopMargin = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(this.topmargin);
            this._pagesetup.RightMargin = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(this.rightmargin);
            this._pagesetup.BottomMargin = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(this.bottommargin);
            this._pagesetup.LeftMargin = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(this.leftmargin);

            this._pagesetup.HeaderDistance = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(this.headerdistance);
            this._pagesetup.FooterDistance = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(this.footerdistance);

            this._pagesetup.DifferentFirstPageHeaderFooter = this.differentfirstpageheaderfooter;
        }

    }

    /// <summary>
    /// There is no constructor, so columns and the string fields stay null when the JSON omits
    /// them.
    /// </summary>
    class Lists
    {
        public string listname         { get; set; }
        public string field            { get; set; }
        public string parentlist       { get; set; }
        public string parentfield      { get; set; }
        public string format           { get; set; }
        public List<Columns> columns   { get; set; }
        public bool isstartconfig      { get; set; }
        public bool pagebreak          { get; set; }
        public bool allbyview          { get; set; }
    }

    internal class Columns
    {
        public string name             { get; set; }
        public int width               { get; set; }
    }
}
