// Stand-in for the PlayFab Unity SDK's entity APIs (PlayFabAuthenticationAPI, PlayFabMultiplayerAPI and
// PlayFabMultiplayerInstanceAPI, PlayFabDataAPI, PlayFabGroupsAPI, PlayFabProfilesAPI), PlayFabServerAPI's
// WriteTitleEvent and UpdatePlayerStatistics, and the game server SDK's PlayFabMultiplayerAgentAPI, with their
// models; answered by the in-process Backend. Multiplayer servers are the stand-in game server at PlayFabStandIn's address.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.AuthenticationModels;
using PlayFab.DataModels;
using PlayFab.GroupsModels;
using PlayFab.Internal;
using PlayFab.Json;
using PlayFab.MultiplayerModels;
using PlayFab.ProfilesModels;
using PlayFab.ServerModels;
using PlayFab.SharedModels;

namespace PlayFab
{
    internal static class EntityCall
    {
        public static void Run<T>(string endpoint, PlayFabRequestCommon request, PlayFabAuthenticationContext context,
            Func<(string Id, string Type), T> work, Action<T> onResult, Action<PlayFabError> onError)
        {
            // No entity login check happens before the request is queued. The SDK throws a
            // NotLoggedIn PlayFabException at once when the context has no entity token. Here the
            // token, null or not, goes to Backend.Entity inside the queued call.
            var token = (request?.AuthenticationContext ?? context ?? PlayFabSettings.staticPlayer).EntityToken;
            PlayFabHttp.Call(endpoint, () => work(Backend.Entity(token)), onResult, onError);
        }

