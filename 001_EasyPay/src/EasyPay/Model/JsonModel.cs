using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace EasyPay.JsonModel
{
    /// <summary>
    /// The signature covers only noncestr and timestamp. Fields set by the factory initializers
    /// never affect sign.
    /// </summary>
    public class LantanexJsonModel
    {
        public string[] functionIds { get; set; }
        public string userId { get; set; }
        public string app_id { get; set; }
        public string appid { get; set; }
        public string total_fee { get; set; }
        public string total_amount { get; set; }
        public string body { get; set; }
        public string spbill_create_ip { get; set; }
        public string subject { get; set; }
        public string attach { get; set; }
        public int vipType { get; set; }
        /// <summary>
        /// This is get-only, but Json.NET still serializes read-only properties, so every request
        /// carries this fixed value.
        /// </summary>
        public string platformType
        {
            get
            {
                return "windows";
            }
        }
        public string aliUserId { get; set; }
        public string loginPlatform { get; set; }
        public string sign { get; set; }
        public string accessToken { get; set; }
        public string packageName { get { return AccountConfig.Lantanex_AUTH_PackageName; } }
        public string timestamp { get; set; }
        public string noncestr { get; set; }
        public string openId { get; set; }
        /// <summary>
        /// Builds a new Head on every read, so changes to the returned object are lost.
        /// </summary>
        public Head head
        {
            get
            {
                return new Head() { versioncode = AccountConfig.Lantanex_AUTH_PackageVersionCode, packagename = AccountConfig.Lantanex_AUTH_PackageName, flavorName = "windows" };
            }
        }
        public class Head
        {
            public string versioncode { get; set; }
            public string packagename { get; set; }
            public string flavorName { get; set; }
        }

        /// <summary>
        /// The salt is appended last as key, in the shape
        /// noncestr=abc&amp;timestamp=1600000000&amp;key=salt. The string is hashed and then
        /// upper-cased.
        /// </summary>
        public string GetSign()
        {
            string signRowString = "noncestr=" + this.noncestr + "&timestamp=" + this.timestamp + "&key=" + AccountConfig.Lantanex_AUTH_Salt;
            return GetMD5WithString(signRowString).ToUpper();
        }

        /// <summary>
        /// Each of the 16 hash bytes becomes two lowercase hex digits, e.g. 0x0A gives "0a". The
        /// result is always 32 characters, so the final PadLeft never changes it.
        /// </summary>
        public string GetMD5WithString(string source)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            Byte[] sor = Encoding.UTF8.GetBytes(source);
            Byte[] result = md5.ComputeHash(sor, 0, sor.Length);

            md5.Clear();
            string BigStr = "";
            for (int i = 0; i < result.Length; i++)
            {
                BigStr += Convert.ToString(result[i], 16).PadLeft(2, '0');
            }
            BigStr = BigStr.PadLeft(32, '0');

            return BigStr;
        }

        /// <summary>
        /// Seconds since the Unix epoch in UTC. Convert.ToInt64 rounds rather than truncates, e.g.
        /// 100.6 seconds gives 101.
        /// </summary>
        public string GetTimeStamp()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        /// <summary>
        /// A GUID without dashes is exactly 32 hex characters, so Substring keeps all of it.
        /// </summary>
        public string GetNoncestr()
        {
            return System.Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
        }

        /// <summary>
        /// The same price string fills both total_fee and total_amount, and subject doubles as
        /// body.
        /// </summary>
        public static LantanexJsonModel GetPayQRCodeModel(string lantanexUserID, string price, string subject, int vipType)
        {

            return new LantanexJsonModel()
            {
                appid = "WECHAT_APP_ID_PLACEHOLDER",
                app_id = AccountConfig.ALILogin_WebURL_Arg_APPID,
                vipType = vipType,
                userId = lantanexUserID,
                total_fee = price,
                subject = subject,
                body = subject,
                total_amount = price,
                spbill_create_ip = "192.168.11.84",
            };
        }

        public static LantanexJsonModel GetPriceItemModel(string[] priceIds)
        {
            return new LantanexJsonModel()
            {
                functionIds = priceIds
            };
        }

        public static LantanexJsonModel GetUserTokenLoginModel(string token)
        {
            return new LantanexJsonModel()
            {
                accessToken = token
            };
        }

        public static LantanexJsonModel GetALIUserInfoModel(string aliUserID)
        {
            return new LantanexJsonModel()
            {
                aliUserId = aliUserID,
                loginPlatform = "ALI"
            };
        }

        public static LantanexJsonModel GetWechatUserInfoModel(string weChatUserID)
        {
            return new LantanexJsonModel()
            {
                openId = weChatUserID,
                loginPlatform = "WX"
            };
        }

        /// <summary>
        /// Order matters: GetSign reads noncestr and timestamp, so both must be assigned first. The
        /// factories' object initializers run after this constructor, so their fields stay outside
        /// the signature.
        /// </summary>
        public LantanexJsonModel()
        {
            noncestr = GetNoncestr();
            timestamp = GetTimeStamp();
            sign = GetSign();
        }
    }

    public class LantanexWrapPrivilegeJsonModel
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public List<LantanexPrivilegeJsonModel> data { get; set; }
        public long time { get; set; }
    }

    public class LantanexPrivilegeJsonModel
    {
        public string purchasingType { get; set; }
        public string functionId { get; set; }
        public int buyCount { get; set; }
        public double price { get; set; }
        public string subject { get; set; }
        public double discount { get; set; }
        public string recommended { get; set; }
    }

    public class LantanexWrapPurchaseJsonModel
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public LantanexPurchaseJsonModel data { get; set; }
        public long time { get; set; }
    }

    public class LantanexPurchaseJsonModel
    {
        public string outTradeId { get; set; }
        public string code_url { get; set; }
        public string qr_code { get; set; }
        public string trade_type { get; set; }
        public string prepay_id { get; set; }
    }

    public class UserInfoJsonModel
    {
        public string timeExpire { get; set; }
        public string timeStart { get; set; }
        public string mobile { get; set; }
        public bool isR { get; set; }
        public string accessToken { get; set; }
        public string userId { get; set; }
        public bool isSync { get; set; }
        public string createDate { get; set; }

    }

    public class LantanexWrapUserInfoJsonModel
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public string msg { get; set; }
        public UserInfoJsonModel data { get; set; }
        public long time { get; set; }
    }

    public class WechatLoginJsonModel
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public string openid { get; set; }
        public string scope { get; set; }
        public string unionid { get; set; }
    }
}
