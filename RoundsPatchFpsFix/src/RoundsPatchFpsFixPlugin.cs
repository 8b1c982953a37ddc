using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using RoundsPatchFpsFix.Utils;
using RoundsPatchFpsFix.Patches;

namespace RoundsPatchFpsFix
{
    /// <summary>
    /// Soft dependency: when UnboundLib is installed it loads before this plugin, but this plugin
    /// still loads without it.
    /// Declared as a soft dependency so the plugin loads with or without UnboundLib; every
    /// UnboundLib call is kept behind the Start check.
    /// </summary>
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(ModId, ModName, ModVersion)]
    [BepInProcess("Rounds.exe")]
    public partial class RoundsPatchFpsFixPlugin : BaseUnityPlugin
    {
        public const string ModId = "com.ralbenix.rounds.patchfpsfix";
        public const string ModName = "RoundsPatchFpsFix";
        public const string ModVersion = "1.2.2";

        public static RoundsPatchFpsFixPlugin Instance { get; private set; }
        public static new BepInEx.Logging.ManualLogSource Logger { get; private set; }
        public static Harmony HarmonyInstance { get; private set; }

        /// <summary>
        /// NoInlining keeps the UnboundLib types out of Start's body, so Start can still be
        /// compiled when the UnboundLib assembly is absent.
        /// NoInlining keeps UnboundLib types out of Start's body, so when UnboundLib is absent the
        /// type load fails only on this call and is caught in Start.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitUnboundMenu()
        {
            UnboundMenuIntegration.Register();
        }
    }
}
