using BepInEx;
using Example;
using HarmonyLib;
using TZPPlus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// One game for all tests, as the example sets it up with both other mods loaded. Each test
/// writes the plugin's .cfg file and loads the plugin again from it (its earlier patches removed),
/// then starts a new round.
/// </summary>
public static class World
{
    private static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "tzpplus-tests-" + Environment.ProcessId);
    private static Host? _host;

    /// <param name="cfg">Lines of the .cfg file, such as "[General]" and "Heal per second = 7".</param>
    public static Host Start(params string[] cfg)
    {
        Paths.ConfigPath = ConfigFolder;
        Directory.CreateDirectory(ConfigFolder);
        File.WriteAllLines(Path.Combine(ConfigFolder, Plugin.GUID + ".cfg"), cfg);
        if (_host == null) _host = new Host(eladsHud: true, frailty: true);
        else
        {
            new Harmony("tests").UnpatchAll(Plugin.GUID);
            Host.LoadPlugin<Plugin>();
        }
        CustomHUD.StatusApi.Available = true;
        _host.Conditions!.conditions.Clear();
        _host.Round();
        return _host;
    }

    /// <summary>A Lethal Dose after a second of inhaling that ends at once, so withdrawal has begun.</summary>
    public static Host StartInWithdrawal(params string[] cfg)
    {
        var host = Start(cfg.Concat(new[] { "[Lethal Dose]", "Enable Lethal Dose = true", "Seconds of inhaling for Lethal Dose = 1", "Withdrawal seconds = 10" }).ToArray());
        host.Inhale(1.1f);
        host.Frame();
        Assert.True(LethalDose.InWithdrawal);
        return host;
    }
}
