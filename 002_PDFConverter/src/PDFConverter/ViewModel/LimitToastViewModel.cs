using EasyPay;
using EasyPay.ViewModel;
using GalaSoft.MvvmLight.Command;
using NetPowAnalysis;
using PDFConverter.LimitToast;
using PDFConverter.Utils;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// 会员限制弹窗
    /// </summary>
    public class LimitToastViewModel : VipBaseViewModel
    {
        /// <summary>
        /// The setter always raises PropertyChanged, even when the new height equals the old one.
        /// </summary>
        private float windowHeight;

        public float WindowHeight
        {
            get
            {
                return windowHeight;
            }
            set
            {
                windowHeight = value;
                RaisePropertyChanged("WindowHeight");
            }
        }

        /// <summary>
        /// 标题(根据需求展示的文字)
        /// </summary>
        private string titleText;
        public string TitleText
        {
            get
            {
                return titleText;
            }
            set
            {
                titleText = value;
                RaisePropertyChanged("TitleText");
            }
        }
        /// <summary>
        /// 统计打开弹窗的事件类型
        /// </summary>

        private string eventActionType;
        /// <summary>
        /// No change notification is raised here. The value is only read when one of the buttons
        /// below is clicked, and is passed to the analytics calls.
        /// </summary>
        public string EventActionType
        {
            get
            {
                return eventActionType;
            }
            set
            {
                eventActionType = value;
            }
        }

        /// <summary>
        /// 统计打开弹窗的功能来源
        /// </summary>

        private string funcSource;
        /// <summary>
        /// Like EventActionType, this raises no notification. It is used for reporting and is also
        /// passed to ShowPurchaseView as the source.
        /// </summary>
        public string FunctionSource
        {
            get
            {
                return funcSource;
            }
            set
            {
                funcSource = value;
            }
        }

        /// <summary>
        /// 转换是否完成
        /// </summary>
        private bool isTransComplet;
        public bool IsTransComplet
        {
            get { return isTransComplet; }
            set
            {
                isTransComplet = value;
                RaisePropertyChanged("IsTransComplet");
            }
        }

        /// <summary>
        /// 根据成功失败判断是绿勾还是红叉图片
        /// </summary>
        private string isShowErrorImage;
        public string IsShowErrorImage
        {
            get
            {
                return isShowErrorImage;
            }
            set
            {
                isShowErrorImage = value;
                RaisePropertyChanged("IsShowErrorImage");
            }
        }
        /// <summary>
        /// 根据转换成功失败 展示对应的红叉绿勾
        /// </summary>
        private bool isShowError;
        /// <summary>
        /// The setter never notifies for IsShowError itself. It only picks the icon path through
        /// IsShowErrorImage, which does notify. IsShowErrorImage stays null until this is set once.
        /// </summary>
        public bool IsShowError
        {
            get
            {
                return isShowError;
            }
            set
            {
                isShowError = value;
                if (IsShowError)
                    this.IsShowErrorImage = "pack://application:,,,/PDFConverter;component/Images/icon_frustrated.png";
                else
                    this.IsShowErrorImage = "pack://application:,,,/PDFConverter;component/Images/icon_complet.png";
            }
        }


        private string compTitleText;
        /// <summary>
        /// 成功或者失败的标题
        /// </summary>
        public string CompTitleText
        {
            get
            {
                return compTitleText;
            }
            set
            {
                compTitleText = value;
                RaisePropertyChanged("CompTitleText");
            }
        }


        /// <summary>
        /// 是否立即开通Vip
        /// </summary>
        private bool isRightNowBuy;
        /// <summary>
        /// This raises no notification. OpenVipAction sets it to true before it closes the window,
        /// so code that reads it after the close sees the choice.
        /// </summary>
        public bool IsRightNowBuy
        {
            get { return isRightNowBuy; }
            set { isRightNowBuy = value; }
        }

        #region ItemsSource 绑定集合
        /// <summary>
        /// This collection is filled once by the constructor. The view below is created lazily from
        /// it and kept, so later edits to itemData show through the same view.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<LimitDataModel> itemData = new System.Collections.ObjectModel.ObservableCollection<LimitDataModel>();

        private System.ComponentModel.ICollectionView toastViewData;

        public System.ComponentModel.ICollectionView ToastViewData
        {
            get
            {
                if (toastViewData == null)
                {
                    toastViewData = System.Windows.Data.CollectionViewSource.GetDefaultView(itemData);
                }
                return toastViewData;
            }
        }
        #endregion

        #region Command
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand OpenCommand { get; set; }
        public RelayCommand IknowCommand { get; set; }
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public LimitToastViewModel() : base()
        {
            // The list is filled before the commands are created. Calling GetListBoxSource again
            // would append the same five entries a second time.
            GetListBoxSource();
            CloseCommand = new RelayCommand(OnClose);
            OpenCommand = new RelayCommand(OpenVipAction);
            IknowCommand = new RelayCommand(InkonwAction);
        }

        /// <summary>
        /// 关掉弹窗逻辑
        /// </summary>
        /// <param name="limitToastControlWindow"></param>
        public void WindowTripCloseAction(LimitToastControl limitToastControlWindow)
        {


        }

        /// <summary>
        /// 点击关闭按钮
        /// </summary>
        public void OnClose()
        {

            // Which label is sent depends on IsTransComplet. EventActionType and FunctionSource
            // must be set by the opener beforehand, or null is reported.
            NetPowAnalyTool.SendVipRelatedReporty(IsTransComplet ? "限制弹窗-关闭" : "完成弹窗-关闭", EventActionType, funcSource);

            // If no CloseAction is assigned, the click only reports and the window stays open.
            CloseAction?.Invoke();
        }

        /// <summary>
        /// 点击知道了
        /// </summary>
        public void InkonwAction()
        {
            NetPowAnalyTool.SendVipRelatedReporty("限制弹窗-知道了", EventActionType, funcSource);
            // Result is set before CloseAction runs, so the close handler already sees true.
            Result = true;
            CloseAction.Invoke();
        }
        /// <summary>
        /// 点击打开开通页面
        /// </summary>
        public void OpenVipAction()
        {
            // The VIP state is read once here. The same value feeds the tracking call, which gets
            // it twice, and the purchase view.
            var isVip = SettingConfig.Instance.IsVip();
            int launchDays = SettingConfig.Instance.LaunchDays;
            int launchTimes = SettingConfig.Instance.LaunchTimes;
            NetPowAnalysisManager.TrackVipVisitEventReport("VIP购买", "进入VIP", launchDays, launchTimes, isVip, false, isVip, EventActionType);

            NetPowAnalyTool.SendVipRelatedReporty(IsTransComplet ? "限制弹窗-升级VIP" : "完成弹窗-升级VIP", EventActionType, funcSource);

            // The toast is closed before the purchase view is shown, so the two never appear
            // together.
            isRightNowBuy = true;
            CloseAction?.Invoke();

            var userAccount = EasyPay.UserAccountHelper.DefaultAccount;

            userAccount.ShowPurchaseView(funcSource, isVip);
        }

        /// <summary>
        /// 设置listBox数据
        /// </summary>
        public void GetListBoxSource()
        {
            // The insertion order is the display order. The "PDF拆分" and "转换PDF" entries share one
            // icon.
            itemData.Add(new LimitDataModel() { Name = "PDF转换", ImagePath = "pack://application:,,,/EasyPay;component/Image/ic_vip_change.png" });
            itemData.Add(new LimitDataModel() { Name = "PDF合并", ImagePath = "pack://application:,,,/EasyPay;component/Image/ic_vip_merge.png" });
            itemData.Add(new LimitDataModel() { Name = "PDF编辑", ImagePath = "pack://application:,,,/EasyPay;component/Image/ic_vip_break up.png" });
            itemData.Add(new LimitDataModel() { Name = "PDF拆分", ImagePath = "pack://application:,,,/EasyPay;component/Image/ic_vip_pdf.png" });
            itemData.Add(new LimitDataModel() { Name = "转换PDF", ImagePath = "pack://application:,,,/EasyPay;component/Image/ic_vip_pdf.png" });
        }

    }

    /// <summary>
    /// 功能列表数据类
    /// </summary>
    public class LimitDataModel
    {

        public string Name { get; set; }

        public string ImagePath { get; set; }
    }
}
