/*
 * Declares what a section formatter exposes: shared context and MigraDoc document, adding content
 * items, writing output, and reporting page orientation.
 */
using MigraDoc.DocumentObjectModel;

namespace misaFen
{
    internal interface ISectionFormatter
    {
        ContextHelper context { get; set; }
        Document document { get; set; }        
        void AddItem(PDFContentItem item);
        void Write();
        bool IsPortrait();
    }
}
