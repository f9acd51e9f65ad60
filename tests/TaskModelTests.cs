using System.IO;
using PDFConverter.Enums;
using PDFConverter.Helper;
using PDFConverter.Models;
using Xunit;

namespace Tests
{
    public class TaskModelTests
    {
        [Fact]
        public void PdfAddedToPdfToWordLoadsItsPagesAndIsPrepared()
        {
            var path = Pdfs.Make(Pdfs.NewFolder(), "three.pdf", 3);

            // as PDFConvertTaskViewModel.CreateTaskModel makes it
            var task = new PDFConvertTaskModel(path) { ConvertType = ConvertType.PDF2Word };

            Assert.Equal(3, task.TotalPage);
            Assert.Equal(LoadState.Loaded, task.LoadState);
            Assert.Equal(ExecuteState.Prepared, task.ExecuteState);
            Assert.Equal("three.pdf", task.FileName);
        }

        [Fact]
        public void FileThatIsNotAPdfFailsToLoadWithItsReason()
        {
            var path = Path.Combine(Pdfs.NewFolder(), "notes.pdf");
            File.WriteAllText(path, "plain text, not a PDF");

            // A bad file does not throw here. The failure shows in LoadState and LoadFailedReason.
            var task = new PDFConvertTaskModel(path) { ConvertType = ConvertType.PDF2Word };

            Assert.Equal(LoadState.Failed, task.LoadState);
            Assert.False(string.IsNullOrEmpty(task.LoadFailedReason));
            // A failed load never reaches Prepared.
            Assert.Equal(ExecuteState.None, task.ExecuteState);
        }

        /// <summary>
        /// Valid ranges are the first literal, or one page or a span inside 1..totalPages. "4" and
        /// "2-4" pass page 3, and "a-b" is not numeric.
        /// </summary>
        [Theory]
        [InlineData("全部", 3, true)]
        [InlineData("2", 3, true)]
        [InlineData("1-3", 3, true)]
        [InlineData("4", 3, false)]
        [InlineData("2-4", 3, false)]
        [InlineData("a-b", 3, false)]
        public void ConvertRangeRule(string range, int totalPages, bool valid)
        {
            Assert.Equal(valid, DataValidationHelp.ToPDFSelectRangeValidation(range, totalPages));
        }
    }
}
