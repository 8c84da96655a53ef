// Stand-in for WPF's BitmapImage (System.Windows.Media.Imaging), which Mono does not have, and for
// XImage.FromBitmapSource of PDFsharp's WPF build, as a C# 14 static extension of the core build's
// XImage. The picture is decoded with System.Drawing and scaled to DecodePixelWidth when it is set.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption
    {
        Default, OnDemand, OnLoad, None
    }

    public class BitmapImage
    {
        public BitmapCacheOption CacheOption { get; set; }
        public Stream StreamSource { get; set; }
        public int DecodePixelWidth { get; set; }
        internal byte[] Png { get; private set; }

        public void BeginInit()
        {
        }

        /// <summary>Decodes the stream now, so it may be closed afterwards.</summary>
        public void EndInit()
        {
            using (Bitmap source = new Bitmap(StreamSource))
            {
                int width = DecodePixelWidth > 0 ? DecodePixelWidth : source.Width;
                int height = System.Math.Max(1, (int)System.Math.Round((double)source.Height * width / source.Width));
                using (Bitmap scaled = new Bitmap(source, width, height))
                using (MemoryStream png = new MemoryStream())
                {
                    scaled.Save(png, ImageFormat.Png);
                    Png = png.ToArray();
                }
            }
        }
    }

    public static class XImageExtensions
    {
        extension(XImage)
        {
            public static XImage FromBitmapSource(BitmapImage image)
            {
                return XImage.FromStream(new MemoryStream(image.Png));
            }
        }
    }
}
