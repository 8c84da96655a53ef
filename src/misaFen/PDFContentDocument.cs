/*
 * Collects PDF content in two forms at once: a flat, ordered list of PDFContentItem entries and a
 * tree of ContentTable objects. treepath holds the current table at each nesting level, and index
 * 0 is the root. Calls must come in order: AddListTitle opens a table at a level, AddRow adds a
 * row to it, and AddColumnItem adds cells to that last row and updates per-column totals.
 */
using Microsoft.SharePoint;
using System;
using System.Collections.Generic;
using System.Linq;

namespace misaFen
{
    class PDFContentDocument : ContextBase
    {
        public string documenttitle { get; set; }
        public List<PDFContentItem> items { get; set; }
        public List<PDFContentList> lists { get; set; }

        public List<ContentTable> tree { get; set; }
        /// <summary>
        /// treepath[n] is the table currently receiving rows at level n. The list only grows, one
        /// level at a time.
        /// </summary>
        private List<ContentTable> treepath;


        public PDFContentDocument()
        {
            items = new List<PDFContentItem>();
            lists = new List<PDFContentList>();
            tree = new List<ContentTable>();
            tree.Add(new ContentTable());

            treepath = new List<ContentTable>();
            treepath.Add(tree[0]);
        }
        public void AddDocumentTitle(string title)
        {
            items.Add(new PDFContentItem() { Text = title, Type = PDFContentType.DocumentTitle });
            documenttitle = title;
        }

        /// <summary>
        /// Registers the list name once, records a title item, and makes a new table current at the
        /// given level. Level 0 keeps the root table and only renames it. For a level above 0, a
        /// row must already exist at level-1, because the new table is attached to that row's last
        /// entry; Last throws otherwise.
        /// </summary>
        public void AddListTitle(string text, int level)
        {
            if (lists.FirstOrDefault(s => s.listname == text) == null)
                lists.Add(new PDFContentList() { listname = text });

            PDFContentItem item = new PDFContentItem() { List = text, Text = text, Type = PDFContentType.Title, Level = level };
            items.Add(item);

            // Example: with only the root in treepath (Count 1), level 1 appends a slot so
            // treepath[1] exists, and a later level-1 title replaces that slot. A level more than
            // one past Count throws on the index.
            if (treepath.Count == level)
            {
                List<ContentTable> ls = treepath[level - 1].rows.Last().tables;
                ContentTable t = new ContentTable();
                ls.Add(t);
                treepath.Add(null);
                treepath[level] = t;
            }
            else
                if (level > 0)
                {
                    List<ContentTable> ls = treepath[level - 1].rows.Last().tables;
                    ContentTable t = new ContentTable();
                    ls.Add(t);
                    treepath[level] = t;
                }
            treepath[level].tablename = text;

        }

        /// <summary>
        /// Needs a current table at that level, either opened by AddListTitle or the root for level
        /// 0.
        /// </summary>
        public void AddRow(int level)
        {
            treepath[level].rows.Add(new ContentRow());

        }

        /// <summary>
        /// For URL fields, SPFieldUrlValue parses the text. Image fields become Image items and
        /// hyperlink fields become URL items, keeping the URL and using the description as the
        /// text. An empty URL leaves a plain Text item, and other field types pass through
        /// unchanged.
        /// </summary>
        public void AddColumnItem(string list, string column, string text, Guid itemid, int level, SPField field, decimal? value, DateTime time)
        {
            PDFContentType type = PDFContentType.Text;
            string url =  "";
            switch (field.Type)
            {
                case SPFieldType.URL:
                    {
                        SPFieldUrl f = (SPFieldUrl)field;
                        if (f.DisplayFormat == SPUrlFieldFormatType.Image)
                        {
                            SPFieldUrlValue furl = new SPFieldUrlValue(text);
                            if (!String.IsNullOrEmpty(furl.Url))
                            {
                                type = PDFContentType.Image;
                                url = furl.Url;
                                text = furl.Description;
                            }
                        }
                        if (f.DisplayFormat == SPUrlFieldFormatType.Hyperlink)
                        {
                            SPFieldUrlValue furl = new SPFieldUrlValue(text);
                            if (!String.IsNullOrEmpty(furl.Url))
                            {
                                type = PDFContentType.URL;
                                url = furl.Url;
                                text = furl.Description;
                            }
                        }
                    }
                    break;
            }
            items.Add(new PDFContentItem() { List = list, Column = column, Text = text, Type = type, ItemID = itemid, Level = level, URL = url });

            List<ContentItem> ilist = treepath[level].rows.Last().items;
            // The cast maps between the two enum types by numeric value.
            ilist.Add(new ContentItem() { Text = text, URL = url, Value = value, Time = time, Type = (ContentType)type });

            ContentColumnObjects co = treepath[level].columnobjects;
            // A new column gets a zero total at the same index, which keeps names and totals
            // aligned. For example, values 2.5 and then null for column Price leave its total at
            // 2.5.
            if (!co.names.Contains(column))
            {
                co.names.Add(column);
                co.totals.Add(0);
            }
            co.totals[co.names.IndexOf(column)] += value ?? 0;
        }

    }
}
