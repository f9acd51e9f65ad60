using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using PDFConverter.Category;
using PDFConverter.Enums;
using PDFConverter.Models;
using Application = System.Windows.Application;
using DragEventArgs = System.Windows.DragEventArgs;
using Environment = System.Environment;
using MessageBox = System.Windows.MessageBox;
using Thread = System.Threading.Thread;
using System.ComponentModel;
using System.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using System.Dynamic;
using System.Windows.Forms;
using NetPowAnalysis;
using System.Windows.Media.Media3D;
using CommonLibrary.Log;
using Newtonsoft.Json;
using PDFConverter.Tool;
using PDFConverter.Utils;
using System.Windows.Controls;
using PDFConverter.Views;
using System.Management;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// Base for the conversion pages. Tasks wait in TaskQueue, and one background thread moves them
    /// into ConvertingQueue and runs at most MaxConcurrentTaskCount of them at a time. Subclasses
    /// supply the list, the task creation and the result hooks.
    /// </summary>
    public abstract class ConvertViewModelBase : ViewModelBase
    {
        /// <summary>
        /// 文件转换线程
        /// </summary>
        protected Thread UpdateThread;
        /// <summary>
        /// 最大的任务同时执行个数
        /// </summary>
        protected int MaxConcurrentTaskCount = 2;
        /// <summary>
        /// UI界面的任务队列（队尾处加，队头处减）
        /// </summary>
        protected LinkedQueue<ConvertTaskModel> TaskQueue = new LinkedQueue<ConvertTaskModel>();
        /// <summary>
        /// 完成转换的任务集合
        /// </summary>
        protected List<ConvertTaskModel> CompletedTasks = new List<ConvertTaskModel>();
        /// <summary>
        /// 正在执行的任务队列
        /// </summary>
        protected List<ConvertTaskModel> ConvertingQueue = new List<ConvertTaskModel>();
        /// <summary>
        /// 操作线程同步句柄(通知线程有任务添加，结束取消阻塞等)
        /// </summary>
        protected EventWaitHandle WaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// 所面临的lock object
        /// </summary>
        protected object LockObj = new object();

        private ConvertType _currentType;
        /// <summary>
        /// This may be null, and every member that reads it handles the null case.
        /// </summary>
        protected abstract ObservableCollection<ConvertTaskModel> CurrentList { get; }
        /// <summary>
        /// 转换功能类型（切换不同的转换功能）
        /// </summary>
        public ConvertType ShowConvertType
        {
            get => _currentType;
            set
            {
                _currentType = value;
                RaisePropertyChanged(() => ShowConvertType);
                // Guidance visibility depends on the list shown for the current type, so it is
                // re-raised on every switch.
                RaisePropertyChanged(nameof(IsDisplayGuidance));
            }
        }

        /// <summary>
        /// This is true both for an empty list (0 == 0) and when CurrentList is null (null ==
        /// null).
        /// </summary>
        public bool IsAllSelected => CurrentList?.Count(o => o.Selected) == CurrentList?.Count;

        public string SelectedCount
        {
            get
            {
                if (CurrentList == null) return "已选中(0/0)";
                return
                    $"已选中({CurrentList?.Where(o => o.Selected).ToList().Count}/{CurrentList?.Count})";
            }
        }

        /// <summary>
        /// 任务列表为空是否显示操作引导
        /// </summary>
        public bool IsDisplayGuidance
        {
            // A lifted comparison with null yields false, so the guidance is shown only for a
            // non-null list with no items.
            get => CurrentList?.Count <= 0;
            // The value is ignored. Assigning anything only makes bindings re-read the getter.
            set => RaisePropertyChanged(nameof(IsDisplayGuidance));
        }

        /// <summary>
        /// 输出目录
        /// </summary>
        private string outputCustomPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public string OutputCustomPath
        {
            get => outputCustomPath;
            set
            {
                outputCustomPath = value;
                RaisePropertyChanged(() => OutputCustomPath);
            }
        }

        private bool isOutputOriginalPath = true;
        public bool IsOutputOriginalPath
        {
            get => isOutputOriginalPath;
            set =>Set(ref isOutputOriginalPath, value);
        }

        /// <summary>
        /// 添加文件命令
        /// </summary>
        public RelayCommand<AddFileBehaviorEnum> AddFileCmd { get; set; }
        /// <summary>
        /// 清空任务列表命令
        /// </summary>
        public RelayCommand ClearAllTaskCmd { get; set; }
        /// <summary>
        /// 点击切换为 未转换 为 转换后 功能
        /// </summary>
        public RelayCommand<ConvertType> ClickToPDFCmd { get; set; }
        /// <summary>
        /// 右上角启动PDF转换客户端
        /// </summary>
        public RelayCommand<ConvertType> RightKeyCmd { get; set; }
        /// <summary>
        /// 开始转换全部命令
        /// </summary>
        public RelayCommand StartAllConvertCmd { get; set; }
        /// <summary>
        /// 选中文件命令
        /// </summary>
        public RelayCommand SelectFileCmd { get; set; }
        /// <summary>
        /// 全选命令
        /// </summary>
        public RelayCommand SelectAllCmd { get; set; }
        /// <summary>
        /// 文件拖动添加命令
        /// </summary>
        public RelayCommand<DragEventArgs> FileDropCmd { get; set; }
        /// <summary>
        /// 删除命令
        /// </summary>
        public RelayCommand<ConvertTaskModel> DeleteCmd { get; set; }
        /// <summary>
        /// 開始轉換命令
        /// </summary>
        public RelayCommand<ConvertTaskModel> StartConvertCmd { get; set; }
        /// <summary>
        /// 重試命令
        /// </summary>
        public RelayCommand<ConvertTaskModel> RetryConvertCmd { get; set; }
        /// <summary>
        /// 打開文件命令
        /// </summary>
        public RelayCommand<ConvertTaskModel> OpenFileCmd { get; set; }
        /// <summary>
        /// 打開文件目地的命令
        /// </summary>
        public RelayCommand<ConvertTaskModel> OpenFileDirectoryCmd { get; set; }
        public RelayCommand<ConvertTaskModel> RateCmd { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ConvertViewModelBase()
        {
            // The tokens must match the ones senders use, or the handlers never fire.
            Messenger.Default.Register<object>(this, "itemFileDelete", ItemFileDeleteMethod);
            //注册Main中调用修改的ReminNum参数
            Messenger.Default.Register<object>(this, "ReminChanged", OnReminChanged);
            SelectAllCmd = new RelayCommand(SelectAll, CanSelectAll);
            AddFileCmd = new RelayCommand<AddFileBehaviorEnum>(AddFileMethodAsync, CanAddFileMethod);
            ClearAllTaskCmd = new RelayCommand(ClearAllTask, CanClearAllTask);
            ClickToPDFCmd = new RelayCommand<ConvertType>(ClickToPDFMethod);
            StartAllConvertCmd = new RelayCommand(StartAllConvert, CanStartAllConvert);
            FileDropCmd = new RelayCommand<DragEventArgs>(FileDropMethod);
            SelectFileCmd = new RelayCommand(SelectFileMethod);
            RightKeyCmd = new RelayCommand<ConvertType>(RightKeyMethod);
            DeleteCmd = new RelayCommand<ConvertTaskModel>(DeleteTask, CanDeleteTask);
            StartConvertCmd =
                new RelayCommand<ConvertTaskModel>(StartConvert, CanStartConvert);
            RetryConvertCmd = new RelayCommand<ConvertTaskModel>(Retry, CanBeRetried);
            OpenFileCmd = new RelayCommand<ConvertTaskModel>(OpenFile, CanOpenFile);
            OpenFileDirectoryCmd =
                new RelayCommand<ConvertTaskModel>(OpenFileDirectory, CanOpenFileDirectory);
            RateCmd = new RelayCommand<ConvertTaskModel>(Rate, CanRate);
            // 启用更新线程
            StartUpdateThread();
        }

        /// <summary>
        /// 开启线程
        /// </summary>
        private void StartUpdateThread()
        {
            // This loop never exits. WaitHandle is an AutoResetEvent, so several Set calls made
            // before a wait count as one wake-up. That is enough because the loop keeps dequeuing
            // until the queue is empty.
            UpdateThread = new Thread(() =>
            {
                while (true)
                {
                    // Any Set can wake this wait, including adds and deletes. The slot count is
                    // therefore re-checked after every wake-up.
                    while (ConvertingQueue.Count >= MaxConcurrentTaskCount)
                    {
                        WaitHandle.WaitOne(); //wait for set or Close     
                    }

                    var hasTask = false;
                    ConvertTaskModel nextTask = null;
                    lock (LockObj)
                    {
                        hasTask = TaskQueue.Count > 0;
                        if (hasTask)
                        {
                            nextTask = TaskQueue.Dequeue();
                        }
                    }

                    if (hasTask)
                    {
                        // The task is added here before Execute is called. The completion handler
                        // removes it from ConvertingQueue, so a late add would leave a finished
                        // task holding a slot for good.
                        lock (LockObj) ConvertingQueue.Add(nextTask);
                        // Execute is called on this worker thread, not on the UI thread.
                        nextTask.Execute();
                    }
                    else //没有任何任务的时候进入睡眠状态（有任务时唤醒）
                    {
                        // The thread idles here until StartConvert, Retry, StartAllConvert,
                        // DeleteTask or a finishing task calls Set.
                        WaitHandle.WaitOne(); //wait for set or Close     
                    }
                }
            })
            { IsBackground = true, Name = KeepAliveThreadName() };
            UpdateThread.Start();
        }

        /// <summary>
        /// This is called from the base constructor, before the derived constructor body runs.
        /// Overrides must not depend on fields that the derived constructor sets.
        /// </summary>
        protected abstract string KeepAliveThreadName();

        /// <summary>
        /// 判断是否可以清空任务
        /// </summary>
        /// <returns>任务集合</returns>
        protected virtual bool CanClearAllTask()
        {
            if (CurrentList == null)
            {
                return false;
            }

            // Only tasks that are neither loading nor executing can be cleared.
            var clearableTasks = CurrentList.Where(p => p.LoadState != LoadState.Loading
                                         && p.ExecuteState != ExecuteState.Executing).ToList();

            if (clearableTasks.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 清空任务
        /// </summary>
        protected virtual void ClearAllTask()
        {
            var clears = MessageBox.Show("您确定清空当前任务列表吗？只有当前未进行中的任务可被清除哦",
                Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.YesNo);
            if (!clears.Equals(MessageBoxResult.Yes))
            {
                return;
            }

            // The loop iterates a copy because items are removed from CurrentList inside it. Each
            // removed task is also taken out of TaskQueue under the lock so the worker cannot pick
            // it up, and it is unsubscribed from change tracking.
            new List<ConvertTaskModel>(CurrentList).ForEach(taskModel =>
            {
                if (taskModel.ExecuteState != ExecuteState.Executing &&
                     taskModel.LoadState != LoadState.Loading)
                {
                    CurrentList.Remove(taskModel);
                    lock (LockObj) TaskQueue.Remove(taskModel);
                    taskModel.PropertyChanged -= ConvertTaskModel_PropertyChanged;
                }
            });
            SelectAllCmd.RaiseCanExecuteChanged();
            ClearAllTaskCmd.RaiseCanExecuteChanged();
            StartAllConvertCmd.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(IsAllSelected));
            RaisePropertyChanged(nameof(SelectedCount));
            RaisePropertyChanged(nameof(IsDisplayGuidance));
        }

        /// <summary>
        /// 点击转换按钮点击事件
        /// </summary>
        /// <param name="p"></param>
        protected virtual void ClickToPDFMethod(ConvertType p)
        {
            ShowConvertType = p;
            SelectAllCmd.RaiseCanExecuteChanged();
            ClearAllTaskCmd.RaiseCanExecuteChanged();
            StartAllConvertCmd.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(IsAllSelected));
            RaisePropertyChanged(nameof(SelectedCount));

            // 切换转换类型完成
            var mod = "PDF转换";
            var location = ConfirmFunSwitchEventActionType();
            // The analytics location string comes from the subclass.
            NetPowAnalysisManager.TrackCustomEventReport(mod, "", location, "");
        }

        /// <summary>
        /// 判断是否可以开始全部转换
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanStartAllConvert() =>
                CurrentList != null && CurrentList?.Where(v => v.ExecuteState == ExecuteState.Prepared && v.Selected)
                    .Count() >
                0;

        /// <summary>
        /// 开始全部转换
        /// </summary>
        protected virtual void StartAllConvert()
        {
            // The loop iterates a copy because Wait() may change state that list bindings react
            // to.
            new List<ConvertTaskModel>(CurrentList).ForEach(taskModel =>
            {
                if (taskModel.ExecuteState == ExecuteState.Prepared && taskModel.Selected)
                {
                    // Wait() runs before Enqueue, so the worker cannot dequeue and execute the
                    // task before Wait() has run.
                    taskModel.Wait();
                    lock (LockObj) TaskQueue.Enqueue(taskModel);
                    WaitHandle.Set();
                }
            });
        }
        public void JudgeConvert()
        {
        }

        /// <summary>
        /// 选择文件导出路径
        /// </summary>
        protected virtual void SelectFileMethod()
        {
            var dialog = new FolderBrowserDialog();
            // On cancel the output path stays unchanged.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                OutputCustomPath = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// 判断是否可以全选
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanSelectAll()
        {
            if (CurrentList == null)
            {
                return false;
            }

            // Select-all is blocked while any task is loading or executing.
            return CurrentList.Where(o => o.LoadState == LoadState.Loading || o.ExecuteState == ExecuteState.Executing)
                .ToList().Count <=
                   0;
        }

        /// <summary>
        /// 全选
        /// </summary>
        protected virtual void SelectAll()
        {
            if (CurrentList == null)
            {
                return;
            }

            var selected = false;
            // This toggles the selection: if every task is selected, all are cleared, otherwise
            // all are selected. An empty list takes the clear branch, which does nothing.
            if (CurrentList.Where(o => o.Selected).ToList().Count == CurrentList?.Count)
            {
                selected = false;
            }
            else
            {
                selected = true;
            }

            // Each assignment to Selected raises PropertyChanged, which
            // ConvertTaskModel_PropertyChanged handles.
            CurrentList?.ToList().ForEach(o => { o.Selected = selected; });
            SelectAllCmd.RaiseCanExecuteChanged();
            ClearAllTaskCmd.RaiseCanExecuteChanged();
            StartAllConvertCmd.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(IsAllSelected));
            RaisePropertyChanged(nameof(SelectedCount));
        }

        /// <summary>
        /// 单个任务删除判定
        /// </summary>
        /// <param name="convertTaskModel"></param>
        /// <returns></returns>
        protected virtual bool CanDeleteTask(ConvertTaskModel convertTaskModel) =>
            convertTaskModel?.CanBeDeleted() == true;

        /// <summary>
        /// 单个任务删除
        /// </summary>
        /// <param name="convertTaskModel"></param>
        protected virtual void DeleteTask(ConvertTaskModel convertTaskModel)
        {
            var messageBoxResult = MessageBox.Show("您确定要删除当前转换任务吗? 该操作不会删除您已转换完成的文件",
                Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButton.YesNo);
            if (!messageBoxResult.Equals(MessageBoxResult.Yes))
            {
                return;
            }

            // 埋点：删除已转换文件
            var mod = "PDF转换";
            var location = ConfirmEventLocation();
            var @event = "删除文件";

            // Removing from TaskQueue under the lock keeps a deleted task from being started
            // later.
            if (CurrentList.Contains(convertTaskModel))
            {
                CurrentList.Remove(convertTaskModel);
            }

            lock (LockObj) TaskQueue.Remove(convertTaskModel);
            // This wakes the worker so it re-checks the queue and the slot count.
            WaitHandle.Set();
            SelectAllCmd.RaiseCanExecuteChanged();
            ClearAllTaskCmd.RaiseCanExecuteChanged();
            StartAllConvertCmd.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(IsAllSelected));
            RaisePropertyChanged(nameof(SelectedCount));
            RaisePropertyChanged(nameof(IsDisplayGuidance));
            NetPowAnalysisManager.TrackCustomEventReport(mod, location, @event, "");
        }

        /// <summary>
        /// 单个任务是否开始判定
        /// </summary>
        /// <param name="convertTaskModel"></param>
        /// <returns></returns>
        protected virtual bool CanStartConvert(ConvertTaskModel convertTaskModel) =>
            convertTaskModel?.CanBeStarted() == true;

        /// <summary>
        /// 单个任务开始
        /// </summary>
        /// <param name="taskModel"></param>
        protected virtual void StartConvert(ConvertTaskModel taskModel)
        {
            // Same order as StartAllConvert: Wait() first, then enqueue, then wake the worker.
            taskModel.Wait();
            lock (LockObj) TaskQueue.Enqueue(taskModel);
            WaitHandle.Set();
        }

        /// <summary>
        /// 判断转换失败后的任务是否可以重试
        /// </summary>
        /// <param name="convertTaskModel"></param>
        /// <returns></returns>
        protected virtual bool CanBeRetried(ConvertTaskModel convertTaskModel) =>
            convertTaskModel?.CanBeRetried() == true;

        /// <summary>
        /// 转换失败后的任务重试一次
        /// </summary>
        /// <param name="taskModel"></param>
        protected virtual void Retry(ConvertTaskModel taskModel)
        {
            // The same task object is queued again for another run.
            taskModel.Wait();
            lock (LockObj) TaskQueue.Enqueue(taskModel);
            WaitHandle.Set();
        }

        /// <summary>
        /// 任务集合是否可被打开
        /// </summary>
        /// <param name="convertTaskModel"></param>
        /// <returns></returns>
        protected virtual bool CanOpenFile(ConvertTaskModel convertTaskModel) =>
            convertTaskModel?.CanBeOpened() == true;

        /// <summary>
        /// 打开任务集合
        /// </summary>
        /// <param name="convertTaskModel"></param>
        protected virtual void OpenFile(ConvertTaskModel convertTaskModel)
        {
            convertTaskModel.OpenFile();
        }

        /// <summary>
        /// 任务集合目标目录是否可以打开
        /// </summary>
        /// <param name="convertTaskModel"></param>
        /// <returns></returns>
        protected virtual bool CanOpenFileDirectory(ConvertTaskModel convertTaskModel) =>
            convertTaskModel?.CanBeOpenedDirectory() == true;

        /// <summary>
        /// 打开任务集合目标目录
        /// </summary>
        /// <param name="convertTaskModel"></param>
        protected virtual void OpenFileDirectory(ConvertTaskModel convertTaskModel)
        {
            convertTaskModel.OpenFileDirectory();
        }

        /// <summary>
        /// 是否可以评级任务
        /// </summary>
        /// <param name="convertTaskModel"></param>
        /// <returns></returns>
        protected virtual bool CanRate(ConvertTaskModel convertTaskModel) => convertTaskModel?.CanBeRated() == true;

        /// <summary>
        /// 评级任务
        /// </summary>
        /// <param name="convertTaskModel"></param>
        protected abstract void Rate(ConvertTaskModel convertTaskModel);

        /// <summary>
        /// 任务集合删除
        /// </summary>
        /// <param name="obj"></param>
        protected abstract void ItemFileDeleteMethod(object obj);
        protected abstract bool CanAddFileMethod(AddFileBehaviorEnum AddFileBehavior);
        protected abstract void AddFileMethodAsync(AddFileBehaviorEnum AddFileBehavior);
        protected abstract void FileDropMethod(DragEventArgs e);
        protected abstract void RightKeyMethod(ConvertType p);


        /// <summary>
        /// 剩余可用次数
        /// </summary>
        public int ReminingTime
        {
            get
            {

                // VIP LimitlessTime or Limited gives int.MaxValue, Number gives the account's
                // remaining count, and any other VIP type gives 0. Non-VIP users fall back to
                // GetUseCount(). Nothing is cached, and OnReminChanged refreshes the bindings.
                if (EasyPay.UserAccountHelper.DefaultAccount.User != null && EasyPay.UserAccountHelper.DefaultAccount.User.IsVIP)
                    switch (EasyPay.UserAccountHelper.DefaultAccount.User.CurrentVipType)
                    {
                        case EasyPay.VipType.LimitlessTime:
                        case EasyPay.VipType.Limited:
                            return Int32.MaxValue;
                        case EasyPay.VipType.Number:
                            return EasyPay.UserAccountHelper.DefaultAccount.User.UserRemainingNumber;
                        default:
                            return 0;
                    }
                return App.Locator.Main.GetUseCount();
            }
        }

        /// <summary>
        /// 剩余可用次数显示
        /// </summary>
        public string ReminingTimeShow
        {
            get
            {
                // This mirrors ReminingTime for display: "∞" for unlimited types, and an empty
                // string for unknown VIP types.
                if (EasyPay.UserAccountHelper.DefaultAccount.User != null && EasyPay.UserAccountHelper.DefaultAccount.User.IsVIP)
                    switch (EasyPay.UserAccountHelper.DefaultAccount.User.CurrentVipType)
                    {
                        case EasyPay.VipType.LimitlessTime:
                        case EasyPay.VipType.Limited:
                            return "∞";
                        case EasyPay.VipType.Number:
                            return EasyPay.UserAccountHelper.DefaultAccount.User.UserRemainingNumber.ToString();
                        default:
                            return String.Empty;
                    }
                return App.Locator.Main.GetUseCount().ToString();
            }
        }

        /// <summary>
        /// 产生新任务
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        protected virtual BaseTaskModel GenerateNewTask(FileInfo fileInfo)
        {
            Logger.LogInfo(MethodInfo.GetCurrentMethod().DeclaringType.FullName + " " + MethodInfo.GetCurrentMethod().Name);
            ConvertTaskModel convertTaskModel = CreateTaskModel(fileInfo);
            // A null task means nothing is added and no command state is refreshed.
            if (convertTaskModel == null)
            {
                return null;
            }

            AddGeneratedTask(convertTaskModel);
            // The subscription is what frees a concurrency slot when the task finishes. Without it
            // ConvertingQueue never shrinks and the worker blocks once it is full.
            convertTaskModel.PropertyChanged += ConvertTaskModel_PropertyChanged;
            SelectAllCmd.RaiseCanExecuteChanged();
            ClearAllTaskCmd.RaiseCanExecuteChanged();
            StartAllConvertCmd.RaiseCanExecuteChanged();
            App.ClearExeAction();
            RaisePropertyChanged(nameof(IsDisplayGuidance));
            return convertTaskModel;
        }

        protected abstract ConvertTaskModel CreateTaskModel(FileInfo fileInfo);

        protected abstract void AddGeneratedTask(ConvertTaskModel taskModel);

        /// <summary>
        /// 判定任务集合是否存在
        /// </summary>
        /// <param name="taskModels"></param>
        /// <param name="taskModel"></param>
        /// <returns></returns>
        protected bool CheckTaskExistState(List<ConvertTaskModel> taskModels, ConvertTaskModel taskModel)
        {
            // SourcePath uses ordinal string equality, so "C:\a.pdf" and "c:\a.pdf" count as
            // different tasks.
            var existingTask = taskModels.FirstOrDefault(p => p.SourcePath == taskModel.SourcePath);
            if (existingTask != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 任务状态变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ConvertTaskModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as exact strings. UI refreshes go through
            // Dispatcher.Invoke whatever thread raised the change, and the caller blocks until
            // they run.
            var taskModel = sender as ConvertTaskModel;
            if (e.PropertyName.Equals("ExecuteState"))
            {
                // Success and failure both free a slot. The task moves to CompletedTasks under the
                // lock, and Set wakes a worker waiting on a full ConvertingQueue.
                if (taskModel.ExecuteState == ExecuteState.Succeed || taskModel.ExecuteState == ExecuteState.Failed)
                {
                    lock (LockObj)
                    {
                        CompletedTasks.Add(taskModel);
                        ConvertingQueue.Remove(taskModel);
                    }
                    // 继续允许添加任务
                    WaitHandle.Set();
                }

                if (taskModel.ExecuteState == ExecuteState.Succeed)
                {
                    ConvertTaskSucceed(taskModel);

                    //上传成功任务到图表
                    if (ConvertingQueue.Count == 0 && TaskQueue.Count == 0)
                    {
                        // Example: 3 succeeded out of 4 completed gives 0.75. CompletedTasks
                        // cannot be empty here because the current task was just added.
                        float successRate = (float)(CompletedTasks.FindAll(delegate (ConvertTaskModel o)
                        {
                            return o.ExecuteState == ExecuteState.Succeed;
                        }).ToList().Count * 1.0 / CompletedTasks.Count);

                        AllConvertTaskCompleted(successRate);

                        // Cleared so the next batch's rate starts from zero.
                        CompletedTasks.Clear();
                    }
                }

                if (taskModel.ExecuteState == ExecuteState.Failed)
                {
                    ConvertTaskFailed(taskModel);
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectAllCmd.RaiseCanExecuteChanged();
                    ClearAllTaskCmd.RaiseCanExecuteChanged();
                    StartAllConvertCmd.RaiseCanExecuteChanged();
                    StartConvertCmd.RaiseCanExecuteChanged();
                    RetryConvertCmd.RaiseCanExecuteChanged();
                    DeleteCmd.RaiseCanExecuteChanged();
                    OpenFileCmd.RaiseCanExecuteChanged();
                    OpenFileDirectoryCmd.RaiseCanExecuteChanged();
                    RateCmd.RaiseCanExecuteChanged();
                });
            }
            else if (e.PropertyName.Equals("Selected"))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SelectAllCmd.RaiseCanExecuteChanged();
                    ClearAllTaskCmd.RaiseCanExecuteChanged();
                    StartAllConvertCmd.RaiseCanExecuteChanged();
                    RaisePropertyChanged(nameof(IsAllSelected));
                    RaisePropertyChanged(nameof(SelectedCount));
                });
            }
            else if (e.PropertyName.Equals("LoadState"))
            {
                // Only clear-all depends on LoadState.
                Application.Current.Dispatcher.Invoke(() => { ClearAllTaskCmd.RaiseCanExecuteChanged(); });
            }

        }

        /// <summary>
        /// This handles the "ReminChanged" message and refreshes both remaining-count properties.
        /// </summary>
        protected void OnReminChanged(object obj)
        {
            RaisePropertyChanged(() => ReminingTime);
            RaisePropertyChanged(() => ReminingTimeShow);
        }


        /// <summary>
        /// The three hooks below are called from ConvertTaskModel_PropertyChanged on whatever
        /// thread raised the state change.
        /// </summary>
        protected abstract void ConvertTaskSucceed(ConvertTaskModel convertTaskModel);

        protected abstract void ConvertTaskFailed(ConvertTaskModel convertTaskModel);

        protected abstract void AllConvertTaskCompleted(float successRate);


        /// <summary>
        /// 切换转换类型的事件统计
        /// </summary>
        /// <returns></returns>
        protected abstract string ConfirmFunSwitchEventActionType();

        /// <summary>
        /// 操作页（临时命名）中代表不同操作的参数
        /// </summary>
        /// <returns></returns>
        protected abstract string ConfirmEventLocation();
    }
}
