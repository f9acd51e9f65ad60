using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PDFConverter.Models;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PDFConverter.Helper
{
    /// <summary>
    /// PDF 页面工具（页码从1开始，包含首尾）
    /// </summary>
    public static class PdfExtractorUtility
    {
        /// <summary>
        /// 文件是否需要密码才能打开编辑
        /// </summary>
        public static bool IsPasswordProtected(string path)
        {
            // The callback runs only when PdfSharp asks for a password. Setting Abort makes Open
            // throw instead of prompting, so that exception is expected and swallowed. A missing
            // or damaged file also lands in the catch, but it returns false because the callback
            // never ran.
            bool asked = false;
            try
            {
                // Modify is the mode Decode opens with, so this check asks whether the file can be
                // opened for editing. It does not ask whether it can merely be read.
                PdfReader.Open(path, PdfDocumentOpenMode.Modify, args => { asked = true; args.Abort = true; })?.Dispose();
            }
            catch (Exception)
            {
            }
            return asked;
        }

        /// <summary>
        /// 解除密码保护写到 dest；成功返回 null，否则返回原因
        /// （打开密码而非编辑密码时含 "owner password"，密码错误时为 "Bad user password"）
        /// </summary>
        public static string Decode(string src, string dest, string password)
        {
            // Callers compare the returned text: PasswordSureAction looks for "owner password" and
            // for an exact "Bad user password". Rewording either string changes the message the
            // user sees. IO and access errors are not caught by the filter below and reach the
            // caller.
            try
            {
                using (var document = PdfReader.Open(src, password, PdfDocumentOpenMode.Modify))
                {
                    // Encryption and passwords are cleared before Save, so dest is written with no
                    // protection. Only dest is written; src is only read.
                    document.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
                    document.Save(dest);
                }
                return null;
            }
            catch (Exception ex) when (!(ex is IOException || ex is UnauthorizedAccessException))
            {
                try
                {
                    // This retry only tells the two password kinds apart. If Import mode opens but
                    // Modify did not, the password given was the one that opens the file, not the
                    // one that allows editing.
                    using (PdfReader.Open(src, password, PdfDocumentOpenMode.Import))
                    {
                        return "The password opens the document for reading only: the owner password is required";
                    }
                }
                catch (Exception)
                {
                    // Any failure of the retry is reported as a wrong password, including a
                    // damaged file.
                    return "Bad user password";
                }
            }
        }

        /// <summary>
        /// Page numbers are 1-based, and callers clamp or filter them before calling. Source must
        /// be opened in Import mode for its pages to be added to another document. Each call builds
        /// and saves its own target.
        /// </summary>
        private static void SavePages(PdfDocument source, string dest, IEnumerable<int> pages)
        {
            using (var target = new PdfDocument())
            {
                foreach (var page in pages)
                {
                    target.AddPage(source.Pages[page - 1]);
                }
                target.Save(dest);
            }
        }

        public static void ExtractPages(string src, string dest, int startPage, int endPage)
        {
            using (var source = PdfReader.Open(src, PdfDocumentOpenMode.Import))
            {
                startPage = Math.Max(startPage, 1);
                // Clamps to 1..PageCount. For example, 0..99 on a 10-page file gives pages 1-10.
                // With start > end the count is 0 and no page is added.
                endPage = Math.Min(endPage, source.PageCount);
                SavePages(source, dest, Enumerable.Range(startPage, Math.Max(endPage - startPage + 1, 0)));
            }
        }

        /// <summary>
        /// 导出指定页到 destFile（为文件夹时写到其中的同名文件）
        /// </summary>
        public static bool ExportPages(string src, string destFile, List<int> pages)
        {
            try
            {
                // If destFile names an existing folder, the output goes inside it under the
                // source's file name, e.g. folder\a.pdf.
                if (Directory.Exists(destFile))
                {
                    destFile = Path.Combine(destFile, Path.GetFileName(src));
                }
                using (var source = PdfReader.Open(src, PdfDocumentOpenMode.Import))
                {
                    // Out-of-range numbers are dropped without notice. Order and duplicates are
                    // kept, so [3, 3, 1] gives three pages in that order.
                    SavePages(source, destFile, pages.Where(p => p >= 1 && p <= source.PageCount));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 每页拆为一个文件
        /// </summary>
        public static Task<bool> SplitPDFByPage(string src, string outDir, PdfFileDetail pdf)
        {
            return RunInBackground(() =>
            {
                using (var source = PdfReader.Open(src, PdfDocumentOpenMode.Import))
                {
                    for (int page = 1; page <= source.PageCount; page++)
                    {
                        // One output file per page, in page order.
                        SavePages(source, Path.Combine(outDir, string.Format("{0}_{1} {2}", pdf.FileName, page, Path.GetExtension(src))), new[] { page });
                        // Progress is set from the background thread, e.g. page 3 of 8 gives 37.
                        pdf.Progress = (int)((double)page / source.PageCount * 100);
                    }
                }
            });
        }

        /// <summary>
        /// 后台执行，成功返回 true
        /// </summary>
        private static Task<bool> RunInBackground(Action work)
        {
            // Any exception becomes false, so callers get a success flag and no reason.
            return Task.Run(() =>
            {
                try
                {
                    work();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// 第一页的尺寸
        /// </summary>
        public static iTextSharp.text.Rectangle GetPdfRectangle(string path)
        {
            using (var source = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                // Index 0 is the first page; this throws on a file with no pages. Nothing is
                // caught here.
                var page = source.Pages[0];
                return new iTextSharp.text.Rectangle((float)page.Width.Point, (float)page.Height.Point);
            }
        }

        /// <summary>
        /// 按列表顺序合并为一个文件；给出 pageSize 时每页缩放到该尺寸
        /// </summary>
        public static Task<bool> MergePDFFilesToMultiple(List<PdfFileDetail> files, string mergedPath, iTextSharp.text.Rectangle pageSize)
        {
            return RunInBackground(() =>
            {
                using (var target = new PdfDocument())
                {
                    // Files are merged in list order. Nothing is written until every file has been
                    // read, so one failing file leaves no merged output.
                    foreach (var file in files)
                    {
                        // With no pageSize, pages are copied at their own size. With a pageSize,
                        // each page is redrawn scaled onto a new sheet of that size.
                        if (pageSize == null)
                        {
                            using (var source = PdfReader.Open(file.FilePath, PdfDocumentOpenMode.Import))
                            {
                                foreach (PdfPage page in source.Pages)
                                {
                                    target.AddPage(page);
                                }
                            }
                        }
                        else
                        {
                            using (var form = XPdfForm.FromFile(file.FilePath))
                            {
                                for (int page = 1; page <= form.PageCount; page++)
                                {
                                    var sheet = target.AddPage();
                                    sheet.Width = XUnit.FromPoint(pageSize.Width);
                                    sheet.Height = XUnit.FromPoint(pageSize.Height);
                                    // XPdfForm page numbers are 1-based. PageNumber must be set
                                    // before drawing, because DrawImage and the
                                    // PointWidth/PointHeight used by DrawFitted refer to the
                                    // selected page.
                                    form.PageNumber = page;
                                    using (var graphics = XGraphics.FromPdfPage(sheet))
                                    {
                                        DrawFitted(graphics, form, new XRect(0, 0, pageSize.Width, pageSize.Height));
                                    }
                                }
                            }
                        }
                        file.Progress = 100;
                    }
                    target.Save(mergedPath);
                }
            });
        }

        /// <summary>
        /// 每 pagesPerSheet 页合并到一张纸上（纸张为第一页的尺寸）
        /// </summary>
        public static Task<bool> MergePDFMultiplePagesToSingle(PdfFileDetail pdf, string mergedPath, int pagesPerSheet)
        {
            // Checked before starting the task: a value of 0 would make the sheet loop step by
            // zero and give zero columns.
            if (pagesPerSheet < 1)
            {
                return Task.FromResult(false);
            }
            return RunInBackground(() =>
            {
                using (var form = XPdfForm.FromFile(pdf.FilePath))
                using (var target = new PdfDocument())
                {
                    // Near-square grid. 6 per sheet gives 3 columns × 2 rows; 5 gives 3 × 2 with
                    // one cell left empty.
                    int columns = (int)Math.Ceiling(Math.Sqrt(pagesPerSheet));
                    int rows = (int)Math.Ceiling((double)pagesPerSheet / columns);
                    // Taken before any PageNumber is set, so every sheet has the size of the
                    // form's first page.
                    double width = form.PointWidth, height = form.PointHeight;
                    for (int first = 1; first <= form.PageCount; first += pagesPerSheet)
                    {
                        var sheet = target.AddPage();
                        sheet.Width = XUnit.FromPoint(width);
                        sheet.Height = XUnit.FromPoint(height);
                        using (var graphics = XGraphics.FromPdfPage(sheet))
                        {
                            for (int i = 0; i < pagesPerSheet && first + i <= form.PageCount; i++)
                            {
                                form.PageNumber = first + i;
                                // Cell i sits at column i % columns, row i / columns. With 3
                                // columns, i = 4 is column 1, row 1.
                                var cell = new XRect(i % columns * width / columns, i / columns * height / rows, width / columns, height / rows);
                                DrawFitted(graphics, form, cell);
                            }
                        }
                        // Uses the last page on this sheet, capped at PageCount. With 10 pages at
                        // 4 per sheet, the second sheet gives 8/10 = 80.
                        pdf.Progress = (int)((double)Math.Min(first + pagesPerSheet - 1, form.PageCount) / form.PageCount * 100);
                    }
                    target.Save(mergedPath);
                }
            });
        }

        private static void DrawFitted(XGraphics graphics, XPdfForm form, XRect area)
        {
            // Uniform scale keeps the aspect ratio, and the page is centred in the area. For
            // example, 600×800 into 300×300 gives scale 0.375, so 225×300 drawn at x offset 37.5.
            double scale = Math.Min(area.Width / form.PointWidth, area.Height / form.PointHeight);
            double width = form.PointWidth * scale, height = form.PointHeight * scale;
            graphics.DrawImage(form, area.X + (area.Width - width) / 2, area.Y + (area.Height - height) / 2, width, height);
        }
    }
}
