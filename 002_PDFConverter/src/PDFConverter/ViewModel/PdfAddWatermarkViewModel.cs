using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using CommonLibrary.Log;
using GoogleAnalysis.Shared;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using NetPowAnalysis;
using PDFConverter.Enums;
using PDFConverter.Helper;
using PDFConverter.LimitToast;
using PDFConverter.Models;
using Microsoft.Win32;
using PDFConverter.Views;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;
using PDFConverter.Tool.Utils;
using MessageBox = System.Windows.MessageBox;

namespace PDFConverter.ViewModel
{
    public class PdfAddWatermarkViewModel : ConvertViewModelBase
    {
        #region 带全局UI绑定

        /// <summary>
        /// This returns the watermark list only while ShowConvertType is PDFAddWatermark, which the
        /// constructor sets. Otherwise it returns null.
        /// </summary>
        protected override ObservableCollection<ConvertTaskModel> CurrentList
        {
            get
            {
                ObservableCollection<ConvertTaskModel> currentList = null;
                if (ShowConvertType == ConvertType.PDFAddWatermark)
                {
                    currentList = PdfAddWatermarkList;
                }
                return currentList;
            }
        }
        #endregion


        public PDFWaterToolModel WaterToolModel { get; set; }

        /// <summary>
        /// 当前系统DPI
        /// </summary>
        internal Dpi CurrentDPI { get; set; }
        /// <summary>
        /// 添加水印任务列表
        /// </summary>
        public ObservableCollection<ConvertTaskModel> PdfAddWatermarkList { get; set; }
            = new ObservableCollection<ConvertTaskModel>();


        public PdfAddWatermarkViewModel() : base()
        {
            // The DPI is read once, at construction.
            CurrentDPI = GetDpiHelper.GetCurrentDpi();
            ShowConvertType = ConvertType.PDFAddWatermark;
        }

        /// <summary>
        /// 添加文件
        /// </summary>
        protected override void AddFileMethodAsync(AddFileBehaviorEnum AddFileBehavior)
        {
            // "开始" is reported before the dialog opens. The outcome is reported afterwards as "结束"
            // when files are chosen or "取消" when the dialog is cancelled.
            var eventName = "PDF添加水印";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "添加文件-选取";
            NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation,
                eventActionType, "开始");

            #region OpenFileDialog方法

            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "PDFFiles|*.pdf";
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == true)
            {
                NetPowAnalysisManager.TrackCustomEventReport(
                    eventName, eventLocation, eventActionType, "结束");

                AnalysisServices.SendDataBuriedPoint("PDF-PDF生成水印-选择文件");
                AnalysisServices.SendDataBuriedPoint("使用PDF生成水印功能");
                var fileNames = dialog.FileNames.ToList();
                // Every selected file is checked before any is added. For a non-VIP user, one file
                // over 2 * 1024 * 1024 = 2,097,152 bytes shows the limit toast and drops the whole
                // selection.
                foreach (var fileName in fileNames)
                {
                    FileInfo fileInfo = new FileInfo(fileName);

                    var isVip = SettingService.Instance.IsVip;
                    if (fileInfo.Length > 2 * 1024 * 1024 && !isVip)
                    {
                        LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFAddWatermark, true, false);
                        return;
                    }
                }

