// Stand-in for Unity's UNET LLAPI NetworkTransport: hosts and connections over TCP on this machine.
// A host listens on 127.0.0.1:port when that port is free; otherwise (another listener has it) the
// host only connects out. A host that connects out stops listening, so a client whose host is opened
// on the server's port number never answers itself. Messages go as frames [int32 length][byte channel]
// [data], in order per connection. Background threads accept and read; events wait in a queue per host
// and Receive hands out one per call. Connection ids start at 1 per host.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public static class NetworkTransport
    {
        static readonly object sync = new object();
        static readonly SortedDictionary<int, Host> hosts = new SortedDictionary<int, Host>();
        static int nextHostId;

        public static void Init(GlobalConfig config)
        {
            // Hosts are made by AddWebsocketHost; nothing else to set up.
        }

        public static int AddWebsocketHost(HostTopology topology, int port)
        {
            Host host;
            lock (sync)
            {
                host = new Host(nextHostId++, topology);
                hosts.Add(host.Id, host);
            }
            try
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                host.Listener = listener;
                StartThread(() => AcceptLoop(host, listener));
            }
            catch (SocketException)
            {
                // The port is taken: this host connects out only.
            }
            return host.Id;
        }

        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            Connection c;
            Host host;
            lock (sync)
            {
                if (!hosts.TryGetValue(hostId, out host))
                {
                    error = (byte)NetworkError.WrongHost;
                    return 0;
                }
                host.StopListening();
                c = host.Add(new TcpClient());
            }
            StartThread(() =>
            {
                try
                {
                    c.Tcp.NoDelay = true;
                    c.Tcp.Connect(address, port);
                }
                catch (Exception)
                {
                    Drop(host, c, NetworkError.Timeout);
                    return;
                }
                lock (sync)
                {
                    if (c.Closed)
                    {
                        return;
                    }
                    c.Connected = true;
                    host.Events.Enqueue(new Event(NetworkEventType.ConnectEvent, c.Id, 0, null, NetworkError.Ok));
                }
                ReceiveLoop(host, c);
            });
            error = (byte)NetworkError.Ok;
            return c.Id;
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            Connection c;
            lock (sync)
            {
                NetworkError e = Find(hostId, connectionId, out Host host, out c);
                if (e == NetworkError.Ok && !c.Connected)
                {
                    e = NetworkError.WrongOperation;
                }
                if (e == NetworkError.Ok && (channelId < 0 || channelId >= host.Topology.DefaultConfig.Channels.Count))
                {
                    e = NetworkError.WrongChannel;
                }
                error = (byte)e;
                if (e != NetworkError.Ok)
                {
                    return false;
                }
            }
            byte[] frame = new byte[5 + size];
            BitConverter.GetBytes(size).CopyTo(frame, 0);
            frame[4] = (byte)channelId;
            Array.Copy(buffer, 0, frame, 5, size);
            try
            {
                lock (c.WriteLock)
                {
                    c.Tcp.GetStream().Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception)
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
        }

        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            lock (sync)
            {
                foreach (Host host in hosts.Values)
                {
                    if (host.Events.Count == 0)
                    {
                        continue;
                    }
                    Event ev = host.Events.Dequeue();
                    hostId = host.Id;
                    connectionId = ev.ConnectionId;
                    channelId = ev.ChannelId;
                    receivedSize = ev.Data == null ? 0 : ev.Data.Length;
                    error = (byte)ev.Error;
                    if (receivedSize > bufferSize)
                    {
                        error = (byte)NetworkError.MessageToLong;
                    }
                    else if (ev.Data != null)
                    {
                        Array.Copy(ev.Data, buffer, receivedSize);
                    }
                    return ev.Type;
                }
            }
            hostId = -1;
            connectionId = 0;
            channelId = 0;
            receivedSize = 0;
            error = (byte)NetworkError.Ok;
            return NetworkEventType.Nothing;
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            Connection c;
            lock (sync)
            {
                error = (byte)Find(hostId, connectionId, out Host host, out c);
                if (c == null)
                {
                    return false;
                }
                c.Closed = true;
                host.Connections.Remove(c.Id);
            }
            c.Tcp.Close();
            return true;
        }

        public static bool RemoveHost(int hostId)
        {
            List<Connection> closing;
            lock (sync)
            {
                if (!hosts.TryGetValue(hostId, out Host host))
                {
                    return false;
                }
                hosts.Remove(hostId);
                host.StopListening();
                closing = new List<Connection>(host.Connections.Values);
                foreach (Connection c in closing)
                {
                    c.Closed = true;
                }
                host.Connections.Clear();
            }
            foreach (Connection c in closing)
            {
                c.Tcp.Close();
            }
            return true;
        }

        public static void Shutdown()
        {
            List<int> ids;
            lock (sync)
            {
                ids = new List<int>(hosts.Keys);
            }
            foreach (int id in ids)
            {
                RemoveHost(id);
            }
        }

        static NetworkError Find(int hostId, int connectionId, out Host host, out Connection c)
        {
            c = null;
            if (!hosts.TryGetValue(hostId, out host))
            {
                return NetworkError.WrongHost;
            }
            if (!host.Connections.TryGetValue(connectionId, out c))
            {
                return NetworkError.WrongConnection;
            }
            return NetworkError.Ok;
        }

        static void StartThread(ThreadStart start)
        {
            new Thread(start) { IsBackground = true, Name = "NetworkTransport" }.Start();
        }

        static void AcceptLoop(Host host, TcpListener listener)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Connection c = null;
                lock (sync)
                {
                    if (host.Listener == listener && host.Connections.Count < host.Topology.MaxDefaultConnections)
                    {
                        tcp.NoDelay = true;
                        c = host.Add(tcp);
                        c.Connected = true;
                        host.Events.Enqueue(new Event(NetworkEventType.ConnectEvent, c.Id, 0, null, NetworkError.Ok));
                    }
                }
                if (c == null)
                {
                    tcp.Close();
                    continue;
                }
                StartThread(() => ReceiveLoop(host, c));
            }
        }

        static void ReceiveLoop(Host host, Connection c)
        {
            byte[] header = new byte[5];
            try
            {
                System.IO.Stream stream = c.Tcp.GetStream();
                while (true)
                {
                    stream.ReadExactly(header, 0, header.Length);
                    byte[] data = new byte[BitConverter.ToInt32(header, 0)];
                    stream.ReadExactly(data, 0, data.Length);
                    lock (sync)
                    {
                        if (c.Closed)
                        {
                            return;
                        }
                        host.Events.Enqueue(new Event(NetworkEventType.DataEvent, c.Id, header[4], data, NetworkError.Ok));
                    }
                }
            }
            catch (Exception)
            {
                // The peer closed the socket or it broke.
            }
            Drop(host, c, NetworkError.Ok);
        }

        static void Drop(Host host, Connection c, NetworkError error)
        {
            lock (sync)
            {
                if (!c.Closed)
                {
                    c.Closed = true;
                    host.Connections.Remove(c.Id);
                    host.Events.Enqueue(new Event(NetworkEventType.DisconnectEvent, c.Id, 0, null, error));
                }
            }
            c.Tcp.Close();
        }

        class Host
        {
            public readonly int Id;
            public readonly HostTopology Topology;
            public readonly Dictionary<int, Connection> Connections = new Dictionary<int, Connection>();
            public readonly Queue<Event> Events = new Queue<Event>();
            public TcpListener Listener;
            int nextConnectionId = 1;

            public Host(int id, HostTopology topology)
            {
                Id = id;
                Topology = topology;
            }

            public Connection Add(TcpClient tcp)
            {
                Connection c = new Connection(nextConnectionId++, tcp);
                Connections.Add(c.Id, c);
                return c;
            }

            public void StopListening()
            {
                Listener?.Stop();
                Listener = null;
            }
        }

        class Connection
        {
            public readonly int Id;
            public readonly TcpClient Tcp;
            public readonly object WriteLock = new object();
            public bool Connected;
            public bool Closed;

            public Connection(int id, TcpClient tcp)
            {
                Id = id;
                Tcp = tcp;
            }
        }

        readonly struct Event
        {
            public readonly NetworkEventType Type;
            public readonly int ConnectionId;
            public readonly int ChannelId;
            public readonly byte[] Data;
            public readonly NetworkError Error;

            public Event(NetworkEventType type, int connectionId, int channelId, byte[] data, NetworkError error)
            {
                Type = type;
                ConnectionId = connectionId;
                ChannelId = channelId;
                Data = data;
                Error = error;
            }
        }
    }
}
