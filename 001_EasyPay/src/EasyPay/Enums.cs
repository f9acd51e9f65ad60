namespace EasyPay
{
    /// <summary>
    /// 第三方登录/支付方式
    /// </summary>
    public enum LoginType
    {
        WeChat,
        ALI
    }

    /// <summary>
    /// 登录状态（Login/Logout 与 Suc/Fail 为同一状态）
    /// </summary>
    public enum LoginStatus
    {
        Loading,
        Suc,
        Fail,
        /// <summary>
        /// Login and Suc are the same value, as are Logout and Fail. So a switch cannot list both
        /// names of one pair.
        /// </summary>
        Login = Suc,
        Logout = Fail
    }

    /// <summary>
    /// 价格列表加载状态
    /// </summary>
    public enum PrivilegeStatus
    {
        Loading,
        Suc,
        Fail
    }

    public enum UserAccountType
    {
        Nation,
        Mircosoft
    }

    public enum Platform
    {
        win32,
        uwp,
        mac
    }

    /// <summary>
    /// VIP 类型：按时间不限次数、限期、按次数
    /// </summary>
    public enum VipType
    {
        LimitlessTime,
        Limited,
        Number
    }
}
