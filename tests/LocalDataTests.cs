using System;
using EasyPay;
using EasyPay.JsonModel;
using EasyPay.Tool;
using Xunit;

namespace Tests
{
    public class LocalDataTests
    {
        [Fact]
        public void TokenIsKeptInTheLocalStore()
        {
            var store = LocalDataFactory.GetLocalDataByCurrentEnv();
            var token = Guid.NewGuid().ToString("N");
            store.SetValue("token", token);
            // A second GetLocalDataByCurrentEnv call sees the value, so the store holds it beyond
            // one instance.
            Assert.Equal(token, LocalDataFactory.GetLocalDataByCurrentEnv().GetValue("token"));
            store.RemoveValue("token");
            // A removed key reads back as an empty string, not null.
            Assert.Equal(string.Empty, store.GetValue("token"));
        }

        [Fact]
        public void SignIsUpperCaseMd5OfNonceTimestampAndSalt()
        {
            AccountConfig.Lantanex_AUTH_Salt = "salt";
            var model = new LantanexJsonModel { noncestr = "abc", timestamp = "123" };
            // This fixed hash holds only for salt "salt", nonce "abc" and timestamp "123".
            // Changing any input or the sign formula changes it.
            Assert.Equal("4183D8D15B6483D101B81B450822E97C", model.GetSign());
        }
    }
}
