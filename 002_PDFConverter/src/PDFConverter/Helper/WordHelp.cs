/*
 * Counts pages of Word and Excel files by starting the Office application through late-bound COM,
 * opening the file read-only and closing it without saving. Any failure, including Office not
 * being present, returns 0, and that cannot be told apart from an empty file.
 */
using System;

namespace PDFConverter.Helper
{
    /// <summary>
    /// 通过 Office COM 获取 Word 文档页数
    /// </summary>
    public class WordHelp
    {
        public static int GetWordPageCount(string sourcePath)
        {
            dynamic wordApplication = null;
            dynamic document = null;
            try
            {
                wordApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application"));
                document = wordApplication.Documents.Open(sourcePath, ReadOnly: true, Visible: false);
                // Statistic 2 is the page count; the dynamic result is converted to int on return.
                return document.ComputeStatistics(2); // wdStatisticPages
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                document?.Close(false);
                wordApplication?.Quit(false);
                // The forced collection lets the dropped COM wrappers be released after Quit.
                GC.Collect();
            }
        }
    }

    /// <summary>
    /// 通过 Office COM 获取 Excel 工作簿打印页数
    /// </summary>
    public class ExcelHelper
    {
        public static int GetExcelPageCount(string sourcePath)
        {
            dynamic excelApplication = null;
            dynamic workbook = null;
            try
            {
                excelApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application"));
                workbook = excelApplication.Workbooks.Open(sourcePath, ReadOnly: true);
                int pages = 0;
                foreach (dynamic sheet in workbook.Worksheets)
                {
                    // Adds up the printed pages of every worksheet: sheets with 3, 0 and 2 pages
                    // give 5.
                    pages += (int)sheet.PageSetup.Pages.Count;
                }
                return pages;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                workbook?.Close(false);
                excelApplication?.Quit();
                GC.Collect();
            }
        }
    }
}
