using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using ObdeVex;
using UnityEngine;
using Object = UnityEngine.Object;

// The plugin's patches and state are process-wide: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh game start with the plugin loaded as its host loads it: the config file as a user wrote
/// it, Plugin.Awake, then the game's content woken. Disposing destroys the plugin's object.
/// </summary>
internal sealed class Loaded : IDisposable
{
    private readonly StringWriter _log = new StringWriter();
    private readonly TextWriter _console = Console.Out;
    private readonly GameObject _manager;

    public Loaded(string cfg = "")
    {
        PlayerLoop.Clear();
        UnityEngine.Random.InitState(1);
        // What the plugin keeps for the life of the process starts anew, as in a new game process.
        Traverse.Create(typeof(TamePatch)).Field("s_applied").SetValue(false);
        Traverse.Create(typeof(BreedingCaps)).Field<HashSet<string>>("s_reported").Value.Clear();
        Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
        File.WriteAllText(CfgPath, cfg);

        Console.SetOut(_log);
        _manager = new GameObject("BepInEx_Manager");
        _manager.AddComponent<Plugin>();
        Vanilla.Wake();
    }

    public static string CfgPath => Path.Combine("BepInEx", "config", Plugin.PluginGuid + ".cfg");

    public string Log => _log.ToString();

    public void Dispose()
    {
        Object.Destroy(_manager);
        Console.SetOut(_console);
    }
}
