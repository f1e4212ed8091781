// The start: a console program doing Unity's part for the game's scripts. It registers the scenes, starts the
// boot scene, runs the player loop in real time and reads commands (stdin or a file), one a line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Assets.Scripts;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const string Usage = "usage: Player [-v] [--data <folder>] [--playfab <folder>] [--server <address>:<port>] [<command file>]";

    /// <summary>
    /// Arguments are read left to right. An option that needs a value matches only when another
    /// argument follows it. Otherwise it falls to default, where its leading dash makes it a usage
    /// error.
    /// </summary>
    public static int Main(string[] args)
    {
        bool verbose = false;
        string script = null, data = null, playfab = null, server = "127.0.0.1:8888";
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "-v":
                    verbose = true;
                    break;
                case "--data" when i + 1 < args.Length:
                    data = args[++i];
                    break;
                case "--playfab" when i + 1 < args.Length:
                    playfab = Path.GetFullPath(args[++i]);
                    break;
                case "--server" when i + 1 < args.Length:
                    server = args[++i];
                    break;
                // Any other dash-led argument, or a second positional one, prints the usage line
                // and exits with code 2. The first positional argument becomes the command file.
                default:
                    if (args[i].StartsWith("-") || script != null)
                    {
                        Console.Error.WriteLine(Usage);
                        return 2;
                    }
                    script = args[i];
                    break;
            }
        }
        int colon = server.LastIndexOf(':');
        // The --data folder is made absolute and set here. Start receives null for its folder, so
        // Start leaves this value as it is.
        if (data != null)
        {
            EngineHost.DataPath = Path.GetFullPath(data);
        }
        // The folder has to exist before Player.log is opened inside it.
        Directory.CreateDirectory(Application.persistentDataPath);
        using StreamWriter log = new StreamWriter(Path.Combine(Application.persistentDataPath, "Player.log")) { AutoFlush = true };
        // With -v, every log write goes first to the file and then to stderr.
        EngineHost.LogWriter = verbose ? new Tee(log, Console.Error) : log;
        Start(null, playfab, server.Substring(0, colon), int.Parse(server.Substring(colon + 1)));

        TextReader input = script != null ? new StreamReader(script) : Console.In;
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // A background thread does the blocking reads, so the loop below never waits on input. At
        // end of input it queues "quit". As a background thread, it does not keep the process
        // alive.
        new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.Add("quit");
        }) { IsBackground = true }.Start();
        // Each pass runs at most one queued command, then calls Commands.Run(0f) whether or not a
        // line was waiting.
        while (!Commands.Quit && !EngineHost.QuitRequested)
        {
            if (lines.TryTake(out string line))
            {
                // Only lines from a command file are echoed, with "> " before their output; blank
                // lines are not echoed.
                if (script != null && line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line);
                }
                Console.Write(Commands.Execute(line));
            }
            Commands.Run(0f);
        }
        // Reset runs once the loop ends, whether Commands.Quit or EngineHost.QuitRequested stopped
        // it.
        EngineHost.Reset();
        return 0;
    }

    // Settings the stand-ins read, the scenes, and the boot scene started; tests call it too.
    public static void Start(string dataFolder, string playfabFolder, string serverAddress, int serverPort)
    {
        // A null folder keeps whatever EngineHost.DataPath already holds.
        if (dataFolder != null)
        {
            EngineHost.DataPath = dataFolder;
        }
        // Without a PlayFab folder, PlayFabStandIn keeps its data under the persistent data path.
        PlayFabStandIn.DataFolder = playfabFolder ?? Application.persistentDataPath;
        PlayFabStandIn.BuildName = GameParameters.PlayFabBuildName + GameParameters.ClientPlatform.BuildName;
        PlayFabStandIn.GameServerAddress = serverAddress;
        PlayFabStandIn.GameServerPort = serverPort;
        // Scenes must be registered before LoadScene(0) asks for index 0. The single Step(0f)
        // follows the load.
        Scenes.Register();
        SceneManager.LoadScene(0);
        EngineHost.Step(0f);
    }

    /// <summary>
    /// Each write goes to a, then to b. The Encoding is a's. TextWriter's other Write overloads
    /// fall back to Write(char), so they reach both writers as well.
    /// </summary>
    sealed class Tee : TextWriter
    {
        readonly TextWriter a, b;

        public Tee(TextWriter a, TextWriter b)
        {
            this.a = a;
            this.b = b;
        }

        public override System.Text.Encoding Encoding => a.Encoding;

        public override void Write(char value)
        {
            a.Write(value);
            b.Write(value);
        }

        public override void WriteLine(string value)
        {
            a.WriteLine(value);
            b.WriteLine(value);
        }
    }
}
