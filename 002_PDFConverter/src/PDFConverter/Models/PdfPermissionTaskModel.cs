using PDFConverter.API;
using PDFConverter.Enums;
using PDFConverter.ViewModel;
using System;
using System.IO;

namespace PDFConverter.Models
{
    public class PdfPermissionTaskModel : ConvertTaskModel
    {
        public PdfPermissionTaskModel(string sourcePath, ConvertType convertType) : base(sourcePath)
        {
            // ConvertType is assigned only after the base constructor has already called LoadFile,
            // so loading runs with the default type.
            ConvertType = convertType;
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
                // Pages are counted with iTextSharp. Any exception, for example from an encrypted
                // or damaged file, marks the load Failed.
                using (var pdf = new iTextSharp.text.pdf.PdfReader(SourcePath))
                {
                    TotalPage = pdf.NumberOfPages;
                    pdf.Close();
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
            var directory = Path.GetDirectoryName(SourcePath);
            ConvertViewModelBase vm;
            // PDFEncrypt reads the encrypt view's settings. Every other type reads the decrypt
            // view's settings.
            if (ConvertType==ConvertType.PDFEncrypt)
            {
                vm = App.Locator.PDFEncrypt;
            }
            else
            {
                vm = App.Locator.PDFDecrypt;
            }
            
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
            return GetSaveExtension();
        }
    }
}
