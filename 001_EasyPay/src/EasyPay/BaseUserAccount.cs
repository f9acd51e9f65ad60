using System;
using System.Threading.Tasks;
using EasyPay.Tool;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Newtonsoft.Json;

namespace EasyPay
{
    /// <summary>
    /// Base for both account kinds. It holds the login and price-list status, the cached user and
    /// the win32 login and pay selectors.
    /// </summary>
    public abstract class BaseUserAccount : IUserAccount
    {
        protected const string UserCacheKey = "UserInfo";
        private LoginStatus currentLoginStatus = LoginStatus.Fail;
        private PrivilegeStatus currentPrivilegeStatus = PrivilegeStatus.Fail;
        private Func<LoginType> win32LoginType;
        private Func<LoginType> win32PayType;

        public event Action<LoginStatus> CurrentLoginStatusChanged;
        public event Action<PrivilegeStatus> CurrentPrivilegeStatusChanged;
        public event Action<int, string, int, string, string, bool> VipPurchased;

        public LoginStatus CurrentLoginStatus
        {
            get => currentLoginStatus;
            // Every assignment raises CurrentLoginStatusChanged, even when the value is unchanged.
            // The event runs on whatever thread made the assignment.
            protected set
            {
                currentLoginStatus = value;
                CurrentLoginStatusChanged?.Invoke(value);
            }
        }

        public PrivilegeStatus CurrentPrivilegeStatus
        {
            get => currentPrivilegeStatus;
            protected set
            {
                currentPrivilegeStatus = value;
                CurrentPrivilegeStatusChanged?.Invoke(value);
            }
        }

        public PrivilegeItem[] Privileges { get; protected set; }

        public UserInfo User { get; protected set; }

        /// <summary>
        /// Only the Mircosoft account type maps to uwp. Every other type, Nation included, reports
        /// win32.
        /// </summary>
        public Platform CurrentPlatform => AccountType == UserAccountType.Mircosoft ? Platform.uwp : Platform.win32;

        public abstract UserAccountType AccountType { get; }

        public abstract Task<bool> UserLoginAsync();

        public abstract bool UserLogoutAsync();

        public abstract Task<bool> DefaultUserLoginAsync(bool useCache = true);

        /// <summary>
        /// Returns false without touching Privileges or the status. Subclasses that can load prices
        /// without IDs override it.
        /// </summary>
        public virtual Task<bool> GetAllPrivilegeItem()
        {
            return Task.FromResult(false);
        }

        public abstract Task<bool> GetAllPrivilegeItem(string[] priceIds);

        public abstract Task<PayResult> Purchase(PrivilegeItem privilegeItem);

        public void SetWin32LoginType(Func<LoginType> loginType)
        {
            win32LoginType = loginType;
        }

        public void SetWin32PayType(Func<LoginType> payType)
        {
            win32PayType = payType;
        }

        protected LoginType GetLoginType()
        {
            // With no selector set, login falls back to WeChat.
            return win32LoginType?.Invoke() ?? LoginType.WeChat;
        }

        protected LoginType GetPayType()
        {
            return win32PayType?.Invoke() ?? LoginType.WeChat;
        }

        protected void SetUserCache()
        {
            // UpdateDate is stamped just before serializing. The default login accepts the cache
            // only while this stamp is under 7 days old. User must not be null here.
            User.UpdateDate = DateTime.Now;
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue(UserCacheKey, JsonConvert.SerializeObject(User));
        }

        protected UserInfo GetUserCache()
        {
            var value = LocalDataFactory.GetLocalDataByCurrentEnv().GetValue(UserCacheKey);
            // A missing or blank cache and JSON that fails to parse both give null, so callers
            // fall through to a full login.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<UserInfo>(value);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public void NotifyPurchased(int amount, string unit, int kind, string channel, string orderNo, bool suc)
        {
            VipPurchased?.Invoke(amount, unit, kind, channel, orderNo, suc);
        }

        public void ShowPurchaseView()
        {
            ShowPurchaseView(null, false);
        }

        public void ShowPurchaseView(string funcSource, bool isVip)
        {
            Dialog.Show<View.BuyVIP>("MainWindow").GetResultAsync<object>();
        }
    }
}
