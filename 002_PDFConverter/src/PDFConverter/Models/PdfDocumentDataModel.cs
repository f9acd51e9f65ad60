/*
 * Keeps a previewed document twice: a PdfiumViewer copy for display and a PDFsharp copy opened for
 * modification. After a save, UpgradeCurrentPreviewPdfDocument reopens both from the saved file,
 * while OriginalFilePath keeps the first path.
 */
using System.IO;
using GalaSoft.MvvmLight;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PDFConverter.Models
{
    /// <summary>
    /// 预览中的文档：PdfiumViewer 文档用于显示与打印，PDFsharp 文档用于保存
    /// </summary>
    public class PdfDocumentDataModel : ViewModelBase
    {
        public PdfDocumentDataModel(string filePath)
        {
            OriginalFilePath = filePath;
            Open(filePath);
        }

        public string OriginalFilePath { get; }

        public PdfiumViewer.PdfDocument CurrentPreviewPdfDocument { get; private set; }

        public PdfDocument CurrentPdfDocument { get; private set; }

        private double zoom = 1;
        /// <summary>
        /// 页面缩放比例
        /// </summary>
        public double Zoom
        {
            get => zoom;
            // Set raises a change only when the value differs.
            set => Set(ref zoom, value);
        }

        /// <summary>
        /// 文档保存后从保存的文件重新打开：PDFsharp 文档只能保存一次，预览显示保存后的页面
        /// </summary>
        public void UpgradeCurrentPreviewPdfDocument(string savedFilePath = null)
        {
            // Null means nothing was saved, so both documents stay as they are.
            if (savedFilePath != null)
            {
                Open(savedFilePath);
                // Only the preview property is announced, even though the PDFsharp document is
                // replaced too.
                RaisePropertyChanged(nameof(CurrentPreviewPdfDocument));
            }
        }

        private void Open(string filePath)
        {
            CurrentPreviewPdfDocument?.Dispose();
            CurrentPreviewPdfDocument = PdfiumViewer.PdfDocument.Load(filePath);
            // PDFsharp reads an in-memory copy of the bytes, so it keeps no handle on the file.
            CurrentPdfDocument = PdfReader.Open(new MemoryStream(File.ReadAllBytes(filePath)), PdfDocumentOpenMode.Modify);
        }
    }
}
