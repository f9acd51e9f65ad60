// Stand-in for the document conversion server: converts the uploaded file from its content.
// PDF text (PdfPig) becomes docx/xlsx/pptx (OpenXml) or .doc (RTF); docx/xlsx/pptx/ofd text and jpg/png/bmp images become a PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using D = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using S = DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Servers
{
    public static class ConvertService
    {
        /// <summary>Converts the upload; the result is the converted file's bytes, or an exception with the reason.</summary>
        public static byte[] Convert(Multipart upload)
        {
            if (upload.File == null || upload.File.Length == 0)
            {
                throw new InvalidDataException("no file uploaded");
            }
            var source = Path.GetExtension(upload.FileName ?? string.Empty).ToLowerInvariant();
            upload.Fields.TryGetValue("target", out var target);
            upload.Fields.TryGetValue("password", out var password);
            target = (target ?? "pdf").TrimStart('.').ToLowerInvariant();
            if (source == ".pdf" && target != "pdf")
            {
                var pages = ReadPdfPages(upload.File, password);
                switch (target)
                {
                    case "docx": return ToDocx(pages);
                    case "doc": return ToRtf(pages);
                    case "xlsx": return ToXlsx(pages);
                    case "pptx": return ToPptx(pages);
                    default: throw new NotSupportedException("cannot convert PDF to " + target);
                }
            }
            switch (source)
            {
                case ".docx": return TextToPdf(ReadDocx(upload.File));
                case ".xlsx": return TextToPdf(ReadXlsx(upload.File));
                case ".pptx": return TextToPdf(ReadPptx(upload.File));
                case ".ofd": return TextToPdf(ReadOfd(upload.File));
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".bmp": return ImageToPdf(upload.File, source);
                default: throw new NotSupportedException("cannot convert " + source + " to PDF");
            }
        }

        /// <summary>The text of each page, line by line.</summary>
        private static List<string[]> ReadPdfPages(byte[] pdf, string password)
        {
            var options = new ParsingOptions();
            if (!string.IsNullOrEmpty(password))
            {
                options.Password = password;
            }
            using var document = PdfDocument.Open(pdf, options);
            return document.GetPages().Select(page => ContentOrderTextExtractor.GetText(page)
                .Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Trim().Length > 0).ToArray()).ToList();
        }

        private static byte[] Package(Action<Stream> write)
        {
            using var stream = new MemoryStream();
            write(stream);
            return stream.ToArray();
        }

        private static byte[] ToDocx(List<string[]> pages) => Package(stream =>
        {
            using var document = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document);
            var body = new W.Body();
            for (int i = 0; i < pages.Count; i++)
            {
                foreach (var line in pages[i])
                {
                    body.Append(new W.Paragraph(new W.Run(new W.Text(line) { Space = SpaceProcessingModeValues.Preserve })));
                }
                if (i < pages.Count - 1)
                {
                    body.Append(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
                }
            }
            document.AddMainDocumentPart().Document = new W.Document(body);
        });

        private static byte[] ToRtf(List<string[]> pages)
        {
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs22 ");
            rtf.Append(string.Join(@"\page ", pages.Select(lines => string.Concat(lines.Select(line =>
                string.Concat(line.Select(c => c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? $"\\u{(short)c}?" : c.ToString())) + @"\par ")))));
            rtf.Append('}');
            return Encoding.ASCII.GetBytes(rtf.ToString());
        }

        private static byte[] ToXlsx(List<string[]> pages) => Package(stream =>
        {
            using var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook);
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new S.Workbook(new S.Sheets());
            for (int i = 0; i < pages.Count; i++)
            {
                var sheetPart = workbookPart.AddNewPart<WorksheetPart>();
                var data = new S.SheetData(pages[i].Select((line, row) => new S.Row(new S.Cell(new S.InlineString(new S.Text(line)))
                {
                    CellReference = "A" + (row + 1),
                    DataType = S.CellValues.InlineString,
                }) { RowIndex = (uint)(row + 1) }));
                sheetPart.Worksheet = new S.Worksheet(data);
                workbookPart.Workbook.Sheets.Append(new S.Sheet { Id = workbookPart.GetIdOfPart(sheetPart), SheetId = (uint)(i + 1), Name = "Page " + (i + 1) });
            }
        });

        private static byte[] ToPptx(List<string[]> pages) => Package(stream =>
        {
            using var document = PresentationDocument.Create(stream, PresentationDocumentType.Presentation);
            var presentationPart = document.AddPresentationPart();
            var masterPart = presentationPart.AddNewPart<SlideMasterPart>();
            var layoutPart = masterPart.AddNewPart<SlideLayoutPart>();
            layoutPart.SlideLayout = new P.SlideLayout(new P.CommonSlideData(EmptyShapeTree()), new P.ColorMapOverride(new D.MasterColorMapping()));
            layoutPart.AddPart(masterPart);
            var themePart = masterPart.AddNewPart<ThemePart>();
            themePart.Theme = Theme();
            masterPart.SlideMaster = new P.SlideMaster(
                new P.CommonSlideData(EmptyShapeTree()),
                new P.ColorMap
                {
                    Background1 = D.ColorSchemeIndexValues.Light1, Text1 = D.ColorSchemeIndexValues.Dark1,
                    Background2 = D.ColorSchemeIndexValues.Light2, Text2 = D.ColorSchemeIndexValues.Dark2,
                    Accent1 = D.ColorSchemeIndexValues.Accent1, Accent2 = D.ColorSchemeIndexValues.Accent2,
                    Accent3 = D.ColorSchemeIndexValues.Accent3, Accent4 = D.ColorSchemeIndexValues.Accent4,
                    Accent5 = D.ColorSchemeIndexValues.Accent5, Accent6 = D.ColorSchemeIndexValues.Accent6,
                    Hyperlink = D.ColorSchemeIndexValues.Hyperlink, FollowedHyperlink = D.ColorSchemeIndexValues.FollowedHyperlink,
                },
                new P.SlideLayoutIdList(new P.SlideLayoutId { Id = 2147483649U, RelationshipId = masterPart.GetIdOfPart(layoutPart) }),
                new P.TextStyles(new P.TitleStyle(), new P.BodyStyle(), new P.OtherStyle()));
            presentationPart.AddPart(themePart);
            var slideIds = new P.SlideIdList();
            for (int i = 0; i < pages.Count; i++)
            {
                var slidePart = presentationPart.AddNewPart<SlidePart>();
                var tree = EmptyShapeTree();
                tree.Append(new P.Shape(
                    new P.NonVisualShapeProperties(new P.NonVisualDrawingProperties { Id = 2U, Name = "Text" }, new P.NonVisualShapeDrawingProperties(), new P.ApplicationNonVisualDrawingProperties()),
                    new P.ShapeProperties(new D.Transform2D(new D.Offset { X = 457200L, Y = 457200L }, new D.Extents { Cx = 8229600L, Cy = 5943600L })),
                    new P.TextBody(new OpenXmlElement[] { new D.BodyProperties(), new D.ListStyle() }
                        .Concat(pages[i].DefaultIfEmpty(string.Empty).Select(line => new D.Paragraph(new D.Run(new D.Text(line))))))));
                slidePart.Slide = new P.Slide(new P.CommonSlideData(tree), new P.ColorMapOverride(new D.MasterColorMapping()));
                slidePart.AddPart(layoutPart);
                slideIds.Append(new P.SlideId { Id = (uint)(256 + i), RelationshipId = presentationPart.GetIdOfPart(slidePart) });
            }
            presentationPart.Presentation = new P.Presentation(
                new P.SlideMasterIdList(new P.SlideMasterId { Id = 2147483648U, RelationshipId = presentationPart.GetIdOfPart(masterPart) }),
                slideIds,
                new P.SlideSize { Cx = 9144000, Cy = 6858000 },
                new P.NotesSize { Cx = 6858000, Cy = 9144000 });
        });

        private static P.ShapeTree EmptyShapeTree() => new P.ShapeTree(
            new P.NonVisualGroupShapeProperties(new P.NonVisualDrawingProperties { Id = 1U, Name = string.Empty }, new P.NonVisualGroupShapeDrawingProperties(), new P.ApplicationNonVisualDrawingProperties()),
            new P.GroupShapeProperties(new D.TransformGroup()));

        private static D.Theme Theme()
        {
            D.SolidFill Fill(string hex) => new D.SolidFill(new D.RgbColorModelHex { Val = hex });
            var colors = new D.ColorScheme(
                new D.Dark1Color(new D.RgbColorModelHex { Val = "000000" }), new D.Light1Color(new D.RgbColorModelHex { Val = "FFFFFF" }),
                new D.Dark2Color(new D.RgbColorModelHex { Val = "1F497D" }), new D.Light2Color(new D.RgbColorModelHex { Val = "EEECE1" }),
                new D.Accent1Color(new D.RgbColorModelHex { Val = "4F81BD" }), new D.Accent2Color(new D.RgbColorModelHex { Val = "C0504D" }),
                new D.Accent3Color(new D.RgbColorModelHex { Val = "9BBB59" }), new D.Accent4Color(new D.RgbColorModelHex { Val = "8064A2" }),
                new D.Accent5Color(new D.RgbColorModelHex { Val = "4BACC6" }), new D.Accent6Color(new D.RgbColorModelHex { Val = "F79646" }),
                new D.Hyperlink(new D.RgbColorModelHex { Val = "0000FF" }), new D.FollowedHyperlinkColor(new D.RgbColorModelHex { Val = "800080" }))
            { Name = "Office" };
            var fonts = new D.FontScheme(
                new D.MajorFont(new D.LatinFont { Typeface = "Arial" }, new D.EastAsianFont { Typeface = "" }, new D.ComplexScriptFont { Typeface = "" }),
                new D.MinorFont(new D.LatinFont { Typeface = "Arial" }, new D.EastAsianFont { Typeface = "" }, new D.ComplexScriptFont { Typeface = "" }))
            { Name = "Office" };
            var formats = new D.FormatScheme(
                new D.FillStyleList(Fill("FFFFFF"), Fill("EEECE1"), Fill("1F497D")),
                new D.LineStyleList(new D.Outline(Fill("000000")), new D.Outline(Fill("000000")), new D.Outline(Fill("000000"))),
                new D.EffectStyleList(new D.EffectStyle(new D.EffectList()), new D.EffectStyle(new D.EffectList()), new D.EffectStyle(new D.EffectList())),
                new D.BackgroundFillStyleList(Fill("FFFFFF"), Fill("EEECE1"), Fill("1F497D")))
            { Name = "Office" };
            return new D.Theme(new D.ThemeElements(colors, fonts, formats)) { Name = "Office Theme" };
        }

        private static IEnumerable<string> ReadDocx(byte[] file)
        {
            using var document = WordprocessingDocument.Open(new MemoryStream(file), false);
            return document.MainDocumentPart.Document.Body.Descendants<W.Paragraph>().Select(p => p.InnerText).ToList();
        }

        private static IEnumerable<string> ReadXlsx(byte[] file)
        {
            using var document = SpreadsheetDocument.Open(new MemoryStream(file), false);
            var shared = document.WorkbookPart.SharedStringTablePart?.SharedStringTable.Elements<S.SharedStringItem>().Select(s => s.InnerText).ToList();
            return document.WorkbookPart.WorksheetParts.SelectMany(part => part.Worksheet.Descendants<S.Row>()).Select(row => string.Join("\t",
                row.Elements<S.Cell>().Select(cell => cell.DataType?.Value == S.CellValues.SharedString && shared != null
                    ? shared[int.Parse(cell.CellValue.Text)] : cell.InnerText))).ToList();
        }

        private static IEnumerable<string> ReadPptx(byte[] file)
        {
            using var document = PresentationDocument.Open(new MemoryStream(file), false);
            var part = document.PresentationPart;
            return part.Presentation.SlideIdList.Elements<P.SlideId>()
                .SelectMany(id => ((SlidePart)part.GetPartById(id.RelationshipId)).Slide.Descendants<D.Paragraph>().Select(p => p.InnerText)).ToList();
        }

        /// <summary>An OFD is a zip of XML pages whose text sits in TextCode elements.</summary>
        private static IEnumerable<string> ReadOfd(byte[] file)
        {
            using var zip = new ZipArchive(new MemoryStream(file), ZipArchiveMode.Read);
            return zip.Entries.Where(e => e.FullName.EndsWith("Content.xml", StringComparison.OrdinalIgnoreCase)).OrderBy(e => e.FullName)
                .SelectMany(e =>
                {
                    using var stream = e.Open();
                    return XDocument.Load(stream).Descendants().Where(x => x.Name.LocalName == "TextCode").Select(x => x.Value).ToList();
                }).ToList();
        }

        private static string Printable(string text) => new string(text.Select(c => c >= 32 && c <= 126 || c >= 160 && c <= 255 ? c : '?').ToArray());

        /// <summary>Text lines on A4 pages, 50 lines a page.</summary>
        private static byte[] TextToPdf(IEnumerable<string> lines)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var all = lines.ToList();
            for (int first = 0; first == 0 || first < all.Count; first += 50)
            {
                var page = builder.AddPage(PageSize.A4);
                int row = 0;
                foreach (var line in all.Skip(first).Take(50))
                {
                    page.AddText(Printable(line), 11, new PdfPoint(50, 800 - 15 * row++), font);
                }
            }
            return builder.Build();
        }

        private static byte[] ImageToPdf(byte[] image, string extension)
        {
            if (extension == ".bmp")
            {
                image = Images.BmpToPng(image);
                extension = ".png";
            }
            var (width, height) = Images.Size(image, extension);
            var builder = new PdfDocumentBuilder();
            var page = builder.AddPage(width, height);
            var area = new PdfRectangle(0, 0, width, height);
            if (extension == ".png")
            {
                page.AddPng(image, area);
            }
            else
            {
                page.AddJpeg(image, area);
            }
            return builder.Build();
        }
    }
}
