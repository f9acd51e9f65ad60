using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using NetPowAnalysis;
using PDFConverter.Enums;
using PDFConverter.Helper;
using PDFConverter.LimitToast;
using PDFConverter.Models;
using PDFConverter.Tool.Utils;
using PDFConverter.Views;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Security;
using GoogleAnalysis.Shared;
using CommonLibrary.Log;
using System.Threading.Tasks;
using System.Reflection;

namespace PDFConverter.ViewModel
{
    /// <summary>
    ///     PDF转换VIewModel
    /// </summary>
    public class PDFConvertTaskViewModel : ConvertViewModelBase
    {
        #region 字段

        /// <summary>
        /// The defaults are docx for Word output and jpg for image output.
        /// </summary>
        private bool wordToDoc;
        private bool wordToDocx = true;
        private bool imgToPNG;
        private bool imgToJPG = true;
        private bool imgToBMP;

        #endregion

        #region 属性

        internal Dpi CurrentDPI { get; set; }

        /// <summary>
        ///     获取当前显示的集合，根据转换类型判断具体显示的集合
        /// </summary>
        protected override ObservableCollection<ConvertTaskModel> CurrentList
        {
            // This returns null for any ConvertType other than the four PDF targets.
            get
            {
                ObservableCollection<ConvertTaskModel> list = null;
                //根据当前转换类型，显示具体需要显示的数据集合
                if (ShowConvertType == ConvertType.PDF2Word)
                {
                    list = Pdf2WordList;
                }
                else if (ShowConvertType == ConvertType.PDF2Excel)
                {
                    list = Pdf2ExcelList;
                }
                else if (ShowConvertType == ConvertType.PDF2PPT)
                {
                    list = Pdf2PPTList;
                }
                else if (ShowConvertType == ConvertType.PDF2Image)
                {
                    list = Pdf2ImgList;
                }

                return list;
            }
        }

        /// <summary>
        ///     Word转doc
        /// </summary>
        public bool WordToDoc
        {
            get => wordToDoc;
            set
            {
                wordToDoc = value;
                RaisePropertyChanged(() => WordToDoc);
            }
        }

        /// <summary>
        ///     Word转docx
        /// </summary>
        public bool WordToDocx
        {
            get => wordToDocx;
            set
            {
                wordToDocx = value;
                RaisePropertyChanged(() => WordToDocx);
            }
        }

        /// <summary>
        ///     Img转png
        /// </summary>
        public bool ImgToPNG
        {
            get => imgToPNG;
            set
            {
                imgToPNG = value;
                RaisePropertyChanged(() => ImgToPNG);
            }
        }

        /// <summary>
        ///     Img转jpg
        /// </summary>
        public bool ImgToJPG
        {
            get => imgToJPG;
            set
            {
                imgToJPG = value;
                RaisePropertyChanged(() => ImgToJPG);
            }
        }

        /// <summary>
        ///     Img转bmp
        /// </summary>
        public bool ImgToBMP
        {
            get => imgToBMP;
            set
            {
                imgToBMP = value;
                RaisePropertyChanged(() => ImgToBMP);
            }
        }

        /// <summary>
        ///     修改设置
        /// </summary>
        public RelayCommand<ConvertTaskModel> ModifySettingsCmd { get; set; }

        /// <summary>
        ///     PDF转换word内存集合
        /// </summary>
        public ObservableCollection<ConvertTaskModel> Pdf2WordList { get; set; } =
            new ObservableCollection<ConvertTaskModel>();

        /// <summary>
        ///     PDF转换Excel内存集合
        /// </summary>
        public ObservableCollection<ConvertTaskModel> Pdf2ExcelList { get; set; } =
            new ObservableCollection<ConvertTaskModel>();

        /// <summary>
        ///     PDF转换PPT内存集合
        /// </summary>
        public ObservableCollection<ConvertTaskModel> Pdf2PPTList { get; set; } =
            new ObservableCollection<ConvertTaskModel>();

        /// <summary>
        ///     PDF转换Img内存集合
        /// </summary>
        public ObservableCollection<ConvertTaskModel> Pdf2ImgList { get; set; } =
            new ObservableCollection<ConvertTaskModel>();

