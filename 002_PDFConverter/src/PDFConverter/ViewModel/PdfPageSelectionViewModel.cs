using CommonLibrary.Log;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using PDFConverter.API;
using PDFConverter.Enums;
using PDFConverter.Extension;
using PDFConverter.Helper;
using PDFConverter.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PDFConverter.Models.Progress;
using System.Drawing;
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools.Extension;
using PDFConverter.LimitToast;
using GoogleAnalysis.Shared;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// Holds one PdfPageInfo per page of the source PDF. Thumbnails are rendered only when a list
    /// item loads, not when the page list is built.
    /// </summary>
    public class PdfPageSelectionViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private ObservableCollection<PdfPageInfo> pdfPageInfos = new ObservableCollection<PdfPageInfo>();
        public ObservableCollection<PdfPageInfo> PdfPageInfos
        {
            get
            {
                return pdfPageInfos;
            }
            set
            {
                pdfPageInfos = value;
            }
        }
        public List<int> PdfPageSelectIndex { get; set; }
        public ConvertTaskModel ConvertTaskModel;
        public PDFiumSharp.PdfDocument CurrentDocument;
        public bool IsLoaded;
        private string fixPointPages;
        public string FixPointPages
        {
            get
            {
                return fixPointPages;
            }
            set
            {
                Set(ref fixPointPages, value);
            }
        }
        private bool isPointSplit;
        public bool IsPointSplit
        {
            get
            {
                return isPointSplit;
            }
            set
            {
                Set(ref isPointSplit, value);
            }
        }
        private bool isPageSplit = true;
        public bool IsPageSplit
        {
            get
            {
                return isPageSplit;
            }
            set
            {
                // Turning page split off makes every page unfocusable and clears its check.
                // Turning it back on restores focus but leaves every page unchecked.
                Set(ref isPageSplit, value);
                foreach (PdfPageInfo pdfPageInfo in PdfPageInfos)
                {
                    pdfPageInfo.IsFocusable = isPageSplit;
                    if (!isPageSplit)
                    {
                        pdfPageInfo.IsChecked = false;
                    }
                }

            }
        }
        public RelayCommand LoadedCommand { get; set; }
        public RelayCommand<ListBoxItem> ListBoxItemUnloadedCommand { get; set; }
        public RelayCommand<ListBoxItem> ListBoxItemloadedCommand { get; set; }
        public RelayCommand SelectAllOrDeselectAllCommand { get; set; }
        public RelayCommand ReverseSelectionCommand { get; set; }

        /// <summary>
        /// Created signaled, so the WaitOne in ConvertToImages returns at once unless something
        /// resets this event first.
        /// </summary>
        private ManualResetEvent resetEvent = new ManualResetEvent(true);

        /// <summary>
        /// Only the reference passed in is stored. Later reassigning the caller's variable does not
        /// change ConvertTaskModel here.
        /// </summary>
        public PdfPageSelectionViewModel(ref ConvertTaskModel convertTask)
        {
            ConvertTaskModel = convertTask;
            PdfPageInfos = new ObservableCollection<PdfPageInfo>();
            ListBoxItemUnloadedCommand = new RelayCommand<ListBoxItem>(ListBoxItemUnloaded);
            ListBoxItemloadedCommand = new RelayCommand<ListBoxItem>(ListBoxItemloaded);
            LoadedCommand = new RelayCommand(WindowLoadedAsync);
            SelectAllOrDeselectAllCommand = new RelayCommand(SelectAllOrDeselectAll);
            ReverseSelectionCommand = new RelayCommand(ReverseSelection);
        }
        /// <summary>
        ///  反向选择所有
        /// </summary>
        private void ReverseSelection()
        {
            foreach (PdfPageInfo pdfPageInfo in PdfPageInfos)
            {
                pdfPageInfo.IsChecked = !pdfPageInfo.IsChecked;
            }
        }

        /// <summary>
        /// 全部选中
        /// </summary>
        private void SelectAllOrDeselectAll()
        {
            foreach (PdfPageInfo pdfPageInfo in PdfPageInfos)
            {
                pdfPageInfo.IsChecked = true;
            }


        }
        /// <summary>
        /// The saved selection is applied only after every PdfPageInfo exists, otherwise indexes
        /// past the pages added so far would be skipped. IsLoaded is set last, so it signals that
        /// both steps are done.
        /// </summary>
        public async void WindowLoadedAsync()
        {
            await ConvertToImages(ConvertTaskModel.SourcePath);
            ParseStringSettingCheck(ConvertTaskModel.SelectPageToConvert);

            IsLoaded = true;
        }

        /// <summary>
        /// 解析字符串并设置勾选的索引
        /// </summary>
        /// <param name="str"></param>
        public void ParseStringSettingCheck(string str)
        {
            if (!string.IsNullOrWhiteSpace(str))
            {
                if (str.Equals("全部") || string.IsNullOrWhiteSpace(str))
                {
                    foreach (PdfPageInfo pdfPageInfo in PdfPageInfos)
                    {
                        pdfPageInfo.IsChecked = true;
                    }
                }
                else
                {
                    string[] conditionArrays = str.Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string condition in conditionArrays)
                    {
                        string[] operations = condition.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                        if (operations.Count() == 1)
                        {
                            int pageNumber;
                            if (int.TryParse(operations[0], out pageNumber))
                            {
                                // A single number above the page count is clamped to the last
                                // page: with 10 pages, "15" checks page 10. Zero and negative
                                // numbers check nothing.
                                int pageIndex = (pageNumber > PdfPageInfos.Count) ? PdfPageInfos.Count : pageNumber;
                                if (pageIndex > 0 && PdfPageInfos[pageIndex - 1] != null)
                                {
                                    PdfPageInfos[pageIndex - 1].IsChecked = true;
                                }
                            }
                        }
                        else if (operations.Count() == 2)
                        {
                            int startIndex;
                            int endIndex;
                            if (int.TryParse(operations[0], out startIndex) && int.TryParse(operations[1], out endIndex))
                            {
                                // The range stops at the page count and skips values below 1. A
                                // reversed range such as "7-5" checks nothing.
                                for (int i = startIndex; i <= endIndex && i <= PdfPageInfos.Count; i++)
                                {
                                    if (i > 0)
                                    {
                                        PdfPageInfos[i - 1].IsChecked = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        CancellationTokenSource tokenSource;
        public async Task ConvertToImages(string fileName)
        {
            try
            {
                tokenSource = new CancellationTokenSource();
                CancellationToken token = tokenSource.Token;
                await Task.Run(() =>
                {
                    resetEvent.WaitOne();
                    var document = new PDFiumSharp.PdfDocument(fileName);

                    // The previous document is closed only after the new one opened, so
                    // CurrentDocument always refers to an open document.
                    CurrentDocument?.Close();
                    CurrentDocument = document;

                    for (int i = 0; i < document.Pages.Count; i++)
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                        // PdfPageInfos is bound to the UI, so Add runs on the dispatcher. Invoke
                        // is synchronous, so pages are added in order and the captured i is still
                        // the current value.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            PdfPageInfo pageInfo = new PdfPageInfo();
                            pageInfo.PageIndex = i + 1;
                            pageInfo.IsFocusable = isPageSplit;
                            PdfPageInfos.Add(pageInfo);
                        });
                    }
                }, token);
            }
            catch (Exception ex)
            {
                // The message is shown to the user, then the exception is rethrown so the awaiting
                // caller still sees it.
                System.Windows.MessageBox.Show(ex.Message);
                throw;
            }
        }

        async void ListBoxItemloaded(ListBoxItem item)
        {
            if (CurrentDocument == null || pdfPageInfos.Count <= 0)
            {
                return;
            }
            // Tag must hold the 1-based page number as a boxed int, or this cast throws.
            int index = (int)item.Tag;

            await RenderImage(index);
        }
        void ListBoxItemUnloaded(ListBoxItem item)
        {
        }

        /// <summary>
        /// pageIndex is 1-based. Rendering runs on the thread pool; the image conversion runs on
        /// the UI thread so PageImage is assigned there.
        /// </summary>
        private async Task RenderImage(int pageIndex)
        {
            await Task.Run(() =>
            {
                var page = CurrentDocument.Pages[pageIndex - 1];
                using (var bitmap = new PDFiumSharp.PDFiumBitmap(100, 140, true))
                {
                    page.Render(bitmap);

                    var pageInfo = pdfPageInfos[pageIndex - 1];
                    // Invoke is synchronous, so the rendered bitmap is still undisposed while it
                    // is converted to a stream.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        using (Stream stream = bitmap.AsBmpStream())
                        using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
                        {
                            // The thumbnail size matches the render size, so no scaling takes
                            // place here.
                            using (System.Drawing.Image thumbnail = image.GetThumbnailImage(100, 140, null, IntPtr.Zero))
                            {
                                pageInfo.PageImage = thumbnail.ToBitmapImage();
                            }

                        }
                    });
                }
            });
        }
    }
}
