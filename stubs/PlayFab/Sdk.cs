// Stand-in for the PlayFab Unity SDK's core (PlayFabSettings, PlayFabError, PlayFabErrorCode,
// PlayFabAuthenticationContext, PlayFab.Json.JsonObject, the PlayFabHttp component that delivers callbacks
// on a later frame) and the stand-in's own settings (PlayFabStandIn).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using PlayFab.Internal;
using UnityEngine;

namespace PlayFab
{
    public class PlayFabApiSettings
    {
        public string TitleId;
    }

    public static class PlayFabSettings
    {
        public static PlayFabApiSettings staticSettings = new PlayFabApiSettings();
        internal static PlayFabAuthenticationContext staticPlayer = new PlayFabAuthenticationContext();

        public static string TitleId
        {
            get { return staticSettings.TitleId; }
            set { staticSettings.TitleId = value; }
        }
    }

    public class PlayFabAuthenticationContext
    {
        public string ClientSessionTicket;
        public string PlayFabId;
        public string EntityToken;
        public string EntityId;
        public string EntityType;

        public bool IsClientLoggedIn()
        {
            return !string.IsNullOrEmpty(ClientSessionTicket);
        }

        public bool IsEntityLoggedIn()
        {
            return !string.IsNullOrEmpty(EntityToken);
        }

        public void ForgetAllCredentials()
        {
            ClientSessionTicket = PlayFabId = EntityToken = EntityId = EntityType = null;
        }
    }

    public enum PlayFabErrorCode
    {
        Success = 0,
        Unknown = 1,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        InvalidUsernameOrPassword = 1003,
        InvalidEmailAddress = 1005,
        EmailAddressNotAvailable = 1006,
        InvalidUsername = 1007,
        InvalidPassword = 1008,
        UsernameNotAvailable = 1009,
        GameNotFound = 1024,
        BuildNotFound = 1032,
        ItemNotFound = 1047,
        WrongVirtualCurrency = 1052,
        WrongPrice = 1053,
        InvalidRegion = 1055,
        NameNotAvailable = 1058,
        InsufficientFunds = 1059,
        NotAuthenticated = 1074,
        NotAuthorized = 1089,
        InvalidEmailOrPassword = 1142,
        UsersAlreadyFriends = 1183,
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public uint? RetryAfterSeconds;

        public override string ToString()
        {
            return GenerateErrorReport();
        }

        public string GenerateErrorReport()
        {
            var sb = new StringBuilder();
            sb.Append(ApiEndpoint).Append(": ").Append(ErrorMessage);
            if (ErrorDetails != null)
            {
                foreach (var pair in ErrorDetails)
                {
                    foreach (var msg in pair.Value)
                    {
                        sb.Append('\n').Append(pair.Key).Append(": ").Append(msg);
                    }
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>Settings and test hooks of the stand-in (not part of the SDK).</summary>
    public static class PlayFabStandIn
    {
        public static string DataFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "playfab-standin");
        public static string GameServerAddress { get; set; } = "127.0.0.1";
        public static int GameServerPort { get; set; } = 8888;
        /// <summary>Name of the one multiplayer build; the host hands in the name the game computes.</summary>
        public static string BuildName { get; set; }

        public static void GrantVirtualCurrency(string username, int amount)
        {
            Backend.GrantVirtualCurrency(username, amount);
        }

        public static void GrantItem(string username, string itemId)
        {
            Backend.GrantItem(username, itemId);
        }

        public static void AddToGroup(string username, string groupId)
        {
            Backend.AddToGroup(username, groupId);
        }

        /// <summary>Drops all state (file included), sessions, running servers and pending callbacks.</summary>
        public static void Reset()
        {
            PlayFabHttp.Clear();
            PlayFabSettings.staticPlayer.ForgetAllCredentials();
            Backend.Reset();
        }
    }
}

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon
    {
        public PlayFabAuthenticationContext AuthenticationContext;
    }

    public class PlayFabLoginResultCommon
    {
        public PlayFabAuthenticationContext AuthenticationContext;
    }
}

namespace PlayFab.Internal
{
    internal sealed class BackendError : Exception
    {
        public readonly PlayFabErrorCode Code;
        public readonly Dictionary<string, List<string>> Details;

        public BackendError(PlayFabErrorCode code, string message, string field = null, string detail = null) : base(message)
        {
            Code = code;
            if (field != null)
            {
                Details = new Dictionary<string, List<string>> { { field, new List<string> { detail } } };
            }
        }
    }

    /// <summary>
    /// Runs each call on a later frame and hands the answer to its callbacks, as the SDK's own
    /// PlayFabHttp does: a call made during frame N is answered in the Update of frame N+1.
    /// </summary>
    public class PlayFabHttp : MonoBehaviour
    {
        private static PlayFabHttp instance;
        private static readonly List<(int frame, Action run)> queue = new List<(int, Action)>();

        internal static void Clear()
        {
            queue.Clear();
        }

        internal static void Call<T>(string endpoint, Func<T> work, Action<T> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (instance == null)
            {
                var go = new GameObject("PlayFabHttp");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PlayFabHttp>();
            }
            queue.Add((Time.frameCount, () =>
            {
                T result;
                try
                {
                    result = work();
                }
                catch (BackendError e)
                {
                    errorCallback?.Invoke(new PlayFabError
                    {
                        ApiEndpoint = endpoint,
                        HttpCode = e.Code == PlayFabErrorCode.NotAuthenticated ? 401 : 400,
                        HttpStatus = e.Code == PlayFabErrorCode.NotAuthenticated ? "Unauthorized" : "BadRequest",
                        Error = e.Code,
                        ErrorMessage = e.Message,
                        ErrorDetails = e.Details
                    });
                    return;
                }
                resultCallback?.Invoke(result);
            }));
        }

        void Update()
        {
            var frame = Time.frameCount;
            var due = queue.FindAll(q => q.frame < frame);
            queue.RemoveAll(q => q.frame < frame);
            foreach (var item in due)
            {
                try
                {
                    item.run();
                }
                catch (Exception e)
                {
                    Debug.LogError("PlayFab callback threw: " + e);
                }
            }
        }
    }
}
