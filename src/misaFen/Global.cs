/*
 * Builds MigraDoc document styles from a configuration, and renders a fallback PDF that reports an
 * error. DocumentStyles.ApplyStyles first creates or updates each configured style, handing
 * paragraph settings to ApplyParagraphStyles. It then adds the default styles Text, Text-0 to
 * Text-5, Title1, Title2 and Title2-0 to Title2-5, but only those the document does not already
 * have. Because configured styles are applied first, a configuration can replace any of these
 * defaults. PDFError.GetPDF builds a one-paragraph document with the message and support links,
 * renders it and stores the bytes in pdfcontent, which must be assigned before the call.
 */
using System.Linq;

namespace misaFen
{
    class DocumentStyles
    {
        /// <summary>
        /// The order of steps matters. Configured styles come before the defaults, so the defaults'
        /// null checks leave configured styles untouched. Text must also exist before any Text-i
        /// style, because each Text-i reads the LeftIndent of Text.
        /// </summary>
        public static void ApplyStyles(MigraDoc.DocumentObjectModel.Document document, ConfigurationDocument config)
        {
            if (config.styles != null)
            {
                foreach (StyleJson style in config.styles)
                {
                    // The lookup returns null for an unknown name, and the code relies on that. A
                    // missing style is then created on top of Normal.
                    MigraDoc.DocumentObjectModel.Style sdefi = document.Styles[style.name];

                    if (sdefi == null)
                    {
                        sdefi = document.Styles.AddStyle(style.name, "Normal");
                    }

                    // Each font field is nullable, so only values present in the JSON overwrite
                    // the style, and omitted ones keep what the style already had or inherits.
                    if (style.font.name != null)
                    {
                        sdefi.Font.Name = style.font.name;
                    }

                    if (style.font.size != null)
                    {
                        // The size is read as millimetres, not points: a size of 4 gives a 4 mm
                        // font, about 11.3 pt.
                        sdefi.Font.Size = MigraDoc.DocumentObjectModel.Unit.FromMillimeter((double)style.font.size);
                    }

                    if (style.font.color != null)
                    {
                        // The colour is given as bare hex digits, and "0x" is prepended so
                        // Color.Parse reads it as hex; for example "FF000000" becomes
                        // "0xFF000000".
                        sdefi.Font.Color = MigraDoc.DocumentObjectModel.Color.Parse("0x" + style.font.color);
                    }

                    if (style.font.bold != null)
                    {
                        sdefi.Font.Bold = (bool)style.font.bold;
                    }

                    if (style.font.italic != null)
                    {
                        sdefi.Font.Italic = (bool)style.font.italic;
                    }

                    // ApplyParagraphStyles assigns every paragraph property unconditionally. Any
                    // paragraph block therefore resets fields the JSON omits to the ParagraphJson
                    // defaults, such as zero indents and spacing.
                    if (style.paragraph != null)
                    {
                        ApplyParagraphStyles(sdefi.ParagraphFormat, style.paragraph);
                    }
                }
            }

            // KeepTogether is set only when Text is created here; a configured Text keeps its own
            // setting.
            MigraDoc.DocumentObjectModel.Style level1textstyle = document.Styles["Text"];

            if (level1textstyle == null)
            {
                level1textstyle = document.Styles.AddStyle("Text", "Normal");
                level1textstyle.ParagraphFormat.KeepTogether = true;
            }


            // Levels 0 to 5 each indent 8 mm more, added to the left indent of Text. With Text at
            // 5 mm, Text-2 gets 2 * 8 + 5 = 21 mm. The indent is stored explicitly when the style
            // is created, so later changes to Text do not move it.
            for (int i = 0; i <= 5; i += 1)
            {
                MigraDoc.DocumentObjectModel.Style textstyle = document.Styles["Text-" + i];
                if (textstyle == null)
                {
                    textstyle = document.Styles.AddStyle("Text-" + i, "Text");
                    textstyle.ParagraphFormat.LeftIndent = MigraDoc.DocumentObjectModel.Unit.FromMillimeter((i) * 8 + document.Styles["Text"].ParagraphFormat.LeftIndent.Millimeter);
                    textstyle.ParagraphFormat.SpaceAfter = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(4.0);
                }
            }

            MigraDoc.DocumentObjectModel.Style level1titlestyle = document.Styles["Title1"];

            if (level1titlestyle == null)
            {
                level1titlestyle = document.Styles.AddStyle("Title1", "Normal");
                level1titlestyle.Font.Size = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(4.5);
                level1titlestyle.ParagraphFormat.SpaceAfter = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(10.0);
            }

            MigraDoc.DocumentObjectModel.Style level2titlestyle = document.Styles["Title2"];

            if (level2titlestyle == null)
            {
                level2titlestyle = document.Styles.AddStyle("Title2", "Normal");
                level2titlestyle.Font.Size = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(4.0);
                level2titlestyle.ParagraphFormat.SpaceAfter = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(4.0);
                // KeepWithNext keeps the heading on the same page as the paragraph that follows
                // it.
                level2titlestyle.ParagraphFormat.KeepWithNext = true;
            }

            // Uses the same 8 mm-per-level scheme as Text-i, based on Title2. No spacing is set
            // here, so each level inherits the spacing of Title2.
            for (int i = 0; i <= 5; i += 1)
            {
                MigraDoc.DocumentObjectModel.Style titlestyle = document.Styles["Title2-" + i];
                if (titlestyle == null)
                {
                    titlestyle = document.Styles.AddStyle("Title2-" + i, "Title2");
                    titlestyle.ParagraphFormat.LeftIndent = MigraDoc.DocumentObjectModel.Unit.FromMillimeter((i) * 8 + document.Styles["Title2"].ParagraphFormat.LeftIndent.Millimeter);
                }
            }
        }

