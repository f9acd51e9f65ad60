/*
 * Process-wide settings object: an in-memory VIP flag plus account and package values read from
 * App.config.
 */
using System.Configuration;

namespace PDFConverter.Helper
{
    /// <summary>
    /// 程序设置（App.config）与当前用户的VIP状态
    /// </summary>
    public class SettingService
    {
        public static SettingService Instance { get; } = new SettingService();

        /// <summary>
        /// 当前用户是否为VIP（由登录状态设置）
        /// </summary>
        public bool IsVip { get; set; }

        /// <summary>
        /// Each getter reads appSettings on every access and returns null when the key is absent.
        /// </summary>
        public string WECHATAPPID => ConfigurationManager.AppSettings["WECHATAPPID"];

        public string WECHATSECRET => ConfigurationManager.AppSettings["WECHATSECRET"];

        public string ALIAPPID => ConfigurationManager.AppSettings["ALIAPPID"];

        public string PACKAGE_NAME => ConfigurationManager.AppSettings["PACKAGE_NAME"];

        public string KEY => ConfigurationManager.AppSettings["KEY"];
    }
}
