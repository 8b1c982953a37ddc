/*
 * Checks engine and battle settings. Frame pacing, background running and physics iterations are
 * applied after the game's options and again at the main menu. The LowFrameRate join hook has no
 * effect. Logging and garbage collection are paused for a battle and restored at its end.
 * Arms-race physics and render tuning are applied. The code must also behave when every config
 * entry is null. The constructor sets the four entries to known values and fires GameEnd, so each
 * test starts outside a battle, whatever the previous one left in Unity's shared static state.
 */
using System.Reflection;
using RoundsPatchFpsFix.Patches;
using RoundsPatchFpsFix.Utils;
using Sonigon;
using Sonigon.Internal;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.Scripting;
using Xunit;

namespace RoundsPatchFpsFix.Tests
{
    public class EngineTests
    {
        public EngineTests()
        {
            _ = Host.Plugin;
            FpsFixConfig.SmoothFramePacing.Value = false;
            FpsFixConfig.EnsurePhysicsStability.Value = true;
            FpsFixConfig.PauseGcDuringCombat.Value = true;
            FpsFixConfig.SilenceCombatLogSpam.Value = true;
            // Any battle a test left open ends here.
            GameModeManager.TriggerHook("GameEnd");
        }

        [Fact]
        public void EngineSettings_AppliedAfterTheGamesOptionsAndAtMainMenu()
        {
            // The iterations are first lowered to 1, so that reading 8 and 3 afterwards shows they
            // were raised and not merely left alone.
            FpsFixConfig.SmoothFramePacing.Value = true;
            Application.runInBackground = false;
            Physics2D.velocityIterations = 1;
            Physics2D.positionIterations = 1;

            // ApplyOptions is the game's own method, and the settings are expected to be in force
            // as soon as it returns.
            new GameObject("Options").AddComponent<Optionshandler>().ApplyOptions();

            Assert.True(Application.runInBackground);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Equal(8, Physics2D.velocityIterations);
            Assert.Equal(3, Physics2D.positionIterations);
            Assert.True(Physics2D.autoSyncTransforms);

            // With pacing off, opening the main menu must set the target to -1, Unity's value for
            // no cap, and keep vsync at 0. So the earlier 60 does not survive the menu.
            FpsFixConfig.SmoothFramePacing.Value = false;
            QualitySettings.vSyncCount = 1;
            new GameObject("MainMenu").AddComponent<MainMenuHandler>();
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(-1, Application.targetFrameRate);
        }

        [Fact]
        public void EngineSettings_PhysicsLeftAloneWhenStabilityOff()
        {
            FpsFixConfig.EnsurePhysicsStability.Value = false;
            Physics2D.velocityIterations = 1;

            // Called directly, so only the EnsurePhysicsStability check decides whether the
            // iterations change.
            EngineOptimizationPatch.ApplyEngineSettings();

            Assert.Equal(1, Physics2D.velocityIterations);
        }

        [Fact]
        public void LowFrameRate_OnJoinedRoom_NeverRuns()
        {
            Application.targetFrameRate = -1;

            // OnJoinedRoom is called on purpose. The target must stay -1, so nothing it would set
            // reaches the engine.
            new GameObject("LowFrameRate").AddComponent<LowFrameRate>().OnJoinedRoom();

            Assert.Equal(-1, Application.targetFrameRate);
        }

        [Fact]
        public void Battle_StartSilencesAndPausesGc_EndRestores()
        {
            // BattleStart turns the Unity logger off and sets the collector to Disabled.
            GameModeManager.TriggerHook("BattleStart");

            Assert.False(Debug.unityLogger.logEnabled);
            Assert.Equal(GarbageCollector.Mode.Disabled, GarbageCollector.GCMode);

            // Turned off mid-battle, the collector still comes back at the end.
            FpsFixConfig.PauseGcDuringCombat.Value = false;
            // PointEnd also ends the battle. The collector is restored even though its entry is
            // now off.
            GameModeManager.TriggerHook("PointEnd");

            Assert.True(Debug.unityLogger.logEnabled);
            Assert.Equal(GarbageCollector.Mode.Enabled, GarbageCollector.GCMode);
        }

