using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools.Extension;
using NetPowAnalysis;
using NetPowAnalysis.Utils;
using PDFConverter.Enums;
using PDFConverter.Helper;
using PDFConverter.Models;
using PDFConverter.ViewModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace PDFConverter.LimitToast
{
    /// <summary>
    /// LimitToastControl.xaml 的交互逻辑
    /// </summary>
    public partial class LimitToastControl : UserControl
    {
        public LimitToastControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Helpers that enforce and announce the non-VIP limits: 5 pages or files, or 2M in size.
    /// </summary>
    public class LimitToastHelp
    {
        /// <summary>
        /// 显示限制弹窗
        /// </summary>
        public static async Task<bool> ShowLimitToastAsync(string funcSource, ConvertType converType, bool isShowToast,bool isTransComplet = false)
        {
            //发送大数据
            string action = "限制弹窗-弹起";
            // Later assignments win, so isShowToast takes precedence over isTransComplet. The
            // first label remains only when isTransComplet is true and isShowToast is false.
            if (!isTransComplet)
            {
                action = "完成弹窗-弹起";
            }
            if (isShowToast)
            {
                action = "大小超过2M-弹起";
            }
            NetPowAnalyTool.SendVipRelatedReporty(action, converType.ToString(), funcSource);



            //进入代码块的时候，出现弹窗的时候，可以受到弹窗信息
            string titleText = "升级会员，尊享所有特权";
            // Conversion types not listed here keep the generic upgrade title.
            switch (converType)
            {
                case ConvertType.PDF2Image:
                case ConvertType.PDF2Word:
                case ConvertType.PDF2Excel:
                case ConvertType.PDF2PPT:
                case ConvertType.PDF2TXT:
                    titleText = "非VIP用户仅支持文档前5页(个)的转换，如需完整功能，请升级会员尊享所有功能。";
                    break;
                case ConvertType.Image2PDF:
                case ConvertType.Word2PDF:
                case ConvertType.Excel2PDF:
                case ConvertType.PPT2PDF:
                case ConvertType.TXT2PDF:
                case ConvertType.OFD2PDF:
                    titleText = "非VIP用户仅支持转换5张以内，如需完整功能，请升级会员尊享所有功能。";
                    break;
                case ConvertType.PDFSplit:
                case ConvertType.PDFMerge:
                    titleText = "非VIP用户仅支持文档前5页(个)的转换，如需完整功能，请升级会员尊享所有功能。";
                    break;
                case ConvertType.PDFDeletPage:
                    // For the page-delete and size-limited types, isTransComplet selects the limit
                    // explanation; otherwise the over-2M text is shown.
                    if (isTransComplet)
                    {
                        titleText = "非VIP用户仅支持文档前5页(个)的转换，如需完整功能，请升级会员尊享所有功能。";
                    }
                    else
                    {
                        titleText = "文件超过2M大小限制，如有需要请开通VIP。";
                    }
                    break;
                case ConvertType.PDFAddWatermark:
                    if (isTransComplet)//isTransComplet转换完成之前
                    {
                        titleText = "非VIP用户仅支持<2M的转换，如需完整功能，请开通VIP。";
                    }
                    else
                    {
                        titleText = "文件超过2M大小限制，如有需要请开通VIP。";
                    }
                    break;
                case ConvertType.PDFEncrypt:
                    if (isTransComplet)//isTransComplet转换完成之前
                    {
                        titleText = "非VIP用户仅支持<2M的转换，如需完整功能，请开通VIP。";
                    }
                    else
                    {
                        titleText = "文件超过2M大小限制，如有需要请开通VIP。";
                    }
                    break;
                case ConvertType.PDFDecrypt:
                    if (isTransComplet)//isTransComplet转换完成之前
                    {
                        titleText = "非VIP用户仅支持<2M的转换，如需完整功能，请开通VIP。";
                    }
                    else
                    {
                        titleText = "文件超过2M大小限制，如有需要请开通VIP。";
                    }
                    break;
                case ConvertType.PDFExportPage:
                    if (isTransComplet)//isTransComplet转换完成之前
                    {
                        titleText = "非VIP用户仅支持<2M的转换，如需完整功能，请开通VIP。";
                    }
                    else
                    {
                        titleText = "文件超过2M大小限制，如有需要请开通VIP。";
                    }
                    break;
                case ConvertType.PDFPreview:
                    titleText = "如需完整功能，升级会员，尊享所有特权";
                    break;
            }

            // Shown in the dialog host registered under the "MainWindow" token. The view model is
            // filled before the dialog appears.
            var dialog = Dialog.Show<LimitToastControl>("MainWindow").Initialize<LimitToastViewModel>(v =>
            {
                v.TitleText = titleText;
                v.IsTransComplet = isTransComplet;
                // The completed-state layout needs the taller dialog: 230 against 180.
                v.WindowHeight = isTransComplet ? 230 : 180;
                v.EventActionType = converType.ToString();
                v.FunctionSource = funcSource;
                v.IsShowError = isShowToast;

                string text = "您的文件已处理完成，当前仅支持转前5页(个),开通VIP尊享所有功能";
                // isShowToast switches the body to the size-limit text. The four types below
                // replace it only when neither flag is set.
                if (isShowToast)
                {
                    text = "文件大小限制2M内，如有需要请升级VIP";
                }
                if (converType.ToString() == "PDFAddWatermark" ||
                    converType.ToString() == "PDFDecrypt" ||
                    converType.ToString() == "PDFEncrypt" ||
                    converType.ToString() == "PDFPreview")//这四个功能只限制文本大小
                {
                    if (!isShowToast && !isTransComplet)
                    {
                        if (converType.ToString() == "PDFPreview")
                        {
                            text = "如需保存文件，升级会员，尊享所有特权";
                        }
                        else
                        {
                            text = "您的文件已处理完成,文件大小限制2M内，如有需要请升级VIP";
                        }
                    }
                }
                v.CompTitleText = text;
                isShowToast = v.IsRightNowBuy;
            });
            // Resolves with the dialog's boolean result once it is closed.
            return await dialog.GetResultAsync<bool>();
        }

        /// <summary>
        /// PDF文件切割，导出
        /// </summary>
        /// <param name="orgFilePath"></param>
        /// <param name="isCopy">true为不覆盖原有文件</param>
        public static string PDFSplitAndMerge(string orgFilePath, int pageCount, bool isCopy, bool isSaveSamePlace)
        {
            //获取文件总数
            List<PdfFileDetail> pdfFileDetails = new List<PdfFileDetail>();
            int totalPages = 0;
            try
            {
                // Reads the page count first. Any read failure returns the original path
                // untouched.
                using (var reader = new iTextSharp.text.pdf.PdfReader(orgFilePath))
                {
                    pdfFileDetails.Add(new PdfFileDetail { FilePath = orgFilePath, TotalPages = reader.NumberOfPages });
                    reader.Close();
                    totalPages = reader.NumberOfPages;
                }                
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return orgFilePath;
            }

            // A document already within pageCount is not copied. The original path is returned
            // even when isCopy is true.
            if (totalPages <= pageCount)
            {
                return orgFilePath;
            }

            //得到要处理的PDF文件
            var file = pdfFileDetails.First();
            //生成目标文件夹
            var tempFileName = Path.GetFileName(orgFilePath);
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(orgFilePath);
            var extension = Path.GetExtension(orgFilePath);

            // The new name gets an 8-digit date plus 3 millisecond digits, as in report_ followed
            // by 11 digits .pdf, and is placed beside the original.
            tempFileName = fileNameWithoutExtension + "_" + System.DateTime.Now.ToString("yyyyMMddfff") + extension;

            string orgPath = Path.Combine(Path.GetDirectoryName(orgFilePath), tempFileName);

            // The extracted range is fixed at pages 1 to 5; pageCount only decides whether
            // extraction happens at all.
            var inputRange = "1-5"; // 示例页面范围字符串  
            // 将字符串分割为块  
            var parts = inputRange.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

            int outIndex = 1;
            foreach (var part in parts)
            {
                var rangePart = part.Split(new[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);
                var outPath = orgPath;

                if (rangePart.Count() == 2)
                {
                    int firstSec = 0, secondSec = 0;
                    if (int.TryParse(rangePart[0], out firstSec) && int.TryParse(rangePart[1], out secondSec))
                    {
                        // Only ascending ranges are extracted. Either end past the last page is
                        // cut to TotalPages.
                        if (firstSec < secondSec)
                        {
                            PdfExtractorUtility.ExtractPages(file.FilePath, outPath, firstSec > file.TotalPages ? file.TotalPages : firstSec,
                                 secondSec > file.TotalPages ? file.TotalPages : secondSec);
                        }
                    }
                }
                outIndex++;
            }
            // Without isCopy, the truncated file overwrites the original and the stamped copy is
            // removed. With isCopy, the stamped copy's path is returned.
            if (!isCopy)
            {
                File.Copy(orgPath, orgFilePath, true);
                File.Delete(orgPath);
            }
            else
            {
                return orgPath;
            }
           
            return orgFilePath;
        }

        /// <summary>
        /// 获取非vip用户的pagecount
        /// </summary>
        public static string[] CalculateNoVipPoint(string[] points, string limitPoints)
        {
            // limitPoints must parse as an integer. Numeric entries above it are capped to it, and
            // non-numeric entries are dropped. Example: {"3","8","8"} with "5" gives {"3","5"}.
            List<string> list = new List<string>();

            foreach (var point in points)
            {
                int result;
                if (int.TryParse(point, out result))
                {
                    var tmpPoint = point;
                    if (int.Parse(point) > int.Parse(limitPoints))
                    {
                        tmpPoint = limitPoints;
                    }
                    list.Add(tmpPoint);
                }
            }
            var resultArray = list.ToArray();
            // If no entry was numeric, the input is returned with only duplicates removed.
            if (resultArray.Length == 0)
            {
                return points.Distinct().ToArray();
            }
            return resultArray.Distinct().ToArray();
        }

        /// <summary>
        /// Walks the entries in order and spends a budget of limitPoints pages. An "a-b" entry
        /// costs b-a+1 and any other entry costs 1.
        /// </summary>
        public static string[] SplitePoints(string[] points, int limitPoints)
        {
            List<string> list = new List<string>();
            int num = limitPoints;

            foreach (var point in points)
            {
                var arr = point.Split(new[] { '-' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (arr.Count() == 2 && num != 0)
                {
                    int count = int.Parse(arr.Last()) - int.Parse(arr.First()) + 1;

                    if (count <= num)
                    {
                        var tmp = arr.First() + "-" + arr.Last();
                        num -= count;
                        list.Add(tmp);
                    }
                    else
                    {
                        // A range larger than the remaining budget is cut short. Example:
                        // {"1-3","7-10","12"} with 5 gives {"1-3","7-8"}, and "12" is dropped.
                        var tmp = arr.First() + "-" + ((int.Parse(arr.First()) + num) - 1).ToString();
                        num = 0;
                        list.Add(tmp);
                    }
                }
                else if (num != 0)
                {
                    list.Add(point);
                    num -= 1;
                }

            }

            var resultArray = list.ToArray();
            // An empty result returns the input unchanged. This also covers limitPoints 0.
            if (resultArray.Length == 0)
            {
                return points;
            }
            else
            {
                return resultArray;
            }
        }

        //非vipPdf合并
        public static List<PdfFileDetail> GetPDFMergeList(List<PdfFileDetail> list)
        {
            List<PdfFileDetail> res = new List<PdfFileDetail>();
            foreach (var item in list)
            {
                // Each file is cut to its first 5 pages into a stamped copy. Files with at most 5
                // pages keep their original path.
                var path = PDFSplitAndMerge(item.FilePath, 5, true, false);
                var tmpItem = new PdfFileDetail();
                // Set to 5 regardless of the file's real page count.
                tmpItem.TotalPages = 5;
                tmpItem.IsChecked = item.IsChecked;
                tmpItem.FilePath = path;
                tmpItem.FileSize = path.Length.ToString();
                tmpItem.FileName = item.FileName;

                res.Add(tmpItem);
            }

            return res;
        }


        /// <summary>
        /// 删除APP缓存文件
        /// </summary>
        public static void DeleteAPPCache(string filePath)
        {
            // Deletion failures are swallowed; a missing file is a no-op.
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (System.Exception)
            {
                
            }
        }

        /// <summary>
        /// PDF 添加水印
        /// </summary>
        public static string PDFAddWaterText(PDFWaterToolModel model,string pdfFilePath, string exportDoc)
        {
            // The output goes into exportDoc under a timestamped name. An empty string is returned
            // on any failure.
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(pdfFilePath);
            var extension = Path.GetExtension(pdfFilePath);
            var tempFileName = fileNameWithoutExtension + "_" + System.DateTime.Now.ToString("yyyyMMddfff") + extension;

            string finalPath = Path.Combine(exportDoc, tempFileName);

            try
            {
                Spire.Pdf.PdfDocument pdf = new Spire.Pdf.PdfDocument();
                pdf.LoadFromFile(pdfFilePath);
                double textRealWidth = 0;

                // GetTextWidth creates a WPF TextBlock, so the measuring and the whole page loop
                // run on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    //获取文字白高度

                    textRealWidth = GetTextWidth(model.WaterText, 20 * model.Size);

                    //遍历PDF文档页面，在页面上绘制水印
                    foreach (Spire.Pdf.PdfPageBase page in pdf.Pages)
                    {
                        //使用平铺方式设置PDF背景水印
                        float s1 = (float)page.Canvas.ClientSize.Width / 3;
                        float s2 = (float)page.Canvas.ClientSize.Height / 3;

                        // The tile width is the text width capped at the page width. The height is
                        // the page height only when that width exceeds it, otherwise the text
                        // width again. A 300-wide text on a 595x842 page gives a 300x300 tile.
                        if (textRealWidth > page.Canvas.ClientSize.Width)
                        {
                            s1 = (float)page.Canvas.ClientSize.Width;
                        }
                        else
                        {
                            s1 = (float)textRealWidth;
                        }
                        if (s1 > page.Canvas.ClientSize.Height)
                        {
                            s2 = (float)page.Canvas.ClientSize.Height;
                        }
                        else
                        {
                            s2 = (float)textRealWidth;
                        }
                        Spire.Pdf.Graphics.PdfTilingBrush brush = new Spire.Pdf.Graphics.PdfTilingBrush(new System.Drawing.SizeF(s1, s2));
                        brush.Graphics.SetTransparency(model.Opacity);
                        brush.Graphics.Save();
                        // Moving the origin to the tile centre first makes the rotation turn the
                        // text about the centre. Save and Restore confine the transform to this
                        // drawing.
                        brush.Graphics.TranslateTransform(brush.Size.Width / 2, brush.Size.Height / 2);
                        brush.Graphics.RotateTransform(model.TextRotatedDegree);

                        float x = 0.0f, y = 0f;

                        Spire.Pdf.Graphics.PdfTrueTypeFont font = new Spire.Pdf.Graphics.PdfTrueTypeFont(new System.Drawing.Font("宋体", 20 * model.Size,
                        System.Drawing.FontStyle.Regular), true);
                        brush.Graphics.DrawString(model.WaterText, font, Spire.Pdf.Graphics.PdfBrushes.LightGray, x, y,
                        new Spire.Pdf.Graphics.PdfStringFormat(Spire.Pdf.Graphics.PdfTextAlignment.Center));

                        brush.Graphics.Restore();
                        //为PDF页面添加文字水印
                        page.Canvas.DrawRectangle(brush, new System.Drawing.RectangleF(new System.Drawing.PointF(0, 0), page.Canvas.ClientSize));
                    }
                    //保存PDF
                    pdf.SaveToFile(finalPath);
                    return finalPath;
                });

                return finalPath;
            }
            catch (System.Exception)
            {
                return "";
            }            
        }

        /// <summary>
        /// 获取文字的宽度
        /// </summary>
        /// <param name="text"></param>
        /// <param name="textSize"></param>
        /// <returns></returns>
        public static double GetTextWidth(string text, float textSize)
        {
            var tb = new TextBlock
            {
                Text = text,
                TextWrapping = System.Windows.TextWrapping.NoWrap,
                FontSize = textSize
            };

            // Measuring with unbounded size yields the natural single-line width. Arrange is
            // needed before ActualWidth holds it.
            tb.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            tb.Arrange(new System.Windows.Rect(tb.DesiredSize));

            return tb.ActualWidth;
        }
    }


    /// <summary>
    /// 数据上报工具类
    /// </summary>
    public class NetPowAnalyTool
    {
        /// <summary>
        /// 发送Vip相关载体
        /// </summary>
        /// <param name="eventName">发送大数据事项，例,ToPDF格式转换器转换等待页面功能弹出限制弹窗事件</param>
        /// <param name="eventActionType">发送文件格式，PDF2Image</param>
        /// <param name="source">发送功能来源，例,对应之前功能名--文件转PDF</param>
        public static void SendVipRelatedReporty(string eventName,string eventActionType, string source)
        {
            // Reports are silently skipped until the analytics factory has been initialized.
            if (!NetPowParamFactory.IsInitialized)
            {
                return;
            }
            var model = NetPowParamFactory.Instance.GetFuncLimitTrack(eventActionType, source, eventName);
            NetPowAnalysis.Utils.PostClient.Instance.Post(model);
        }

        public static void SendTransRateReporty(string eventName, string eventActionType, string source, Dictionary<string, string> dict)
        {
            if (!NetPowParamFactory.IsInitialized)
            {
                return;
            }
            var model = NetPowParamFactory.Instance.FuncTranCompletionRate(eventName, eventActionType, source, dict);
            NetPowAnalysis.Utils.PostClient.Instance.Post(model);
        }
    }

    public class PDFWaterToolModel
    {
        // 水印位置枚举
        public enum WatermarkPosition
        {
            /// <summary>
            /// 左上角
            /// </summary>
            TopLeftCorner,  // 0
            /// <summary>
            /// 上中
            /// </summary>
            TopCenter,      // 1
            /// <summary>
            /// 右上角
            /// </summary>
            TopRightCorner, // 2
            /// <summary>
            /// 左中
            /// </summary>
            CenterLeft,     // 3
            /// <summary>
            /// 中间
            /// </summary>
            Center,         // 4
            /// <summary>
            /// 右中
            /// </summary>
            CenterRight,    // 5
            /// <summary>
            /// 左下角
            /// </summary>
            BottomLeftCorner,  // 6
            /// <summary>
            /// 下中
            /// </summary>
            BottomCenter,      // 7
            /// <summary>
            /// 右下角
            /// </summary>
            BottomRightCorner  // 8
        }

        /// <summary>
        /// PDF水印字
        /// </summary>
        public string WaterText { get; set; } = "PDF转换器";

        /// <summary>
        /// 水印文本大小
        /// </summary>
        public float Size { get; set; } = 20; // 20 * this.Size

        /// <summary>
        /// 透明度
        /// </summary>
        public float Opacity { get; set; } = 0.5f;

        /// <summary>
        /// 文本旋转度数
        /// </summary>
        public int TextRotatedDegree { get; set; } = -45; // -45 = 315 核心系数

        /// <summary>
        /// 位置
        /// </summary>
        public List<WatermarkPosition> PositionList { get; set; } = new List<WatermarkPosition>()
        {
            WatermarkPosition.BottomRightCorner
        };
    }
}
