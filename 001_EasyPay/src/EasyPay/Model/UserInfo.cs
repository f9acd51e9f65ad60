namespace EasyPay.Model
{
    /// <summary>
    /// Display copy of the account user. ExpireDate stays unparsed text.
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 用户名字
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 是否是VIP
        /// </summary>
        public bool IsVIP { get; set; }

        /// <summary>
        /// 失效日期
        /// </summary>
        public string ExpireDate { get; set; }
    }
}
