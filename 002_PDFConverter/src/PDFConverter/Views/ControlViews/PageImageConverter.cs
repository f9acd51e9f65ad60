using System;
using System.Globalization;
using System.Windows.Data;
using PDFConverter.Extension;
using PDFConverter.Models;

namespace PDFConverter.Views.ControlViews
{
    /// <summary>
    /// 页码 => 预览文档中该页的图像（参数 thumb 为缩略图）
    /// </summary>
    public class PageImageConverter : IValueConverter
    {
        /// <summary>
        /// 所在预览视图的文档
        /// </summary>
        public PdfDocumentDataModel DataModel { get; set; }

        /// <summary>
        /// The value is a zero-based page index. Returns null when there is no document, the value
        /// is not an int, or it is past the last page.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var document = DataModel?.CurrentPreviewPdfDocument;
            if (document == null || !(value is int pageIndex) || pageIndex >= document.PageCount)
            {
                return null;
            }
            // The "thumb" parameter renders at a quarter of the normal 96 dpi.
            float dpi = parameter as string == "thumb" ? 24 : 96;
            using (var image = document.Render(pageIndex, dpi, dpi, PdfiumViewer.PdfRenderFlags.Annotations))
            {
                return image.ToBitmapImage();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
