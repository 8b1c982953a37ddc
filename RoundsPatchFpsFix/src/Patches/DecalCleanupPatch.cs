/*
 * Destroys leftover round debris when called: every RemoveAfterSeconds object outside a player,
 * character or gun hierarchy, then every DestructibleBoxDestruction object. It does nothing when
 * the CleanMapDebrisAfterRound setting is initialized and false, and any exception ends the sweep
 * silently.
 */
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
                // Check if cleanup is enabled in config
                if (FpsFixConfig.CleanMapDebrisAfterRound != null && !FpsFixConfig.CleanMapDebrisAfterRound.Value)
                {
                    return;
                }

                // 1. Destroy all temporary impact & hit debris (RemoveAfterSeconds components)
                RemoveAfterSeconds[] removers = Object.FindObjectsOfType<RemoveAfterSeconds>();
                // FindObjectsOfType returns only active objects, so inactive debris is left alone.
                if (removers != null)
                {
                    for (int i = 0; i < removers.Length; i++)
                    {
                        RemoveAfterSeconds r = removers[i];
                        if (r != null && r.gameObject != null)
                        {
                            // Protect player objects and guns
                            if (r.GetComponentInParent<Player>() != null || r.GetComponent<Player>() != null ||
                                r.GetComponentInParent<CharacterData>() != null || r.GetComponentInParent<Gun>() != null)
                            {
                                // A RemoveAfterSeconds on the player object itself, or anywhere
                                // under a player, character or gun, is left for its own timer.
                                continue;
                            }
                            // Unity carries out Destroy after the current update, so objects later
                            // in the array are still intact while this loop runs.
                            Object.Destroy(r.gameObject);
                        }
                    }
                }

                // 2. Destroy all broken wall chunks, dust seeds, and smashed crate pieces (DestructibleBoxDestruction)
                DestructibleBoxDestruction[] boxes = Object.FindObjectsOfType<DestructibleBoxDestruction>();
                if (boxes != null)
                {
                    for (int i = 0; i < boxes.Length; i++)
                    {
                        if (boxes[i] != null && boxes[i].gameObject != null)
                        {
                            // Unlike the first pass, no player or gun check is made here.
                            Object.Destroy(boxes[i].gameObject);
                        }
                    }
                }
            }
            catch {}
        }
    }
}
