using PDFConverter.API;
using System;
using System.IO;

namespace PDFConverter.ViewModel.Progress
{
    /// <summary>
    /// 转换界面(Ofd2P)VM层
    /// </summary>

    public class ProgressOfd2PdfViewModel : PDFConverter.Models.Progress.ProgressViewModelBase
    {
        internal override PDFConvertAPI GenerateConvertTask()
        {
            return new PDFConvertAPI(GetPDFConvertArg());
        }

        /// <summary>
        /// 获取参数类型
        /// </summary>
        protected override string GetArgType()
        {
            // Returns the extension including its dot, such as ".ofd", or an empty string when the
            // path has none.
            return Path.GetExtension(SourcePath);
        }
    }
}
