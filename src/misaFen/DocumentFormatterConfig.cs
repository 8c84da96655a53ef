/*
 * Builds a MigraDoc document by walking a tree of layout items from
 * context.Configuration.document.content and filling its data templates from listdata.tree. Create
 * starts the walk with the Document as parent, then calls Utils.AddEval on each section once the
 * whole tree is built. AddItems sends each item to a method chosen by its data template or by the
 * kind of parent object. Each AddItemTo method creates one MigraDoc object and passes it to
 * AddItems as the parent of the item's children. AddDataItems repeats a template over tables, rows
 * or cells and copies the current values into the shared ci field, which ResolveText and
 * AddItemToParagraph read further down. The shared datacolumnindex field tracks which column a
 * data cell fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using System.IO;
using System.Runtime.Serialization;

namespace misaFen
{
    class DocumentFormatterConfig : ContextBase
    {
        /// <summary>
        /// Target that Create fills; it must be set before Create, and table styles are looked up
        /// by name in its Styles.
        /// </summary>
        public Document document { get; set; }
        /// <summary>
        /// Source data: Create reads its tree, and ResolveText reads documenttitle for
        /// &lt;DocumentTitle&gt;.
        /// </summary>
        public PDFContentDocument listdata { get; set; }
        private List<ContentTable> data;
        /// <summary>
        /// Current data values, set by AddDataItems before it recurses: table name, column names
        /// and totals, cell text, url, type, value and time. Nested items resolve {Text}, {Column},
        /// {Total} and DataField against the innermost table, row or cell being expanded.
        /// </summary>
        private ContextItem ci;

        public void Create()
        {
            data = listdata.tree;
            // Root items get the Document as parent, so each one goes through AddItemToDocument.
            AddItems(context.Configuration.document.content, document, data);

            foreach (Section sec in document.Sections)
            {
                Utils.AddEval(sec);
            }
        }

        /// <summary>
        /// Column of the cell being filled while a DataCell template repeats. The value -1 means no
        /// such column, and AddItems then uses the item's own position in the row. It is reset to
        /// -1 when a DataTable starts and after each row.
        /// </summary>
        int datacolumnindex = -1;

        /// <summary>
        /// Repeats one template over dataobject: a DataList over tables, a DataTable over rows, a
        /// DataItem over cells. With several sibling templates of one kind, template i starts at
        /// element i, and every template but the last stops after element i, so the last one takes
        /// all remaining elements. Example: three DataItem siblings over five cells give index 0
        /// cell 0, index 1 cell 1, and index 2 cells 2 to 4.
        /// </summary>
        private void AddDataItems(ContentItemJson item, DocumentObject parent, object dataobject, int templatecount, int templateindex)
        {
            bool limited = templatecount > 1 && templateindex != templatecount - 1;

            if (item.template == ContentItemDataTemplate.DataList)
            {
                List<ContentTable> tables = (List<ContentTable>)dataobject;
                int k = 0;
                foreach (var extitem in tables)
                {
                    if (limited && k > templateindex)
                        break;

                    if (templatecount == 1 || k >= templateindex)
                    {
                        // ci is updated before recursing, so the children see this table's name
                        // and column objects.
                        ci.text = extitem.tablename;
                        ci.columnobjects = extitem.columnobjects;
                        AddItems(item.items, parent, extitem);    
                    }

                    k += 1;
                }
            }
            else if (item.template == ContentItemDataTemplate.DataTable)
            {
                // Column counting restarts for each table.
                datacolumnindex = -1;
                ContentTable extitem = (ContentTable)dataobject;

                int k = 0;
                foreach (ContentRow row in extitem.rows)
                {
                    if (limited && k > templateindex)
                        break;

                    if (templatecount == 1 || k >= templateindex)
                    {
                        ci.text = extitem.tablename;
                        ci.columnobjects = extitem.columnobjects;
                        AddItems(item.items, parent, row);
                        // With the reset after each row, the next row's first DataCell increments
                        // from -1 to column 0.
                        datacolumnindex = -1;
                    }

                    k += 1;
                }
            }
            else if (item.template == ContentItemDataTemplate.DataItem)
            {
                ContentRow row = (ContentRow)dataobject;
                int k = 0;
                foreach (ContentItem extitem in row.items)
                {
                    if (limited && k > templateindex)
                        break;

                    if (templatecount == 1 || k >= templateindex)
                    {
                        // Only DataCell templates move the column forward.
                        if (item.type == ContentItemType.DataCell)
                            datacolumnindex += 1;

                        ci.text = extitem.Text;
                        ci.url = extitem.URL;
                        ci.type = extitem.Type;
                        ci.value = extitem.Value;
                        ci.time = extitem.Time;
                        // Name and total are picked by the cell's position k, so the enclosing
                        // table's column objects need at least as many names and totals as the row
                        // has cells.
                        ci.columnname = ci.columnobjects.names[k];
                        ci.columntotal = ci.columnobjects.totals[k];
                        AddItems(item.items, parent, extitem);
                    }

                    k += 1;
                }
            }

        }

        /// <summary>
        /// Handles items in order. A Document parent comes before any template check, and templates
        /// are checked before the parent type. Each template gets the count of its own kind among
        /// these siblings, plus a running index that yields 0 for the first template. A
        /// non-template item whose parent matches no branch, such as the null that a child method
        /// passes when it created nothing, is skipped together with its children.
        /// </summary>
        private void AddItems(List<ContentItemJson> items, DocumentObject parent, object dataobject)
        {
            if (items != null)
            {
                int datalistcount = items.Where(p => p.template == ContentItemDataTemplate.DataList).Count();
                int datatablecount = items.Where(p => p.template == ContentItemDataTemplate.DataTable).Count();
                int dataitemcount = items.Where(p => p.template == ContentItemDataTemplate.DataItem).Count();

                int templateindex = -1;
                int i = 0;

                foreach (ContentItemJson item in items)
                {
                    if (parent is Document)
                    {
                        AddItemToDocument(item, parent, dataobject);
                    }
                    else if (item.template == ContentItemDataTemplate.DataList)
                    {
                        // Below a row, a DataList reads that row's tables; when it is given the
                        // table list directly, it uses that list.
                        AddDataItems(item, parent, (dataobject is List<ContentTable>) ? dataobject : ((ContentRow)dataobject).tables, datalistcount, templateindex += 1);
                    }
                    else if (item.template == ContentItemDataTemplate.DataTable)
                    {
                        AddDataItems(item, parent, dataobject, datatablecount, templateindex += 1);
                    }
                    else if (item.template == ContentItemDataTemplate.DataItem)
                    {
                        AddDataItems(item, parent, dataobject, dataitemcount, templateindex += 1);
                    }
                    else if (parent is Section && item.location == ContentItemLocation.Page)
                    {
                        AddItemToSection(item, parent, dataobject);
                    }
                    else if (parent is Section && item.location != ContentItemLocation.Page)
                    {
                        AddItemToHeadersFooters(item, parent, dataobject);
                    }
                    else if (parent is Table)
                    {
                        AddItemToTable(item, parent, dataobject);
                    }
                    else if (parent is Row)
                    {
                        // Outside a DataCell (datacolumnindex -1) the item's position picks the cell.
                        AddItemToRow(item, parent, (datacolumnindex >= 0) ? datacolumnindex : i, dataobject);
                    }
                    else if (parent is Paragraph)
                    {
                        AddItemToParagraph(item, parent, dataobject);
                    }

                    // i counts every item, templates included, so a plain item's cell is its
                    // position among all its siblings.
                    i += 1;
                }
                
            }
        }



        /// <summary>
        /// Only Text items create content: a paragraph in the cell at index, styled by item.style.
        /// When index is past the table's column count, p stays null and the children receive a
        /// null parent.
        /// </summary>
        private void AddItemToRow(ContentItemJson item, DocumentObject parent, int index, object dataobject)
        {
            DocumentObject p = null;

            if (item.type == ContentItemType.Text)
            {
                Row row = (Row)parent;

                if (index < row.Table.Columns.Count)
                {
                    Cell cell = row[index];
                    Paragraph par = cell.AddParagraph(ResolveText(item));
                    par.Style = item.style;
                    p = par;
                }
            }
            AddItems(item.items, p, dataobject);
        }


        /// <summary>
        /// Only Row items add a row; for any other type the children receive a null parent.
        /// </summary>
        private void AddItemToTable(ContentItemJson item, DocumentObject parent, object dataobject)
        {
            DocumentObject p = null;

            if (item.type == ContentItemType.Row)
            {
                p = ((Table)parent).AddRow();
            }

            AddItems(item.items, p, dataobject);
        }



        /// <summary>
        /// Each Document item adds a section with the configured page setup, and its children are
        /// built inside that section.
        /// </summary>
        private void AddItemToDocument(ContentItemJson item, DocumentObject parent, object dataobject)
        {
            DocumentObject sec = null;

            if (item.type == ContentItemType.Document)
            {
                sec = ((Document)parent).AddSection();
                context.Configuration.ApplyPageSetup((Section)sec);
            }

            AddItems(item.items, sec, dataobject);
        }



        /// <summary>
        /// Maps the location to a header or footer: Header and Footer use Primary, while HeaderOdd
        /// and FooterOdd use FirstPage. Any other location leaves hf null.
        /// </summary>
        private void AddItemToHeadersFooters(ContentItemJson item, DocumentObject parent, object dataobject)
        {
            DocumentObject p = null;
            HeaderFooter hf = null;

            hf = (item.location == ContentItemLocation.Header) ? ((Section)parent).Headers.Primary : hf;
            hf = (item.location == ContentItemLocation.HeaderOdd) ? ((Section)parent).Headers.FirstPage : hf;
            hf = (item.location == ContentItemLocation.Footer) ? ((Section)parent).Footers.Primary : hf;
            hf = (item.location == ContentItemLocation.FooterOdd) ? ((Section)parent).Footers.FirstPage : hf;

            if (item.type == ContentItemType.Text)
            {
                // Any position but Normal puts the text in a frame; Normal adds it inline.
                if (item.position != ContentItemPosition.Normal)
                {
                    p = GetParagraphFromTextFrame(item, hf.AddTextFrame());
                }
                else
                {
                    Paragraph tmp = hf.AddParagraph(ResolveText(item));
                    tmp.Style = item.style;
                    p = tmp;
                }
            }

            AddItems(item.items, p, dataobject);

        }


        /// <summary>
        /// A Page item adds a page break and gives its children no parent. A Text item becomes a
        /// framed or an inline styled paragraph. A Table item becomes a table whose borders,
        /// paddings, indent and shading come from the paragraph format of the style named by
        /// item.style.
        /// </summary>
        private void AddItemToSection(ContentItemJson item, DocumentObject parent, object dataobject)
        {
            if (item.type == ContentItemType.Page)
            {
                ((Section)parent).AddPageBreak();
            }

            DocumentObject p = null;

            if (item.type == ContentItemType.Text)
            {
                if (item.position != ContentItemPosition.Normal)
                {
                    p = GetParagraphFromTextFrame(item, ((Section)parent).AddTextFrame());
                }
                else
                {
                    p = ((Section)parent).AddParagraph(ResolveText(item), item.style);
                }
            }

            if (item.type == ContentItemType.Table)
            {
                Table ta = ((Section)parent).AddTable();
                // Paddings and indent start at zero and stay at zero when no style of that name
                // exists.
                ta.TopPadding = 0;
                ta.RightPadding = 0;
                ta.BottomPadding = 0;
                ta.LeftPadding = 0;
                ta.Rows.LeftIndent = 0;

                MigraDoc.DocumentObjectModel.Style style = document.Styles[item.style];
                if (style != null)
                {
                    // Cloning gives the table its own border and shading objects instead of the
                    // style's.
                    ta.Borders.Top = style.ParagraphFormat.Borders.Top.Clone();
                    ta.Borders.Right = style.ParagraphFormat.Borders.Right.Clone();
                    ta.Borders.Bottom = style.ParagraphFormat.Borders.Bottom.Clone();
                    ta.Borders.Left = style.ParagraphFormat.Borders.Left.Clone();
                    ta.TopPadding = style.ParagraphFormat.Borders.DistanceFromTop;
                    ta.RightPadding = style.ParagraphFormat.Borders.DistanceFromRight;
                    ta.BottomPadding = style.ParagraphFormat.Borders.DistanceFromBottom;
                    ta.LeftPadding = style.ParagraphFormat.Borders.DistanceFromLeft;
                    ta.Rows.LeftIndent = style.ParagraphFormat.LeftIndent;
                    ta.Shading = style.ParagraphFormat.Shading.Clone();

                }

                // Column widths are in millimetres; rows added later check their cell index
                // against this column count.
                if (item.columns != null)
                {
                    foreach (Columns col in item.columns)
                        ta.AddColumn(Unit.FromMillimeter(col.width));
                }

                p = ta;
            }

            AddItems(item.items, p, dataobject);
        }




        /// <summary>
        /// Works on a copy, so resolving a DataField never changes the layout item, which is used
        /// again for every data element. The copy does not carry the style or the child items.
        /// </summary>
        private void AddItemToParagraph(ContentItemJson initem, DocumentObject parent, object dataobject)
        {
            ContentItemJson item = new ContentItemJson()
            {
                text = initem.text,
                type = initem.type,
                astype = initem.astype,
                format = initem.format,
                url = initem.url,
                width = initem.width
            };

            // A DataField takes its kind from the cell type: hyperlink, image or plain text.
            if (item.type == ContentItemType.DataField)
            { 
                if (ci.type == ContentType.Hyperlink)
                    item.type = ContentItemType.Link;

                if (ci.type == ContentType.Image)
                    item.type = ContentItemType.Image;

                if (ci.type == ContentType.Text)
                    item.type = ContentItemType.Paragraph;

                item.text = ci.text;
                item.url = ci.url;

                // Time and then value replace the cell text, so a value wins when both are set.
                // DateTime.MinValue means the cell has no time.
                if (ci.time != DateTime.MinValue)
                {
                    item.text = GetFormattedString(ci.time, item.format);
                }

                if (ci.value != null)
                {
                    item.text = GetFormattedString((decimal)ci.value, item.format);
                }

                // An astype other than Default in the layout overrides the cell type, and the text
                // becomes the url for links, images, PDFs and barcodes.
                if (item.astype != ContentItemAsType.Default)
                {
                    if (item.astype == ContentItemAsType.Hyperlink)
                        item.type = ContentItemType.Link;

                    if (item.astype == ContentItemAsType.Image)
                        item.type = ContentItemType.Image;

                    if (item.astype == ContentItemAsType.ImageText)
                        item.type = ContentItemType.MultilineParagraph;

                    if (item.astype == ContentItemAsType.PDF)
                        item.type = ContentItemType.EmbeddedPDF;

                    // Barcode
                    if (item.astype == ContentItemAsType.EAN13)
                        item.type = ContentItemType.EAN13;

                    item.url = item.text;
                }

            }

            if (item.type == ContentItemType.Paragraph || item.type == ContentItemType.MultilineParagraph)
            {
                string tt = ResolveText(item);

                // <Page> and <Pages> pass through ResolveText unchanged and become the page-number
                // and page-count fields.
                if (tt == "<Page>")
                {
                    ((Paragraph)parent).AddPageField();
                }
                else if (tt == "<Pages>")
                {
                    ((Paragraph)parent).AddNumPagesField();
                }
                else
                {
                    ((Paragraph)parent).AddText(tt);
                }
            }

            if (item.type == ContentItemType.Tab)
            {
                ((Paragraph)parent).AddTab();
            }

            if (item.type == ContentItemType.Break)
            {
                ((Paragraph)parent).AddLineBreak();
            }

            // Adds only a line break, and only when the paragraph already has content, so no empty
            // line is put at its start.
            if (item.type == ContentItemType.NewParagraph)
            {
                Paragraph paragraph = (Paragraph)parent;
                if (paragraph.Elements.Count > 0)
                {
                    paragraph.AddLineBreak();
                }
            }

            if (item.type == ContentItemType.Link)
            {
                Hyperlink hyperlink = ((Paragraph)parent).AddHyperlink(item.url, HyperlinkType.Web);
                hyperlink.AddFormattedText(ResolveText(item));
            }

            // EAN13 barcode
            if (item.type == ContentItemType.EAN13)
            {
                // A width of exactly 1 means the page setup's image width; any other value is used
                // as given.
                double width = (item.width == 1) ? context.Configuration.currentpagesetup.imagewidth : item.width;

                Paragraph paragraph = (Paragraph)parent;
                if (paragraph.Elements.Count > 0)
                {
                    paragraph.AddLineBreak();
                }
                paragraph.AddImage(Utils.GetEAN13Stream(item.text, width));
            }

            // Image
            if (item.type == ContentItemType.Image)
            {
                double width = (item.width == 1) ? context.Configuration.currentpagesetup.imagewidth : item.width;

                Paragraph paragraph = (Paragraph)parent;
                if (paragraph.Elements.Count > 0)
                {
                    paragraph.AddLineBreak();
                }
                MemoryStream image = Utils.GetImageStreamFromUrl(context.GetFileUrl(item.url), width, (context.Configuration.currentpagesetup.imagemaxdpi > 0) ? context.Configuration.currentpagesetup.imagemaxdpi : 0, context.Web.Url);
                // A null stream adds nothing.
                if (image != null) paragraph.AddImage(image);
            }


            // Embedded PDF
            if (item.type == ContentItemType.EmbeddedPDF)
            {
                Paragraph paragraph = (Paragraph)parent;
                if (paragraph.Elements.Count > 0)
                {
                    paragraph.AddLineBreak();
                }
                MemoryStream pdf = Utils.GetPDFStreamFromUrl(context.GetFileUrl(item.url), context.Web.Url);
                // The PDF stream is inserted through AddImage, the same way as a picture.
                if (pdf != null) paragraph.AddImage(pdf);
            }


            // Children come from the original item, because the copy has no child items.
            AddItems(initem.items, parent, dataobject);
        }


        /// <summary>
        /// Places the frame at item.top and item.left in millimetres and returns its first
        /// paragraph, which holds the resolved text, as the parent for the item's children.
        /// </summary>
        private Paragraph GetParagraphFromTextFrame(ContentItemJson item, TextFrame tf)
        {
            // AbsolutePosition anchors the frame to the current line and character; AbsolutePage
            // anchors it to the page.
            tf.RelativeVertical = (item.position == ContentItemPosition.AbsolutePosition) ? RelativeVertical.Line : RelativeVertical.Page;
            tf.RelativeHorizontal = (item.position == ContentItemPosition.AbsolutePosition) ? RelativeHorizontal.Character : RelativeHorizontal.Page;

            tf.MarginTop = Unit.FromMillimeter(item.top);
            tf.MarginLeft = Unit.FromMillimeter(item.left);

            // A width of 1 or less leaves the frame's default width.
            if (item.width > 1)
            {
                tf.Width = Unit.FromMillimeter(item.width);
            }

            Paragraph p = tf.AddParagraph(ResolveText(item));
            p.Style = item.style;
            return p;
        }


        // Get a string with certain rules
        private string ResolveText(ContentItemJson item)
        {
            // Null becomes empty. Text starting with [ is a localization key, and text starting
            // with neither < nor { is returned unchanged. Otherwise the placeholders {Text},
            // {Value}, {Total}, {Total[n]}, {Column}, {Column[n]}, <DocumentTitle> and <DateTime>
            // are replaced, and anything else is returned unchanged. Example: {Column[2]} with
            // names A, B, C gives C, while {Column[5]} gives an empty string.
            string s = string.IsNullOrEmpty(item.text) ? "" : item.text;

            if (s.StartsWith("["))
            {
                return context.GetLocalizedString(s);
            }
            else if (!s.StartsWith("<") && !s.StartsWith("{"))
            {
                return s;
            }

            if (s == "{Text}")
            {
                s = string.IsNullOrEmpty(ci.text) ? "" : ci.text;
            }

            if (s == "{Value}")
            {
                s = ci.value.ToString();
            }

            if (s == "{Total}")
            {
                s = GetFormattedString(ci.columntotal, item.format);
            }
            if (s.StartsWith("{Total["))
            {
                // An index that is out of range or cannot be parsed gives an empty string.
                int index = GetSafeIndexFromString(s, ci.columnobjects.totals.Count);
                s = (index == -1) ? "" : GetFormattedString(ci.columnobjects.totals[index], item.format);
            }

            if (s == "{Column}")
            {
                s = string.IsNullOrEmpty(ci.columnname) ? "" : ci.columnname;
            }
            if (s.StartsWith("{Column["))
            {
                int index = GetSafeIndexFromString(s, ci.columnobjects.names.Count);
                s = (index == -1) ? "" : ci.columnobjects.names[index];
            }


            if (s == "<DocumentTitle>")
            {
                s = listdata.documenttitle;
            }

            if (s == "<DateTime>")
            {
                s = GetFormattedString(DateTime.Now, item.format);
            }

            return s;
        }


        /// <summary>
        /// Parses the text between the first [ and the first ] and returns it when it is below
        /// listcount, otherwise -1. Empty brackets or a missing ] fail the position check, and a
        /// non-numeric index is swallowed by the catch. Example: for {Total[3]} with five totals,
        /// the brackets sit at 6 and 8, so the text is 3 and the result is 3.
        /// </summary>
        private int GetSafeIndexFromString(string text, int listcount)
        {
            int index = -1;

            int openingsquarebracket = text.IndexOf("[");
            int closingsquarebracket = text.IndexOf("]");

            if (openingsquarebracket >= closingsquarebracket - 1) return index;

            try
            {
                int i = int.Parse(text.Substring(openingsquarebracket + 1, closingsquarebracket - openingsquarebracket - 1));
                if (i < listcount) index = i;
            } catch {}

            return index;
        }

        private string GetFormattedString(DateTime dt, string f)
        {
            // An empty format uses the current culture's full date and time pattern.
            string format = string.IsNullOrEmpty(f) ? System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FullDateTimePattern : f;
            return dt.ToString(format, System.Threading.Thread.CurrentThread.CurrentCulture);
        }

        private string GetFormattedString(decimal de, string f)
        {
            // An empty format gives the general number format of the current culture.
            string format = string.IsNullOrEmpty(f) ? "" : f;
            return de.ToString(format, System.Threading.Thread.CurrentThread.CurrentCulture);
        }

    }

}
