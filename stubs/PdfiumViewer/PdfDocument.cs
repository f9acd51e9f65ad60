// Stand-in for PdfiumViewer: a PDF document read with Docnet.Core (PDFium) for its page count, page sizes,
// pages rendered to System.Drawing bitmaps, and a PrintDocument of the rendered pages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using Docnet.Core;
using Docnet.Core.Models;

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
            using (var reader = DocLib.Instance.GetDocReader(content, new PageDimensions(1.0)))
            {
                PageCount = reader.GetPageCount();
                var sizes = new List<SizeF>();
                for (int i = 0; i < PageCount; i++)
                {
                    using (var page = reader.GetPageReader(i))
                    {
                        sizes.Add(new SizeF(page.GetPageWidth(), page.GetPageHeight()));
                    }
                }
                PageSizes = sizes;
            }
        }

        public static PdfDocument Load(string path)
        {
            return new PdfDocument(File.ReadAllBytes(path));
        }

        public int PageCount { get; }

        /// <summary>Page sizes in points (1/72 inch).</summary>
        public IList<SizeF> PageSizes { get; }

        public Image Render(int page, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            var size = PageSizes[page];
            return Render(page, (int)Math.Round(size.Width * dpiX / 72), (int)Math.Round(size.Height * dpiY / 72), dpiX, dpiY, flags);
        }

        public Image Render(int page, int width, int height, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            var bitmap = RenderPage(content, page, width, height, (flags & PdfRenderFlags.Annotations) != 0);
            bitmap.SetResolution(dpiX, dpiY);
            return bitmap;
        }

        internal static Bitmap RenderPage(byte[] content, int page, int width, int height, bool annotations)
        {
            using (var reader = DocLib.Instance.GetDocReader(content, new PageDimensions(width, height)))
            using (var pageReader = reader.GetPageReader(page))
            {
                var flags = annotations ? RenderFlags.RenderAnnotations : (RenderFlags)0;
                var bgra = pageReader.GetImage(flags);
                int w = pageReader.GetPageWidth(), h = pageReader.GetPageHeight();
                for (int i = 0; i < bgra.Length; i += 4)
                {
                    // PDFium leaves the page transparent: lay it on white paper
                    int alpha = bgra[i + 3];
                    for (int c = 0; c < 3; c++)
                    {
                        bgra[i + c] = (byte)((bgra[i + c] * alpha + 255 * (255 - alpha)) / 255);
                    }
                    bgra[i + 3] = 255;
                }
                var bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                var data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(bgra, y * w * 4, data.Scan0 + y * data.Stride, w * 4);
                }
                bitmap.UnlockBits(data);
                return bitmap;
            }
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

        public void Dispose()
        {
        }
    }
}
