using EasyPay;
using EasyPay.Tool;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using EasyPay.JsonModel;

namespace EasyPay
{
    /// <summary>
    /// Account backed by WeChat or Alipay sign-in in an embedded browser plus a pay server. The
    /// access token and a display name are kept in local data.
    /// </summary>
    public class NationUserAccount : BaseUserAccount
    {
        protected LoginType LoginType;
        private Window window;
        private WebBrowser webBrowser;
        private Uri redirectUrl;
        /// <summary>
        /// Each request times out after 30 seconds. With FailOnDeserializationError set, a
        /// malformed body surfaces as an error that IsResultOK rejects.
        /// </summary>
        protected RestClient restClient = new RestClient()
        {
            Timeout = 30 * 1000
        };

        public NationUserAccount()
        {
            restClient.FailOnDeserializationError = true;

            // The token is read once here. DefaultUserLoginAsync relies on it when the user cache
            // is missing or stale.
            accessToken = LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("token");
        }

        protected string LoginURL
        {
            get
            {
                //Wechat
                if (LoginType == LoginType.WeChat)
                {
                    // The redirect URI must keep the prefix NavigationURLIsMatch looks for, or the
                    // login window never closes by itself.
                    return string.Format("https://open.weixin.qq.com/connect/qrconnect?appid={0}&redirect_uri={1}&response_type=code&scope=snsapi_login&state=STATE"
                        + "#wechat_redirect", AccountConfig.WeChatLogin_WebURL_Arg_APPID, UrlEncode("https://www.camoryapps.com"));
                }
                else
                {
                    //Ali
                    return string.Format("https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={0}"
                        + "&scope=auth_user&redirect_uri={1}",
                        AccountConfig.ALILogin_WebURL_Arg_APPID,
                        UrlEncode("https://pay.camoryapps.com/appPay/api/authorize/callback/alipay"));
                }
            }
        }

        protected string userKey { get; set; }

        private string OrderNo { get; set; }

        public string accessToken { get; set; }

        public override UserAccountType AccountType
        {
            get
            {
                return UserAccountType.Nation;
            }
        }

        private bool GetWeChatUserKeyByUserID(string userID)
        {
            string url = AddParamToURL("https://api.weixin.qq.com/sns/oauth2/access_token?grant_type=authorization_code", new KeyValuePair<string, string>("appid",
                AccountConfig.WeChatLogin_WebURL_Arg_APPID),
                new KeyValuePair<string, string>("secret", AccountConfig.WeChatLogin_AUTHURL_Arg_Secret),
                new KeyValuePair<string, string>("code", userID));
            RestRequest request = new RestRequest(url);
            // Forces JSON parsing whatever content type the reply declares.
            request.OnBeforeDeserialization = resp => { resp.ContentType = "application/json"; };
            var wechat = restClient.Get<WechatLoginJsonModel>(request);
            // A missing openid leaves userKey null and the exchange reports false.
            userKey = wechat.Data?.openid;
            return !string.IsNullOrEmpty(userKey);
        }

        public override Task<bool> UserLoginAsync()
        {
            // LoginType is read once per login and also decides the redirect parsing and the
            // fallback in GetUserInfoByToken.
            LoginType = GetLoginType();
            CurrentLoginStatus = LoginStatus.Loading;
            // Blocks on a modal window. redirectUrl is set only if a matching navigation happened
            // before the window closed.
            OpenLoginWeb(this.LoginURL);

            if (redirectUrl == null)
            {
                CurrentLoginStatus = LoginStatus.Fail;
                return Task.Run(() => false);
            }

            // The network exchange runs on a pool thread. redirectUrl is cleared so a later login
            // cannot reuse it.
            return Task.Run(() =>
            {
                bool ret = GetUserInfoByRedirectURL(redirectUrl);
                redirectUrl = null;

                if (ret)
                {
                    CurrentLoginStatus = LoginStatus.Suc;
                    return ret;
                }

                CurrentLoginStatus = LoginStatus.Fail;
                return ret;
            });
        }

