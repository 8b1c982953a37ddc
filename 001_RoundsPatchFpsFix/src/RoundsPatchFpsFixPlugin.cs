using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using RoundsPatchFpsFix.Utils;
using RoundsPatchFpsFix.Patches;

namespace RoundsPatchFpsFix
{
    /// <summary>
    /// Soft dependency: when UnboundLib is installed it loads before this plugin, but this plugin
    /// still loads without it.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(ModId, ModName, ModVersion)]
    [BepInProcess("Rounds.exe")]
    public class RoundsPatchFpsFixPlugin : BaseUnityPlugin
    {
        public const string ModId = "com.ralbenix.rounds.patchfpsfix";
        public const string ModName = "RoundsPatchFpsFix";
        public const string ModVersion = "1.2.2";

        public static RoundsPatchFpsFixPlugin Instance { get; private set; }
        public static new BepInEx.Logging.ManualLogSource Logger { get; private set; }
        public static Harmony HarmonyInstance { get; private set; }

        /// <summary>
        /// Each step has its own try, so a failure in config, patching or engine settings never
        /// stops the steps after it. Config is bound first so the patches and engine settings read
        /// real entries; if binding fails the entries stay null, and each reader treats null as its
        /// own default.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Logger = base.Logger;
            Logger.LogInfo($"[{ModName}] v{ModVersion} initializing high-FPS acceleration & performance pipeline...");

            // Initialize user configuration
            try
            {
                FpsFixConfig.Initialize(Config);
            }
            catch (Exception ex)
            {
                Logger.LogError($"[{ModName}] Error initializing config: {ex}");
            }

            // Apply Harmony patches
            try
            {
                HarmonyInstance = new Harmony(ModId);
                HarmonyInstance.PatchAll();
            }
            catch (Exception ex)
            {
                Logger.LogError($"[{ModName}] Error applying Harmony patches: {ex}");
            }

            // Apply immediate engine targets
            try
            {
                EngineOptimizationPatch.ApplyEngineSettings();
            }
            catch (Exception ex)
            {
                Logger.LogError($"[{ModName}] Error applying engine optimizations: {ex}");
            }
        }

        /// <summary>
        /// This runs after Awake, so by now the chainloader has registered the other plugins and
        /// the UnboundLib check can see them.
        /// </summary>
        private void Start()
        {
            try
            {
                // Either GUID counts as UnboundLib being present.
                if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.willis.rounds.unbound") ||
                    BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.willis.rounds.unboundlib"))
                {
                    EngineOptimizationPatch.RegisterUnboundHooks();
                    InitUnboundMenu();
                }
                else
                {
                    Logger.LogInfo($"[{ModName}] UnboundLib not detected; running standalone with optimal config.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"[{ModName}] UnboundLib integration skipped: " + ex.Message);
            }
        }

        /// <summary>
        /// NoInlining keeps the UnboundLib types out of Start's body, so Start can still be
        /// compiled when the UnboundLib assembly is absent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitUnboundMenu()
        {
            UnboundMenuIntegration.Register();
        }
    }
}
