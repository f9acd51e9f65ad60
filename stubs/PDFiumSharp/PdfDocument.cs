// Stand-in for PDFiumSharp: pages rendered with Docnet.Core (PDFium), pages removed and the file saved with PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Pdf.IO;

namespace PDFiumSharp.Enums
{
    public enum PageOrientations
    {
        Normal,
        Rotated90CW,
        Rotated180,
        Rotated90CCW,
    }

    [Flags]
    public enum RenderingFlags
    {
        None = 0,
        Annotations = 1,
    }
}

namespace PDFiumSharp
{
    using PDFiumSharp.Enums;

    public class PdfDocument
    {
        private readonly byte[] content;

        public PdfDocument(string path)
        {
            content = File.ReadAllBytes(path);
            Pages = new PdfPageCollection(PdfiumViewer.Pdfium.PageSizes(content).Select((size, i) => new PdfPage(content, i, size.width, size.height)));
        }

        public PdfPageCollection Pages { get; }

        /// <summary>Writes the document with the pages that remain in <see cref="Pages"/>.</summary>
        public void Save(string filename)
        {
            using (var source = PdfReader.Open(new MemoryStream(content), PdfDocumentOpenMode.Import))
            using (var target = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (var page in Pages)
                {
                    target.AddPage(source.Pages[page.SourceIndex]);
                }
                target.Save(filename);
            }
        }

        /// <summary>
        /// Empty in this stub; PDFiumSharp's Close releases the native PDFium document.
        /// </summary>
        public void Close()
        {
        }
    }

    public class PdfPageCollection : List<PdfPage>
    {
        internal PdfPageCollection(IEnumerable<PdfPage> pages) : base(pages)
        {
        }
    }

    public class PdfPage
    {
        private readonly byte[] content;

        internal PdfPage(byte[] content, int sourceIndex, double width, double height)
        {
            this.content = content;
            SourceIndex = sourceIndex;
            Width = width;
            Height = height;
        }

        internal int SourceIndex { get; }

        /// <summary>Width in points.</summary>
        public double Width { get; }

        /// <summary>Height in points.</summary>
        public double Height { get; }

        public void Render(PDFiumBitmap bitmap)
        {
            Render(bitmap, PageOrientations.Normal, RenderingFlags.None);
        }

        /// <summary>Draws the page, fitted and centred, onto the bitmap.</summary>
        public void Render(PDFiumBitmap bitmap, PageOrientations orientation, RenderingFlags flags)
        {
            // The orientation argument is ignored here and the page is drawn unrotated;
            // PDFiumSharp rotates the rendered page by it.
            var bgra = PdfiumViewer.Pdfium.Render(content, SourceIndex, bitmap.Width, bitmap.Height, (flags & RenderingFlags.Annotations) != 0, out int width, out int height);
            bitmap.Draw(bgra, width, height);
        }
    }

    /// <summary>A 32-bit BGRA bitmap on white.</summary>
    public sealed class PDFiumBitmap : IDisposable
    {
        private readonly byte[] pixels;

        /// <summary>
        /// hasAlpha is ignored here; PDFiumSharp passes it to PDFium when creating the bitmap.
        /// </summary>
        public PDFiumBitmap(int width, int height, bool hasAlpha)
        {
            Width = width;
            Height = height;
            pixels = Enumerable.Repeat((byte)255, width * height * 4).ToArray();
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>Copies opaque BGRA pixels of the given size, centred.</summary>
        internal void Draw(byte[] bgra, int width, int height)
        {
            int left = Math.Max((Width - width) / 2, 0), top = Math.Max((Height - height) / 2, 0);
            for (int y = 0; y < Math.Min(height, Height); y++)
            {
                Array.Copy(bgra, y * width * 4, pixels, ((y + top) * Width + left) * 4, Math.Min(width, Width) * 4);
            }
        }

        /// <summary>The bitmap as a .bmp file.</summary>
        public Stream AsBmpStream(double dpiX = 72, double dpiY = 72)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            int imageSize = pixels.Length;
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(54 + imageSize);
            writer.Write(0);
            writer.Write(54);
            writer.Write(40);
            writer.Write(Width);
            writer.Write(-Height); // top-down rows
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(0);
            writer.Write(imageSize);
            writer.Write((int)Math.Round(dpiX / 0.0254));
            writer.Write((int)Math.Round(dpiY / 0.0254));
            writer.Write(0);
            writer.Write(0);
            writer.Write(pixels);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Does nothing in this stub; PDFiumSharp's PDFiumBitmap frees its native PDFium bitmap.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