        public bool GetUserInfoByToken()
        {
            // Tries the stored token first. On any failure it falls back to third-party login with
            // the current userKey and LoginType.
            var loginJsonModel = LantanexJsonModel.GetUserTokenLoginModel(accessToken);
            var request = new RestRequest(AccountConfig.PayServerURL + "/appPay/api/user/info/tokenLogin", Method.POST);
            request.AddJsonBody(loginJsonModel);
            var data = restClient.Post<LantanexWrapUserInfoJsonModel>(request);
            if (IsResultOK(data))
            {
                var userinfo = data.Data.data;
                var vip = userinfo.isR;
                var expireTime = userinfo.timeExpire;
                userKey = userinfo.userId;

                // ShowName comes from the saved "falseName" value, not from this reply.
                User = new UserInfo()
                {
                    ExpiredDate = expireTime,
                    IsVIP = vip,
                    UserName = userKey,
                    ShowName = GetFalseUserName()
                };

                SetUserCache();

                return true;
            }
            else
            {
                if (LoginType == EasyPay.LoginType.WeChat)
                {
                    loginJsonModel = LantanexJsonModel.GetWechatUserInfoModel(userKey);
                }
                else
                {
                    loginJsonModel = LantanexJsonModel.GetALIUserInfoModel(userKey);
                }

                return GetUserInfo(loginJsonModel);
            }
        }

        private bool? OpenLoginWeb(string url)
        {
            window = new Window()
            {
                Height = 560,
                Width = 480,
                ResizeMode = ResizeMode.NoResize
            };
            // Requires a running Application with a main window; the dialog is centred on it.
            window.Owner = Application.Current.MainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            webBrowser = new WebBrowser();
            webBrowser.Navigating += WebBrowser_Navigating;
            webBrowser.Navigated += WebBrowser_Navigated;
            window.Content = webBrowser;
            webBrowser.Navigate(url);

            // Blocks until WebBrowser_Navigating sets DialogResult or the user closes the window.
            return window.ShowDialog();
        }

        private string UrlEncode(string str)
        {
            StringBuilder sb = new StringBuilder();
            var bytes = Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < bytes.Length; i++)
            {
                // Every UTF-8 byte is encoded, letters included: "a" gives "%61" and "/" gives
                // "%2f".
                sb.Append("%" + Convert.ToString(bytes[i], 16));
            }
            return sb.ToString();
        }

        private bool NavigationURLIsMatch(Uri url)
        {
            if (LoginType == LoginType.WeChat)
            {
                // Any navigation whose URL contains the redirect prefix ends a WeChat login.
                return url.OriginalString.Contains("https://www.camoryapps.com");
            }
            else
            {
                // For Alipay only the root path of the callback host counts, so the callback page
                // itself passes through.
                var result = url.OriginalString.Contains("https://pay.camoryapps.com") && url.AbsolutePath == "/";

                //清理webbrowser
                if (result)
                {
                    // Runs only on a matching Alipay navigation, just before the window closes.
                    InternetSetOption(IntPtr.Zero, 42, IntPtr.Zero, 0);
                }

                return result;
            }
        }