        public static void Require(string id, string field)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new BackendError(PlayFabErrorCode.InvalidParams, "Invalid input parameters", field, "The " + field + " field is required.");
            }
        }
    }

    public static class PlayFabAuthenticationAPI
    {
        public static bool IsEntityLoggedIn()
        {
            return PlayFabSettings.staticPlayer.IsEntityLoggedIn();
        }

        /// <summary>With no session the title's own token is answered (the SDK would sign with the title's secret key).</summary>
        public static void GetEntityToken(GetEntityTokenRequest request, Action<GetEntityTokenResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            var context = request?.AuthenticationContext ?? PlayFabSettings.staticPlayer;
            var entityToken = context.EntityToken;
            var ticket = context.ClientSessionTicket;
            PlayFabHttp.Call("/Authentication/GetEntityToken", () =>
            {
                (string Id, string Type) entity;
                if (entityToken != null)
                {
                    entity = Backend.Entity(entityToken);
                }
                else if (ticket != null)
                {
                    entity = (Backend.Session(ticket).TitlePlayerId, Backend.TitlePlayer);
                }
                else
                {
                    entity = (PlayFabSettings.TitleId, "title");
                }
                var token = Backend.EntityToken(entity.Id, entity.Type);
                context.EntityToken = token;
                context.EntityId = entity.Id;
                context.EntityType = entity.Type;
                return new GetEntityTokenResponse
                {
                    Entity = new AuthenticationModels.EntityKey { Id = entity.Id, Type = entity.Type },
                    EntityToken = token,
                    TokenExpiration = DateTime.UtcNow.AddDays(1)
                };
            }, resultCallback, errorCallback);
        }
    }

    public static class PlayFabMultiplayerAPI
    {
        public static void ListBuildSummariesV2(ListBuildSummariesRequest request, Action<ListBuildSummariesResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            EntityCall.Run("/MultiplayerServer/ListBuildSummariesV2", request, null, caller =>
            {
                var builds = new List<BuildSummary>();
                if (PlayFabStandIn.BuildName != null)
                {
                    builds.Add(new BuildSummary
                    {
                        BuildId = Backend.Seed.BuildId,
                        BuildName = PlayFabStandIn.BuildName,
                        RegionConfigurations = Backend.Seed.Regions.Select(r => new BuildRegion { Region = r }).ToList()
                    });
                }
                return new ListBuildSummariesResponse { BuildSummaries = builds };
            }, resultCallback, errorCallback);
        }
    }

    public class PlayFabMultiplayerInstanceAPI
    {
        private readonly PlayFabAuthenticationContext authenticationContext;

        /// <summary>
        /// The settings argument is ignored here. The SDK's instance API uses it for the title id
        /// and endpoint of its calls.
        /// </summary>
        public PlayFabMultiplayerInstanceAPI(PlayFabApiSettings settings, PlayFabAuthenticationContext context)
        {
            authenticationContext = context;
        }

        private static void CheckBuild(string buildId)
        {
            if (PlayFabStandIn.BuildName == null || buildId != Backend.Seed.BuildId)
            {
                throw new BackendError(PlayFabErrorCode.BuildNotFound, "Build not found");
            }
        }

        private static List<Port> Ports(Server server)
        {
            return new List<Port> { new Port { Name = "game_port", Num = server.Port } };
        }

        public void ListMultiplayerServers(ListMultiplayerServersRequest request, Action<ListMultiplayerServersResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            EntityCall.Run("/MultiplayerServer/ListMultiplayerServers", request, authenticationContext, caller =>
            {
                CheckBuild(request.BuildId);
                // State is always "Active" and ConnectedPlayers always empty here. PlayFab reports
                // each server's actual state and the players its game server last reported.
                return new ListMultiplayerServersResponse
                {
                    MultiplayerServerSummaries = Backend.State.Servers.Where(s => s.BuildId == request.BuildId && s.Region == request.Region)
                        .Take(request.PageSize ?? 10).Select(s => new MultiplayerServerSummary
                        {
                            ServerId = s.ServerId, SessionId = s.SessionId, Region = s.Region, State = "Active",
                            LastStateTransitionTime = s.Started, ConnectedPlayers = new List<ConnectedPlayer>()
                        }).ToList()
                };
            }, resultCallback, errorCallback);
        }

        public void GetMultiplayerServerDetails(GetMultiplayerServerDetailsRequest request, Action<GetMultiplayerServerDetailsResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            EntityCall.Run("/MultiplayerServer/GetMultiplayerServerDetails", request, authenticationContext, caller =>
            {
                CheckBuild(request.BuildId);
                var server = Backend.State.Servers.FirstOrDefault(s => s.BuildId == request.BuildId && s.Region == request.Region
                    && (s.SessionId == request.SessionId || s.ServerId == request.ServerId))
                    ?? throw new BackendError(PlayFabErrorCode.GameNotFound, "Multiplayer server not found");
                return new GetMultiplayerServerDetailsResponse
                {
                    BuildId = server.BuildId, SessionId = server.SessionId, ServerId = server.ServerId, Region = server.Region, State = "Active",
                    IPV4Address = server.Address, Ports = Ports(server), ConnectedPlayers = new List<ConnectedPlayer>()
                };
            }, resultCallback, errorCallback);
        }

        public void RequestMultiplayerServer(RequestMultiplayerServerRequest request, Action<RequestMultiplayerServerResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            // SessionCookie is ignored here. PlayFab passes it on to the allocated game server,
            // and here each new server also gets the same fixed address and a single "game_port".
            EntityCall.Run("/MultiplayerServer/RequestMultiplayerServer", request, authenticationContext, caller =>
            {
                CheckBuild(request.BuildId);
                EntityCall.Require(request.SessionId, "SessionId");
                var server = Backend.State.Servers.FirstOrDefault(s => s.SessionId == request.SessionId);
                if (server == null)
                {
                    var region = (request.PreferredRegions ?? new List<string>()).FirstOrDefault(Backend.Seed.Regions.Contains)
                        ?? throw new BackendError(PlayFabErrorCode.InvalidRegion, "None of the preferred regions is deployed for this build");
                    server = new Server
                    {
                        BuildId = request.BuildId, SessionId = request.SessionId, ServerId = Backend.NewId(16).ToLowerInvariant(), Region = region,
                        Address = PlayFabStandIn.GameServerAddress, Port = PlayFabStandIn.GameServerPort, Started = DateTime.UtcNow
                    };
                    Backend.State.Servers.Add(server);
                    Backend.Save();
                }
                return new RequestMultiplayerServerResponse
                {
                    BuildId = server.BuildId, SessionId = server.SessionId, ServerId = server.ServerId, Region = server.Region, State = "Active",
                    IPV4Address = server.Address, Ports = Ports(server)
                };
            }, resultCallback, errorCallback);
        }
    }

    public static class PlayFabDataAPI
    {
        private static object ToSdk(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    var result = new JsonObject();
                    foreach (var p in o.Properties())
                    {
                        result[p.Name] = ToSdk(p.Value);
                    }
                    return result;
                case JArray a:
                    return a.Select(ToSdk).ToList();
                default:
                    return ((JValue)token).Value;
            }
        }

        public static void SetObjects(SetObjectsRequest request, Action<SetObjectsResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            EntityCall.Run("/Object/SetObjects", request, null, caller =>
            {
                EntityCall.Require(request.Entity?.Id, "Entity");
                if (caller.Type != "title" && (caller.Id != request.Entity.Id || caller.Type != request.Entity.Type))
                {
                    throw new BackendError(PlayFabErrorCode.NotAuthorized, "The caller may not write this entity's objects");
                }
                var objects = Backend.Objects(request.Entity.Id, request.Entity.Type);
                foreach (var set in request.Objects ?? new List<SetObject>())
                {
                    if (set.DeleteObject == true || set.DataObject == null)
                    {
                        objects.Remove(set.ObjectName);
                    }
                    else
                    {
                        objects[set.ObjectName] = JToken.FromObject(set.DataObject);
                    }
                }
                Backend.Save();
                return new SetObjectsResponse();
            }, resultCallback, errorCallback);
        }

        public static void GetObjects(GetObjectsRequest request, Action<GetObjectsResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            EntityCall.Run("/Object/GetObjects", request, null, caller =>
            {
                EntityCall.Require(request.Entity?.Id, "Entity");
                return new GetObjectsResponse
                {
                    Entity = request.Entity,
                    Objects = Backend.Objects(request.Entity.Id, request.Entity.Type).ToDictionary(o => o.Key,
                        o => new ObjectResult { ObjectName = o.Key, DataObject = ToSdk(o.Value) })
                };
            }, resultCallback, errorCallback);
        }
    }

    public static class PlayFabGroupsAPI
    {
        public static void IsMember(IsMemberRequest request, Action<IsMemberResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            EntityCall.Run("/Group/IsMember", request, null, caller =>
            {
                EntityCall.Require(request.Entity?.Id, "Entity");
                EntityCall.Require(request.Group?.Id, "Group");
                return new IsMemberResponse
                {
                    IsMember = Backend.State.Groups.TryGetValue(request.Group.Id, out var members) && members.Contains(request.Entity.Id)
                };
            }, resultCallback, errorCallback);
        }
    }

    public static class PlayFabProfilesAPI
    {
        public static void GetTitlePlayersFromMasterPlayerAccountIds(GetTitlePlayersFromMasterPlayerAccountIdsRequest request,
            Action<GetTitlePlayersFromMasterPlayerAccountIdsResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            EntityCall.Run("/Profile/GetTitlePlayersFromMasterPlayerAccountIds", request, null, caller =>
            {
                var accounts = new Dictionary<string, ProfilesModels.EntityKey>();
                foreach (var id in request.MasterPlayerAccountIds ?? new List<string>())
                {
                    var account = Backend.ByPlayFabId(id);
                    if (account != null)
                    {
                        accounts[id] = new ProfilesModels.EntityKey { Id = account.TitlePlayerId, Type = Backend.TitlePlayer };
                    }
                }
                return new GetTitlePlayersFromMasterPlayerAccountIdsResponse { TitleId = request.TitleId, TitlePlayerAccounts = accounts };
            }, resultCallback, errorCallback);
        }
    }

    /// <summary>Server API, signed with the title's secret key (no session): it writes the state file.</summary>
    public static class PlayFabServerAPI
    {
        /// <summary>
        /// There is no check for a DeveloperSecretKey, and UpdatePlayerStatistics below has none
        /// either. The SDK's server calls throw DeveloperKeyNotSet when no secret key is set in the
        /// settings.
        /// </summary>
        public static void WriteTitleEvent(WriteTitleEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabHttp.Call("/Server/WriteTitleEvent", () =>
            {
                EntityCall.Require(request.EventName, "EventName");
                var record = new Record
                {
                    Kind = "TitleEvent", Id = Backend.NewId(), Name = request.EventName,
                    Body = request.Body == null ? null : JToken.FromObject(request.Body), Time = request.Timestamp ?? DateTime.UtcNow
                };
                Backend.State.Events.Add(record);
                Backend.Save();
                return new WriteEventResponse { EventId = record.Id };
            }, resultCallback, errorCallback);
        }

        /// <summary>Every statistic here aggregates as "Sum": the value given is added to the player's.</summary>
        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabHttp.Call("/Server/UpdatePlayerStatistics", () =>
            {
                var account = Backend.ByPlayFabId(request.PlayFabId) ?? throw new BackendError(PlayFabErrorCode.AccountNotFound, "User not found");
                foreach (var update in request.Statistics ?? new List<StatisticUpdate>())
                {
                    EntityCall.Require(update.StatisticName, "StatisticName");
                    account.Statistics.TryGetValue(update.StatisticName, out var value);
                    account.Statistics[update.StatisticName] = value + update.Value;
                }
                Backend.Save();
                return new UpdatePlayerStatisticsResult();
            }, resultCallback, errorCallback);
        }
    }

    /// <summary>Game server SDK side: what the hosting agent was last told.</summary>
    public static class PlayFabMultiplayerAgentAPI
    {
        internal static List<MultiplayerAgent.Model.ConnectedPlayer> ConnectedPlayers = new List<MultiplayerAgent.Model.ConnectedPlayer>();
        internal static bool Ready;

        public static void UpdateConnectedPlayers(IList<MultiplayerAgent.Model.ConnectedPlayer> currentlyConnectedPlayers)
        {
            ConnectedPlayers = currentlyConnectedPlayers.ToList();
        }

        /// <summary>
        /// Only the static flag is set here. The SDK's agent API moves the server to StandingBy and
        /// reports that state to the hosting agent through its heartbeats.
        /// </summary>
        public static void ReadyForPlayers()
        {
            Ready = true;
        }
    }
}

