// Stand-in for awrtc's WebRTC data network (the IBasicNetwork of CreateBasicNetwork): peers on this
// machine exchange datagrams over UDP on 127.0.0.1. StartServer(room) holds "<room>.lock" and writes
// "<room>.port" in AwrtcStandIn.RendezvousFolder; Connect(room) reads the port. Packets: connect,
// accept, data (reliable ones numbered, resent until acked, delivered in order), ack, disconnect and
// keep-alive. A peer silent for AwrtcStandIn.PeerTimeout seconds is Disconnected. A background thread
// receives; Update hands its events to Dequeue.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Byn.Awrtc.Unity;

namespace Byn.Awrtc
{
    class UdpNetwork : IBasicNetwork
    {
        const byte PacketConnect = 1;
        const byte PacketAccept = 2;
        const byte PacketData = 3;
        const byte PacketAck = 4;
        const byte PacketDisconnect = 5;
        const byte PacketAlive = 6;
        const double AliveInterval = 0.5;
        const double ResendInterval = 0.1;
        const double ConnectInterval = 0.25;

        static readonly Stopwatch clock = Stopwatch.StartNew();

        readonly object sync = new object();
        readonly UdpClient socket;
        readonly Queue<NetworkEvent> incoming = new Queue<NetworkEvent>();
        readonly Queue<NetworkEvent> events = new Queue<NetworkEvent>();
        readonly Dictionary<IPEndPoint, Peer> peers = new Dictionary<IPEndPoint, Peer>();
        short nextId = 1;
        string roomFile;
        FileStream roomLock;
        volatile bool disposed;

        public UdpNetwork()
        {
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            socket.Client.ReceiveTimeout = 50;
            new Thread(Run) { IsBackground = true, Name = "awrtc" }.Start();
        }

        static double Now
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        public void StartServer(string address)
        {
            lock (sync)
            {
                string path = Path.Combine(AwrtcStandIn.RendezvousFolder, address);
                try
                {
                    Directory.CreateDirectory(AwrtcStandIn.RendezvousFolder);
                    roomLock = new FileStream(path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    File.WriteAllText(path + ".port", ((IPEndPoint)socket.Client.LocalEndPoint).Port.ToString());
                    roomFile = path;
                }
                catch (IOException e)
                {
                    roomLock?.Dispose();
                    roomLock = null;
                    incoming.Enqueue(new NetworkEvent(NetEventType.ServerInitFailed, ConnectionId.INVALID, "room " + address + " taken: " + e.Message, null));
                    return;
                }
                incoming.Enqueue(new NetworkEvent(NetEventType.ServerInitialized, ConnectionId.INVALID, address, null));
            }
        }

        public ConnectionId Connect(string address)
        {
            lock (sync)
            {
                ConnectionId id = new ConnectionId(nextId++);
                int port;
                try
                {
                    port = int.Parse(File.ReadAllText(Path.Combine(AwrtcStandIn.RendezvousFolder, address + ".port")));
                }
                catch (Exception e) when (e is IOException || e is FormatException)
                {
                    SLog.Log(UnityCallFactory.LogLevel.Warnings, "room not found " + address);
                    incoming.Enqueue(new NetworkEvent(NetEventType.ConnectionFailed, id, "room not found: " + address, null));
                    return id;
                }
                Peer p = new Peer(id, new IPEndPoint(IPAddress.Loopback, port), false);
                peers[p.EndPoint] = p;
                SendPacket(p, new[] { PacketConnect });
                return id;
            }
        }

        public bool SendData(ConnectionId id, byte[] data, int offset, int length, bool reliable)
        {
            lock (sync)
            {
                Peer p = Find(id);
                if (p == null || !p.Accepted)
                {
                    return false;
                }
                byte[] packet = new byte[6 + length];
                packet[0] = PacketData;
                packet[1] = reliable ? (byte)1 : (byte)0;
                if (reliable)
                {
                    BitConverter.GetBytes(p.NextSeq).CopyTo(packet, 2);
                    p.Unacked.Add(p.NextSeq++, packet);
                }
                Array.Copy(data, offset, packet, 6, length);
                return SendPacket(p, packet);
            }
        }

        public void Disconnect(ConnectionId id)
        {
            lock (sync)
            {
                Peer p = Find(id);
                if (p != null)
                {
                    SendPacket(p, new[] { PacketDisconnect });
                    Drop(p, NetEventType.Disconnected, "closed here");
                }
            }
        }

        public void Update()
        {
            lock (sync)
            {
                while (incoming.Count > 0)
                {
                    events.Enqueue(incoming.Dequeue());
                }
            }
        }

        public void Flush()
        {
            // Datagrams leave as SendData is called; nothing is held back.
        }

        public bool Dequeue(out NetworkEvent evt)
        {
            lock (sync)
            {
                if (events.Count > 0)
                {
                    evt = events.Dequeue();
                    return true;
                }
            }
            evt = default;
            return false;
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                foreach (Peer p in peers.Values)
                {
                    SendPacket(p, new[] { PacketDisconnect });
                }
                peers.Clear();
                if (roomFile != null)
                {
                    File.Delete(roomFile + ".port");
                    File.Delete(roomFile + ".lock");
                    roomLock.Dispose();
                    roomFile = null;
                }
            }
            socket.Close();
        }

