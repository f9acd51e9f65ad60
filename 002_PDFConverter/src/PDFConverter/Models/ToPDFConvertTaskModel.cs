using PDFConverter.API;
using PDFConverter.Enums;
using PDFConverter.Helper;
using PDFConverter.ViewModel;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PDFConverter.Models
{
    public class ToPDFConvertTaskModel : ConvertTaskModel
    {
        public ToPDFConvertTaskModel(string sourcePath) : base(sourcePath)
        {
            APIUrl = Macros.ConvertToPDFAPIURL;
        }

        internal override void LoadFile()
        {
            base.LoadFile();
            LoadAttributes();
        }

        internal override void LoadAttributes()
        {
            // The base method is empty. Page counting then runs on a worker thread, so LoadState
            // stays Loading until it finishes, and deletion is refused meanwhile.
            base.LoadAttributes();
            Task.Run(() =>
            {
                // These setters raise change notifications from the worker thread.
                TotalPage = GetPageCount(SourcePath);
                LoadState = LoadState.Loaded;
                ExecuteState = ExecuteState.Prepared;
            });
        }

        protected override string GetSavePath()
        {
            var directory = Path.GetDirectoryName(SourcePath);
            ToPDFTaskViewModel vm = App.Locator.ToPDFTaskViewModel;
            if (!vm.IsOutputOriginalPath)
            {
                directory = vm.OutputCustomPath;
            }
            return directory;
        }

        protected override string GetSaveExtension()
        {
            return "pdf";
        }

        protected override string GetArgType()
        {
            // The arg type is the source extension including its dot, for example ".docx".
            return Path.GetExtension(SourcePath);
        }

        private int GetPageCount(string filePath)
        {
            // The extension is lower-cased, so ".DOCX" matches. Any extension not listed gives 0
            // pages.
            string extension = Path.GetExtension(filePath).ToLower();
            int page = 0;
            switch (extension)
            {
                case ".doc":
                case ".docx":
                    page = WordHelp.GetWordPageCount(filePath);
                    break;
                case ".xls":
                case ".xlsx":
                    page= ExcelHelper.GetExcelPageCount(filePath);
                    break;
                case ".ppt":
                case ".pptx":
                    page= PptHelp.GetPPtPageCount(filePath);
                    break;
                case ".jpg":
                case ".bmp":
                case ".png":
                case ".jpeg":
                    // Each supported image counts as exactly one page.
                    page = 1;
                    break;
            }
            return page;
        }
    }
}
