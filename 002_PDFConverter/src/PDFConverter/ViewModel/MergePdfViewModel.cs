using GalaSoft.MvvmLight.Command;
using iTextSharp.text;
using Microsoft.Win32;
using PDFConverter.Helper;
using PDFConverter.Models;
using PDFConverter.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PDFConverter.ViewModel
{
    public class MergePdfViewModel : PdfBaseModel
    {
        /// <summary>
        /// 选中的页
        /// </summary>
        private string selectedPages;

        /// <summary>
        /// 按照第一个文件页面大小
        /// </summary>
        private bool isFirstPageSize;

        /// <summary>
        /// 页面大小为A4
        /// </summary>
        private bool isA4PageSize;

        /// <summary>
        /// 多个合并成一个
        /// </summary>
        private bool isMultipleIntoOne = true;

        /// <summary>
        /// 多页合并成一页
        /// </summary>
        private bool isMultiplePagesIntoPage;

        public string SelectedPages
        {
            get
            {
                return selectedPages;
            }
            set
            {
                selectedPages = value;
                OnPropertyChanged(nameof(SelectedPages));
            }
        }
        public bool IsFirstPageSize
        {
            get
            {
                return isFirstPageSize;
            }
            set
            {
                isFirstPageSize = value;
                OnPropertyChanged(nameof(IsFirstPageSize));
            }
        }
        public bool IsA4PageSize
        {
            get
            {
                return isA4PageSize;
            }
            set
            {
                isA4PageSize = value;
                OnPropertyChanged(nameof(IsA4PageSize));
            }
        }
        public bool IsMultipleIntoOne
        {
            get
            {
                return isMultipleIntoOne;
            }
            set
            {
                isMultipleIntoOne = value;
                OnPropertyChanged(nameof(IsMultipleIntoOne));
            }
        }
        public bool IsMultiplePagesIntoPage
        {
            get
            {
                return isMultiplePagesIntoPage;
            }
            set
            {
                isMultiplePagesIntoPage = value;
                OnPropertyChanged(nameof(IsMultiplePagesIntoPage));
            }
        }

        public RelayCommand MergePdfCommand { get; private set; }
        public RelayCommand<DataGridRow> MoveUpCommand { get; private set; }
        public RelayCommand<DataGridRow> MoveDownCommand { get; private set; }
        public MergePdfViewModel()
        {
            MergePdfCommand = new RelayCommand(MergePdf, false);
            MoveUpCommand = new RelayCommand<DataGridRow>(MoveUp, false);
            MoveDownCommand = new RelayCommand<DataGridRow>(MoveDown, false);
            RightKeyCmd = new RelayCommand(RightKeyMethod);
        }

        /// <summary>
        /// 右键菜单添加文件
        /// </summary>
        public RelayCommand RightKeyCmd { get; private set; }

        private async void RightKeyMethod()
        {
            var fileNames = TakeAssociatePdfs();
            if (fileNames.Length > 0)
            {
                await GetFileDetailsInfo(fileNames);
            }
        }

        public override async void LoadPdf()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "(*.pdf)|*.pdf";
            if (dialog.ShowDialog() == true)
            {
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF合并-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用PDF合并功能");
                await GetFileDetailsInfo(dialog.FileNames);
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
            // Only existing files with a .pdf extension, in any case, are kept. Folders are
            // ignored.
            string[] strs = ((string[])e.Data.GetData(DataFormats.FileDrop)).Where(x => File.Exists(x) && Path.GetExtension(x).ToLower() == ".pdf").ToArray();
            if (strs.Count() > 0)
            {
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF合并-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用PDF合并功能");
                await GetFileDetailsInfo(strs);
            }
        }
        public override void DeleteRowPdf(PdfFileDetail pdfFileDetail)
        {
            PdfFileDetails.Remove(pdfFileDetail);
        }

        /// <summary>
        /// PDF上移
        /// </summary>
        /// <param name="dataGridRow"></param>
        private void MoveUp(DataGridRow dataGridRow)
        {
            // A null row is ignored. Remove-then-insert swaps the row with its neighbour, and list
            // order is the merge order.
            if (dataGridRow != null)
            {
                int rowIndex = dataGridRow.GetIndex();
                if (rowIndex == 0)
                {
                    return;
                }
                PdfFileDetail pdfFileDetail = PdfFileDetails[rowIndex];
                PdfFileDetails.RemoveAt(rowIndex);
                PdfFileDetails.Insert(rowIndex - 1, pdfFileDetail);
            }
        }
        /// <summary>
        /// PDF下移
        /// </summary>
        /// <param name="dataGridRow"></param>
        private void MoveDown(DataGridRow dataGridRow)
        {
            if (dataGridRow != null)
            {
                int rowIndex = dataGridRow.GetIndex();
                if (rowIndex == PdfFileDetails.Count - 1)
                {
                    return;
                }
                PdfFileDetail pdfFileDetail = PdfFileDetails[rowIndex];
                PdfFileDetails.RemoveAt(rowIndex);
                PdfFileDetails.Insert(rowIndex + 1, pdfFileDetail);
            }
        }

        /// <summary>
        /// 打开成功弹窗
        /// </summary>
        private void OpenSuccessInfoWindow()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF合并-合并成功");
            SuccessInfoWindow successInfoWindow = new SuccessInfoWindow();
            successInfoWindow.StartCloseTimer();
            successInfoWindow.Owner = Application.Current.MainWindow;
            successInfoWindow.ShowDialog();
        }
        private async void MergePdf()
        {
            // Does nothing while files are still loading.
            if (LoadVisibility == Visibility.Visible)
            {
                return;
            }
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF合并-合并");
            if (SettingService.Instance.IsVip)
            {
                // Only checked rows take part, in list order.
                List<PdfFileDetail> pdfFiles = PdfFileDetails.Where(x => x.IsChecked).ToList();
                if (IsMultipleIntoOne)
                {
                    if (pdfFiles.Count < 2)
                    {
                        PromptInfoWindow promptInfoWindow = new PromptInfoWindow(System.Windows.Application.Current.Resources["LeastTwoFiles"].ToString());
                        promptInfoWindow.Owner = Application.Current.MainWindow;
                        promptInfoWindow.ShowDialog();
                    }
                    else
                    {
                        // Start stays disabled during the merge. It is re-enabled further down
                        // whatever the result.
                        IsEnableStart = false;
                        pdfFiles.ForEach(x => x.Progress = 0);
                        // A4 wins over first-page size. If neither is selected, the size stays
                        // null and pages keep their own sizes.
                        Rectangle rectangle = null;
                        //表示页面大小为A4
                        if (IsA4PageSize)
                        {
                            rectangle = PageSize.A4;
                        }
                        //按照第一个文件页面大小
                        else if (IsFirstPageSize)
                        {
                            // Opens the first checked file on this thread to read its page size.
                            rectangle = PdfExtractorUtility.GetPdfRectangle(pdfFiles.First().FilePath);
                        }
                        // The name is the "Merged" resource plus a timestamp to the second, in
                        // OutPath.
                        string mergedPath = Path.Combine(OutPath, string.Format("{0}_{1}.pdf", System.Windows.Application.Current.Resources["Merged"], DateTime.Now.ToString("yyyyMMdd HHmmss")));
                        if (await PdfExtractorUtility.MergePDFFilesToMultiple(pdfFiles, mergedPath, rectangle))
                        {
                            OpenSuccessInfoWindow();
                            // "/select," opens Explorer with the merged file highlighted.
                            Process.Start("Explorer.exe", "/select," + mergedPath);
                        }
                    }
                }
                //多页合并为一页
                else if (IsMultiplePagesIntoPage)
                {
                    // Empty input means one page per sheet. A number below 1 makes each file's
                    // merge return false.
                    if (string.IsNullOrWhiteSpace(SelectedPages))
                    {
                        SelectedPages = "1";
                    }
                    IsEnableStart = false;
                    pdfFiles.ForEach(x => x.Progress = 0);
                    foreach (var pdf in pdfFiles)
                    {
                        // Each file gets its own output: the "Merged" resource, an underscore and
                        // the source file name.
                        string mergedPath = Path.Combine(OutPath, string.Format("{0}_{1}", System.Windows.Application.Current.Resources["Merged"], Path.GetFileName(pdf.FilePath)));
                        //选中的页
                        if (Int32.TryParse(SelectedPages, out int selectedPage))
                        {
                            if (await PdfExtractorUtility.MergePDFMultiplePagesToSingle(pdf, mergedPath, selectedPage))
                            {
                                // The success window and the folder are opened once per file that
                                // succeeds.
                                OpenSuccessInfoWindow();
                                Process.Start(OutPath);
                            }
                        }
                    }
                }
                IsEnableStart = true;
            }
            else
            {
                // Without VIP, only the purchase view is shown and nothing is merged.
                EasyPay.UserAccountHelper.DefaultAccount.ShowPurchaseView();
            }
        }
    }
}
