/*
 * Static helpers for building the PDF. They parse a query-like string as JSON after stripping
 * markup, and fetch remote images or PDFs into memory streams. They also wrap an image or an
 * EAN-13 barcode as a one-page PDF of a given width, and stamp a notice into section headers when
 * Static.ValidLicense is false. The download helpers return null on any failure instead of
 * throwing.
 */
namespace misaFen
{
    using System;
    using System.Net;
    using System.IO;
    using System.Windows.Media.Imaging;
    using Newtonsoft.Json;
    using PdfSharp;
    using PdfSharp.Pdf;
    using PdfSharp.Drawing;
    using PdfSharp.Drawing.BarCodes;
    using MigraDoc.DocumentObjectModel;
    using MigraDoc.DocumentObjectModel.Shapes;

    class Utils
    {
        /// <summary>
        /// Parses str with Json.NET into T; malformed JSON throws.
        /// </summary>
        public static T GetObjectFromString<T>(string str) {
            return JsonConvert.DeserializeObject<T>(str);
        }

        /// <summary>
        /// Example: ListName="Items" Field="ID" becomes ListName:"Items",Field:"ID" inside braces.
        /// Every '=' becomes ':', including any inside values, and a quote or closing bracket
        /// followed by one space becomes that character followed by a comma, as in a:["x"] b:"y"
        /// becoming a:["x"],b:"y".
        /// </summary>
        public static string JSONStringFromQuery(string str) {
            string cleanstr = StripTagsCharArray(str);
            return "{" + cleanstr.Replace("=", ":").Replace("\" ","\",").Replace("\"] ", "\"],") + "}";
        }

        /// <summary>
        /// Copies each character outside &lt;...&gt; into a buffer the size of the input, so the
        /// result is never longer, and drops '&lt;' and '&gt;' themselves. For example,
        /// "&lt;b&gt;Hi&lt;/b&gt; x" gives "Hi x". A stray '&gt;' is simply dropped, and an
        /// unclosed '&lt;' drops the rest of the string.
        /// </summary>
        public static string StripTagsCharArray(string source)
        {
            char[] array = new char[source.Length];
            int arrayIndex = 0;
            bool inside = false;
            for (int i = 0; i < source.Length; i++)
            {
                char let = source[i];
                if (let == '<')
                {
                    inside = true;
                    continue;
                }
                if (let == '>')
                {
                    inside = false;
                    continue;
                }
                if (!inside)
                {
                    array[arrayIndex] = let;
                    arrayIndex++;
                }
            }
            return new string(array, 0, arrayIndex);
        }

