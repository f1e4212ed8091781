// Stand-in for awrtc's Byn.Awrtc.Unity.UnityCallFactory: nothing native to load; CreateBasicNetwork
// makes a UDP network on this machine (UdpNetwork) in place of WebRTC and its signaling server.
using System;
using System.IO;
using System.Net.Sockets;

namespace Byn.Awrtc.Unity
{
    public class UnityCallFactory
    {
        public enum LogLevel
        {
            None,
            Errors,
            Warnings,
            Info
        }

        static UnityCallFactory instance;

        public static UnityCallFactory Instance
        {
            get { return instance ??= new UnityCallFactory(); }
        }

        public static void EnsureInit(Action onSuccess, Action<string> onFailure)
        {
            try
            {
                Directory.CreateDirectory(AwrtcStandIn.RendezvousFolder);
            }
            catch (Exception e)
            {
                onFailure(e.Message);
                return;
            }
            onSuccess();
        }

        public void RequestLogLevel(LogLevel level)
        {
            SLog.Level = level;
        }

        /// <summary>
        /// websocketUrl and iceServers go unused in this stub, unlike awrtc, which uses them for
        /// its signaling server and ICE servers.
        /// </summary>
        public IBasicNetwork CreateBasicNetwork(string websocketUrl, IceServer[] iceServers)
        {
            try
            {
                return new UdpNetwork();
            }
            catch (SocketException e)
            {
                SLog.Log(LogLevel.Errors, "CreateBasicNetwork failed " + e.Message);
                return null;
            }
        }
    }
}
