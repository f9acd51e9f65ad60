// Stand-in for the pay and sign-in server (/appPay/api/...): accounts kept in memory, every user unpaid, no order ever paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class PayService
    {
        public const string DefaultKey = "standin-key";

        private readonly object gate = new object();
        private readonly string key;
        private readonly Dictionary<string, Account> accountsByLogin = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> accountsByToken = new Dictionary<string, Account>();
        private readonly List<string> orders = new List<string>();
        private int nextUser = 10000;

        /// <summary>Price ids of each sales channel: month, year, forever.</summary>
        private static readonly string[] ChannelFirstIds = { "0163", "0167", "0171", "0175", "0179", "0183", "0187", "0191" };
        private static readonly (string subject, double price, int buyCount)[] Prices =
        {
            ("月度VIP", 29, 1),
            ("年度VIP", 69, 12),
            ("永久VIP", 99, 13),
        };

        public PayService(string key)
        {
            this.key = key;
        }

        private sealed class Account
        {
            public string UserId;
            public string AccessToken;
            public string CreateDate;
        }

        public static JsonObject Failure(int status, string message)
        {
            return new JsonObject { ["succ"] = false, ["statusCode"] = status, ["msg"] = message, ["data"] = null, ["time"] = Now() };
        }

        private static JsonObject Success(JsonNode data)
        {
            return new JsonObject { ["succ"] = true, ["statusCode"] = 200, ["msg"] = "success", ["data"] = data, ["time"] = Now() };
        }

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static string Sign(string noncestr, string timestamp, string key)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes("noncestr=" + noncestr + "&timestamp=" + timestamp + "&key=" + key));
            return Convert.ToHexString(bytes).ToUpperInvariant();
        }

        public (int status, JsonObject answer) Handle(string route, JsonObject request)
        {
            if (request == null)
            {
                return (400, Failure(400, "empty request"));
            }
            if ((string)request["sign"] != Sign((string)request["noncestr"], (string)request["timestamp"], key))
            {
                return (403, Failure(403, "bad sign"));
            }
            lock (gate)
            {
                switch (route)
                {
                    case "user/info/tokenLogin":
                        return TokenLogin(request);
                    case "user/info/threePartiesLogin":
                        return ThreePartiesLogin(request);
                    case "pay/price/getPrice":
                        return GetPrice(request);
                    case "weixin/order/getQrCode":
                        return Order(request, "weixin");
                    case "alipay/order/getQrCode":
                        return Order(request, "alipay");
                    case "user/info/theCancellation":
                        return Cancel(request);
                    default:
                        return (404, Failure(404, "unknown route " + route));
                }
            }
        }

        private static JsonObject UserData(Account account)
        {
            return new JsonObject
            {
                ["userId"] = account.UserId,
                ["accessToken"] = account.AccessToken,
                ["isR"] = false,
                ["timeExpire"] = null,
                ["timeStart"] = null,
                ["mobile"] = null,
                ["isSync"] = false,
                ["createDate"] = account.CreateDate,
            };
        }

        private (int, JsonObject) TokenLogin(JsonObject request)
        {
            var token = (string)request["accessToken"];
            if (string.IsNullOrEmpty(token) || !accountsByToken.TryGetValue(token, out var account))
            {
                return (401, Failure(401, "unknown token"));
            }
            return (200, Success(UserData(account)));
        }

        private (int, JsonObject) ThreePartiesLogin(JsonObject request)
        {
            var platform = (string)request["loginPlatform"];
            var id = platform == "WX" ? (string)request["openId"] : platform == "ALI" ? (string)request["aliUserId"] : null;
            if (string.IsNullOrEmpty(id))
            {
                return (400, Failure(400, "no third-party user id"));
            }
            var login = platform + ":" + id;
            if (!accountsByLogin.TryGetValue(login, out var account))
            {
                account = new Account
                {
                    UserId = (nextUser++).ToString(),
                    AccessToken = Guid.NewGuid().ToString("N"),
                    CreateDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                };
                accountsByLogin[login] = account;
                accountsByToken[account.AccessToken] = account;
            }
            return (200, Success(UserData(account)));
        }

        private (int, JsonObject) GetPrice(JsonObject request)
        {
            var items = new JsonArray();
            foreach (var id in (request["functionIds"] as JsonArray ?? new JsonArray()).Select(v => (string)v))
            {
                var channel = ChannelFirstIds.FirstOrDefault(first => int.TryParse(id, out var n) && n - int.Parse(first) is >= 0 and < 3);
                if (channel == null)
                {
                    continue;
                }
                var (subject, price, buyCount) = Prices[int.Parse(id) - int.Parse(channel)];
                items.Add(new JsonObject
                {
                    ["purchasingType"] = "vip",
                    ["functionId"] = id,
                    ["buyCount"] = buyCount,
                    ["price"] = price,
                    ["subject"] = subject,
                    ["discount"] = 1.0,
                    ["recommended"] = buyCount == 13 ? "1" : "0",
                });
            }
            return items.Count == 0 ? (404, Failure(404, "no such price")) : (200, Success(items));
        }

        private (int, JsonObject) Order(JsonObject request, string channel)
        {
            var userId = (string)request["userId"];
            if (string.IsNullOrEmpty(userId) || !accountsByToken.Values.Any(a => a.UserId == userId))
            {
                return (400, Failure(400, "unknown user"));
            }
            var orderNo = (channel == "weixin" ? "WX" : "ALI") + DateTime.Now.ToString("yyyyMMddHHmmss") + (orders.Count + 1).ToString("D4");
            orders.Add(orderNo);
            if (channel == "weixin")
            {
                return (200, Success(new JsonObject { ["outTradeId"] = orderNo, ["code_url"] = "weixin://wxpay/bizpayurl?pr=" + orderNo, ["trade_type"] = "NATIVE" }));
            }
            return (200, Success(new JsonObject { ["out_trade_no"] = orderNo, ["qr_code"] = "https://qr.alipay.com/" + orderNo }));
        }

        private (int, JsonObject) Cancel(JsonObject request)
        {
            var token = (string)request["accessToken"];
            if (string.IsNullOrEmpty(token) || !accountsByToken.Remove(token, out var account))
            {
                return (401, Failure(401, "unknown token"));
            }
            foreach (var login in accountsByLogin.Where(p => p.Value == account).Select(p => p.Key).ToList())
            {
                accountsByLogin.Remove(login);
            }
            return (200, Success(null));
        }
    }
}
