/*
 * Bindable print settings for the preview's print dialog. Each setter stores the value as given,
 * with no range check, and raises a change notification through OnPropertyChanged from BaseModel.
 * Pages default to 1 to 1 and copies to 1, and PrintType stays null until
 * PdfDocPreviewViewModel.OpenFile fills it.
 */
namespace PDFConverter.Models
{
    /// <summary>
    /// 打印设置
    /// </summary>
    public class PrintModel : BaseModel
    {
        private string printType;
        /// <summary>
        /// 打印范围：全部、当前页、页码范围（语言资源 Print_All、PrintSinglePage、PrintCopies）
        /// </summary>
        public string PrintType
        {
            get { return printType; }
            set { printType = value; OnPropertyChanged(nameof(PrintType)); }
        }

        /// <summary>
        /// 1-based: the preview's print command sets it to the current 0-based page index plus one.
        /// </summary>
        private int startPage = 1;
        public int StartPage
        {
            get { return startPage; }
            set { startPage = value; OnPropertyChanged(nameof(StartPage)); }
        }

        private int endPage = 1;
        public int EndPage
        {
            get { return endPage; }
            set { endPage = value; OnPropertyChanged(nameof(EndPage)); }
        }

        private short printCopies = 1;
        /// <summary>
        /// 份数
        /// </summary>
        public short PrintCopies
        {
            get { return printCopies; }
            set { printCopies = value; OnPropertyChanged(nameof(PrintCopies)); }
        }
    }
}
