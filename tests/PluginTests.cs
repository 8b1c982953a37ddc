using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using RoundsPatchFpsFix.Utils;
using Xunit;

namespace RoundsPatchFpsFix.Tests
{
    public class PluginTests
    {
        [Fact]
        public void Load_BindsConfigAndAppliesPatches()
        {
            RoundsPatchFpsFixPlugin plugin = Host.Plugin;

            Assert.Same(plugin, RoundsPatchFpsFixPlugin.Instance);
            Assert.Equal(Host.ConfigFilePath, plugin.Config.ConfigFilePath);
            Assert.Contains("SmoothFramePacing = ", File.ReadAllText(Host.ConfigFilePath));
            Assert.Equal(plugin.Config, FpsFixConfig.SmoothFramePacing.ConfigFile);
            HarmonyLib.Patches lateUpdate = Harmony.GetPatchInfo(AccessTools.Method(typeof(PlayerAssigner), "LateUpdate"));
            Assert.Contains(lateUpdate.Prefixes, p => p.owner == RoundsPatchFpsFixPlugin.ModId);
            HarmonyLib.Patches goBack = Harmony.GetPatchInfo(AccessTools.Method(typeof(GoBack), "Update"));
            Assert.Single(goBack.Prefixes, p => p.owner == RoundsPatchFpsFixPlugin.ModId);
        }
    }
}