        #endregion

        #region PDF->Word/Excel/PPT/Img

        public PDFConvertTaskViewModel()
        {
            // The DPI is read once, when the view model is built.
            CurrentDPI = GetDpiHelper.GetCurrentDpi();
            ShowConvertType = ConvertType.PDF2Word;
            ModifySettingsCmd = new RelayCommand<ConvertTaskModel>(ModifySettings);
        }

        /// <summary>
        /// The page selection is written back only when the dialog returns true. Cancelling or
        /// closing keeps the previous value.
        /// </summary>
        private void ModifySettings(ConvertTaskModel ConvertTask)
        {
            var pdfPageSelectionWindow = new PdfPageSelectionWindow(ConvertTask);
            var dialogResult = pdfPageSelectionWindow.ShowDialog();
            if (dialogResult == true)
            {
                ConvertTask.SelectPageToConvert = pdfPageSelectionWindow.Uc_TbxContent.Text;
            }
        }

        /// <summary>
        ///     当前集合是否能添加文件
        ///     一个界面只能有一个转换任务，当添加文件方式为点击Tab时，转换中的任务不允
        ///     许添加文件，当和转药同时选中时，可以添加文件进行转换
        /// </summary>
        /// <returns></returns>
        protected override bool CanAddFileMethod(AddFileBehaviorEnum AddFileBehavior)
        {
            // The add is refused only when the current list already has tasks and the add came
            // from clicking the tab. Drops pass Default and file-dialog adds pass whatever the
            // caller supplies.
            if (CurrentList.Count > 0 && AddFileBehavior == AddFileBehaviorEnum.ClickTabItem)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     异步方式选择文件
        /// </summary>
        /// <param name="AddFileBehavior"></param>
        protected override void AddFileMethodAsync(AddFileBehaviorEnum AddFileBehavior)
        {
            string trackEventName = "PDF转换";
            string trackLocation = ConfirmEventLocation();
            string trackTier1Action = "添加文件-选取";
            NetPowAnalysisManager.TrackCustomEventReport(trackEventName, trackLocation, trackTier1Action, "开始");
            var openDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "PDFFiles|*.pdf",

                Multiselect = true
            };
            var dialogResult = openDialog.ShowDialog();
            if (dialogResult == true)
            {
                var pathList = openDialog.FileNames.ToList();
                NetPowAnalysisManager.TrackCustomEventReport(trackEventName, trackLocation, trackTier1Action, "结束");
                AnalysisServices.SendDataBuriedPoint("PDF-PDF转换其它格式-选择文件");
                AnalysisServices.SendDataBuriedPoint("使用PDF转换其它格式功能");
                // Each protected file opens a modal password window. The loop waits there until
                // the window closes before moving to the next file.
                foreach (var path in pathList)
                {
                    var fileInfo = new FileInfo(path);
                    bool res = PdfExtractorUtility.IsPasswordProtected(fileInfo.FullName);
                    if (res)
                    {
                        ShowPasswordInputWindow(fileInfo);
                    }
                    else
                    {
                        GenerateNewTask(fileInfo);
                    }
                }
            }
            else {
                NetPowAnalysisManager.TrackCustomEventReport(trackEventName, trackLocation, trackTier1Action, "取消");
            }
        }

        /// <summary>
        ///     文件拖拽方式
        /// </summary>
        /// <param name="e"></param>
        protected override void FileDropMethod(DragEventArgs e)
        {
            string trackEventName = "PDF转换";
            string trackLocation = ConfirmEventLocation();
            string trackTier1Action = "添加文件-拖拽";
            // A drop without file data returns without any tracking event.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            var paths = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (paths.Length > 0 && CanAddFileMethod(AddFileBehaviorEnum.Default))
            {
                foreach (var path in paths)
                {
                    var fileInfo = new FileInfo(path);
                    // Non-PDF files are skipped silently. The extension check ignores case, so
                    // ".PDF" passes.
                    if (fileInfo.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        bool res = PdfExtractorUtility.IsPasswordProtected(fileInfo.FullName);
                        if (res)
                        {
                            ShowPasswordInputWindow(fileInfo);
                            continue;
                        }
                        else
                        {
                            GenerateNewTask(fileInfo);
                        }
                    }
                }
                // This is reported once per drop, even if no file turned into a task.
                NetPowAnalysisManager.TrackCustomEventReport(trackEventName, trackLocation, trackTier1Action, "");
                AnalysisServices.SendDataBuriedPoint("PDF-PDF转换其它格式-选择文件");
                AnalysisServices.SendDataBuriedPoint("使用PDF转换其它格式功能");
            }
        }

