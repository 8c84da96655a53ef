/*
 * One piece of PDF content: text from a list column, with its type, source item ID, Level and URL.
 */
namespace misaFen
{
    using System;

    class PDFContentItem
    {
        public string List { get; set; }
        public string Column { get; set; }
        public string Text { get; set; }
        public PDFContentType Type { get; set; }
        public Guid ItemID { get; set; }
        public int Level { get; set; }
        public string URL { get; set; }

    }
}
