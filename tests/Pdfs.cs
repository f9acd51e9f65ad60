using System.IO;
using PdfSharp.Pdf;

namespace Tests
{
    /// <summary>Writes test PDFs: numbered pages of a given size, each page a different width so pages can be told apart.</summary>
    public static class Pdfs
    {
        public static string NewFolder()
        {
            // Each call makes a new random subfolder under temp, so tests never share files.
            var folder = Path.Combine(Path.GetTempPath(), "pdfconverter-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Page i (1-based) is 200 + i points wide and 300 high.</summary>
        public static string Make(string folder, string name, int pages)
        {
            var path = Path.Combine(folder, name);
            using (var document = new PdfDocument())
            {
                for (int i = 1; i <= pages; i++)
                {
                    var page = document.AddPage();
                    page.Width = PdfSharp.Drawing.XUnit.FromPoint(200 + i);
                    page.Height = PdfSharp.Drawing.XUnit.FromPoint(300);
                }
                document.Save(path);
            }
            return path;
        }

        public static int PageCount(string path)
        {
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                return document.PageCount;
            }
        }

        public static double[] PageWidths(string path)
        {
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                var widths = new double[document.PageCount];
                for (int i = 0; i < widths.Length; i++)
                {
                    // Rounding to whole points lets widths such as A4's 595.28 compare exactly as
                    // 595.
                    widths[i] = System.Math.Round(document.Pages[i].Width.Point);
                }
                return widths;
            }
        }
    }
}
