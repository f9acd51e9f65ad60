using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PDFConverter.Helper;
using PDFConverter.Models;
using Xunit;

namespace Tests
{
    public class PageToolTests
    {
        private readonly string folder = Pdfs.NewFolder();

        [Fact]
        public async Task SplitByPageWritesAFileAPage()
        {
            var source = Pdfs.Make(folder, "six.pdf", 6);
            var pdf = new PdfFileDetail { FilePath = source, FileName = "six", TotalPages = 6 };

            Assert.True(await PdfExtractorUtility.SplitPDFByPage(source, folder, pdf));

            for (int page = 1; page <= 6; page++)
            {
                // Output names carry a space before ".pdf". Each file must hold exactly the one
                // page of that number.
                Assert.Equal(new double[] { 200 + page }, Pdfs.PageWidths(Path.Combine(folder, $"six_{page} .pdf")));
            }
            Assert.Equal(100, pdf.Progress);
        }

        [Fact]
        public void SplitByRangesExtractsInclusivePagesAndStopsAtTheLastPage()
        {
            var source = Pdfs.Make(folder, "six.pdf", 6);

            // Page numbers count from 1 and both ends are included. An end past the last page is
            // cut short: 5..9 on six pages gives pages 5 and 6.
            PdfExtractorUtility.ExtractPages(source, Path.Combine(folder, "a.pdf"), 2, 4);
            PdfExtractorUtility.ExtractPages(source, Path.Combine(folder, "b.pdf"), 5, 9);
            PdfExtractorUtility.ExtractPages(source, Path.Combine(folder, "c.pdf"), 3, 3);

            Assert.Equal(new double[] { 202, 203, 204 }, Pdfs.PageWidths(Path.Combine(folder, "a.pdf")));
            Assert.Equal(new double[] { 205, 206 }, Pdfs.PageWidths(Path.Combine(folder, "b.pdf")));
            Assert.Equal(new double[] { 203 }, Pdfs.PageWidths(Path.Combine(folder, "c.pdf")));
        }

        [Fact]
        public async Task MergeTwoFilesInListOrderAndFitToA4()
        {
            var first = new PdfFileDetail { FilePath = Pdfs.Make(folder, "two.pdf", 2) };
            var second = new PdfFileDetail { FilePath = Pdfs.Make(folder, "three.pdf", 3) };
            var merged = Path.Combine(folder, "merged.pdf");
            var fitted = Path.Combine(folder, "fitted.pdf");

            // Files merge in list order, so second then first gives widths 201, 202, 203, 201,
            // 202. A null page size keeps each page's own size.
            Assert.True(await PdfExtractorUtility.MergePDFFilesToMultiple(new List<PdfFileDetail> { second, first }, merged, null));
            Assert.True(await PdfExtractorUtility.MergePDFFilesToMultiple(new List<PdfFileDetail> { first, second }, fitted, iTextSharp.text.PageSize.A4));

            Assert.Equal(new double[] { 201, 202, 203, 201, 202 }, Pdfs.PageWidths(merged));
            // With A4 every page becomes 595 points wide, whatever its source width.
            Assert.Equal(Enumerable.Repeat(595.0, 5), Pdfs.PageWidths(fitted));
        }

        [Fact]
        public async Task FourPagesOntoEachSheet()
        {
            var pdf = new PdfFileDetail { FilePath = Pdfs.Make(folder, "six.pdf", 6) };
            var merged = Path.Combine(folder, "sheets.pdf");

            Assert.True(await PdfExtractorUtility.MergePDFMultiplePagesToSingle(pdf, merged, 4));

            // Six pages at four per sheet give two sheets. Both sheets take page 1's size (201),
            // not the size of the first page in each group.
            Assert.Equal(new double[] { 201, 201 }, Pdfs.PageWidths(merged));
            // 0 typed into the pages-per-sheet box ends, with false
            Assert.False(await PdfExtractorUtility.MergePDFMultiplePagesToSingle(pdf, merged, 0).WaitAsync(System.TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void DeletePagesAsThePageDeleteViewModelDoes()
        {
            var source = Pdfs.Make(folder, "six.pdf", 6);
            var output = Path.Combine(folder, "deleted.pdf");

            var document = new PDFiumSharp.PdfDocument(source);
            // Deleting from the highest index down keeps the lower indices valid. Indices count
            // from 1, and out-of-range ones are skipped.
            foreach (var index in new[] { 2, 5 }.OrderByDescending(i => i))
            {
                if (document.Pages.Count >= index && index > 0)
                {
                    document.Pages.RemoveAt(index - 1);
                }
            }
            document.Save(output);

            Assert.Equal(new double[] { 201, 203, 204, 206 }, Pdfs.PageWidths(output));
        }

        [Fact]
        public void ExportChosenPagesSkipsPagesPastTheEnd()
        {
            var source = Pdfs.Make(folder, "six.pdf", 6);
            var output = Path.Combine(folder, "export.pdf");

            // Page 8 is past the end of six pages; it is skipped and the call still returns true.
            Assert.True(PdfExtractorUtility.ExportPages(source, output, new List<int> { 1, 3, 8 }));

            Assert.Equal(new double[] { 201, 203 }, Pdfs.PageWidths(output));
        }

        [Fact]
        public void DecodeTellsOwnerUserAndWrongPasswordsApart()
        {
            var source = Pdfs.Make(folder, "plain.pdf", 2);
            var protectedFile = Path.Combine(folder, "protected.pdf");
            using (var document = PdfSharp.Pdf.IO.PdfReader.Open(source, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
            {
                // The user password only opens the file, while the owner password unlocks it
                // fully. Decode answers each one differently.
                document.SecuritySettings.UserPassword = "reader";
                document.SecuritySettings.OwnerPassword = "owner";
                document.Save(protectedFile);
            }

            Assert.False(PdfExtractorUtility.IsPasswordProtected(source));
            Assert.True(PdfExtractorUtility.IsPasswordProtected(protectedFile));
            Assert.Contains("owner password", PdfExtractorUtility.Decode(protectedFile, Path.Combine(folder, "user.pdf"), "reader"));
            Assert.Equal("Bad user password", PdfExtractorUtility.Decode(protectedFile, Path.Combine(folder, "wrong.pdf"), "guess"));
            // Only the owner password gives an empty result and writes a copy without protection.
            Assert.True(string.IsNullOrEmpty(PdfExtractorUtility.Decode(protectedFile, Path.Combine(folder, "open.pdf"), "owner")));
            Assert.False(PdfExtractorUtility.IsPasswordProtected(Path.Combine(folder, "open.pdf")));
            Assert.Equal(2, Pdfs.PageCount(Path.Combine(folder, "open.pdf")));
        }
    }
}
