// Stand-in settings for the awrtc WebRTC network (not awrtc's API): where rooms are found and how long
// a silent peer is kept.
using System.IO;

namespace Byn.Awrtc
{
    public static class AwrtcStandIn
    {
        // StartServer(room) writes "<room>.port" here holding its UDP port; Connect(room) reads it.
        public static string RendezvousFolder { get; set; } = Path.Combine(Path.GetTempPath(), "awrtc-rooms");

        // Seconds without a packet from a peer before Disconnected (or, while connecting, ConnectionFailed).
        public static float PeerTimeout { get; set; } = 5f;
    }
}
