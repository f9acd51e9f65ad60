// Stand-in for the feedback server: stores each message and answers success.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class FeedbackService
    {
        private readonly List<JsonObject> messages = new List<JsonObject>();

        public IReadOnlyList<JsonObject> Messages
        {
            get { lock (messages) { return messages.ToArray(); } }
        }

        public (int status, JsonObject answer) Handle(JsonObject message)
        {
            if (message == null || string.IsNullOrWhiteSpace((string)message["content"]))
            {
                return (400, PayService.Failure(400, "empty feedback"));
            }
            lock (messages)
            {
                messages.Add(message);
            }
            return (200, new JsonObject { ["succ"] = true, ["statusCode"] = 200, ["msg"] = "success" });
        }
    }
}
