/*
 * Posts user feedback as JSON to the URL read from the app settings when the class is first used,
 * and sums up the exchange as a bool: true only when the HTTP call succeeds and the reply's JSON
 * has "succ" equal to true.
 */
using System.Configuration;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace PDFConverter.Tool
{
    public static class HttpCline
    {
        /// <summary>
        /// 反馈服务器地址（App.config 的 FeedbackURL）
        /// </summary>
        public static string FeedbackURL = ConfigurationManager.AppSettings["FeedbackURL"];

        /// <summary>
        /// 提交用户反馈
        /// </summary>
        public static bool UserFeedBackPostMsg(string content, string email)
        {
            try
            {
                var request = new RestRequest(FeedbackURL, Method.POST);
                // Besides the two inputs, the body carries a fixed app name and this assembly's
                // version.
                request.AddJsonBody(new { content, email, app = "PDFConverter", version = typeof(HttpCline).Assembly.GetName().Version.ToString() });
                var response = new RestClient() { Timeout = 30 * 1000 }.Execute(request);
                // A missing or null "succ" casts to null, which is not == true. A body that is not
                // a JSON object makes Parse throw, so the catch returns false.
                return response.IsSuccessful && (bool?)JObject.Parse(response.Content)["succ"] == true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
