// Stand-in for Xamarin.Auth: AccountStore keeps accounts by service in the file accounts.json of
// the app's data folder; an account is known by its username within its service.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The library keeps accounts in the iOS Keychain or, on Android, in a password-protected
    /// KeyStore file. This stub instead reads and rewrites one JSON file on each call, with the
    /// properties included.
    /// </summary>
    public class AccountStore
    {
        static readonly object fileLock = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "accounts.json");

        public static AccountStore Create()
        {
            return new AccountStore();
        }

        static Dictionary<string, List<Account>> Load()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, List<Account>>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, List<Account>>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, List<Account>>();
        }

        static void Save(Dictionary<string, List<Account>> accounts)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(accounts, Formatting.Indented));
        }

        public Task<List<Account>> FindAccountsForServiceAsync(string serviceId)
        {
            lock (fileLock)
            {
                return Task.FromResult(Load().TryGetValue(serviceId, out List<Account> found) ? found : new List<Account>());
            }
        }

        public Task SaveAsync(Account account, string serviceId)
        {
            lock (fileLock)
            {
                var accounts = Load();
                if (!accounts.TryGetValue(serviceId, out List<Account> list))
                {
                    list = new List<Account>();
                    accounts[serviceId] = list;
                }
                list.RemoveAll(a => a.Username == account.Username);
                list.Add(account);
                Save(accounts);
            }
            return Task.CompletedTask;
        }

        public Task DeleteAsync(Account account, string serviceId)
        {
            lock (fileLock)
            {
                var accounts = Load();
                if (accounts.TryGetValue(serviceId, out List<Account> list) && list.RemoveAll(a => a.Username == account.Username) > 0)
                {
                    Save(accounts);
                }
            }
            return Task.CompletedTask;
        }
    }
}
