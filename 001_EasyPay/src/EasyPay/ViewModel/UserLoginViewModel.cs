using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using System;
using EasyPay.Properties;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// Has no change notification: the dialog reads Result only when CloseAction runs.
    /// </summary>
    public class UserLoginViewModel : IDialogResultable<bool>
    {
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand AliPayCommand { get; set; }
        public RelayCommand WechatCommand { get; set; }
        public UserLoginViewModel()
        {
            CloseCommand = new RelayCommand(OnClose);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
        }

        /// <summary>
        /// Closing here leaves Result at false.
        /// </summary>
        public void OnClose()
        {
            CloseAction?.Invoke();
        }

        public async void OnAliPay()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-登录界面-支付宝");
            UserAccountHelper.DefaultAccount.SetWin32LoginType(() =>
            {
                return LoginType.ALI;
            });
            // Closes only on a successful login, with Result true. On failure the dialog stays
            // open for another try.
            bool result = await UserAccountHelper.DefaultAccount.UserLoginAsync();
            
            if (result)
            {
                Result = true;
                CloseAction?.Invoke();
            }
        }

        public async void OnWechat()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-登录界面-微信");
            UserAccountHelper.DefaultAccount.SetWin32LoginType(() =>
            {
                return LoginType.WeChat;
            });
            bool result = await UserAccountHelper.DefaultAccount.UserLoginAsync();
            
           
            if (result)
            {
                Result = true;
                CloseAction?.Invoke();
            }
        }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }
    }
}
