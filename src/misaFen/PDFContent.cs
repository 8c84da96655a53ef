/*
 * Holds rendered PDF bytes together with their fixed MIME type.
 */
using System.Security.Principal;

namespace misaFen
{
    class PDFContent
    {
        public byte[] Content { get; set; }
        public readonly string ContentType = "application/pdf";
    }
}