        protected string AddParamToURL(string URL, params KeyValuePair<string, string>[] keyValues)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kv in keyValues)
            {
                // Keys and values are appended raw, each with a leading "&". The base URL must
                // already have a query: "x?a=1" plus ("b","2") gives "x?a=1&b=2".
                sb.Append("&" + kv.Key + "=" + kv.Value);
            }
            return URL + sb.ToString();
        }

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            // Reapplied after every navigation so script error dialogs stay suppressed on each new
            // page.
            SuppressScriptErrors(webBrowser, true);
        }

        public static void SuppressScriptErrors(WebBrowser browser, bool silent)
        {
            // Reads the private COM browser field of WebBrowser by reflection. If the field or the
            // COM object is missing, nothing happens.
            var fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
            {
                return;
            }

            var objComWebBrowser = fiComWebBrowser.GetValue(browser);
            if (objComWebBrowser == null)
            {
                return;
            }

            objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { silent });
        }

        public bool IsResultOK<T>(IRestResponse<T> restResponse)
        {
            // Needs status OK, no exception and a body. If T has a "code" property, its text must
            // parse to 0: 0 passes, 1 fails.
            if (restResponse.StatusCode == System.Net.HttpStatusCode.OK && restResponse.ErrorException == null && restResponse.Data != null)
            {
                var type = typeof(T);
                var p = type.GetProperty("code");
                if (p != null)
                {
                    return int.TryParse(p.GetValue(restResponse.Data).ToString(), out var success) && success == 0;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        public override Task<bool> GetAllPrivilegeItem(string[] priceIds)
        {
            // Created cold and started here, so the status changes and the blocking request run
            // off the caller's thread.
            Task<bool> rtnTask = new Task<bool>(() =>
            {
                CurrentPrivilegeStatus = PrivilegeStatus.Loading;
                var jsonModel = LantanexJsonModel.GetPriceItemModel(priceIds);
                var request = new RestRequest(AccountConfig.PayServerURL + "/appPay/api/pay/price/getPrice", Method.POST);
                request.AddJsonBody(jsonModel);
                var restdata = restClient.Post<LantanexWrapPrivilegeJsonModel>(request);
                if (IsResultOK(restdata))
                {
                    // VIPType carries buyCount. Price is the plain numeric text rather than a
                    // formatted price, and Unit stays unset.
                    Privileges = restdata.Data.data.Select(v =>
                    {
                        return new PrivilegeItem()
                        {
                            Key = v.functionId,
                            Price = v.price.ToString(),
                            DigitalPrice = v.price,
                            Title = v.subject,
                            VIPType = v.buyCount
                        };
                    }).OrderBy(v => v).ToArray();

                    CurrentPrivilegeStatus = PrivilegeStatus.Suc;
                    return true;
                }
                else
                {
                    CurrentPrivilegeStatus = PrivilegeStatus.Fail;
                    return false;
                }
            });
            rtnTask.Start();
            return rtnTask;
        }

        public override Task<PayResult> Purchase(PrivilegeItem privilegeItem)
        {
            // The pay type is taken from the win32 selector at call time and defaults to WeChat.
            var payType = GetPayType();

            return Purchase(privilegeItem, payType);
        }

        private Task<PayResult> Purchase(PrivilegeItem privilegeItem, LoginType payType)
        {
            return Task.Run(() =>
            {
                // An empty QR string means failure. On success the QR content becomes
                // SuccessMessage, and PurchaseOrder is read from the OrderNo field that the
                // request last set.
                var qrCode = GetPurchaseQRCode(privilegeItem, payType);
                if (string.IsNullOrEmpty(qrCode))
                {
                    return new PayResult()
                    {

                        IsSuccess = false,
                        UserAccountType = AccountType
                    };
                }
                else
                {
                    return new PayResult()
                    {

                        IsSuccess = true,
                        UserAccountType = AccountType,
                        SuccessMessage = qrCode,
                        PurchaseOrder = OrderNo
                    };
                }

            });
        }

        protected void SaveToken(string value)
        {

            // Blank values are ignored, so a reply without a token keeps the stored one.
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            if (value != accessToken)
            {
                accessToken = value;
            }

            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("token", value);

        }

        protected bool GetUserInfo(LantanexJsonModel lantanexJsonModel)
        {
            var request = new RestRequest(AccountConfig.PayServerURL + "/appPay/api/user/info/threePartiesLogin", Method.POST);

            request.AddJsonBody(lantanexJsonModel);
            var data = restClient.Post<LantanexWrapUserInfoJsonModel>(request);

            if (IsResultOK(data))
            {
                var userinfo = data.Data.data;
                var userName = userinfo.userId;
                var vip = userinfo.isR;
                var expireTime = userinfo.timeExpire;

                SaveToken(userinfo.accessToken);
                // The server userId is stored as "falseName" and later becomes ShowName on token
                // login.
                SaveFalseUserName(userinfo.userId);

                User = new UserInfo()
                {
                    ExpiredDate = expireTime,
                    IsVIP = vip,
                    UserName = userName,
                    ShowName = userName
                };
                SetUserCache();

                return true;
            }

            return false;
        }

        private string GetFalseUserName()
        {
            return LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("falseName");
        }

        private void SaveFalseUserName(string falseUserName)
        {
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("falseName", falseUserName);
        }

        protected string GetPurchaseQRCode(PrivilegeItem privilegeItem, LoginType userAccountType)
        {
            // Needs a logged-in User and a VIPType; VIPType.Value throws when it is null.
            LantanexJsonModel jsonModel = LantanexJsonModel.GetPayQRCodeModel(User.UserName, privilegeItem.Price, (privilegeItem.Title + "-" + AccountConfig.Lantanex_ChannelName), privilegeItem.VIPType.Value);
            string posturl = null;

            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The string joins FirstLaunchTime with the install folder's last write time, to the
            // second. WeChat sends it as attach and Alipay as body.
            string attach = UserAccountHelper.FirstLaunchTime + "-" + directory.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");

            if (userAccountType == EasyPay.LoginType.WeChat)
            {
                jsonModel.attach = attach;
                posturl = AccountConfig.PayServerURL + "/appPay/api/weixin/order/getQrCode";
            }
            else
            {
                jsonModel.body = attach;
                posturl = AccountConfig.PayServerURL + "/appPay/api/alipay/order/getQrCode";
            }
            var request = new RestRequest(posturl, Method.POST);

            request.AddJsonBody(jsonModel);
            var data = restClient.Post<LantanexWrapPurchaseJsonModel>(request);

            if (IsResultOK(data))
            {
                if (userAccountType == EasyPay.LoginType.WeChat)
                {
                    // The WeChat order number comes from the typed model. The Alipay one is read
                    // from the raw JSON at data.out_trade_no.
                    OrderNo = data.Data.data.outTradeId;
                }
                else
                {
                    JObject jsonParsed = JObject.Parse(data.Content);
                    OrderNo = jsonParsed["data"]["out_trade_no"].ToString();
                }

                // code_url is preferred, and qr_code is used only when it is null.
                if (data.Data.data.code_url == null)
                    return data.Data.data.qr_code;

                return data.Data.data.code_url;
            }

            return string.Empty;
        }

        protected bool GetUserInfoByRedirectURL(Uri URL)
        {
            if (LoginType == EasyPay.LoginType.WeChat)
            {
                // WeChat returns an authorization code, which is exchanged for an openid. The
                // Alipay callback carries userId directly.
                string userID = Get3rdUserPrimaryKeyValueByName(URL, "code");

                if (userID != null && GetWeChatUserKeyByUserID(userID))
                {
                    var loginModel = LantanexJsonModel.GetWechatUserInfoModel(userKey);

                    return GetUserInfo(loginModel);

                }

                return false;
            }
            else
            {
                userKey = Get3rdUserPrimaryKeyValueByName(URL, "userId");

                if (userKey != null)
                {
                    var loginModel = LantanexJsonModel.GetALIUserInfoModel(userKey);

                    return GetUserInfo(loginModel);
                }

                return false;
            }
        }

        protected string Get3rdUserPrimaryKeyValueByName(Uri URL, string primaryKeyName)
        {
            // Matches the parameter name case-insensitively and takes the first "name=value" pair.
            // Pairs with a second "=" are skipped, and the value is returned without URL decoding.
            var userID = URL.Query.Replace("?", "").Split('&').FirstOrDefault(v =>
             {
                 if (!string.IsNullOrWhiteSpace(v))
                 {
                     var vs = v.Split('=');
                     if (vs.Length == 2 && vs[0].Equals(primaryKeyName, StringComparison.OrdinalIgnoreCase))
                     {
                         return true;
                     }
                 }

                 return false;
             });

            if (userID == null)
            {
                return null;
            }
            else
            {
                return userID.Split('=')[1];
            }
        }

        private void WebBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (NavigationURLIsMatch(e.Uri))
            {
                redirectUrl = e.Uri;

                // DialogResult is set only once and the handler unsubscribes, so later redirects
                // cannot reassign it.
                if (!window.DialogResult.HasValue)
                {
                    window.DialogResult = true;
                    webBrowser.Navigating -= WebBrowser_Navigating;
                }
            }
        }

        public override bool UserLogoutAsync()
        {
            accessToken = null;
            // Clears the stored token and display name before dropping the in-memory user and
            // raising Fail.
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("token", "");
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("falseName", "");
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue(UserCacheKey, null);

            userKey = null;
            User = null;

            CurrentLoginStatus = LoginStatus.Fail;

            return true;
        }

        public override Task<bool> DefaultUserLoginAsync(bool useCache = true)
        {
            //cache
            var cacheUser = GetUserCache();
            // Same 7-day cache rule as the store account. Loading and then Suc are raised back to
            // back on a pool thread.
            if (cacheUser != null && ((DateTime.Now - cacheUser.UpdateDate).TotalDays < 7) && useCache)
            {
                User = cacheUser;
                return Task.Run(() =>
                {
                    CurrentLoginStatus = LoginStatus.Loading;
                    CurrentLoginStatus = LoginStatus.Suc;

                    return true;
                });
            }

            //normal
            return Task.Run(() =>
            {
                CurrentLoginStatus = LoginStatus.Loading;

                // Without a stored token, or when both the token login and its fallback fail, the
                // result is Fail.
                if (!string.IsNullOrWhiteSpace(accessToken))
                {
                    var result = GetUserInfoByToken();
                    if (result)
                    {
                        CurrentLoginStatus = LoginStatus.Suc;
                        return result;
                    }
                }

                CurrentLoginStatus = LoginStatus.Fail;

                return false;
            });

        }
    }
}
