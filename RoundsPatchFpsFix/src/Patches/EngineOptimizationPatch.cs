/*
 * Harmony patches that cancel LowFrameRate.OnJoinedRoom outright and call ApplyEngineSettings
 * after the game's Optionshandler.ApplyOptions has finished, so those settings are applied last.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using RoundsPatchFpsFix.Utils;

namespace RoundsPatchFpsFix.Patches
{
    public static partial class EngineOptimizationPatch
    {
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
            ApplyEngineSettings();
        }
    }
}
