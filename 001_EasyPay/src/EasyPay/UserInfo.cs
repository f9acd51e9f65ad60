/*
 * Plain data holder for an account user: names, VIP flag and type, expiry as a string, update time
 * and a remaining count.
 */
using System;

namespace EasyPay
{
    /// <summary>
    /// 账号用户
    /// </summary>
    public class UserInfo
    {
        public string UserName { get; set; }

        public string ShowName { get; set; }

        public string ExpiredDate { get; set; }

        public bool IsVIP { get; set; }

        public DateTime UpdateDate { get; set; }

        public VipType CurrentVipType { get; set; }

        public int UserRemainingNumber { get; set; }
    }
}
