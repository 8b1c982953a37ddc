/*
 * Shortens bullet trails after each RayCastTrail starts. It also holds a prefix that always
 * returns true, so any method it is attached to runs unchanged.
 */
using HarmonyLib;
using UnityEngine;
using RoundsPatchFpsFix.Utils;

namespace RoundsPatchFpsFix.Patches
{
    public static class RayCastTrailNonAllocPatch
    {
        public static bool Prefix()
        {
            return true;
        }
    }

    [HarmonyPatch]
    public static class TrailRendererOptimizationPatch
    {
        [HarmonyPatch(typeof(RayCastTrail), "Start")]
        [HarmonyPostfix]
        public static void RayCastTrail_Start_Postfix(RayCastTrail __instance)
        {
            try
            {
                // Only an explicit false setting turns this off; when the config entry is null,
                // the trail is still trimmed.
                if (FpsFixConfig.OptimizeBulletTrails != null && !FpsFixConfig.OptimizeBulletTrails.Value)
                    return;

                if (__instance == null) return;

                // Reduce trail vertices and distance
                TrailRenderer trail = __instance.GetComponentInChildren<TrailRenderer>();
                if (trail != null)
                {
                    // Limit lifetime to prevent long vertex queues
                    if (trail.time > 0.2f)
                    {
                        trail.time = 0.2f;
                    }

                    // Increase minimum vertex distance so fewer vertices are recorded per frame
                    if (trail.minVertexDistance < 0.1f)
                    {
                        trail.minVertexDistance = 0.1f;
                    }
                }
            }
            catch {}
        }
    }
}
