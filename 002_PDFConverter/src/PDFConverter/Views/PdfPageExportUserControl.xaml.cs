using PDFConverter.Extension;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PDFConverter.Views
{
    /// <summary>
    /// Interaction logic for PdfPageExportUserControl.xaml
    /// </summary>
    public partial class PdfPageExportUserControl : UserControl
    {
        /// <summary>
        /// True while the list drives the page text. Typing or Back/Delete sets it false so that
        /// the next text change is parsed into page checks. The parse then sets it back to true.
        /// This keeps a text-driven change from rewriting the text while it is being typed.
        /// </summary>
        bool IsMouseDownSelection = true;
        public PdfPageExportUserControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Rewrites the text only for changes that came from the list itself.
        /// </summary>
        private void LstPdfImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsMouseDownSelection)
            {
                UpdateTxtPageIndexText();
            }
        }
        /// <summary>
        /// 更新页码文本
        /// </summary>
        private void UpdateTxtPageIndexText()
        {
            if (LstPdfImage.SelectedItems.Count > 0)
            {
                // Sorted first because QueueString only joins ascending runs: selecting pages
                // 5,1,2,3 gives "1-3,5".
                var selectPageIndex = LstPdfImage.SelectedItems.Cast<Models.PdfPageInfo>().OrderBy(x => x.PageIndex).Select(y => y.PageIndex).ToList();
                TxtPageIndex.Text = QueueString(string.Join(",", selectPageIndex));
                // Keeps the caret at the end of the rewritten text.
                TxtPageIndex.SelectionStart = TxtPageIndex.Text.Length;
                App.Locator.PDFPageExport.PdfPageSelectIndex = selectPageIndex;
            }
            else
            {
                TxtPageIndex.Text = string.Empty;
                // No selection is stored as null, not as an empty list.
                App.Locator.PDFPageExport.PdfPageSelectIndex = null;
            }
        }
        /// <summary>
        /// 连续数字转范围数字
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string QueueString(string input)
        {
            // Input must be a non-empty list of integers in ascending order, separated by spaces,
            // commas or full-width commas. An empty or non-numeric entry makes int.Parse throw.
            // Adjacent or repeated numbers join a run: "1,2,3,5,7,8" gives "1-3,5,7-8".
            System.Collections.ArrayList arr = new System.Collections.ArrayList();
            string[] result = input.Split(new[] { ' ', ',', '，' });
            int start, now;
            int next = 1;
            now = start = int.Parse(result[0]);
            foreach (string s in result)
            {
                next = int.Parse(s);
                // A gap of more than one closes the current run. A run of a single page is written
                // as a bare number.
                if ((next - now) > 1)
                {
                    if (start == now)
                    {
                        arr.Add(start);
                    }
                    else
                    {
                        arr.Add($"{start}-{now}");
                    }
                    now = start = next;
                }
                else
                {
                    now = next;
                }
            }
            // The last run is never closed inside the loop, so it is written here.
            if (start == now)
            {
                arr.Add(start);
            }
            else
            {
                if (next == start || next == now)
                {
                    arr.Add($"{start}-{now}");
                }
            }
            return string.Join(",", arr.ToArray());
        }
        private void Uc_TbxContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only typed text is parsed. Text written by UpdateTxtPageIndexText leaves the flag
            // true and is ignored here.
            if (IsMouseDownSelection == false)
            {
                if (LstPdfImage.Items.Count <= 0)
                {
                    return;
                }
                // Every page is unchecked first, so the text alone decides which pages are
                // checked.
                foreach (Models.PdfPageInfo item in LstPdfImage.Items)
                {
                    item.IsChecked = false;
                }
                var txt = sender as TextBox;
                if (!string.IsNullOrWhiteSpace(txt.Text))
                {
                    // Entries are 1-based page numbers or "a-b" ranges. An entry with two hyphens
                    // or non-numbers is skipped. Empty parts are dropped, so "-3" means page 3.
                    foreach (string spltTxt in txt.Text.Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var txtsplt = spltTxt.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                        if (txtsplt.Count() == 1 && int.TryParse(txtsplt[0], out int res) == true)
                        {
                            // A number past the end is clamped to the last page: "99" in a 10-page
                            // document checks page 10. Zero checks nothing.
                            var index = res > LstPdfImage.Items.Count ? LstPdfImage.Items.Count : res;
                            if (index >= 1 && LstPdfImage.Items[index - 1] is Models.PdfPageInfo pdfpageinfo)
                            {
                                pdfpageinfo.IsChecked = true;
                            }
                        }
                        else if (txtsplt.Count() == 2 && int.TryParse(txtsplt[0], out int start) == true
                            && int.TryParse(txtsplt[1], out int end) == true)
                        {
                            // The range stops at the last page. A reversed range such as "5-3"
                            // checks nothing.
                            for (int i = start; i <= end && i <= LstPdfImage.Items.Count; i++)
                            {
                                if (i >= 1 && i <= LstPdfImage.Items.Count)
                                {
                                    if (LstPdfImage.Items[i - 1] is Models.PdfPageInfo pdfpageinfo)
                                    {
                                        pdfpageinfo.IsChecked = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // Stored in list order, not sorted as in UpdateTxtPageIndexText.
                App.Locator.PDFPageExport.PdfPageSelectIndex = LstPdfImage.Items.Cast<Models.PdfPageInfo>().Where(p => p.IsChecked).Select(p => p.PageIndex).ToList();
                IsMouseDownSelection = true;
            }
        }
        /// <summary>
        /// 输入框输入限制
        /// 只允许输入数字(0-9)、-、英文逗号
        /// </summary>
        private void Uc_TbxContent_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Set before the text changes, so the TextChanged raised by this input gets parsed.
            IsMouseDownSelection = false;
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("[^0-9,-]+");
            // Input holding any character other than digits, comma or hyphen is rejected whole.
            e.Handled = re.IsMatch(e.Text);
        }
        private void Uc_TbxContent_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Back and Delete raise no PreviewTextInput, so the TextChanged they cause passes with
            // the flag still true. The text is parsed here on key up instead. The handler never
            // reads its event args, so null is passed.
            if (e.Key == System.Windows.Input.Key.Back || e.Key == System.Windows.Input.Key.Delete)
            {
                IsMouseDownSelection = false;
                var txt = sender as TextBox;
                Uc_TbxContent_TextChanged(txt, null);
            }
        }
        /// <summary>
        /// 查看页面图片  
        /// </summary>
        private void LstPdfImage_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (App.Locator.PDFPageExport.CurrentDocument != null)
            {
                // Any failure to render or show the preview is dropped without a message.
                try
                {
                    // The handler is attached to each ListBoxItem, so sender is the item and its
                    // DataContext is the page.
                    var lstItem = sender as System.Windows.Controls.ListBoxItem;
                    var pdfpageinfo = lstItem.DataContext as Models.PdfPageInfo;
                    // PageIndex is 1-based, while Pages is indexed from 0.
                    var page = App.Locator.PDFPageExport.CurrentDocument.Pages[pdfpageinfo.PageIndex - 1];

                    // The bitmap size is the page size in points, truncated to whole pixels. Saved
                    // at 72 dpi, one point is one pixel.
                    using (var img = new PDFiumSharp.PDFiumBitmap((int)page.Width, (int)page.Height, true))
                    {
                        page.Render(img, PDFiumSharp.Enums.PageOrientations.Normal, PDFiumSharp.Enums.RenderingFlags.None);
                        using (var stream = img.AsBmpStream(72, 72))
                        using (System.Drawing.Image curImg = System.Drawing.Image.FromStream(stream))
                        {
                            if (curImg != null)
                            {
                                PicturePreviewWindow picturePreview = new PicturePreviewWindow(curImg.ToOriginalBitmapImage())
                                {
                                    Owner = Application.Current.MainWindow,
                                    Width = Application.Current.MainWindow.Width,
                                    Height = Application.Current.MainWindow.Height
                                };
                                picturePreview.ShowDialog();
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    return;
                }

            }
        }
        private void ListBoxItem_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var lstItem = sender as ListBoxItem;
            App.Locator.PDFPageExport.ListBoxItemloadedCommand.Execute(lstItem);
        }
        private void ListBoxItem_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var lstItem = sender as ListBoxItem;
            App.Locator.PDFPageExport.ListBoxItemUnloadedCommand.Execute(lstItem);
        }
    }
}
