using HarmonyLib;
using UnityEngine;
using UnityEngine.Scripting;
using RoundsPatchFpsFix.Utils;
using UnboundLib.GameModes;

namespace RoundsPatchFpsFix.Patches
{
    /// <summary>
    /// Settings applied from the main menu, and combat hooks that pause GC and logging. The three
    /// flags are static, so they live for the whole process.
    /// </summary>
    [HarmonyPatch]
    public static partial class EngineOptimizationPatch
    {
        /// <summary>
        /// Only the first call logs; ApplyEngineSettings runs again each time the main menu loads.
        /// </summary>
        private static bool isLogged = false;
        /// <summary>
        /// Pairs each start with one end, so a second start or end never runs twice. This matters
        /// because several end hooks can fire for one battle.
        /// </summary>
        private static bool isCombatActive = false;
        private static bool hooksRegistered = false;

        /// <summary>
        /// Any exception is logged as a warning and never thrown. Settings set before the failure
        /// stay applied.
        /// Called from Awake, menu toggles, game options and main menu load. Each call writes the
        /// same values again.
        /// </summary>
        public static void ApplyEngineSettings()
        {
            try
            {
                // 1. Keep running in background
                // Keeps the game updating while unfocused.
                Application.runInBackground = true;
                
                // 2. Force VSync unlimited
                // Unity ignores targetFrameRate while vSyncCount is above 0, so vSync is switched
                // off for both the 60 cap and unlocked.
                QualitySettings.vSyncCount = 0;

                // 3. Frame pacing: fixed 60 FPS cap or unlocked
                // Smooth frame pacing config check
                if (FpsFixConfig.SmoothFramePacing != null && FpsFixConfig.SmoothFramePacing.Value)
                {
                    // The 60 FPS cap only takes effect because vSyncCount is 0; while VSync is on,
                    // Unity ignores targetFrameRate.
                    Application.targetFrameRate = 60; // Stable 60 FPS limit
                }
                else
                {
                    // -1 lets the platform choose the frame rate.
                    // Default to unlocked framerate (-1) to prevent frame pacing jitter, micro-stutters, and compositors conflicts
                    Application.targetFrameRate = -1; // Unlimited (up to display refresh rate)
                }

                // 4. Configure internal Physics sync
                // Restore Box2D / Unity 2D physics stability and bullet penetration fix
                // Massive speedup (Iterations 1 -> 2) causes tunneling & scenery penetration bugs at 450+ FPS under Linux.
                if (FpsFixConfig.EnsurePhysicsStability != null && FpsFixConfig.EnsurePhysicsStability.Value)
                {
                    // These values apply only when the option is on. Turning it off later does not
                    // put back the engine's earlier values.
                    Physics2D.autoSyncTransforms = true;
                    Physics2D.velocityIterations = 8;
                    Physics2D.positionIterations = 3;
                    Physics2D.reuseCollisionCallbacks = false;
                }

                // The log reads each config value at most once, so changing it later is not shown
                // here.
                // Logs only on the first call; later calls change settings without logging.
                if (!isLogged)
                {
                    isLogged = true;
                    RoundsPatchFpsFixPlugin.Logger?.LogInfo($"[RoundsPatchFpsFix] Engine settings active: targetFPS={(FpsFixConfig.SmoothFramePacing?.Value == true ? "60 (stable)" : "unlocked")}, autoSyncTransforms=true, GC_CombatPause={(FpsFixConfig.PauseGcDuringCombat?.Value == true ? "ON" : "OFF")}, LogSilence={(FpsFixConfig.SilenceCombatLogSpam?.Value == true ? "ON" : "OFF")}, AudioLimiter={(FpsFixConfig.LimitAudioConcurrency?.Value == true ? "ON" : "OFF")}, RayCastNonAlloc={(FpsFixConfig.OptimizeRayCastTrails?.Value == true ? "ON" : "OFF")}, TrailOptimizer={(FpsFixConfig.OptimizeBulletTrails?.Value == true ? "ON" : "OFF")}.");
                }
            }
            catch (System.Exception ex)
            {
                RoundsPatchFpsFixPlugin.Logger?.LogWarning($"[RoundsPatchFpsFix] Engine optimization note: {ex.Message}");
            }
        }

