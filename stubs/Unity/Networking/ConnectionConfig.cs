// Stand-in for Unity's UNET LLAPI settings and enums (UnityEngine.Networking): GlobalConfig,
// ConnectionConfig, HostTopology, QosType, NetworkEventType, NetworkError. Values as Unity's.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unity's QosType has further kinds, Unreliable among them, that this stub leaves out.
    /// </summary>
    public enum QosType
    {
        Reliable = 3,
        ReliableSequenced = 5
    }

    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3,
        BroadcastEvent = 4
    }

    /// <summary>
    /// Unity's NetworkError also has members such as VersionMismatch and DNSFailure that this stub
    /// leaves out.
    /// </summary>
    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        NoResources = 4,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8
    }

    public class GlobalConfig
    {
        public uint MaxTimerTimeout { get; set; } = 12000;
        public ushort MaxHosts { get; set; } = 16;
    }

    public class ConnectionConfig
    {
        internal readonly List<QosType> Channels = new List<QosType>();

        public byte NetworkDropThreshold { get; set; } = 5;
        public byte OverflowDropThreshold { get; set; } = 5;
        public uint DisconnectTimeout { get; set; } = 2000;
        public uint SendDelay { get; set; } = 10;
        public ushort WebSocketReceiveBufferMaxSize { get; set; }
        public ushort MaxSentMessageQueueSize { get; set; } = 128;
        public ushort MaxCombinedReliableMessageSize { get; set; } = 100;
        public ushort MaxCombinedReliableMessageCount { get; set; } = 10;

        public byte AddChannel(QosType value)
        {
            Channels.Add(value);
            return (byte)(Channels.Count - 1);
        }
    }

    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get; }
        public int MaxDefaultConnections { get; }
    }
}
