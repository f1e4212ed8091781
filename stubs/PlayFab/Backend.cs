// Stand-in for the PlayFab service itself: accounts, sessions and entity tokens, profiles, user and title
// data, statistics and leaderboards, friends, catalog, inventory and virtual currency, entity objects,
// groups, events and multiplayer servers. State is kept in state.json under PlayFabStandIn.DataFolder;
// the catalog, service accounts, currency, title data and build come from seed.json beside the assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab.Internal
{
    internal sealed class Account
    {
        public string PlayFabId, TitlePlayerId, Username, Email, ContactEmail, Salt, PasswordHash, DisplayName, AvatarUrl;
        public List<string> CustomIds = new List<string>();
        public DateTime Created;
        public DateTime? LastLogin;
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        public Dictionary<string, UserDataRecord> UserData = new Dictionary<string, UserDataRecord>();
        public List<string> Friends = new List<string>();
        public List<ItemInstance> Inventory = new List<ItemInstance>();
        public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
    }

    internal sealed class Record
    {
        public string Kind, Id, Status, PlayFabId, To, Name, Token;
        public JToken Body;
        public DateTime Time;
    }

    internal sealed class State
    {
        public List<Account> Accounts = new List<Account>();
        public Dictionary<string, Dictionary<string, JToken>> Objects = new Dictionary<string, Dictionary<string, JToken>>();
        public Dictionary<string, List<string>> Groups = new Dictionary<string, List<string>>();
        public List<Record> Mails = new List<Record>();
        public List<Record> Events = new List<Record>();
        public List<Record> PaymentOrders = new List<Record>();
        public List<Server> Servers = new List<Server>();
    }

    internal sealed class Seed
    {
        public List<CatalogItem> Catalog = new List<CatalogItem>();
        public List<string> ServiceCustomIds = new List<string>();
        public Dictionary<string, int> VirtualCurrencies = new Dictionary<string, int>();
        public Dictionary<string, string> TitleData = new Dictionary<string, string>();
        public string BuildId;
        public List<string> Regions = new List<string>();
    }

    internal sealed class Server
    {
        public string BuildId, SessionId, ServerId, Region, Address;
        public int Port;
        public DateTime Started;
    }

    internal static class Backend
    {
        public const string TitlePlayer = "title_player_account";
        private static State state;
        private static string statePath;
        private static DateTime stateWritten;
        private static Seed seed;
        /// <summary>
        /// Session tickets and entity tokens are held only in these in-memory dictionaries, and
        /// nothing here expires them. Session and Entity therefore accept a token until Reset or
        /// the process ends, unlike PlayFab, where both expire after a fixed lifetime. They are not
        /// written to state.json either, so a token issued in one process is unknown to another
        /// process sharing the same file.
        /// </summary>
        private static readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        private static readonly Dictionary<string, (string Id, string Type)> entityTokens = new Dictionary<string, (string, string)>();

        internal static Seed Seed
        {
            get
            {
                if (seed == null)
                {
                    var path = Path.Combine(AppContext.BaseDirectory, "seed.json");
                    seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(path));
                }
                return seed;
            }
        }

        internal static State State
        {
            get
            {
                var path = Path.Combine(PlayFabStandIn.DataFolder, "state.json");
                // Another process (the game server) may share the file: what it wrote is read before serving.
                if (state == null || path != statePath || File.GetLastWriteTimeUtc(path) != stateWritten)
                {
                    statePath = path;
                    stateWritten = File.GetLastWriteTimeUtc(path);
                    state = File.Exists(path) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(path)) : new State();
                    var count = state.Accounts.Count;
                    foreach (var customId in Seed.ServiceCustomIds)
                    {
                        if (!state.Accounts.Any(a => a.CustomIds.Contains(customId)))
                        {
                            NewAccount().CustomIds.Add(customId);
                        }
                    }
                    if (state.Accounts.Count != count)
                    {
                        Save();
                    }
                }
                return state;
            }
        }

        internal static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(statePath));
            // Written aside and moved in, so a reader never sees half a file.
            var temp = statePath + "." + Environment.ProcessId;
            File.WriteAllText(temp, JsonConvert.SerializeObject(state, Formatting.Indented));
            File.Move(temp, statePath, true);
            stateWritten = File.GetLastWriteTimeUtc(statePath);
        }

        internal static void Reset()
        {
            var path = Path.Combine(PlayFabStandIn.DataFolder, "state.json");
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            state = null;
            sessions.Clear();
            entityTokens.Clear();
        }

        internal static string NewId(int bytes = 8)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));
        }

        private static Account NewAccount()
        {
            var account = new Account { PlayFabId = NewId(), TitlePlayerId = NewId(), Created = DateTime.UtcNow };
            foreach (var currency in Seed.VirtualCurrencies)
            {
                account.VirtualCurrency[currency.Key] = currency.Value;
            }
            state.Accounts.Add(account);
            return account;
        }

        private static string Hash(string password, string salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));
        }

        internal static bool IsEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && MailAddress.TryCreate(email, out var parsed) && parsed.Address == email && email.Contains('.');
        }

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        internal static Account ByPlayFabId(string id)
        {
            return State.Accounts.FirstOrDefault(a => a.PlayFabId == id);
        }

        internal static Account ByUsername(string username)
        {
            return State.Accounts.FirstOrDefault(a => Same(a.Username, username));
        }

        internal static Account ByEmail(string email)
        {
            return State.Accounts.FirstOrDefault(a => Same(a.Email, email));
        }

        internal static Account ByDisplayName(string name)
        {
            return State.Accounts.FirstOrDefault(a => Same(a.DisplayName, name));
        }

        internal static Account ByCustomId(string customId)
        {
            return State.Accounts.FirstOrDefault(a => a.CustomIds.Contains(customId));
        }

        // ---- accounts and sessions ----

        internal static Account Register(string username, string email, string password, string displayName)
        {
            if (string.IsNullOrEmpty(username) || username.Length < 3 || username.Length > 20 || !username.All(char.IsLetterOrDigit))
            {
                throw new BackendError(PlayFabErrorCode.InvalidUsername, "Invalid input parameters", "Username", "Username must be between 3 and 20 letters or digits.");
            }
            if (!IsEmail(email))
            {
                throw new BackendError(PlayFabErrorCode.InvalidEmailAddress, "Invalid input parameters", "Email", "Email address is not valid.");
            }
            if (string.IsNullOrEmpty(password) || password.Length < 6 || password.Length > 100)
            {
                throw new BackendError(PlayFabErrorCode.InvalidPassword, "Invalid input parameters", "Password", "Password must be between 6 and 100 characters.");
            }
            if (ByUsername(username) != null)
            {
                throw new BackendError(PlayFabErrorCode.UsernameNotAvailable, "Username not available");
            }
            if (ByEmail(email) != null)
            {
                throw new BackendError(PlayFabErrorCode.EmailAddressNotAvailable, "Email address not available");
            }
            if (displayName != null && ByDisplayName(displayName) != null)
            {
                throw new BackendError(PlayFabErrorCode.NameNotAvailable, "Name not available");
            }
            var account = NewAccount();
            account.Username = username;
            account.Email = email;
            account.DisplayName = displayName;
            account.Salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            account.PasswordHash = Hash(password, account.Salt);
            Save();
            return account;
        }

        internal static Account CheckPassword(Account account, string password, PlayFabErrorCode wrong, string message)
        {
            if (account == null)
            {
                throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found");
            }
            if (account.PasswordHash == null || password == null || Hash(password, account.Salt) != account.PasswordHash)
            {
                throw new BackendError(wrong, message);
            }
            return account;
        }

        internal static Account CustomIdAccount(string customId, bool create)
        {
            if (string.IsNullOrEmpty(customId))
            {
                throw new BackendError(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "CustomId", "The CustomId field is required.");
            }
            var account = ByCustomId(customId);
            if (account == null)
            {
                if (!create)
                {
                    throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found");
                }
                account = NewAccount();
                account.CustomIds.Add(customId);
            }
            return account;
        }

        /// <summary>Opens a session; returns the login time before this one.</summary>
        internal static (string ticket, string entityToken, DateTime? lastLogin) Login(Account account)
        {
            var previous = account.LastLogin;
            account.LastLogin = DateTime.UtcNow;
            Save();
            var ticket = account.PlayFabId + "-" + NewId(16);
            sessions[ticket] = account.PlayFabId;
            return (ticket, EntityToken(account.TitlePlayerId, TitlePlayer), previous);
        }

        internal static string EntityToken(string id, string type)
        {
            var token = NewId(24);
            entityTokens[token] = (id, type);
            return token;
        }

        internal static Account Session(string ticket)
        {
            if (ticket == null || !sessions.TryGetValue(ticket, out var id))
            {
                throw new BackendError(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
            }
            return ByPlayFabId(id);
        }

        internal static (string Id, string Type) Entity(string token)
        {
            if (token == null || !entityTokens.TryGetValue(token, out var entity))
            {
                throw new BackendError(PlayFabErrorCode.NotAuthenticated, "Must call GetEntityToken or log in before calling this method");
            }
            return entity;
        }

        // ---- profiles ----

        internal static PlayerProfileModel Profile(Account account, PlayerProfileViewConstraints show)
        {
            var profile = new PlayerProfileModel { PlayerId = account.PlayFabId, TitleId = PlayFabSettings.TitleId };
            if (show == null || show.ShowDisplayName)
            {
                profile.DisplayName = account.DisplayName;
            }
            if (show == null)
            {
                return profile;
            }
            if (show.ShowAvatarUrl)
            {
                profile.AvatarUrl = account.AvatarUrl;
            }
            if (show.ShowLastLogin)
            {
                profile.LastLogin = account.LastLogin;
            }
            if (show.ShowStatistics)
            {
                profile.Statistics = account.Statistics.Select(s => new StatisticModel { Name = s.Key, Value = s.Value, Version = 0 }).ToList();
            }
            if (show.ShowTags)
            {
                // Tags always come back as an empty list here, unlike PlayFab, which returns the
                // tags set on the player.
                profile.Tags = new List<TagModel>();
            }
            if (show.ShowLinkedAccounts)
            {
                profile.LinkedAccounts = new List<LinkedPlatformAccountModel>();
                if (account.Username != null)
                {
                    profile.LinkedAccounts.Add(new LinkedPlatformAccountModel { Username = account.Username, Email = account.Email, PlatformUserId = account.PlayFabId });
                }
            }
            return profile;
        }

        // ---- friends ----

        internal static void AddFriend(Account me, AddFriendRequest request)
        {
            Account friend;
            if (request.FriendPlayFabId != null)
            {
                if (request.FriendPlayFabId.Length != 16 || !request.FriendPlayFabId.All(Uri.IsHexDigit))
                {
                    throw new BackendError(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "FriendPlayFabId", "FriendPlayFabId is not a valid PlayFab ID.");
                }
                friend = ByPlayFabId(request.FriendPlayFabId.ToUpperInvariant());
            }
            else if (request.FriendEmail != null)
            {
                if (!IsEmail(request.FriendEmail))
                {
                    throw new BackendError(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "FriendEmail", "FriendEmail is not a valid email address.");
                }
                friend = ByEmail(request.FriendEmail);
            }
            else if (request.FriendUsername != null)
            {
                friend = ByUsername(request.FriendUsername);
            }
            else if (request.FriendTitleDisplayName != null)
            {
                friend = ByDisplayName(request.FriendTitleDisplayName);
            }
            else
            {
                throw new BackendError(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
            }
            if (friend == null)
            {
                throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found");
            }
            if (friend == me)
            {
                throw new BackendError(PlayFabErrorCode.InvalidParams, "Cannot add yourself as a friend");
            }
            if (me.Friends.Contains(friend.PlayFabId))
            {
                throw new BackendError(PlayFabErrorCode.UsersAlreadyFriends, "Users are already friends");
            }
            me.Friends.Add(friend.PlayFabId);
            Save();
        }

        // ---- economy ----

        internal static CatalogItem CatalogItem(string itemId)
        {
            return Seed.Catalog.FirstOrDefault(c => c.ItemId == itemId);
        }

        internal static ItemInstance Purchase(Account me, string itemId, int price, string currency)
        {
            var item = CatalogItem(itemId);
            if (item == null)
            {
                throw new BackendError(PlayFabErrorCode.ItemNotFound, "Item not found");
            }
            if (currency == null || item.VirtualCurrencyPrices == null || !item.VirtualCurrencyPrices.TryGetValue(currency, out var listPrice))
            {
                throw new BackendError(PlayFabErrorCode.WrongVirtualCurrency, "Item cannot be purchased with that virtual currency");
            }
            if (listPrice != price)
            {
                throw new BackendError(PlayFabErrorCode.WrongPrice, "Price does not match the catalog price");
            }
            me.VirtualCurrency.TryGetValue(currency, out var balance);
            if (balance < price)
            {
                throw new BackendError(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
            }
            me.VirtualCurrency[currency] = balance - price;
            var instance = new ItemInstance
            {
                ItemId = item.ItemId,
                ItemInstanceId = NewId(),
                ItemClass = item.ItemClass,
                DisplayName = item.DisplayName,
                CatalogVersion = item.CatalogVersion,
                PurchaseDate = DateTime.UtcNow,
                UnitCurrency = currency,
                UnitPrice = (uint)price
            };
            me.Inventory.Add(instance);
            Save();
            return instance;
        }

        internal static void GrantVirtualCurrency(string username, int amount)
        {
            var account = ByUsername(username) ?? throw new ArgumentException("No account with username " + username);
            account.VirtualCurrency.TryGetValue("KL", out var balance);
            account.VirtualCurrency["KL"] = balance + amount;
            Save();
        }

        internal static void GrantItem(string username, string itemId)
        {
            var account = ByUsername(username) ?? throw new ArgumentException("No account with username " + username);
            var item = CatalogItem(itemId) ?? throw new ArgumentException("No catalog item " + itemId);
            account.Inventory.Add(new ItemInstance { ItemId = item.ItemId, ItemInstanceId = NewId(), ItemClass = item.ItemClass, DisplayName = item.DisplayName, CatalogVersion = item.CatalogVersion, PurchaseDate = DateTime.UtcNow });
            Save();
        }

        // ---- entity objects and groups ----

        internal static Dictionary<string, JToken> Objects(string id, string type)
        {
            var key = type + "/" + id;
            if (!State.Objects.TryGetValue(key, out var objects))
            {
                objects = new Dictionary<string, JToken>();
                State.Objects[key] = objects;
            }
            return objects;
        }

        internal static void AddToGroup(string username, string groupId)
        {
            var account = ByUsername(username) ?? throw new ArgumentException("No account with username " + username);
            if (!State.Groups.TryGetValue(groupId, out var members))
            {
                members = new List<string>();
                State.Groups[groupId] = members;
            }
            if (!members.Contains(account.TitlePlayerId))
            {
                members.Add(account.TitlePlayerId);
            }
            Save();
        }
    }
}
