using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using RoundsPatchFpsFix;
using UnboundLib;
using UnityEngine;
using Xunit;

// Harmony patches and the plug-in's static state are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoundsPatchFpsFix.Tests
{
    /// <summary>
    /// Loads the plug-in once per process as the chainloader does: UnboundLib first, then the
    /// plug-in added to a GameObject (its Awake runs), each registered, then Start.
    /// </summary>
    internal static class Host
    {
        private static readonly Lazy<RoundsPatchFpsFixPlugin> Loaded = new Lazy<RoundsPatchFpsFixPlugin>(Load);

        public static RoundsPatchFpsFixPlugin Plugin => Loaded.Value;

        public static string ConfigFilePath => Path.Combine(Paths.ConfigPath, RoundsPatchFpsFixPlugin.ModId + ".cfg");

        private static RoundsPatchFpsFixPlugin Load()
        {
            Paths.ConfigPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            File.Delete(ConfigFilePath);
            Unbound unbound = new GameObject("UnboundLib").AddComponent<Unbound>();
            Chainloader.PluginInfos[unbound.Info.Metadata.GUID] = unbound.Info;
            GameObject manager = new GameObject("BepInEx_Manager");
            RoundsPatchFpsFixPlugin plugin = manager.AddComponent<RoundsPatchFpsFixPlugin>();
            Chainloader.PluginInfos[RoundsPatchFpsFixPlugin.ModId] = plugin.Info;
            manager.SendMessage("Start");
            return plugin;
        }

        /// <summary>
        /// Holds the key while the action runs.
        /// </summary>
        public static void Hold(KeyCode key, Action action)
        {
            Input.SetKey(key, true);
            try
            {
                action();
            }
            finally
            {
                Input.SetKey(key, false);
            }
        }

        /// <summary>
        /// Runs the action with the console captured and returns what it printed.
        /// </summary>
        public static string Console(Action action)
        {
            TextWriter original = System.Console.Out;
            StringWriter capture = new StringWriter();
            System.Console.SetOut(capture);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(original);
            }
            return capture.ToString();
        }
    }
}