namespace PlayFab.MultiplayerAgent.Model
{
    public class ConnectedPlayer
    {
        public string PlayerId { get; set; }

        public ConnectedPlayer(string playerid)
        {
            PlayerId = playerid;
        }
    }
}

namespace PlayFab.AuthenticationModels
{
    public class EntityKey
    {
        public string Id;
        public string Type;
    }

    public class GetEntityTokenRequest : PlayFabRequestCommon
    {
    }

    public class GetEntityTokenResponse
    {
        public EntityKey Entity;
        public string EntityToken;
        public DateTime? TokenExpiration;
    }
}

namespace PlayFab.MultiplayerModels
{
    public class ListBuildSummariesRequest : PlayFabRequestCommon
    {
    }

    public class BuildRegion
    {
        public string Region;
    }

    public class BuildSummary
    {
        public string BuildId;
        public string BuildName;
        public List<BuildRegion> RegionConfigurations;
    }

    public class ListBuildSummariesResponse
    {
        public List<BuildSummary> BuildSummaries;
    }

    public class ConnectedPlayer
    {
        public string PlayerId;
    }

    public class Port
    {
        public string Name;
        public int Num;
    }

    public class ListMultiplayerServersRequest : PlayFabRequestCommon
    {
        public string BuildId;
        public int? PageSize;
        public string Region;
    }

