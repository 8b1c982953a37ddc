/*
 * Cuts Physics2D cost by turning off automatic transform syncing and setting velocity and position
 * iterations to 4 and 2. Postfixes reapply these after MainMenuHandler.Awake and
 * GM_ArmsRace.StartGame, overriding whatever those methods set.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace RoundsPatchFpsFix.Patches
{
    [HarmonyPatch]
    public static class PhysicsOptimizationPatch
    {
        private static bool isLogged = false;

        public static void ApplyPhysicsTuning()
        {
            try
            {
                // 1. Matikan sinkronisasi otomatis transform ke fisika setiap frame
                Physics2D.autoSyncTransforms = false;

                // 2. Turunkan presisi iterasi fisika (Rounds 2D Arena cukup 2 dan 4)
                Physics2D.velocityIterations = 4;
                Physics2D.positionIterations = 2;

                // The static flag makes the info message appear only after the first successful
                // call; later calls reapply the settings silently.
                if (!isLogged)
                {
                    isLogged = true;
                    RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] Physics2D tuned: autoSyncTransforms=false, velIter=4, posIter=2.");
                }
            }
            catch (Exception e)
            {
                // Settings assigned before a throw stay in effect, and the exception is not
                // rethrown into the patched game method.
                RoundsPatchFpsFixPlugin.Logger?.LogWarning($"[RoundsPatchFpsFix] Physics tuning note: {e.Message}");
            }
        }

        [HarmonyPatch(typeof(GM_ArmsRace), "StartGame")]
        [HarmonyPostfix]
        public static void Postfix_StartGame()
        {
            ApplyPhysicsTuning();
        }

        [HarmonyPatch(typeof(MainMenuHandler), "Awake")]
        [HarmonyPostfix]
        public static void Postfix_MainMenuAwake()
        {
            ApplyPhysicsTuning();
        }
    }
}
