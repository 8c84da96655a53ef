/*
 * Requires settable context and pdfcontent properties alongside GetPDF, which returns nothing.
 */
namespace misaFen
{
	internal interface IPDFCreator
	{
		ContextHelper context { get; set; }

		PDFContent pdfcontent { get; set; }

		void GetPDF();
	}
}
