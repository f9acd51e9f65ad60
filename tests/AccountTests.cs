using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EasyPay;
using EasyPay.JsonModel;
using EasyPay.Tool;
using RestSharp;
using Servers;
using Xunit;

namespace Tests
{
    public class AccountTests : IDisposable
    {
        private readonly StandInServer server = StandIn.Start();

        /// <summary>Reaches the redirect step of the Alipay sign-in, which the program runs after its browser window.</summary>
        private sealed class AlipayAccount : NationUserAccount
        {
            public bool SignInFromRedirect(string url)
            {
                // The login type is set before the redirect URL is read, so the redirect is taken
                // as the ALI kind.
                LoginType = LoginType.ALI;
                return GetUserInfoByRedirectURL(new Uri(url));
            }
        }

        /// <summary>
        /// Assert.True is inside the helper, so a refused sign-in fails the calling test here
        /// instead of later on a null User.
        /// </summary>
        private static AlipayAccount SignedIn(string aliUserId = "2088000000000001")
        {
            var account = new AlipayAccount();
            Assert.True(account.SignInFromRedirect("https://pay.camoryapps.com/?app_id=1&userId=" + aliUserId + "&auth_code=x"));
            return account;
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public async Task PriceListLoadsInOrderForTheChannelIds()
        {
            var account = new NationUserAccount();
            var statuses = new List<PrivilegeStatus>();
            account.CurrentPrivilegeStatusChanged += statuses.Add;

            Assert.True(await account.GetAllPrivilegeItem(new[] { "0191", "0192", "0193" }));

            // The status must pass through Loading exactly once before Suc; a second Loading or a
            // missing one fails this.
            Assert.Equal(new[] { PrivilegeStatus.Loading, PrivilegeStatus.Suc }, statuses);
            // Privileges[0] belongs to "0193", the last id passed, so the list does not follow the
            // order in which the ids are given.
            Assert.Equal(new int?[] { 13, 12, 1 }, account.Privileges.Select(p => p.VIPType));
            Assert.Equal("0193", account.Privileges[0].Key);
        }

        [Fact]
        public async Task FailedAnswerLeavesThePriceListFailed()
        {
            var account = new NationUserAccount();
            Assert.False(await account.GetAllPrivilegeItem(new[] { "9999" }));
            Assert.Equal(PrivilegeStatus.Fail, account.CurrentPrivilegeStatus);
        }

        [Fact]
        public async Task ServerRefusesARequestSignedWithAnotherKey()
        {
            // Lantanex_AUTH_Salt is static, so this value outlives the test. Requests sign with it
            // and the server checks against the key it was started with.
            AccountConfig.Lantanex_AUTH_Salt = "another-key";
            var account = new NationUserAccount();
            Assert.False(await account.GetAllPrivilegeItem(new[] { "0191" }));
        }

        [Fact]
        public void AlipayRedirectSignsInAndSavesTheToken()
        {
            var account = SignedIn();

            Assert.False(string.IsNullOrEmpty(account.accessToken));
            // Sign-in writes the token and, under "falseName", the user name to the local store;
            // later tests read them back.
            Assert.Equal(account.accessToken, LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("token"));
            Assert.False(account.User.IsVIP);
            Assert.Equal(account.User.UserName, LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("falseName"));
        }

        [Fact]
        public async Task SavedTokenSignsInAgainAtStart()
        {
            var first = SignedIn();
            // A fresh account has no token of its own; DefaultUserLoginAsync takes the one
            // SignedIn saved in the local store.
            var account = new NationUserAccount();
            var statuses = new List<LoginStatus>();
            account.CurrentLoginStatusChanged += statuses.Add;

            Assert.True(await account.DefaultUserLoginAsync(false));

            Assert.Equal(new[] { LoginStatus.Loading, LoginStatus.Suc }, statuses);
            Assert.Equal(first.User.UserName, account.User.UserName);
            Assert.False(account.User.IsVIP);
        }

        [Fact]
        public async Task TokenTheServerDoesNotKnowFailsTheSignIn()
        {
            // The store now holds a token the server never issued; the server refuses it and the
            // status ends at Fail.
            LocalDataFactory.GetLocalDataByCurrentEnv().SetValue("token", "unknown-token");
            var account = new NationUserAccount();

            Assert.False(await account.DefaultUserLoginAsync(false));
            Assert.Equal(LoginStatus.Fail, account.CurrentLoginStatus);
        }

        [Theory]
        [InlineData(LoginType.WeChat, "weixin/order/getQrCode", "weixin://wxpay/bizpayurl?pr=")]
        [InlineData(LoginType.ALI, "alipay/order/getQrCode", "https://qr.alipay.com/")]
        public async Task PurchaseOrderGivesAQrPayloadAndTheUserStaysUnpaid(LoginType payType, string route, string payload)
        {
            var account = SignedIn();
            Assert.True(await account.GetAllPrivilegeItem(new[] { "0191", "0192", "0193" }));
            var item = account.Privileges[0];
            // NationUserAccount.GetPurchaseQRCode reads UserAccountHelper, whose static constructor loads the
            // program's main module and cannot run under the test host: the order goes out as it builds it.
            var model = LantanexJsonModel.GetPayQRCodeModel(account.User.UserName, item.Price, item.Title + "-WO", item.VIPType.Value);
            // The launch marker goes in attach for the WeChat route and in body for the ALI route.
            if (payType == LoginType.WeChat) model.attach = "first-launch"; else model.body = "first-launch";
            var request = new RestRequest(AccountConfig.PayServerURL + "/appPay/api/" + route, Method.POST);
            request.AddJsonBody(model);
            var data = new RestClient().Post<LantanexWrapPurchaseJsonModel>(request);

            Assert.True(account.IsResultOK(data));
            // The ALI order number is read from the raw JSON because out_trade_no is not a field
            // of the wrapper model.
            var order = payType == LoginType.WeChat ? data.Data.data.outTradeId : Newtonsoft.Json.Linq.JObject.Parse(data.Content)["data"]["out_trade_no"].ToString();
            // Each route answers in only one of the two fields: WeChat in code_url, ALI in
            // qr_code. The payload is the prefix followed by the order number.
            Assert.Equal(payload + order, data.Data.data.code_url ?? data.Data.data.qr_code);
            // The order is placed but never paid, so signing in again must still give a user who
            // is not VIP.
            Assert.True(await account.DefaultUserLoginAsync(false));
            Assert.False(account.User.IsVIP);
        }

        [Fact]
        public void LogoutClearsTheTokenNameAndCache()
        {
            var account = SignedIn();

            Assert.True(account.UserLogoutAsync());

            var store = LocalDataFactory.GetLocalDataByCurrentEnv();
            // Token and name read back as empty strings, while UserInfo may be null or empty.
            Assert.Equal(string.Empty, store.GetValue("token"));
            Assert.Equal(string.Empty, store.GetValue("falseName"));
            Assert.True(string.IsNullOrEmpty(store.GetValue("UserInfo")));
            Assert.Null(account.User);
            Assert.Equal(LoginStatus.Fail, account.CurrentLoginStatus);
        }

        [Fact]
        public async Task CancelledAccountTokenStopsWorking()
        {
            var account = SignedIn();
            // the request as AccountCancellationViewModel.Cancellation sends it
            var request = new RestRequest(AccountConfig.PayServerURL + "/appPay/api/user/info/theCancellation", Method.POST, DataFormat.Json);
            request.AddJsonBody(new LantanexJsonModel() { accessToken = account.accessToken });
            var res = new RestClient() { Timeout = 30 * 1000 }.Post<LantanexWrapPrivilegeJsonModel>(request);

            Assert.True(account.IsResultOK(res));
            // The cancelled token stays in the local store; a fresh account signs in with it and
            // the server refuses it.
            Assert.False(await new NationUserAccount().DefaultUserLoginAsync(false));
        }
    }
}