        /// <summary>
        /// Downloads an image and wraps it in a one-page PDF that is width points wide. Any failure
        /// returns null, so callers must check for it. The server's own credentials go only to the
        /// host of weburl.
        /// </summary>
        public static MemoryStream GetImageStreamFromUrl(string imageurl, double width, int imagemaxdpi, string weburl)
        {
            try
            {
                WebRequest webRequest = WebRequest.Create(imageurl);
                // new Uri(weburl) throws on an invalid weburl, and the catch turns that into null
                // like any other failure.
                if (webRequest.RequestUri.Host == new Uri(weburl).Host)
                    webRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                using WebResponse webResponse = webRequest.GetResponse();
                using Stream strms = webResponse.GetResponseStream();
                MemoryStream pdfStream = new MemoryStream();

                using (MemoryStream tempImage = new MemoryStream())
                {
                    byte[] bytes = new byte[8 * 1024];
                    int n;
                    while ((n = strms.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        tempImage.Write(bytes, 0, n);
                    }
                    // The copy leaves the position at the end, so it is moved back to the start
                    // before decoding.
                    tempImage.Seek(0, SeekOrigin.Begin);

                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // OnLoad decodes the image fully while tempImage is still open, before the using
                    // block disposes it.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = tempImage;
                    // imagemaxdpi is capped at 10, so the decoded width is at most width / 72 * 10
                    // pixels: width 144 with imagemaxdpi 300 gives 144 / 72 * 10 = 20 pixels. Zero
                    // or a negative value leaves the decoded width unset.
                    if (imagemaxdpi > 0)
                    {
                        imagemaxdpi = imagemaxdpi > 10 ? 10 : imagemaxdpi;
                        bi.DecodePixelWidth = Convert.ToInt32(width / 72 * imagemaxdpi);
                    }
                    bi.EndInit();
                    using (XImage myImage = XImage.FromBitmapSource(bi))
                    {
                        PdfDocument PDFImage = new PdfDocument();
                        PdfPage pdfPage = PDFImage.AddPage();
                        // Height keeps the aspect ratio: a decoded 400 x 300 pixel image at width
                        // 200 gives a ratio of 0.5 and a height of 150 points.
                        double ratio = width / myImage.PixelWidth;
                        double height = myImage.PixelHeight * ratio;
                        pdfPage.Width = new XUnit(width, XGraphicsUnit.Point);
                        pdfPage.Height = new XUnit(height, XGraphicsUnit.Point);
                        XGraphics xGraphics = XGraphics.FromPdfPage(pdfPage);
                        // Drawing from 0.5 at one point less than the page size leaves a
                        // half-point inset on every side.
                        xGraphics.DrawImage(myImage, 0.5, 0.5, pdfPage.Width.Point - 1, pdfPage.Height.Point - 1);
                        // false keeps pdfStream open for the caller.
                        PDFImage.Save(pdfStream, false);
                    }
                }
                return pdfStream;
            }
            catch { return null; }
        }
        /// <summary>
        /// Draws text as an EAN-13 barcode on a page width points wide and width / 24 tall; width
        /// 240 gives a 10-point page height, bar height and font size. It has no catch, so any
        /// exception reaches the caller.
        /// </summary>
        public static MemoryStream GetEAN13Stream(string text, double width)
        {
            MemoryStream pdfStream = new MemoryStream();
            PdfDocument PDFImage = new PdfDocument();
            PdfPage barcodePage = PDFImage.AddPage();

            barcodePage.Width = new XUnit(width, XGraphicsUnit.Point);
            barcodePage.Height = new XUnit(width / 24, XGraphicsUnit.Point);

            XGraphics xGraphics = XGraphics.FromPdfPage(barcodePage);

            EAN13 ean13 = new EAN13() { Direction = CodeDirection.LeftToRight, 
                Text = text, Size = new XSize(barcodePage.Width.Point, barcodePage.Width.Point / 24),
                TextLocation = TextLocation.Below
            };

            XFont barCodeFont = new XFont("Courier New", barcodePage.Width.Point / 24, XFontStyleEx.Regular);
            xGraphics.DrawBarCode(ean13, XBrushes.Black, barCodeFont, new XPoint(0.5, 0.5));

            PDFImage.Save(pdfStream, false);
            return pdfStream;
        }


        /// <summary>
        /// Returns the raw downloaded bytes, rewound to the start so they can be read. Any failure
        /// returns null. The server's own credentials go only to the host of weburl.
        /// </summary>
        public static MemoryStream GetPDFStreamFromUrl(string imageurl, string weburl)
        {
            try
            {
                WebRequest webRequest = WebRequest.Create(imageurl);
                if (webRequest.RequestUri.Host == new Uri(weburl).Host)
                    webRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                using WebResponse webResponse = webRequest.GetResponse();
                using Stream strms = webResponse.GetResponseStream();
                MemoryStream pdfStream = new MemoryStream();

                byte[] bytes = new byte[8 * 1024];
                int n;
                // Uses the same 8 KB copy as the image helper, but returns the bytes unchanged
                // without checking what they contain.
                while ((n = strms.Read(bytes, 0, bytes.Length)) > 0)
                {
                    pdfStream.Write(bytes, 0, n);
                }
                pdfStream.Seek(0, SeekOrigin.Begin);
                return pdfStream;
            }
            catch { return null; }
        }

        #region eval notice
        /// <summary>
        /// Stamps both the primary and the first-page headers, so a section that uses a separate
        /// first-page header shows the notice on page one too.
        /// </summary>
        public static void AddEval(Section section)
        {
            if (Static.ValidLicense) return;

            AddEvalString(section.Headers.Primary);
            AddEvalString(section.Headers.FirstPage);
        }

        private static void AddEvalString(HeaderFooter header)
        {
            TextFrame frame = header.AddTextFrame();
            frame.RelativeVertical = RelativeVertical.Page;
            frame.RelativeHorizontal = RelativeHorizontal.Page;
            // The frame is placed relative to the page rather than the margins, and spans the full
            // page width. In landscape it takes PageHeight, the longer side.
            frame.Width = header.Section.PageSetup.PageWidth;
            if (header.Section.PageSetup.Orientation == Orientation.Landscape)
                frame.Width = header.Section.PageSetup.PageHeight;
            Paragraph p = frame.AddParagraph("SharePoint PDF Service by Sample Vendor - www.vendor.example");
            p.Format.Alignment = ParagraphAlignment.Center;
            p.Format.Font.Name = "Arial";
            p.Format.Font.Size = 10;
            // The line spacing and 4-point border distances pad the text vertically inside its
            // shaded band.
            p.Format.LineSpacing = 10;
            p.Format.Borders.DistanceFromTop = 4;
            p.Format.Borders.DistanceFromBottom = 4;
            p.Format.Shading.Color = Color.Parse("0xFF0072c6");
            p.Format.Font.Color = Color.Parse("0xFFFFFFFF");
        }
        #endregion
    }
}
