/*
 * Writes content items into a MigraDoc section as paragraphs, merging consecutive items of the
 * same list item into one paragraph separated by line breaks. The last item ID and paragraph are
 * kept between calls, so items must arrive in document order.
 */
using System;
using MigraDoc.DocumentObjectModel;


namespace misaFen
{
    class ParagraphFormatter:ContextBase
    {
        private Guid lastItemID;
        private Paragraph paragraph;

        public void AddParagraphFormatted(PDFContentItem item, Section section)
        {
            // Items with an empty ID always start a new paragraph. The first item with an ID does
            // too, because lastItemID starts as Guid.Empty.
            if (item.ItemID != Guid.Empty && lastItemID == item.ItemID)
                paragraph.AddLineBreak();
            else
            {
                paragraph = section.AddParagraph();
                // The style name depends on the level, e.g. level 2 gives Text-2; title types
                // override it in FormatParagraphItem.
                paragraph.Style= "Text-" + item.Level.ToString();
            }
            FormatParagraphItem(item, paragraph, true);
            lastItemID = item.ItemID;
        }



        private void FormatParagraphItem(PDFContentItem item, Paragraph paragraph, bool withcolumn)
        {
            string _text = item.Text;
            if (item.Type == PDFContentType.DocumentTitle)
                paragraph.Style = "Title1";
            if (item.Type == PDFContentType.Title)
                paragraph.Style = "Title2-" + item.Level.ToString();

            if (item.Type == PDFContentType.URL)
            {
                // The column label is added as plain text before the link, so only the description
                // is clickable.
                if (withcolumn && !String.IsNullOrEmpty(item.Column))
                    paragraph.AddFormattedText(item.Column + ": ");
                Hyperlink _link = paragraph.AddHyperlink(item.URL, MigraDoc.DocumentObjectModel.HyperlinkType.Web);
                _link.AddFormattedText(_text);
            }
            else
            {
                if (withcolumn && !String.IsNullOrEmpty(item.Column))
                    _text = item.Column + ": " + _text;
                if (!String.IsNullOrEmpty(_text))
                    paragraph.AddFormattedText(_text);
            }
            // An image item shows its description first and the picture on the next line. The DPI
            // argument is the configured maximum, or 0 when that is not positive.
            if (item.Type == PDFContentType.Image)
            {
                paragraph.AddLineBreak();
                System.IO.MemoryStream image = Utils.GetImageStreamFromUrl(item.URL, context.Configuration.currentpagesetup.imagewidth, context.Configuration.currentpagesetup.imagemaxdpi > 0 ? context.Configuration.currentpagesetup.imagemaxdpi : 0, context.Web.Url);
                if (image != null) paragraph.AddImage(image);
            }
        }
    }
}
