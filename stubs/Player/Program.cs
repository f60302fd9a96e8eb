// The host of the headless game: loads the boot scene, runs frames and reads typed commands
// (show, tap PATH, type TEXT, wait SECONDS, quit) from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

public static class Program
{
    public static int Main(string[] args)
    {
        string server = null, data = null;
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--server") server = args[++i];
            else if (args[i] == "--data") data = args[++i];
        }
        data = data ?? Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
        if (server == null) server = GameServer.Server.Start(0).url;
        NetworkSettings.serverUrl = server;
        EngineLoop.Configure(Path.GetFullPath(data));
        Debug.output = (type, text) => Console.WriteLine(text.Length > 300 ? text.Substring(0, 300) + " ..." : text);
        Console.WriteLine("[Player] data " + Application.persistentDataPath + ", server " + server);

        EngineLoop.Boot(Assembly.Load("Game"), "Boot");
        Run(0.5f);

        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "show": Show(); break;
                case "tap": Tap(arg); break;
                case "type": TypeText(arg); break;
                case "wait": Run(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("[Player] unknown command: " + command); break;
            }
        }
        return 0;
    }

    static void Run(float seconds)
    {
        float end = Time.time + seconds;
        while (Time.time < end && !Application.quitRequested) EngineLoop.Frame();
    }

    static IEnumerable<GameObject> Roots()
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    static bool IsKind(Component c, string typeName)
    {
        for (Type t = c.GetType(); t != null; t = t.BaseType)
            if (t.Name == typeName) return true;
        return false;
    }

    static IEnumerable<Component> Buttons()
    {
        foreach (GameObject root in Roots())
            foreach (Component c in root.GetComponentsInChildren<Component>())
                if (IsKind(c, "MyInputDetector") && ((Behaviour)c).enabled && Touchable(c)) yield return c;
    }

    /// <summary>A button whose own collider is switched off takes no touch, so it is not listed.</summary>
    static bool Touchable(Component button)
    {
        return button.GetComponents<Component>().OfType<Collider2D>().All(c => c.enabled);
    }

    /// <summary>The path, with "#N" added for the Nth button (N from 2) that shares a path with earlier ones.</summary>
    static List<(Component button, string path)> NamedButtons()
    {
        var named = new List<(Component, string)>();
        var seen = new Dictionary<string, int>();
        foreach (Component b in Buttons())
        {
            string path = PathOf(b.transform);
            seen[path] = seen.TryGetValue(path, out int n) ? n + 1 : 1;
            named.Add((b, seen[path] == 1 ? path : path + "#" + seen[path]));
        }
        return named;
    }

    static void Show()
    {
        foreach (GameObject root in Roots())
        {
            foreach (Component c in root.GetComponentsInChildren<Component>())
            {
                if (IsKind(c, "UILabel") && ((Behaviour)c).enabled)
                {
                    string text = c.GetType().GetProperty("text")?.GetValue(c) as string;
                    if (!string.IsNullOrEmpty(text)) Console.WriteLine("label " + PathOf(c.transform) + ": " + text.Replace("\n", " / "));
                }
                else if (IsKind(c, "UISprite") && ((Behaviour)c).enabled)
                {
                    string name = c.GetType().GetProperty("spriteName")?.GetValue(c) as string;
                    if (!string.IsNullOrEmpty(name)) Console.WriteLine("sprite " + PathOf(c.transform) + ": " + name);
                }
            }
        }
        foreach (var b in NamedButtons()) Console.WriteLine("button " + b.path);
    }

    static void Tap(string path)
    {
        List<Component> buttons = Buttons().ToList();
        Component target = NamedButtons().FirstOrDefault(b => b.path == path).button
            ?? (buttons.Count(b => b.name == path) == 1 ? buttons.First(b => b.name == path) : null);
        if (target == null)
        {
            Console.WriteLine("[Player] no button " + path);
            return;
        }
        PhysicsPin.target = target.GetComponents<Component>().FirstOrDefault(c => c is Collider2D || c is Collider);
        Vector2 position = new Vector2(Screen.width / 2f, Screen.height / 2f);
        foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
        {
            Input.currentTouches.Clear();
            Input.currentTouches.Add(new Touch { fingerId = 0, phase = phase, position = position, tapCount = 1 });
            EngineLoop.Frame();
        }
        Input.currentTouches.Clear();
        Run(0.5f);
        PhysicsPin.target = null;
    }

    static void TypeText(string text)
    {
        if (TouchScreenKeyboard.current == null)
        {
            Console.WriteLine("[Player] no keyboard is open");
            return;
        }
        TouchScreenKeyboard.current.Type(text);
        Run(0.5f);
    }
}
