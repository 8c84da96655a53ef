/*
 * Places background PDFs from the current page setup into a section's headers: backgroundpdf goes
 * on the primary header and backgroundpdffirstpage on the first-page header. Reads
 * currentpagesetup, so ApplyPageSetup must have run first.
 */
using System;

namespace misaFen
{
    class HeaderFormatter : ContextBase
    {
        public void AddHeader(MigraDoc.DocumentObjectModel.Section section)
        {
            AddPdf(context.Configuration.currentpagesetup.backgroundpdf, section.Headers.Primary);
            AddPdf(context.Configuration.currentpagesetup.backgroundpdffirstpage, section.Headers.FirstPage);

        }

        private void AddPdf(string pdf, MigraDoc.DocumentObjectModel.HeaderFooter header)
        {
            string _pdf = context.GetFileUrl(pdf);
            // A null or empty URL means no background, so no frame is added.
            if (!String.IsNullOrEmpty(_pdf))
            {
                MigraDoc.DocumentObjectModel.Shapes.TextFrame oTextframe = header.AddTextFrame();
                // Positions are measured from the page edge rather than from the margins.
                oTextframe.RelativeVertical = MigraDoc.DocumentObjectModel.Shapes.RelativeVertical.Page;
                oTextframe.RelativeHorizontal = MigraDoc.DocumentObjectModel.Shapes.RelativeHorizontal.Page;
                MigraDoc.DocumentObjectModel.Paragraph oParagraph = oTextframe.AddParagraph();
                try
                {
                    // Any error while fetching the PDF is swallowed, and the frame stays empty.
                    System.IO.MemoryStream background = Utils.GetPDFStreamFromUrl(_pdf, context.Web.Url);
                    if (background != null) oParagraph.AddImage(background);

                }
                catch
                {
                }
            }
        }
    }
}