        /// <summary>
        ///     文件右键方式
        /// </summary>
        /// <param name="p"></param>
        protected override void RightKeyMethod(ConvertType p)
        {
            Logger.LogInfo($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} {MethodBase.GetCurrentMethod().Name}", null);
            // Order matters here. CreateTaskModel stamps each task with ShowConvertType as it
            // stands when GenerateNewTask runs below.
            ClickToPDFMethod(p);
            string trackEventName = "PDF转换";
            string trackLocation = ConfirmEventLocation();
            string trackTier1Action = "添加文件-右键菜单";
            NetPowAnalysisManager.TrackCustomEventReport(trackEventName, trackLocation, trackTier1Action, "结束");

            // The "结束" event above is sent even when there are no associated files.
            if (App.AssociateFiles.Length > 0)
            {
                AnalysisServices.SendDataBuriedPoint("PDF-PDF转换其它格式-选择文件");
                AnalysisServices.SendDataBuriedPoint("使用PDF转换其它格式功能");
                foreach (var path in App.AssociateFiles)
                {
                    var fileInfo = new FileInfo(path);
                    bool res = PdfExtractorUtility.IsPasswordProtected(fileInfo.FullName);
                    if (res)
                    {
                        ShowPasswordInputWindow(fileInfo);
                        continue;
                    }
                    else
                    {
                        GenerateNewTask(fileInfo);
                    }
                }
            }
        }

        protected override void Rate(ConvertTaskModel convertTaskModel)
        {
        }

        /// <summary>
        ///   密码输入框
        /// </summary>

        private void ShowPasswordInputWindow(FileInfo fileInfo)
        {
            // The main window is the owner so the modal dialog stays over it. ShowDialog blocks
            // until the user confirms or closes.
            var inputWindow = new PasswordInputWindow()
            {
                DataContext = new PasswordInputViewModel()
                {
                    FileInfo = fileInfo,
                    SureDelegate = this.PasswordSureAction
                },
                Owner = Application.Current.MainWindow
            };
            inputWindow.ShowDialog();
        }

        /// <summary>
        /// 输入框点击确定按钮的动作
        /// </summary>

