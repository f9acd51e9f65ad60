using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace PDFConverter.Models
{
    /// <summary>
    /// 拆分、合并、删除页面、提取页面的基类：文件列表、加载、拖放、输出目录
    /// </summary>
    public abstract class PdfBaseModel : ViewModelBase
    {
        /// <summary>
        /// Derived view models supply loading and drop behaviour by overriding LoadPdf, DragEnter
        /// and Drop.
        /// </summary>
        protected PdfBaseModel()
        {
            LoadPdfCommand = new RelayCommand(LoadPdf);
            // Clearing also disables Start, so Start never runs against an empty list from here.
            ClearPdfListCommand = new RelayCommand(() => { PdfFileDetails.Clear(); IsEnableStart = false; });
            DeleteRowPdfCommand = new RelayCommand<PdfFileDetail>(DeleteRowPdf);
        }

        public ObservableCollection<PdfFileDetail> PdfFileDetails { get; } = new ObservableCollection<PdfFileDetail>();

        private bool isEnableStart;
        public bool IsEnableStart
        {
            get => isEnableStart;
            set => Set(ref isEnableStart, value);
        }

        private Visibility loadVisibility = Visibility.Collapsed;
        /// <summary>
        /// 加载中遮罩
        /// </summary>
        public Visibility LoadVisibility
        {
            get => loadVisibility;
            set => Set(ref loadVisibility, value);
        }

        private string outPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        /// <summary>
        /// 输出目录
        /// </summary>
        public string OutPath
        {
            get => outPath;
            set => Set(ref outPath, value);
        }

        public RelayCommand LoadPdfCommand { get; }
        public RelayCommand ClearPdfListCommand { get; }
        public RelayCommand<PdfFileDetail> DeleteRowPdfCommand { get; }

        protected void OnPropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        public virtual void DragEnter(DragEventArgs e)
        {
        }

        public virtual void Drop(DragEventArgs e)
        {
        }

        public virtual void LoadPdf()
        {
        }

        public virtual void DeleteRowPdf(PdfFileDetail pdfFileDetail)
        {
            PdfFileDetails.Remove(pdfFileDetail);
        }

        /// <summary>
        /// 取出右键菜单传入的PDF文件
        /// </summary>
        protected static string[] TakeAssociatePdfs()
        {
            // The extension is lowercased, so ".PDF" is accepted too. ClearExeAction runs only
            // after ToArray has copied the list.
            var fileNames = App.AssociateFiles.Where(x => Path.GetExtension(x).ToLower() == ".pdf").ToArray();
            App.ClearExeAction();
            return fileNames;
        }

        /// <summary>
        /// 读取文件信息（页数、大小）加入列表；全部读取成功时返回 true
        /// </summary>
        public async Task<bool> GetFileDetailsInfo(string[] paths)
        {
            // While this overlay is visible, MergePdf returns without doing anything.
            LoadVisibility = Visibility.Visible;
            bool result = true;
            foreach (var path in paths)
            {
                try
                {
                    // The page count is read on a pool thread. After await, the Add below runs on
                    // the calling context, which the bound collection needs.
                    var pages = await Task.Run(() =>
                    {
                        using (var document = PdfiumViewer.PdfDocument.Load(path))
                        {
                            return document.PageCount;
                        }
                    });
                    // Size in MB with two decimals: 1,572,864 bytes gives "1.50 MB". A file that
                    // fails is skipped and sets the result to false, and the remaining paths are
                    // still read.
                    PdfFileDetails.Add(new PdfFileDetail
                    {
                        FilePath = path,
                        FileName = Path.GetFileNameWithoutExtension(path),
                        TotalPages = pages,
                        FileSize = $"{new FileInfo(path).Length / 1024.0 / 1024.0:0.00} MB",
                    });
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            // Counts every listed file, including ones added earlier, not just this batch.
            IsEnableStart = PdfFileDetails.Count > 0;
            LoadVisibility = Visibility.Collapsed;
            return result;
        }
    }
}
