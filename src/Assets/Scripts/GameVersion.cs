/*
 * Takes the game's version string from GameParameters.ClientVersion.
 */
namespace Assets.Scripts
{
    public static class GameVersion
    {
        public static readonly string sGameVersion = GameParameters.ClientVersion;
    }
}
