using PDFConverter.API;
using PDFConverter.Enums;
using PDFConverter.ViewModel;
using System;

namespace PDFConverter.Models
{
    public class PDFAddWaterTaskModel:ConvertTaskModel
    {
        public PDFAddWaterTaskModel(string sourcePath) :base(sourcePath)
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
            // Any load error, including an unreadable PDF, marks the load Failed with the
            // exception message. Prepared is set only when the page count was read.
            try
            {
                using (var pdf = PdfiumViewer.PdfDocument.Load(SourcePath))
                {
                    TotalPage = pdf.PageCount;
                }
                LoadState = LoadState.Loaded;
                ExecuteState = ExecuteState.Prepared;
            }
            catch (Exception ex)
            {
                LoadState = LoadState.Failed;
                LoadFailedReason = ex.Message;
            }
        }

        protected override string GetSavePath()
        {
            PdfAddWatermarkViewModel vm = App.Locator.PDFAddWaterMark;
            // Output always goes to the watermark view's custom path, never to the source folder.
            return vm.OutputCustomPath;
        }

        /// <summary>
        /// Every branch yields "pdf", and GetArgType returns the same value.
        /// </summary>
        protected override string GetSaveExtension()
        {
            string extension = "pdf";
            switch (ConvertType)
            {
                case ConvertType.PDFAddWatermark:
                    extension = "pdf";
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
