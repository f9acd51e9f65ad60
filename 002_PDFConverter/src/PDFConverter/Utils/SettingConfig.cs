/*
 * Keeps launch statistics in the application's Settings: the first launch time is written the
 * first time it is read, launch days are counted from its date, and RecordLaunch bumps a counter
 * and saves. Only calendar dates count, so a first launch late one evening and a check just after
 * midnight give 2 days. SettingConfig also forwards the member check to SettingService, and Utils
 * checks the shape of an email address.
 */
using System;
using PDFConverter.Helper;
using Settings = PDFConverter.Properties.Settings;

namespace PDFConverter.Utils
{
    /// <summary>
    /// 启动统计：首次启动时间、启动天数、启动次数（保存在程序设置中）
    /// </summary>
    public class SettingConfig
    {
        public static SettingConfig Instance { get; } = new SettingConfig();

        public bool IsVip()
        {
            return SettingService.Instance.IsVip;
        }

        /// <summary>
        /// 首次启动时间（设置 FirstInstallTime）
        /// </summary>
        public string FirstLaunchTime
        {
            get
            {
                if (string.IsNullOrEmpty(Settings.Default.FirstInstallTime))
                {
                    Settings.Default.FirstInstallTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    Settings.Default.Save();
                }
                return Settings.Default.FirstInstallTime;
            }
        }

        /// <summary>
        /// 自首次启动以来的天数（首日为1）
        /// </summary>
        public int LaunchDays => (int)(DateTime.Now.Date - Convert.ToDateTime(FirstLaunchTime).Date).TotalDays + 1;

        /// <summary>
        /// 启动次数
        /// </summary>
        public int LaunchTimes => Settings.Default.LaunchTimes;

        /// <summary>
        /// 记录一次启动
        /// </summary>
        public void RecordLaunch()
        {
            // Read only for its side effect, so a first run stamps the first launch time before
            // counting; the Save below then persists both.
            _ = FirstLaunchTime;
            Settings.Default.LaunchTimes++;
            Settings.Default.Save();
        }
    }

    public static class Utils
    {
        public static bool IsEmail(string email)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(email ?? string.Empty, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
