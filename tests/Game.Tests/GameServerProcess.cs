/*
 * Starts the GameServer.dll build under dotnet in its own process, finds a free loopback port, and
 * drives a scripted client over NetworkTransport. Client connects a websocket host and waits for
 * the transport's connect event. It then sends CONNECT, reads its ship slot from the
 * SetPlayerShipNumber reply and sends READY. After that, Send and Report push compressed text, and
 * Wait and Occ pull decoded messages from a list of received text. Wait discards every message up
 * to the one it returns, so callers must ask for messages in the order the server sends them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Scripts;
using UnityEngine.Networking;
using Xunit;
using static Assets.Scripts.ObjectControlCommand;

// The stand-in game server's process on a free port, and a scripted player that speaks NetworkClient's side of the
// protocol through the transport with the game's own ObjectControlCommand and Compression.
public static class GameServerProcess
{
    internal static int FreePort()
    {
        // Binding port 0 lets the operating system choose an unused port; the listener is stopped
        // before returning so the caller can bind that port itself.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int free = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return free;
    }

    // The stand-in game server in a process of its own, once it says it is up.
    internal static Process StartProcess(params string[] args)
    {
        // Standard output must be redirected for OutputDataReceived and BeginOutputReadLine to
        // deliver the server's lines.
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // The server DLL is looked up next to the test assembly; ArgumentList passes each argument
        // separately, so no quoting is needed.
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
        foreach (string arg in args)
        {
            start.ArgumentList.Add(arg);
        }
        Process server = Process.Start(start);
        using ManualResetEventSlim up = new ManualResetEventSlim();
        // The handler is attached before BeginOutputReadLine starts reading, so the startup line
        // cannot arrive before anyone listens for it.
        server.OutputDataReceived += (s, e) =>
        {
            if (e.Data?.Contains("Game server on") == true)
            {
                up.Set();
            }
        };
        server.BeginOutputReadLine();
        // A server that never prints its startup line within 20 seconds fails the test instead of
        // leaving it hanging.
        Assert.True(up.Wait(20000));
        return server;
    }

    internal class Client
    {
        readonly int host;
        readonly int conn;
        readonly byte[] buf = new byte[GameParameters.MaxPacketSize];
        /// <summary>
        /// Decoded messages in arrival order that no Wait call has consumed yet.
        /// </summary>
        readonly List<string> got = new List<string>();
        public int Slot;

        public Client(int port, string name, string playfabId = null)
        {
            ConnectionConfig config = new ConnectionConfig();
            // A single ReliableSequenced channel, which becomes channel 0, the one Send uses.
            config.AddChannel(QosType.ReliableSequenced);
            host = NetworkTransport.AddWebsocketHost(new HostTopology(config, 1), port);
            // The error code is not read; Wait("CONNECTED") confirms the connection instead and
            // throws if it never comes.
            conn = NetworkTransport.Connect(host, "127.0.0.1", port, 0, out byte error);
            Wait("CONNECTED");
            Send($"CONNECT:{Guid.NewGuid()};X;False;False");
            // The "S:" reply is parsed as an ObjectControlCommand, and its SpaceObjectId is the
            // slot that Report later stamps on every position.
            Slot = Occ("S:", o => o.Command == eCommand.SetPlayerShipNumber).SpaceObjectId;
            // Without a playfabId, the name is prefixed with "pf", so a client named Bo reports
            // pfBo.
            Send($"READY:{name} (ship,skin,thr,ion,ex,bul,boo,0,0);{playfabId ?? "pf" + name}");
        }

        public void Send(string msg)
        {
            // Outgoing messages carry no header before the compressed bytes, unlike incoming ones,
            // which Pump splits at the first ':'.
            byte[] c = Compression.CompressToByte(Encoding.UTF8.GetBytes(msg));
            NetworkTransport.Send(host, conn, 0, c, c.Length, out byte error);
        }

        public void Report(AllShipsPositionsClass pos)
        {
            Send("OCCINPUT:" + new ObjectControlCommand(Slot, pos).Serialize());
        }

        void Pump()
        {
            NetworkEventType t;
            // Drains every pending event on each call until the transport reports Nothing; events
            // other than connect and data are dropped.
            while ((t = NetworkTransport.ReceiveFromHost(host, out int c, out int ch, buf, buf.Length, out int size, out byte e)) != NetworkEventType.Nothing)
            {
                if (t == NetworkEventType.ConnectEvent)
                {
                    got.Add("CONNECTED");
                }
                else if (t == NetworkEventType.DataEvent)
                {
                    // Incoming data start with a text header ending at the first ':'. For "0:"
                    // followed by the payload, i is 1, so decompression starts at offset 2 with
                    // length size - 2.
                    int i = Array.IndexOf(buf, (byte)':');
                    got.Add(Compression.DecompressToString(buf, i + 1, size - i - 1));
                }
            }
        }

        public string Wait(string prefix, Func<string, bool> match = null)
        {
            // Up to 500 polls 10 ms apart, so roughly five seconds plus the time spent pumping.
            for (int n = 0; n < 500; n++)
            {
                Pump();
                string m = got.FirstOrDefault(s => s.StartsWith(prefix) && (match == null || match(s)));
                if (m != null)
                {
                    // Removes the match and every earlier message, so a message skipped here
                    // cannot be waited for later.
                    got.RemoveRange(0, got.IndexOf(m) + 1);
                    return m;
                }
                Thread.Sleep(10);
            }
            // The timeout message lists what is still held, each entry cut to 60 characters, to
            // show what arrived instead.
            throw new Exception($"no {prefix} in: " + string.Join(" | ", got.Select(s => s.Substring(0, Math.Min(60, s.Length)))));
        }

        public ObjectControlCommand Occ(string prefix, Func<ObjectControlCommand, bool> match)
        {
            // The filter sees each candidate parsed from the text after the prefix; the chosen
            // message is then parsed again to return it.
            string m = Wait(prefix, s => match(CreateFromSerial(s.Substring(prefix.Length))));
            return CreateFromSerial(m.Substring(prefix.Length));
        }
    }
}
