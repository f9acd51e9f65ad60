using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CommonLibrary;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using NetPowAnalysis;
using PDFConverter.Enums;
using PDFConverter.Extension;
using PDFConverter.Helper;
using PDFConverter.LimitToast;
using PDFConverter.Models;
using PDFConverter.Utils;
using PDFConverter.Views;
using PDFiumSharp;
using PDFiumSharp.Enums;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// View model for extracting pages: it loads one PDF, lists its pages as thumbnails that are
    /// rendered on demand, and exports the selected pages to a new file.
    /// </summary>
    public class PdfPageExportViewModel: PdfBaseModel
    {
        public PDFiumSharp.PdfDocument CurrentDocument;
        private ObservableCollection<PdfPageInfo> pdfPageInfos = new ObservableCollection<PdfPageInfo>();

        public ObservableCollection<PdfPageInfo> PdfPageInfos
        {
            get => pdfPageInfos;
            set => pdfPageInfos = value;
        }

        public string FilePath { get; set; }

        private string selectedPages;
        public string SelectedPages
        {
            get => selectedPages;
            set => Set(ref selectedPages, value);
        }

        public List<int> PdfPageSelectIndex { get; set; }


        public RelayCommand PdfPageExportCommand { get; private set; }
        CancellationTokenSource tokenSource;

        public RelayCommand RightKeyCmd { get; set; }
        public RelayCommand<ListBoxItem> ListBoxItemUnloadedCommand { get; set; }
        public RelayCommand<ListBoxItem> ListBoxItemloadedCommand { get; set; }

        
        /// <summary>
        /// Created in the signaled state, so WaitOne in ConvertToImages passes at once while the
        /// event stays set.
        /// </summary>
        private ManualResetEvent resetEvent = new ManualResetEvent(true);
        private readonly object documentLock = new object();

        public PdfPageExportViewModel()
        {
            PdfPageExportCommand = new RelayCommand(PdfPageExportMethod);
            RightKeyCmd = new RelayCommand(RightKeyMethod);
            ListBoxItemUnloadedCommand = new RelayCommand<ListBoxItem>(ListBoxItemUnloaded);
            ListBoxItemloadedCommand = new RelayCommand<ListBoxItem>(ListBoxItemloaded);
        }

        private async void RightKeyMethod()
        {
            var eventName = "PDF提取页面";
            var eventActionType = "添加文件-右键菜单";
            string[] fileNames = App.AssociateFiles;
            if (fileNames.Count() > 0)
            {
                NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF提取页面-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用PDF提取页面功能");

                Clear();
                this.FilePath = fileNames.First();
                FileInfo info = new FileInfo(this.FilePath);
                // 2097152 bytes is 2 × 1024 × 1024, or 2 MiB. Non-VIP users are stopped for larger
                // files.
                if (info.Length > 2097152L && !SettingService.Instance.IsVip)
                {
                    LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFDeletPage, true);
                    return;
                }

                if (PdfExtractorUtility.IsPasswordProtected(FilePath))
                {
                    ShowPasswordInputWindow(info);
                    return;
                }

                // Only the first associated file is used. Associated files are cleared only after
                // a successful load.
                await GetFileDetailsInfo(new string[] { fileNames.First() });
                await ConvertToImages(fileNames.First());
                App.ClearExeAction();
            }
        }

        public override void DragEnter(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        public override async void Drop(DragEventArgs e)
        {
            var eventName = "PDF提取页面";
            var eventActionType = "添加文件-拖拽";
            // Only files with a .pdf extension (any case) are kept, and only the first one is
            // loaded.
            string[] fileNames = ((string[])(e.Data.GetData(DataFormats.FileDrop))).Where(x => System.IO.Path.GetExtension(x).ToLower() == ".pdf").ToArray();
            if (fileNames.Count() > 0)
            {
                NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF提取页面-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用PDF提取页面功能");
                Clear();
                this.FilePath = fileNames.First();
                FileInfo info = new FileInfo(this.FilePath);
                if (info.Length > 2097152L && !SettingService.Instance.IsVip)
                {
                    LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFEncrypt, true);
                    return;
                }
                if (PdfExtractorUtility.IsPasswordProtected(FilePath))
                {
                    ShowPasswordInputWindow(info);
                    return;
                }
                await GetFileDetailsInfo(new string[] { fileNames.First() });
                await ConvertToImages(fileNames.First());
            }
        }

        private void ShowPasswordInputWindow(FileInfo fileInfo)
        {
            PasswordInputWindow passwordInputWindow = new PasswordInputWindow();
            passwordInputWindow.DataContext = new PasswordInputViewModel
            {
                FileInfo = fileInfo,
                SureDelegate = PasswordSureAction
            };
            passwordInputWindow.Owner = Application.Current.MainWindow;
            passwordInputWindow.ShowDialog();
        }

        public bool PasswordSureAction(FileInfo fileInfo, string password)
        {
            PdfSharp.Pdf.PdfDocument doc;
            // The decrypted copy goes to the desktop with a month-day-hour-minute-second prefix,
            // for example "03-14-02-05-09-a.pdf". The hour uses the 12-hour clock.
            var newName = DateTime.Now.ToString("MM-dd-hh-mm-ss") + "-" + Path.GetFileName(FilePath);
            var outputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), newName);

            try
            {
                // An empty result means success. Otherwise the returned text decides which message
                // is shown.
                string result = PdfExtractorUtility.Decode(FilePath, outputPath, password);
                if (string.IsNullOrEmpty(result))
                {
                    doc = PdfReader.Open(outputPath, password, PdfDocumentOpenMode.Modify);
                }
                else
                {
                    if (result.Contains("owner password"))
                    {
                        MessageBox.Show("请输入编辑密码，而不是打开密码");
                    }
                    else if (result.Equals("Bad user password"))
                    {
                        MessageBox.Show("密码错误");
                    }
                    else
                    {
                        MessageBox.Show("打开失败");
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                // Matches the exact exception message text. Any other wording falls through to the
                // generic failure.
                if (e.Message.Equals("The specified password is invalid."))
                {
                    MessageBox.Show("密码错误");
                    return false;
                }
                else
                {
                    MessageBox.Show("打开失败");
                    return false;
                }
            }
            if (doc != null && doc.PageCount > 0)
            {
                // Strips encryption so the saved copy opens without a password. The rest of the
                // flow loads this copy.
                doc.SecurityHandler.SetEncryptionToNoneAndResetPasswords();//删除密码
                string error = "";
                // CanSave reports its reason through error. Only a savable document is written and
                // loaded.
                if (doc.CanSave(ref error))
                {
                    doc.Save(outputPath);
                    // These calls are not awaited, so the dialog gets true before the pages are
                    // listed.
                    this.GetFileDetailsInfo(new string[] { outputPath });
                    this.ConvertToImages(outputPath);
                }
                else
                {
                    MessageBox.Show("打开失败");
                    return false;
                }
            }
            else
            {
                MessageBox.Show("打开失败");
                return false;
            }
            return true;
        }

        public override void DeleteRowPdf(PdfFileDetail pdfFileDetail)
        {
            var eventName = "PDF提取页面";
            var eventActionType = "删除文件";
            NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "");
            PdfFileDetails.Remove(pdfFileDetail);
            PdfPageInfos.Clear();
            // Stops the page-list loop of the file being removed.
            tokenSource.Cancel();
            lock (documentLock)
            {
                CurrentDocument?.Close();
                CurrentDocument = null;
            }
            IsEnableStart = false;
        }

        /// <summary>
        /// Resets everything before a new file is loaded. The document is closed under the lock so
        /// that a running render is not disturbed.
        /// </summary>
        public void Clear()
        {
            PdfFileDetails?.Clear();
            PdfPageInfos?.Clear();
            tokenSource?.Cancel();
            lock (documentLock)
            {
                CurrentDocument?.Close();
                CurrentDocument = null;
            }
            IsEnableStart = false;
        }
        public override async void LoadPdf()
        {
            Clear();
            var eventName = "PDF提取页面";
            var eventActionType = "添加文件-选取";
            NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "开始");
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "(*.pdf)|*.pdf";
            // ShowDialog returns bool?. Cancelling gives false.
            bool result = (bool)openDialog.ShowDialog();
            if (result)
            {
                NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF提取页面-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用PDF提取页面功能");
                PdfPageInfos.Clear();
                FilePath = openDialog.FileName;
                FileInfo info = new FileInfo(FilePath);

                if (info.Length > 2097152L && !SettingService.Instance.IsVip)
                {
                    LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFExportPage, true);
                    return;
                }

                if (PdfExtractorUtility.IsPasswordProtected(FilePath))
                {
                    ShowPasswordInputWindow(info);
                    return;
                }
                await GetFileDetailsInfo(new string[] { FilePath });
                await ConvertToImages(FilePath);
            }
            else
            {
                NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "取消");
            }


        }

        private async void PdfPageExportMethod()
        {
            // Clicks are ignored while the loading overlay is shown.
            if (LoadVisibility == Visibility.Visible)
            {
                return;
            }
            var eventName = "PDF提取页面";
            var eventActionType = "删除文件";
            NetPowAnalysisManager.TrackCustomEventReport("点击提取", "", eventActionType, "");
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF提取页面-提取页面");
            if (SettingService.Instance.IsVip)
            {
                NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "开始");
                // Only checked files are passed on, and PDFExtractPagesAsync uses just the first
                // of them.
                List<PdfFileDetail> list = PdfFileDetails.Where(x => x.IsChecked).ToList();
                await PDFExtractPagesAsync(list, eventName, eventActionType);
            }
            else
            {
                NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束-因用户为非VIP");
                var isoldVip = SettingConfig.Instance.IsVip();
                var launchDays = SettingConfig.Instance.LaunchDays;
                var launchTimes = SettingConfig.Instance.LaunchTimes;
                NetPowAnalysisManager.TrackVipVisitEventReport("VIP购买", "进入VIP", launchDays, launchTimes, isoldVip, false, isoldVip, eventName);
                var isShowPayment = await LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFSplit, false, true);
                if (isShowPayment)
                {
                    NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "开始");
                    List<PdfFileDetail> list = PdfFileDetails.Where(x => x.IsChecked).ToList();
                    await PDFExtractPagesAsync(list, eventName, eventActionType);
                }
            }
        }

        public async Task PDFExtractPagesAsync(List<PdfFileDetail> list, string eventName, string eventActionType)
        {
            // An empty list does nothing and leaves IsEnableStart unchanged.
            if (list.Count > 0)
            {
                IsEnableStart = false;
                PdfFileDetail pdf = list.First();
                pdf.Progress = 0;
                var result = false;
                // For example, FileName "report" at 14:05:09 gives "report_14_05_09.pdf" in
                // OutPath.
                var outputFile = Path.Combine(OutPath, pdf.FileName + "_" + DateTime.Now.ToString("HH_mm_ss") + Path.GetExtension(pdf.FilePath));
                if (!File.Exists(pdf.FilePath))
                {
                    NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "失败");
                    MessageBox.Show("找不到" + pdf.FileName + "文件");
                    return;
                }
                await Task.Run(() =>
                {
                    try
                    {
                        // With no pages selected, the export reports failure and result stays
                        // false.
                        if (PdfPageSelectIndex == null || PdfPageSelectIndex.Count <= 0)
                        {
                            NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "失败");
                            return;
                        }
                        // Non-VIP users keep only the first five selected indices, for example 8
                        // selected become 5. This overwrites PdfPageSelectIndex itself.
                        if (!SettingService.Instance.IsVip && PdfPageSelectIndex.Count() > 5)
                        {
                            PdfPageSelectIndex = PdfPageSelectIndex.Take(5).ToList();
                        }
                        // A nonzero value shows the export has started before ExportPages returns.
                        pdf.Progress = 0.01f;
                        result = PdfExtractorUtility.ExportPages(pdf.FilePath, outputFile, PdfPageSelectIndex);
                        pdf.Progress = 1;
                    }
                    catch (Exception)
                    {
                        NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "失败");
                        result = false;
                    }
                });
                if (result)
                {
                    // Opens Explorer with the exported file selected.
                    System.Diagnostics.Process.Start("Explorer", "/select,"
                        + outputFile);
                    NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "结束");
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF提取页面-提取页面");
                }
                else
                {
                    NetPowAnalysisManager.TrackCustomEventReport(eventName, "", eventActionType, "失败");
                }
                IsEnableStart = true;
            }
        }


        public Task ConvertToImages(string fileName)
        {
            // Each load gets a fresh token source. Clear and DeleteRowPdf cancel the current one
            // to stop the page-list loop.
            tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            return Task.Run(() =>
            {
                resetEvent.WaitOne();
                // The document is opened on the worker thread, and its swap below closes any
                // previous document.
                PDFiumSharp.PdfDocument doc = new PDFiumSharp.PdfDocument(fileName);
                lock (documentLock)
                {
                    CurrentDocument?.Close();
                    CurrentDocument = doc;
                }
                for (int i = 0; i < doc.Pages.Count; i++)
                {
                    // Cancelling stops adding entries only. The document stays open as
                    // CurrentDocument until it is cleared.
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                    // Invoke is synchronous, so the lambda reads i before the loop increments it.
                    // Entries get 1-based PageIndex values, so page 0 becomes 1.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        PdfPageInfos.Add(new PdfPageInfo() { PageIndex = i + 1 });
                    });
                }
            }, token);
        }

        #region ListBoxItem

        /// <summary>
        /// Drops the thumbnail of an item leaving view. item.Tag holds the 1-based page index.
        /// </summary>
        private void ListBoxItemUnloaded(ListBoxItem item)
        {
            // Nothing is released until a document is loaded and pages are listed.
            if (CurrentDocument == null || pdfPageInfos.Count <= 0) return;
            int pageIndex = (int)item.Tag;
            // Guards against a stale item whose page is beyond the current list.
            if (pageIndex > pdfPageInfos.Count) return;
            var pageInfo = pdfPageInfos[pageIndex - 1];
            if (pageInfo.PageImage != null)
            {
                pageInfo.PageImage = null;
            }
            // Forces a collection on every 11th page index (11, 22, 33…) so that released
            // thumbnails are reclaimed while scrolling.
            if (pageIndex % 11 == 0)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private async void ListBoxItemloaded(ListBoxItem item)
        {
            if (CurrentDocument == null || pdfPageInfos.Count <= 0) return;
            int pageIndex = (int)item.Tag;

            await RenderImage(pageIndex);
        }

        private async Task RenderImage(int pageIndex)
        {
            await Task.Run(() =>
            {
                using (var bitmap = new PDFiumBitmap(100, 140, true))
                {
                    // Rendering and the document swap or close share this lock, so a page is never
                    // rendered from a document that Clear or ConvertToImages has just closed.
                    lock (documentLock)
                    {
                        // Returns when the document has been cleared or the index is past its page
                        // count. pageIndex is 1-based.
                        if (CurrentDocument == null || pageIndex > CurrentDocument.Pages.Count) return;
                        PDFiumSharp.PdfPage page = CurrentDocument.Pages[pageIndex - 1];
                        page.Render(bitmap, PageOrientations.Normal, RenderingFlags.None);
                    }
                    var pageInfo = pdfPageInfos[pageIndex - 1];
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        // The 100×140 render is turned into a 72 dpi BMP stream, decoded, and
                        // converted on the UI thread because PageImage is bound there.
                        using (Stream stream = bitmap.AsBmpStream(72, 72))
                        using (System.Drawing.Image image = System.Drawing.Image.FromStream(stream))
                        {
                            pageInfo.PageImage = image.GetThumbnailImage(100, 140, null, IntPtr.Zero).ToBitmapImage();
                        }
                    });
                }
            });

           
        }
        #endregion
    }
}
