using System.Linq;
using System.Threading.Tasks;
using Xamarin.Auth;
using Xamarin.Essentials;
using PelnoTra.Managers;

namespace PelnoTra.Helpers
{
    /// <summary>
    /// Helpers for migrating a credential from Xamarin.Auth (uses KeyStore on Android)
    /// to SecureStorage (uses KeyStore on Android).
    /// </summary>
    public static class SecureStorageAccountStore
    {
        /// <summary>
        /// Copies each Xamarin.Auth account's password for serviceId into SecureStorage and then
        /// removes that account. The flag written at the end makes every later call return at once.
        /// </summary>
        public static async Task MigrateAllAccountsAsync(string serviceId)
        {
            // Check if already migrated
            if (await SecureStorage.GetAsync("XamarinAuthAccountStoreMigrated") == "1")
            {
                // Already migrated
                return;
            }

            var accountStore = AccountStore.Create();

            // Get all accounts for the associated service id                   
            var accounts = await accountStore.FindAccountsForServiceAsync(serviceId);

            foreach (var account in accounts)
            {
                if (account != null)
                {
                    // Accounts without a "Password" property are not copied, but they are still
                    // deleted below.
                    if (account.Properties.ContainsKey("Password"))
                    {
                        // Migrate password to SecureStorage

                        await SecureStorage.SetAsync(SessionManager.GetUsernameKey(account.Username), account.Properties["Password"]);
                    }

                    // Remove the account from Xamarin.Auth
                    try
                    {
                        // A failed delete is swallowed, so the loop carries on and the flag is
                        // still set.
                        await accountStore.DeleteAsync(account, serviceId);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            // Migration complete
            await SecureStorage.SetAsync("XamarinAuthAccountStoreMigrated", "1");
        }
    }
}
