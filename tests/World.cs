using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts every test from a new world: no objects, empty PlayerPrefs in a temporary file, and the
/// example's scenes registered. Menu() and City() start the game as the player does.
/// </summary>
public static class World
{
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "city-tests-" + Environment.ProcessId);

    static World()
    {
        Directory.CreateDirectory(Path.Combine(Dir, "Assets", "Resources"));
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Dir, "PlayerPrefs.json"));
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(Dir, "Assets"));
        Scenes.Register();
    }

    public static string Relations { get { return Path.Combine(Dir, "Assets", "Resources", "Relations.bytes"); } }

    /// <summary>Destroys everything and forgets what Immortal has kept, keeping PlayerPrefs when asked.</summary>
    public static void New(bool keepPrefs = false)
    {
        Host.Reset();
        if (!keepPrefs) PlayerPrefs.DeleteAll();
        typeof(Immortal).GetField("loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        File.Delete(Relations);
    }

    public static void Menu(bool keepPrefs = false)
    {
        New(keepPrefs);
        Host.LoadScene(0);
        Host.Frames(1);
    }

    /// <summary>Menu, Start, then frames until the first traffic pass shows the player's HUD.</summary>
    public static void City(bool keepPrefs = false)
    {
        Menu(keepPrefs);
        Run("click Canvas/MainMenuPanel/Start");
        for (int i = 0; i < 400 && !(PlayerCanvas.singleton && PlayerCanvas.singleton.gameObject.activeSelf && !MainMenu.m_singleton); i++) Host.Frames(1);
    }

    public static string Run(string command) { return Program.Run(command); }
    public static GameObject Find(string path) { return Program.Find(path); }
    public static T Get<T>(string path) { return Find(path).GetComponent<T>(); }
    public static T[] All<T>() where T : Object { return Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

    /// <summary>What the game prints while action runs.</summary>
    public static string Output(Action action)
    {
        var old = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        try { action(); }
        finally { Console.SetOut(old); }
        return w.ToString();
    }
}