        void Run()
        {
            while (!disposed)
            {
                try
                {
                    IPEndPoint from = null;
                    byte[] packet = socket.Receive(ref from);
                    lock (sync)
                    {
                        Handle(from, packet);
                    }
                }
                catch (SocketException)
                {
                    // Receive timed out: time to look at the peers.
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (sync)
                {
                    if (!disposed)
                    {
                        Tick();
                    }
                }
            }
        }

        void Handle(IPEndPoint from, byte[] packet)
        {
            if (packet.Length == 0)
            {
                return;
            }
            peers.TryGetValue(from, out Peer p);
            if (packet[0] == PacketConnect && roomFile != null)
            {
                if (p == null)
                {
                    p = new Peer(new ConnectionId(nextId++), from, true);
                    peers.Add(from, p);
                    incoming.Enqueue(new NetworkEvent(NetEventType.NewConnection, p.Id, null, null));
                }
                SendPacket(p, new[] { PacketAccept });
                return;
            }
            if (p == null)
            {
                if (packet[0] != PacketDisconnect)
                {
                    socket.Send(new[] { PacketDisconnect }, 1, from);
                }
                return;
            }
            p.LastHeard = Now;
            if (packet[0] == PacketDisconnect)
            {
                Drop(p, NetEventType.Disconnected, "closed by peer");
                return;
            }
            if (!p.Accepted)
            {
                p.Accepted = true;
                incoming.Enqueue(new NetworkEvent(NetEventType.NewConnection, p.Id, null, null));
            }
            if (packet[0] == PacketAck && packet.Length >= 5)
            {
                p.Unacked.Remove(BitConverter.ToInt32(packet, 1));
            }
            else if (packet[0] == PacketData && packet.Length >= 6)
            {
                byte[] payload = new byte[packet.Length - 6];
                Array.Copy(packet, 6, payload, 0, payload.Length);
                if (packet[1] == 0)
                {
                    incoming.Enqueue(new NetworkEvent(NetEventType.UnreliableMessageReceived, p.Id, null, new MessageDataBuffer(payload)));
                    return;
                }
                int seq = BitConverter.ToInt32(packet, 2);
                if (seq == p.ExpectedSeq)
                {
                    p.ExpectedSeq++;
                    incoming.Enqueue(new NetworkEvent(NetEventType.ReliableMessageReceived, p.Id, null, new MessageDataBuffer(payload)));
                }
                if (seq < p.ExpectedSeq)
                {
                    byte[] ack = new byte[5];
                    ack[0] = PacketAck;
                    BitConverter.GetBytes(seq).CopyTo(ack, 1);
                    SendPacket(p, ack);
                }
            }
        }

        void Tick()
        {
            double now = Now;
            foreach (Peer p in new List<Peer>(peers.Values))
            {
                if (now - p.LastHeard > AwrtcStandIn.PeerTimeout)
                {
                    SLog.Log(UnityCallFactory.LogLevel.Warnings, "peer " + p.Id + " silent, dropped");
                    Drop(p, p.Accepted ? NetEventType.Disconnected : NetEventType.ConnectionFailed, "no answer from peer");
                }
                else if (!p.Accepted)
                {
                    if (now - p.LastSent > ConnectInterval)
                    {
                        SendPacket(p, new[] { PacketConnect });
                    }
                }
                else
                {
                    if (p.Unacked.Count > 0 && now - p.LastResend > ResendInterval)
                    {
                        p.LastResend = now;
                        foreach (byte[] packet in p.Unacked.Values)
                        {
                            SendPacket(p, packet);
                        }
                    }
                    if (now - p.LastSent > AliveInterval)
                    {
                        SendPacket(p, new[] { PacketAlive });
                    }
                }
            }
        }

        Peer Find(ConnectionId id)
        {
            foreach (Peer p in peers.Values)
            {
                if (p.Id.id == id.id)
                {
                    return p;
                }
            }
            return null;
        }

        void Drop(Peer p, NetEventType type, string info)
        {
            peers.Remove(p.EndPoint);
            incoming.Enqueue(new NetworkEvent(type, p.Id, info, null));
        }

        bool SendPacket(Peer p, byte[] packet)
        {
            try
            {
                socket.Send(packet, packet.Length, p.EndPoint);
                p.LastSent = Now;
                return true;
            }
            catch (SocketException e)
            {
                SLog.Log(UnityCallFactory.LogLevel.Errors, "send failed " + e.Message);
                return false;
            }
        }

        class Peer
        {
            public readonly ConnectionId Id;
            public readonly IPEndPoint EndPoint;
            public readonly SortedDictionary<int, byte[]> Unacked = new SortedDictionary<int, byte[]>();
            public bool Accepted;
            public int NextSeq = 1;
            public int ExpectedSeq = 1;
            public double LastHeard = Now;
            public double LastSent;
            public double LastResend;

            public Peer(ConnectionId id, IPEndPoint endPoint, bool accepted)
            {
                Id = id;
                EndPoint = endPoint;
                Accepted = accepted;
            }
        }
    }
}
