// Stand-in for the PlayFab Unity SDK's PlayFabClientAPI and PlayFab.ClientModels (the calls and fields
// that src/ uses), answered by the in-process Backend.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Internal;
using PlayFab.SharedModels;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        private static PlayFabAuthenticationContext Context(PlayFabRequestCommon request)
        {
            return request?.AuthenticationContext ?? PlayFabSettings.staticPlayer;
        }

        private static void Call<T>(string name, PlayFabRequestCommon request, Func<Account, T> work, Action<T> onResult, Action<PlayFabError> onError)
        {
            // No login check happens before the request is queued. The SDK throws a NotLoggedIn
            // PlayFabException at once when the context has no session ticket. Here the ticket,
            // null or not, goes to Backend.Session inside the queued call.
            var ticket = Context(request).ClientSessionTicket;
            PlayFabHttp.Call("/Client/" + name, () => work(Backend.Session(ticket)), onResult, onError);
        }

        private static void Login<T>(string name, PlayFabRequestCommon request, Func<(Account account, bool created)> find, Func<LoginResult, T> shape, Action<T> onResult, Action<PlayFabError> onError)
        {
            // TitleId is neither filled in from settings nor checked here. The SDK's login calls
            // take it from PlayFabSettings when the request leaves it null, and throw TitleNotSet
            // when neither has one.
            var context = Context(request);
            PlayFabHttp.Call("/Client/" + name, () =>
            {
                var (account, created) = find();
                var (ticket, entityToken, lastLogin) = Backend.Login(account);
                context.ClientSessionTicket = ticket;
                context.PlayFabId = account.PlayFabId;
                context.EntityToken = entityToken;
                context.EntityId = account.TitlePlayerId;
                context.EntityType = Backend.TitlePlayer;
                var authenticationContext = new PlayFabAuthenticationContext
                {
                    ClientSessionTicket = ticket, PlayFabId = account.PlayFabId, EntityToken = entityToken,
                    EntityId = account.TitlePlayerId, EntityType = Backend.TitlePlayer
                };
                return shape(new LoginResult
                {
                    AuthenticationContext = authenticationContext,
                    PlayFabId = account.PlayFabId,
                    SessionTicket = ticket,
                    NewlyCreated = created,
                    LastLoginTime = lastLogin,
                    EntityToken = new EntityTokenResponse
                    {
                        Entity = new EntityKey { Id = account.TitlePlayerId, Type = Backend.TitlePlayer },
                        EntityToken = entityToken,
                        TokenExpiration = DateTime.UtcNow.AddDays(1)
                    }
                });
            }, onResult, onError);
        }

        public static bool IsClientLoggedIn()
        {
            return PlayFabSettings.staticPlayer.IsClientLoggedIn();
        }

        public static void ForgetAllCredentials()
        {
            PlayFabSettings.staticPlayer.ForgetAllCredentials();
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("LoginWithCustomID", request, () =>
            {
                var existed = Backend.ByCustomId(request.CustomId) != null;
                return (Backend.CustomIdAccount(request.CustomId, request.CreateAccount == true), !existed);
            }, r => r, resultCallback, errorCallback);
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("LoginWithPlayFab", request, () => (Backend.CheckPassword(Backend.ByUsername(request.Username), request.Password,
                PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password"), false), r => r, resultCallback, errorCallback);
        }

        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("LoginWithEmailAddress", request, () => (Backend.CheckPassword(Backend.ByEmail(request.Email), request.Password,
                PlayFabErrorCode.InvalidEmailOrPassword, "Invalid email address or password"), false), r => r, resultCallback, errorCallback);
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Login("RegisterPlayFabUser", request, () => (Backend.Register(request.Username, request.Email, request.Password, request.DisplayName), true),
                r => new RegisterPlayFabUserResult
                {
                    AuthenticationContext = r.AuthenticationContext, PlayFabId = r.PlayFabId, SessionTicket = r.SessionTicket,
                    Username = request.Username, EntityToken = r.EntityToken
                }, resultCallback, errorCallback);
        }

        public static void AddOrUpdateContactEmail(AddOrUpdateContactEmailRequest request, Action<AddOrUpdateContactEmailResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("AddOrUpdateContactEmail", request, me =>
            {
                if (!Backend.IsEmail(request.EmailAddress))
                {
                    throw new BackendError(PlayFabErrorCode.InvalidEmailAddress, "Invalid input parameters", "EmailAddress", "Email address is not valid.");
                }
                me.ContactEmail = request.EmailAddress;
                Backend.Save();
                return new AddOrUpdateContactEmailResult();
            }, resultCallback, errorCallback);
        }

        public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request, Action<SendAccountRecoveryEmailResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // No mail is sent here. The recovery token is only appended as a Record to
            // Backend.State.Mails and saved, whereas PlayFab emails a recovery link to the
            // address.
            PlayFabHttp.Call("/Client/SendAccountRecoveryEmail", () =>
            {
                if (!Backend.IsEmail(request.Email))
                {
                    throw new BackendError(PlayFabErrorCode.InvalidEmailAddress, "Invalid input parameters", "Email", "Email address is not valid.");
                }
                var account = Backend.ByEmail(request.Email)
                    ?? Backend.State.Accounts.FirstOrDefault(a => string.Equals(a.ContactEmail, request.Email, StringComparison.OrdinalIgnoreCase))
                    ?? throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found");
                Backend.State.Mails.Add(new Record
                {
                    Kind = "AccountRecovery", PlayFabId = account.PlayFabId, To = request.Email, Token = Backend.NewId(16), Time = DateTime.UtcNow
                });
                Backend.Save();
                return new SendAccountRecoveryEmailResult();
            }, resultCallback, errorCallback);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("GetAccountInfo", request, me =>
            {
                var account = string.IsNullOrEmpty(request.PlayFabId) ? me
                    : Backend.ByPlayFabId(request.PlayFabId) ?? throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found");
                return new GetAccountInfoResult
                {
                    AccountInfo = new UserAccountInfo
                    {
                        PlayFabId = account.PlayFabId,
                        Username = account.Username,
                        Created = account.Created,
                        TitleInfo = new UserTitleInfo
                        {
                            DisplayName = account.DisplayName, AvatarUrl = account.AvatarUrl, Created = account.Created, LastLogin = account.LastLogin
                        }
                    }
                };
            }, resultCallback, errorCallback);
        }

        public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("GetPlayerProfile", request, me =>
            {
                var account = string.IsNullOrEmpty(request.PlayFabId) ? me
                    : Backend.ByPlayFabId(request.PlayFabId) ?? throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found");
                return new GetPlayerProfileResult { PlayerProfile = Backend.Profile(account, request.ProfileConstraints) };
            }, resultCallback, errorCallback);
        }

        public static void UpdateAvatarUrl(UpdateAvatarUrlRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("UpdateAvatarUrl", request, me =>
            {
                me.AvatarUrl = request.ImageUrl;
                Backend.Save();
                return new EmptyResponse();
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("UpdateUserData", request, me =>
            {
                foreach (var pair in request.Data ?? new Dictionary<string, string>())
                {
                    me.UserData[pair.Key] = new UserDataRecord { Value = pair.Value, LastUpdated = DateTime.UtcNow };
                }
                Backend.Save();
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("GetTitleData", request, me => new GetTitleDataResult { Data = new Dictionary<string, string>(Backend.Seed.TitleData) },
                resultCallback, errorCallback);
        }

        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("GetTime", request, me => new GetTimeResult { Time = DateTime.UtcNow }, resultCallback, errorCallback);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // Version is always 0 here, whereas PlayFab reports each statistic's current version,
            // which grows with every reset.
            Call("GetPlayerStatistics", request, me => new GetPlayerStatisticsResult
            {
                Statistics = me.Statistics.Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value, Version = 0 }).ToList()
            }, resultCallback, errorCallback);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("GetLeaderboard", request, me =>
            {
                var ranked = Backend.State.Accounts.Where(a => a.Statistics.ContainsKey(request.StatisticName ?? ""))
                    .OrderByDescending(a => a.Statistics[request.StatisticName]).ThenBy(a => a.Created).ToList();
                var entries = new List<PlayerLeaderboardEntry>();
                // MaxResultsCount defaults to 10 as in PlayFab, but no upper limit is applied
                // here, while PlayFab accepts at most 100 entries per call.
                for (var i = request.StartPosition; i < ranked.Count && entries.Count < (request.MaxResultsCount ?? 10); i++)
                {
                    entries.Add(new PlayerLeaderboardEntry
                    {
                        PlayFabId = ranked[i].PlayFabId,
                        DisplayName = ranked[i].DisplayName,
                        Position = i,
                        StatValue = ranked[i].Statistics[request.StatisticName],
                        Profile = Backend.Profile(ranked[i], request.ProfileConstraints)
                    });
                }
                return new GetLeaderboardResult { Leaderboard = entries };
            }, resultCallback, errorCallback);
        }

        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("AddFriend", request, me =>
            {
                Backend.AddFriend(me, request);
                return new AddFriendResult { Created = true };
            }, resultCallback, errorCallback);
        }

        public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("RemoveFriend", request, me =>
            {
                if (!me.Friends.Remove(request.FriendPlayFabId ?? ""))
                {
                    throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found");
                }
                Backend.Save();
                return new RemoveFriendResult();
            }, resultCallback, errorCallback);
        }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // IncludeFacebookFriends and IncludeSteamFriends are ignored, SteamInfo is never set
            // and Tags is always empty. PlayFab adds friends from linked platform accounts when
            // those flags are set.
            Call("GetFriendsList", request, me => new GetFriendsListResult
            {
                Friends = me.Friends.Select(Backend.ByPlayFabId).Where(f => f != null).Select(f => new FriendInfo
                {
                    FriendPlayFabId = f.PlayFabId,
                    Username = f.Username,
                    TitleDisplayName = f.DisplayName,
                    Profile = Backend.Profile(f, request.ProfileConstraints),
                    Tags = new List<string>()
                }).ToList()
            }, resultCallback, errorCallback);
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The request's CatalogVersion is ignored and the whole seeded catalog is returned,
            // whereas PlayFab returns the named catalog version, or the primary one when none is
            // given.
            Call("GetCatalogItems", request, me => new GetCatalogItemsResult
            {
                Catalog = Backend.Seed.Catalog.Select(c => new CatalogItem
                {
                    ItemId = c.ItemId, ItemClass = c.ItemClass, CatalogVersion = c.CatalogVersion, DisplayName = c.DisplayName,
                    Description = c.Description, ItemImageUrl = c.ItemImageUrl, Bundle = c.Bundle,
                    VirtualCurrencyPrices = new Dictionary<string, uint>(c.VirtualCurrencyPrices)
                }).ToList()
            }, resultCallback, errorCallback);
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("GetUserInventory", request, me => new GetUserInventoryResult
            {
                Inventory = me.Inventory.Select(i => i.MemberwiseCopy()).ToList(),
                VirtualCurrency = new Dictionary<string, int>(me.VirtualCurrency)
            }, resultCallback, errorCallback);
        }

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The request's CatalogVersion is not passed on, so it has no effect here, unlike
            // PlayFab, which prices the item from that catalog version.
            Call("PurchaseItem", request, me => new PurchaseItemResult
            {
                Items = new List<ItemInstance> { Backend.Purchase(me, request.ItemId, request.Price, request.VirtualCurrency).MemberwiseCopy() }
            }, resultCallback, errorCallback);
        }

        /// <summary>Billing stand-in: the order is recorded and stays unpaid; it never turns into currency.</summary>
        public static void GetPaymentToken(GetPaymentTokenRequest request, Action<GetPaymentTokenResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call("GetPaymentToken", request, me =>
            {
                var order = new Record
                {
                    Kind = request.TokenProvider, Id = Backend.NewId(), Status = "Unpaid", PlayFabId = me.PlayFabId, Token = Backend.NewId(16), Time = DateTime.UtcNow
                };
                Backend.State.PaymentOrders.Add(order);
                Backend.Save();
                return new GetPaymentTokenResult { OrderId = order.Id, ProviderToken = order.Token };
            }, resultCallback, errorCallback);
        }
    }
}

