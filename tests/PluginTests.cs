/*
 * Checks the plug-in's load and start. It covers the config file the plug-in binds, the Harmony
 * prefixes it owns, and a standalone start when UnboundLib is absent from the plugin table. It
 * also checks where each entry sits in the .cfg and how file values and defaults mix. The mod menu
 * page must have toggles that write back to the config and apply at once. LocalZoom must load even
 * though no LocalZoom.dll exists in the base directory.
 */
using System.IO;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using RoundsPatchFpsFix.Patches;
using RoundsPatchFpsFix.Utils;
using UnboundLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RoundsPatchFpsFix.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Load_BindsConfigAndAppliesPatches()
        {
            RoundsPatchFpsFixPlugin plugin = Host.Plugin;

            // Loading sets the static Instance to this same object and binds the entries to the
            // plug-in's own ConfigFile.
            Assert.Same(plugin, RoundsPatchFpsFixPlugin.Instance);
            Assert.Equal(Host.ConfigFilePath, plugin.Config.ConfigFilePath);
            Assert.Equal(plugin.Config, FpsFixConfig.SmoothFramePacing.ConfigFile);
            HarmonyLib.Patches lateUpdate = Harmony.GetPatchInfo(AccessTools.Method(typeof(PlayerAssigner), "LateUpdate"));
            // Harmony owner ids pick out this plug-in's prefixes. GoBack.Update must carry exactly
            // one of them, not one per apply.
            Assert.Contains(lateUpdate.Prefixes, p => p.owner == RoundsPatchFpsFixPlugin.ModId);
            HarmonyLib.Patches goBack = Harmony.GetPatchInfo(AccessTools.Method(typeof(GoBack), "Update"));
            Assert.Single(goBack.Prefixes, p => p.owner == RoundsPatchFpsFixPlugin.ModId);
        }

        [Fact]
        public void Start_WithoutUnboundLib_RunsStandalone()
        {
            RoundsPatchFpsFixPlugin plugin = Host.Plugin;
            BepInEx.PluginInfo unbound = Chainloader.PluginInfos["com.willis.rounds.unbound"];
            // The entry is removed from BepInEx's shared plugin table only while Start runs, and
            // it is put back in finally.
            Chainloader.PluginInfos.Remove("com.willis.rounds.unbound");
            try
            {
                // Start is sent by message and the console output is captured, so the standalone
                // path is checked through its log line.
                string log = Host.Console(() => plugin.gameObject.SendMessage("Start"));

                Assert.Contains("UnboundLib not detected; running standalone", log);
            }
            finally
            {
                Chainloader.PluginInfos["com.willis.rounds.unbound"] = unbound;
            }
        }

        [Fact]
        public void Config_EntriesLiveInTheCfgUnderTheirSections()
        {
            string text = File.ReadAllText(Host.ConfigFilePath);

            foreach ((string section, string key) in new[]
            {
                ("CombatPerformance", "PauseGcDuringCombat"), ("CombatPerformance", "SilenceCombatLogSpam"),
                ("Audio", "LimitAudioConcurrency"), ("Physics", "OptimizeRayCastTrails"), ("Graphics", "OptimizeBulletTrails"),
                ("Map", "CleanMapDebrisAfterRound"), ("Graphics", "SmoothFramePacing"), ("Physics", "EnsurePhysicsStability")
            })
            {
                // A section's text runs from its header to the next '[' after it, or to the end of
                // the file for the last section, and the key must appear in that span.
                string body = text.Substring(text.IndexOf("[" + section + "]"));
                int next = body.IndexOf('[', 1);
                Assert.Contains(key + " = ", next < 0 ? body : body.Substring(0, next));
            }
        }

        [Fact]
        public void Config_ValueInFileIsUsed_MissingKeyGetsDefault()
        {
            string path = Path.Combine(Path.GetDirectoryName(Host.ConfigFilePath), "edited.cfg");
            // Only two keys are written, so the defaults of all the others can be observed.
            File.WriteAllText(path, "[Graphics]\nSmoothFramePacing = true\n\n[Map]\nCleanMapDebrisAfterRound = false\n");
            try
            {
                // With saveOnInit true, binding writes the missing keys with their defaults back
                // to the file, which the last assert reads.
                FpsFixConfig.Initialize(new ConfigFile(path, true));

                Assert.True(FpsFixConfig.SmoothFramePacing.Value);
                Assert.False(FpsFixConfig.CleanMapDebrisAfterRound.Value);
                // The missing keys take their defaults: PauseGcDuringCombat is false and
                // LimitAudioConcurrency is true.
                Assert.False(FpsFixConfig.PauseGcDuringCombat.Value);
                Assert.True(FpsFixConfig.LimitAudioConcurrency.Value);
                Assert.Contains("PauseGcDuringCombat = false", File.ReadAllText(path));
            }
            finally
            {
                // Binds the entries to the plug-in's own file again, so later tests do not use
                // edited.cfg.
                FpsFixConfig.Initialize(Host.Plugin.Config);
            }
        }

        [Fact]
        public void ModsPage_ShowsTextsAndTogglesThatWriteBack()
        {
            _ = Host.Plugin;
            FpsFixConfig.SmoothFramePacing.Value = false;
            FpsFixConfig.PauseGcDuringCombat.Value = false;

            GameObject page = Unbound.OpenMenu("FpsFix");

            // The page's first three children are not toggles (child 0 holds the title text), and
            // every child after them is one toggle.
            Toggle[] toggles = new Toggle[page.transform.childCount - 3];
            for (int i = 0; i < toggles.Length; i++) toggles[i] = page.transform.GetChild(i + 3).gameObject.GetComponent<Toggle>();
            Assert.Equal(8, toggles.Length);
            Assert.Equal("ROUNDS PATCH FPS FIX (v1.0.5)", page.transform.GetChild(0).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text);
            // Toggle 0 is PauseGcDuringCombat, toggle 6 SmoothFramePacing and toggle 7
            // EnsurePhysicsStability. Toggle 1 reads on.
            Assert.False(toggles[0].isOn);
            Assert.True(toggles[1].isOn);
            Assert.False(toggles[6].isOn);

            toggles[0].isOn = true;
            Assert.True(FpsFixConfig.PauseGcDuringCombat.Value);
            Application.targetFrameRate = -1;
            // Turning pacing on applies it immediately (target 60) and saves it to the cfg.
            toggles[6].isOn = true;
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Contains("SmoothFramePacing = true", File.ReadAllText(Host.ConfigFilePath));
            Physics2D.velocityIterations = 1;
            // Switching off and on again re-applies physics stability, raising velocity iterations
            // from 1 back to 8.
            toggles[7].isOn = false;
            toggles[7].isOn = true;
            Assert.Equal(8, Physics2D.velocityIterations);

            // Both entries are reset, because the config is shared with the other test classes.
            FpsFixConfig.SmoothFramePacing.Value = false;
            FpsFixConfig.PauseGcDuringCombat.Value = false;
        }

        [Fact]
        public void LocalZoom_ServedFromTheResource()
        {
            _ = Host.Plugin;
            // No LocalZoom.dll exists beside the tests, yet Assembly.Load must still succeed once
            // the plug-in is loaded.
            Assert.False(File.Exists(Path.Combine(System.AppContext.BaseDirectory, "LocalZoom.dll")));

            Assembly localZoom = Assembly.Load("LocalZoom");

            MethodInfo getData = localZoom.GetType("LocalZoom.Extensions.CharacterDataExtension").GetMethod("GetData");
            object extra = getData.Invoke(null, new object[] { new GameObject().AddComponent<CharacterData>() });
            // GetData returns the same object for null as for a new CharacterData, and that
            // object's wobble image list is empty.
            Assert.Same(extra, getData.Invoke(null, new object[] { null }));
            Assert.Empty((System.Collections.IList)extra.GetType().GetField("allWobbleImages").GetValue(extra));
            GameObject hidden = new GameObject("Hidden");
            localZoom.GetType("LocalZoom.LocalZoom").GetMethod("MakeObjectHidden").Invoke(null, new object[] { hidden.transform });
            // MakeObjectHidden must leave the transform's object alive.
            Assert.True(hidden != null);
        }
    }
}