                // Protected files go through the modal password window, which adds the decrypted
                // copy on success. Each file blocks the loop until its window closes.
                foreach (var fileName in fileNames)
                {
                    FileInfo fileInfo = new FileInfo(fileName);

                    if (PdfExtractorUtility.IsPasswordProtected(fileInfo.FullName))
                    {

                        ShowPasswordInputWindow(fileInfo);
                    }
                    else
                    {
                        GenerateNewTask(fileInfo);
                    }
                }
            }
            else
            {
                NetPowAnalysisManager.TrackCustomEventReport(
                    eventName, eventLocation, eventActionType, "取消");
            }

            #endregion
        }

        /// <summary>
        /// 添加其他地方转入的任务
        /// </summary>
        /// <param name="taskModel"></param>
        protected override void AddGeneratedTask(ConvertTaskModel taskModel)
        {
            if (taskModel == null)
            {
                return;
            }

            Logger.LogInfo(
                $"{MethodBase.GetCurrentMethod().DeclaringType.FullName} {MethodBase.GetCurrentMethod().Name}");
            if (taskModel.ConvertType == ConvertType.PDFAddWatermark)
            {
                // A task that CheckTaskExistState reports as present is skipped. Tasks of other
                // types are ignored, but IsDisplayGuidance is still re-raised.
                if (!(CheckTaskExistState(PdfAddWatermarkList.ToList(), taskModel)))
                {
                    PdfAddWatermarkList.Add(taskModel);
                }


            }

            RaisePropertyChanged(nameof(IsDisplayGuidance));
        }

        protected override void StartAllConvert()
        {
            // A null TaskModel means the whole list. The conversion itself starts only when the
            // dialog calls TransAllModel.
            Dialog.Show<Views.PdfSetWatermark>("MainWindow").Initialize<SetWaterMarkViewModel>(v =>
            {
                v.TaskModel = null;
                v.SureDelegate = TransAllModel;
            }).GetResultAsync<bool>();
        }

        public void TransAllModel(PDFWaterToolModel model, ConvertTaskModel taskModel)
        {
            var eventName = "PDF添加水印";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "转换";
            NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation,
                eventActionType, "开始");

            // VIP users skip both the size check and the limit toast.
            if (SettingService.Instance.IsVip)
            {
                PDFAddWaterMark(eventName, eventLocation, eventActionType, model, taskModel);
                return;
            }

            // In batch mode, a single file over 2,097,152 bytes blocks the whole batch for a
            // non-VIP user.
            if (taskModel == null)
            {
                foreach (var item in CurrentList)
                {
                    if (item.FileSize > 2 * 1024 * 1024)
                    {
                        LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFAddWatermark, true, false);
                        return;
                    }
                }

                // Non-VIP users within the size limit still see the toast in its second mode
                // (false, true). The conversion runs only if the toast returns true.
                LimitFileSize(eventName, eventLocation, eventActionType, model, taskModel);
            }
            else
            {
                if (taskModel.FileSize > 2 * 1024 * 1024)
                {
                    LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFAddWatermark, true, false);
                    return;
                }

                LimitFileSize(eventName, eventLocation, eventActionType, model, taskModel);
            }
        }

        /// <summary>
        /// The exception is swallowed and reported as "取消". WaterToolModel has already been
        /// replaced by then.
        /// </summary>
        public void PDFAddWaterMark(string eventName, string eventLocation, string eventActionType,
            PDFWaterToolModel model, ConvertTaskModel taskModel)
        {
            try
            {
                WaterToolModel = model;
                // WaterToolModel is assigned before either base start call. A null taskModel
                // starts every task, otherwise only the given one.
                if (taskModel == null)
                {
                    base.StartAllConvert();
                }
                else
                {
                    base.StartConvert(taskModel);
                }

                NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation,
                    eventActionType, "结束");
            }
            catch (Exception)
            {
                NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation,
                    eventActionType, "取消");
            }
        }

        /// <summary>
        /// Because this is async void, the caller returns before the toast closes, and the caller
        /// cannot observe any exception thrown here.
        /// </summary>
        public async void LimitFileSize(string eventName, string eventLocation, string eventActionType,
            PDFWaterToolModel model, ConvertTaskModel taskModel)
        {
            if (await LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFAddWatermark, false, true))
            {
                PDFAddWaterMark(eventName, eventLocation, eventActionType, model, taskModel);
            }
        }


        /// <summary>
        /// A single-task start also goes through the settings dialog first, carrying the task so
        /// that TransAllModel converts only that one.
        /// </summary>
        protected override void StartConvert(ConvertTaskModel taskModel)
        {
            Dialog.Show<Views.PdfSetWatermark>("MainWindow").Initialize<SetWaterMarkViewModel>(v =>
            {
                v.TaskModel = taskModel;
                v.SureDelegate = TransAllModel;
            }).GetResultAsync<bool>();
        }

        protected override void AllConvertTaskCompleted(float successRate)
        {
            var propertys = new Dictionary<string, string>();
            // ToString uses the current culture, so the decimal separator in the report depends on
            // the user's locale.
            propertys.Add("成功率", successRate.ToString());
            NetPowAnalyTool.SendTransRateReporty("转换成功率", ShowConvertType.ToString(), "PDF添加水印", propertys);

            //只有试用才展示限制弹窗
            var issVip = SettingService.Instance.IsVip;
            // After every batch, a non-VIP user sees the limit toast. Dispatcher.Invoke shows it
            // on the UI thread, whatever thread reports completion.
            if (!issVip)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LimitToastHelp.ShowLimitToastAsync("PDF添加水印", ShowConvertType, false, false);
                });

            }

        }

        #region 相关操作

        protected override bool CanAddFileMethod(AddFileBehaviorEnum AddFileBehavior)
        {
            // Clicking the tab opens the file picker only while the list is empty. Every other add
            // behaviour is always allowed.
            if (AddFileBehaviorEnum.ClickTabItem == AddFileBehavior && CurrentList.Count > 0)
            {
                return false;
            }
            return true;
        }

        protected override string ConfirmEventLocation()
        {
            return "PDF添加水印";
        }

        protected override string ConfirmFunSwitchEventActionType()
        {
            return "切换到PDF添加水印";
        }

        protected override void ConvertTaskFailed(ConvertTaskModel convertTaskModel)
        {
            var eventName = "PDF添加水印";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "转换";
            NetPowAnalysisManager.TrackCustomEventReport(eventName,
                eventLocation, eventActionType, "失败");
        }

        protected override void ConvertTaskSucceed(ConvertTaskModel convertTaskModel)
        {
            var eventName = "PDF添加水印";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "转换";
            NetPowAnalysisManager.TrackCustomEventReport(eventName,
                eventLocation, eventActionType, "结束");
        }

        protected override ConvertTaskModel CreateTaskModel(FileInfo fileInfo)
        {
            var taskModel = new PDFAddWaterTaskModel(fileInfo.FullName)
            { ConvertType = ShowConvertType };
            return taskModel;
        }

        protected override void FileDropMethod(DragEventArgs e)
        {
            var eventName = "PDF添加水印";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "添加文件-拖拽";
            // Unlike the dialog path, dropped files are checked one by one. An oversized PDF stops
            // the loop, but files earlier in the drop have already been added. Non-PDF files are
            // skipped silently.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
            if (fileNames.Length == 0)
                return;

            if (!CanAddFileMethod(AddFileBehaviorEnum.Default))
                return;

            foreach (var fileName in fileNames)
            {
                FileInfo fileInfo = new FileInfo(fileName);

                var isVip = SettingService.Instance.IsVip;
                if (fileInfo.Exists && fileInfo.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase) && fileInfo.Length > 2 * 1024 * 1024 && !isVip)
                {
                    LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFAddWatermark, true, false);
                    return;
                }

                if (fileInfo.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    if (PdfExtractorUtility.IsPasswordProtected(fileInfo.FullName))
                    {
                        ShowPasswordInputWindow(fileInfo);
                        continue;
                    }
                    GenerateNewTask(fileInfo);
                }
            }

            // The status sent is empty. This point is reached only when the loop was not stopped
            // by the toast.
            NetPowAnalysisManager.TrackCustomEventReport(eventName,
                eventLocation, eventActionType, "");


            AnalysisServices.SendDataBuriedPoint("PDF-PDF生成水印-选择文件");
            AnalysisServices.SendDataBuriedPoint("使用PDF生成水印功能");
        }

        protected override void ItemFileDeleteMethod(object obj)
        {
        }

        protected override string KeepAliveThreadName()
        {
            return "PDFToWaterThread";
        }

        protected override void Rate(ConvertTaskModel convertTaskModel)
        {
        }

        protected override void RightKeyMethod(ConvertType p)
        {
            Logger.LogInfo(
                $"{MethodBase.GetCurrentMethod().DeclaringType.FullName} {MethodBase.GetCurrentMethod().Name}");

            var eventName = "PDF添加水印";
            var eventLocation = ConfirmEventLocation();
            var eventActionType = "添加文件-右键菜单";
            NetPowAnalysisManager.TrackCustomEventReport(eventName, eventLocation,
                eventActionType, "结束");

            // Files passed in through App.AssociateFiles get no size or VIP check here. "结束" has
            // already been reported before they are processed.
            if (App.AssociateFiles.Length != 0)
            {
                AnalysisServices.SendDataBuriedPoint("PDF-PDF添加水印-选择文件");
                AnalysisServices.SendDataBuriedPoint("使用PDF添加水印功能");
                foreach (var fileName in App.AssociateFiles)
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    if (PdfExtractorUtility.IsPasswordProtected(fileInfo.FullName))
                    {

                        ShowPasswordInputWindow(fileInfo);
                        continue;
                    }
                    GenerateNewTask(fileInfo);
                }
            }
        }

        /// <summary>
        /// 打开密码解密窗体
        /// </summary>
        /// <param name="fileInfo"></param>
        private void ShowPasswordInputWindow(FileInfo fileInfo)
        {
            PasswordInputWindow passwordInputWindow = new PasswordInputWindow();
            passwordInputWindow.DataContext = new PasswordInputViewModel()
            {
                FileInfo = fileInfo,
                SureDelegate = PasswordSureAction
            };
            // The window is owned by the main window and shown modally, so this method returns
            // only after the password window closes.
            passwordInputWindow.Owner = Application.Current.MainWindow;
            passwordInputWindow.ShowDialog();
        }

        /// <summary>
        /// 传入密码后，解密进行下一步操作
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool PasswordSureAction(FileInfo fileInfo, string password)
        {
            // The copy name is "MM-dd-HH-mm-ss-" plus the original name, for example "a.pdf"
            // becomes "<MM-dd-HH-mm-ss>-a.pdf". There is no year, and the resolution is one
            // second, so the same file decrypted twice within one second maps to the same path.
            string fileName = DateTime.Now.ToString("MM-dd-HH-mm-ss") + "-" + Path.GetFileName(fileInfo.FullName);

            PdfDocument pdfDocument;
            string folder = "DecryptedFiles";
            string decryptedFilePath = PathUtils.CreatUserRoleFilePath(fileName, folder);

            try
            {
                // Decode writes the decrypted output to decryptedFilePath. A null or empty return
                // means success, after which the output is reopened for modification with the same
                // password.
                var errorStr = Helper.PdfExtractorUtility.Decode(fileInfo.FullName, decryptedFilePath, password);
                if (string.IsNullOrEmpty(errorStr))
                {
                    pdfDocument = PdfReader.Open(decryptedFilePath, password,
                        PdfDocumentOpenMode.Modify);
                }
                else
                {
                    // The error is sorted by its text, so any wording the two checks below do not
                    // match ends up as the generic failure.
                    if (errorStr.Contains("owner password"))
                    {
                        MessageBox.Show("请输入编辑密码，而不是打开密码");
                    }
                    else if (errorStr.Equals("Bad user password"))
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
                // The exception message is matched exactly. Any other message, including localized
                // text, shows the generic failure.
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

            // A document with zero pages is treated as a failure.
            if (pdfDocument != null && pdfDocument.PageCount > 0)
            {
                //转换前先保存一份
                pdfDocument.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
                string errorMessage = "";
                if (pdfDocument.CanSave(ref errorMessage))
                {
                    pdfDocument.Save(decryptedFilePath);
                    FileInfo newFileInfo = new FileInfo(decryptedFilePath);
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
            // Returning true closes the password window. Every false above keeps it open for
            // another attempt.
            return true;
        }
        #endregion
    }
}
