/*
 * Bindable row for one PDF in the split, merge, delete-page and export-page lists: path, name,
 * page count, size text, check state and progress. Each setter stores the value and raises
 * PropertyChanged through BaseModel, even when nothing changed.
 */
namespace PDFConverter.Models
{
    /// <summary>
    /// 拆分、合并、删除页面、提取页面列表中的PDF文件
    /// </summary>
    public class PdfFileDetail : BaseModel
    {
        private string filePath;
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; OnPropertyChanged(nameof(FilePath)); }
        }

        /// <summary>
        /// Expected without an extension; the setter does not strip one.
        /// </summary>
        private string fileName;
        /// <summary>
        /// 文件名（不含扩展名）
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; OnPropertyChanged(nameof(FileName)); }
        }

        private int totalPages;
        public int TotalPages
        {
            get { return totalPages; }
            set { totalPages = value; OnPropertyChanged(nameof(TotalPages)); }
        }

        /// <summary>
        /// Preformatted text for display, so it cannot be used in arithmetic.
        /// </summary>
        private string fileSize;
        public string FileSize
        {
            get { return fileSize; }
            set { fileSize = value; OnPropertyChanged(nameof(FileSize)); }
        }

        /// <summary>
        /// Starts true, so a newly added file is included until the user unchecks it.
        /// </summary>
        private bool isChecked = true;
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
        }

        private float progress;
        /// <summary>
        /// 处理进度
        /// </summary>
        public float Progress
        {
            get { return progress; }
            set { progress = value; OnPropertyChanged(nameof(Progress)); }
        }
    }
}
