/*
 * Declares and binds the plugin's eight BepInEx boolean settings, which the patches and the
 * in-game menu read and write through Value. Every property stays null until Initialize runs with
 * the plugin's ConfigFile, and readers such as the audio limiter and debris purge treat a null
 * entry as enabled. Each Bind call takes section, key, default and description. It returns the
 * stored value when the file already has that key, so a changed default reaches only new config
 * files.
 */
using BepInEx.Configuration;

namespace RoundsPatchFpsFix.Utils
{
    public static class FpsFixConfig
    {
        /// <summary>
        /// Setters are private so only Initialize assigns the entries; other code changes settings
        /// through each entry's Value.
        /// </summary>
        public static ConfigEntry<bool> PauseGcDuringCombat { get; private set; }
        public static ConfigEntry<bool> SilenceCombatLogSpam { get; private set; }
        public static ConfigEntry<bool> LimitAudioConcurrency { get; private set; }
        public static ConfigEntry<bool> OptimizeRayCastTrails { get; private set; }
        public static ConfigEntry<bool> OptimizeBulletTrails { get; private set; }
        public static ConfigEntry<bool> CleanMapDebrisAfterRound { get; private set; }
        public static ConfigEntry<bool> SmoothFramePacing { get; private set; }
        public static ConfigEntry<bool> EnsurePhysicsStability { get; private set; }

        public static void Initialize(ConfigFile config)
        {
            // Off by default, as is SmoothFramePacing; the other six default to on.
            PauseGcDuringCombat = config.Bind(
                "CombatPerformance",
                "PauseGcDuringCombat",
                false,
                "Temporarily disables Mono Garbage Collection during active battle rounds to eliminate micro-stutters. Defaults to false in heavy modpacks to allow smooth incremental GC without heap expansion stalls.");

            SilenceCombatLogSpam = config.Bind(
                "CombatPerformance",
                "SilenceCombatLogSpam",
                true,
                "Silences redundant Debug.Log output from bullet and projectile instantiation during battle to prevent main-thread disk I/O stalls.");

            // The "2 per 40ms" in this text is not tied to TimeWindow and MaxPlaysPerWindow in the
            // limiter, so changing those leaves the description stale.
            LimitAudioConcurrency = config.Bind(
                "Audio",
                "LimitAudioConcurrency",
                true,
                "Limits identical Sonigon sound events during bullet storms to 2 per 40ms, preventing audio buffer overruns, distortion, and main-thread DSP overhead.");

            OptimizeRayCastTrails = config.Bind(
                "Physics",
                "OptimizeRayCastTrails",
                true,
                "Replaces RaycastAll/CircleCastAll/Concat heap allocations in RayCastTrail.Update() with static non-alloc buffers, eliminating thousands of heap allocations per second.");

            OptimizeBulletTrails = config.Bind(
                "Graphics",
                "OptimizeBulletTrails",
                true,
                "Clamps TrailRenderer lifetime to 0.20s on fast projectiles to reduce dynamic mesh vertex churn and draw call overhead.");

            CleanMapDebrisAfterRound = config.Bind(
                "Map",
                "CleanMapDebrisAfterRound",
                true,
                "Purges leftover wall hit debris, broken box pieces, and temporary impact objects between rounds so FPS does not degrade over a 5-round match.");

            SmoothFramePacing = config.Bind(
                "Graphics",
                "SmoothFramePacing",
                false,
                "Caps framerate cleanly at 60 FPS when true. Default is false (unlocked framerate) to prevent frame pacing jitter, micro-stutters, and conflicts with Linux desktop compositors.");

            // Renaming a section or key makes BepInEx bind a new entry and ignore the value saved
            // under the old name.
            EnsurePhysicsStability = config.Bind(
                "Physics",
                "EnsurePhysicsStability",
                true,
                "Maintains stable Box2D solver iterations (8 vel / 3 pos) and autoSyncTransforms to prevent projectile penetration and collision multiplier explosions.");
        }
    }
}
