using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PDFConverter.Enums;
using PDFConverter.Extension;
using PDFConverter.Models;
using PDFConverter.ViewModel;

namespace PDFConverter.Views
{
    public partial class PdfPageSelectionWindow : HandyControl.Controls.BlurWindow
    {
        public PdfPageSelectionViewModel ViewModel;

        /// <summary>
        /// Same role as in the export control: false only between typed input and the parse of that
        /// text.
        /// </summary>
        private bool IsMouseDownSelection = true;

        public PdfPageSelectionWindow(ConvertTaskModel convertTask)
        {
            InitializeComponent();
            ViewModel = new PdfPageSelectionViewModel(ref convertTask);
            DataContext = ViewModel;
            // These conversion types show the page-picking panel. Every other type shows the split
            // panel.
            switch (convertTask.ConvertType)
            {
                case ConvertType.Image2PDF:
                case ConvertType.HTML2PDF:
                case ConvertType.WebsiteScreenshot:
                case ConvertType.PDF2Image:
                    SelectPageWP.Visibility = Visibility.Visible;
                    PDFSplitWP.Visibility = Visibility.Collapsed;
                    break;
                default:
                    PDFSplitWP.Visibility = Visibility.Visible;
                    SelectPageWP.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void LstPdfImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsMouseDownSelection)
            {
                UpdateTxtPageIndexText();
            }
        }

        private void UpdateTxtPageIndexText()
        {
            // Does nothing until the view model has loaded the pages.
            if (ViewModel.IsLoaded)
            {
                // Reads the checked flags rather than the list's selected items. Sorted so
                // QueueString can join runs: pages 4,1,2 give "1-2,4".
                var listIndex = ViewModel.PdfPageInfos.Where(x => x.IsChecked).OrderBy(x => x.PageIndex).Select(y => y.PageIndex).ToList();
                if (listIndex.Count > 0)
                {
                    TxtPageIndex.Text = QueueString(string.Join(",", listIndex));
                    TxtPageIndex.SelectionStart = TxtPageIndex.Text.Length;
                    ViewModel.PdfPageSelectIndex = listIndex;
                }
                else
                {
                    TxtPageIndex.Text = string.Empty;
                }
                var selectedPages = ViewModel.PdfPageInfos.Where(e => e.IsChecked);
                SelectNumberOfPagesTB.Text = $@"已选择{selectedPages.Count()}张页面";
            }
        }

        private void TxtPointPageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The point-split box takes digits and commas only, with no ranges, and leaves the
            // flag unchanged.
            Regex regex = new Regex("[^0-9,]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Uc_TbxContent_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Set before the text changes, so the TextChanged raised by this input gets parsed.
            // Input with any character besides digits, comma or hyphen is rejected whole.
            IsMouseDownSelection = false;
            Regex regex = new Regex("[^0-9,-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Uc_TbxContent_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Back and Delete raise no PreviewTextInput, so the flag is set here and the text is
            // parsed on key up. The TextChanged handler never reads its event args.
            if (e.Key == System.Windows.Input.Key.Back || e.Key == System.Windows.Input.Key.Delete)
            {
                IsMouseDownSelection = false;
                System.Windows.Controls.TextBox textb = sender as System.Windows.Controls.TextBox;
                Uc_TbxContent_TextChanged(textb, null);
            }
        }

        private void Uc_TbxContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Parsed only in page-split mode and only for typed text. Every page is unchecked
            // first, then the view model checks the pages the text names.
            if (ViewModel.IsPageSplit && !IsMouseDownSelection)
            {
                if (LstPdfImage.Items.Count <= 0) return;
                foreach (var item in LstPdfImage.Items)
                {
                    (item as PdfPageInfo).IsChecked = false;
                }
                System.Windows.Controls.TextBox textb = sender as System.Windows.Controls.TextBox;
                ViewModel.ParseStringSettingCheck(textb.Text);
                IsMouseDownSelection = true;
            }
        }
        private void LstPdfImage_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModel.CurrentDocument != null)
            {
                // Failures are dropped and no preview is shown.
                try
                {
                    // sender is the double-clicked ListBoxItem. PageIndex is 1-based.
                    var imageInfo = (sender as ListBoxItem).DataContext as PdfPageInfo;
                    var pdfDocument = ViewModel.CurrentDocument;
                    var page = pdfDocument.Pages[imageInfo.PageIndex - 1];
                    // The bitmap size is the page size in points, truncated to whole pixels.
                    using (var img = new PDFiumSharp.PDFiumBitmap((int)page.Width, (int)page.Height, true))
                    {
                        page.Render(img);
                        using (var stream = img.AsBmpStream())
                        {
                            using (System.Drawing.Image imageSource = System.Drawing.Image.FromStream(stream))
                            {
                                if (imageSource != null)
                                {
                                    PicturePreviewWindow picturePreviewWindow = new PicturePreviewWindow(imageSource.ToOriginalBitmapImage())
                                    {
                                        Owner = Application.Current.MainWindow,
                                        Width = Application.Current.MainWindow.Width,
                                        Height = Application.Current.MainWindow.Height,
                                    };
                                    picturePreviewWindow.ShowDialog();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }          

            }
        }

        /// <summary>
        /// Same rules as the export control's QueueString: a non-empty list of ascending integers,
        /// so "1,2,3,5" gives "1-3,5". An empty or non-numeric entry throws.
        /// </summary>
        public static string QueueString(string input)
        {
            ArrayList reList = new ArrayList();
            //分割字符串
            string[] strSplit = input.Split(new char[] { ' ', ',', '，' });
            //定义默认数组边界值
            int intStart, intEnd;
            int intNext = 1;
            intStart = intEnd = int.Parse(strSplit[0]);
            foreach (string s in strSplit)
            {
                intNext = int.Parse(s);
                if (intNext - intEnd > 1)
                {
                    if (intStart == intEnd)
                    {
                        reList.Add(intStart);
                    }
                    else
                    {
                        reList.Add(intStart + "-" + intEnd);
                    }
                    intEnd = intStart = intNext;
                }
                else
                {
                    intEnd = intNext;
                }
            }
            if (intStart == intEnd)
            {
                reList.Add(intStart);
            }
            else if (intNext == intStart || intNext == intEnd)
            {
                reList.Add(intStart + "-" + intEnd);
            }
            return string.Join(",", reList.ToArray());
        }

        private void ListBoxItem_Loaded(object sender, RoutedEventArgs e)
        {
            var listItem = sender as ListBoxItem;
            ViewModel.ListBoxItemloadedCommand.Execute(listItem);
        }

        private void ListBoxItem_Unloaded(object sender, RoutedEventArgs e)
        {
            var listItem = sender as ListBoxItem;
            ViewModel.ListBoxItemUnloadedCommand.Execute(listItem);
        }

        private void BlurWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadedCommand.Execute(null);
        }

        private void CbSplitMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is page split and 2 is point split. Any other index clears both.
            ViewModel.IsPageSplit = CbSplitMethod.SelectedIndex == 1;
            ViewModel.IsPointSplit = CbSplitMethod.SelectedIndex == 2;
        }

        private void Determine_Click(object sender, RoutedEventArgs e)
        {
            if (PDFSplitWP.Visibility == Visibility.Visible)
            {
                // Setting DialogResult closes a window shown with ShowDialog, so the chosen pages
                // are copied into Uc_TbxContent first.
                Uc_TbxContent.Text = TxtPageIndex.Text;
            }
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BlurWindow_Closed(object sender, EventArgs e)
        {
            // The document may never have been opened, hence the null check.
            ViewModel.CurrentDocument?.Close();
        }
    }
}
