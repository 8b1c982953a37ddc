/*
 * Checks the audio limiter. Repeated plays of one sound event are capped per short time window
 * while LimitAudioConcurrency is on. Voice pooling skips a null voice, and an exception from a
 * voice reset does not escape. PlayOneShot drops a repeat of the same clip that arrives too soon.
 * Every test reads Host.Plugin first, so the plug-in and its config entries are loaded before the
 * entry is written.
 */
using System;
using System.Threading;
using RoundsPatchFpsFix.Utils;
using Sonigon;
using Sonigon.Internal;
using UnityEngine;
using Xunit;

namespace RoundsPatchFpsFix.Tests
{
    public class AudioTests
    {
        public AudioTests()
        {
            _ = Host.Plugin;
            FpsFixConfig.LimitAudioConcurrency.Value = true;
        }

        [Fact]
        public void SoundEvent_AtMostTwoPlaysPerWindow_NextWindowPlays()
        {
            SoundManagerData sound = new SoundManagerData();
            SoundEvent shot = new SoundEvent();

            // Five plays of one event fall in a single window, so the first two are heard and the
            // other three are dropped.
            for (int i = 0; i < 5; i++) sound.PlaySoundEvent(shot);
            Assert.Equal(2, sound.played.Count);

            // After 60 ms a new window has begun, so this one play goes through: 2 + 1 = 3.
            Thread.Sleep(60);
            sound.PlaySoundEvent(shot);
            Assert.Equal(3, sound.played.Count);
        }

        [Fact]
        public void SoundEvent_LimiterOff_EveryPlayGoesThrough()
        {
            FpsFixConfig.LimitAudioConcurrency.Value = false;
            SoundManagerData sound = new SoundManagerData();
            SoundEvent shot = new SoundEvent();

            for (int i = 0; i < 5; i++) sound.PlaySoundEvent(shot);

            Assert.Equal(5, sound.played.Count);
        }

        [Fact]
        public void VoicePool_NullVoiceSkippedAndExceptionsSwallowed()
        {
            // Binds ResetVoice to a null instance, and calling it below must return without an
            // exception escaping to the test.
            Action resetNull = (Action)Delegate.CreateDelegate(typeof(Action), null, typeof(Voice).GetMethod("ResetVoice"));
            SoundManagerVoicePool pool = new SoundManagerVoicePool();
            Voice voice = new GameObject("Voice").AddComponent<Voice>();
            voice.soundEvent = new SoundEvent();

            resetNull();
            pool.PoolVoice(null);
            pool.PoolVoice(voice);

            Assert.Null(voice.soundEvent);
            // The null voice was skipped, so only the real voice is pooled, and its sound event
            // has been cleared.
            Assert.Equal(new[] { voice }, pool.pooled);
        }

        [Fact]
        public void PlayOneShot_SameClipWithin35msDropped()
        {
            AudioSource source = new GameObject("Source").AddComponent<AudioSource>();
            AudioClip clip = new AudioClip();
            AudioClip other = new AudioClip();

            source.PlayOneShot(clip, 1f);
            // The same clip again at once is dropped, while a different clip is not affected by
            // it. After 50 ms the first clip plays again.
            source.PlayOneShot(clip, 1f);
            source.PlayOneShot(other, 1f);
            Thread.Sleep(50);
            source.PlayOneShot(clip, 1f);

            Assert.Equal(new[] { clip, other, clip }, source.played);
        }
    }
}
