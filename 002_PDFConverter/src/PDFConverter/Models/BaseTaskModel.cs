using PDFConverter.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Range = CommonLibrary.Models.Range;

namespace PDFConverter.Models
{
    public abstract class BaseTaskModel : BaseModel
    {

        /// <summary>
        /// A null or whitespace value assigned later is replaced by this same default, so the
        /// property never holds an empty selection.
        /// </summary>
        private string selectPageToConvert = "全部";
        /// <summary>
        ///当前任务转换的部分
        /// </summary>
        public string SelectPageToConvert
        {
            get { return selectPageToConvert; }
            set 
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = "全部";
                }
                selectPageToConvert = value; 
                OnPropertyChanged(nameof(SelectPageToConvert));
            }
        }

        /// <summary>
        /// 任务ID
        /// </summary>
        public int TaskId { get; private set; }

        private string fileName;

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value;OnPropertyChanged(nameof(FileName)); }
        }

        private long fileSize;
       
        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value;OnPropertyChanged(nameof(FileSize)); }
        }

        private bool selected=true;

        /// <summary>
        /// 作为参数是否被选中
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set { selected = value;OnPropertyChanged(nameof(Selected)); }
        }

        private int totalPage;

        /// <summary>
        /// 文件总页数
        /// </summary>
        public int TotalPage
        {
            get { return totalPage; }
            set { totalPage = value;OnPropertyChanged(nameof(TotalPage));}
        }

        private string sourcePath;

        /// <summary>
        /// 源文件路径
        /// </summary>
        public string SourcePath
        {
            get { return sourcePath; }
            set { sourcePath = value;OnPropertyChanged(nameof(SourcePath)); }
        }

        private string mediumPath;

        /// <summary>
        /// 加载文件后转存到临时文件夹的中转文件
        /// </summary>
        public string MediumPath
        {
            get { return mediumPath; }
            // Unlike the other properties, this setter raises no change notification.
            set { mediumPath = value;}
        }

        private string targetPath;

        /// <summary>
        /// 执行完成后较终输出路径
        /// </summary>
        public string TargetPath
        {
            get { return targetPath; }
            set { targetPath = value; OnPropertyChanged(nameof(TargetPath)); }
        }

        private LoadState loadState;

        /// <summary>
        /// 加载状态
        /// </summary>
        public LoadState LoadState
        {
            get { return loadState; }
            set
            {
                loadState = value;
                OnPropertyChanged(nameof(LoadState));
                // DisplayStatus is one shared instance changed in place. Its own change is raised
                // explicitly because the reference never changes, and bindings would otherwise not
                // re-read it.
                DisplayStatus.LoadState = value;
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        private string loadFailedReason=string.Empty;

        /// <summary>
        /// 加载失败的原因
        /// </summary>
        public string LoadFailedReason
        {
            get { return loadFailedReason; }
            set { loadFailedReason = value;OnPropertyChanged(nameof(LoadFailedReason)); }
        }

        private ExecuteState executeState;
        /// <summary>
        /// 执行状态
        /// </summary>
        public ExecuteState ExecuteState
        {
            get { return executeState; }
            set
            {
                executeState = value;
                OnPropertyChanged(nameof(ExecuteState));
                // This mirrors the execute state into the same DisplayStatus instance, as
                // LoadState does above.
                DisplayStatus.ExecuteState = value;
                OnPropertyChanged(nameof(DisplayStatus));
            }
        }

        private string executeFailedReason=string.Empty;
        /// <summary>
        /// 执行失败的原因
        /// </summary>
        public string ExecuteFailedReason
        {
            get { return executeFailedReason; }
            set { executeFailedReason = value;OnPropertyChanged(nameof(ExecuteFailedReason)); }
        }

        /// <summary>
        /// This instance is created once and never replaced; only its two fields change.
        /// </summary>
        private DisplayStatus displayStatus=new DisplayStatus(LoadState.None,ExecuteState.None);
        /// <summary>
        /// 加载状态和执行状态以外的状态信息
        /// </summary>
        public DisplayStatus DisplayStatus
        {
            get { return displayStatus; }
        }

        private float executeProgress;
        /// <summary>
        /// 执行进度
        /// </summary>
        public float ExecuteProgress
        {
            get { return executeProgress; }
            set 
            {
                // Out-of-range values are clamped. For example, 1.5 becomes 1 and -0.2 becomes 0,
                // so the stored progress is always a fraction between 0 and 1.
                if (value > 1)
                {
                    value = 1;
                }
                if (value < 0)
                {
                    value = 0;
                }
                executeProgress = value;
                Console.WriteLine(executeProgress);
                OnPropertyChanged(nameof(ExecuteProgress));
                // The formatted text is derived from ExecuteProgress, so its change is raised here
                // as well.
                OnPropertyChanged(nameof(ExecuteProgressFormat));
            }
        }

        /// <summary>
        /// 小数转换为整数百分比
        /// </summary>
        public string ExecuteProgressFormat
        {
            get
            {
                // The "0" format rounds to a whole number. For example, 0.456 becomes 45.6, which
                // displays as "46".
                float progress = ExecuteProgress * 100;
                return progress.ToString("0");
            }
        }

        private Range range = new Range(0, 1);

        /// <summary>
        /// 要转换的页码范围
        /// </summary>
        public Range Range
        {
            get { return range; }
            set { range = value; OnPropertyChanged(nameof(Range)); }
        }

        private string tempFilePath;

        /// <summary>
        /// 输出文件路径
        /// </summary>
        public string TempFilePath
        {
            get { return tempFilePath; }
            set { tempFilePath = value;OnPropertyChanged(nameof(TempFilePath)); }
        }

        /// <summary>
        /// 转换任务
        /// </summary>
        public Task ConvertTask { get; private set; }

        /// <summary>
        /// 令牌
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }

        /// <summary>
        /// Both null and empty paths throw ArgumentNullException.
        /// </summary>
        public BaseTaskModel(string sourcePath)
        {
            if (string.IsNullOrEmpty(sourcePath))
            {
                throw new ArgumentNullException(nameof(sourcePath));
            }
            
            SourcePath = sourcePath;
            // The counter is incremented before it is read, so the first task gets the starting
            // value plus one.
            TaskId = ++API.Macros.TaskIdIterator;
            // LoadFile is virtual and runs before any derived constructor body. Values that
            // subclasses assign in their constructors, such as APIUrl or ConvertType, are not yet
            // set while loading.
            LoadFile();
        }

        ~BaseTaskModel()
        {

        }

        #region ValidateMethod
        /// <summary>
        /// 验证文件是否可以开始任务
        /// </summary>
        /// <returns></returns>
        internal virtual bool CanBeStarted()
        {
            // A task can start only when the source file still exists and loading has left it in
            // the Prepared state.
            if (!CheckFileExist(SourcePath))
            {
                return false;
            }
            if (ExecuteState == ExecuteState.Prepared)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 验证文件是否可以重试
        /// </summary>
        /// <returns></returns>
        internal virtual bool CanBeRetried()
        {
            // Retry needs the source file to be present and the previous run to have ended in
            // Failed.
            if(!CheckFileExist(SourcePath))
            {
                return false;
            }
            if (ExecuteState == ExecuteState.Failed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 验证文件是否可以删除
        /// </summary>
        /// <returns></returns>
        internal virtual bool CanBeDeleted()
        {
            // Deletion is refused while loading or converting is in progress. Every other state
            // allows it.
            if (LoadState == LoadState.Loading)
            {
                return false;
            }
            if (ExecuteState == ExecuteState.Executing)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 验证文件能否被打开
        /// </summary>
        /// <returns></returns>
        internal virtual bool CanBeOpened()
        {
            return true;
        }
        /// <summary>
        /// 验证文件业能否被在默认文件夹显示  
        /// </summary>
        /// <returns></returns>
        internal virtual bool CanBeOpenedDirectory()
        {
            return CanBeOpened();
        }

        /// <summary>
        /// 验证文件能否在网页上被打开进行评价
        /// </summary>
        /// <returns></returns>
        internal virtual bool CanBeRated()
        {
            return CanBeOpened();
        }
        #endregion

        #region HelpMethod

        protected bool CheckFileExist(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }
            if (!File.Exists(filePath))
            {
                return false;
            }
            return true;
        }

        protected bool CheckDirectoryExist(string directory)
        {
            if (string.IsNullOrEmpty(directory))
            {
                return false;
            }
            if (!Directory.Exists(directory))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region FileOperator

        internal void OpenFile()
        {
            OpenFileInBorwser(TargetPath);
        }

        internal void OpenFileDirectory()
        {
            OpenFileDirectoryInBrowser(TargetPath);
        }

        protected virtual void OpenFileDirectoryInBrowser(string filePath)
        {
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                MessageBox.Show("文件夹打开失败！文件夹不存在", Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.OK);
                return;
            }

            // The "/select," argument makes Explorer open the containing folder with this file
            // highlighted.
            Process.Start("Explorer", "/select," + filePath);
        }

        protected virtual void OpenFileInBorwser(string filePath)
        {
            bool isFile = CheckFileExist(filePath);
            bool isDirectory = CheckDirectoryExist(filePath);
            if (!isFile && !isDirectory)
            {
                MessageBox.Show("打开失败！文件或文件夹不存在", Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.OK);
                return;
            }
            // The path is handed to the shell, so a file opens in its associated application and a
            // folder opens in Explorer.
            Process.Start(filePath);
        }

        #endregion

        /// <summary>
        /// 加载需要转换的文件
        /// </summary>
        internal virtual void LoadFile()
        {
            // If the source file is missing, the method returns here. LoadState stays Loading and
            // FileSize keeps its previous value.
            LoadState = LoadState.Loading;
            FileName = Path.GetFileName(sourcePath);
            if (!CheckFileExist(sourcePath))
            {
                return;
            }
            FileInfo fileInfo = new FileInfo(sourcePath);
            FileSize = fileInfo.Length;
        }

        /// <summary>
        /// 执行转换
        /// </summary>
        internal abstract void Execute();

        /// <summary>
        /// 取消转换
        /// </summary>
        internal virtual void Cancel()
        {
            // This does nothing when no token source exists. When one does exist, ConvertTask is
            // dereferenced and must be non-null.
            if (CancellationTokenSource != null) 
            {
                if (!ConvertTask.IsCanceled)
                {
                    CancellationTokenSource.Cancel();
                }
            }
        }

        /// <summary>
        /// 加载文件属性
        /// </summary>
        internal abstract void LoadAttributes();

        /// <summary>
        /// 等待转换
        /// </summary>
        internal virtual void Wait()
        {
            ExecuteState = ExecuteState.Waiting;
        }
    }
}
