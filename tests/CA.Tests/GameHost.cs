using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CA.Tests
{
    /// <summary>
    /// The program as a user runs it: the game-server stand-in on 127.0.0.1 (a free port) and the
    /// example host (a process of its own, so every run starts the game afresh), fed the typed
    /// commands (tap PATH, type PATH TEXT, wait N) and read back through the screens it prints.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        static Server shared;
        readonly Server own;
        readonly string url;

        public static string Root { get; } = FindRoot();

        /// <summary>The shipped reply of a path (stubs/GameServer/data/PATH.json), for a test to change and hand to a host of its own.</summary>
        public static string Data(string path) => File.ReadAllText(Path.Combine(Root, "stubs", "GameServer", "data", path + ".json"));

        /// <summary>The run's device folder (Application.persistentDataPath: PlayerPrefs, downloads).</summary>
        public readonly string DataPath = Directory.CreateTempSubdirectory("ca-data").FullName;

        /// <summary>The requests the server has answered, one line each ("POST /user -> 200 {...}").</summary>
        public List<string> ServerLog => (own ?? shared).Log;

        /// <param name="data">Replies that differ from the shipped data: (PATH, JSON), answered by a server of this host's own.</param>
        public GameHost(params (string path, string json)[] data) : this(null, data) { }

        /// <param name="serverUrl">Another address for the game to reach (e.g. one where no server listens).</param>
        public GameHost(string serverUrl, params (string path, string json)[] data) : this(serverUrl, null, data) { }

        /// <param name="prepare">Changes the copy of the server stand-in's folder (data/, cdn/) that a server of this host's own answers from.</param>
        public GameHost(Action<string> prepare) : this(null, prepare) { }

        GameHost(string serverUrl, Action<string> prepare, params (string path, string json)[] data)
        {
            if (data.Length > 0 || prepare != null) own = new Server(prepare, data);
            else shared ??= new Server(null);
            url = serverUrl ?? (own ?? shared).Url;
        }

        public void Dispose()
        {
            own?.Stop();
        }

        /// <summary>Starts the program, types the commands, and gives back each screen it printed (the first: after the start).</summary>
        public List<string> Play(params string[] commands)
        {
            string dll = Path.Combine(Root, "example", "bin", Config, "net10.0", "Example.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + dll + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            start.Environment["CA_SERVER_URL"] = url;
            start.Environment["CA_DATA_PATH"] = DataPath;
            using Process game = Process.Start(start);
            game.ErrorDataReceived += (s, e) => { };
            game.BeginErrorReadLine();
            foreach (string c in commands) game.StandardInput.WriteLine(c);
            game.StandardInput.WriteLine("quit");
            string output = game.StandardOutput.ReadToEnd();
            Assert.True(game.WaitForExit(120000), "the program did not end");
            return output.Split("---- screen ----\n").Skip(1).Select(x => x.Replace("----\n", "")).ToList();
        }

        /// <summary>Starts the program for commands typed one at a time (when a command depends on what the last screen shows).</summary>
        public Session Launch() => new Session(this);

        /// <summary>Starts the program, logs in and waits until the haven's screen is up (the session's Last).</summary>
        public Session InHaven()
        {
            var game = Launch();
            try
            {
                foreach (string c in LogIn().Append("wait 300")) game.Do(c);
                game.Until("/lb_haven_name)");
                return game;
            }
            catch { game.Dispose(); throw; }
        }

        /// <summary>The program running: Do types a command and gives back the screen printed after it.</summary>
        public sealed class Session : IDisposable
        {
            readonly Process game;
            readonly System.Collections.Concurrent.BlockingCollection<string> screens = new System.Collections.Concurrent.BlockingCollection<string>();

            /// <summary>The screen printed after the start.</summary>
            public readonly string First;

            /// <summary>The screen printed last.</summary>
            public string Last { get; private set; }

            internal Session(GameHost host)
            {
                string dll = Path.Combine(Root, "example", "bin", Config, "net10.0", "Example.dll");
                var start = new ProcessStartInfo("dotnet", "\"" + dll + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
                start.Environment["CA_SERVER_URL"] = host.url;
                start.Environment["CA_DATA_PATH"] = host.DataPath;
                game = Process.Start(start);
                game.ErrorDataReceived += (s, e) => { };
                game.BeginErrorReadLine();
                var screen = new System.Text.StringBuilder();
                bool inScreen = false;
                game.OutputDataReceived += (s, e) =>
                {
                    if (e.Data == null) { screens.CompleteAdding(); return; }
                    if (e.Data == "---- screen ----") { screen.Clear(); inScreen = true; }
                    else if (e.Data == "----") { screens.Add(screen.ToString()); inScreen = false; }
                    else if (inScreen) screen.Append(e.Data).Append('\n');
                    else if (e.Data.StartsWith("no ")) screens.Add(e.Data);     // "no active object at PATH": the answer instead of a screen
                };
                game.BeginOutputReadLine();
                Last = First = Next();
            }

            string Next()
            {
                Assert.True(screens.TryTake(out string screen, 120000), "no screen came");
                return screen;
            }

            /// <summary>Types the command; with shows, runs frames until the screen shows that text (see Until).</summary>
            public string Do(string command, string shows = null)
            {
                game.StandardInput.WriteLine(command);
                Last = Next();
                Assert.False(Last.StartsWith("no "), command + ": " + Last);
                return shows == null ? Last : Until(shows);
            }

            /// <summary>Runs frames (wait 60, at most that many times) until the screen shows the text; gives back that screen.</summary>
            public string Until(string text, int waits = 20)
            {
                for (int i = 0; !Last.Contains(text); i++)
                {
                    Assert.True(i < waits, "\"" + text + "\" is not on the screen:\n" + Last);
                    Do("wait 60");
                }
                return Last;
            }

            public void Dispose()
            {
                try { game.StandardInput.WriteLine("quit"); game.WaitForExit(10000); } catch (IOException) { }
                try { game.Kill(); } catch (InvalidOperationException) { }
                game.Dispose();
            }
        }

        /// <summary>The commands that log in from the login screen: agree to the terms, type the account, tap login.</summary>
        public static string[] LogIn(string id = "tester@ca.example", string pw = "secret123")
        {
            return new[] { "tap LogIn/button_check", "type LogIn/input_ID " + id, "type LogIn/input_PASS " + pw, "tap LogIn/btn_login" };
        }

#if DEBUG
        const string Config = "Debug";
#else
        const string Config = "Release";
#endif

        static string FindRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "CA.csproj"))) return dir.FullName;
            }
            throw new DirectoryNotFoundException("CA.csproj");
        }

        /// <summary>The game-server stand-in, run as the README says, on a free port.</summary>
        sealed class Server
        {
            readonly Process process;
            public readonly string Url;
            public readonly List<string> Log = new List<string>();

            public Server(Action<string> prepare, params (string path, string json)[] data)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                string home = Path.Combine(Root, "stubs", "GameServer");
                string dll = Path.Combine(home, "bin", Config, "net10.0", "GameServer.dll");
                var start = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port) { RedirectStandardOutput = true, UseShellExecute = false };
                if (data.Length > 0 || prepare != null)
                {
                    string root = Directory.CreateTempSubdirectory("ca-server").FullName;
                    foreach (string dir in new[] { "data", "cdn" })
                    {
                        foreach (string file in Directory.GetFiles(Path.Combine(home, dir), "*", SearchOption.AllDirectories))
                        {
                            string to = Path.Combine(root, Path.GetRelativePath(home, file));
                            Directory.CreateDirectory(Path.GetDirectoryName(to));
                            File.Copy(file, to);
                        }
                    }
                    foreach (var (path, json) in data) File.WriteAllText(Path.Combine(root, "data", path + ".json"), json);
                    prepare?.Invoke(root);
                    start.Environment["CA_SERVER_ROOT"] = root;
                }
                var listening = new System.Threading.ManualResetEventSlim();
                process = Process.Start(start);
                process.OutputDataReceived += (s, e) => { if (e.Data == null) return; lock (Log) Log.Add(e.Data); listening.Set(); };
                process.BeginOutputReadLine();
                Assert.True(listening.Wait(30000), "the game server did not start");
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
                Url = "http://127.0.0.1:" + port + "/";
            }

            public void Stop()
            {
                try { process.Kill(); } catch (InvalidOperationException) { }
            }
        }
    }
}