        /// <summary>
        /// Throttles are cleared before any optional step, so they reset even when GC and logging
        /// are left alone.
        /// isCombatActive pairs start and end: a repeated start is ignored, and of RoundEnd and
        /// GameEnd only the first end acts.
        /// </summary>
        public static void OnBattleStart()
        {
            if (isCombatActive) return;
            isCombatActive = true;

            // Clear sonigon throttle ledger
            AudioConcurrencyLimiterPatch.ResetThrottles();

            try
            {
                // A generation-0 collection right before the fight clears short-lived garbage.
                System.GC.Collect(0, System.GCCollectionMode.Optimized);
            }
            catch { }

            // Disable the garbage collector during active combat if configured (avoids mid-combat GC stutter spikes)
            if (FpsFixConfig.PauseGcDuringCombat != null && FpsFixConfig.PauseGcDuringCombat.Value)
            {
                // Setting the GC mode can throw on platforms that don't support it. The failure is
                // swallowed so logging can still be silenced.
                try
                {
                    GarbageCollector.GCMode = GarbageCollector.Mode.Disabled;
                }
                catch { }
            }

            // Silence Unity debug logging spam during battle
            if (FpsFixConfig.SilenceCombatLogSpam != null && FpsFixConfig.SilenceCombatLogSpam.Value)
            {
                try
                {
                    // This turns off all Unity logging, not only bullet logs, until OnBattleEnd.
                    Debug.unityLogger.logEnabled = false;
                }
                catch { }
            }
        }

        /// <summary>
        /// Logging is restored without checking the config. This way it comes back even if the
        /// option changed during the battle.
        /// </summary>
        public static void OnBattleEnd()
        {
            if (!isCombatActive) return;
            isCombatActive = false;

            // Restore logger
            // Logging is restored on every end, even if the silencer was turned off during the
            // battle.
            try
            {
                Debug.unityLogger.logEnabled = true;
            }
            catch { }

            // Re-enable and sweep garbage
            // Purge leftover physics & wall decals from the match
            DecalCleanupPatch.PurgeMapDebris();
            // Throttles are cleared on both start and end, so an old ledger never carries into the
            // menu or the next point.
            AudioConcurrencyLimiterPatch.ResetThrottles();

            // GC is re-enabled without checking the config, so it comes back even if the option
            // was turned off mid-battle.
            try
            {
                GarbageCollector.GCMode = GarbageCollector.Mode.Enabled;
            }
            catch { }

            try
            {
                // Runs a collection right away to clear the garbage built up while GC was
                // paused, while the game is between battles.
                // The full collection and asset unload happen at round end, so that pause falls
                // outside the fight.
                System.GC.Collect();
                Resources.UnloadUnusedAssets();
            }
            catch { }
        }

        /// <summary>
        /// Registers only once. The flag is set before AddHook, so a failed registration is never
        /// tried again.
        /// </summary>
        public static void RegisterUnboundHooks()
        {
            if (hooksRegistered) return;
            hooksRegistered = true;

            try
            {
                // Hook battle start and end lifecycle events
                // Hooks expect coroutines; the wrappers do their work at once and then yield
                // break.
                GameModeManager.AddHook("BattleStart", OnBattleStartHook);
                // PointEnd, RoundEnd and GameEnd all call the end handler. The isCombatActive
                // check makes the later calls do nothing.
                GameModeManager.AddHook("PointEnd", OnBattleEndHook);
                GameModeManager.AddHook("RoundEnd", OnBattleEndHook);
                GameModeManager.AddHook("GameEnd", OnBattleEndHook);

                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] UnboundLib battle lifecycle hooks registered.");
            }
            catch (System.Exception ex)
            {
                RoundsPatchFpsFixPlugin.Logger?.LogWarning($"[RoundsPatchFpsFix] Could not register UnboundLib hooks: {ex.Message}");
            }
        }

        /// <summary>
        /// UnboundLib hooks must return an IEnumerator. This one does its work at once and yields
        /// nothing.
        /// </summary>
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

        /// <summary>
        /// Returning to the menu forces the end of any battle, then applies the settings again.
        /// </summary>
        [HarmonyPatch(typeof(MainMenuHandler), "Awake")]
        [HarmonyPostfix]
        public static void Postfix_MainMenu()
        {
            // Loading the main menu counts as a battle end, so logging comes back on if a match
            // was left mid-battle.
            OnBattleEnd();
            ApplyEngineSettings();
        }
    }
}
