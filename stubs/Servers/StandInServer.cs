// Stand-in for the program's servers: one HttpListener that routes each request to the pay, conversion or feedback stand-in.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public StandInServer(string address, string payKey = PayService.DefaultKey)
        {
            Address = address.EndsWith("/") ? address : address + "/";
            listener.Prefixes.Add(Address);
            Pay = new PayService(payKey);
        }

        public string Address { get; }

        public PayService Pay { get; }

        public FeedbackService Feedback { get; } = new FeedbackService();

        public void Start()
        {
            listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                using var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                if (path.StartsWith("/convert/", StringComparison.Ordinal))
                {
                    var converted = ConvertService.Convert(Multipart.Parse(body.ToArray(), context.Request.ContentType));
                    response.StatusCode = 200;
                    response.ContentType = "application/octet-stream";
                    response.ContentLength64 = converted.Length;
                    response.OutputStream.Write(converted, 0, converted.Length);
                    response.Close();
                }
                else if (path.StartsWith("/appPay/api/", StringComparison.Ordinal) || path == "/feedback")
                {
                    var text = Encoding.UTF8.GetString(body.ToArray());
                    var request = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text) as JsonObject;
                    var (status, answer) = path == "/feedback" ? Feedback.Handle(request) : Pay.Handle(path.Substring("/appPay/api/".Length), request);
                    WriteJson(response, status, answer);
                }
                else
                {
                    WriteJson(response, 404, PayService.Failure(404, "unknown path " + path));
                }
            }
            catch (Exception e)
            {
                WriteJson(response, 422, PayService.Failure(422, e.Message));
            }
        }

        internal static void WriteJson(HttpListenerResponse response, int status, JsonNode answer)
        {
            var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }
    }
}
