// Stand-in for iTextSharp: a page rectangle, the A4 size and a reader that counts pages, over PDFsharp.
using System;
using PdfSharp.Pdf.IO;

namespace iTextSharp.text
{
    /// <summary>A page size in points.</summary>
    public class Rectangle
    {
        public Rectangle(float urx, float ury)
        {
            Width = urx;
            Height = ury;
        }

        public float Width { get; }

        public float Height { get; }
    }

    public static class PageSize
    {
        public static readonly Rectangle A4 = new Rectangle(595, 842);
    }
}

namespace iTextSharp.text.pdf
{
    public class PdfReader : IDisposable
    {
        public PdfReader(string filename)
        {
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(filename, PdfDocumentOpenMode.Import))
            {
                NumberOfPages = document.PageCount;
            }
        }

        public int NumberOfPages { get; }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
