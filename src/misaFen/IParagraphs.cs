/*
 * Requires a settable context and GetList, which returns a list of PDFContentItem.
 */
using System.Collections.Generic;

namespace misaFen
{
	internal interface IParagraphs
	{
		ContextHelper context { get; set; }

		List<PDFContentItem> GetList();
	}
}
