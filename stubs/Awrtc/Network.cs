// Stand-in for awrtc's network types (Byn.Awrtc): IBasicNetwork, NetworkEvent, NetEventType,
// ConnectionId, MessageDataBuffer, IceServer and SLog, as the game calls them.
using System;
using Byn.Awrtc.Unity;

namespace Byn.Awrtc
{
    public interface IBasicNetwork : IDisposable
    {
        ConnectionId Connect(string address);
        void StartServer(string address);
        void Update();
        void Flush();
        bool Dequeue(out NetworkEvent evt);
        bool SendData(ConnectionId id, byte[] data, int offset, int length, bool reliable);
        void Disconnect(ConnectionId id);
    }

    public enum NetEventType
    {
        UnreliableMessageReceived,
        ReliableMessageReceived,
        ServerInitialized,
        ServerInitFailed,
        ServerClosed,
        NewConnection,
        ConnectionFailed,
        Disconnected
    }

    public struct ConnectionId
    {
        public static readonly ConnectionId INVALID = new ConnectionId(-1);

        public short id;

        public ConnectionId(short id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return id.ToString();
        }
    }

    public class MessageDataBuffer : IDisposable
    {
        internal MessageDataBuffer(byte[] buffer)
        {
            Buffer = buffer;
            ContentLength = buffer.Length;
        }

        public byte[] Buffer { get; private set; }
        public int ContentLength { get; private set; }

        public void Dispose()
        {
            Buffer = null;
            ContentLength = 0;
        }
    }

    public struct NetworkEvent
    {
        public NetworkEvent(NetEventType type, ConnectionId connectionId)
            : this(type, connectionId, null, null)
        {
        }

        internal NetworkEvent(NetEventType type, ConnectionId connectionId, string info, MessageDataBuffer data)
        {
            Type = type;
            ConnectionId = connectionId;
            Info = info;
            MessageData = data;
        }

        public NetEventType Type { get; }
        public ConnectionId ConnectionId { get; }
        public string Info { get; }
        public MessageDataBuffer MessageData { get; }

        public override string ToString()
        {
            return string.Format("NetworkEvent type: {0} connection: {1} info: {2} bytes: {3}", Type, ConnectionId, Info,
                MessageData == null ? 0 : MessageData.ContentLength);
        }
    }

    public class IceServer
    {
        public IceServer(string url, string username, string credential)
        {
            Url = url;
            Username = username;
            Credential = credential;
        }

        public string Url { get; }
        public string Username { get; }
        public string Credential { get; }
    }

    public static class SLog
    {
        static Action<object, string[]> logger;

        internal static UnityCallFactory.LogLevel Level = UnityCallFactory.LogLevel.Warnings;

        public static void SetLogger(Action<object, string[]> action)
        {
            logger = action;
        }

        internal static void Log(UnityCallFactory.LogLevel level, string msg)
        {
            if (logger != null && level <= Level)
            {
                logger(msg, new[] { level.ToString() });
            }
        }
    }
}
