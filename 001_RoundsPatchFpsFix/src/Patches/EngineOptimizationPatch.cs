using System;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using RoundsPatchFpsFix.Utils;

namespace RoundsPatchFpsFix.Patches
{
    [HarmonyPatch]
    public static class EngineOptimizationPatch
    {
        private static bool isLogged;
        private static bool isCombatActive;
        private static bool hooksRegistered;

        /// <summary>
        /// Called from Awake, menu toggles, game options and main menu load. Each call writes the
        /// same values again.
        /// </summary>
        public static void ApplyEngineSettings()
        {
            try
            {
                // Keeps the game updating while unfocused.
                Application.runInBackground = true;
                // Unity ignores targetFrameRate while vSyncCount is above 0, so vSync is switched
                // off for both the 60 cap and unlocked.
                QualitySettings.vSyncCount = 0;

                // Smooth frame pacing config check
                if (FpsFixConfig.SmoothFramePacing != null && FpsFixConfig.SmoothFramePacing.Value)
                {
                    Application.targetFrameRate = 60;
                }
                else
                {
                    // Default to unlocked framerate (-1) to prevent frame pacing jitter, micro-stutters, and compositors conflicts
                    Application.targetFrameRate = -1;
                }

                // Restore Box2D / Unity 2D physics stability and bullet penetration fix
                // Massive speedup (Iterations 1 -> 2) causes tunneling & scenery penetration bugs at 450+ FPS under Linux.
                // Instead, we leave iteration defaults in Physics2D settings, and strictly maintain auto sync transform and callback fixes:
                Physics2D.autoSyncTransforms = true;
                // Unity reuses one Collision2D object for collision callbacks, so handlers must
                // not keep a reference to it after the callback returns.
                Physics2D.reuseCollisionCallbacks = true;

                // Logs only on the first call; later calls change settings without logging.
                if (!isLogged)
                {
                    isLogged = true;
                    RoundsPatchFpsFixPlugin.Logger?.LogInfo($"[RoundsPatchFpsFix] Engine settings active: targetFPS={(FpsFixConfig.SmoothFramePacing?.Value == true ? "60 (stable)" : "unlocked")}, autoSyncTransforms=true, LogSilence={(FpsFixConfig.SilenceCombatLogSpam?.Value == true ? "ON" : "OFF")}, AudioLimiter={(FpsFixConfig.LimitAudioConcurrency?.Value == true ? "ON" : "OFF")}, RayCastNonAlloc={(FpsFixConfig.OptimizeRayCastTrails?.Value == true ? "ON" : "OFF")}, TrailOptimizer={(FpsFixConfig.OptimizeBulletTrails?.Value == true ? "ON" : "OFF")}.");
                }
            }
            catch (Exception ex)
            {
                RoundsPatchFpsFixPlugin.Logger?.LogWarning($"[RoundsPatchFpsFix] Engine optimization note: {ex.Message}");
            }
        }

        /// <summary>
        /// isCombatActive pairs start and end: a repeated start is ignored, and of RoundEnd and
        /// GameEnd only the first end acts.
        /// </summary>
        public static void OnBattleStart()
        {
            if (isCombatActive) return;
            isCombatActive = true;

            AudioConcurrencyLimiterPatch.ResetThrottles();

            try
            {
                // A generation-0 collection right before the fight clears short-lived garbage.
                GC.Collect(0, GCCollectionMode.Optimized);
            }
            catch {}

            if (FpsFixConfig.SilenceCombatLogSpam != null && FpsFixConfig.SilenceCombatLogSpam.Value)
            {
                try
                {
                    // This turns off all Unity logging, not only bullet logs, until OnBattleEnd.
                    Debug.unityLogger.logEnabled = false;
                }
                catch {}
            }
        }

        public static void OnBattleEnd()
        {
            if (!isCombatActive) return;
            isCombatActive = false;

            try
            {
                // Logging is restored on every end, even if the silencer was turned off during the
                // battle.
                Debug.unityLogger.logEnabled = true;
            }
            catch {}

            // Purge leftover physics & wall decals from the match
            DecalCleanupPatch.PurgeMapDebris();

            AudioConcurrencyLimiterPatch.ResetThrottles();

            try
            {
                // The full collection and asset unload happen at round end, so that pause falls
                // outside the fight.
                GC.Collect();
                Resources.UnloadUnusedAssets();
            }
            catch {}
        }

        public static void RegisterUnboundHooks()
        {
            if (hooksRegistered) return;
            hooksRegistered = true;

            try
            {
                // Hooks expect coroutines; the wrappers do their work at once and then yield
                // break.
                GameModeManager.AddHook("BattleStart", gm => OnBattleStartHook(gm));
                GameModeManager.AddHook("RoundEnd", gm => OnBattleEndHook(gm));
                GameModeManager.AddHook("GameEnd", gm => OnBattleEndHook(gm));
                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] UnboundLib battle lifecycle hooks registered.");
            }
            catch (Exception ex)
            {
                RoundsPatchFpsFixPlugin.Logger?.LogWarning($"[RoundsPatchFpsFix] Could not register UnboundLib hooks: {ex.Message}");
            }
        }

        private static System.Collections.IEnumerator OnBattleStartHook(IGameModeHandler gm)
        {
            OnBattleStart();
            yield break;
        }

        private static System.Collections.IEnumerator OnBattleEndHook(IGameModeHandler gm)
        {
            OnBattleEnd();
            yield break;
        }

        [HarmonyPatch(typeof(MainMenuHandler), "Awake")]
        [HarmonyPostfix]
        public static void Postfix_MainMenu()
        {
            // Loading the main menu counts as a battle end, so logging comes back on if a match
            // was left mid-battle.
            OnBattleEnd();
            ApplyEngineSettings();
        }

        [HarmonyPatch(typeof(LowFrameRate), "OnJoinedRoom")]
        [HarmonyPrefix]
        public static bool Prefix_LowFrameRate()
        {
            return false;
        }

        [HarmonyPatch(typeof(Optionshandler), "ApplyOptions")]
        [HarmonyPostfix]
        public static void Postfix_ApplyOptions()
        {
            // As a postfix this runs after the game applies its own options, so these engine
            // values override the game's settings.
            ApplyEngineSettings();
        }
    }
}
