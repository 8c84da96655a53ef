/*
 * Lays out content items as a single landscape table in its own section. AddItem must be called
 * for every item before Write. It creates the section on first use, writes list titles straight
 * out as paragraphs, and collects items that have a column name, recording each new name in
 * first-seen order. Write then builds the columns, a heading row and the body rows, filling cells
 * left to right and starting a new row after the last column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.DocumentObjectModel.Shapes;

namespace misaFen
{
    class SectionFormatterTable : FormattersBase, ISectionFormatter
    {
        public Document document { get; set; }
        private Section section;
        private Table table;
        /// <summary>
        /// Column order is the order in which column names first appear across the items.
        /// </summary>
        private List<string> columns = new List<string>();

        private List<PDFContentItem> items = new List<PDFContentItem>();

        public void AddItem(PDFContentItem item)
        {
            InitFormatters();
            // Only the first call creates the section; later calls reuse it.
            AddSection();

            if (item.Type == PDFContentType.Title)
                section.AddParagraph(item.Text, "Title2");

            if (!String.IsNullOrEmpty(item.Column))
            {
                if (!columns.Contains(item.Column))
                    columns.Add(item.Column);
                items.Add(item);
            }
        }

        /// <summary>
        /// Needs at least one prior AddItem call, because the section is created there.
        /// </summary>
        public void Write()
        {
            table = section.AddTable();
            // Widths come from the list of the first item; without items none are found.
            Lists list = context.Configuration.document.lists.Where(s => s.listname == items.Select(i => i.List).FirstOrDefault()).FirstOrDefault();
            // Each column is 5 mm wide unless the list's column settings give a width for that
            // name.
            foreach (string col in columns)
            {
                int _width = 5;
                if (list != null && list.columns != null)
                {
                    Columns c = list.columns.Where(s => s.name == col).FirstOrDefault();
                    if (c != null)
                        _width = c.width;
                }
                table.AddColumn(_width + "mm");

            }
            MigraDoc.DocumentObjectModel.Tables.Row _row = table.AddRow();
            _row.HeadingFormat = true;
            int _index = 0;
            foreach (string col in columns)
            {
                _row.Cells[_index].AddParagraph(col);
                _index += 1;

            }
            _index = 0;
            foreach (PDFContentItem item in items)
            {
                // Cells are assigned by position alone, not by item.Column. With 3 columns, the
                // 4th item starts a new row at cell 0.
                if (_index == 0)
                    _row = table.AddRow();

                string _text = item.Text;
                // A null text becomes empty so that AddParagraph receives a string.
                if (_text == null) _text = "";

                MigraDoc.DocumentObjectModel.Paragraph _paragraph;
                if (item.Type== PDFContentType.URL)
                {
                    _paragraph = _row.Cells[_index].AddParagraph();
                    Hyperlink link = _paragraph.AddHyperlink(item.URL, HyperlinkType.Web);
                    link.AddFormattedText(_text);
                }
                else
                {
                    _paragraph = _row.Cells[_index].AddParagraph(_text);
                }
                if (item.Type== PDFContentType.Image)
                {
                    _paragraph.AddLineBreak();
                    System.IO.MemoryStream image = Utils.GetImageStreamFromUrl(item.URL, context.Configuration.currentpagesetup.imagewidth, context.Configuration.currentpagesetup.imagemaxdpi > 0 ? context.Configuration.currentpagesetup.imagemaxdpi : 0, context.Web.Url);
                    if (image != null) _paragraph.AddImage(image);
                }
                _index += 1;
                if (_index > columns.Count - 1)
                    _index = 0;

            }
            Utils.AddEval(section);
        }

        private void AddSection()
        {
            if (section == null)
            {
                section = document.AddSection();
                context.Configuration.ApplyPageSetup(section);
                // Set after the page setup is applied, so it overrides the configured orientation
                // on this section only.
                section.PageSetup.Orientation = Orientation.Landscape;
                headerFormatter.AddHeader(section);
                footerFormatter.AddFooter(section);
            }

        }

        /// <summary>
        /// Reads the section's orientation, so AddItem must have created the section first.
        /// </summary>
        public bool IsPortrait()
        {
            return ( section.PageSetup.Orientation == Orientation.Portrait);

        }

    }
}
