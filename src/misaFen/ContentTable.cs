/*
 * Plain data holders for a tree of tables built while list content is collected. Each table has
 * named columns with running totals and a list of rows, and each row holds cell items plus nested
 * child tables. The constructors create empty collections, so callers can add to them without null
 * checks.
 */
using System;
using System.Collections.Generic;

namespace misaFen
{
    class ContentTable
    {
        public string tablename { get; set; }
        public ContentColumnObjects columnobjects { get; set; }
        public List<ContentRow> rows { get; set; }

        public ContentTable()
        {
            columnobjects = new ContentColumnObjects();
            rows = new List<ContentRow>();
        }
    }


    class ContentRow
    {
        public List<ContentItem> items { get; set; }

        public List<ContentTable> tables { get; set; }

        public ContentRow()
        {
            items = new List<ContentItem>();
            tables = new List<ContentTable>();
        }
    }

    class ContentColumnObjects
    {
        public List<string> names { get; set; }
        /// <summary>
        /// Kept parallel to names: totals[i] is the running sum for the column names[i].
        /// </summary>
        public List<decimal> totals { get; set; }
        public ContentColumnObjects()
        {
            names = new List<string>();
            totals = new List<decimal>();
        }
    }


    class ContentItem
    {
        public string Text;
        public decimal? Value;
        public DateTime Time;
        /// <summary>
        /// Serialized as the enum name rather than as a number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ContentType Type;
        public string URL;
    }

}
