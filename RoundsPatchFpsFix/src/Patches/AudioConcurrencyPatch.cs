/*
 * Drops repeated one-shot sounds: a Harmony prefix on AudioSource.PlayOneShot(clip, volumeScale)
 * skips the original call when the same clip was last accepted less than 35 ms of real time ago,
 * keyed per clip across all sources.
 */
using System;
using System.Collections.Concurrent;
using HarmonyLib;
using UnityEngine;

namespace RoundsPatchFpsFix.Patches
{
    [HarmonyPatch(typeof(AudioSource), nameof(AudioSource.PlayOneShot), new System.Type[] { typeof(AudioClip), typeof(float) })]
    public static class AudioConcurrencyPatch
    {
        private static readonly ConcurrentDictionary<int, float> LastPlayedTime = new ConcurrentDictionary<int, float>();
        private const float MinIntervalSeconds = 0.035f;

        [HarmonyPrefix]
        public static bool Prefix(AudioClip clip, float volumeScale)
        {
            if (clip == null) return true;

            int clipId = clip.GetInstanceID();
            float currentTime = Time.realtimeSinceStartup;

            // Skipped calls keep the old time, so calls at 0, 20 and 40 ms play only at 0 and 40.
            if (LastPlayedTime.TryGetValue(clipId, out float lastTime) && (currentTime - lastTime) < MinIntervalSeconds)
            {
                return false;
            }

            LastPlayedTime[clipId] = currentTime;
            return true;
        }
    }
}
