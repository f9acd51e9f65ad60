using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Data.Json;
using Windows.Services.Store;
using Windows.System;

namespace EasyPay
{
    /// <summary>
    /// Store-backed account. Login uses the first locally authenticated local Windows user, and
    /// prices and purchases go through StoreContext.
    /// </summary>
    public class MicrosoftUserAccount : BaseUserAccount
    {
        internal MicrosoftUserAccount() 
        {

        }

        User? microsoftUser;

        StoreContext? microsoftStoreContext;

        public override UserAccountType AccountType => UserAccountType.Mircosoft;

        private async Task<bool> DoGetAllPrivilegeItem()
        {
            // Loading is raised before any await, so listeners see it even when the login step
            // below fails.
            CurrentPrivilegeStatus = PrivilegeStatus.Loading;
            if (microsoftStoreContext==null)
            {
                // A missing store context triggers the default login first, with the cache
                // allowed. If that fails, the load ends with Fail.
                if (await DefaultUserLoginAsync()==false)
                {
                    CurrentPrivilegeStatus = PrivilegeStatus.Fail;
                    return false;
                }
            }

            var privilegeItems = new List<PrivilegeItem>();
            string[] productKinds = { "Durable", "Consumable", "Subscription" };
            var products = await microsoftStoreContext!.GetAssociatedStoreProductsAsync(productKinds);
            // Having no associated products counts as failure, and Privileges keeps its previous
            // value.
            if (products.Products.Count==0)
            {
                CurrentPrivilegeStatus = PrivilegeStatus.Fail;
                return false;
            }

            // Sorts descending by the first SKU's CustomDeveloperData string and skips items whose
            // Description is exactly "HIDDEN". Every product needs at least one SKU.
            foreach (var item in from x in  products.Products.OrderByDescending(x=>x.Value.Skus[0].CustomDeveloperData)
                        where x.Value.Description != "HIDDEN"
                        select x)
            {
                // Assumes at least one display SKU availability and one availability. A missing
                // key or an empty array throws out of the method.
                var obj = JsonObject.Parse(item.Value.ExtendedJsonData);
                var vipObj = obj["DisplaySkuAvailabilities"].GetArray()[0].GetObject();
                
                var availabilities = vipObj["Availabilities"].GetArray()[0].GetObject();
                var price = availabilities["OrderManagementData"].GetObject()["Price"].GetObject()["ListPrice"].GetNumber();

                var sku = vipObj["Sku"].GetObject();
                // Year gives 12, Quarter 3 and Month 1. Any other recurrence unit leaves 0, and a
                // non-recurring SKU gets 13.
                int vipType = 0;
                if (sku["RecurrencePolicy"].ValueType != JsonValueType.Null)
                {
                    var unitType = sku["RecurrencePolicy"].GetObject()["Duration"].GetObject()["UnitType"].GetString();
                    if (unitType == "Year")
                    {
                        vipType = 12;
                    }
                    else if (unitType == "Month")
                    {
                        vipType = 1;
                    }
                    else if (unitType == "Quarter")
                    {
                        vipType = 3;
                    }
                }
                else
                {
                    vipType = 13;
                }

                privilegeItems.Add(new PrivilegeItem()
                {
                    Key = item.Value.StoreId,
                    Unit = item.Value.Price.CurrencyCode,
                    Price=item.Value.Price.FormattedPrice,
                    Title = item.Value.Title,
                    DigitalPrice =price,
                    VIPType = vipType
                });
            }
            // The final order comes from PrivilegeItem's own comparison, replacing the descending
            // order used while reading.
            Privileges = privilegeItems.OrderBy(v => v).ToArray();


            CurrentPrivilegeStatus = PrivilegeStatus.Suc;
            return true;
        }

        public override Task<bool> GetAllPrivilegeItem()
        {
            return DoGetAllPrivilegeItem();
        }

        public override Task<bool> GetAllPrivilegeItem(string[] pricesIds)
        {
            throw new NotSupportedException();
        }

