/*
 * Builds the PDF when the configuration defines content. Configured styles are applied to a
 * MigraDoc document, ListService fills a PDFContentDocument with list data,
 * DocumentFormatterConfig lays that data into the document, and PdfSharp renders it to bytes on
 * pdfcontent.Content. The order matters: the formatter reads the filled list data, and the
 * renderer needs the finished document.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Microsoft.SharePoint;

namespace misaFen
{
    using MigraDoc.DocumentObjectModel;
    using MigraDoc.DocumentObjectModel.Tables;
    using MigraDoc.Rendering;
    using PdfSharp.Pdf;

    internal class PDFCreator_Config : ContextBase, IPDFCreator
    {
        public PDFContent pdfcontent { get; set; }

        public void GetPDF()
        {
            try
            {
                MigraDoc.DocumentObjectModel.Document document = new MigraDoc.DocumentObjectModel.Document();
                DocumentStyles.ApplyStyles(document, context.Configuration.document);

                ListService listservice = new ListService();
                listservice.context = context;
                PDFContentDocument listdata = new PDFContentDocument();
                listdata.context = context;

                listservice.GetDocument(listdata);

                DocumentFormatterConfig doccreator = new DocumentFormatterConfig();
                doccreator.context = context;
                doccreator.document = document;
                doccreator.listdata = listdata;
                doccreator.Create();

                PdfDocumentRenderer renderer = new PdfDocumentRenderer(false, PdfFontEmbedding.Default);
                renderer.Document = document;
                renderer.RenderDocument();

                MemoryStream mstream = new MemoryStream();
                renderer.PdfDocument.Save(mstream, false);
                pdfcontent.Content = mstream.ToArray();
                mstream.Close();
            }
            catch (Exception e)
            {
                // Any exception in the pipeline becomes an error output, built from the exception
                // text and written to the same pdfcontent, instead of propagating.
                PDFError error = new PDFError();
                error.pdfcontent = pdfcontent;
                error.GetPDF(e.ToString());
            }
        }
    }
}
