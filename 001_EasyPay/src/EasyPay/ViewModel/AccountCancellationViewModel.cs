using EasyPay.JsonModel;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;

using RestSharp;

using System;
using System.Windows;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// Two-step cancellation dialog. DisplayAccountCancellation shows the confirmation part, and
    /// cancelling is enabled only while the typed text equals the localized phrase.
    /// </summary>
    public class AccountCancellationViewModel : ViewModelBase, IDialogResultable<object>
    {
        private string inputContent;
        private bool btnDoCancellationIsEnabled;
        private Visibility confirmVisibility = Visibility.Collapsed;
        /// <summary>
        /// Each request times out after 30 * 1000 ms, i.e. 30 s.
        /// </summary>
        protected RestClient restClient = new RestClient() { Timeout = 30 * 1000 };
        public AccountCancellationViewModel()
        {
            this.CancellationCommand = new RelayCommand(Cancellation);
            this.DisplayAccountCancellationCommand = new RelayCommand(DisplayAccountCancellation);
            this.CloseConfirmCommand = new RelayCommand(CloseConfirm);
            this.CloseCommand = new RelayCommand(Close);
        }
        public string InputContent
        {
            get => inputContent;
            set
            {
                Set("InputContent", ref inputContent, value);
                // Recomputed on every edit, so changing the text after a match disables the button
                // again.
                if (value == Utils.LanguageHelper.GetValue("AccountCancellationContent14"))
                {
                    BtnDoCancellationIsEnabled = true;
                }
                else
                {
                    BtnDoCancellationIsEnabled = false;
                }
            }
        }
        public bool BtnDoCancellationIsEnabled
        {
            get => btnDoCancellationIsEnabled;
            set => Set("BtnDoCancellationIsEnabled", ref btnDoCancellationIsEnabled, value);
        }
        public Visibility ConfirmVisibility
        {
            get => confirmVisibility;
            set => Set("ConfirmVisibility", ref confirmVisibility, value);
        }

        public object Result { get; set; }


        public Action CloseAction { get; set; }

        public RelayCommand CancellationCommand { get; set; }
        public RelayCommand DisplayAccountCancellationCommand { get; set; }
        public RelayCommand CloseConfirmCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        private void Cancellation()
        {
            // Only a NationUserAccount with a matching phrase proceeds. Any other account or
            // phrase returns without a message.
            if (UserAccountHelper.DefaultAccount is NationUserAccount userAccount && InputContent == Utils.LanguageHelper.GetValue("AccountCancellationContent14"))
            {
                try
                {
                    // The request body carries the current account's access token.
                    var model = new LantanexJsonModel() { accessToken = userAccount.accessToken };
                    var request = new RestRequest(AccountConfig.PayServerURL + "/appPay/api/user/info/theCancellation", Method.POST, RestSharp.DataFormat.Json);
                    request.AddJsonBody(model);
                    var res = restClient.Post<LantanexWrapPrivilegeJsonModel>(request);
                    // Logout is started without being awaited, and then the dialog closes. A
                    // result that is not OK, or any exception, falls through to the failure
                    // message.
                    if(userAccount.IsResultOK(res))
                    {
                        UserAccountHelper.DefaultAccount?.UserLogoutAsync();
                        this.CloseAction?.Invoke();
                        return;
                    }
                }
                catch (Exception)
                {
                }
                MessageBox.Show("注销失败，账号仍然存在，请稍后重试");
            }

        }
        private void DisplayAccountCancellation()
        {
            ConfirmVisibility = Visibility.Visible;
        }
        private void CloseConfirm()
        {
            ConfirmVisibility = Visibility.Collapsed;
        }
        private void Close()
        {
            this.CloseAction?.Invoke();
        }
    }
}
