using EasyPay;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using PDFConverter.Extension;
using PDFConverter.Helper;
using PDFConverter.Models;
using PdfiumViewer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// Loads one PDF, renders its pages as previews and splits it in one of three modes: at given
    /// end pages, by page list or range, or through SplitPDFByPage.
    /// </summary>
    public class SplitPdfViewModel : PdfBaseModel
    {
        private ObservableCollection<PdfPageInfo> pdfPageInfos = new ObservableCollection<PdfPageInfo>();

        public ObservableCollection<PdfPageInfo> PdfPageInfos
        {
            get { return pdfPageInfos; }
            set { pdfPageInfos = value; }
        }
        /// <summary>
        /// Created signalled, so the WaitOne in ConvertToImages passes straight through unless the
        /// event is reset.
        /// </summary>
        ManualResetEvent resetEvent = new ManualResetEvent(true);
        /// <summary>
        /// Guards CurrentDocument between the render thread and Clear/DeleteRowPdf, which dispose
        /// it. Render and Dispose must never overlap.
        /// </summary>
        private readonly object documentLock = new object();

        private CancellationTokenSource tokenSource;

        public string FilePath { get; set; }

        public PdfiumViewer.PdfDocument CurrentDocument;

        private string selectedPages;

        public string SelectedPages
        {
            get { return selectedPages; }
            set
            {
                selectedPages = value;
                OnPropertyChanged("SelectedPages");
            }
        }

        private string fixPointPages;

        public string FixPointPages
        {
            get { return fixPointPages; }
            set
            {
                fixPointPages = value;
                OnPropertyChanged("FixPointPages");
            }
        }

        private bool isPointSplit;

        public bool IsPointSplit
        {
            get { return isPointSplit; }
            set
            {
                isPointSplit = value;
                OnPropertyChanged("IsPointSplit");
            }
        }

        private bool isPageSplit;

        public bool IsPageSplit
        {
            get { return isPageSplit; }
            set
            {
                isPageSplit = value;
                OnPropertyChanged("IsPageSplit");
            }
        }


        public SplitPdfViewModel()
        {
            SplitPdfCommand = new RelayCommand(SplitPdf, false);
            RightKeyCmd = new RelayCommand(RightKeyMethod);
        }

        /// <summary>
        /// 右键菜单添加文件
        /// </summary>
        public RelayCommand RightKeyCmd { get; private set; }

        private async void RightKeyMethod()
        {
            var fileNames = TakeAssociatePdfs();
            // Only the first file is used.
            if (fileNames.Length > 0)
            {
                Clear();
                FilePath = fileNames.First();
                if (await GetFileDetailsInfo(new string[] { FilePath }))
                {
                    await ConvertToImages(FilePath);
                }
            }
        }

        /// <summary>
        /// 清空文件与页面
        /// </summary>
        public void Clear()
        {
            PdfFileDetails.Clear();
            PdfPageInfos.Clear();
            // Cancel before taking the lock. The render loop checks the token inside the same
            // lock, so after this point it never renders from the disposed document.
            tokenSource?.Cancel();
            lock (documentLock)
            {
                CurrentDocument?.Dispose();
            }
            IsEnableStart = false;
        }

        /// <summary>
        /// 启动文件拖动进入
        /// </summary>
        /// <param name="e"></param>
        public override void DragEnter(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;//当拖来的是文件则允许放置
            }
            else
                e.Effects = DragDropEffects.None;
        }
        /// <summary>
        /// 开启文件拖放
        /// </summary>
        /// <param name="e"></param>
        public override async void Drop(DragEventArgs e)
        {
            // Only .pdf files pass, compared case-insensitively through ToLower.
            var fileNames = (e.Data.GetData(DataFormats.FileDrop) as string[]).
                Where(x => Path.GetExtension(x).ToLower() == ".pdf").ToArray();
            if (fileNames.Count() > 0)
            {
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF拆分-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用PDF拆分功能");
                Clear();
                FilePath = fileNames.First();
                await GetFileDetailsInfo(new string[] { fileNames.First() });
                await ConvertToImages(fileNames.First());
            }
        }

        public Task ConvertToImages(string fileName)
        {
            // Each conversion gets its own token source. The previous one was already cancelled by
            // Clear.
            tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            return Task.Run(() =>
            {
                resetEvent.WaitOne();
                // Loading runs outside the lock. The token check afterwards disposes a document
                // that was cancelled during the load instead of publishing it.
                var doc = PdfiumViewer.PdfDocument.Load(fileName);
                lock (documentLock)
                {
                    if (token.IsCancellationRequested)
                    {
                        doc.Dispose();
                        return;
                    }
                    CurrentDocument = doc;
                }
                int dpi = 96;
                for (int i = 0; i < doc.PageCount; i++)
                {
                    System.Drawing.Image rendered;
                    lock (documentLock)
                    {
                        if (token.IsCancellationRequested)
                        {
                            // Stops rendering further pages. Disposing the document is left to
                            // whoever cancelled.
                            break;
                        }
                        rendered = doc.Render(i, dpi, dpi, PdfiumViewer.PdfRenderFlags.CorrectFromDpi);
                    }
                    // Dispatcher.Invoke is synchronous, so ToBitmapImage runs before the image is
                    // disposed. If Application.Current is null, the page is skipped.
                    using (System.Drawing.Image image = rendered)
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            PdfPageInfos.Add(new Models.PdfPageInfo
                            {
                                PageIndex = i + 1,
                                PageImage = image.ToBitmapImage(),
                            });
                        });
                    }
                }
            }, token);

        }

        /// <summary>
        /// 清除文件删除
        /// </summary>
        /// <param name="pdfFileDetail"></param>
        public override void DeleteRowPdf(PdfFileDetail pdfFileDetail)
        {
            PdfFileDetails.Remove(pdfFileDetail);
            PdfPageInfos.Clear();
            this.tokenSource.Cancel();
            lock (documentLock)
            {
                CurrentDocument?.Dispose();
            }
        }
        /// <summary>
        /// 加载pdf文件
        /// </summary>
        public override async void LoadPdf()
        {
            var openFileDialog = new OpenFileDialog()
            {
                Filter = "(*.pdf)|*.pdf",
            };
            if (openFileDialog.ShowDialog().Value)
            {
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF拆分-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用PDF拆分功能");
                Clear();

                if (await GetFileDetailsInfo(new string[] { openFileDialog.FileName }))
                {
                    // FilePath is set only when the file details loaded.
                    FilePath = openFileDialog.FileName;
                    await ConvertToImages(openFileDialog.FileName);
                }
            }
        }
        public RelayCommand SplitPdfCommand { get; private set; }
        private async void SplitPdf()
        {
            // Split requests are ignored while loading is shown.
            if (LoadVisibility == Visibility.Visible)
            {
                return;
            }

            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF拆分-拆分");
            if (SettingService.Instance.IsVip)
            {
                // Only the first checked file is split.
                var pdfs = PdfFileDetails.Where(x => x.IsChecked).ToList();
                if (pdfs.Count > 0)
                {
                    IsEnableStart = false;
                    var pdf = pdfs.First();
                    pdf.Progress = 0;
                    bool result = false;
                    if (IsPointSplit)
                    {
                        await Task.Run(() =>
                        {
                            try
                            {
                                // FixPointPages lists end pages. "3,7" on a 10-page file gives 1-3
                                // and 4-10, because the last part always runs to TotalPages. When
                                // the text is blank, result stays false and nothing is written.
                                if (!string.IsNullOrWhiteSpace(FixPointPages))
                                {
                                    int startPage = 1;
                                    var pages = FixPointPages.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    int index = 1;
                                    // A single value N becomes "N,TotalPages", e.g. "3" on 10
                                    // pages gives 1-3 and 4-10. N >= TotalPages gives one part,
                                    // 1-TotalPages.
                                    if (pages.Count() == 1)
                                    {
                                        if (int.TryParse(pages[0], out int param))
                                        {
                                            if (param < pdf.TotalPages)
                                            {
                                                pages = string.Format("{0},{1}", param, pdf.TotalPages).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            }
                                            else
                                            {
                                                pages = pdf.TotalPages.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            }
                                        }
                                    }
                                    foreach (var page in pages)
                                    {
                                        if (int.TryParse(page, out var endpage))
                                        {
                                            // The output name is "{FileName}_{startPage}
                                            // {extension}", so parts are told apart by their first
                                            // page.
                                            var newPath = Path.Combine(OutPath, string.Format("{0}_{1} {2}", pdf.FileName, startPage, Path.GetExtension(pdf.FilePath)));
                                            PdfExtractorUtility.ExtractPages(pdf.FilePath, newPath, startPage, page == pages.Last() || endpage > pdf.TotalPages ? pdf.TotalPages : endpage);
                                            startPage = endpage + 1;
                                            // Percent of entries done, e.g. the 2nd of 4 gives 50.
                                            pdf.Progress = (int)((double)index / pages.Count() * 100);
                                            index++;
                                        }

                                    }
                                    result = true;
                                }
                            }
                            catch (Exception)
                            {
                                result = false;
                            }
                        });

                    }
                    else if (IsPageSplit)
                    {
                        await Task.Run(() =>
                        {
                            try
                            {
                                if (!string.IsNullOrWhiteSpace(SelectedPages))
                                {
                                    // e.g. "2,5-8" extracts page 2 and pages 5-8 into separate
                                    // files. Numbers above TotalPages are clamped to it.
                                    var splitPage = SelectedPages.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    int index = 1;
                                    foreach (var page in splitPage)
                                    {
                                        var pageNumbers = page.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                                        string outPath = Path.Combine(OutPath, pdf.FileName + "_" + page + " " + Path.GetExtension(pdf.FilePath));
                                        if (pageNumbers.Count() == 1)
                                        {
                                            if (int.TryParse(pageNumbers[0], out int param))
                                            {
                                                PdfExtractorUtility.ExtractPages(pdf.FilePath, outPath, param > pdf.TotalPages ? pdf.TotalPages : param, param > pdf.TotalPages ? pdf.TotalPages : param);

                                            }
                                        }
                                        else if (pageNumbers.Count() == 2)
                                        {
                                            // A range needs start < end. "5-5" or "8-5" writes
                                            // nothing but still counts toward progress.
                                            if (int.TryParse(pageNumbers[0], out int param1) && int.TryParse(pageNumbers[1], out int param2) && param1 < param2)
                                            {
                                                PdfExtractorUtility.ExtractPages(pdf.FilePath, outPath, param1 > pdf.TotalPages ? pdf.TotalPages : param1, param2 > pdf.TotalPages ? pdf.TotalPages : param2);
                                            }
                                        }
                                        pdf.Progress = (int)((double)index / splitPage.Count() * 100);
                                        index++;
                                    }
                                    result = true;
                                }
                            }
                            catch (Exception)
                            {
                                result = false;
                            }
                        });
                    }
                    else
                    {
                        // With neither option set, the whole file goes to SplitPDFByPage.
                        result = await PdfExtractorUtility.SplitPDFByPage(pdf.FilePath, OutPath, pdf);
                    }
                    if (result)
                    {
                        // Opens the output folder through the shell.
                        Process.Start(OutPath);
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF拆分-拆分");
                    }
                    // The start button is re-enabled whether or not the split succeeded.
                    IsEnableStart = true;
                }
            }
            else
            {
                // Non-VIP users get the purchase view and no split runs.
                UserAccountHelper.DefaultAccount.ShowPurchaseView();
            }
        }

    }
}
