/*
 * Picks the PDF builder by configuration: PDFCreator_Config when the configuration document
 * defines content, otherwise PDFCreator_V2. Either one writes into a fresh PDFContent exposed as
 * pdfcontent.
 */
namespace misaFen
{
    internal class PDFCreatorHandler : ContextBase
    {
        public PDFContent pdfcontent { get; private set; }

        public void Create()
        {
            this.pdfcontent = new PDFContent();

            IPDFCreator pdfcreator = context.Configuration.document.content != null 
                ? new PDFCreator_Config {context = this.context, pdfcontent = this.pdfcontent}
                : new PDFCreator_V2 { context = this.context, pdfcontent = this.pdfcontent };

            pdfcreator.GetPDF();
        }
    }
}
