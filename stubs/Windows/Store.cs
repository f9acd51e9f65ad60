// Stand-in for the Windows app store (Windows.System, Windows.Services.Store, Windows.Storage):
// one local user, no products and no licence, so every user stays unpaid; package settings kept in memory.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.System
{
    public enum UserAuthenticationStatus
    {
        Unauthenticated,
        LocallyAuthenticated,
        RemotelyAuthenticated,
    }

    public enum UserType
    {
        LocalUser,
        RemoteUser,
        LocalGuest,
        RemoteGuest,
    }

    public class User
    {
        public UserAuthenticationStatus AuthenticationStatus { get; private set; }

        public UserType Type { get; private set; }

        public static Task<IReadOnlyList<User>> FindAllAsync()
        {
            IReadOnlyList<User> users = new[] { new User { AuthenticationStatus = UserAuthenticationStatus.LocallyAuthenticated, Type = UserType.LocalUser } };
            return Task.FromResult(users);
        }

        public Task<object> GetPropertyAsync(string value)
        {
            object property = value == "FirstName" ? Environment.UserName : string.Empty;
            return Task.FromResult(property);
        }
    }
}

namespace Windows.Services.Store
{
    public enum StorePurchaseStatus
    {
        Succeeded,
        AlreadyPurchased,
        NotPurchased,
        NetworkError,
        ServerError,
    }

    public class StorePrice
    {
        public string CurrencyCode { get; set; }

        public string FormattedPrice { get; set; }
    }

    public class StoreSku
    {
        public string CustomDeveloperData { get; set; }
    }

    public class StoreProduct
    {
        public string StoreId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ExtendedJsonData { get; set; }

        public StorePrice Price { get; set; }

        public IReadOnlyList<StoreSku> Skus { get; set; }
    }

    public class StoreProductQueryResult
    {
        public IReadOnlyDictionary<string, StoreProduct> Products { get; set; }

        public Exception ExtendedError { get; set; }
    }

    public class StorePurchaseResult
    {
        public StorePurchaseStatus Status { get; set; }

        public Exception ExtendedError { get; set; }
    }

    public class StoreLicense
    {
        public DateTimeOffset ExpirationDate { get; set; }
    }

    public class StoreAppLicense
    {
        public IReadOnlyDictionary<string, StoreLicense> AddOnLicenses { get; set; }
    }

    /// <summary>The store of an unpackaged program: it sells nothing and grants no licence.</summary>
    public class StoreContext
    {
        public static StoreContext GetDefault() => new StoreContext();

        public static StoreContext GetForUser(Windows.System.User user) => new StoreContext();

        public Task<StoreProductQueryResult> GetAssociatedStoreProductsAsync(IEnumerable<string> productKinds)
        {
            return Task.FromResult(new StoreProductQueryResult { Products = new Dictionary<string, StoreProduct>() });
        }

        public Task<StorePurchaseResult> RequestPurchaseAsync(string storeId)
        {
            // Every purchase request gives NotPurchased at once, with no dialog, whereas the real
            // StoreContext opens the Store purchase window and reports what the user did.
            return Task.FromResult(new StorePurchaseResult { Status = StorePurchaseStatus.NotPurchased });
        }

        public Task<StoreAppLicense> GetAppLicenseAsync()
        {
            return Task.FromResult(new StoreAppLicense { AddOnLicenses = new Dictionary<string, StoreLicense>() });
        }
    }
}

namespace Windows.Storage
{
    public class ApplicationDataContainer
    {
        /// <summary>
        /// Values here last only while the process runs, unlike Windows, which keeps local settings
        /// on disk between runs.
        /// </summary>
        public IDictionary<string, object> Values { get; } = new Dictionary<string, object>();
    }

    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }
}