        [Fact]
        public void Battle_RepeatedStartOrEndDoesNothing_MainMenuEndsIt()
        {
            GameModeManager.TriggerHook("BattleStart");
            GarbageCollector.GCMode = GarbageCollector.Mode.Enabled;
            // A second BattleStart while a battle is open is ignored, so the collector, switched
            // back by hand, stays Enabled.
            GameModeManager.TriggerHook("BattleStart");
            Assert.Equal(GarbageCollector.Mode.Enabled, GarbageCollector.GCMode);

            // RoundEnd closes the battle, so the following GameEnd has nothing to restore and
            // leaves the hand-set logger state alone.
            GameModeManager.TriggerHook("RoundEnd");
            Debug.unityLogger.logEnabled = false;
            GameModeManager.TriggerHook("GameEnd");
            Assert.False(Debug.unityLogger.logEnabled);
            Debug.unityLogger.logEnabled = true;

            GameModeManager.TriggerHook("BattleStart");
            // Opening the main menu also ends an open battle and turns logging back on.
            new GameObject("MainMenu").AddComponent<MainMenuHandler>();
            Assert.True(Debug.unityLogger.logEnabled);
        }

        [Fact]
        public void Battle_EntriesOffLeaveGcAndLoggingAlone()
        {
            FpsFixConfig.PauseGcDuringCombat.Value = false;
            FpsFixConfig.SilenceCombatLogSpam.Value = false;

            GameModeManager.TriggerHook("BattleStart");

            Assert.True(Debug.unityLogger.logEnabled);
            Assert.Equal(GarbageCollector.Mode.Enabled, GarbageCollector.GCMode);
        }

        [Fact]
        public void PhysicsAndRenderTuning_AtArmsRaceStart()
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            Physics2D.autoSyncTransforms = true;
            Physics2D.velocityIterations = 8;
            QualitySettings.pixelLightCount = 8;
            QualitySettings.shadowDistance = 150f;

            // The high values set just before show that each setting is lowered here: iterations
            // to 4 and 2, pixel lights to 4, shadows off and the particle raycast budget to 64.
            new GameObject("GM_ArmsRace").AddComponent<GM_ArmsRace>().StartGame();

            Assert.False(Physics2D.autoSyncTransforms);
            Assert.Equal(4, Physics2D.velocityIterations);
            Assert.Equal(2, Physics2D.positionIterations);
            Assert.Equal(4, QualitySettings.pixelLightCount);
            Assert.Equal(0, QualitySettings.shadowCascades);
            Assert.Equal(0f, QualitySettings.shadowDistance);
            Assert.Equal(64, QualitySettings.particleRaycastBudget);

            // The light count is raised again, and the main menu must cap it back to 4.
            QualitySettings.pixelLightCount = 8;
            new GameObject("MainMenu").AddComponent<MainMenuHandler>();
            Assert.Equal(4, QualitySettings.pixelLightCount);
        }

        [Fact]
        public void NullConfig_LimiterCleanupAndTrailsRun_SilencingGcPauseAndPacingOff()
        {
            // Sets every static property of FpsFixConfig to null, so each entry is read as absent.
            // The finally block binds them again from the plug-in's config, so later tests get
            // real entries.
            foreach (PropertyInfo entry in typeof(FpsFixConfig).GetProperties()) entry.SetValue(null, null);
            try
            {
                Application.targetFrameRate = 60;
                // With a null entry, pacing counts as off, so the target goes from 60 to -1.
                EngineOptimizationPatch.ApplyEngineSettings();
                Assert.Equal(-1, Application.targetFrameRate);

                // Silencing and the GC pause also count as off, so logging and the collector stay
                // enabled.
                GameModeManager.TriggerHook("BattleStart");
                Assert.True(Debug.unityLogger.logEnabled);
                Assert.Equal(GarbageCollector.Mode.Enabled, GarbageCollector.GCMode);
                SoundManagerData sound = new SoundManagerData();
                SoundEvent shot = new SoundEvent();
                // The audio limiter still runs: of three plays, two are heard.
                for (int i = 0; i < 3; i++) sound.PlaySoundEvent(shot);
                Assert.Equal(2, sound.played.Count);
                // The trail clamp still runs, cutting a 1 s trail to 0.2 s.
                Assert.Equal(0.2f, MapTests.StartTrail(1f, 0.02f).time);
                GameObject impact = new GameObject("Impact");
                impact.AddComponent<RemoveAfterSeconds>();
                // Debris cleanup still runs at RoundEnd, and Unity's == reports the destroyed
                // impact object as null.
                GameModeManager.TriggerHook("RoundEnd");
                Assert.True(impact == null);
            }
            finally
            {
                FpsFixConfig.Initialize(Host.Plugin.Config);
            }
        }
    }
}
