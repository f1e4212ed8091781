// Stand-in for the game server's room constants (Messages) and broadcast packet typing (Broadcast),
// which NetworkServer uses and this source does not hold.
namespace Assets.Scripts
{
    public static class Messages
    {
        // The client dispatches names on 'N'.
        public static string cmdSetName = "N";

        // Shorter bodies than this cannot be a serialized ObjectControlCommand.
        public static int OccMinimumLength = 40;

        // The client dispatches broadcasts on 'H'.
        public static string cmdTermPrefix = "H:";
    }

    public static class Broadcast
    {
        // The packet type put in front of a broadcast text: its first word, without ':'.
        public static string GetPacketType(string msg)
        {
            string word = string.IsNullOrEmpty(msg) ? "TEXT" : msg.Trim().Split(' ')[0];
            return word.Replace(":", string.Empty);
        }
    }
}
