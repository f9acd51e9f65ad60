using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrawTools;
using MessageBox = System.Windows.MessageBox;
using Microsoft.Win32;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Windows.Media.Effects;
using PDFConverter.Interfaces;
using PDFConverter.Models;
using PDFConverter.Utils;
using System.Windows.Documents;
using EasyPay.Utils;
using ItemsControl = System.Windows.Controls.ItemsControl;
using Point = System.Windows.Point;
using System.Diagnostics;
using NetPowAnalysisUnite;
using PDFConverter.Helper;

namespace PDFConverter.Views.ControlViews
{
    /// <summary>
    /// PdfDocumentControlView.xaml 的交互逻辑
    /// </summary>
    public partial class PdfDocumentControlView : UserControl, IDocumentBaseOperation
    {
        public PdfDocumentControlView Instance => this;
        public PdfDocumentDataModel _dataContext;
        public List<ItemModel> pdfList = new List<ItemModel>();
        public List<ItemModel> pdfThumbList = new List<ItemModel>();

        /// <summary>
        /// 设置当前显示页面的索引
        /// </summary>
        public int currentPageIndex=0;

        //获取文档中页面数量
        public int totalPage;

        /// <summary>
        /// Hosts a PDF preview: a page list with a matching thumbnail list, plus markup that is
        /// flattened into the document on save.
        /// </summary>
        public PdfDocumentControlView(PdfDocumentDataModel pddm)
        {
            InitializeComponent();
            _dataContext = pddm;
            ((PageImageConverter)Resources["PageImageConverter"]).DataModel = pddm;
            this.DataContext = _dataContext;
            // The page count is read once here. Both lists and PdfLabelSave use this count.
            totalPage = _dataContext.CurrentPreviewPdfDocument.PageCount;

            ListBoxInitializationAsync();
        }

        ~PdfDocumentControlView()
        {
            pdfList = null;
            pdfThumbList = null;
        }

        /// <summary>
        /// 初始化listBox
        /// </summary>
        private void ListBoxInitializationAsync()
        {
            // One ItemModel is created per page, and both list boxes share the same list, so a
            // list index equals a page index. CurrentVisualList collects that page's drawn markup
            // for PdfLabelSave.
            for (int i = 0; i < totalPage; i++)
            {
                pdfList.Add(new ItemModel
                {
                    ToolTip =  $"{LanguageHelper.GetValue("PdfDocumentMenuPageToolTip")} : {i + 1}",
                    CurrentPageIndex = i,
                    FormatIndex = i + 1,
                    CurrentVisualList = new List<Visual>(),
                });
            }
            PageListBox.ItemsSource = pdfList;
            PageThumbListBox.ItemsSource = pdfList;
        }

        /// <summary>
        /// 触发ListBox里面的ScrollViewer的滚动事件
        /// </summary>
        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A new MouseWheel event is built from the preview event and raised on the list box,
            // so it bubbles up from there.
            var arg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            arg.RoutedEvent = MouseWheelEvent;
            arg.Source = sender;
            (sender as ListBox).RaiseEvent(arg);
        }

