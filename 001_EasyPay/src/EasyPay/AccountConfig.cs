/*
 * Holds app-wide account and payment settings as static fields. PayServerURL is read from the
 * PayServerURL appSettings key when the class is first used, and is null if the key is absent. The
 * other fields have no initializer and start null.
 */
using System.Configuration;

namespace EasyPay
{
    /// <summary>
    /// 账号与支付配置
    /// </summary>
    public static class AccountConfig
    {
        public static string WeChatLogin_WebURL_Arg_APPID;
        public static string WeChatLogin_AUTHURL_Arg_Secret;
        public static string ALILogin_WebURL_Arg_APPID;
        public static string Lantanex_AUTH_PackageName;
        public static string Lantanex_AUTH_Salt;
        public static string Lantanex_ChannelName;
        public static string Lantanex_AUTH_PackageVersionCode;

        /// <summary>
        /// 支付服务器地址（App.config 的 PayServerURL）
        /// </summary>
        public static string PayServerURL = ConfigurationManager.AppSettings["PayServerURL"];
    }
}
