using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using ItemRoulette.Core.Modules;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test runs in a fresh game: a process of its own, started on this assembly, in which the
/// stand-ins, Harmony and the plug-in start with fresh statics.
/// </summary>
public abstract class GameTest
{
    protected const string PatcherGuid = "com.itemroulettepatcher.fixes";

    private static bool _inFreshGame;

    protected StringWriter Log;

    /// <summary>Runs one test in this process: tests.dll CLASS METHOD.</summary>
    public static int Main(string[] args)
    {
        _inFreshGame = true;
        Type type = typeof(GameTest).Assembly.GetType(args[0]);
        try
        {
            type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
            return 0;
        }
        catch (TargetInvocationException e)
        {
            Console.Error.WriteLine(e.InnerException);
            return 1;
        }
    }

    /// <summary>Runs the calling test again in a fresh game; false when already in one.</summary>
    protected bool InFreshGame([CallerMemberName] string test = null)
    {
        if (_inFreshGame)
        {
            return false;
        }

        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardError = true };
        start.ArgumentList.Add(GetType().Assembly.Location);
        start.ArgumentList.Add(GetType().FullName);
        start.ArgumentList.Add(test);
        using Process game = Process.Start(start);
        string error = game.StandardError.ReadToEnd();
        game.WaitForExit();
        Assert.True(game.ExitCode == 0, error);
        return true;
    }

    /// <summary>Loads the plug-ins as example/ does: all of them unless named.</summary>
    protected void Load(params string[] assemblies)
    {
        Console.SetOut(Log = new StringWriter());
        Chainloader.Start(assemblies.Length > 0 ? assemblies : new[] { "ItemRoulette", "RiskOfOptions", "ItemQualities", "ItemRoulettePatcher" });
    }

    /// <summary>The patcher's entry, as bound by the patcher (binding again returns it).</summary>
    protected static ConfigEntry<bool> Option(string section, string key) =>
        Chainloader.PluginInfos[PatcherGuid].Instance.Config.Bind(section, key, false, "");

    protected int Logged(string text) => Log.ToString().Split(text).Length - 1;

    protected static void Frames(int count, float seconds = 0.25f)
    {
        for (int i = 0; i < count; i++)
        {
            PlayerLoop.RunFrame(seconds);
        }
    }

    /// <summary>True when both gated modules are on, false when both are off.</summary>
    protected static bool? RouletteOn =>
        ModuleManager.Modules.All(m => m.Active) ? true : ModuleManager.Modules.Any(m => m.Active) ? null : false;

    /// <summary>Methods that the patcher has patched.</summary>
    protected static int PatchedMethods =>
        Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Contains(PatcherGuid));
}
