/*
 * Throttles repeated playback of the same Sonigon sound event. A Harmony prefix on
 * SoundManagerData.PlaySoundEvent counts plays of each event object inside a 40 ms real-time
 * window, and it cancels the original call once a third play falls in that window. Per-event state
 * is kept in a shared static dictionary that only ResetThrottles empties. When
 * LimitAudioConcurrency is false the check is skipped, and while that entry is still unbound the
 * throttling stays on.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Sonigon;
using Sonigon.Internal;
using RoundsPatchFpsFix.Utils;

namespace RoundsPatchFpsFix.Patches
{
    [HarmonyPatch]
    public static class AudioConcurrencyLimiterPatch
    {
        /// <summary>
        /// Keyed by Unity instance ID, so each SoundEvent object is counted on its own. Entries are
        /// added and never removed here, except by ResetThrottles.
        /// </summary>
        private static readonly Dictionary<int, SoundThrottleData> EventThrottleMap = new Dictionary<int, SoundThrottleData>(128);

        /// <summary>
        /// LastPlayTime marks the start of the current window, not the latest play; it moves only
        /// when a window resets.
        /// </summary>
        private struct SoundThrottleData
        {
            public float LastPlayTime;
            public int PlayCount;
        }

        private const float TimeWindow = 0.04f; // 40ms
        private const int MaxPlaysPerWindow = 2;

        [HarmonyPatch(typeof(SoundManagerData), "PlaySoundEvent")]
        [HarmonyPrefix]
        public static bool PlaySoundEvent_Prefix(SoundEvent soundEvent)
        {
            // Any exception below lands in the catch, which lets the original PlaySoundEvent run.
            try
            {
                if (soundEvent == null)
                {
                    return true;
                }

                if (FpsFixConfig.LimitAudioConcurrency != null && !FpsFixConfig.LimitAudioConcurrency.Value)
                {
                    return true;
                }

                int id = soundEvent.GetInstanceID();
                float now = Time.realtimeSinceStartup;

                if (EventThrottleMap.TryGetValue(id, out SoundThrottleData data))
                {
                    // Plays at 0.00, 0.01 and 0.03 s count 1, 2 and 3, so the third is skipped. A
                    // play at 0.05 s is 0.05 s past the window start, so the count resets to 1.
                    if (now - data.LastPlayTime < TimeWindow)
                    {
                        data.PlayCount++;
                        // data is a struct copy, so it must be written back or the increment is
                        // lost.
                        EventThrottleMap[id] = data;
                        if (data.PlayCount > MaxPlaysPerWindow)
                        {
                            // Silently skip duplicate playback
                            return false;
                        }
                    }
                    else
                    {
                        // Reset window
                        data.LastPlayTime = now;
                        data.PlayCount = 1;
                        EventThrottleMap[id] = data;
                    }
                }
                else
                {
                    // First play of this event
                    EventThrottleMap[id] = new SoundThrottleData
                    {
                        LastPlayTime = now,
                        PlayCount = 1
                    };
                }
            }
            catch
            {
                // Fully guarded - fallback to play sound if anything fails
                return true;
            }

            return true;
        }

        /// <summary>
        /// After this, the next play of each event starts a fresh window at count 1.
        /// </summary>
        public static void ResetThrottles()
        {
            try
            {
                EventThrottleMap.Clear();
            }
            catch { }
        }
    }
}
