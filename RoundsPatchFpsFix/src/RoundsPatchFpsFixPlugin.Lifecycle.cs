using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using RoundsPatchFpsFix.Patches;
using RoundsPatchFpsFix.Utils;

namespace RoundsPatchFpsFix
{
    public partial class RoundsPatchFpsFixPlugin
    {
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

            // Register custom AssemblyResolve handler to auto-resolve absent LocalZoom.dll from an embedded resource
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // Any failure while resolving returns null so the runtime falls back to its normal
                // resolution failure instead of throwing out of the handler.
                try
                {
                    AssemblyName aName = new AssemblyName(args.Name);
                    // Only LocalZoom is served; returning null for every other name leaves
                    // resolution to other handlers.
                    if (aName.Name.Equals("LocalZoom", StringComparison.OrdinalIgnoreCase))
                    {
                        using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("LocalZoom.dll"))
                        {
                            if (stream != null)
                            {
                                // A single Read call is assumed to fill the whole buffer; the
                                // bytes loaded are whatever one Read returned.
                                byte[] buffer = new byte[stream.Length];
                                stream.Read(buffer, 0, buffer.Length);
                                Logger.LogInfo("[RoundsPatchFpsFix] Auto-resolved missing LocalZoom assembly from memory stub.");
                                return Assembly.Load(buffer);
                            }
                        }
                    }
                }
                catch { }
                return null;
            };

            Logger.LogInfo($"[{ModName}] v{ModVersion} initializing high-FPS acceleration & performance pipeline...");

            // 1. Initialize configurations safely
            // Initialize user configuration
            try
            {
                // Each stage has its own try so a config failure still lets patches and engine
                // settings apply; later code checks the config entries for null for this reason.
                FpsFixConfig.Initialize(Config);
            }
            catch (Exception ex)
            {
                Logger.LogError($"[{ModName}] Error initializing config: {ex}");
            }

            // 2. Apply Harmony patches safely
            // Apply Harmony patches
            try
            {
                // The Harmony id is the plugin id, so patches from this instance can be told apart
                // from other mods' patches on the same methods.
                HarmonyInstance = new Harmony(ModId);
                // Apply all attribute-declared patches
                HarmonyInstance.PatchAll();
                // Apply targeted mod safety patches
                ModSafetyFixesPatch.Apply(HarmonyInstance);
            }
            catch (Exception ex)
            {
                Logger.LogError($"[{ModName}] Error applying Harmony patches: {ex}");
            }

            // 3. Apply engine settings safely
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
        /// Start runs after every plugin's Awake, so assemblies of mods loaded later exist by now
        /// for the second Apply call.
        /// </summary>
        private void Start()
        {
            // Apply targeted mod safety patches again at Start
            try
            {
                // Apply runs a second time here; it has to tolerate being called again after
                // Awake, and any failure is swallowed.
                ModSafetyFixesPatch.Apply(HarmonyInstance);
            }
            catch { }

            // Only initialize UnboundLib Menu if UnboundLib is installed to prevent vanilla TypeLoadException crash
            try
            {
                // Both plugin ids are checked so either registration of UnboundLib turns on the
                // menu.
                // Either GUID counts as UnboundLib being present.
                if (Chainloader.PluginInfos.ContainsKey("com.willis.rounds.unbound") || Chainloader.PluginInfos.ContainsKey("com.willis.rounds.unboundlib"))
                {
                    // Register UnboundLib hooks safely at runtime
                    EngineOptimizationPatch.RegisterUnboundHooks();
                    InitUnboundMenu();
                }
                else
                {
                    Logger.LogInfo("[RoundsPatchFpsFix] UnboundLib not detected; running standalone with optimal config.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"[RoundsPatchFpsFix] UnboundLib integration skipped: {ex.Message}");
            }
        }
    }
}
