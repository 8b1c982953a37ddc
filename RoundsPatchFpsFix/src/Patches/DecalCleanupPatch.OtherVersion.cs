/*
 * Destroys every object found with a RemoveAfterSeconds or DestructibleBoxDestruction component,
 * unless CleanMapDebrisAfterRound is false. While that setting is unbound, the purge runs.
 */
using System;
using UnityEngine;
using HarmonyLib;
using RoundsPatchFpsFix.Utils;

namespace RoundsPatchFpsFix.Patches
{
    public static class DecalCleanupPatch
    {
        public static void PurgeMapDebris()
        {
            try
            {
                // A null entry means Initialize has not run, and that case counts as enabled.
                if (FpsFixConfig.CleanMapDebrisAfterRound != null && !FpsFixConfig.CleanMapDebrisAfterRound.Value)
                {
                    return;
                }

                // 1. Purge objects carrying RemoveAfterSeconds
                RemoveAfterSeconds[] debris = UnityEngine.Object.FindObjectsOfType<RemoveAfterSeconds>();
                if (debris != null)
                {
                    for (int i = 0; i < debris.Length; i++)
                    {
                        // Unity's overloaded null check skips components that were already
                        // destroyed.
                        if (debris[i] != null && debris[i].gameObject != null)
                        {
                            // Destroy takes effect at the end of the frame, so the found array
                            // stays usable for the rest of the loop.
                            UnityEngine.Object.Destroy(debris[i].gameObject);
                        }
                    }
                }

                // 2. Purge destructible box objects
                DestructibleBoxDestruction[] blocks = UnityEngine.Object.FindObjectsOfType<DestructibleBoxDestruction>();
                if (blocks != null)
                {
                    for (int i = 0; i < blocks.Length; i++)
                    {
                        // Any exception in either pass is swallowed, so a failure in the first
                        // pass also skips the box purge.
                        if (blocks[i] != null && blocks[i].gameObject != null)
                        {
                            UnityEngine.Object.Destroy(blocks[i].gameObject);
                        }
                    }
                }
            }
            catch
            {
                // Fully guarded
            }
        }
    }
}
