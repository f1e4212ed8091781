// Stand-in for the game server program (a separate host this source does not hold): serves matches on
// 127.0.0.1 through NetworkServer and its room, and steps the engine stand-in, whose frames carry the PlayFab
// stand-in's answers. Usage: GameServer [port] [--countdown s] [--doom s] [--respawn s] [--data folder]
// (--data: the PlayFab stand-in's data folder, shared with the clients' state file).
using System;
using System.Threading;
using Assets.Scripts;
using PlayFab;
using UnityEngine;

namespace GameServer
{
    public static class GameServerProgram
    {
        public static void Main(string[] args)
        {
            int port = 8888;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--countdown":
                        RoomServerContext.CountdownSeconds = float.Parse(args[++i]);
                        break;
                    case "--doom":
                        RoomServerContext.DoomAfterSeconds = float.Parse(args[++i]);
                        break;
                    case "--respawn":
                        RoomServerContext.RespawnSeconds = float.Parse(args[++i]);
                        break;
                    case "--data":
                        PlayFabStandIn.DataFolder = args[++i];
                        break;
                    default:
                        port = int.Parse(args[i]);
                        break;
                }
            }
            using CancellationTokenSource stop = new CancellationTokenSource();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Cancel();
            };
            Run(port, stop.Token);
        }

        // Serves until the token is cancelled; tests run this on a thread of their own.
        public static void Run(int port, CancellationToken stop)
        {
            // Twice, as a client reaches its ranges: after the title data and again when the game scene wakes.
            GameParameters.UpdateConstants();
            GameParameters.UpdateConstants();
            RoomServerContext.Port = port;
            NetworkServer server = new NetworkServer(null);
            while (!stop.IsCancellationRequested)
            {
                server.FixedUpdate();
                EngineHost.Step(0.005f);
                Thread.Sleep(5);
            }
            server.DisconnectAllClients();
        }
    }
}
