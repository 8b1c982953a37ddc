/*
 * Throttles repeated Sonigon sound events and guards two voice-pool calls. The PlaySoundEvent
 * prefix counts plays per event instance ID in a shared dictionary. Once more than two plays fall
 * in the 0.04-second window opened by the play that last reset the count, it returns false, and
 * Harmony then skips the original. ResetThrottles empties the dictionary.
 */
using System;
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
        private const float TimeWindow = 0.04f;
        private const int MaxPlaysPerWindow = 2;

        private static readonly Dictionary<int, SoundThrottleData> EventThrottleMap = new Dictionary<int, SoundThrottleData>(128);

        private struct SoundThrottleData
        {
            public float LastPlayTime;
            public int PlayCount;
        }

        [HarmonyPatch(typeof(SoundManagerData), "PlaySoundEvent")]
        [HarmonyPrefix]
        public static bool PlaySoundEvent_Prefix(SoundEvent soundEvent)
        {
            try
            {
                if (soundEvent == null) return true;

                // Check if limiter is enabled in config
                if (FpsFixConfig.LimitAudioConcurrency != null && !FpsFixConfig.LimitAudioConcurrency.Value)
                {
                    // Only an initialized entry set to false gets here; a null entry leaves the
                    // limiter on.
                    return true;
                }

                int eventId = soundEvent.GetInstanceID();
                float now = Time.realtimeSinceStartup;

                if (EventThrottleMap.TryGetValue(eventId, out SoundThrottleData data))
                {
                    // Example: plays at 0, 0.01 and 0.02 s give counts 1, 2 and 3, so the third is
                    // skipped. A play at 0.05 s is past the window that opened at 0, so it resets
                    // the count to 1.
                    if (now - data.LastPlayTime < TimeWindow)
                    {
                        data.PlayCount++;
                        EventThrottleMap[eventId] = data;

                        if (data.PlayCount > MaxPlaysPerWindow)
                        {
                            return false; // Skip audio play call
                        }
                    }
                    else
                    {
                        data.LastPlayTime = now;
                        data.PlayCount = 1;
                        EventThrottleMap[eventId] = data;
                    }
                }
                else
                {
                    EventThrottleMap[eventId] = new SoundThrottleData
                    {
                        LastPlayTime = now,
                        PlayCount = 1
                    };
                }
            }
            catch
            {
                // Any failure lets the sound play as it would unpatched.
                return true;
            }

            return true;
        }

        public static void ResetThrottles()
        {
            try
            {
                EventThrottleMap.Clear();
            }
            catch {}
        }

        #region Vanilla Voice Pool Finalizers

        [HarmonyPatch(typeof(Voice), "ResetVoice")]
        [HarmonyPrefix]
        public static bool ResetVoice_Prefix(Sonigon.Internal.Voice __instance)
        {
            // The object cast compares the reference itself, so only a true null is blocked, not a
            // destroyed Unity object.
            if ((object)__instance == null)
            {
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(SoundManagerVoicePool), "PoolVoice")]
        [HarmonyFinalizer]
        public static Exception PoolVoice_Finalizer(Exception __exception)
        {
            // Harmony passes null when no exception occurred, so returning null leaves normal
            // calls unchanged.
            return null; // Swallow any voice pooling exception to prevent battle crashes
        }

        #endregion
    }
}
