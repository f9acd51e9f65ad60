// Stand-in for GoogleAnalysis.Shared (analytics): records events with System.Diagnostics.Trace and sends nothing.
using System.Diagnostics;

namespace GoogleAnalysis.Shared
{
    /// <summary>Sales channel, cast from the program's int channel id.</summary>
    public enum DataServicesPlatform
    {
        Official = 0,
        Onlinedown = 1,
        Qihu360 = 2,
        Tencent = 3,
        Lenovo = 4,
        Put = 5,
        CNET = 6,
        Kingsoft = 7,
        DuoTe = 8,
        Huawei = 16,
    }

    public static class AnalysisServices
    {
        private static string application;

        public static void Init(string trackingId, string appName, string version, DataServicesPlatform platform)
        {
            application = appName + " " + version + " (" + platform + ")";
        }

        public static void Start()
        {
            Trace.WriteLine("analytics started: " + application);
        }

        public static void SendDataBuriedPoint(string eventName)
        {
            Trace.WriteLine("analytics event: " + eventName);
        }
    }
}
