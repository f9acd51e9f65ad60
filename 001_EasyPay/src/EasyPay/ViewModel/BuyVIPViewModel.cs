using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Controls;
using HandyControl.Tools.Extension;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace EasyPay.ViewModel
{
    /// <summary>
    /// View model for the VIP purchase dialog. It mirrors DefaultAccount's login and privilege
    /// status, builds PurchaseItems from its Privileges, and buys either through the account's
    /// Purchase or through a QR code dialog on win32.
    /// </summary>
    public class BuyVIPViewModel : ViewModelBase, IDialogResultable<object>
    {

        public event Action<TimeSpan> SendTimeSpan;
        private bool isRightNowBuy = false;
        /// <summary>
        /// When set before Loaded, OnLoaded selects the first item and starts a purchase at once
        /// through the promotion path. It raises no change notification.
        /// </summary>
        public bool IsRightNowBuy
        {
            get { return isRightNowBuy; }
            set { isRightNowBuy = value; }
        }

        private TimeSpan countDownTimeSpan = TimeSpan.Zero;

        public TimeSpan CountDownTimeSpan
        {
            get { return countDownTimeSpan; }
            set { Set("CountDownTimeSpan", ref countDownTimeSpan, value);}
        }
        private bool isDisplayCountDown = false;

        public bool IsDisplayCountDown
        {
            get { return isDisplayCountDown; }
            set { Set("IsDisplayCountDown", ref isDisplayCountDown, value); }
        }

        private double priceBeforeDiscount = 0;

        /// <summary>
        /// Compared with the local clock on every read, and no change notification is raised.
        /// </summary>
        public bool IsDisplayDoubleEleven
        {
            get
            {
                return DateTime.Now < DateTime.Parse("2021/12/01 00:00:00");
            }
        }

        public double PriceBeforeDiscount
        {
            get { return priceBeforeDiscount; }
            set { Set("PriceBeforeDiscount", ref priceBeforeDiscount, value); }
        }

        public ObservableCollection<Model.PurchaseItem> PurchaseItems { get; set; } = new ObservableCollection<Model.PurchaseItem>();

        private Platform currentPlatform;
        private LoginStatus loginStatus;
        public PrivilegeStatus getPrivilegeStatus;
        public bool IsShowReadyBuy
        {
            get
            {
                // True only for a logged-in VIP user; Purchase checks it so an existing VIP does
                // not buy again.
                return this.UserLoginStatus == LoginStatus.Suc && UserAccountHelper.DefaultAccount.User != null && UserAccountHelper.DefaultAccount.User.IsVIP;
            }
        }
        

        public Platform CurrentPlatform { get => currentPlatform; set => currentPlatform = value; }
        public LoginStatus UserLoginStatus
        {
            get => loginStatus;
            // The derived display properties are raised here because they are computed from this
            // status.
            set
            {
                this.loginStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowReadyBuy");
            }
        }
        public PrivilegeStatus GetPrivilegeStatus
        {
            get => getPrivilegeStatus;
            // Refreshes the loading, reload and privilege display flags that depend on this
            // status.
            set
            {
                this.getPrivilegeStatus = value;
                RaisePropertyChanged("IsShowCircleProgress");
                RaisePropertyChanged("IsShowReloading");
                RaisePropertyChanged("IsShowVIPPrivilege");
            }
        }

        public RelayCommand LoadCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public bool IsShowCircleProgress
        {
            get => GetPrivilegeStatus == PrivilegeStatus.Loading || UserLoginStatus == LoginStatus.Loading;
        }
        public bool IsShowReloading
        {
            get => this.GetPrivilegeStatus == PrivilegeStatus.Fail;
        }
        public bool IsShowVIPPrivilege
        {
            get => this.GetPrivilegeStatus == PrivilegeStatus.Suc;
        }      
        public bool IsShowSubcribe
        {
            get => this.CurrentPlatform == Platform.win32;
        }

        private bool purchaseDoubleClickPrevent;
        /// <summary>
        /// Set while Purchase runs so that CanPurchase returns false and the command disables;
        /// Purchase clears it before returning.
        /// </summary>
        public bool PurchaseDoubleClickPrevent
        {
            get
            {
                return purchaseDoubleClickPrevent;
            }
            set
            {
                this.purchaseDoubleClickPrevent = value;
                PurchaseCommand?.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand<string> PurchaseCommand { get; set; }

        private Model.PurchaseItem selectedPurchaseItem;

        public Model.PurchaseItem SelectedPurchaseItem
        {
            get
            {
                return this.selectedPurchaseItem;
            }
            set
            {
                // A new selection re-evaluates CanPurchase, because purchasing needs a selected
                // item.
                Set("SelectedPurchaseItem", ref selectedPurchaseItem, value);
                Console.WriteLine(value?.Price);
                PurchaseCommand?.RaiseCanExecuteChanged();
            }
        }


        public object Result { get; set; }


        public Action CloseAction { get; set; }

        public BuyVIPViewModel()
        {
            // Reads the current statuses once before subscribing, so the view starts with current
            // values; later changes arrive through the two events.
            CurrentPlatform = UserAccountHelper.DefaultAccount.CurrentPlatform;
            GetLoginMessage();
            GetPrivilegeMessage();

            UserAccountHelper.DefaultAccount.CurrentLoginStatusChanged += DefaultAccount_CurrentLoginStatusChanged;
            UserAccountHelper.DefaultAccount.CurrentPrivilegeStatusChanged += DefaultAccount_CurrentPrivilegeStatusChanged;

            this.PurchaseCommand = new RelayCommand<string>(this.Purchase, this.CanPurchase);
            this.LoadCommand = new RelayCommand(this.OnLoaded);
            this.CloseCommand = new RelayCommand(this.OnClose);
        }



        /// <summary>
        /// On win32 with the discount shown, it requests the channel's item set. Otherwise it
        /// reloads privileges only after an earlier failure. GetItemPriceById is not awaited, so
        /// the auto-buy check below may run before new items arrive.
        /// </summary>
        private async void OnLoaded()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面");
            if (IsShowDiscountNative)
            {
                GetItemPriceById();
            }
            else
            {
                if(GetPrivilegeStatus == PrivilegeStatus.Fail)
                {
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem();
                }
            }
            if (IsRightNowBuy && CanPurchase(null))
            {
                // The first item is the one GeneratePrivilege marks as recommended; CanPurchase
                // having a selection means the list is not empty.
                SelectedPurchaseItem = PurchaseItems[0];
                if (SelectedPurchaseItem != null)
                {
                    // A non-empty argument marks the purchase as coming from the promotion window
                    // for analytics.
                    PurchaseCommand.Execute("chuxiao");
                }
            }
        }

        /// <summary>
        /// Same per-channel request as GetItemPriceById except for each channel's third id.
        /// Channels without ids request nothing.
        /// </summary>
        private async void GetItemPriceById24Between72()
        {
            switch (UserAccountHelper.CurrentPlatform)
            {
                case GoogleAnalysis.Shared.DataServicesPlatform.Huawei:

                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0163", "0164", "0166" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Tencent:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0167", "0168", "0170" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Lenovo:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0171", "0172", "0174" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Put:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0175", "0176", "0178" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Qihu360:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0179", "0180", "0182" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Kingsoft:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0183", "0184", "0186" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Onlinedown:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0187", "0188", "0190" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Official:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0191", "0192", "0194" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.CNET:
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.DuoTe:
                    break;
            }
        }
        /// <summary>
        /// Requests three item ids for the current channel. The two empty cases and any unlisted
        /// channel request nothing, leaving the items unchanged.
        /// </summary>
        private async void GetItemPriceById()
        {
            switch (UserAccountHelper.CurrentPlatform)
            {
                case GoogleAnalysis.Shared.DataServicesPlatform.Huawei:

                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0163", "0164", "0165" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Tencent:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0167", "0168", "0169" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Lenovo:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0171", "0172", "0173" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Put:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0175", "0176", "0177" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Qihu360:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0179", "0180", "0181" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Kingsoft:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0183", "0184", "0185" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Onlinedown:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0187", "0188", "0189" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.Official:
                    await UserAccountHelper.DefaultAccount.GetAllPrivilegeItem(new string[] { "0191", "0192", "0193" });
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.CNET:
                    break;
                case GoogleAnalysis.Shared.DataServicesPlatform.DuoTe:
                    break;
            }
        }

        private void DefaultAccount_CurrentPrivilegeStatusChanged(PrivilegeStatus obj)
        {
            GetPrivilegeMessage();
        }

        private void DefaultAccount_CurrentLoginStatusChanged(LoginStatus obj)
        {
            GetLoginMessage();
        }

        public void GetLoginMessage()
        {
            // Invoke runs synchronously on the UI thread, so the setter's change notifications are
            // raised there even when the status event fires elsewhere.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.UserLoginStatus = UserAccountHelper.DefaultAccount.CurrentLoginStatus;
            });
        }
        public void GetPrivilegeMessage()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.GetPrivilegeStatus = UserAccountHelper.DefaultAccount.CurrentPrivilegeStatus;
                // Items are rebuilt only once privileges have loaded successfully.
                if (this.GetPrivilegeStatus == PrivilegeStatus.Suc)
                {
                    this.GeneratePrivilege();
                }
            });
        }

        public bool IsShowDiscount
        {
            get
            {
                // Always true on win32; elsewhere it is true only when the first privilege is
                // priced in "CNY".
                return CurrentPlatform == Platform.win32 || (UserAccountHelper.DefaultAccount.Privileges != null && UserAccountHelper.DefaultAccount.Privileges.Count() > 0 && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY");
            }
        }
        public bool IsShowDiscountNative
        {
            get
            {
                return IsShowDiscount && CurrentPlatform == Platform.win32;
            }
        }
        public bool IsShowDiscountMicrosoft
        {
            get
            {
                return IsShowDiscount && CurrentPlatform == Platform.uwp;
            }
        }
        /// <summary>
        /// Rebuilds PurchaseItems. win32 keeps the server title and price. Other platforms map
        /// VIPType to a localized name and prefix the price with "￥". An unmapped type keeps the
        /// title, and a missing resource yields a null name.
        /// </summary>
        public void GeneratePrivilege()
        {
            if (UserAccountHelper.DefaultAccount.Privileges != null)
            {
                RaisePropertyChanged("IsShowDiscount");
                RaisePropertyChanged("IsShowDiscountNative");
                RaisePropertyChanged("IsShowDiscountMicrosoft");
                this.PurchaseItems.Clear();
                foreach (var item in UserAccountHelper.DefaultAccount.Privileges)
                {
                    if (this.CurrentPlatform == Platform.win32)
                    {
                        PurchaseItems.Add(new Model.PurchaseItem() { Price = item.Price, Name = item.Title, StoreID = item.Key, VIPType = item.VIPType });
                    }
                    else
                    {
                        string name = item.Title;
                        if (item.VIPType != null)
                        {
                            switch (item.VIPType.Value)
                            {
                                case 1:
                                    name = GetI18NString("VIP_Month");
                                    break;
                                case 3:
                                    name = GetI18NString("VIP_Quarter");
                                    break;
                                case 7:
                                    name = GetI18NString("VIP_Week");
                                    break;
                                case 12:
                                    name = GetI18NString("VIP_Year");
                                    break;
                                case 13:
                                    name = GetI18NString("VIP_Fever");
                                    break;
                                default:
                                    break;
                            }
                        }
                        PurchaseItems.Add(new Model.PurchaseItem() { Price ="￥"+ item.Price, Name = name, StoreID = item.Key, VIPType = item.VIPType });
                    }
                }
                // The first item becomes the recommended one. With the native discount, its
                // DisplayPrice is raised by 10 to show a pre-discount price: a parsed 25 becomes
                // "￥35", and PriceBeforeDiscount becomes 35. An unparsable price is shown as
                // "￥35", and PriceBeforeDiscount is left unchanged.
                var recommandPrivilege = PurchaseItems.FirstOrDefault();
                if(recommandPrivilege != null)
                {
                    recommandPrivilege.IsRecommand = true;
                    if (IsShowDiscountNative)
                    {
                        if (double.TryParse(recommandPrivilege.DisplayPrice.Replace("￥",""), out double numPrice))
                        {
                            recommandPrivilege.DisplayPrice = $"￥{numPrice + 10}";
                            this.PriceBeforeDiscount = numPrice + 10;
                        }
                        else
                        {
                            recommandPrivilege.DisplayPrice = $"￥35";
                        }
                        
                    }
                }
                
                // Selects the recommended item, or null when there are no items.
                this.SelectedPurchaseItem = PurchaseItems.FirstOrDefault(v => v.IsRecommand);
            }
        }

        public async void Purchase(string arg)
        {
            // An empty argument means the VIP page button; a non-empty one means the promotion
            // window.
            if (string.IsNullOrEmpty(arg))
            {
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面-立即购买");
            }
            else
            {
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-促销窗-立即购买");
            }
            this.PurchaseDoubleClickPrevent = true;
            // A logged-out user is asked to log in first (a dialog on win32, the account's own
            // login elsewhere). Buying continues only if the status has become Suc.
            if (this.UserLoginStatus == LoginStatus.Fail)
            {
                if (CurrentPlatform == Platform.win32)
                    await Dialog.Show<View.UserLogin>("BuyVIP").Initialize<UserLoginViewModel>(v =>
                      {

                      }).GetResultAsync<bool>();
                else
                    await UserAccountHelper.DefaultAccount.UserLoginAsync();
            }
            if(this.UserLoginStatus == LoginStatus.Suc)
            {
                if (!IsShowReadyBuy)
                {
                    // The "￥" prefix added for non-win32 prices is trimmed so the price compares
                    // with the privilege's raw Price, together with the store key.
                    PrivilegeItem privilegeItem = UserAccountHelper.DefaultAccount.Privileges.FirstOrDefault(v => v.Price == this.SelectedPurchaseItem.Price.TrimStart('￥') && v.Key == this.SelectedPurchaseItem.StoreID);
                    DoPurchase(privilegeItem, arg);
                }
            }
            this.PurchaseDoubleClickPrevent = false;
        }

        /// <summary>
        /// Outside win32, success comes from the purchase result and is followed by a re-login. On
        /// win32 the QR dialog is shown, and after it closes the login is refreshed and IsVIP
        /// decides success.
        /// </summary>
        private async void DoPurchase(PrivilegeItem privilegeItem,string arg)
        {
            if (UserAccountHelper.DefaultAccount.CurrentPlatform != Platform.win32)
            {
                var tResult = await UserAccountHelper.DefaultAccount.Purchase(privilegeItem);
                if (tResult.IsSuccess)
                {
                    SendBuyInfo(privilegeItem, arg);
                    await UserAccountHelper.DefaultAccount.UserLoginAsync();
                }
                else
                {
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面-购买失败");
                }
            }
            else
            {
                await Dialog.Show<View.QRCode>("BuyVIP").Initialize<QRCodeViewModel>(v =>
                 {
                     v.Privilege = privilegeItem;
                 }).GetResultAsync<object>();
                await UserAccountHelper.DefaultAccount.DefaultUserLoginAsync(false);
                if (UserAccountHelper.DefaultAccount.User.IsVIP)
                {
                    SendBuyInfo(privilegeItem, arg);
                }
                else
                {
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面-购买失败");
                }
            }
        }

        public bool CanPurchase(string arg)
        {
            // Requires a selection and no purchase in progress.
            return SelectedPurchaseItem != null && !this.PurchaseDoubleClickPrevent;
        }

        protected string GetI18NString(string i18NKey)
        {
            // Returns null for a blank key or one absent from the application resources.
            if (!string.IsNullOrWhiteSpace(i18NKey) && System.Windows.Application.Current.Resources.Contains(i18NKey))
            {
                return System.Windows.Application.Current.Resources[i18NKey].ToString();
            }
            return null;
        }

        /// <summary>
        /// Closes at once for VIP users or when privileges are not loaded. Otherwise, on win32 with
        /// the discount and without the advertisement flag, it shows the leave window with the
        /// first item's prices. A true result closes the dialog; false buys the first item through
        /// the promotion path.
        /// </summary>
        public async void OnClose()
        {
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面-关闭");
            if (IsShowReadyBuy || GetPrivilegeStatus != PrivilegeStatus.Suc)
            {
                this.CloseAction?.Invoke();
            }
            else
            {
                if (!UserAccountHelper.IsDisplayAdvertisement && IsShowDiscountNative)
                {
                    var leaveWindow = new View.LeaveWindow();
                    if (PurchaseItems.Count > 0)
                    {
                        (leaveWindow.DataContext as LeaveViewModel).PermanentMember = PurchaseItems[0].Price;
                        (leaveWindow.DataContext as LeaveViewModel).DiscountPrice = PurchaseItems[0].DisplayPrice;
                    }
                    var res = await Dialog.Show(leaveWindow, "BuyVIP").GetResultAsync<bool>();
                    if (res)
                    {
                        this.CloseAction?.Invoke();
                    }
                    else
                    {
                        if (CanPurchase(null))
                        {
                            SelectedPurchaseItem = PurchaseItems[0];
                            PurchaseCommand.Execute("chuxiao");
                        }
                    }
                }
                else
                {
                    this.CloseAction?.Invoke();
                }
            }
        }

        /// <summary>
        /// Nothing is sent when VIPType is null. Types without a case (e.g. 7) send only the
        /// general success event.
        /// </summary>
        private void SendBuyInfo(PrivilegeItem item,string arg)
        {
            if(item.VIPType != null)
            {
                switch (item.VIPType.Value)
                {
                    case 1:
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面-月购买成功");
                        break;
                    case 3:
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面-季度购买成功");
                        break;
                    case 12:
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面-年度购买成功");
                        break;
                    case 13:
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面-永久购买成功");
                        break; 
                }
                if(!string.IsNullOrEmpty(arg))
                {
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-促销窗-购买成功");
                }
                else
                {
                    GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("PDF-VIP页面-购买成功");
                }
                
            }
        }
    }
}
