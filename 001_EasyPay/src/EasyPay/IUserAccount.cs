using System;
using System.Threading.Tasks;

namespace EasyPay
{
    /// <summary>
    /// The account abstraction the UI uses. Status changes arrive through the two events and
    /// purchase outcomes through VipPurchased.
    /// </summary>
    public interface IUserAccount
    {
        LoginStatus CurrentLoginStatus { get; }

        event Action<LoginStatus> CurrentLoginStatusChanged;

        PrivilegeStatus CurrentPrivilegeStatus { get; }

        event Action<PrivilegeStatus> CurrentPrivilegeStatusChanged;

        /// <summary>
        /// 金额(分), 币种, VIP类型, 渠道, 订单号, 是否成功
        /// </summary>
        event Action<int, string, int, string, string, bool> VipPurchased;

        PrivilegeItem[] Privileges { get; }

        UserInfo User { get; }

        Platform CurrentPlatform { get; }

        UserAccountType AccountType { get; }

        Task<bool> UserLoginAsync();

        /// <summary>
        /// Synchronous despite the name; returns whether the logout was carried out.
        /// </summary>
        bool UserLogoutAsync();

        Task<bool> DefaultUserLoginAsync(bool useCache = true);

        Task<bool> GetAllPrivilegeItem();

        Task<bool> GetAllPrivilegeItem(string[] priceIds);

        Task<PayResult> Purchase(PrivilegeItem privilegeItem);

        void SetWin32LoginType(Func<LoginType> loginType);

        void SetWin32PayType(Func<LoginType> payType);

        void ShowPurchaseView();

        void ShowPurchaseView(string funcSource, bool isVip);
    }
}
