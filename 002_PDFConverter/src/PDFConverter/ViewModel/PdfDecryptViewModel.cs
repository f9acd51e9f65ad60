using CommonLibrary;
using CommonLibrary.Log;
using Microsoft.Win32;
using PDFConverter.Enums;
using PDFConverter.Helper;
using PDFConverter.LimitToast;
using PDFConverter.Models;
using PDFConverter.Tool.Utils;
using PDFConverter.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// PDF decryption list. Files that need a password go through the password window, and the task
    /// is built from the decrypted copy.
    /// </summary>
    public class PdfDecryptViewModel : ConvertViewModelBase
    {
        protected override ObservableCollection<ConvertTaskModel> CurrentList => PdfDecryptList;

        public ObservableCollection<ConvertTaskModel> PdfDecryptList { get; set; } = new ObservableCollection<ConvertTaskModel>();

        protected override async void AddFileMethodAsync(AddFileBehaviorEnum addFileBehavior)
        {
            string eventName = "PDF加密";
            string event_location = ConfirmEventLocation();
            string event_action_type = "添加文件-选取";
            NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, event_location, event_action_type, "开始");
            // 创建一个OpenFileDialog  
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // 设置筛选器。这将只允许用户选择PDF文件  
            openFileDialog.Filter = "PDFFiles|*.pdf";
            // 如果你想允许用户选择多个文件，可以设置Multiselect为true  
            openFileDialog.Multiselect = true;
            // 显示对话框并等待用户操作  
            if (openFileDialog.ShowDialog() == true)
            {
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, event_location, event_action_type, "结束");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF转换其它格式-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用PDF转换其它格式功能");
                // 用户已经选择了一个或多个文件，处理它们  
                var convertFiles = openFileDialog.FileNames.ToList();

                foreach (var file in convertFiles)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // 2097152 bytes is 2 MB. Without VIP, one file over the limit cancels the
                    // whole selection before any task is added.
                    if (fileInfo.Length > 2097152L && !SettingService.Instance.IsVip)
                    {
                        await LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFDecrypt, true, false);
                        return;
                    }
                }

                // Protected files each open a modal password window, one at a time in selection
                // order.
                foreach (var file in convertFiles)
                {
                    FileInfo fileInfo = new FileInfo(file);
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
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, event_location, event_action_type, "取消");
            }
        }

        protected override void FileDropMethod(DragEventArgs e)
        {
            string eventName = "PDF转换";
            string event_location = ConfirmEventLocation();
            string event_action_type = "添加文件-拖拽";
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) // 检查拖入的数据是否是文件对象  
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop); // 获取文件路径数组  
                // For DragInFile, CanAddFileMethod here always allows the drop.
                if (files.Length == 0 || !CanAddFileMethod(AddFileBehaviorEnum.DragInFile))
                {
                    return;
                }
                foreach (var file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    // Only existing PDFs are size-checked. A file over the limit stops the loop,
                    // and files before it have already been added.
                    if (fileInfo.Exists && fileInfo.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase) && fileInfo.Length > 2097152L && !SettingService.Instance.IsVip)
                    {
                        LimitToastHelp.ShowLimitToastAsync(eventName, ConvertType.PDFDecrypt, true, false);
                        return;
                    }
                    // Non-PDF files are skipped without notice.
                    if (fileInfo.Extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        if (PdfExtractorUtility.IsPasswordProtected(fileInfo.FullName))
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
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(eventName, event_location, event_action_type, "");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-PDF转换其它格式-选择文件");
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("使用PDF转换其它格式功能");
            }
        }

        private void ShowPasswordInputWindow(FileInfo fileInfo)
        {
            PasswordInputWindow passwordInputWindow = new PasswordInputWindow()
            {
                DataContext = new PasswordInputViewModel()
                {
                    FileInfo = fileInfo,
                    SureDelegate = PasswordSureAction
                },
                Owner = Application.Current.MainWindow
            };
            passwordInputWindow.ShowDialog();
        }

        public bool PasswordSureAction(FileInfo fileInfo, string password)
        {
            // The month-day-hour-minute-second prefix gives each decrypted copy a separate name
            // from the source file.
            string fileName = DateTime.Now.ToString("MM-dd-HH-mm-ss") + "-" + Path.GetFileName(fileInfo.FullName);
            string folderName = "DecryptedFiles";
            string newFilePath = PathUtils.CreatUserRoleFilePath(fileName, folderName);
            try
            {
                // The task is created from the decrypted copy, not from the original file.
                string resultString = PdfExtractorUtility.Decode(fileInfo.FullName, newFilePath, password);

                if (string.IsNullOrEmpty(resultString))
                {
                    var newFileInfo = new FileInfo(newFilePath);
                    GenerateNewTask(newFileInfo);
                    return true;
                }
                else
                {
                    // These matches depend on the exact strings Decode returns.
                    if (resultString.Contains("owner password"))
                        MessageBox.Show("请输入编辑密码，而不是打开密码");
                    else if (resultString.Equals("Bad user password"))
                        MessageBox.Show("密码错误");
                    else
                        MessageBox.Show("打开失败");
                    return false;
                }
            }
            catch (Exception e)
            {
                // Decode lets IO and access errors through, so they arrive here. Only this exact
                // message is shown as a wrong password.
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
        }

        protected override void AddGeneratedTask(ConvertTaskModel taskModel)
        {
            if (taskModel == null)
            {
                return;
            }
            Logger.LogInfo($"{MethodBase.GetCurrentMethod().DeclaringType.FullName} {MethodBase.GetCurrentMethod().Name}");
            // A task is added only if CheckTaskExistState reports no match in the current list.
            if (!CheckTaskExistState(PdfDecryptList.ToList(), taskModel))
            {
                PdfDecryptList.Add(taskModel);
            }
            RaisePropertyChanged(nameof(IsDisplayGuidance));
        }

        protected override ConvertTaskModel CreateTaskModel(FileInfo fileInfo)
        {
            return new PdfPermissionTaskModel(fileInfo.FullName, ConvertType.PDFDecrypt);
        }

        protected override bool CanAddFileMethod(AddFileBehaviorEnum addFileBehavior)
        {
            // Clicking the tab does not add files once the list has items. Every other way of
            // adding is allowed.
            if (AddFileBehaviorEnum.ClickTabItem == addFileBehavior && CurrentList.Count > 0)
            {
                return false;
            }
            return true;
        }

        protected override string ConfirmEventLocation()
        {
            return "PDF解密";
        }

        protected override string ConfirmFunSwitchEventActionType()
        {
            return "";
        }

        protected override void StartAllConvert()
        {
            string event_name = "PDF解密";
            string event_action_type = "开始";
            // VIP users start directly. Others see the limit toast first and start only if it
            // returns true.
            if (SettingService.Instance.IsVip)
            {
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(event_name, "", event_action_type, "开始");
                base.StartAllConvert();
            }
            else
            {
                PdfDecryPageMethod(true, null);
            }
        }

        protected override void StartConvert(ConvertTaskModel taskModel)
        {
            string event_name = "PDF加密";
            string event_action_type = "开始";
            if (SettingService.Instance.IsVip)
            {
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(event_name, "", event_action_type, "开始");
                base.StartConvert(taskModel);
            }
            else
            {
                PdfDecryPageMethod(false, taskModel);
            }
        }

        /// <summary>
        /// isStartAll selects between starting all tasks and starting only model. model is null
        /// when starting all.
        /// </summary>
        private async void PdfDecryPageMethod(bool isStartAll, ConvertTaskModel model)
        {
            string event_name = "PDF解密";
            string event_action_type = "开始";
            var result = await LimitToastHelp.ShowLimitToastAsync(event_name, ConvertType.PDFDecrypt, false, true);
            if (result)
            {
                NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(event_name, "", event_action_type, "开始");
                if (isStartAll)
                    base.StartAllConvert();
                else
                    base.StartConvert(model);
            }
        }

        protected override void ConvertTaskFailed(ConvertTaskModel convertTaskModel)
        {
            string fileType = "PDF解密";
            string event_location = ConfirmEventLocation();
            string event_action_type = "转换";
            NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(fileType, event_location, event_action_type, "失败");
        }

        protected override void ConvertTaskSucceed(ConvertTaskModel convertTaskModel)
        {
            string fileType = "PDF解密";
            string event_location = ConfirmEventLocation();
            string event_action_type = "转换";
            NetPowAnalysis.NetPowAnalysisManager.TrackCustomEventReport(fileType, event_location, event_action_type, "结束");
            //未注册 删除原始文件
            if (!SettingService.Instance.IsVip && convertTaskModel.MediumPath != null && !convertTaskModel.SourcePath.Equals(convertTaskModel.MediumPath))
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

        protected override void AllConvertTaskCompleted(float successRate)
        {
            string event_location = ConfirmEventLocation();
            string event_name = "PDF解密";
            var eventReportDic = new Dictionary<string, string>();
            eventReportDic.Add("成功率", successRate.ToString());
            NetPowAnalyTool.SendTransRateReporty("转换成功率", event_location, event_name, eventReportDic);
            if (!SettingService.Instance.IsVip)
            {
                // The toast is started on the UI thread. Its task is not awaited, so this returns
                // without waiting for the toast.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LimitToastHelp.ShowLimitToastAsync(event_name, ConvertType.PDFDecrypt, false, false);
                });
            }
        }

        protected override void ItemFileDeleteMethod(object obj)
        {
        }

        protected override string KeepAliveThreadName()
        {
            // Name given to the keep-alive thread used by the base class.
            return "PDFEncrytThread";
        }

        protected override void Rate(ConvertTaskModel convertTaskModel)
        {
        }

        protected override void RightKeyMethod(ConvertType p)
        {
        }
    }
}
