using CommonLibrary.Log;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PDFConverter.API;
using PDFConverter.Enums;
using PDFConverter.Helper;
using PDFConverter.LimitToast;
using PDFConverter.Models;
using PDFConverter.Models.Progress;
using PDFConverter.ViewModel.Progress;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// 转PDF界面(TO_PDF)VM层
    /// </summary>

    public class ToPDFTaskViewModel : ConvertViewModelBase
    {
        # region 属性

        #region 当前界面需要显示的集合
        // 当前界面需要显示的集合
        protected override ObservableCollection<ConvertTaskModel> CurrentList
        {
            // Picks the task list for the visible tab. For any ShowConvertType outside these five,
            // this returns null.
            get
            {
                ObservableCollection<ConvertTaskModel> list = null;

                if (ShowConvertType == ConvertType.Word2PDF)
                {
                    list = Word2PdfList;
                }
                else if (ShowConvertType == ConvertType.Excel2PDF)
                {
                    list = Excel2PdfList;
                }
                else if (ShowConvertType == ConvertType.PPT2PDF)
                {
                    list = Ppt2PdfList;
                }
                else if (ShowConvertType == ConvertType.Image2PDF)
                {
                    list = Img2PdfList;
                }
                else if (ShowConvertType == ConvertType.OFD2PDF)
                {
                    list = Ofd2PdfList;
                }

                return list;
            }
        }
        #endregion

        #region 任务集合相关
        /// <summary>Word转 PDF 任务集合(左侧列表)</summary>
        public ObservableCollection<ConvertTaskModel> Word2PdfList { get; set; } = new ObservableCollection<ConvertTaskModel>();

        /// <summary>Excel转 PDF 任务集合(左侧列表)</summary>
        public ObservableCollection<ConvertTaskModel> Excel2PdfList { get; set; } = new ObservableCollection<ConvertTaskModel>();

        /// <summary>PPT转 PDF 任务集合(左侧列表)</summary>
        public ObservableCollection<ConvertTaskModel> Ppt2PdfList { get; set; } = new ObservableCollection<ConvertTaskModel>();

        /// <summary>图片转 PDF 任务集合(左侧列表)</summary>
        public ObservableCollection<ConvertTaskModel> Img2PdfList { get; set; } = new ObservableCollection<ConvertTaskModel>();

        /// <summary>Ofd转 PDF 任务集合(左侧列表)</summary>
        public ObservableCollection<ConvertTaskModel> Ofd2PdfList { get; set; } = new ObservableCollection<ConvertTaskModel>();

        #endregion
        #endregion

        # region 方法

        public ToPDFTaskViewModel() : base()
        {
            ShowConvertType = ConvertType.Word2PDF;
        }

        /// <summary>
        /// 任务条目删除方法
        /// </summary>
        /// <param name="obj"></param>
        protected override void ItemFileDeleteMethod(object obj)
        {
            var eventName = "转换为PDF";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "删除文件";

            // obj must be a ConvertTaskModel. The list is chosen by the task's own type, not by
            // the visible tab. Removing from a list that lacks the item does nothing.
            ConvertTaskModel convertTaskModel = obj as ConvertTaskModel;

            if (convertTaskModel.ConvertType == ConvertType.Word2PDF)
            {
                Word2PdfList.Remove(convertTaskModel);
            }
            else if (convertTaskModel.ConvertType == ConvertType.Excel2PDF)
            {
                Excel2PdfList.Remove(convertTaskModel);
            }
            else if (convertTaskModel.ConvertType == ConvertType.PPT2PDF)
            {
                Ppt2PdfList.Remove(convertTaskModel);
            }
            else if (convertTaskModel.ConvertType == ConvertType.Image2PDF)
            {
                Img2PdfList.Remove(convertTaskModel);
            }
            else if (convertTaskModel.ConvertType == ConvertType.OFD2PDF)
            {
                Ofd2PdfList.Remove(convertTaskModel);
            }

            // Both commands are re-evaluated because a list has just changed.
            StartAllConvertCmd.RaiseCanExecuteChanged();
            ClearAllTaskCmd.RaiseCanExecuteChanged();
            NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "");
        }

        /// <summary>
        /// 添加文件方法
        /// </summary>
        protected override void AddFileMethodAsync(AddFileBehaviorEnum AddFileBehavior)
        {
            var eventName = "转换为PDF";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "添加文件-选取";

            // Only the visible tab's file types are offered. Each selected file still becomes a
            // task routed by its own extension.
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();

            if (ShowConvertType == ConvertType.Word2PDF)
            {
                openFileDialog.Filter = "WordFiles|*.doc;*.docx";
            }
            else if (ShowConvertType == ConvertType.Excel2PDF)
            {
                openFileDialog.Filter = "ExcelFiles|*.xls;*.xlsx";
            }
            else if (ShowConvertType == ConvertType.PPT2PDF)
            {
                openFileDialog.Filter = "PPTFiles|*.ppt;*.pptx";
            }
            else if (ShowConvertType == ConvertType.Image2PDF)
            {
                openFileDialog.Filter = "ImageFiles|*.jpg;*.png;*.jpeg;*.bmp";
            }
            else if (ShowConvertType == ConvertType.OFD2PDF)
            {
                openFileDialog.Filter = "OFDFiles|*.ofd";
            }

            openFileDialog.Multiselect = true;

            // "开始" is reported before the dialog opens, then "结束" or "取消" depending on the result.
            NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "开始");

            if (openFileDialog.ShowDialog() == true)
            {
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "结束");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-其它格式转换为PDF-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用其它格式转换为PDF功能");
                var fileList = openFileDialog.FileNames.ToList();
                foreach (var file in fileList)
                {
                    var fileInfo = new FileInfo(file);
                    GenerateNewTask(fileInfo);
                }
            }
            else
            {
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "取消");
            }
        }

        /// <summary>
        /// 添加文件方法条件
        /// </summary>
        /// <param name="AddFileBehavior"></param>
        /// <returns></returns>
        protected override bool CanAddFileMethod(AddFileBehaviorEnum AddFileBehavior)
        {
            //当前有任务并且需要点击菜单项触发添加文件不允许添加
            if (CurrentList.Count > 0 && AddFileBehavior == AddFileBehaviorEnum.ClickTabItem)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 文件拖放方法
        /// </summary>
        protected override void FileDropMethod(DragEventArgs e)
        {
            var eventName = "转换为PDF";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "添加文件-拖拽";

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Dropped files are routed by extension, so they may land in lists other than the
                // visible one.
                var fileList = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (fileList.Length == 0)
                {
                    return;
                }
                if (CanAddFileMethod(AddFileBehaviorEnum.Default))
                {
                    //是否重复选择一个类型的文件
                    bool selectEqualConvertType = true;
                    ConvertTaskModel lastTaskModel = null;

                    foreach (var file in fileList)
                    {
                        var fileInfo = new FileInfo(file);
                        ConvertTaskModel taskModel = (ConvertTaskModel)GenerateNewTask(fileInfo);
                        if (taskModel != null)
                        {
                            // If any dropped file matches the visible tab, the tab stays as it is.
                            // Otherwise the view switches to the type of the last recognised file.
                            // For example, on the Word tab, dropping a.png and b.xlsx switches to
                            // Excel, while a.docx plus b.png stays on Word.
                            if (taskModel.ConvertType == ShowConvertType)
                            {
                                selectEqualConvertType = false;
                            }
                            else
                            {
                                lastTaskModel = taskModel;
                            }

                        }
                    }

                    //如果不是重复添加一个类型的文件就CallBack到单前界面
                    if (selectEqualConvertType && lastTaskModel != null)
                    {
                        ShowConvertType = lastTaskModel.ConvertType;
                    }
                    NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "");
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-其它格式转换为PDF-选择文件");
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用其它格式转换为PDF功能");
                }

            }
        }

        protected override void Rate(ConvertTaskModel convertTaskModel)
        {

        }

        /// <summary>
        /// 右键转换类型变更
        /// </summary>
        /// <param name="p"></param>
        protected override void RightKeyMethod(ConvertType p)
        {
            Logger.LogInfo($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} {MethodBase.GetCurrentMethod().Name}", null);

            // The tab switches first. The files below are still routed by their own extensions,
            // and the event is reported only when there are files.
            ShowConvertType = p;
            if (App.AssociateFiles.Length > 0)
            {
                var fileList = App.AssociateFiles;
                foreach (var file in fileList)
                {
                    var fileInfo = new FileInfo(file);
                    GenerateNewTask(fileInfo);
                }

                
                var eventName = "转换为PDF";
                var eventLocation = ConfirmEventLocation();
                var eventActionType = "添加文件-右键菜单";
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "结束");
            }
        }
        /// <summary>
        /// 转换任务
        /// </summary>
        protected override void StartAllConvert()
        {
            // Every range is checked before anything starts, so one invalid range stops the whole
            // batch.
            foreach (var item in CurrentList)
            {
                if (!DataValidationHelp.ToPDFSelectRangeValidation(item.SelectPageToConvert, item.TotalPage))
                {
                    MessageBox.Show("输入页码范围不合法！");
                    return;
                }
            }

            // Users who are not VIP go through the limit toast, which decides whether conversion
            // starts.
            if (SettingService.Instance.IsVip)
            {
                base.StartAllConvert();
            }
            else
            {
                var eventName = "转换为PDF";
                var eventLocation = ConfirmEventLocation();
                var eventActionType = "转换";
                ShowLimitToastRuleAsync(eventName, ShowConvertType, eventLocation, eventActionType, null);
            }
        }

        /// <summary>
        /// 开始转换
        /// </summary>
        /// <param name="convertTaskModel"></param>
        protected override void StartConvert(ConvertTaskModel convertTaskModel)
        {
            if (!DataValidationHelp.ToPDFSelectRangeValidation(convertTaskModel.SelectPageToConvert, convertTaskModel.TotalPage))
            {
                MessageBox.Show("输入页码范围不合法！");
                return;
            }
            var eventName = "转换为PDF";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "转换";
            // "点击转换" is reported on every click, after validation but before the VIP check.
            NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport("点击转换", eventLocation, eventActionType, "");
            if (SettingService.Instance.IsVip)
            {
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "开始");
                base.StartConvert(convertTaskModel);
            }
            else
            {
                ShowLimitToastRuleAsync(eventName, ShowConvertType, eventLocation, eventActionType, convertTaskModel);
            }
        }

        /// <summary>
        /// Callers do not await this method; it continues after the toast closes. A null
        /// convertTaskModel means the whole current list is converted.
        /// </summary>
        public async Task ShowLimitToastRuleAsync(string eventName, ConvertType converEnumType, string eventLocation, string eventActionType, ConvertTaskModel convertTaskModel)
        {
            if (await LimitToastHelp.ShowLimitToastAsync(eventName, converEnumType, false, true))
            {
                //开始转换
                if (convertTaskModel == null)
                {
                    // The ranges are checked again because the list can change while the toast is
                    // open.
                    foreach (var item in CurrentList)
                    {
                        if (!DataValidationHelp.ToPDFSelectRangeValidation(item.SelectPageToConvert, item.TotalPage))
                        {
                            MessageBox.Show("输入页码范围不合法！");
                            return;
                        }
                    }
                    NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "开始");
                    base.StartAllConvert();
                }
                else
                {
                    NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "开始");
                    base.StartConvert(convertTaskModel);
                }
            }
            else
            {
                //不转换
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "结束-因用户为非VIP");
            }
        }

        /// <summary>
        /// 创建任务模型
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        protected override ConvertTaskModel CreateTaskModel(FileInfo fileInfo)
        {
            ConvertType convertType = ConvertType.Word2PDF;
            // The extension is lower-cased, so ".DOCX" matches. Unsupported extensions return
            // null, which produces no task.
            switch (fileInfo.Extension.ToLower())
            {
                case ".doc":
                case ".docx":
                    convertType = ConvertType.Word2PDF;
                    break;
                case ".xls":
                case ".xlsx":
                    convertType = ConvertType.Excel2PDF;
                    break;
                case ".ppt":
                case ".pptx":
                    convertType = ConvertType.PPT2PDF;
                    break;
                case ".jpg":
                case ".bmp":
                case ".png":
                case ".jpeg":
                    convertType = ConvertType.Image2PDF;
                    break;
                case ".ofd":
                    convertType = ConvertType.OFD2PDF;
                    break;
                default:
                    return null;
            }

            ConvertTaskModel taskModel = new ToPDFConvertTaskModel(fileInfo.FullName)
            {
                ConvertType = convertType,
            };
            return taskModel;
        }

        /// <summary>
        /// 生成了一个任务
        /// </summary>
        /// <param name="taskModel">生成的任务模型</param>
        protected override void AddGeneratedTask(ConvertTaskModel taskModel)
        {
            if (taskModel == null)
            {
                return;
            }
            Logger.LogInfo($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} {MethodBase.GetCurrentMethod().Name}", null);

            // A task that CheckTaskExistState reports as already present is skipped without
            // notice. Only the list for the task's type is checked.
            bool exist = false;
            switch (taskModel.ConvertType)
            {
                case ConvertType.Word2PDF:
                    exist = CheckTaskExistState(Word2PdfList.ToList(), taskModel);
                    if (!exist)
                    {
                        Word2PdfList.Add(taskModel);
                    }
                    break;
                case ConvertType.Excel2PDF:
                    exist = CheckTaskExistState(Excel2PdfList.ToList(), taskModel);
                    if (!exist)
                    {
                        Excel2PdfList.Add(taskModel);
                    }
                    break;
                case ConvertType.PPT2PDF:
                    exist = CheckTaskExistState(Ppt2PdfList.ToList(), taskModel);
                    if (!exist)
                    {
                        Ppt2PdfList.Add(taskModel);
                    }
                    break;
                case ConvertType.Image2PDF:
                    exist = CheckTaskExistState(Img2PdfList.ToList(), taskModel);
                    if (!exist)
                    {
                        Img2PdfList.Add(taskModel);
                    }
                    break;
                case ConvertType.OFD2PDF:
                    exist = CheckTaskExistState(Ofd2PdfList.ToList(), taskModel);
                    if (!exist)
                    {
                        Ofd2PdfList.Add(taskModel);
                    }
                    break;
            }

            // This is raised even when nothing was added.
            RaisePropertyChanged("IsDisplayGuidance");
        }

        /// <summary>
        /// 判断埋点位置
        /// </summary>
        protected override string ConfirmEventLocation()
        {
            // Any type outside the five keeps the Word label.
            string locaton = "Word转PDF";
            switch (ShowConvertType)
            {
                case ConvertType.Word2PDF:
                    locaton = "Word转PDF";
                    break;
                case ConvertType.Excel2PDF:
                    locaton = "Excel转PDF";
                    break;
                case ConvertType.PPT2PDF:
                    locaton = "PPT转PDF";
                    break;
                case ConvertType.Image2PDF:
                    locaton = "图片转PDF";
                    break;
                case ConvertType.OFD2PDF:
                    locaton = "OFD转PDF";
                    break;
            }

            return locaton;
        }

        /// <summary>
        /// 埋点位置切换文件类型
        /// </summary>
        /// <returns></returns>
        protected override string ConfirmFunSwitchEventActionType()
        {
            var funSwitchEventActionType = "切换到Word转PDF";
            switch (ShowConvertType)
            {
                case ConvertType.Word2PDF:
                    funSwitchEventActionType = "切换到Word转PDF";
                    break;
                case ConvertType.Excel2PDF:
                    funSwitchEventActionType = "切换到Excel转PDF";
                    break;
                case ConvertType.PPT2PDF:
                    funSwitchEventActionType = "切换到PPT转PDF";
                    break;
                case ConvertType.Image2PDF:
                    funSwitchEventActionType = "切换到图片转PDF";
                    break;
                case ConvertType.OFD2PDF:
                    funSwitchEventActionType = "切换到OFD转PDF";
                    break;
            }

            return funSwitchEventActionType;
        }

        protected override string KeepAliveThreadName()
        {
            // The base class uses this as the name of its worker thread.
            return "ToPDFThread";
        }

        protected override void ConvertTaskSucceed(ConvertTaskModel convertTaskModel)
        {
            var outFilePath = convertTaskModel.TargetPath;
  
            // For "全部", the page selection leaves the output untouched. Users who are not VIP
            // still get PDFSplitAndMerge on the output.
            if (convertTaskModel.SelectPageToConvert.Equals("全部"))
            {
                if (!SettingService.Instance.IsVip)
                {
                    LimitToastHelp.PDFSplitAndMerge(outFilePath, 5, false, false);
                }
            }
            else
            {
                var fileName = System.IO.Path.GetFileNameWithoutExtension(outFilePath);
                var extensionName = System.IO.Path.GetExtension(outFilePath);
                // The suffix is the date followed by three millisecond digits. It only names a
                // temporary file that replaces the output below.
                var newFileName = fileName + "_" + System.DateTime.Now.ToString("yyyyMMddfff") + extensionName;

                // Only a single page or one "a-b" range is handled here. A comma list such as
                // "1,3" fails TryParse and marks the task Failed; three or more parts leave the
                // output as converted.
                var operationValues = convertTaskModel.SelectPageToConvert.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                var newFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(outFilePath), newFileName);
                if (operationValues.Count() == 1)
                {
                    int pageNumber;
                    if (int.TryParse(operationValues[0], out pageNumber))
                    {
                        // A page past the end is clamped: "12" on a 10-page result extracts page
                        // 10 only.
                        PdfExtractorUtility.ExtractPages(outFilePath, newFilePath,
                            pageNumber > convertTaskModel.TotalPage ? convertTaskModel.TotalPage : pageNumber,
                            pageNumber > convertTaskModel.TotalPage ? convertTaskModel.TotalPage : pageNumber);
                        // The extracted file takes the original name, so TargetPath still points
                        // at the final output.
                        File.Delete(outFilePath);
                        File.Move(newFilePath, outFilePath);
                    }
                    else
                    {
                        convertTaskModel.ExecuteState = ExecuteState.Failed;
                    }
                }
                else if (operationValues.Count() == 2)
                {
                    int startPageNumber;
                    int endPageNumber;
                    if (int.TryParse(operationValues[0], out startPageNumber) && int.TryParse(operationValues[1], out endPageNumber))
                    {
                        // Swapping the bounds makes "8-3" mean pages 3 through 8.
                        if (startPageNumber > endPageNumber)
                        {
                            var temp = startPageNumber;
                            startPageNumber = endPageNumber;
                            endPageNumber = temp + 0;
                        }
                        // Users who are not VIP get at most five pages: "3-20" becomes 3 through
                        // 7. The TotalPage clamp below is applied afterwards, so with 5 pages the
                        // range ends at 5.
                        if ((endPageNumber - startPageNumber > 4) && !SettingService.Instance.IsVip)
                        {
                            endPageNumber = startPageNumber + 4;
                        }

                        PdfExtractorUtility.ExtractPages(outFilePath, newFilePath,
                            startPageNumber > convertTaskModel.TotalPage ? convertTaskModel.TotalPage : startPageNumber,
                            endPageNumber > convertTaskModel.TotalPage ? convertTaskModel.TotalPage : endPageNumber);
                        File.Delete(outFilePath);
                        File.Move(newFilePath, outFilePath);
                    }
                    else
                    {
                        convertTaskModel.ExecuteState = ExecuteState.Failed;
                    }
                }
            }
            // "结束" is reported even when a parse failure above set the task to Failed.
            var eventName = "转换为PDF";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "转换";
            NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "结束");

        }
        protected override void ConvertTaskFailed(ConvertTaskModel convertTaskModel)
        {
            var eventName = "转换为PDF";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "转换";
            NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "失败");
        }

        protected override void AllConvertTaskCompleted(float successRate)
        {
            // This runs on the UI thread because it may show a toast and reads ShowConvertType.
            // The toast is not awaited, so the rate report is sent at once.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var eventName = "转换为PDF";
                if (!SettingService.Instance.IsVip)
                {
                    _ = LimitToastHelp.ShowLimitToastAsync(eventName, ShowConvertType, false, false);
                }
                var properties = new Dictionary<string, string>();
                properties.Add("成功率",successRate.ToString());
                NetPowAnalyTool.SendTransRateReporty("转换成功率", ShowConvertType.ToString(),eventName, properties);
            });
        }
        # endregion
    }
}
