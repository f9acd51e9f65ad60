// Stand-in for NetPowAnalysis and NetPowAnalysisUnite (analytics): records events with System.Diagnostics.Trace and sends nothing.
using System.Collections.Generic;
using System.Diagnostics;

namespace NetPowAnalysis
{
    public static class NetPowAnalysisManager
    {
        public static void TrackCustomEventReport(string eventName, string location, string actionType, string stage)
        {
            Trace.WriteLine($"netpow event: {eventName} / {location} / {actionType} / {stage}");
        }

        public static void TrackVipVisitEventReport(string eventName, string location, int launchDays, int launchTimes, bool isVip, bool isLogin, bool isVipUser, string source)
        {
            Trace.WriteLine($"netpow vip visit: {eventName} / {location} / {launchDays} / {launchTimes} / {isVip} / {source}");
        }
    }
}

namespace NetPowAnalysis.Utils
{
    public class NetPowParamFactory
    {
        public static bool IsInitialized => true;

        public static NetPowParamFactory Instance { get; } = new NetPowParamFactory();

        public object GetFuncLimitTrack(string eventActionType, string source, string eventName)
        {
            return new Dictionary<string, string> { { "event", eventName }, { "action", eventActionType }, { "source", source } };
        }

        public object FuncTranCompletionRate(string eventName, string eventActionType, string source, Dictionary<string, string> values)
        {
            return new Dictionary<string, string>(values) { { "event", eventName }, { "action", eventActionType }, { "source", source } };
        }
    }

    public class PostClient
    {
        public static PostClient Instance { get; } = new PostClient();

        public void Post(object model)
        {
            var text = model is IDictionary<string, string> values ? string.Join(", ", values) : model?.ToString();
            Trace.WriteLine("netpow post: " + text);
        }
    }
}

namespace NetPowAnalysisUnite
{
    public static class NetPowAnalysisManager
    {
        public static void ReportPurchase(MsgModels.PurchaseEventParamModel.PurchaseCategory category, int amount, string unit, string channel, string orderNo, bool success, string source)
        {
            Trace.WriteLine($"netpow purchase: {category} / {amount} {unit} / {channel} / {orderNo} / {success} / {source}");
        }
    }
}

namespace NetPowAnalysisUnite.MsgModels
{
    public class PurchaseEventParamModel
    {
        public enum PurchaseCategory
        {
            Undefine,
            Month,
            Forever,
            Year,
            Spring,
        }
    }
}
