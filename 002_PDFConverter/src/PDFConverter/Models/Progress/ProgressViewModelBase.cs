using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using NetPowAnalysis;
using PDFConverter.API;
using PDFConverter.Views;
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace PDFConverter.Models.Progress
{
    /// <summary>
    /// Base for preview view models. A PDF opens directly in the editor, while an OFD is first
    /// converted to PDF through the API supplied by GenerateConvertTask.
    /// </summary>
    public class ProgressViewModelBase : ViewModelBase
    {
        #region properties
        public string FileName
        {
            get => fileName;
            set { fileName = value; RaisePropertyChanged(); }
        }

        public string SourcePath
        {
            get => sourcePath;
            set { sourcePath = value; RaisePropertyChanged(); }
        }

        public string TargetPath
        {
            get => targetPath;
            set { targetPath = value; RaisePropertyChanged(); }
        }

        public double Progress
        {
            get => progress;
            set { progress = value; RaisePropertyChanged(); }
        }

        public string PrgressTips
        {
            get => prgressTips;
            set { prgressTips = value; RaisePropertyChanged(); }
        }

        private API.PDFConvertAPI ConvertAPI { get; set; }
        private ConvertProgressWindow ProgressWindow { get; set; }
        #endregion

        #region command
        public RelayCommand<string> ProcessOpenFileCmd { get; set; }
        #endregion

        #region fileds
        private string fileName;
        private string sourcePath;
        private string targetPath;
        private double progress;

        private string prgressTips = "转换中，请稍后...";
        #endregion

        #region construct
        public ProgressViewModelBase()
        {
            ProcessOpenFileCmd = new RelayCommand<string>(ProcessOpenFile, CanProcessOpenFile);
        }
        #endregion

        #region command handler
        private bool CanProcessOpenFile(string filePath)
        {
            return true;
        }

        /// <summary>
        /// Null or empty paths are ignored, and a missing file shows a message. Extensions other
        /// than .pdf and .ofd open nothing but still report the start event.
        /// </summary>
        private void ProcessOpenFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            if (File.Exists(filePath) == false)
            {
                MessageBox.Show("文件不存在", Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.OK);
                return;
            }

            SourcePath = filePath;
            FileName = Path.GetFileName(filePath);

            var extension = Path.GetExtension(SourcePath).ToLower();
            switch (extension)
            {
                case ".pdf":
                    OpenFileInPDFEditor(filePath);
                    break;
                case ".ofd":
                    // Any running conversion is cancelled first, so its events cannot overwrite
                    // the state of the new file.
                    CancelProcessingTaskIfExist();
                    ConvertWithProgress();
                    break;
            }

            //Analysis_NetPow
            string methodName = "文件预览";
            string sonFuncName = ConfirmEventLocation();
            string actionTypeName = "双击打开";
            NetPowAnalysisManager.TrackCustomEventReport(methodName, sonFuncName, actionTypeName, "开始");
        }
        #endregion

        #region life cycle
        /// <summary>
        /// Unlike CancelProcessingTaskIfExist, this detaches without cancelling; it runs after the
        /// editor has opened the result.
        /// </summary>
        private void Reset()
        {
            if (ConvertAPI != null)
            {
                // Handlers are removed before the reference is dropped, so late events from the
                // old task no longer reach this instance.
                ConvertAPI.OnConvertProcessChanged -= OnConvertProcessChanged;
                ConvertAPI.OnConvertCompleted -= OnConvertCompleted;
                ConvertAPI.OnConvertFailed -= OnConvertFailed;
            }
            Progress = 0;
            ConvertAPI = null;
        }

        private void CancelProcessingTaskIfExist()
        {
            if (ConvertAPI != null)
            {
                ConvertAPI.OnConvertProcessChanged -= OnConvertProcessChanged;
                ConvertAPI.OnConvertCompleted -= OnConvertCompleted;
                ConvertAPI.OnConvertFailed -= OnConvertFailed;

                ConvertAPI.Cancel();
              
                //Analysis_NetPow
                string methodName = "文件预览";
                string sonFuncName = ConfirmEventLocation();
                string actionTypeName = "双击打开";
                NetPowAnalysisManager.TrackCustomEventReport(methodName, sonFuncName, actionTypeName, "取消");
            }

            Progress = 0;
            ConvertAPI = null;
        }
        #endregion

        #region utils
        private void OpenFileInPDFEditor(string filePath)
        {
            try
            {
                var arg = new RelayCommandArg();
                arg.Paremeters.Add(filePath);
                arg.Paremeters.Add(new Action(() =>
                {
                    CloseProgressWindow();
                    Reset();
                    //Analysis_NetPow
                    string methodName = "文件预览";
                    string sonFuncName = ConfirmEventLocation();
                    string actionTypeName = "双击打开";
                    NetPowAnalysisManager.TrackCustomEventReport(methodName, sonFuncName, actionTypeName, "结束");
                }));
                App.Locator.PdfDocPreviewViewModel.DoubleClickOpenFileCmd.Execute(arg);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    CloseProgressWindow();
                    MessageBox.Show("文件打开失败", Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.OK);
                });
            }
        }

        /// <summary>
        /// Handlers are attached before Convert so early events are not missed. The window is shown
        /// last, because ShowDialog blocks when this already runs on the UI thread.
        /// </summary>
        private void ConvertWithProgress()
        {
            ConvertAPI = GenerateConvertTask();
            ConvertAPI.OnConvertProcessChanged += OnConvertProcessChanged;
            ConvertAPI.OnConvertCompleted += OnConvertCompleted;
            ConvertAPI.OnConvertFailed += OnConvertFailed;
            ConvertAPI.Convert();

            PrgressTips = GetProgressTips();

            ShowProgressWindow();
        }

        /// <summary>
        /// Derived classes that handle .ofd must return a real API. The null from this base would
        /// fail at the first event subscription.
        /// </summary>
        internal virtual API.PDFConvertAPI GenerateConvertTask()
        {
            return null;
        }

        internal PDFConvertArg GetPDFConvertArg()
        {
            var fileName = Path.GetFileNameWithoutExtension(SourcePath);
            var arg_type = GetArgType();
            var outputExtension = "pdf";
            var outputDir = GetOutputPath();

            var arg = new PDFConvertArg
            {
                FileNameWithoutExtension = fileName,
                FileFullPath = SourcePath,
                ConvertURL = Macros.ConvertToPDFAPIURL,
                TaskID = ++Macros.TaskIdIterator,
                Arg_Type = arg_type,
                SavePath = outputDir,
                OutPutExtension = outputExtension.TrimStart('.')
            };

            return arg;
        }

        private string GetOutputPath()
        {
            return PDFConverter.Tool.Utils.PathUtils.CreateFileDirectoryIfNeed("ProcessedFiles");
        }

        internal virtual string GetProgressTips()
        {
            return "文件加载中，请稍后...";
        }


        protected virtual string GetArgType()
        {
            return null;
        }

        private void ShowProgressWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // At most one progress window exists at a time. ShowDialog keeps this callback
                // open until the window closes.
                if (ProgressWindow == null)
                {
                    ProgressWindow = new ConvertProgressWindow
                    {
                        DataContext = this
                    };
                    ProgressWindow.ShowDialog();
                }
            });
        }

        private void CloseProgressWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (ProgressWindow != null)
                {
                    ProgressWindow.Close();
                    // Cleared so the next conversion creates a fresh window.
                    ProgressWindow = null;
                }
            });
        }

        /// <summary>
        /// Returns null with no source, the name for .pdf or .ofd, and an empty string for any
        /// other extension.
        /// </summary>
        private string ConfirmEventLocation()
        {
            if (string.IsNullOrEmpty(SourcePath))
            {
                return null;
            }

            string res = string.Empty;

            var extension = Path.GetExtension(SourcePath).ToLower();
            switch (extension)
            {
                case ".pdf":
                    res = "PDF预览";
                    break;
                case ".ofd":
                    res = "OFD预览";
                    break;
            }

            return res;
        }

        #endregion

        #region converting events handler

        #region override
        protected virtual void OnConvertProcessChanged(int id, float process)
        {
            Progress = process;
        }

        protected virtual void OnConvertCompleted(int id, string targetPath)
        {
            TargetPath = targetPath;

            // The bar is forced to 100 before the converted PDF is opened. The window closes in
            // the editor's callback passed from OpenFileInPDFEditor.
            Progress = 100;
            PrgressTips = "正在打开,请稍后...";

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                OpenFileInPDFEditor(TargetPath);

            });
        }

        protected virtual void OnConvertFailed(int id, string failedReason)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                CloseProgressWindow();

                //Analysis_NetPow
                string methodName = "文件预览";
                string sonFuncName = ConfirmEventLocation();
                string actionTypeName = "双击打开";
                NetPowAnalysisManager.TrackCustomEventReport(methodName, sonFuncName, actionTypeName, "失败");

                MessageBox.Show("文件打开失败", Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.OK);
            });
        }
        #endregion
        #endregion
    }
}
