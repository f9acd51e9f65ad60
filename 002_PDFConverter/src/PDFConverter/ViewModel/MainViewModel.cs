using EasyPay;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Diagnostics;
using System.Windows;
using EasyPay.Tool;
using PDFConverter.Helper;
using PDFConverter.Qiniu;
using Newtonsoft.Json;
using NetPowAnalysisUnite;
using PDFConverter.Utils;
using System.Runtime.Versioning;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// View model for the main window. It mirrors the default account's login and VIP state and
    /// reports purchases to analytics.
    /// </summary>
    public class MainViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private bool isLogin;

        public bool IsLogin
        {
            get { return isLogin; }
            set { isLogin = value; RaisePropertyChanged(() => IsLogin); }
        }

        private bool isVip;

        public bool IsVip
        {
            get { return isVip; }
            set { isVip = value; RaisePropertyChanged(() => IsVip); }
        }

        private string _dialogResult;
        public QiniuManage QiniuYunManage;
        public string DialogResult
        {
            get => _dialogResult;
            set { _dialogResult = value; RaisePropertyChanged(() => DialogResult); }
        }

        private RelayCommand _evaluationCmd;
        public RelayCommand EvaluationCmd
        {
            get
            {
                return _evaluationCmd ?? (_evaluationCmd = new RelayCommand(() =>
                {
                    EvaluationMethod();
                }));
            }
            set
            {
                _evaluationCmd = value;
            }
        }
        private RelayCommand _loadedCmd;
        public RelayCommand LoadedCmd
        {
            get
            {
                return _loadedCmd ?? (_loadedCmd = new RelayCommand(() =>
                {
                    LoadedMethod();
                }));
            }
            set
            {
                _loadedCmd = value;
            }
        }
        public MainViewModel()
        {
            // The app domain slot "ChannelName" must hold a boxed int before this constructor
            // runs. If the slot is missing or holds another type, the cast throws.
            int channelId = (int)AppDomain.CurrentDomain.GetData("ChannelName");

            UserAccountHelper.Initialize(SettingService.Instance.WECHATAPPID, SettingService.Instance.WECHATSECRET, SettingService.Instance.ALIAPPID, SettingService.Instance.PACKAGE_NAME,
            SettingService.Instance.KEY, ChangedChannelName(channelId), System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), PDFConverter.Utils.SettingConfig.Instance.FirstLaunchTime, App.platform);
            // Both handlers are attached before DefaultUserLoginAsync starts, so a status change
            // raised by that login is not missed.
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;

            UserAccountHelper.DefaultAccount.VipPurchased += DefaultAccount_VipPurchased;

            UserAccountHelper.DefaultAccount.DefaultUserLoginAsync(true);

            QiniuYunManage = new QiniuManage();
        }

        private void LoadedMethod()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-启动");
        }
        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            // VIP needs all three: Login status, a non-null user, and IsVIP. Any other case clears
            // VIP. The VIP branch sends false on the "Advertising" token and every other case
            // sends true.
            if (obj == LoginStatus.Login && UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP)
            {
                // The property is set through the UI dispatcher, so the event may arrive on any
                // thread. Invoke is synchronous, so IsVip is already set when it is read below.
                System.Windows.Application.Current.Dispatcher.Invoke(() => IsVip = true);
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false,"Advertising");

            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => IsVip = false);
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, "Advertising");
            }

            // If the status is neither Login nor Logout and the user is non-null, IsLogin keeps
            // its previous value.
            if (obj == LoginStatus.Login && UserAccountHelper.DefaultAccount.User != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => IsLogin = true);
            }
            else if (obj == LoginStatus.Logout || UserAccountHelper.DefaultAccount.User == null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => IsLogin = false);
            }

            // Copies the value just set above, so the stored setting matches the bound property.
            SettingService.Instance.IsVip = IsVip;
        }

        private void DefaultAccount_VipPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc)
        {
            // Kind codes map as 1 to Month, 3 to Forever, 12 to Year and 13 to Spring. Any other
            // code is reported as Undefine.
            NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory type = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.Undefine;
            if (kind == 1)
            {
                type = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.Month;
            }
            if (kind == 3)
            {
                type = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.Forever;
            }
            if (kind == 12)
            {
                type = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.Year;

            }
            if (kind == 13)
            {
                type = NetPowAnalysisUnite.MsgModels.PurchaseEventParamModel.PurchaseCategory.Spring;

            }

            NetPowAnalysisManager.ReportPurchase(type, amount, unit, channel, orderNo, suc, "直接购买");
        }

        /// <summary>
        /// Any channel id not listed maps to an empty string.
        /// </summary>
        private string ChangedChannelName(int channelId)
        {
            switch (channelId)
            {
                case 1:
                    return "WO";
                case 2:
                    return "WQ";
                case 3:
                    return "WT";
                case 4:
                    return "WL";
                case 7:
                    return "WK";
                case 15:
                    return "WN";
                case 16:
                    return "WH";
                case 17:
                    return "WLC";
                default:
                    return "";
            }
        }

        private void EvaluationMethod()
        {
            Process p = new Process();
            // The Store review page is opened through the ms-windows-store URI scheme.
            p.StartInfo.FileName = "ms-windows-store://review/?ProductId=9MSWHM9H2784";
            p.Start();
        }

        public void ReduceReminTime(int count)
        {

        }

        /// <summary>
        /// Returns 0 when "UseTime" is unset, empty or not an integer.
        /// </summary>
        public int GetUseCount()
        {
            string value = LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("UseTime");
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            if (int.TryParse(value, out int count))
            {
                return count;
            }
            else
            {
                return 0;
            }
        }
        public void SetUseCount(int count)
        {         
            // Stored as decimal text under "UseTime", the key that GetUseCount parses.
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("UseTime", count.ToString());
        }
        /// <summary>
        /// 增加使用次数
        /// </summary>
        /// <param name="vipType"></param>
        /// <param name="isInfinite"></param>
        /// <param name="count"></param>
        public void IncreaseReminTime(VipType vipType, bool isInfinite, int count)
        {
            
        }
    }
}