    public class MultiplayerServerSummary
    {
        public string ServerId;
        public string SessionId;
        public string Region;
        public string State;
        public DateTime? LastStateTransitionTime;
        public List<ConnectedPlayer> ConnectedPlayers;
    }

    public class ListMultiplayerServersResponse
    {
        public List<MultiplayerServerSummary> MultiplayerServerSummaries;
    }

    public class GetMultiplayerServerDetailsRequest : PlayFabRequestCommon
    {
        public string BuildId;
        public string Region;
        public string ServerId;
        public string SessionId;
    }

    public class GetMultiplayerServerDetailsResponse
    {
        public string BuildId;
        public string SessionId;
        public string ServerId;
        public string Region;
        public string State;
        public string IPV4Address;
        public List<Port> Ports;
        public List<ConnectedPlayer> ConnectedPlayers;
    }

    public class RequestMultiplayerServerRequest : PlayFabRequestCommon
    {
        public string BuildId;
        public List<string> PreferredRegions;
        public string SessionCookie;
        public string SessionId;
    }

    public class RequestMultiplayerServerResponse
    {
        public string BuildId;
        public string SessionId;
        public string ServerId;
        public string Region;
        public string State;
        public string IPV4Address;
        public List<Port> Ports;
    }
}

namespace PlayFab.DataModels
{
    public class EntityKey
    {
        public string Id;
        public string Type;
    }

    public class SetObject
    {
        public string ObjectName;
        public object DataObject;
        public bool? DeleteObject;
    }

    public class SetObjectsRequest : PlayFabRequestCommon
    {
        public EntityKey Entity;
        public List<SetObject> Objects;
    }

    public class SetObjectsResponse
    {
    }

    public class GetObjectsRequest : PlayFabRequestCommon
    {
        public EntityKey Entity;
    }

    public class ObjectResult
    {
        public string ObjectName;
        public object DataObject;
    }

    public class GetObjectsResponse
    {
        public EntityKey Entity;
        public Dictionary<string, ObjectResult> Objects;
    }
}

namespace PlayFab.GroupsModels
{
    public class EntityKey
    {
        public string Id;
        public string Type;
    }

    public class IsMemberRequest : PlayFabRequestCommon
    {
        public EntityKey Entity;
        public EntityKey Group;
    }

    public class IsMemberResponse
    {
        public bool IsMember;
    }
}

namespace PlayFab.ProfilesModels
{
    public class EntityKey
    {
        public string Id;
        public string Type;
    }

    public class GetTitlePlayersFromMasterPlayerAccountIdsRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public List<string> MasterPlayerAccountIds;
    }

    public class GetTitlePlayersFromMasterPlayerAccountIdsResponse
    {
        public string TitleId;
        public Dictionary<string, EntityKey> TitlePlayerAccounts;
    }
}

namespace PlayFab.ServerModels
{
    public class WriteTitleEventRequest : PlayFabRequestCommon
    {
        public string EventName;
        public Dictionary<string, object> Body;
        public DateTime? Timestamp;
    }

    public class WriteEventResponse
    {
        public string EventId;
    }

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon
    {
        public string PlayFabId;
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult
    {
    }
}
