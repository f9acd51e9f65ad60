using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using EasyPay.Tool;
using GoogleAnalysis.Shared;

namespace EasyPay
{
    /// <summary>
    /// Static holder for app-wide account state. The static constructor starts analytics and picks
    /// DefaultAccount by environment before any member is first used.
    /// </summary>
    public class UserAccountHelper
    {
        public static bool IsDisplayAdvertisement;

        public static DispatcherTimer CouponCountDownTimer;

        public static string FirstLaunchTime { get; set; }

        public static DataServicesPlatform CurrentPlatform { get; set; }

        public static event Action<object, EventArgs> CountdownTask;

        public static IUserAccount DefaultAccount { get; private set; }

        /// <summary>
        /// Copies the login and auth values into AccountConfig and keeps the date string as
        /// FirstLaunchTime, which StartTimer parses later.
        /// </summary>
        public static void Initialize(string wechatAppID, string wechatSecretID, string aliAPPID,
            string packageName, string authKey, string channelName, string versionCode, string dateTime, DataServicesPlatform platform)
        {
            AccountConfig.WeChatLogin_WebURL_Arg_APPID = wechatAppID;
            AccountConfig.WeChatLogin_AUTHURL_Arg_Secret = wechatSecretID;
            AccountConfig.ALILogin_WebURL_Arg_APPID = aliAPPID;
            AccountConfig.Lantanex_AUTH_PackageName = packageName;
            AccountConfig.Lantanex_AUTH_Salt = authKey;
            AccountConfig.Lantanex_ChannelName = channelName;
            AccountConfig.Lantanex_AUTH_PackageVersionCode = versionCode;
            CurrentPlatform = platform;
            FirstLaunchTime = dateTime;
        }

        static UserAccountHelper()
        {
            // Unboxing cast: "ChannelName" must already hold a boxed int in the app domain before
            // this class is first touched, or the type initializer throws and the class stays
            // unusable.
            int channel = (int)AppDomain.CurrentDomain.GetData("ChannelName");
            // Three-part version, e.g. 1.2.3 from 1.2.3.4.
            string version = Assembly.LoadFrom(Process.GetCurrentProcess().MainModule.FileName).GetName().Version.ToString(3);

            AnalysisServices.Init("UA-XXXXXXXXX-X", "PDFconverter", version, (DataServicesPlatform)channel);
            AnalysisServices.Start();

            if (EnvironmentHelper.IsUWPEnvironment)
            {
                DefaultAccount = new MicrosoftUserAccount();
            }
            else
            {
                DefaultAccount = new NationUserAccount();
            }
        }

        public static void StartTimer()
        {
            // Runs only within 24 hours of FirstLaunchTime. For example, a first launch at 10:00
            // yesterday keeps the countdown running until 10:00 today. An unparsable date makes
            // Convert.ToDateTime throw.
            if (!string.IsNullOrEmpty(FirstLaunchTime))
            {
                if (DateTime.Compare(Convert.ToDateTime(FirstLaunchTime).AddHours(24), DateTime.Now) > 0)
                {
                    CouponCountDownTimer = new DispatcherTimer();
                    // Ticks every 10 ms, and each tick is only forwarded to CountdownTask
                    // subscribers. Every qualifying call creates and starts a new timer.
                    CouponCountDownTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
                    CouponCountDownTimer.Tick += new EventHandler((a, b) =>
                    {
                        CountdownTask?.Invoke(a, b);
                    });

                    CouponCountDownTimer.Start();
                }
            }
        }
    }
}
