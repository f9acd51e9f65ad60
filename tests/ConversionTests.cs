using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using PDFConverter.API;
using PDFConverter.Models;
using PDFConverter.ViewModel.Progress;
using Servers;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test gets its own server and temp folder. The constructor points the static Macros URLs
    /// at that server, so they keep pointing there after the test.
    /// </summary>
    public class ConversionTests : IDisposable
    {
        private readonly StandInServer server = StandIn.Start();
        private readonly string folder = Pdfs.NewFolder();

        public ConversionTests()
        {
            Macros.PDFConvertAPIURL = server.Address + "convert/frompdf";
            Macros.ConvertToPDFAPIURL = server.Address + "convert/topdf";
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>A PDF with one line of text on each page.</summary>
        private string TextPdf(string name, params string[] pageTexts)
        {
            var builder = new PdfDocumentBuilder();
            // Helvetica is a standard 14 font and needs no embedding. A y of 700 on an A4 page,
            // which is 842 points high, keeps the text on the page.
            var font = builder.AddStandard14Font(UglyToad.PdfPig.Fonts.Standard14Fonts.Standard14Font.Helvetica);
            foreach (var text in pageTexts)
            {
                builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText(text, 12, new UglyToad.PdfPig.Core.PdfPoint(50, 700), font);
            }
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        private static string PdfText(string path)
        {
            using var document = UglyToad.PdfPig.PdfDocument.Open(path);
            // Page texts are joined with "\n", so a phrase that spans two pages will not match.
            return string.Join("\n", document.GetPages().Select(p => p.Text));
        }

        /// <summary>The arg as ConvertTaskModel.Execute builds it; runs the converter and waits for its end.</summary>
        private static async Task<(string target, string failure)> Run(Func<PDFConvertArg, ConvertAPIBase> converter, string source, string url, string argType, string extension, string savePath, string password = null)
        {
            var arg = new PDFConvertArg
            {
                FileNameWithoutExtension = Path.GetFileNameWithoutExtension(source),
                FileFullPath = source,
                ConvertURL = url,
                TaskID = ++Macros.TaskIdIterator,
                Arg_Type = argType,
                SavePath = savePath,
                Password = password,
                OutPutExtension = extension.TrimStart('.'),
            };
            return await Run(converter(arg));
        }

        private static Task<(string target, string failure)> Run(ConvertAPIBase api)
        {
            var done = new TaskCompletionSource<(string, string)>();
            // TrySetResult keeps the first event, so a failure raised after a completion, or the
            // other way round, is ignored.
            api.OnConvertCompleted += (id, target) => done.TrySetResult((target, null));
            api.OnConvertFailed += (id, reason) => done.TrySetResult((null, reason));
            api.Convert();
            // A converter that raises neither event fails the test with a TimeoutException after
            // 60 s instead of hanging it.
            return done.Task.WaitAsync(TimeSpan.FromSeconds(60));
        }

        [Theory]
        [InlineData("docx")]
        [InlineData("xlsx")]
        [InlineData("pptx")]
        [InlineData("doc")]
        public async Task PdfConvertsThroughTheServerKeepingItsText(string extension)
        {
            // A non-ASCII file name checks that the name survives the upload: the output is the
            // same base name with the new extension.
            var source = TextPdf("报告.pdf", "First page text", "Second page text");

            var (target, failure) = await Run(a => new PDFConvertAPI(a), source, Macros.PDFConvertAPIURL, extension, extension, folder);

            Assert.Null(failure);
            Assert.Equal(Path.Combine(folder, "报告." + extension), target);
            string text;
            if (extension == "doc")
            {
                // "doc" comes back as RTF text, so it is checked by its opening and not opened as
                // a zip.
                text = File.ReadAllText(target);
                Assert.StartsWith("{\\rtf1", text);
            }
            else
            {
                using var zip = ZipFile.OpenRead(target);
                text = string.Concat(zip.Entries.Where(e => e.FullName.EndsWith(".xml")).Select(e => new StreamReader(e.Open()).ReadToEnd()));
                // Open throws unless the zip is a valid package of the matching kind, so this line
                // is part of the check.
                using var package = extension == "docx" ? (OpenXmlPackage)WordprocessingDocument.Open(target, false)
                    : extension == "xlsx" ? SpreadsheetDocument.Open(target, false) : PresentationDocument.Open(target, false);
            }
            Assert.Contains("First page text", text);
            Assert.Contains("Second page text", text);
        }

        [Fact]
        public async Task DocxAndPngConvertToPdf()
        {
            var docx = Path.Combine(folder, "信函.docx");
            using (var document = WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new DocumentFormat.OpenXml.Wordprocessing.Body(
                    new DocumentFormat.OpenXml.Wordprocessing.Paragraph(new DocumentFormat.OpenXml.Wordprocessing.Run(new DocumentFormat.OpenXml.Wordprocessing.Text("Dear reader")))));
            }
            var png = Path.Combine(folder, "图片.png");
            File.WriteAllBytes(png, Images.BmpToPng(Bmp(3, 2)));

            // To-PDF runs pass argType with its dot (".docx"), unlike the from-PDF runs.
            var (fromDocx, docxFailure) = await Run(a => new PDFConvertAPI(a), docx, Macros.ConvertToPDFAPIURL, ".docx", "pdf", folder);
            var (fromPng, pngFailure) = await Run(a => new PDFConvertAPI(a), png, Macros.ConvertToPDFAPIURL, ".png", "pdf", folder);

            Assert.Null(docxFailure);
            Assert.Contains("Dear reader", PdfText(fromDocx));
            Assert.Null(pngFailure);
            using var image = UglyToad.PdfPig.PdfDocument.Open(fromPng);
            // The 3-pixel-wide image gives a page 3 points wide: one point for each pixel.
            Assert.Equal(3, image.GetPage(1).Width);
            Assert.Single(image.GetPage(1).GetImages());
        }

        /// <summary>A 24-bit BMP of the given size.</summary>
        private static byte[] Bmp(int width, int height)
        {
            // BMP rows are padded to a multiple of 4 bytes. For a width of 3 that is 9 bytes
            // rounded up to 12, so Bmp(3, 2) is 54 + 24 = 78 bytes.
            int stride = (width * 3 + 3) / 4 * 4;
            var bmp = new byte[54 + stride * height];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            // These are the header fields: file size at 2, pixel offset 54 at 10, info header size
            // 40 at 14, width, height, 1 plane and 24 bits. Compression stays 0 (uncompressed) and
            // the pixels stay zero (black).
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(54).CopyTo(bmp, 10);
            BitConverter.GetBytes(40).CopyTo(bmp, 14);
            BitConverter.GetBytes(width).CopyTo(bmp, 18);
            BitConverter.GetBytes(height).CopyTo(bmp, 22);
            BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
            BitConverter.GetBytes((short)24).CopyTo(bmp, 28);
            return bmp;
        }

        [Fact]
        public async Task EncryptThenDecrypt()
        {
            var source = Pdfs.Make(folder, "secret.pdf", 2);

            // A null URL is passed because encryption runs locally with no server.
            var (encrypted, encryptFailure) = await Run(a => new PDFEncrypter(a), source, null, "pdf", "pdf", folder, "s3cret");
            Assert.Null(encryptFailure);
            Assert.NotEqual(source, encrypted);
            Assert.Throws<PdfSharp.Pdf.IO.PdfReaderException>(() => PdfSharp.Pdf.IO.PdfReader.Open(encrypted, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import));
            using (var opened = PdfSharp.Pdf.IO.PdfReader.Open(encrypted, "s3cret", PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
            {
                Assert.Equal(2, opened.PageCount);
            }

            var (decrypted, decryptFailure) = await Run(a => new PDFDecrypter(a), encrypted, null, "pdf", "pdf", folder, "s3cret");
            Assert.Null(decryptFailure);
            Assert.Equal(2, Pdfs.PageCount(decrypted));
            // Encryption writes a new file, so the source stays unprotected.
            Assert.False(PDFConverter.Helper.PdfExtractorUtility.IsPasswordProtected(source));
        }

        [Fact]
        public async Task PdfToImagesWritesAFileAPage()
        {
            var source = Pdfs.Make(folder, "pages.pdf", 2);
            var output = Directory.CreateDirectory(Path.Combine(folder, "pages")).FullName;

            var (target, failure) = await Run(a => new PDF2ImageConverter(a), source, Macros.PDFConvertAPIURL, "png", "png", output);

            Assert.Null(failure);
            // The image converter reports the output folder, not a file. Pages become
            // <name>_<page>.png, counting from 1.
            Assert.Equal(output, target);
            Assert.Equal(new[] { "pages_1.png", "pages_2.png" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));
            // 0x89 is the first byte of the PNG signature.
            Assert.Equal(0x89, File.ReadAllBytes(Path.Combine(output, "pages_1.png"))[0]);
        }

        [Fact]
        public async Task OfdPreviewConvertsToAPdf()
        {
            var ofd = Path.Combine(folder, "发票.ofd");
            // An OFD is a zip. A single page Content.xml is enough for the preview to build a
            // one-page PDF.
            using (var zip = ZipFile.Open(ofd, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("Doc_0/Pages/Page_0/Content.xml").Open(), Encoding.UTF8))
            {
                writer.Write("<ofd:Page xmlns:ofd=\"http://www.ofdspec.org/2016\"><ofd:Content><ofd:Layer><ofd:TextObject><ofd:TextCode X=\"0\" Y=\"0\">Invoice 42</ofd:TextCode></ofd:TextObject></ofd:Layer></ofd:Content></ofd:Page>");
            }
            var preview = new ProgressOfd2PdfViewModel { SourcePath = ofd };

            var (target, failure) = await Run(preview.GenerateConvertTask());

            Assert.Null(failure);
            Assert.Equal(".pdf", Path.GetExtension(target));
            Assert.Contains("Invoice 42", PdfText(target));
            Assert.Equal(1, new PdfDocumentDataModel(target).CurrentPreviewPdfDocument.PageCount);
        }

        [Fact]
        public async Task FailuresEndInOnConvertFailedWithTheirReason()
        {
            var notPdf = Path.Combine(folder, "fake.pdf");
            File.WriteAllText(notPdf, "not a pdf");

            // The bad file is sent while the server is still up, so its failure comes from the
            // answer. The second run fails only because the server has been disposed.
            var (_, badFile) = await Run(a => new PDFConvertAPI(a), notPdf, Macros.PDFConvertAPIURL, "docx", "docx", folder);
            server.Dispose();
            var (_, serverDown) = await Run(a => new PDFConvertAPI(a), TextPdf("ok.pdf", "text"), Macros.PDFConvertAPIURL, "docx", "docx", folder);

            // Both failures must arrive through OnConvertFailed with a non-empty reason. A thrown
            // exception would fail the test instead.
            Assert.False(string.IsNullOrEmpty(badFile));
            Assert.False(string.IsNullOrEmpty(serverDown));
        }

        [Fact]
        public void EachTaskGetsItsOwnId()
        {
            var path = Pdfs.Make(folder, "one.pdf", 1);
            var first = new PDFConvertTaskModel(path);
            var second = new PDFConvertTaskModel(path);
            Assert.NotEqual(first.TaskId, second.TaskId);
        }
    }
}
