using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.DocumentObjectModel.Shapes;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Drawing.BarCodes;
using PdfSharp.Pdf;
using Microsoft.SharePoint;

namespace misaFen.Layouts.misaFen
{
    /// <summary>
    /// Serves the generated PDF for a request. The response is cleared first, so the PDF bytes are
    /// the only body that is sent.
    /// </summary>
    public class PDFHandler : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            ContextHelper ctx = new ContextHelper(context);

            PDFCreatorHandler p = new PDFCreatorHandler() { context = ctx };
            p.Create();

            context.Response.Clear();
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.Cache.SetNoStore();
            context.Response.ContentType = p.pdfcontent.ContentType;
            // The length is the byte count of the finished PDF. The content is fully built before
            // any header is written.
            context.Response.AddHeader("Content-length", p.pdfcontent.Content.Length.ToString());

            // Only the "saveas" action forces a download. Any other action lets the browser show
            // the PDF inline.
            if (ctx.Action == "saveas")
            {
                // The file name is the localized view name plus a twelve-digit yyyyMMddHHmm stamp,
                // so repeated downloads get distinct names.
                context.Response.AddHeader(
                    "Content-Disposition",
                    "attachment;filename=" + ctx.GetLocalizedString(ctx.ViewName) + " " + DateTime.Now.ToString("yyyyMMddHHmm") + ".pdf"
                );
            }

            context.Response.BinaryWrite(p.pdfcontent.Content);

            context.Response.Flush();
            // End stops the request here, so nothing else is appended after the PDF bytes.
            context.Response.End();

        }


        /// <summary>
        /// You will need to configure this handler in the Web.config file of your
        /// web and register it with IIS before being able to use it. For more information
        /// see the following link: http://go.microsoft.com/?linkid=8101007
        /// </summary>
        #region IHttpHandler Members

        public bool IsReusable
        {
            // A single instance may serve several requests, so per-request state must live in the
            // objects created inside ProcessRequest.
            get { return true; }
        }

        #endregion
    }
}
