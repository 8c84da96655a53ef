// Stand-in for MigraDoc's PdfDocumentRenderer (MigraDoc.Rendering): a plain layout of the
// stand-in document model with PDFsharp 6.2.4. Pages take each section's size, orientation and
// margins; paragraphs wrap in their style's font and format; tables, text frames, images,
// hyperlinks, headers, footers and page fields are drawn. No hyphenation, keep-together or
// footnotes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace MigraDoc.Rendering
{
    public class PdfDocumentRenderer
    {
        public Document Document { get; set; }
        public PdfDocument PdfDocument { get; private set; }

        /// <summary>
        /// Both arguments are ignored in this stub. MigraDoc's renderer uses them for Unicode text
        /// and font embedding.
        /// </summary>
        public PdfDocumentRenderer(bool unicode, PdfFontEmbedding fontEmbedding)
        {
        }

        /// <summary>Lays the document out twice: the first run counts the pages for the page-count fields.</summary>
        public void RenderDocument()
        {
            int pages = new Layout(Document, 0).Run().PageCount;
            PdfDocument = new Layout(Document, pages).Run();
        }
    }

    internal class Layout
    {
        private class Piece
        {
            public double X, Width;
            public string Text, Url;
            public XImage Image;
        }

        private class Line
        {
            public double Height, Width;
            public List<Piece> Pieces = new List<Piece>();
        }

        private readonly Document document;
        private readonly int pageCount;
        private readonly XGraphics measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
        private PdfDocument pdf;
        private PdfPage page;
        private XGraphics gfx;
        private Section section;
        private bool firstPage, dry;
        private double y, top, bottom, left, right, width, height;

        public Layout(Document document, int pageCount)
        {
            this.document = document;
            this.pageCount = pageCount;
        }

        public PdfDocument Run()
        {
            pdf = new PdfDocument();
            foreach (Section s in document.Sections)
            {
                section = s;
                firstPage = true;
                NewPage();
                Flow(s.Items, left, right - left, true);
            }
            if (gfx != null) gfx.Dispose();
            return pdf;
        }

        private void NewPage()
        {
            if (gfx != null) gfx.Dispose();
            PageSetup setup = section.PageSetup;
            bool landscape = setup.Orientation == Orientation.Landscape;
            width = (landscape ? setup.PageHeight : setup.PageWidth).Point;
            height = (landscape ? setup.PageWidth : setup.PageHeight).Point;
            page = pdf.AddPage();
            page.Width = XUnit.FromPoint(width);
            page.Height = XUnit.FromPoint(height);
            gfx = XGraphics.FromPdfPage(page);
            left = setup.LeftMargin.Point;
            right = width - setup.RightMargin.Point;
            bool first = firstPage && setup.DifferentFirstPageHeaderFooter;
            firstPage = false;

            HeaderFooter header = first ? section.Headers.FirstPage : section.Headers.Primary;
            HeaderFooter footer = first ? section.Footers.FirstPage : section.Footers.Primary;
            bottom = height;
            y = 0;
            dry = true;
            Flow(footer.Items, left, right - left, false);
            double footerHeight = y;
            dry = false;
            y = setup.HeaderDistance.Point;
            Flow(header.Items, left, right - left, false);
            double headerEnd = y;
            y = height - setup.FooterDistance.Point - footerHeight;
            Flow(footer.Items, left, right - left, false);
            top = y = Math.Max(headerEnd, setup.TopMargin.Point);
            bottom = height - setup.BottomMargin.Point;
        }

        /// <summary>Places the items from y on; with breaks set, a full page starts a new one.</summary>
        private void Flow(List<object> items, double x, double w, bool breaks)
        {
            foreach (object item in items)
            {
                if (item == Container.PageBreak)
                {
                    if (breaks) NewPage();
                }
                else if (item is Paragraph p)
                {
                    PlaceParagraph(p, x, w, breaks);
                }
                else if (item is Table t)
                {
                    PlaceTable(t, x, breaks);
                }
                else if (item is TextFrame f)
                {
                    // Any RelativeVertical or RelativeHorizontal other than Page is measured from
                    // the current line and column, Margin included. MigraDoc measures Margin from
                    // the page margins.
                    if (dry) continue;
                    double fx = f.RelativeHorizontal == RelativeHorizontal.Page ? f.MarginLeft.Point : x + f.MarginLeft.Point;
                    double fy = f.RelativeVertical == RelativeVertical.Page ? f.MarginTop.Point : y + f.MarginTop.Point;
                    double fw = f.width.HasValue ? f.width.Value.Point : (f.RelativeHorizontal == RelativeHorizontal.Page ? width : right) - fx;
                    double saved = y, savedBottom = bottom;
                    y = fy;
                    bottom = height;
                    Flow(f.Items, fx, fw, false);
                    y = saved;
                    bottom = savedBottom;
                }
            }
        }

        private ParagraphFormat Format(Paragraph p)
        {
            Style style = document.Styles[p.Style] ?? document.Styles["Normal"];
            return (ParagraphFormat)style.ParagraphFormat.Merge(p.Format);
        }

        private void PlaceParagraph(Paragraph p, double x, double w, bool breaks)
        {
            ParagraphFormat f = Format(p);
            Borders b = f.Borders;
            double boxLeft = x + f.LeftIndent.Point, boxWidth = w - f.LeftIndent.Point - f.RightIndent.Point;
            double padTop = b.DistanceFromTop.Point + b.Top.Width.Point, padBottom = b.DistanceFromBottom.Point + b.Bottom.Width.Point;
            double innerLeft = boxLeft + b.DistanceFromLeft.Point + b.Left.Width.Point;
            double innerWidth = boxWidth - b.DistanceFromLeft.Point - b.Left.Width.Point - b.DistanceFromRight.Point - b.Right.Width.Point;
            XFont font = new XFont(f.Font.Name, Math.Max(f.Font.Size.Point, 1), (f.Font.Bold ? XFontStyleEx.Bold : 0) | (f.Font.Italic ? XFontStyleEx.Italic : 0));
            List<Line> lines = Wrap(p, f, font, innerWidth, breaks ? bottom - top : height - y);
            XBrush brush = new XSolidBrush(ToColor(f.Font.Color));

            y += f.SpaceBefore.Point;
            int i = 0;
            while (i < lines.Count)
            {
                double h = i == 0 ? padTop : 0;
                int j = i;
                while (j < lines.Count && (!breaks || y + h + lines[j].Height + (j == lines.Count - 1 ? padBottom : 0) <= bottom + 0.01 || (j == i && y <= top)))
                    h += lines[j++].Height;
                if (j == i)
                {
                    NewPage();
                    continue;
                }
                if (j == lines.Count) h += padBottom;
                if (!dry) Decorate(f, boxLeft, y, boxWidth, h);
                double ly = y + (i == 0 ? padTop : 0);
                for (int k = i; k < j; k++)
                {
                    if (!dry) DrawLine(lines[k], f.Alignment, innerLeft, innerWidth, ly, font, brush);
                    ly += lines[k].Height;
                }
                y += h;
                i = j;
                if (i < lines.Count) NewPage();
            }
            y += f.SpaceAfter.Point;
        }

        /// <summary>Breaks the elements into lines; an image takes a line of its own.</summary>
        private List<Line> Wrap(Paragraph p, ParagraphFormat f, XFont font, double w, double maxHeight)
        {
            // OnePtFive and Double fall through to single spacing here, where MigraDoc uses 1.5
            // and 2 lines. Multiple with a value of 0 or less also stays single.
            double lineHeight = font.GetHeight();
            if (f.LineSpacingRule == LineSpacingRule.Multiple && f.LineSpacing.Value > 0) lineHeight *= f.LineSpacing.Value;
            if (f.LineSpacingRule == LineSpacingRule.Exactly) lineHeight = f.LineSpacing.Point;
            if (f.LineSpacingRule == LineSpacingRule.AtLeast) lineHeight = Math.Max(lineHeight, f.LineSpacing.Point);

            List<Line> lines = new List<Line>();
            Line line = new Line { Height = lineHeight };
            double cx = 0;
            Action finish = () =>
            {
                lines.Add(line);
                line = new Line { Height = lineHeight };
                cx = 0;
            };
            foreach (object e in p.Elements)
            {
                if (e == null) continue;
                if (e is MemoryStream stream)
                {
                    XImage image = Load(stream);
                    if (line.Pieces.Count > 0) finish();
                    double scale = Math.Min(1, Math.Min(w / image.PointWidth, maxHeight / image.PointHeight));
                    line.Pieces.Add(new Piece { Image = image, Width = image.PointWidth * scale });
                    line.Width = image.PointWidth * scale;
                    line.Height = image.PointHeight * scale;
                    finish();
                }
                else if (e is Paragraph.Mark mark && mark == Paragraph.Mark.LineBreak)
                {
                    finish();
                }
                else if (e is Paragraph.Mark tab && tab == Paragraph.Mark.Tab)
                {
                    double next = f.TabStops.stops.Select(s => s.Position.Point).Where(s => s > cx + 0.01).DefaultIfEmpty(Math.Floor(cx / 35.43 + 1) * 35.43).Min();
                    cx = Math.Min(next, w);
                }
                else
                {
                    string url = (e as Hyperlink)?.Url;
                    string text = e is Hyperlink link ? string.Concat(link.Texts)
                        : e is Paragraph.Mark m ? (m == Paragraph.Mark.Page ? pdf.PageCount : pageCount).ToString()
                        : (string)e;
                    foreach (Match word in Regex.Matches(text, @"\S+\s*|\s+"))
                    {
                        double ww = measure.MeasureString(word.Value, font).Width;
                        double trimmed = measure.MeasureString(word.Value.TrimEnd(), font).Width;
                        if (cx > 0 && cx + trimmed > w)
                        {
                            finish();
                            if (word.Value.Trim().Length == 0) continue;
                        }
                        line.Pieces.Add(new Piece { X = cx, Width = ww, Text = word.Value, Url = url });
                        line.Width = cx + trimmed;
                        cx += ww;
                    }
                }
            }
            if (line.Pieces.Count > 0 || lines.Count == 0) lines.Add(line);
            return lines;
        }

        /// <summary>A PDF stream gives its first page as a form, any other stream a picture.</summary>
        private static XImage Load(MemoryStream stream)
        {
            stream.Position = 0;
            byte[] head = new byte[4];
            stream.Read(head, 0, 4);
            stream.Position = 0;
            if (System.Text.Encoding.ASCII.GetString(head) == "%PDF") return XPdfForm.FromStream(stream);
            return XImage.FromStream(stream);
        }

        private void DrawLine(Line line, ParagraphAlignment alignment, double x, double w, double ly, XFont font, XBrush brush)
        {
            // Justify is drawn left-aligned in this stub, while MigraDoc stretches justified lines
            // to the full width.
            double offset = alignment == ParagraphAlignment.Center ? (w - line.Width) / 2 : alignment == ParagraphAlignment.Right ? w - line.Width : 0;
            foreach (Piece piece in line.Pieces)
            {
                double px = x + Math.Max(offset, 0) + piece.X;
                if (piece.Image != null)
                {
                    gfx.DrawImage(piece.Image, px, ly, piece.Width, line.Height);
                    continue;
                }
                gfx.DrawString(piece.Text, font, brush, px, ly, XStringFormats.TopLeft);
                if (piece.Url != null)
                {
                    XRect rect = gfx.Transformer.WorldToDefaultPage(new XRect(px, ly, piece.Width, font.GetHeight()));
                    page.AddWebLink(new PdfRectangle(rect), piece.Url);
                }
            }
        }

        /// <summary>Shading as a filled box, then the borders that have a width.</summary>
        private void Decorate(ParagraphFormat f, double x, double by, double w, double h)
        {
            XColor shading = ToColor(f.Shading.Color);
            if (shading.A > 0)
            {
                double r = f.Shading.Radius.Point;
                if (r > 0) gfx.DrawRoundedRectangle(new XSolidBrush(shading), x, by, w, h, 2 * r, 2 * r);
                else gfx.DrawRectangle(new XSolidBrush(shading), x, by, w, h);
            }
            DrawBorders(f.Borders, x, by, w, h);
        }

        private void DrawBorders(Borders b, double x, double by, double w, double h)
        {
            Side(b.Top, x, by, x + w, by);
            Side(b.Bottom, x, by + h, x + w, by + h);
            Side(b.Left, x, by, x, by + h);
            Side(b.Right, x + w, by, x + w, by + h);
        }

        private void Side(Border border, double x1, double y1, double x2, double y2)
        {
            XColor color = ToColor(border.Color);
            if (border.Width.Point > 0 && color.A > 0)
                gfx.DrawLine(new XPen(color, border.Width.Point), x1, y1, x2, y2);
        }

        /// <summary>Row by row; a row that does not fit goes to the next page.</summary>
        private void PlaceTable(Table t, double x, bool breaks)
        {
            // Rows with HeadingFormat set are not repeated after a page break in this stub, as
            // MigraDoc repeats them.
            double tx = x + t.Rows.LeftIndent.Point;
            double tableWidth = t.Columns.widths.Sum(c => c.Point);
            foreach (Row row in t.Rows.rows)
            {
                double rowHeight = 0;
                bool wasDry = dry;
                double saved = y;
                dry = true;
                for (int c = 0; c < row.Cells.Count; c++)
                {
                    y = 0;
                    Flow(row.Cells[c].Items, 0, t.Columns.widths[c].Point - t.LeftPadding.Point - t.RightPadding.Point, false);
                    rowHeight = Math.Max(rowHeight, y);
                }
                dry = wasDry;
                y = saved;
                rowHeight += t.TopPadding.Point + t.BottomPadding.Point;
                if (breaks && y + rowHeight > bottom && y > top) NewPage();
                double rowTop = y, cx = tx;
                if (!dry && ToColor(t.Shading.Color).A > 0)
                    gfx.DrawRectangle(new XSolidBrush(ToColor(t.Shading.Color)), tx, rowTop, tableWidth, rowHeight);
                for (int c = 0; c < row.Cells.Count; c++)
                {
                    double cw = t.Columns.widths[c].Point;
                    y = rowTop + t.TopPadding.Point;
                    Flow(row.Cells[c].Items, cx + t.LeftPadding.Point, cw - t.LeftPadding.Point - t.RightPadding.Point, false);
                    if (!dry) DrawBorders(t.Borders, cx, rowTop, cw, rowHeight);
                    cx += cw;
                }
                y = rowTop + rowHeight;
            }
        }

        private static XColor ToColor(Color color)
        {
            return XColor.FromArgb((int)color.Argb);
        }
    }
}