namespace PlayFab.ClientModels
{
    public class EntityKey
    {
        public string Id;
        public string Type;
    }

    public class EntityTokenResponse
    {
        public EntityKey Entity;
        public string EntityToken;
        public DateTime? TokenExpiration;
    }

    public class LoginWithCustomIDRequest : PlayFabRequestCommon
    {
        public string CustomId;
        public string TitleId;
        public bool? CreateAccount;
    }

    public class LoginWithPlayFabRequest : PlayFabRequestCommon
    {
        public string Username;
        public string Password;
        public string TitleId;
    }

    public class LoginWithEmailAddressRequest : PlayFabRequestCommon
    {
        public string Email;
        public string Password;
        public string TitleId;
    }

    public class LoginResult : PlayFabLoginResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public bool NewlyCreated;
        public DateTime? LastLoginTime;
        public EntityTokenResponse EntityToken;
    }

    public class RegisterPlayFabUserRequest : PlayFabRequestCommon
    {
        public string Username;
        public string Password;
        public string Email;
        public string TitleId;
        public string DisplayName;
    }

    public class RegisterPlayFabUserResult : PlayFabLoginResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
        public string Username;
        public EntityTokenResponse EntityToken;
    }

    public class AddOrUpdateContactEmailRequest : PlayFabRequestCommon
    {
        public string EmailAddress;
    }

    public class AddOrUpdateContactEmailResult
    {
    }

    public class SendAccountRecoveryEmailRequest : PlayFabRequestCommon
    {
        public string Email;
        public string TitleId;
    }

    public class SendAccountRecoveryEmailResult
    {
    }

    public class GetAccountInfoRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
    }

    public class GetAccountInfoResult
    {
        public UserAccountInfo AccountInfo;
    }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public string Username;
        public DateTime Created;
        public UserTitleInfo TitleInfo;
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public string AvatarUrl;
        public DateTime Created;
        public DateTime? LastLogin;
    }

    public class PlayerProfileViewConstraints
    {
        public bool ShowAvatarUrl;
        public bool ShowDisplayName;
        public bool ShowLastLogin;
        public bool ShowLinkedAccounts;
        public bool ShowStatistics;
        public bool ShowTags;
    }

    public class PlayerProfileModel
    {
        public string PlayerId;
        public string TitleId;
        public string DisplayName;
        public string AvatarUrl;
        public DateTime? LastLogin;
        public List<StatisticModel> Statistics;
        public List<TagModel> Tags;
        public List<LinkedPlatformAccountModel> LinkedAccounts;
    }

    public class StatisticModel
    {
        public string Name;
        public int Value;
        public int Version;
    }

    public class TagModel
    {
    }

    public class LinkedPlatformAccountModel
    {
        public string PlatformUserId;
        public string Username;
        public string Email;
    }

    public class GetPlayerProfileRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetPlayerProfileResult
    {
        public PlayerProfileModel PlayerProfile;
    }

    public class UpdateAvatarUrlRequest : PlayFabRequestCommon
    {
        public string ImageUrl;
    }

    public class EmptyResponse
    {
    }

    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data;
    }

    public class UpdateUserDataResult
    {
    }

    public class UserDataRecord
    {
        public string Value;
        public DateTime LastUpdated;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class GetTitleDataRequest : PlayFabRequestCommon
    {
    }

    public class GetTimeRequest : PlayFabRequestCommon
    {
    }

    public class GetTimeResult
    {
        public DateTime Time;
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data;
    }

    public class GetPlayerStatisticsRequest : PlayFabRequestCommon
    {
    }

    public class StatisticValue
    {
        public string StatisticName;
        public int Value;
        public uint Version;
    }

    public class GetPlayerStatisticsResult
    {
        public List<StatisticValue> Statistics;
    }

    public class GetLeaderboardRequest : PlayFabRequestCommon
    {
        public int StartPosition;
        public string StatisticName;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class PlayerLeaderboardEntry
    {
        public string DisplayName;
        public string PlayFabId;
        public int Position;
        public int StatValue;
        public PlayerProfileModel Profile;
    }

    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class AddFriendRequest : PlayFabRequestCommon
    {
        public string FriendEmail;
        public string FriendPlayFabId;
        public string FriendTitleDisplayName;
        public string FriendUsername;
    }

    public class AddFriendResult
    {
        public bool Created;
    }

    public class RemoveFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }

    public class RemoveFriendResult
    {
    }

    public class GetFriendsListRequest : PlayFabRequestCommon
    {
        public bool? IncludeFacebookFriends;
        public bool? IncludeSteamFriends;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class UserSteamInfo
    {
        public string SteamId;
    }

    public class FriendInfo
    {
        public string FriendPlayFabId;
        public string Username;
        public string TitleDisplayName;
        public PlayerProfileModel Profile;
        public UserSteamInfo SteamInfo;
        public List<string> Tags;
    }

    public class GetFriendsListResult
    {
        public List<FriendInfo> Friends;
    }

    public class CatalogItemBundleInfo
    {
    }

    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string CatalogVersion;
        public string DisplayName;
        public string Description;
        public string ItemImageUrl;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public CatalogItemBundleInfo Bundle;
    }

    public class GetCatalogItemsRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult
    {
        public List<CatalogItem> Catalog;
    }

    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public string ItemClass;
        public string DisplayName;
        public string CatalogVersion;
        public DateTime? PurchaseDate;
        public string UnitCurrency;
        public uint UnitPrice;

        internal ItemInstance MemberwiseCopy()
        {
            return (ItemInstance)MemberwiseClone();
        }
    }

    public class GetUserInventoryRequest : PlayFabRequestCommon
    {
    }

    public class GetUserInventoryResult
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }

    public class PurchaseItemRequest : PlayFabRequestCommon
    {
        public string ItemId;
        public int Price;
        public string VirtualCurrency;
        public string CatalogVersion;
    }

    public class PurchaseItemResult
    {
        public List<ItemInstance> Items;
    }

    public class GetPaymentTokenRequest : PlayFabRequestCommon
    {
        public string TokenProvider;
    }

    public class GetPaymentTokenResult
    {
        public string OrderId;
        public string ProviderToken;
    }
}
