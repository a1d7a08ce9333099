using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CA.Tests
{
    /// <summary>
    /// The program as a user runs it: the game-server stand-in on 127.0.0.1 (a free port), the scenes
    /// registered as example/ does, and the screen read and tapped as the example's device does.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        static Process server;
        static string serverUrl;

        public static string Root { get; } = FindRoot();

        public GameHost()
        {
            StartServer();
            Environment.SetEnvironmentVariable("CA_SERVER_URL", serverUrl);
            Environment.SetEnvironmentVariable("CA_DATA_PATH", Directory.CreateTempSubdirectory("ca-data").FullName);
            UnityHost.Reset();
            Type[] types = typeof(CaGameLib.CONSTANT).Assembly.GetTypes();
            Type T(string name) => types.First(t => t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t));
            UnityHost.RegisterCompanion(types.First(x => x.Name == "GSimpleButton"), typeof(UIButton));
            UnityHost.RegisterScene("00_LogIn", T("LogIn"), T("CALogo"));
            foreach (var (scene, root) in new[] { ("10_Lobby", "LobbyMain"), ("30_SimCore_", "SimMain"), ("20_ActCore_", "AC"), ("90_Clear", "SceneClear") })
            {
                Type t = types.FirstOrDefault(x => x.Name == root && typeof(MonoBehaviour).IsAssignableFrom(x));
                if (t != null) UnityHost.RegisterScene(scene, t);
            }
        }

        public void Dispose()
        {
            UnityHost.Reset();
        }

        static string FindRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "CA.csproj"))) return dir.FullName;
            }
            throw new DirectoryNotFoundException("CA.csproj");
        }

        static void StartServer()
        {
            if (server != null && !server.HasExited) return;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string dll = Directory.GetFiles(Path.Combine(Root, "stubs", "GameServer", "bin"), "GameServer.dll", SearchOption.AllDirectories).First();
            server = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port) { RedirectStandardOutput = true, UseShellExecute = false });
            server.StandardOutput.ReadLine();
            server.OutputDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { server.Kill(); } catch { } };
            serverUrl = "http://127.0.0.1:" + port + "/";
        }

        /// <summary>Runs frames until the condition holds (replies from the server take real time).</summary>
        public bool RunUntil(Func<bool> condition, int maxFrames = 3000)
        {
            var watch = Stopwatch.StartNew();
            return UnityHost.RunUntil(() =>
            {
                if (condition()) return true;
                System.Threading.Thread.Sleep(watch.ElapsedMilliseconds > 20000 ? 50 : 0);
                return watch.ElapsedMilliseconds > 30000;
            }, maxFrames) && condition();
        }

        public void LoadLogIn()
        {
            UnityHost.LoadFirstScene("00_LogIn");
        }

        public bool Shows(string text) => Texts().Any(t => t.Contains(text));

        /// <summary>The texts of the active labels and inputs, as the example's screen prints them.</summary>
        public List<string> Texts()
        {
            var list = new List<string>();
            foreach (GameObject go in All())
            {
                UIInput input = go.GetComponent<UIInput>();
                UILabel label = go.GetComponent<UILabel>();
                if (input != null) list.Add(input.value);
                else if (label != null && label.enabled && !string.IsNullOrEmpty(label.text)) list.Add(label.text);
            }
            return list;
        }

        public IEnumerable<GameObject> All()
        {
            var stack = new Stack<GameObject>(UnityHost.RootObjects.Reverse());
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                if (go == null || !go.activeInHierarchy) continue;
                yield return go;
                for (int i = go.transform.childCount - 1; i >= 0; i--) stack.Push(go.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>The active object at a path of names from a root object, as the example's "tap PATH".</summary>
        public GameObject Find(string path)
        {
            GameObject found = null;
            IEnumerable<GameObject> level = UnityHost.RootObjects;
            foreach (string name in path.Split('/'))
            {
                found = level.FirstOrDefault(g => g != null && g.name == name && g.activeInHierarchy);
                if (found == null) return null;
                level = Enumerable.Range(0, found.transform.childCount).Select(i => found.transform.GetChild(i).gameObject);
            }
            return found;
        }

        public void Tap(string path)
        {
            GameObject go = Find(path);
            Assert.True(go != null, "no active object at " + path);
            go.SendMessage("OnClick");
        }

        public void Type(string path, string text)
        {
            Find(path).GetComponent<UIInput>().value = text;
        }
    }
}
