using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using System;
using System.Globalization;
using System.Linq;

namespace EasyPay.ViewModel
{
    public class LeaveViewModel : ViewModelBase, IDialogResultable<bool>
    {
        private string permanentMember;
        public string PermanentMember
        {
            get => permanentMember;
            set => Set(ref permanentMember, value);
        }

        private string discountPrice;
        public string DiscountPrice
        {
            get => discountPrice;
            set => Set(ref discountPrice, value);
        }

        /// <summary>
        /// Symbol of the current culture, not of the privilege's currency.
        /// </summary>
        public string CurrencySymbol => CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;

        /// <summary>
        /// Exact match only, so zh-TW or zh-Hans-CN give false.
        /// </summary>
        public bool IsChineseRegion => CultureInfo.CurrentCulture.Name == "zh-CN";

        /// <summary>
        /// &amp;&amp; binds tighter than ||. On win32 the discount always shows; on other platforms
        /// it shows only when the first privilege is priced in CNY.
        /// </summary>
        public bool IsShowDiscount
        {
            get => UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.win32 || UserAccountHelper.DefaultAccount.Privileges != null && UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY";
        }

        public bool IsDisplayDoubleEleven
        {
            // The cutoff string is parsed with the current culture on every read. Shown only
            // before that local time, and never on mac.
            get => DateTime.Now < DateTime.Parse("2021/12/01 00:00:00") && UserAccountHelper.DefaultAccount.CurrentPlatform != Platform.mac;
        }

        public bool IsShowDiscountNative => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.win32;

        public bool IsShowDiscountMicrosoft => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Platform.uwp;

        private TimeSpan countDownTimeSpan;
        public TimeSpan CountDownTimeSpan
        {
            get => countDownTimeSpan;
            set => Set(ref countDownTimeSpan, value);
        }

        public RelayCommand StayCommand { get; set; }
        public RelayCommand LeaveCommand { get; set; }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        public LeaveViewModel()
        {
            StayCommand = new RelayCommand(Stay);
            LeaveCommand = new RelayCommand(Leave);
        }

        private void UserAccountHelper_CountdownTask(object arg1, EventArgs arg2)
        {
            
            if (!string.IsNullOrEmpty(UserAccountHelper.FirstLaunchTime))
            {
                var firstLaunchTime = Convert.ToDateTime(UserAccountHelper.FirstLaunchTime);
                if (DateTime.Compare(firstLaunchTime.AddHours(24), DateTime.Now) > 0)
                {
                    var timeSpan = firstLaunchTime.AddHours(24) - DateTime.Now;
                    CountDownTimeSpan = timeSpan;
                }
            }
        }

        /// <summary>
        /// Result is set before CloseAction so the dialog's result is in place when it closes.
        /// False means stay, true means leave.
        /// </summary>
        private void Stay()
        {
            Result = false;
            CloseAction?.Invoke();
        }

        private void Leave()
        {
            Result = true;
            CloseAction?.Invoke();
        }
    }
}