        /// <summary>
        /// 根据单击Thumb页面跳转到主页面选择的页
        /// </summary>
        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only realized containers are found. When there is no container for the clicked item,
            // the click is ignored.
            var listBoxItem = PageThumbListBox.ItemContainerGenerator.ContainerFromItem((sender as System.Windows.Controls.Border).DataContext) as ListBoxItem;
            if (listBoxItem != null)
            {
                var model = listBoxItem.Content as ItemModel;
                PageListBox.ScrollIntoView(PageListBox.Items[model.CurrentPageIndex]);
            }
        }

       

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        /// <summary>
        /// 根据PageListBox的滚动Thunbnail中选项的高亮状态
        /// </summary>
        private void PageListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (PageListBox.Items.Count > 0)
            {
                var scrollOwner = TreeHelper.SearchVisualTree<ScrollViewer>(sender as ListBox);
                for (int i = 0; i < PageListBox.Items.Count; i++)
                {
                    var item = PageListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                    if (item != null)
                    {
                        var model = PageListBox.Items[i] as ItemModel;
                        var p = item.TransformToVisual(scrollOwner).Transform(new Point(0, scrollOwner.VerticalOffset));
                        // The first realized page whose zoomed bottom edge is at or below the
                        // current offset counts as visible. Its thumbnail is selected and scrolled
                        // into view.
                        if ((item.ActualHeight *_dataContext.Zoom)+ p.Y >= scrollOwner.VerticalOffset)
                        {
                            PageThumbListBox.SelectedIndex = model.CurrentPageIndex;
                            PageThumbListBox.ScrollIntoView(PageThumbListBox.Items[model.CurrentPageIndex]);
                            return;
                        }
                    }
                }
            }
        }
        #region 接口


        public void ZoomIn()
        {
            // Zoom in has no upper bound. Zoom out stops at 0.1, so 0.3 becomes 0.1, not 0.0.
            _dataContext.Zoom += 0.3;
        }

        public void ZoomOut()
        {
            _dataContext.Zoom = Math.Max(0.1, _dataContext.Zoom - 0.3);

        }

        public void Print(PrintModel printModel)
        {
            using (var doc = _dataContext.CurrentPreviewPdfDocument.CreatePrintDocument())
            {
                // Printing happens only with a named, valid printer. Otherwise the user gets a
                // message.
                if (!string.IsNullOrEmpty(doc.PrinterSettings.PrinterName) && doc.PrinterSettings.IsValid)
                {
                    doc.DocumentName = "PDFPrint";
                    //设置打印范围
                    doc.PrinterSettings.PrintRange = PrintRange.SomePages;
                    // PrintType is compared with localized strings, so callers must pass the same
                    // LanguageHelper values. If no branch matches, SomePages is kept with the
                    // default From/To pages.
                    if (printModel.PrintType == LanguageHelper.GetValue("Print_All"))
                    {
                        doc.PrinterSettings.FromPage = 1;
                        doc.PrinterSettings.ToPage = _dataContext.CurrentPreviewPdfDocument.PageCount;
                    }
                    else if (printModel.PrintType == LanguageHelper.GetValue("PrintSinglePage"))
                    {
                        doc.PrinterSettings.FromPage = printModel.StartPage;
                        doc.PrinterSettings.ToPage = printModel.StartPage;
                    }
                    else if (printModel.PrintType == LanguageHelper.GetValue("PrintCopies"))
                    {
                        doc.PrinterSettings.FromPage = printModel.StartPage;
                        doc.PrinterSettings.ToPage = printModel.EndPage;
                    }
                    doc.PrinterSettings.Copies = printModel.PrintCopies;
                    doc.Print();
                }
                else
                {
                    MessageBox.Show("Not connected to printer！Please try again");
                }
            }
        }

        public bool SaveAs()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // The default name is a timestamp plus a GUID, so suggested names do not repeat.
            dlg.FileName = $"{DateTime.Now:yyyyMMddHHmmss}-{Guid.NewGuid():d}.pdf"; // Default file name
            dlg.DefaultExt = ".pdf"; // Default file extension
            dlg.Filter = "PDF(*.pdf)|*.pdf"; // Filter files by extension
            string desktopLocation = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            dlg.InitialDirectory = desktopLocation;
            // Show save file dialog box
            bool? result = dlg.ShowDialog();
            // Process save file dialog box results
            if (result == true)
            {
                // Markup is flattened into CurrentPdfDocument first. The preview is then reloaded
                // from the written file.
                PdfLabelSave();
                //保存到path路径下面
                _dataContext.CurrentPdfDocument.Save(dlg.FileName);
                _dataContext.UpgradeCurrentPreviewPdfDocument(dlg.FileName);
                return true;
            }
            return false;
        }

        public void Save()
        {
            PdfLabelSave();
            _dataContext.CurrentPdfDocument.Save(_dataContext.OriginalFilePath);
            _dataContext.UpgradeCurrentPreviewPdfDocument(_dataContext.OriginalFilePath);
        }

        /// <summary>
        /// 保存当前页面的标签信息
        /// </summary>
        private void PdfLabelSave()
        {
            //获取所有页面
            for (int index = 0; index < totalPage; index++)
            {
                //获取每页数据 
                PdfPage page = _dataContext.CurrentPdfDocument.Pages[index];
                // 获取页面标签
                var pdfTagList = (PageListBox.Items[index] as ItemModel).CurrentVisualList;
                // Non-annotation drawings are rendered to a PNG at the page's presentation size
                // and the current DPI, then stamped at the page origin. Annotation tools become
                // PDF text notes.
                XGraphics xg = XGraphics.FromPdfPage(page);
                //获取标记图层
                var rectOriginal = ToBitmap(Convert.ToInt32(page.Width.Presentation), Convert.ToInt32(page.Height.Presentation), GetDpiHelper.GetCurrentDpi(), pdfTagList);
                //保存当前页面的标签信息
                if (rectOriginal != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(rectOriginal);
                        encoder.Save(ms);
                        PdfPageDrawImage(xg, ms);
                        xg.Dispose();
                    }
                }
                xg.Dispose();

                //更新注释
                var outPutAnnotationList = pdfTagList.OfType<DrawGeometryBase>().Where(p => p.DrawingToolType == DrawToolType.Annotation).ToList();
                // A page's existing annotations are replaced only when it has at least one
                // annotation tool. Pages without one keep theirs.
                if (outPutAnnotationList.Count > 0)
                {
                    //清除当前页面的注释
                    _dataContext.CurrentPdfDocument.Pages[index].Annotations.Clear();
                    for (int i = 0; i < outPutAnnotationList.Count; i++)
                    {
                        var item = outPutAnnotationList[i] as AnnotationDrawTool;
                        PdfTextAnnotation pta = new PdfTextAnnotation();
                        pta.Title = $"This is this {i + 1} Annotation";
                        pta.Contents = item.annText;
                        pta.Icon = PdfTextAnnotationIcon.Note;
                        // PDF Y grows upward while WPF Y grows downward, so Y is flipped. For a
                        // page height of 842 and a start Y of 100, the 30-point note spans 712 to
                        // 742, with its top edge at the clicked point.
                        pta.Rectangle = new PdfRectangle(new XRect(new XPoint(item.startPoint.X, page.Height.Point - item.startPoint.Y - 30), new XSize(30, 30)));
                        _dataContext.CurrentPdfDocument.Pages[index].Annotations.Add(pta);
                    }
                }
            }
        }

        private BitmapFrame ToBitmap(int pixelWidth, int pixelHeight, Dpi dpi, List<Visual> visList = null)
        {
            // A null result means the page has no visuals, and then no image is stamped.
            DrawingVisual drawingVisual = GetDrawingVisual(visList);
            if (drawingVisual == null)
                return null;

            // Pbgra32 keeps alpha, so the page content shows through undrawn areas.
            RenderTargetBitmap rtb = new RenderTargetBitmap(pixelWidth, pixelHeight, dpi.HorizontalDpi, dpi.VerticalDpi, PixelFormats.Pbgra32);
            rtb.Render(drawingVisual);
            return BitmapFrame.Create(rtb);
        }

        private DrawingVisual GetDrawingVisual(List<Visual> visList = null)
        {
            if (visList.Count == 0) return null;
            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();                              //dc 是 DrawingContext， 我们使用它来绘画画面  
            // Annotations are skipped here because they are written as PDF annotations, not
            // pixels.
            foreach (var item in visList.OfType<DrawGeometryBase>().Where(q => q.DrawingToolType != DrawToolType.Annotation))
            {
                dc.DrawDrawing(item.Drawing);
            }
            dc.Close();
            return dv;
        }
        private void PdfPageDrawImage(XGraphics page, Stream imgStream)
        {
            using (XImage img = XImage.FromStream(imgStream))
            {
                page.DrawImage(img, 0, 0);
                _dataContext.UpgradeCurrentPreviewPdfDocument();
                page.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Returns -1 only at page 0. For example, 1 gives 0 and 5 gives 4.
        /// </summary>
        public int GetPreviousPageIndex(int currentPageIndex)
        {
            var oneUnit = 1;//跳转1页
            if (Math.Max(0, currentPageIndex - oneUnit) == 0 && currentPageIndex == 0)
                return -1;
            return Math.Max(0, currentPageIndex - oneUnit);
        }

        public int GetNextPageIndex(int currentPageIndex, int totalPages)
        {
            var oneUnit = 1;//跳转1页
            // Returns -1 once the next index would reach totalPages. For example, with 10 pages, 8
            // gives 9 and 9 gives -1.
            if (currentPageIndex + oneUnit >= totalPages)
                return -1;
            return currentPageIndex + oneUnit;
        }
    }

}
