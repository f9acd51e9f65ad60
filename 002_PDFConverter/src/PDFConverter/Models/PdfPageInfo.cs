/*
 * Bindable thumbnail entry for one page: its 1-based number, rendered image, check state and
 * focusability, with each setter raising PropertyChanged.
 */
using System.Windows.Media.Imaging;

namespace PDFConverter.Models
{
    /// <summary>
    /// PDF页面缩略图
    /// </summary>
    public class PdfPageInfo : BaseModel
    {
        /// <summary>
        /// Holds the 1-based page number, so a zero-based index must be incremented before it is
        /// assigned.
        /// </summary>
        private int pageIndex;
        /// <summary>
        /// 页码（从1开始）
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; OnPropertyChanged(nameof(PageIndex)); }
        }

        private BitmapImage pageImage;
        public BitmapImage PageImage
        {
            get { return pageImage; }
            set { pageImage = value; OnPropertyChanged(nameof(PageImage)); }
        }

        /// <summary>
        /// Starts false, so no page is selected until the user checks it.
        /// </summary>
        private bool isChecked;
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
        }

        private bool isFocusable = true;
        public bool IsFocusable
        {
            get { return isFocusable; }
            set { isFocusable = value; OnPropertyChanged(nameof(IsFocusable)); }
        }
    }
}
