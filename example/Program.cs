// The host's part, as Unity would be: tells the Unity stand-in which root behaviour each scene
// holds, loads 00_LogIn and runs frames. And the device: prints the screen (the active widgets'
// texts, the paths of active buttons) and takes typed input on standard input:
//   tap PATH          tap the object at PATH (e.g. LogIn/btn_login; CAPlay/PopBasic*/btn* for the newest popup's button;
//                     an object that is no button, e.g. a cell of the haven's field, is touched where it stands)
//   type PATH TEXT    enter TEXT into the input (or label) at PATH
//   wait [N]          run N frames (60)
//   screen            print the screen
//   quit
// The game server stand-in must be running: see the README.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class Example
{
    // Each scene: its name, its root behaviour, and the other behaviours its root object holds.
    static readonly string[][] Scenes =
    {
        new[] { "00_LogIn", "LogIn", "CALogo" }, new[] { "10_Lobby", "LobbyMain" }, new[] { "30_SimCore_", "SimMain" },
        new[] { "20_ActCore_", "AC" }, new[] { "90_Clear", "SceneClear" },
    };

    static void Main()
    {
        // By name, so the host runs while some root behaviours are still out of the build.
        Type[] types = typeof(CaGameLib.CONSTANT).Assembly.GetTypes();
        foreach (string[] scene in Scenes)
        {
            Type[] t = scene.Skip(1).Select(n => types.FirstOrDefault(x => x.Name == n && typeof(MonoBehaviour).IsAssignableFrom(x))).ToArray();
            if (t.All(x => x != null)) UnityHost.RegisterScene(scene[0], t[0], t.Skip(1).ToArray());
            else Console.WriteLine("scene " + scene[0] + ": " + string.Join(", ", scene.Skip(1)) + " not all in the build");
        }

        // The game's buttons carry NGUI's UIButton beside them, as its prefabs and scenes are made.
        UnityHost.RegisterCompanion(types.First(x => x.Name == "GSimpleButton"), typeof(UIButton));

        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CA_SERVER_URL")))
            Console.WriteLine("CA_SERVER_URL is not set: the game talks to its own server's address");
        UnityHost.LoadFirstScene("00_LogIn");
        Settle();
        PrintScreen();

        string line;
        while (!UnityHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            switch (w[0])
            {
                case "tap":
                    GameObject go = w.Length > 1 ? Find(w[1]) : null;
                    if (go == null) { Console.WriteLine("no active object at " + (w.Length > 1 ? w[1] : "(no path)")); continue; }
                    go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
                    if (!IsButton(go)) Touch(go);
                    break;
                case "type":
                    if (!Enter(w.Length > 1 ? Find(w[1]) : null, w.Length > 2 ? w[2] : "")) { Console.WriteLine("no input at " + (w.Length > 1 ? w[1] : "(no path)")); continue; }
                    break;
                case "wait":
                    UnityHost.Run(w.Length > 1 && int.TryParse(w[1], out int n) ? n : 60);
                    break;
                case "screen":
                    break;
                case "quit":
                    return;
                default:
                    Console.WriteLine("commands: tap PATH | type PATH TEXT | wait N | screen | quit");
                    continue;
            }
            Settle();
            PrintScreen();
        }
    }

    // Runs frames until nothing is pending: no request waits for its answer and the screen has
    // stayed the same for 30 frames, at most 600 frames. These frames take their time in real time
    // (1/60 s), as on a device: work the game does on threads of its own, such as unzipping, and
    // the server's answers keep pace with the game's time.
    static void Settle()
    {
        string last = null;
        int same = 0;
        UnityHost.RunUntil(() =>
        {
            string now = Screen();
            if (now != last) { last = now; same = 0; }
            else same++;
            if (UnityHost.PendingRequests > 0) return false;  // RunUntil waits a frame's time itself then
            if (same < 30) { System.Threading.Thread.Sleep(16); return false; }
            return true;
        }, 600);
    }

    static bool Enter(GameObject go, string text)
    {
        if (go == null) return false;
        UIInput input = go.GetComponent<UIInput>();
        if (input != null) { input.value = text; return true; }
        UILabel label = go.GetComponent<UILabel>();
        if (label != null) { label.text = text; return true; }
        return false;
    }

    // The active object at a path of names from a root object; a name ending in * stands for any
    // name it begins (the newest such object that holds the rest of the path: popups are numbered as they are made).
    static GameObject Find(string path)
    {
        return Find(UnityHost.RootObjects.ToList(), path.Split('/'), 0);
    }

    static GameObject Find(List<GameObject> level, string[] names, int at)
    {
        string name = names[at];
        foreach (GameObject g in Enumerable.Reverse(level))
        {
            if (g == null || !g.activeInHierarchy || !(g.name == name || name.EndsWith("*") && g.name.StartsWith(name.TrimEnd('*')))) continue;
            GameObject found = at == names.Length - 1 ? g : Find(Children(g).ToList(), names, at + 1);
            if (found != null) return found;
        }
        return null;
    }

    // Not a button: the finger touches the screen where the object is, as its root's camera shows it.
    static void Touch(GameObject go)
    {
        Camera camera = go.transform.root.GetComponentInChildren<Camera>(true);
        if (camera != null) UnityHost.Touch(camera.WorldToScreenPoint(go.transform.position));
    }

    static IEnumerable<GameObject> Children(GameObject go)
    {
        for (int i = 0; i < go.transform.childCount; i++) yield return go.transform.GetChild(i).gameObject;
    }

    static void PrintScreen()
    {
        Console.Write("---- screen ----\n" + Screen() + "----\n");
    }

    static string Screen()
    {
        var text = new System.Text.StringBuilder();
        foreach (GameObject go in UnityHost.RootObjects.ToList()) Print(go, go.name, text);
        return text.ToString();
    }

    static void Print(GameObject go, string path, System.Text.StringBuilder text)
    {
        if (go == null || !go.activeInHierarchy) return;
        UIInput input = go.GetComponent<UIInput>();
        UILabel label = go.GetComponent<UILabel>();
        if (input != null) text.Append("[input] " + path + (string.IsNullOrEmpty(input.value) ? "" : " = \"" + input.value + "\"") + "\n");
        else if (label != null && label.enabled && !string.IsNullOrEmpty(label.text)) text.Append("\"" + label.text + "\"  (" + path + ")\n");
        if (IsButton(go)) text.Append("[button] " + path + "\n");
        foreach (GameObject child in Children(go).ToList()) Print(child, path + "/" + child.name, text);
    }

    // A UIButton, or any enabled component that answers OnClick.
    static readonly Dictionary<Type, bool> clickable = new Dictionary<Type, bool>();

    static bool IsButton(GameObject go)
    {
        return go.GetComponents<Component>().Any(c => c != null && (!(c is Behaviour b) || b.enabled) && Clickable(c.GetType()));
    }

    static bool Clickable(Type t)
    {
        if (!clickable.TryGetValue(t, out bool yes))
        {
            yes = typeof(UIButton).IsAssignableFrom(t);
            MethodInfo m = t.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            yes = yes || (m != null && m.GetMethodBody()?.GetILAsByteArray().Length > 2); // not an empty OnClick
            clickable[t] = yes;
        }
        return yes;
    }
}
