// Stand-in for the libraries the game ships with (Sonigon audio, InControl input, Photon PUN):
// only what the project reads, writes or patches. NoInlining keeps every patch in effect.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Sonigon
{
    public class SoundEvent : ScriptableObject
    {
    }
}

namespace Sonigon.Internal
{
    public class SoundManagerData
    {
        public readonly List<SoundEvent> played = new List<SoundEvent>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PlaySoundEvent(SoundEvent soundEvent)
        {
            played.Add(soundEvent);
        }
    }

    public class Voice : MonoBehaviour
    {
        public SoundEvent soundEvent;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetVoice()
        {
            soundEvent = null;
        }
    }

    public class SoundManagerVoicePool
    {
        public readonly List<Voice> pooled = new List<Voice>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PoolVoice(Voice voice)
        {
            voice.ResetVoice();
            pooled.Add(voice);
        }
    }
}

namespace InControl
{
    public class InputControl
    {
        public bool WasPressed { get; set; }
    }

    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice();

        public InputControl Action1 { get; } = new InputControl();
        public InputControl Action2 { get; } = new InputControl();
    }

    /// <summary>
    /// ActiveDevices stays null until the host sets up input devices.
    /// </summary>
    public static class InputManager
    {
        public static ReadOnlyCollection<InputDevice> ActiveDevices { get; set; }
    }

    public class PlayerActionSet
    {
        public InputDevice Device { get; set; }
    }

    public class PlayerTwoAxisAction
    {
        public Vector2 Vector { get; set; }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        /// <summary>
        /// Both are plain settable values here; in PUN, InRoom is read-only and follows the
        /// client's connection state.
        /// </summary>
        public static bool InRoom { get; set; }
        public static bool OfflineMode { get; set; }
    }

    public class PhotonView : MonoBehaviour
    {
        public bool IsMine { get; set; } = true;
    }
}
