/*
 * Enumerates PDF content kinds, where the aliases share values, so URL equals Hyperlink and Title
 * equals ListTitle.
 */
namespace misaFen
{
    internal enum PDFContentType
    {
        Text,
        Image,
        Hyperlink,
        Title1,
        Title2,
        URL = Hyperlink,
        DocumentTitle = Title1,
        Title = Title2,
        ListTitle = Title2
    }
}
