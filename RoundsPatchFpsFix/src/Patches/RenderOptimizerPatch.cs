/*
 * Cuts render cost through QualitySettings: pixel lights are capped at 4, shadow cascades and
 * shadow distance are set to 0, and the particle raycast budget is set to 64. Postfixes reapply
 * this after MainMenuHandler.Awake and GM_ArmsRace.StartGame, overwriting values those methods
 * set.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace RoundsPatchFpsFix.Patches
{
    [HarmonyPatch]
    public static class RenderOptimizerPatch
    {
        private static bool isLogged = false;

        public static void ApplyRenderTuning()
        {
            try
            {
                // Batasi jumlah pixel light menjadi 4
                QualitySettings.pixelLightCount = 4;

                // Bayangan (Shadow) di arena 2D seringkali tidak visible
                QualitySettings.shadowCascades = 0;
                QualitySettings.shadowDistance = 0f;

                // Batasi budget raycast partikel
                QualitySettings.particleRaycastBudget = 64;

                // This flag is separate from the physics patch's flag, so each class logs its own
                // first success once.
                if (!isLogged)
                {
                    isLogged = true;
                    RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] GPU Rendering tuned: pixelLightCount=4, shadows=disabled in 2D arena.");
                }
            }
            catch (Exception e)
            {
                // A throw leaves earlier assignments applied and later ones skipped; it is logged
                // as a warning each time rather than rethrown.
                RoundsPatchFpsFixPlugin.Logger?.LogWarning($"[RoundsPatchFpsFix] Render tuning note: {e.Message}");
            }
        }

        [HarmonyPatch(typeof(MainMenuHandler), "Awake")]
        [HarmonyPostfix]
        public static void Postfix_MainMenu()
        {
            ApplyRenderTuning();
        }

        [HarmonyPatch(typeof(GM_ArmsRace), "StartGame")]
        [HarmonyPostfix]
        public static void Postfix_StartGame()
        {
            ApplyRenderTuning();
        }
    }
}
