using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using QRCoder;
using System;
using EasyPay.Tool;

namespace EasyPay.ViewModel
{
    public class QRCodeViewModel : ViewModelBase, IDialogResultable<object>
    {
        public PrivilegeItem Privilege { get; set; }
        public RelayCommand LoadedCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand AliPayCommand { get; set; }
        public RelayCommand WechatCommand { get; set; }
        public string PayChannel { get; set; }
        public string PurchaseOrder { get; set; }

        private bool isShowDisconnect;
        public bool IsShowDisconnect
        {
            get => isShowDisconnect;
            set => Set(ref isShowDisconnect, value);
        }

        public object Result { get; set; }

        public Action CloseAction { get; set; }

        private bool isShowProgressBar = false;
        public bool IsShowProgressBar
        {
            get => isShowProgressBar;
            set => Set(ref isShowProgressBar, value);
        }

        private System.Windows.Media.Imaging.BitmapImage qr;
        public System.Windows.Media.Imaging.BitmapImage QR
        {
            get => qr;
            set => Set(ref qr, value);
        }

        /// <summary>
        /// WeChat is the default channel when the dialog loads.
        /// </summary>
        public void Loaded()
        {
            OnWechat();
        }

        public QRCodeViewModel()
        {
            CloseCommand = new RelayCommand(OnClose);
            AliPayCommand = new RelayCommand(OnAliPay);
            WechatCommand = new RelayCommand(OnWechat);
            LoadedCommand = new RelayCommand(Loaded);
        }

        /// <summary>
        /// Closes first, then awaits the login call, so the IsVIP check below runs only after it
        /// completes. The price goes out in hundredths and the cast truncates, e.g. 9.9 gives 990.
        /// The last argument always equals IsVIP.
        /// </summary>
        public async void OnClose()
        {
            Result = null;
            CloseAction?.Invoke();

            await UserAccountHelper.DefaultAccount.DefaultUserLoginAsync(false);

            var userAccountHelper = UserAccountHelper.DefaultAccount as BaseUserAccount;

            if(UserAccountHelper.DefaultAccount.User.IsVIP)
                userAccountHelper.NotifyPurchased((int)(Privilege.DigitalPrice * 100), "CNY", Privilege.VIPType.GetValueOrDefault(), PayChannel, PurchaseOrder, true);
            else
                userAccountHelper.NotifyPurchased((int)(Privilege.DigitalPrice * 100), "CNY", Privilege.VIPType.GetValueOrDefault(), PayChannel, PurchaseOrder, false);
        }

        public async void OnAliPay()
        {
            PayChannel = "alipay";
            IsShowProgressBar = true;
            UserAccountHelper.DefaultAccount.SetWin32PayType(() =>
            {
                return LoginType.ALI;
            });
            var result = await UserAccountHelper.DefaultAccount.Purchase(Privilege);
            ProcessResult(result);
            PurchaseOrder = result.PurchaseOrder;
            IsShowProgressBar = false;
        }

        /// <summary>
        /// PayChannel is set before the await, so OnClose reports this channel even while the
        /// purchase is pending. PurchaseOrder is stored only after the result returns, and result
        /// is assumed non-null.
        /// </summary>
        public async void OnWechat()
        {
            PayChannel = "wechat";
            IsShowProgressBar = true;
            UserAccountHelper.DefaultAccount.SetWin32PayType(() =>
            {
                return LoginType.WeChat;
            });
            var result = await UserAccountHelper.DefaultAccount.Purchase(Privilege);
            ProcessResult(result);
            PurchaseOrder = result.PurchaseOrder;
            IsShowProgressBar = false;
        }

        /// <summary>
        /// On success, SuccessMessage is drawn as a version 5 code at 4 pixels per module. On
        /// failure, the image is cleared and the disconnect state is shown.
        /// </summary>
        public void ProcessResult(PayResult payResult)
        {
            if (payResult.IsSuccess)
            {
                IsShowDisconnect = false;
                QR = Code(payResult.SuccessMessage, 5, 4);
            }
            else
            {
                IsShowDisconnect = true;
                QR = null;
            }
        }

        /// <summary>
        /// ECC level L leaves the most room for data. Version 5 has 37 modules per side; with a
        /// quiet zone of 4 modules each side at 4 pixels, the image is (37 + 8) × 4 = 180 pixels
        /// square.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage Code(string msg, int version, int pixel)
        {
            //1.初始化二维码生成器
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            //2.生成二维码数据
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(msg, QRCodeGenerator.ECCLevel.L,
                            true,
                            true,
                            QRCodeGenerator.EciMode.Utf8,
                            version);//5=37位 6=41位 7=45位，指定生成的二维码QR版本
            //3.创建二维码，获取图片数据
            QRCode qrCode = new QRCode(qrCodeData);
            // No icon is passed, so the 32 percent icon size and 2 pixel border have no effect.
            var bmp = qrCode.GetGraphic(pixel, System.Drawing.Color.Black, System.Drawing.Color.White, null, 32, 2, true);//二维码像素点
            return bmp.ToBitmapImage();
        }
    }
}
