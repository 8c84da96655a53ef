/*
 * Produces the PDF. It applies the configured styles to a new MigraDoc document, loads the content
 * items through ListService and feeds them in order to a section formatter. The formatter starts
 * as SectionFormatterLines and is replaced by a table or a new lines formatter when an item's list
 * needs another layout; the old formatter is written first. After the last formatter is written,
 * the document is rendered and its bytes are stored in pdfcontent.Content.
 */
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MigraDoc.DocumentObjectModel;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;
using MigraDoc.Rendering;
using PdfSharp;


namespace misaFen
{
    class PDFCreator_V2 : ContextBase, IPDFCreator
    {
        /// <summary>
        /// Must be set before GetPDF, which stores the finished bytes in it.
        /// </summary>
        public PDFContent pdfcontent { get; set; }

        public void GetPDF()
        {
            Document document = new Document();
            DocumentStyles.ApplyStyles(document, context.Configuration.document);

            ListService listservice = new ListService() { context = context };
            PDFContentDocument doc = new PDFContentDocument() { context = context };
        
            listservice.GetDocument(doc);
            
            ISectionFormatter sectionformatter = new SectionFormatterLines() { context = context, document = document };
            // List name of the previous item, so that a change of list starts a new table section.
            string lastlist = "";

            foreach (PDFContentItem item in doc.items)
            {
                if (!string.IsNullOrEmpty(item.List))
                {
                    Lists li = context.Configuration.document.lists.Where(s => s.listname == item.List).FirstOrDefault();

                    // Only the format value landscape switches formatters; any other non-empty
                    // format keeps the current one.
                    if (li != null && !string.IsNullOrEmpty(li.format))
                    {
                        // A landscape list switches to table formatting when coming from portrait,
                        // at a list title, or at a new list; each switch writes the pending
                        // section first.
                        if (li.format == "landscape" && (sectionformatter.IsPortrait() || item.Type == PDFContentType.Title || lastlist != item.List))
                        {
                            sectionformatter.Write();	
                            sectionformatter = new SectionFormatterTable() { context = context, document = document };
                        }
                    }
                    else if (!sectionformatter.IsPortrait() || (li != null && li.pagebreak && item.Type == PDFContentType.Title))
                    {
                        // Leaving table layout, or reaching a title of a list with pagebreak set,
                        // starts a new lines section. This also applies to lists that are not
                        // found in the configuration.
                        sectionformatter.Write();
                        sectionformatter = new SectionFormatterLines() { context = context, document = document };
                    }
                }
                // Items without a list go to whichever formatter is current.
                sectionformatter.AddItem(item);
                lastlist = item.List;
            }
            // Writes the pending section; rendering needs every section written before it starts.
            sectionformatter.Write();


            // false turns off Unicode encoding, and fonts are embedded by the library's default
            // rule.
            MigraDoc.Rendering.PdfDocumentRenderer pdfrenderer = new MigraDoc.Rendering.PdfDocumentRenderer(false, PdfFontEmbedding.Default) { Document = document };
            pdfrenderer.RenderDocument();
            MemoryStream mem = new MemoryStream();

            // The stream is kept open by this call, so ToArray can still read it.
            pdfrenderer.PdfDocument.Save(mem, false);
            pdfcontent.Content = mem.ToArray();
            mem.Close();
        }
    }
}
