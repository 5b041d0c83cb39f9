// Stand-in for Xamarin.Auth's Account and AccountStore, which are not served here: the accounts
// are kept in a file in the stand-in device's data folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Content;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; }

        public Account()
        {
            Properties = new Dictionary<string, string>();
        }

        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }
    }

    public class AccountStore
    {
        private static string FilePath => Path.Combine(Android.Host.Device.DataDir, "accountstore.json");

        /// <summary>
        /// The context is ignored and accounts are kept as plain JSON in one file; the Android
        /// store of Xamarin.Auth keeps them encrypted in a keystore file in the app's storage.
        /// </summary>
        public static AccountStore Create(Context context)
        {
            return new AccountStore();
        }

        private static Dictionary<string, List<Account>> Load()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(File.ReadAllText(FilePath))
                : new Dictionary<string, List<Account>>();
        }

        private static void Store(Dictionary<string, List<Account>> all)
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            return Load().TryGetValue(serviceId, out List<Account> accounts) ? accounts : new List<Account>();
        }

        public void Save(Account account, string serviceId)
        {
            var all = Load();
            if (!all.TryGetValue(serviceId, out List<Account> accounts))
                all[serviceId] = accounts = new List<Account>();
            accounts.RemoveAll(a => a.Username == account.Username);
            accounts.Add(account);
            Store(all);
        }

        public void Delete(Account account, string serviceId)
        {
            var all = Load();
            if (all.TryGetValue(serviceId, out List<Account> accounts))
                accounts.RemoveAll(a => a.Username == account.Username);
            Store(all);
        }
    }
}
