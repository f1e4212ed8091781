/*
 * Holds process-wide static state shared across scenes: server address, player identity and
 * status, ship cosmetics, graphics and input options, login and currency values, and request
 * flags. Static initializers run in textual order, which GuestTemplate relies on. IpHexString
 * packs ServerIP and ServerPort into one hex code and parses such a code back. Bad input is logged
 * rather than thrown.
 */
using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Net;
using DefaultNamespace;
using TMPro;
using UnityEngine;

namespace Assets.Scripts
{
    public static class PersistentData
    {

        public static string ServerIP = string.Empty;
        public static int ServerPort = 8888;

        public enum PlayerStatus { Offline, Online, RespawnMode, DoomMode };
        public static PlayerStatus ThePlayerStatus = PlayerStatus.Offline;
        /// <summary>
        /// Generated once when the class first initializes, so each run of the game gets a
        /// different ID.
        /// </summary>
        public static string ClientGUID = Guid.NewGuid().ToString();
        public static string MyPlayerName = string.Empty;
        public static string MyPlayerPlayfabID = string.Empty;

        public static int TotalGamesPlayed = 0;
        public static bool SteamUserNotFound = false;
        public static ShipTemplate PlayerTemplate = new ShipTemplate
        {
            ShipBoosterKey = "DefaultBoost",
            ShipBulletKey = "Bullet",
            ShipExplosionKey = "ExplosionBoom",
            ShipSkinKey = string.Empty,
            ShipThrusterKey = "ThrusterPulseBlue",
            ShipTypeKey = string.Empty,
            ShipIonTrailKey = "IonColorWhite"
        };
        /// <summary>
        /// PlayerTemplate is declared above, so it is already set when this runs. readonly fixes
        /// only the reference, not the template's fields.
        /// </summary>
        public static readonly ShipTemplate GuestTemplate = new ShipTemplate(PlayerTemplate);

        public static float VolumeLevel = 0.8f;

        public static float ShipSensitivity = 0.5f;
        public static bool ClientRequestsServerToEndGame = false;
        public static bool ClientRequestsServerToTerminate = false;
        public static string IpHexString
        {
            get
            {
                try
                {
                    string ret = null;
                    if (!string.IsNullOrEmpty(ServerIP))
                    {
                        ret = BitConverter.ToUInt32(IPAddress.Parse(ServerIP).GetAddressBytes(), 0).ToString("X8") + ServerPort.ToString("X4");
                        LogHandler.LogWarning($"Converted  {ServerIP}:{ServerPort} to hex string {ret}");
                    }
                    // Null when ServerIP is empty. A parse failure also yields null, after
                    // logging.
                    return ret;
                }
                catch (Exception e)
                {
                    LogHandler.LogError($"Exception converting {ServerIP}:{ServerPort} e: {e}");
                }
                return null;
            }
            // Reverses the getter: the first 8 hex digits are the address, and everything after is
            // the port. IPAddress(long) reads the value in the same host byte order, so strings
            // made by the getter round-trip. Errors are only logged, and leave both ServerIP and
            // ServerPort as they were.
            set
            {
                try
                {
                    int port = int.Parse(value.Substring(8), NumberStyles.AllowHexSpecifier);
                    ServerIP = new IPAddress(long.Parse(value.Substring(0,8), NumberStyles.AllowHexSpecifier)).ToString();
                    ServerPort = port;
                    LogHandler.LogWarning($"Converted hex string {value} to {ServerIP}:{ServerPort} ");
                }
                catch (Exception e)
                {
                    LogHandler.LogError($"Exception converting from hex {value} e: {e}");
                }
            }
        }
        public static string ServerVersion = GameParameters.PlayFabBuildName;
        public static string ErrorMessageForMenu = string.Empty;
        public static string ErrorMessageForClashForCash = string.Empty;


        public static int AntiAliasingSetting = 1;
        /// <summary>
        /// Indexed by AntiAliasingSetting to get an MSAA sample count. Indices 0 and 1 both give 1
        /// sample, 2 gives 2, 3 gives 4 and 4 gives 8. The valid range is 0 to 4, and the default
        /// setting of 1 gives 1 sample.
        /// </summary>
        public static readonly int[] AntiAliasingLevel2MSAA = new int[] { 1, 1, 2, 4, 8 };


        public static int GraphicsQuality = 4;


        public static InputScheme SelectedControlScheme = InputScheme.Default;

        public static bool ShipShieldGlow = false;
        public static int Klinks = 0;
        public static bool KlinksValid = false;
        public static bool DebugInfoDisplayed = false;
        public static GameObject IngameDebugConsole = null;

        public static bool ScrollWheelUnlocked = false;

        public static bool IsPlayerAdmin = false;
        public static bool IsPlayerAuthorizedSpectator = false;
        public static bool HasMenuRunAtLeastOnce = false;
        public static int LastTxSeq = 0;
        public static string LoginName = string.Empty;
        public static string LoginPassword = string.Empty;

        /// <summary>
        /// Starts null, so readers must check it before looking up keys.
        /// </summary>
        public static ImmutableDictionary<string, string> PlayerShipCustomization = null;
        public static bool SpectateOnlyFlag = false;
        /// <summary>
        /// An unassigned value tuple starts as (0, 0).
        /// </summary>
        public static (int kills, int wins) LifetimeStats;
        public static string ClashCashCode = null;

        public static bool ValidClashCashCode = false;
        public static bool ReceivedNetworkTime = false;
        public static float UnscaledTimeNetworkBaseTimeRx = 0f;



        /// <summary>
        /// Delegates to SceneRejoiner, so callers can reset the friends retry counter through this
        /// class.
        /// </summary>
        public static void ClearFriendsRetryCounter()
        {
            SceneRejoiner.ClearFriendsRetryCounter();
        }

    }
}
