using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using EasyPay.View;

namespace EasyPay.ViewModel
{
    public class UserInfoViewModel : ViewModelBase
    {
        private bool isVIP;
        public bool IsVIP
        {
            get => isVIP;
            set
            {
                // BuyVipButtonContent depends on IsVIP, so it is raised here too.
                Set(ref isVIP, value);
                RaisePropertyChanged(() => BuyVipButtonContent);
            }
        }

        private Platform currentPlatform;
        /// <summary>
        /// Raises no change notification. Flags that read it refresh only when UserLoginStatus
        /// changes.
        /// </summary>
        public Platform CurrentPlatform
        {
            get => currentPlatform;
            set => currentPlatform = value;
        }

        private LoginStatus loginStatus;
        public LoginStatus UserLoginStatus
        {
            get => loginStatus;
            set
            {
                // These four flags derive from the login status and have no setters of their own.
                // IsShowExitButton depends only on the platform and is not raised.
                Set(ref loginStatus, value);
                RaisePropertyChanged(() => IsShowCircleProgress);
                RaisePropertyChanged(() => IsShowWeChatAndAliLoginPopup);
                RaisePropertyChanged(() => IsShowReloadButton);
                RaisePropertyChanged(() => IsShowUserInfo);
            }
        }

        public bool IsShowCircleProgress => UserLoginStatus == LoginStatus.Loading;

        public bool IsShowWeChatAndAliLoginPopup => UserLoginStatus == LoginStatus.Fail && CurrentPlatform == Platform.win32;

        public bool IsShowReloadButton => UserLoginStatus == LoginStatus.Fail && CurrentPlatform == Platform.uwp;

        public bool IsShowExitButton => CurrentPlatform == Platform.win32;

        public bool IsShowUserInfo => UserLoginStatus == LoginStatus.Suc;

        public string BuyVipButtonContent
        {
            get
            {
                if (!IsVIP)
                    return "升级";
                else
                    return "续费";
            }
        }

        public RelayCommand LogoutCommand { get; set; }

        public RelayCommand AccountCancellationCommand { get; set; }

        public RelayCommand BuyVipCommand { get; set; }

        private Model.UserInfo userInfo;
        public Model.UserInfo UserInfo
        {
            get => userInfo;
            set => Set(ref userInfo, value);
        }

        /// <summary>
        /// Reads the current state before subscribing, then follows later status changes.
        /// CurrentPlatform is assigned last.
        /// </summary>
        public UserInfoViewModel()
        {
            GetUserAccountMessage();
            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            BuyVipCommand = new RelayCommand(OnBuyVipCommand);
            LogoutCommand = new RelayCommand(Logout);
            AccountCancellationCommand = new RelayCommand(AccountCancellation);
            CurrentPlatform = UserAccountHelper.DefaultAccount.CurrentPlatform;
        }

        /// <summary>
        /// Dispatcher.Invoke runs on the UI thread and blocks the caller until done. IsVIP is true
        /// only for a successful login. UserInfo is replaced only then, so after a failure the
        /// previous UserInfo stays.
        /// </summary>
        public void GetUserAccountMessage()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
                IsVIP = UserAccountHelper.DefaultAccount.CurrentLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User.IsVIP;
                if (UserLoginStatus == LoginStatus.Suc)
                {
                    // ShowName wins, and UserName is the fallback when ShowName is blank.
                    UserInfo = new Model.UserInfo()
                    {
                        Name = string.IsNullOrWhiteSpace(UserAccountHelper.DefaultAccount.User.ShowName) ? UserAccountHelper.DefaultAccount.User.UserName : UserAccountHelper.DefaultAccount.User.ShowName,
                        IsVIP = UserAccountHelper.DefaultAccount.User.IsVIP,
                        ExpireDate = UserAccountHelper.DefaultAccount.User.ExpiredDate
                    };
                }
            
            });
        }

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus loginStatus)
        {
            GetUserAccountMessage();
        }

        /// <summary>
        /// UserInfo is cleared even when not logged in. Logout is requested only after a successful
        /// login and is not awaited.
        /// </summary>
        private void Logout()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-登录界面-退出登录");
            UserInfo = null;
            if (UserLoginStatus == LoginStatus.Suc)
            {
                UserAccountHelper.DefaultAccount.UserLogoutAsync();
            }
        }

        private void AccountCancellation()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-登录界面-账号注销");
            // The dialog result is requested but not awaited, so this method returns right away.
            Dialog.Show<EasyPay.View.AccountCancellation>().GetResultAsync<object>();
        }

        private void OnBuyVipCommand()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-个人中心-开通VIP");
            Dialog.Show<BuyVIP>().GetResultAsync<object>();
        }
    }
}
