/*
 * Runs the document preview: OpenFile wraps the file in a new PdfDocumentControlView and ties
 * CurrentPageIndex to its thumbnail selection, and the commands then zoom, step pages, print and
 * save through that view. Print and save options open as a dialog whose DataContext is this view
 * model, and PrintCmd, SaveCmd, SaveAsCmd and CancelDialogCmd each close that dialog first. Until
 * a file is opened the view is null, so no dialog opens and the commands never reach a view.
 * Saving also requires membership.
 */
using System;
using System.Windows;
using EasyPay.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Controls;
using PDFConverter.Enums;
using PDFConverter.Helper;
using PDFConverter.LimitToast;
using PDFConverter.Models;
using PDFConverter.Views.ControlViews;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// 文档预览：打开、翻页、缩放、打印、保存、另存为
    /// </summary>
    public class PdfDocPreviewViewModel : ViewModelBase
    {
        private PdfDocumentControlView documentView;
        /// <summary>
        /// The dialog currently shown, if any. CloseDialog closes it and clears the field, so
        /// closing twice does nothing.
        /// </summary>
        private Dialog dialog;

        public PdfDocPreviewViewModel()
        {
            DoubleClickOpenFileCmd = new RelayCommand<RelayCommandArg>(OpenFile);
            ZoomInCmd = new RelayCommand(() => documentView?.ZoomIn());
            ZoomOutCmd = new RelayCommand(() => documentView?.ZoomOut());
            PreviousPageCmd = new RelayCommand(() => GoToPage(documentView?.GetPreviousPageIndex(CurrentPageIndex) ?? -1));
            // The ?. skips the whole call, arguments included, so totalPage is not read when no
            // document is open; the ?? -1 then makes GoToPage return at once.
            NextPageCmd = new RelayCommand(() => GoToPage(documentView?.GetNextPageIndex(CurrentPageIndex, documentView.totalPage) ?? -1));
            ShowPrintDialogCmd = new RelayCommand(() => ShowDialog(new PrintDialogControlView()));
            ShowSaveDialogCmd = new RelayCommand(() => ShowDialog(new SaveDialogControlView()));
            PrintCmd = new RelayCommand(() =>
            {
                CloseDialog();
                // The match is on localized option text, so PrintType must hold one of the
                // PrintTypes strings exactly. For the current page, the 0-based index becomes a
                // 1-based start page (index 4 starts at page 5), and EndPage is left as it is.
                if (PrintModel.PrintType == PrintTypes[1]) // 当前页
                {
                    PrintModel.StartPage = CurrentPageIndex + 1;
                }
                documentView?.Print(PrintModel);
            });
            // CanSave shows the upgrade prompt to non-members and returns false, so nothing is
            // saved.
            SaveCmd = new RelayCommand(() => { CloseDialog(); if (CanSave()) documentView?.Save(); });
            SaveAsCmd = new RelayCommand(() => { CloseDialog(); if (CanSave()) documentView?.SaveAs(); });
            CancelDialogCmd = new RelayCommand(CloseDialog);
        }

        /// <summary>
        /// 参数：[0] 文件路径，[1] 打开后执行的 Action
        /// </summary>
        public RelayCommand<RelayCommandArg> DoubleClickOpenFileCmd { get; }
        public RelayCommand ZoomInCmd { get; }
        public RelayCommand ZoomOutCmd { get; }
        public RelayCommand PreviousPageCmd { get; }
        public RelayCommand NextPageCmd { get; }
        public RelayCommand ShowPrintDialogCmd { get; }
        public RelayCommand ShowSaveDialogCmd { get; }
        public RelayCommand PrintCmd { get; }
        public RelayCommand SaveCmd { get; }
        public RelayCommand SaveAsCmd { get; }
        public RelayCommand CancelDialogCmd { get; }

        /// <summary>
        /// One instance for the life of this view model, shared with the dialogs through
        /// DataContext, so choices made for one file carry to the next, except EndPage, which
        /// OpenFile resets.
        /// </summary>
        public PrintModel PrintModel { get; } = new PrintModel();

        /// <summary>
        /// 打印范围选项（与 PdfDocumentControlView.Print 比较的语言文字）
        /// </summary>
        public string[] PrintTypes { get; } = { LanguageHelper.GetValue("Print_All"), LanguageHelper.GetValue("PrintSinglePage"), LanguageHelper.GetValue("PrintCopies") };

        /// <summary>
        /// 当前打开的文档视图
        /// </summary>
        public PdfDocumentControlView DocumentView
        {
            get => documentView;
            private set => Set(ref documentView, value);
        }

        private int currentPageIndex;
        public int CurrentPageIndex
        {
            get => currentPageIndex;
            set => Set(ref currentPageIndex, value);
        }

        private void OpenFile(RelayCommandArg arg)
        {
            // Paremeters[0] must be a string path, or the cast throws.
            var filePath = (string)arg.Paremeters[0];
            DocumentView = new PdfDocumentControlView(new PdfDocumentDataModel(filePath));
            // 当前页跟随显示的页（缩略图的选择：单击缩略图、滚动、翻页）
            DocumentView.PageThumbListBox.SelectionChanged += (s, e) => CurrentPageIndex = Math.Max(0, ((System.Windows.Controls.ListBox)s).SelectedIndex);
            // Starts on the first page. The handler above clamps a SelectedIndex of -1, meaning
            // nothing selected, to 0.
            CurrentPageIndex = 0;
            // The default print range ends on the new document's last page.
            PrintModel.EndPage = DocumentView.totalPage;
            // A print type chosen for an earlier file is kept; only the first open picks the first
            // option.
            PrintModel.PrintType = PrintModel.PrintType ?? PrintTypes[0];
            (arg.Paremeters.Count > 1 ? arg.Paremeters[1] as Action : null)?.Invoke();
        }

        private void GoToPage(int pageIndex)
        {
            // A negative index means there is no page to go to.
            if (pageIndex < 0)
            {
                return;
            }
            CurrentPageIndex = pageIndex;
            // Scrolls the page list to the page and selects its thumbnail; the thumbnail's
            // selection handler then sets CurrentPageIndex to the same value.
            DocumentView.PageListBox.ScrollIntoView(DocumentView.PageListBox.Items[pageIndex]);
            DocumentView.PageThumbListBox.SelectedIndex = pageIndex;
        }

        /// <summary>
        /// 保存是会员功能：非会员显示升级提示，不保存
        /// </summary>
        private static bool CanSave()
        {
            if (!SettingService.Instance.IsVip)
            {
                // The prompt is started without awaiting, so CanSave returns at once.
                _ = LimitToastHelp.ShowLimitToastAsync("文件预览", ConvertType.PDFPreview, false, false);
            }
            return SettingService.Instance.IsVip;
        }

        private void ShowDialog(FrameworkElement content)
        {
            if (documentView == null)
            {
                return;
            }
            // The dialog binds to this view model, which gives it PrintModel, PrintTypes and the
            // commands.
            content.DataContext = this;
            dialog = Dialog.Show(content, "MainWindow");
        }

        private void CloseDialog()
        {
            dialog?.Close();
            dialog = null;
        }
    }
}
