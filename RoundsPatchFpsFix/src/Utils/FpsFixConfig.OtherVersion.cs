/*
 * Binds the mod's eight on/off settings to the BepInEx config file and exposes each ConfigEntry
 * for the patches and the in-game menu to read. Initialize must run before any reader, because
 * until then every property is null. The shown patches treat a null entry as enabled. Bind uses
 * the value already stored under a section and key if the file has one, and otherwise writes the
 * default given here.
 */
using BepInEx.Configuration;

namespace RoundsPatchFpsFix.Utils
{
    public static class FpsFixConfig
    {
        /// <summary>
        /// Only Initialize assigns these; calling it again rebinds every entry.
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
            // The section and key pair identifies the stored entry, so renaming either starts from
            // the default again.
            PauseGcDuringCombat = config.Bind("CombatPerformance", "PauseGcDuringCombat", true,
                "Temporarily disables Mono Garbage Collection during active battle rounds to eliminate micro-stutters, running collection cleanly during round transitions.");

            SilenceCombatLogSpam = config.Bind("CombatPerformance", "SilenceCombatLogSpam", true,
                "Silences redundant Debug.Log output from bullet and projectile instantiation during battle to prevent main-thread disk I/O stalls.");

            // The 2 per 40ms in this text matches MaxPlaysPerWindow and TimeWindow in
            // AudioConcurrencyLimiterPatch. If those constants change, this description no longer
            // matches.
            LimitAudioConcurrency = config.Bind("Audio", "LimitAudioConcurrency", true,
                "Limits identical Sonigon sound events during bullet storms to 2 per 40ms, preventing audio buffer overruns, distortion, and main-thread DSP overhead.");

            OptimizeRayCastTrails = config.Bind("Physics", "OptimizeRayCastTrails", true,
                "Replaces RaycastAll/CircleCastAll/Concat heap allocations in RayCastTrail.Update() with static non-alloc buffers, eliminating thousands of heap allocations per second.");

            OptimizeBulletTrails = config.Bind("Graphics", "OptimizeBulletTrails", true,
                "Clamps TrailRenderer lifetime to 0.20s on fast projectiles to reduce dynamic mesh vertex churn and draw call overhead.");

            // Read by DecalCleanupPatch.PurgeMapDebris, which returns early when this is false.
            CleanMapDebrisAfterRound = config.Bind("Map", "CleanMapDebrisAfterRound", true,
                "Purges leftover wall hit debris, broken box pieces, and temporary impact objects between rounds so FPS does not degrade over a 5-round match.");

            // This is the only entry whose default is false.
            SmoothFramePacing = config.Bind("Graphics", "SmoothFramePacing", false,
                "Caps framerate cleanly at 60 FPS when true. Default is false (unlocked framerate) to prevent frame pacing jitter, micro-stutters, and conflicts with Linux desktop compositors.");

            EnsurePhysicsStability = config.Bind("Physics", "EnsurePhysicsStability", true,
                "Maintains stable Box2D solver iterations (8 vel / 3 pos) and autoSyncTransforms to prevent projectile penetration and collision multiplier explosions.");
        }
    }
}
