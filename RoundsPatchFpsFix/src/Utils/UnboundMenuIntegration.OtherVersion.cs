/*
 * Adds an FpsFix page to UnboundLib's mod menu with one toggle per FpsFixConfig setting. Register
 * passes SetupMenu to Unbound.RegisterMenu, and SetupMenu builds the page's header text and
 * toggles. Each toggle writes straight to its ConfigEntry. The last two toggles also call
 * EngineOptimizationPatch.ApplyEngineSettings so the frame-rate and physics choices are applied at
 * once; the other toggles only change the stored value. FpsFixConfig.Initialize must have run
 * first, because SetupMenu reads each entry's Value without a null check.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnboundLib;
using UnboundLib.Utils.UI;
using RoundsPatchFpsFix;
using RoundsPatchFpsFix.Patches;

namespace RoundsPatchFpsFix.Utils
{
    internal static class UnboundMenuIntegration
    {
        /// <summary>
        /// An exception from RegisterMenu is logged as a warning and swallowed, so the plugin keeps
        /// running without the menu.
        /// </summary>
        public static void Register()
        {
            try
            {
                Unbound.RegisterMenu("FpsFix", null, SetupMenu, null, true);
                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] In-game MODS tab registered successfully.");
            }
            catch (System.Exception ex)
            {
                RoundsPatchFpsFixPlugin.Logger?.LogWarning($"[RoundsPatchFpsFix] RegisterMenu warning: {ex.Message}");
            }
        }

        /// <summary>
        /// One exception stops the page part-way: no toggle after the failing call is created, and
        /// the error is logged.
        /// </summary>
        private static void SetupMenu(GameObject menu)
        {
            try
            {
                // The version shown in this header is literal text, separate from the plugin's
                // ModVersion. The trailing number sets the text size.
                MenuHandler.CreateText("ROUNDS PATCH FPS FIX (v1.0.5)", menu, out _, 55);
                MenuHandler.CreateText("Ultra high-FPS acceleration and combat bottleneck elimination", menu, out _, 28);
                // A single-space line serves as a spacer between the header and the toggles.
                MenuHandler.CreateText(" ", menu, out _, 20);

                // Each toggle starts from the entry's current Value and uses text size 30. The
                // cast gives the lambda the UnityAction<bool> type that CreateToggle takes.
                MenuHandler.CreateToggle(
                    FpsFixConfig.PauseGcDuringCombat.Value,
                    "Freeze Mono GC During Combat (Eliminates Micro-Stutter)",
                    menu,
                    (UnityAction<bool>)((bool val) => FpsFixConfig.PauseGcDuringCombat.Value = val),
                    30);

                MenuHandler.CreateToggle(
                    FpsFixConfig.SilenceCombatLogSpam.Value,
                    "Silence Bullet & Effect Debug Logs (Eliminates Disk I/O Lag)",
                    menu,
                    (UnityAction<bool>)((bool val) => FpsFixConfig.SilenceCombatLogSpam.Value = val),
                    30);

                MenuHandler.CreateToggle(
                    FpsFixConfig.LimitAudioConcurrency.Value,
                    "Sonigon Audio Voice Limiter (Stops Audio Distortion & DSP Lag)",
                    menu,
                    (UnityAction<bool>)((bool val) => FpsFixConfig.LimitAudioConcurrency.Value = val),
                    30);

                MenuHandler.CreateToggle(
                    FpsFixConfig.OptimizeRayCastTrails.Value,
                    "RayCastTrail Non-Alloc Physics (Eliminates 4800+ Heap Allocs/s)",
                    menu,
                    (UnityAction<bool>)((bool val) => FpsFixConfig.OptimizeRayCastTrails.Value = val),
                    30);

                MenuHandler.CreateToggle(
                    FpsFixConfig.OptimizeBulletTrails.Value,
                    "Clamp Bullet Trail Lifetimes (Prevents Vertex Bloat & Draw Calls)",
                    menu,
                    (UnityAction<bool>)((bool val) => FpsFixConfig.OptimizeBulletTrails.Value = val),
                    30);

                MenuHandler.CreateToggle(
                    FpsFixConfig.CleanMapDebrisAfterRound.Value,
                    "Purge Map Debris & Decals Between Rounds (Consistent 5-Round FPS)",
                    menu,
                    (UnityAction<bool>)((bool val) => FpsFixConfig.CleanMapDebrisAfterRound.Value = val),
                    30);

                MenuHandler.CreateToggle(
                    FpsFixConfig.SmoothFramePacing.Value,
                    "Smooth 60 FPS Pacing (Prevents Intel iGPU Power Throttling)",
                    menu,
                    (UnityAction<bool>)((bool val) =>
                    {
                        // Value is set before ApplyEngineSettings runs, so the engine is
                        // configured from the new choice rather than the old one.
                        FpsFixConfig.SmoothFramePacing.Value = val;
                        EngineOptimizationPatch.ApplyEngineSettings();
                    }),
                    30);

                MenuHandler.CreateToggle(
                    FpsFixConfig.EnsurePhysicsStability.Value,
                    "Stable Box2D Physics Solver (Prevents Collision Explosion)",
                    menu,
                    (UnityAction<bool>)((bool val) =>
                    {
                        // The same order is kept here, so the physics solver settings are
                        // reapplied with the new value.
                        FpsFixConfig.EnsurePhysicsStability.Value = val;
                        EngineOptimizationPatch.ApplyEngineSettings();
                    }),
                    30);
            }
            catch (System.Exception ex)
            {
                RoundsPatchFpsFixPlugin.Logger?.LogError($"[RoundsPatchFpsFix] Error building in-game menu: {ex}");
            }
        }
    }
}