        /// <summary>
        /// Copies every field of x into p, converting lengths from millimetres. Fields the JSON
        /// omits still overwrite p with their defaults.
        /// </summary>
        private static void ApplyParagraphStyles(MigraDoc.DocumentObjectModel.ParagraphFormat p, ParagraphJson x)
        {
            p.LeftIndent = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.leftindent);
            p.RightIndent = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.rightindent);
            // A linespacing left out (0) or of exactly 1.0 keeps the inherited rule; any other
            // value is a factor of the line height, not a length.
            if (x.linespacing != 0 && x.linespacing != 1.0)
            {
                p.LineSpacingRule = MigraDoc.DocumentObjectModel.LineSpacingRule.Multiple;
                p.LineSpacing = x.linespacing;
            }

            p.SpaceBefore = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.spacebefore);
            p.SpaceAfter = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.spaceafter);

            // The alignment defaults to Left through the ParagraphJson constructor.
            p.Alignment = x.alignment;

            // Like the font colour, the shading colour is hex digits with "0x" prepended. If it is
            // omitted, the constructor default "00000000" is parsed.
            p.Shading.Color = MigraDoc.DocumentObjectModel.Color.Parse("0x" + x.shadingcolor);
            p.Shading.Radius = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.shadingradius);
            p.KeepTogether = x.keeptogether;
            p.KeepWithNext = x.keepwithnext;


            // Each side sets its distance and width in millimetres and its colour as hex. A side
            // absent from the JSON still has the BorderJson defaults: width and distance 0 and
            // colour "00000000".
            p.Borders.DistanceFromTop = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.bordertop.distance);
            p.Borders.Top.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.bordertop.width);
            p.Borders.Top.Color = MigraDoc.DocumentObjectModel.Color.Parse("0x" + x.bordertop.color);

            p.Borders.DistanceFromRight = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.borderright.distance);
            p.Borders.Right.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.borderright.width);
            p.Borders.Right.Color = MigraDoc.DocumentObjectModel.Color.Parse("0x" + x.borderright.color);

            p.Borders.DistanceFromBottom = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.borderbottom.distance);
            p.Borders.Bottom.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.borderbottom.width);
            p.Borders.Bottom.Color = MigraDoc.DocumentObjectModel.Color.Parse("0x" + x.borderbottom.color);

            p.Borders.DistanceFromLeft = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.borderleft.distance);
            p.Borders.Left.Width = MigraDoc.DocumentObjectModel.Unit.FromMillimeter(x.borderleft.width);
            p.Borders.Left.Color = MigraDoc.DocumentObjectModel.Color.Parse("0x" + x.borderleft.color);


            // ClearAll drops inherited tab stops first, so the configured list replaces them
            // rather than adding to them. An empty list leaves no tab stops, while an absent list
            // keeps the inherited ones.
            if (x.tabstops != null)
            {
                p.TabStops.ClearAll();
                foreach (TabStopJson t in x.tabstops)
                {
                    p.AddTabStop(MigraDoc.DocumentObjectModel.Unit.FromMillimeter(t.position), t.alignment);
                }
            }
        }
    }

    class PDFError
    {

        public PDFContent pdfcontent
        {
            get;
            set;
        }

        /// <summary>
        /// pdfcontent must be set before calling, because the rendered bytes are written to its
        /// Content property.
        /// </summary>
        public void GetPDF(string text)
        {

            MigraDoc.DocumentObjectModel.Document document = new MigraDoc.DocumentObjectModel.Document();

            MigraDoc.DocumentObjectModel.Paragraph paragraph = document.AddSection().AddParagraph("PDF Service Error:");

            paragraph.AddLineBreak();
            paragraph.AddText(text);
            paragraph.AddLineBreak();
            paragraph.AddLineBreak();
            paragraph.AddText("Support: ");
            MigraDoc.DocumentObjectModel.Hyperlink hl = paragraph.AddHyperlink("http://www.support.example/", MigraDoc.DocumentObjectModel.HyperlinkType.Web);
            hl.AddFormattedText("www.support.example");
            paragraph.AddText(" / ");
            hl = paragraph.AddHyperlink("mailto:info@support.example", MigraDoc.DocumentObjectModel.HyperlinkType.Web);
            hl.AddFormattedText("info@support.example");

            // The renderer uses non-Unicode text encoding and always embeds fonts in the PDF.
            MigraDoc.Rendering.PdfDocumentRenderer pdfrenderer = new MigraDoc.Rendering.PdfDocumentRenderer(false, PdfSharp.Pdf.PdfFontEmbedding.Always);
            pdfrenderer.Document = document;
            pdfrenderer.RenderDocument();
            System.IO.MemoryStream mstream = new System.IO.MemoryStream();
            // Passing false keeps the stream open so ToArray can copy the bytes; the stream is
            // closed only afterwards.
            pdfrenderer.PdfDocument.Save(mstream, false);
            pdfcontent.Content = mstream.ToArray();
            mstream.Close();

        }
    }
}
