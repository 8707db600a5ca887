// Stands in for Mono.Android's Android.Accounts: accounts (name, type, password, user data) kept in the app's
// data folder (accounts.json), and the authenticator base a service hands the account manager through its binder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.OS;

namespace Android.Accounts
{
    public class Account : Java.Lang.Object, IParcelable
    {
        public Account(string name, string type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public string Type { get; }

        public override bool Equals(object obj)
        {
            return obj is Account other && other.Name == Name && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return (Name + "/" + Type).GetHashCode();
        }

        public override string ToString()
        {
            return "Account {name=" + Name + ", type=" + Type + "}";
        }
    }

    public sealed class AccountManager : Java.Lang.Object
    {
        private static readonly object s_lock = new object();

        private AccountManager()
        {
        }

        public static AccountManager Get(Context context)
        {
            return new AccountManager();
        }

        private sealed class Stored
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public string Password { get; set; }
            public Dictionary<string, string> UserData { get; set; } = new Dictionary<string, string>();
        }

        private static string FilePath
        {
            get { return Path.Combine(Context.DataFolder, "accounts.json"); }
        }

        private static List<Stored> Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Stored>>(File.ReadAllText(FilePath)) : new List<Stored>();
        }

        private static T Change<T>(Func<List<Stored>, T> change)
        {
            lock (s_lock)
            {
                List<Stored> accounts = Load();
                T result = change(accounts);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(accounts));
                return result;
            }
        }

        private static Stored Find(List<Stored> accounts, Account account)
        {
            return accounts.FirstOrDefault(a => a.Name == account.Name && a.Type == account.Type);
        }

        public Account[] GetAccountsByType(string type)
        {
            lock (s_lock)
                return Load().Where(a => a.Type == type).Select(a => new Account(a.Name, a.Type)).ToArray();
        }

        public Account[] GetAccounts()
        {
            lock (s_lock)
                return Load().Select(a => new Account(a.Name, a.Type)).ToArray();
        }

        /// <summary>Adds the account; false when one of that name and type exists already.</summary>
        public bool AddAccountExplicitly(Account account, string password, Bundle userdata)
        {
            return Change(accounts =>
            {
                if (Find(accounts, account) != null)
                    return false;
                var stored = new Stored { Name = account.Name, Type = account.Type, Password = password };
                if (userdata != null)
                    foreach (string key in userdata.KeySet())
                        stored.UserData[key] = userdata.GetString(key);
                accounts.Add(stored);
                return true;
            });
        }

        public string GetPassword(Account account)
        {
            lock (s_lock)
                return Find(Load(), account)?.Password;
        }

        public void SetPassword(Account account, string password)
        {
            Change(accounts => { Stored stored = Find(accounts, account); if (stored != null) stored.Password = password; return 0; });
        }

        public string GetUserData(Account account, string key)
        {
            lock (s_lock)
            {
                Stored stored = Find(Load(), account);
                string value = null;
                return stored != null && stored.UserData.TryGetValue(key, out value) ? value : null;
            }
        }

        public void SetUserData(Account account, string key, string value)
        {
            Change(accounts => { Stored stored = Find(accounts, account); if (stored != null) stored.UserData[key] = value; return 0; });
        }

        /// <summary>
        /// This stub removes the account at once and ignores the callback and handler, unlike
        /// Android, which removes it asynchronously and calls the callback when done.
        /// </summary>
        public IAccountManagerFuture RemoveAccount(Account account, IAccountManagerCallback callback, Handler handler)
        {
            bool removed = Change(accounts => accounts.RemoveAll(a => a.Name == account.Name && a.Type == account.Type) > 0);
            return new AccountManagerFuture(removed);
        }

        /// <summary>
        /// This stub ignores the activity and gives a Boolean result, unlike Android, whose future
        /// for this overload holds a Bundle.
        /// </summary>
        public IAccountManagerFuture RemoveAccount(Account account, Android.App.Activity activity, IAccountManagerCallback callback, Handler handler)
        {
            return RemoveAccount(account, callback, handler);
        }

        public bool RemoveAccountExplicitly(Account account)
        {
            return Change(accounts => accounts.RemoveAll(a => a.Name == account.Name && a.Type == account.Type) > 0);
        }

        private sealed class AccountManagerFuture : Java.Lang.Object, IAccountManagerFuture
        {
            private readonly bool _result;

            public AccountManagerFuture(bool result)
            {
                _result = result;
            }

            public bool IsDone { get { return true; } }

            public Java.Lang.Object Result
            {
                get { return new Java.Lang.Boolean(_result); }
            }
        }
    }

    public interface IAccountManagerFuture
    {
        bool IsDone { get; }
        Java.Lang.Object Result { get; }
    }

    public interface IAccountManagerCallback
    {
        void Run(IAccountManagerFuture future);
    }

    public class AccountAuthenticatorResponse : Java.Lang.Object
    {
    }

    /// <summary>The base of an app's authenticator; IBinder is what its service's OnBind hands the account manager.</summary>
    public abstract class AbstractAccountAuthenticator : Java.Lang.Object
    {
        private readonly Binder _binder;

        /// <summary>
        /// This stub ignores the context, and its binder only holds the authenticator without
        /// dispatching any request to the methods below, unlike Android, whose binder forwards
        /// account manager calls to them.
        /// </summary>
        protected AbstractAccountAuthenticator(Context context)
        {
            _binder = new AuthenticatorBinder(this);
        }

        public IBinder IBinder
        {
            get { return _binder; }
        }

        public abstract Bundle EditProperties(AccountAuthenticatorResponse response, string accountType);
        public abstract Bundle AddAccount(AccountAuthenticatorResponse response, string accountType, string authTokenType, string[] requiredFeatures, Bundle options);
        public abstract Bundle ConfirmCredentials(AccountAuthenticatorResponse response, Account account, Bundle options);
        public abstract Bundle GetAuthToken(AccountAuthenticatorResponse response, Account account, string authTokenType, Bundle options);
        public abstract string GetAuthTokenLabel(string authTokenType);
        public abstract Bundle UpdateCredentials(AccountAuthenticatorResponse response, Account account, string authTokenType, Bundle options);
        public abstract Bundle HasFeatures(AccountAuthenticatorResponse response, Account account, string[] features);

        private sealed class AuthenticatorBinder : Binder
        {
            public AuthenticatorBinder(AbstractAccountAuthenticator owner)
            {
                Owner = owner;
            }

            public AbstractAccountAuthenticator Owner { get; }
        }
    }
}
