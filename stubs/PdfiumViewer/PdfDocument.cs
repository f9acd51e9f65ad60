// Stand-in for PdfiumViewer: a PDF document read with Docnet.Core (PDFium) for its page count, page sizes,
// pages rendered to System.Drawing bitmaps, and a PrintDocument of the rendered pages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;

namespace PdfiumViewer
{
    [Flags]
    public enum PdfRenderFlags
    {
        None = 0,
        Annotations = 1,
        CorrectFromDpi = 2,
        ForPrinting = 4,
    }

    public class PdfDocument : IDisposable
    {
        private readonly byte[] content;

        private PdfDocument(byte[] content)
        {
            this.content = content;
            PageSizes = Pdfium.PageSizes(content).Select(size => new SizeF((float)size.width, (float)size.height)).ToList();
        }

        public static PdfDocument Load(string path)
        {
            return new PdfDocument(File.ReadAllBytes(path));
        }

        public int PageCount => PageSizes.Count;

        /// <summary>Page sizes in points (1/72 inch).</summary>
        public IList<SizeF> PageSizes { get; }

        public Image Render(int page, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            var size = PageSizes[page];
            return Render(page, (int)Math.Round(size.Width * dpiX / 72), (int)Math.Round(size.Height * dpiY / 72), dpiX, dpiY, flags);
        }

        public Image Render(int page, int width, int height, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            // Only Annotations has an effect here; PdfiumViewer also maps ForPrinting to PDFium's
            // printing mode and scales the size by the DPI for CorrectFromDpi.
            var bitmap = RenderPage(content, page, width, height, (flags & PdfRenderFlags.Annotations) != 0);
            bitmap.SetResolution(dpiX, dpiY);
            return bitmap;
        }

        private static Bitmap RenderPage(byte[] content, int page, int width, int height, bool annotations)
        {
            var bgra = Pdfium.Render(content, page, width, height, annotations, out int w, out int h);
            var bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < h; y++)
            {
                Marshal.Copy(bgra, y * w * 4, data.Scan0 + y * data.Stride, w * 4);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>Prints from PrinterSettings.FromPage to ToPage (0: to the last page), each page fitted to the paper.</summary>
        public PrintDocument CreatePrintDocument()
        {
            return new PdfPrintDocument(this);
        }

        private sealed class PdfPrintDocument : PrintDocument
        {
            private readonly PdfDocument document;
            private int current;
            private int last;

            public PdfPrintDocument(PdfDocument document)
            {
                this.document = document;
            }

            protected override void OnBeginPrint(PrintEventArgs e)
            {
                current = Math.Max(PrinterSettings.FromPage - 1, 0);
                last = PrinterSettings.ToPage == 0 ? document.PageCount - 1 : Math.Min(PrinterSettings.ToPage, document.PageCount) - 1;
                base.OnBeginPrint(e);
            }

            protected override void OnPrintPage(PrintPageEventArgs e)
            {
                var bounds = e.PageBounds;
                var size = document.PageSizes[current];
                var scale = Math.Min(bounds.Width / size.Width, bounds.Height / size.Height);
                int width = (int)(size.Width * scale), height = (int)(size.Height * scale);
                var dpi = e.Graphics.DpiX;
                using (var image = document.Render(current, (int)(width * dpi / 100f), (int)(height * dpi / 100f), dpi, dpi, PdfRenderFlags.Annotations | PdfRenderFlags.ForPrinting))
                {
                    e.Graphics.DrawImage(image, new Rectangle(bounds.X, bounds.Y, width, height));
                }
                current++;
                e.HasMorePages = current <= last;
                base.OnPrintPage(e);
            }
        }

        /// <summary>
        /// Empty in this stub; PdfiumViewer's Dispose closes the native PDFium document.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
