using PDFConverter.Extension;
using PDFConverter.Models;
using PDFConverter.ViewModel;
using PdfiumViewer;
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PDFConverter.Views
{
    /// <summary>
    /// PdfSplitUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class PdfSplitUserControl : UserControl
    {
        /// <summary>
        /// True while list clicks should write the page text; false while the user is typing, so
        /// the text drives the list selection instead and the two handlers do not feed back into
        /// each other.
        /// </summary>
        bool IsMouseDownSelection = true;

        private SplitPdfViewModel VM => App.Locator.PDFSplit;

        public PdfSplitUserControl()
        {
            InitializeComponent();
        }

        private void CbSplitMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is page split and index 2 is point split; any other index clears both flags.
            VM.IsPageSplit = CbSplitMethod.SelectedIndex == 1;
            VM.IsPointSplit = CbSplitMethod.SelectedIndex == 2;
        }

        private void LstPdfImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsMouseDownSelection)
            {
                if (LstPdfImage.SelectedItems.Count > 0)
                {
                    // Pages are sorted so QueueString can merge runs. For example, selecting 5, 1,
                    // 2 and 3 gives "1-3,5".
                    var splitIndexs = LstPdfImage.SelectedItems.Cast<PdfPageInfo>().OrderBy(x => x.PageIndex).Select(y => y.PageIndex).ToList();
                    TxtPageIndex.Text = PdfSplitUserControl.QueueString(string.Join(",", splitIndexs));
                    TxtPageIndex.SelectionStart = TxtPageIndex.Text.Length;
                }
                else
                {
                    TxtPageIndex.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Collapses a list of numbers into ranges. For example, "1,2,3,5,7,8" becomes "1-3,5,7-8".
        /// Space, comma and full-width comma all separate values. Duplicates and descending values
        /// never count as gaps, so they extend the current run.
        /// </summary>
        public static string QueueString(string input)
        {
            ArrayList result = new ArrayList();
            string[] values = input.Split(new char[] { ' ', ',', '，' }); //get the numbers
            // int.Parse throws on an empty input or an empty entry, such as the one left by two
            // separators in a row.
            int first = int.Parse(values[0]);
            int cur = first;               //starting values
            int last = first;
            foreach (string v in values)
            {
                cur = int.Parse(v);      //Get the next value
                if (cur - last > 1)      //This number isn't in sequence
                {                        //so we end the sequential set with this number
                    if (first == last)
                        result.Add(first);   //Either we add a single value
                    else
                        result.Add($"{first}-{last}"); //Or a range.
                    last = first = cur;         //And reset the state for the next run of values
                }
                else                  //This number is part of the sequential range
                {
                    last = cur;       //so we save it to close the range later
                }
            }
            //Resolve any hanging ranges
            if (first == last)
                result.Add(first);   //If we don't have a closed range, then it is just a single value.
            else if (cur == first || cur == last)
                result.Add($"{first}-{last}");                 //Was our final point part of the range?
            //Turn our array list into a list of strings and return it.
            return String.Join(",", result.ToArray());
        }

        /// <summary>
        /// Rebuilds the list selection from the typed text, but only in page split mode and only
        /// for typed changes. Every selection is cleared first, then the listed pages are
        /// reselected.
        /// </summary>
        private void Uc_TbxContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 获取输入文本
            if (VM.IsPageSplit && !IsMouseDownSelection)
            {
                foreach (var item in LstPdfImage.Items)
                {
                    // Items without a generated container give null and are skipped.
                    var listBoxItem = LstPdfImage.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (listBoxItem != null)
                    {
                        listBoxItem.IsSelected = false;
                    }
                }
                TextBox textBox = (sender as TextBox);
                if (!string.IsNullOrWhiteSpace(textBox.Text))
                {
                    var descriptions = textBox.Text.Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in descriptions)
                    {
                        // Empty parts are dropped, so "-3" or "3-" leaves a single part and
                        // selects page 3 alone.
                        var results = item.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                        if (results.Count() == 1)
                        {
                            if (int.TryParse(results[0], out int s))
                            {
                                // A page past the end clamps to the last page. For example, "99"
                                // on a 10-page file selects page 10.
                                int selectIndex = s > LstPdfImage.Items.Count ? LstPdfImage.Items.Count : s;
                                // Typed pages are 1-based and containers are 0-based.
                                var listBoxItem = LstPdfImage.ItemContainerGenerator.ContainerFromIndex(selectIndex - 1) as ListBoxItem;
                                if (listBoxItem != null)
                                {
                                    listBoxItem.IsSelected = true;
                                }
                            }
                        }
                        else
                        {
                            if (results.Count() == 2 && int.TryParse(results[0], out int s1) && int.TryParse(results[1], out int s2))
                            {
                                // The range stops at the page count. A reversed range such as
                                // "5-3" selects nothing.
                                for (var i = s1; i <= s2 && i <= LstPdfImage.Items.Count; i++)
                                {
                                    if (i <= LstPdfImage.Items.Count)
                                    {
                                        var listBoxItem = LstPdfImage.ItemContainerGenerator.ContainerFromIndex(i - 1) as ListBoxItem;
                                        if (listBoxItem != null)
                                        {
                                            listBoxItem.IsSelected = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Restored so that later clicks on the list update the text again.
                IsMouseDownSelection = true;
            }
        }

        private void TxtPointPageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits and commas may be typed.
            Regex regex = new Regex("[^0-9,]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Uc_TbxContent_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The flag is cleared before the text changes, so TextChanged treats the change as
            // typed.
            IsMouseDownSelection = false;
            Regex regex = new Regex("[^0-9,-]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Uc_TbxContent_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Backspace and Delete raise no PreviewTextInput, so the flag is cleared here and the
            // selection is rebuilt by hand.
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                IsMouseDownSelection = false;
                TextBox textBox = (sender as TextBox);
                Uc_TbxContent_TextChanged(textBox, null);
            }
        }

        private void LstPdfImage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (VM.CurrentDocument != null)
            {
                // The sender is the ListBoxItem, and its DataContext is the page.
                var pdfPageInfo = (sender as ListBoxItem).DataContext as PdfPageInfo;
                try
                {
                    // PageIndex is 1-based. The page is rendered at 96 dpi.
                    var file = VM.CurrentDocument.Render(pdfPageInfo.PageIndex - 1, 96, 96, PdfRenderFlags.CorrectFromDpi);
                    if (file != null)
                    {
                        new PicturePreviewWindow(file.ToOriginalBitmapImage())
                        {
                            Owner = Application.Current.MainWindow,
                            Width = Application.Current.MainWindow.Width,
                            Height = Application.Current.MainWindow.Height,
                        }.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    // Render errors are shown to the user rather than thrown.
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