        private async Task<PayResult> DoPurchase(PrivilegeItem privilegeItem)
        {
            StorePurchaseResult result = await microsoftStoreContext!.RequestPurchaseAsync(privilegeItem.Key);
            // Success needs both a Succeeded status and no ExtendedError. Anything else,
            // cancellation included, is reported as a failed purchase.
            if (result.Status == StorePurchaseStatus.Succeeded && result.ExtendedError == null)
            {
                // The amount is sent in hundredths and truncated: a DigitalPrice of 12.5 gives
                // 1250. The order number is a fresh GUID on each call.
                NotifyPurchased((int)(privilegeItem.DigitalPrice*100),privilegeItem.Unit,
                     privilegeItem.VIPType.GetValueOrDefault(),"microsoft",
                     Guid.NewGuid().ToString(),true);
                return new PayResult() { IsSuccess=true, UserAccountType=UserAccountType.Mircosoft };
            }
            else
            {
                NotifyPurchased((int)(privilegeItem.DigitalPrice * 100), privilegeItem.Unit,
                     privilegeItem.VIPType.GetValueOrDefault(), "microsoft", 
                     Guid.NewGuid().ToString(), false);
                return new PayResult() { IsSuccess = false, UserAccountType = UserAccountType.Mircosoft };
            }
        }

        public override Task<PayResult> Purchase(PrivilegeItem privilegeItem)
        {
            // Needs a store context from an earlier login. It must be tied to the main window
            // before the purchase dialog can show.
            AssociationWindow();
            return DoPurchase(privilegeItem);
        }

        private async Task<bool> GetUserLogin()
        {
            CurrentLoginStatus = LoginStatus.Loading;
            var users = (await Windows.System.User.FindAllAsync()).ToArray();
            var microsoftUser=users.Where(p => p.AuthenticationStatus == UserAuthenticationStatus.LocallyAuthenticated && p.Type == UserType.LocalUser)
            .FirstOrDefault();
            if (microsoftUser!=null)
            {
                User = new UserInfo();
                this.microsoftUser = microsoftUser;
                var firstName = await microsoftUser.GetPropertyAsync("FirstName") as string;
                var lastName = await microsoftUser.GetPropertyAsync("LastName") as string;
                // A missing name part leaves a blank around the space in the combined name.
                User.UserName = $"{firstName} {lastName}";

                microsoftStoreContext = StoreContext.GetForUser(this.microsoftUser);

                var appLicense = await microsoftStoreContext.GetAppLicenseAsync();
                var orderTime = appLicense.
                    AddOnLicenses.Where(v => v.Value!=null).
                    OrderByDescending(x => x.Value.ExpirationDate.DateTime)
                    ;
                // The add-on with the latest expiration decides VIP status. It counts only if it
                // expires at or after midnight starting tomorrow, so an expiry later today does
                // not. Expired add-ons leave IsVIP at the new UserInfo's default.
                if (orderTime!=null && orderTime.Count()>0)
                {
                    var expiredDate = orderTime.First().Value.ExpirationDate.DateTime;
                    if (expiredDate >= DateTime.Now.Date.AddDays(1))
                    {
                        User.IsVIP = true;
                        User.ExpiredDate = orderTime.First().Value.ExpirationDate.DateTime.ToString("yyyy-MM-dd");
                    }
                }
                else
                {
                    User.IsVIP = false;
                }

                // The refreshed user is cached with a new timestamp before listeners see Suc.
                SetUserCache();
                CurrentLoginStatus = LoginStatus.Suc;
                return true;
            }

            CurrentLoginStatus = LoginStatus.Fail;
            return false;
        }


        public override Task<bool> UserLoginAsync()
        {
            return  GetUserLogin();
        }


        [ComImport, Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }

        void AssociationWindow()
        {
            // necessary, otherwise you'll get:
            // System.Runtime.InteropServices.COMException: 'A method was called at an unexpected time. (0x8000000E)'
            var initWnd = (IInitializeWithWindow)((object)microsoftStoreContext);
            // MainWindowHandle is zero when the process has no main window.
            var hwnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            initWnd.Initialize(hwnd);

        }

        public override bool UserLogoutAsync()
        {
            return false;
        }

        public override Task<bool> DefaultUserLoginAsync(bool useCache = true)
        {
            // Replaces any per-user context with the default one, even when the cache path is
            // taken.
            microsoftStoreContext = StoreContext.GetDefault();

            var userCache= GetUserCache();
            // The cache is used only when it exists, is under 7 days old and useCache is true.
            // Otherwise a full store login runs.
            if (userCache!=null && (DateTime.Now-userCache.UpdateDate).TotalDays<7 && useCache)
            {
                User = userCache;

                // The status change runs on a pool thread, so handlers must marshal to the UI
                // themselves.
                return Task.Run(() =>
                {
                    CurrentLoginStatus = LoginStatus.Suc;
                    return true;
                });
            }
            else
            {
              return  GetUserLogin();
            }
        }
    }


}
