using PDFConverter.API;
using PDFConverter.Enums;
using PDFConverter.ViewModel;
using System;
using System.IO;

namespace PDFConverter.Models
{
    public class PDFConvertTaskModel : ConvertTaskModel
    {
        public PDFConvertTaskModel(string sourcePath) : base(sourcePath)
        {
            APIUrl = Macros.PDFConvertAPIURL;
        }

        /// <summary>
        /// 加载文件
        /// </summary>
        /// <returns></returns>
        internal override void LoadFile()
        {
            base.LoadFile();
            LoadAttributes();
        }

        /// <summary>
        /// 加载文件属性
        /// </summary>
        internal override void LoadAttributes()
        {
            try
            {
                // The page count is read with PdfiumViewer. On any exception the load is Failed
                // and ExecuteState stays unchanged, so the task cannot be started.
                using (var pdf = PdfiumViewer.PdfDocument.Load(SourcePath))
                {
                    TotalPage = pdf.PageCount;
                }
                LoadState = LoadState.Loaded;
                ExecuteState = ExecuteState.Prepared;
            }
            catch(Exception ex)
            {
                LoadState = LoadState.Failed;
                LoadFailedReason = ex.Message;
            }
        }

        protected override string GetSavePath()
        {
            var directory = Path.GetDirectoryName(SourcePath);
            PDFConvertTaskViewModel vm = App.Locator.PDFToTaskViewModel;
            // The source file's own folder is used unless the view selects a custom output path.
            if (!vm.IsOutputOriginalPath)
            {
                directory = vm.OutputCustomPath;
            }
            
            if (ConvertType == ConvertType.PDF2Image)
            {
                // Images go into a new folder named after the trimmed file name.
                string withoutExtension = Path.GetFileNameWithoutExtension(SourcePath);
                withoutExtension = withoutExtension.Trim();
                string dstPath = Path.Combine(directory, withoutExtension);
                if (Directory.Exists(dstPath))
                {
                    // An existing folder gets a time suffix instead of being reused. For example,
                    // "report" becomes "report_14_05_09". Two runs within the same second produce
                    // the same name.
                    dstPath += "_" + DateTime.Now.ToString("HH_mm_ss");
                }    
                // This directory is created here, while Execute is building the task and before
                // any conversion call.
                Directory.CreateDirectory(dstPath);
                return dstPath;
            }
            return directory;
        }

        protected override string GetSaveExtension()
        {
            // Types not listed below fall back to "docx".
            string extension = "docx";
            var vm = App.Locator.PDFToTaskViewModel;
            switch (ConvertType)
            {
                case ConvertType.PDF2Word:
                    if (vm.WordToDoc)
                    {
                        extension = "doc";
                    }
                    else
                    {
                        extension = "docx";
                    }
                    break;
                case ConvertType.PDF2Excel:
                    extension = "xlsx";
                    break;
                case ConvertType.PDF2PPT:
                    extension = "pptx";
                    break;
                case ConvertType.PDF2Image:
                    // BMP takes precedence over JPG, and PNG is used when neither is selected.
                    if (vm.ImgToBMP)
                    {
                        extension = "bmp";
                    }
                    else if (vm.ImgToJPG)
                    {
                        extension = "jpg";
                    }
                    else
                    {
                        extension = "png";
                    }
                    break;
            }
            return extension;
        }

        protected override string GetArgType()
        {
            return GetSaveExtension();
        }

    }
}
