using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using PDFConverter.Models;
using Xunit;

namespace Tests
{
    public class PreviewTests
    {
        private readonly string folder = Pdfs.NewFolder();

        /// <summary>Runs a print document's page cycle as PrintDocument.Print does, on a bitmap instead of a printer; counts the pages.</summary>
        private static int PrintedPages(PrintDocument document)
        {
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // OnBeginPrint and OnPrintPage are protected, so reflection raises them. BeginPrint
            // comes once before any page, as in Print, so the document can start each run from its
            // first page.
            typeof(PrintDocument).GetMethod("OnBeginPrint", flags).Invoke(document, new object[] { new PrintEventArgs() });
            int pages = 0;
            // PrintDocument works in hundredths of an inch, so 850 x 1100 is an 8.5 x 11 inch
            // sheet. The margin box below leaves 50 on each side: 850 - 2*50 = 750 and 1100 - 2*50
            // = 1000.
            using (var paper = new Bitmap(850, 1100))
            using (var graphics = Graphics.FromImage(paper))
            {
                PrintPageEventArgs page;
                do
                {
                    // Fresh arguments for each page, so HasMorePages starts false and only the
                    // handler can ask for another page.
                    page = new PrintPageEventArgs(graphics, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), null);
                    typeof(PrintDocument).GetMethod("OnPrintPage", flags).Invoke(document, new object[] { page });
                    pages++;
                }
                while (page.HasMorePages);
            }
            return pages;
        }

        [Fact]
        public void OpenedDocumentGivesPagesSizesAndZoom()
        {
            var model = new PdfDocumentDataModel(Pdfs.Make(folder, "three.pdf", 3));
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal(3, model.CurrentPreviewPdfDocument.PageCount);
            Assert.Equal(3, model.CurrentPdfDocument.PageCount);
            // Precision 0 compares the width rounded to a whole number.
            Assert.Equal(201, model.CurrentPreviewPdfDocument.PageSizes[0].Width, 0);
            Assert.Equal(1, model.Zoom);
            model.Zoom += 0.3;
            Assert.Contains(nameof(PdfDocumentDataModel.Zoom), changed);
        }

        [Fact]
        public void PrintDocumentPrintsJustThePageRange()
        {
            var model = new PdfDocumentDataModel(Pdfs.Make(folder, "three.pdf", 3));
            using (var document = model.CurrentPreviewPdfDocument.CreatePrintDocument())
            {
                document.PrinterSettings.PrintRange = PrintRange.SomePages;
                document.PrinterSettings.FromPage = 2;
                document.PrinterSettings.ToPage = 3;
                // Pages 2 to 3 of three give 2 printed pages.
                Assert.Equal(2, PrintedPages(document));
                document.PrinterSettings.FromPage = 1;
                // ToPage 0 still prints all three pages.
                document.PrinterSettings.ToPage = 0;
                Assert.Equal(3, PrintedPages(document));
            }
        }

        [Fact]
        public void SaveAsThenSaveAgain()
        {
            var model = new PdfDocumentDataModel(Pdfs.Make(folder, "three.pdf", 3));
            var saveAs = Path.Combine(folder, "copy.pdf");

            model.CurrentPdfDocument.Save(saveAs);
            // The preview is reloaded after each save so it reads the file just written.
            model.UpgradeCurrentPreviewPdfDocument(saveAs);
            model.CurrentPdfDocument.Save(model.OriginalFilePath);
            model.UpgradeCurrentPreviewPdfDocument(model.OriginalFilePath);

            Assert.Equal(3, Pdfs.PageCount(saveAs));
            Assert.Equal(3, Pdfs.PageCount(model.OriginalFilePath));
            Assert.Equal(3, model.CurrentPreviewPdfDocument.PageCount);
        }
    }
}