        public bool PasswordSureAction(FileInfo fileInfo, string password)
        {
            // The month-day-hour-minute-second prefix keeps repeated decryptions of the same file
            // apart unless they happen within the same second.
            string fileName = DateTime.Now.ToString("MM-dd-HH-mm-ss") + "-" + Path.GetFileName(fileInfo.FullName);
            PdfDocument document;
            string fileDir = "DecryptedFiles";
            string dest = PathUtils.CreatUserRoleFilePath(fileName, fileDir);
            try
            {
                // A null or empty message means the decode succeeded and dest now holds the
                // decoded file. Only then is dest reopened with the same password.
                string errorMessage = PdfExtractorUtility.Decode(fileInfo.FullName, dest, password);
                if (string.IsNullOrEmpty(errorMessage))
                {
                    //属性密码正确
                    document = PdfSharp.Pdf.IO.PdfReader.Open(dest, password);
                }
                else
                {
                    //提示输入的不是打开密码
                    if (errorMessage.Contains("owner password"))
                    {
                        MessageBox.Show("请输入编辑密码，而不是打开密码");
                    }
                    //提示输入错误
                    else if (errorMessage.Equals("Bad user password"))
                    {
                        MessageBox.Show("密码错误");
                    }
                    //打开失败
                    else
                    {
                        MessageBox.Show("打开失败");
                    }

                    return false;
                }
            }
            catch (Exception ex)
            {
                // The exception is matched by its exact message. Any other exception is reported
                // as a generic open failure.
                if (ex.Message.Equals("The specified password is invalid."))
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
            // A document with zero pages is treated as a failure, just like a document that failed
            // to open.
            if (document != null && document.PageCount > 0)
            {
                // Encryption is removed and the result overwrites dest. The new task therefore
                // gets an unprotected copy, not the original file.
                document.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
                string check = "";
                if (document.CanSave(ref check))
                {
                    document.Save(dest);

                    //转移新生成的pdf
                    FileInfo newFileInfo = new FileInfo(dest);
                    // The task holds the decrypted copy's path. Later page extraction and
                    // conversion never touch the original.
                    GenerateNewTask(newFileInfo);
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

        /// <summary>
        ///     删除文件
        /// </summary>
        /// <param name="obj"></param>
        protected override void ItemFileDeleteMethod(object obj)
        {
            string trackEventName = "PDF转换";
            string trackLocation = ConfirmEventLocation();
            string trackTier1Action = "删除文件";

            ConvertTaskModel model = obj as ConvertTaskModel;
            // The list is chosen from the task's own ConvertType, not from the visible tab, so a
            // task is removed from the list it was added to.
            if (model.ConvertType == ConvertType.PDF2Word)
            {
                Pdf2WordList.Remove(model);
            }
            else if (model.ConvertType == ConvertType.PDF2Excel)
            {
                Pdf2ExcelList.Remove(model);
            }
            else if (model.ConvertType == ConvertType.PDF2PPT)
            {
                Pdf2PPTList.Remove(model);
            }
            else if (model.ConvertType == ConvertType.PDF2Image)
            {
                Pdf2ImgList.Remove(model);
            }

            // The command states are refreshed so the start and clear buttons update once the list
            // shrinks.
            StartAllConvertCmd.RaiseCanExecuteChanged();
            ClearAllTaskCmd.RaiseCanExecuteChanged();

            NetPowAnalysisManager.TrackCustomEventReport(trackEventName, trackLocation, trackTier1Action, "");
        }

        /// <summary>
        ///     生成文件任务实体类
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        protected override ConvertTaskModel CreateTaskModel(FileInfo fileInfo)
        {
            // The type is fixed at creation. Switching tabs later never moves an existing task to
            // another list.
            var taskModel = new PDFConvertTaskModel(fileInfo.FullName)
            {
                ConvertType = ShowConvertType
            };
            return taskModel;
        }

        /// <summary>
        ///     将生成的任务实体存入相应集合
        /// </summary>
        /// <param name="taskModel"></param>
        protected override void AddGeneratedTask(ConvertTaskModel taskModel)
        {
            if (taskModel == null)
            {
                return;
            }
            Logger.LogInfo($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} {MethodBase.GetCurrentMethod().Name}", null);
            // Tasks that CheckTaskExistState reports as already present are dropped without a
            // message. ConvertType values outside the four lists are never stored.
            bool hasExisted = false;
            switch (taskModel.ConvertType)
            {
                case ConvertType.PDF2Word:
                    hasExisted = CheckTaskExistState(Pdf2WordList.ToList(), taskModel);
                    if (!hasExisted)
                    {
                        Pdf2WordList.Add(taskModel);
                    }

                    break;
                case ConvertType.PDF2Excel:
                    hasExisted = CheckTaskExistState(Pdf2ExcelList.ToList(), taskModel);
                    if (!hasExisted)
                    {
                        Pdf2ExcelList.Add(taskModel);
                    }

                    break;
                case ConvertType.PDF2PPT:
                    hasExisted = CheckTaskExistState(Pdf2PPTList.ToList(), taskModel);
                    if (!hasExisted)
                    {
                        Pdf2PPTList.Add(taskModel);
                    }

                    break;
                case ConvertType.PDF2Image:
                    hasExisted = CheckTaskExistState(Pdf2ImgList.ToList(), taskModel);
                    if (!hasExisted)
                    {
                        Pdf2ImgList.Add(taskModel);
                    }

                    break;
            }

            // This is raised even when nothing was added.
            RaisePropertyChanged("IsDisplayGuidance");
        }

        protected override string ConfirmFunSwitchEventActionType()
        {
            // Unknown types fall back to the Word label, both here and in ConfirmEventLocation.
            var trackLocation = "切换到PDF转Word";
            switch (ShowConvertType)
            {
                case ConvertType.PDF2Word:
                    trackLocation = "切换到PDF转Word";
                    break;
                case ConvertType.PDF2Excel:
                    trackLocation = "切换到PDF转Excel";
                    break;
                case ConvertType.PDF2PPT:
                    trackLocation = "切换到PDF转PPT";
                    break;
                case ConvertType.PDF2Image:
                    trackLocation = "切换到PDF转图片";
                    break;
            }
            return trackLocation;
        }
        protected override string ConfirmEventLocation()
        {
            var trackLocation = "PDF转Word";
            switch (ShowConvertType)
            {
                case ConvertType.PDF2Word:
                    trackLocation = "PDF转Word";
                    break;
                case ConvertType.PDF2Excel:
                    trackLocation = "PDF转Excel";
                    break;
                case ConvertType.PDF2PPT:
                    trackLocation = "PDF转PPT";
                    break;
                case ConvertType.PDF2Image:
                    trackLocation = "PDF转图片";
                    break;
            }
            return trackLocation;
        }

        protected override string KeepAliveThreadName()
        {
            return "PDFConvertThread";
        }

        #endregion
        #region 全部开始

        /// <summary>
        ///     全部开始转换
        /// </summary>
        protected override void StartAllConvert()
        {
            // Every task is validated before any starts. The first invalid range shows its file
            // name and aborts the whole batch.
            foreach (ConvertTaskModel convertTaskModel in CurrentList)
            {
                if (DataValidationHelp.ToPDFSelectRangeValidation(convertTaskModel.SelectPageToConvert, convertTaskModel.TotalPage) == false)
                {
                    MessageBox.Show("文件" + Path.GetFileName(convertTaskModel.SourcePath) + "输入页码范围不合法");
                    return;
                }
            }
            string trackEventName = "PDF转换";
            string trackLocation = ConfirmEventLocation();
            string trackTier1Action = "转换";
            NetPowAnalysisManager.TrackCustomEventReport("点击转换", trackLocation, trackTier1Action, "");
            // Non-VIP users go through the limit toast with a null model and isAll set. The toast
            // then runs the same page selection for every task.
            if (SettingService.Instance.IsVip == true)
            {
                NetPowAnalysisManager.TrackCustomEventReport(trackEventName, trackLocation, trackTier1Action, "开始");
                foreach (ConvertTaskModel convertTaskModel in CurrentList)
                {
                    SelectPageConvertPDF(convertTaskModel);
                }
                base.StartAllConvert();
            }
            else {
                 ShowLimitToastRuleAsync(trackEventName, ShowConvertType,trackLocation,trackTier1Action,null,true);
            }
        }

        protected override void StartConvert(ConvertTaskModel convertTaskModel)
        {
            
            // An invalid range stops this task only, before any VIP check or tracking.
            if (DataValidationHelp.ToPDFSelectRangeValidation(convertTaskModel.SelectPageToConvert, convertTaskModel.TotalPage) == false)
            {
                MessageBox.Show("输入页码范围不合法！");
                return;
            }

            if (SettingService.Instance.IsVip == true)
            {
                SelectPageConvertPDF(convertTaskModel);
                base.StartConvert(convertTaskModel);
            }
            else
            {
                string trackEventName = "PDF转换";
                string trackLocation = ConfirmEventLocation();
                string trackTier1Action = "转换";
                ShowLimitToastRuleAsync(trackEventName, ShowConvertType, trackLocation, trackTier1Action, convertTaskModel,false);
            }
        }

        /// <summary>
        /// "全部" means every page and leaves the task untouched. Otherwise the text is split on '-'
        /// only, so "7" is one page and "3-9" is a range. A value such as "1,3" stays one part,
        /// fails to parse and marks the task Failed. Three or more parts set TempFilePath but leave
        /// SourcePath as it was.
        /// </summary>
        private void SelectPageConvertPDF(ConvertTaskModel convertTaskModel)
        {
            string sourceFilePath = convertTaskModel.SourcePath;
            string fileNameOnly = Path.GetFileNameWithoutExtension(sourceFilePath);
            string extension = Path.GetExtension(sourceFilePath);
            if (convertTaskModel.SelectPageToConvert.Equals("全部") == false)
            {
                // The temp file sits beside the source and gets a date-plus-milliseconds suffix,
                // so repeated extractions of one file get different names.
                string tempFileName = fileNameOnly + "_" + DateTime.Now.ToString("yyyyMMddfff") + extension;

                string[] pageRanges = convertTaskModel.SelectPageToConvert.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                string filePathOnly = Path.GetDirectoryName(sourceFilePath);
                convertTaskModel.TempFilePath = Path.Combine(filePathOnly, tempFileName);
                if (pageRanges.Count() == 1)
                {
                    int page;
                    if (int.TryParse(pageRanges[0], out page))
                    {
                        // An out-of-range page is clamped to the last page. With TotalPage 10, an
                        // input of 12 extracts page 10 alone.
                        PdfExtractorUtility.ExtractPages(sourceFilePath, convertTaskModel.TempFilePath, page > convertTaskModel.TotalPage ? convertTaskModel.TotalPage : page, page > convertTaskModel.TotalPage ? convertTaskModel.TotalPage : page);
                        // SourcePath now points at the extracted copy, so the conversion reads
                        // only the chosen pages. ConvertTaskSucceed deletes this copy through
                        // TempFilePath.
                        convertTaskModel.SourcePath = convertTaskModel.TempFilePath;
                    }
                    else
                    {
                        convertTaskModel.ExecuteState = ExecuteState.Failed;
                    }
                }
                else if (pageRanges.Count() == 2)
                {
                    int startPage;
                    int endPage;
                    if (int.TryParse(pageRanges[0], out startPage) && int.TryParse(pageRanges[1], out endPage))
                    {
                        // A reversed range is swapped, so "9-3" becomes 3-9.
                        if (startPage > endPage)
                        {
                            int tempPage = startPage;
                            startPage = endPage;
                            endPage = tempPage;
                        }
                        // Non-VIP ranges are capped at five pages counted from the start page. For
                        // example, 3-20 becomes 3-7.
                        if (endPage - startPage > 4 && SettingService.Instance.IsVip == false)
                        {
                            endPage = startPage + 4;
                        }
                        // Both ends are clamped to TotalPage after the cap. With 10 pages, 8-12
                        // extracts 8-10.
                        PdfExtractorUtility.ExtractPages(sourceFilePath, convertTaskModel.TempFilePath, startPage > convertTaskModel.TotalPage ? convertTaskModel.TotalPage : startPage, endPage > convertTaskModel.TotalPage ? convertTaskModel.TotalPage : endPage);
                        convertTaskModel.SourcePath = convertTaskModel.TempFilePath;
                    }
                    else
                    {
                        convertTaskModel.ExecuteState = ExecuteState.Failed;
                    }
                }
            }
        }

        public async Task<bool> PDFExtractPagesAsync(ConvertTaskModel convertTaskModel, List<int> PdfPageSelectIndex)
        {
            bool res = false;
            string sourceFilePath = convertTaskModel.SourcePath;
            string fileNameOnly = Path.GetFileNameWithoutExtension(sourceFilePath);
            string extension = Path.GetExtension(sourceFilePath);
            string tempFileName = fileNameOnly + "_" + DateTime.Now.ToString("yyyyMMddfff") + extension;
            string[] pageRanges = convertTaskModel.SelectPageToConvert.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            string filePathOnly = Path.GetDirectoryName(sourceFilePath);
            convertTaskModel.TempFilePath = Path.Combine(filePathOnly, tempFileName);
            // The existence check runs on the UI thread before any work is queued.
            if (File.Exists(convertTaskModel.SourcePath) == false)
            {
                MessageBox.Show("找不到" + fileNameOnly + "文件");
                return false;
            }
            // The export runs on a pool thread. Any exception becomes a false result instead of
            // propagating.
            await Task.Run(() =>
            {
                try
                {
                    // An empty or null selection leaves res false, so the caller sees a failure.
                    if (PdfPageSelectIndex == null || PdfPageSelectIndex.Count <= 0)
                    {
                        return;
                    }
                    // Non-VIP users keep only the first five selected indices, in the order given.
                    if (SettingService.Instance.IsVip == false && PdfPageSelectIndex.Count() > 5)
                    {
                        PdfPageSelectIndex = PdfPageSelectIndex.Take(5).ToList();
                    }
                    res = PdfExtractorUtility.ExportPages(convertTaskModel.SourcePath, filePathOnly, PdfPageSelectIndex);

                }
                catch (Exception)
                {
                    res = false;
                }
            });
            return res;
        }

        /// <summary>
        /// Callers do not await this method. StartAllConvert and StartConvert return at once, and
        /// conversion starts only after the toast resolves and returns true.
        /// </summary>
        public async Task ShowLimitToastRuleAsync(string eventName,ConvertType converEnumType,string eventLocation,string eventActionType,ConvertTaskModel convertTaskModel,bool isAll)
        {
          bool resPreviewOfPay= await LimitToastHelp.ShowLimitToastAsync(eventName, converEnumType,false,true);
            if (resPreviewOfPay == true)
            {
                if (isAll == true)
                {
                    // Page selection runs here because the VIP branch in StartAllConvert was
                    // skipped.
                    foreach (ConvertTaskModel model in CurrentList)
                    {
                        SelectPageConvertPDF(model);
                    }
                    NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "开始");
                    base.StartAllConvert();
                }
                else
                {
                    SelectPageConvertPDF(convertTaskModel);
                    NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "开始");
                    // For a single non-VIP task the source is cut down by LimitToastHelp.
                    // MediumPath keeps the path from before the cut so ConvertTaskSucceed can tell
                    // the cut copy apart and delete it.
                    string resPath= LimitToastHelp.PDFSplitAndMerge(convertTaskModel.SourcePath,5,true,true);
                    convertTaskModel.MediumPath = convertTaskModel.SourcePath;
                    convertTaskModel.SourcePath = resPath;
                    base.StartConvert(convertTaskModel);
                }
            }
            else
            {
                NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation, eventActionType, "结束-因用户为非VIP");
            }
        }

        protected override void ConvertTaskSucceed(ConvertTaskModel convertTaskModel)
        {
            // File.Exists returns false for a null path, so tasks converted without a page
            // selection skip the delete.
            if (File.Exists(convertTaskModel.TempFilePath) == true)
            {
                File.Delete(convertTaskModel.TempFilePath);
            }
            string trackEventName = "PDF转换";
            string trackLocation = ConfirmEventLocation();
            string trackTier1Action = "转换";
            NetPowAnalysisManager.TrackCustomEventReport(trackEventName, trackLocation, trackTier1Action, "结束");
            if (SettingService.Instance.IsVip == false)
            {
                // SourcePath differs from MediumPath only when it was swapped for the cut copy.
                // Failure to delete is swallowed so a locked file does not disturb success
                // handling.
                if (convertTaskModel.MediumPath != null && !(convertTaskModel.SourcePath.Equals(convertTaskModel.MediumPath)))
                {
                    try
                    {
                        File.Delete(convertTaskModel.SourcePath);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }
        protected override void ConvertTaskFailed(ConvertTaskModel convertTaskModel)
        {
            string trackEventName = "PDF转换";
            string trackLocation = ConfirmEventLocation();
            string trackTier1Action = "转换";
            NetPowAnalysisManager.TrackCustomEventReport(trackEventName, trackLocation, trackTier1Action, "失败");
        }

        protected override void AllConvertTaskCompleted(float successRate)
        {
            var eventName = "PDF转换";
            var dictionary = new Dictionary<string, string>();
            dictionary.Add("成功率", successRate.ToString());
            // successRate is formatted with the current culture.
            NetPowAnalyTool.SendTransRateReporty("转换成功率",ShowConvertType.ToString(), eventName, dictionary);
            if(SettingService.Instance.IsVip == false)
            {
                // The toast is started on the UI thread. Invoke returns once the async call
                // yields, without waiting for its result.
                Application.Current.Dispatcher.Invoke(()=> { 
                    LimitToastHelp.ShowLimitToastAsync(eventName, ShowConvertType,false,false);
                });
            }
        }

  
        #endregion
    }

}
