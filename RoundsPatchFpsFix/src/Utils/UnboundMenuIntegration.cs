/*
 * Adds this plugin's page to UnboundLib's in-game mods menu and builds its contents. Register
 * hands SetupMenu to Unbound.RegisterMenu, and SetupMenu fills the menu object passed to it with
 * three header text lines, then eight toggles. Each toggle starts from its FpsFixConfig entry's
 * current Value and writes the new state back. Only the frame pacing and physics toggles also call
 * EngineOptimizationPatch.ApplyEngineSettings right away; the other settings are only stored for
 * the patches to read. FpsFixConfig.Initialize has to run first, since the toggles read Value
 * without a null check.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Utils.UI;
using RoundsPatchFpsFix.Patches;

namespace RoundsPatchFpsFix.Utils
{
    internal static class UnboundMenuIntegration
    {
        public static void Register()
        {
            try
            {
                Unbound.RegisterMenu("FpsFix", null, SetupMenu, null, true);
                // The null-conditional operator skips logging when the plugin's Logger has not
                // been set.
                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] In-game MODS tab registered successfully.");
            }
            catch (Exception ex)
            {
                // A failed registration is only logged, so the plugin keeps running without the
                // menu page.
                RoundsPatchFpsFixPlugin.Logger?.LogWarning("[RoundsPatchFpsFix] RegisterMenu warning: " + ex.Message);
            }
        }

        private static void SetupMenu(GameObject menu)
        {
            try
            {
                // The last argument is the font size, and the created text object is discarded.
                MenuHandler.CreateText("ROUNDS PATCH FPS FIX (v1.0.5)", menu, out _, 55);
                MenuHandler.CreateText("Ultra high-FPS acceleration and combat bottleneck elimination", menu, out _, 28);
                // A single space makes a blank line as a spacer before the toggles.
                MenuHandler.CreateText(" ", menu, out _, 20);

                MenuHandler.CreateToggle(
                    FpsFixConfig.PauseGcDuringCombat.Value,
                    "Freeze Mono GC During Combat (Eliminates Micro-Stutter)",
                    menu,
                    (bool val) =>
                    {
                        // Setting Value raises the entry's change event and, with BepInEx's
                        // default save-on-set, writes the config file.
                        FpsFixConfig.PauseGcDuringCombat.Value = val;
                    },
                    30
                );

                MenuHandler.CreateToggle(
                    FpsFixConfig.SilenceCombatLogSpam.Value,
                    "Silence Bullet & Effect Debug Logs (Eliminates Disk I/O Lag)",
                    menu,
                    (bool val) =>
                    {
                        FpsFixConfig.SilenceCombatLogSpam.Value = val;
                    },
                    30
                );

                MenuHandler.CreateToggle(
                    FpsFixConfig.LimitAudioConcurrency.Value,
                    "Sonigon Audio Voice Limiter (Stops Audio Distortion & DSP Lag)",
                    menu,
                    (bool val) =>
                    {
                        FpsFixConfig.LimitAudioConcurrency.Value = val;
                    },
                    30
                );

                MenuHandler.CreateToggle(
                    FpsFixConfig.OptimizeRayCastTrails.Value,
                    "RayCastTrail Non-Alloc Physics (Eliminates 4800+ Heap Allocs/s)",
                    menu,
                    (bool val) =>
                    {
                        FpsFixConfig.OptimizeRayCastTrails.Value = val;
                    },
                    30
                );

                MenuHandler.CreateToggle(
                    FpsFixConfig.OptimizeBulletTrails.Value,
                    "Clamp Bullet Trail Lifetimes (Prevents Vertex Bloat & Draw Calls)",
                    menu,
                    (bool val) =>
                    {
                        FpsFixConfig.OptimizeBulletTrails.Value = val;
                    },
                    30
                );

                MenuHandler.CreateToggle(
                    FpsFixConfig.CleanMapDebrisAfterRound.Value,
                    "Purge Map Debris & Decals Between Rounds (Consistent 5-Round FPS)",
                    menu,
                    (bool val) =>
                    {
                        FpsFixConfig.CleanMapDebrisAfterRound.Value = val;
                    },
                    30
                );

                MenuHandler.CreateToggle(
                    FpsFixConfig.SmoothFramePacing.Value,
                    "Smooth 60 FPS Pacing (Prevents Intel iGPU Power Throttling)",
                    menu,
                    (bool val) =>
                    {
                        FpsFixConfig.SmoothFramePacing.Value = val;
                        // Calling ApplyEngineSettings after storing the value lets the change take
                        // effect without waiting for the next ApplyOptions call.
                        EngineOptimizationPatch.ApplyEngineSettings();
                    },
                    30
                );

                MenuHandler.CreateToggle(
                    FpsFixConfig.EnsurePhysicsStability.Value,
                    "Stable Box2D Physics Solver (Prevents Collision Explosion)",
                    menu,
                    (bool val) =>
                    {
                        FpsFixConfig.EnsurePhysicsStability.Value = val;
                        EngineOptimizationPatch.ApplyEngineSettings();
                    },
                    30
                );
            }
            catch (Exception ex)
            {
                // Logging the whole exception keeps the stack trace; an error partway leaves the
                // page with only the controls built before it.
                RoundsPatchFpsFixPlugin.Logger?.LogError($"[RoundsPatchFpsFix] Error building in-game menu: {ex}");
            }
        }
    }
}
