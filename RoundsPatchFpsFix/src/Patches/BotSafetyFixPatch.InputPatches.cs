using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace RoundsPatchFpsFix.Patches
{
    [HarmonyPatch]
    public static partial class BotSafetyFixPatch
    {
        // -----------------------------------------------------------------------
        // Bot Creation (B Key) & Player Join (Space Key) Deduplication & Occupancy
        // -----------------------------------------------------------------------
        /// <summary>
        /// Priority.First runs this prefix early. Returning false skips the whole vanilla
        /// LateUpdate for that frame, not only the join or spawn.
        /// </summary>
        [HarmonyPatch(typeof(PlayerAssigner), "LateUpdate")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        public static bool PlayerAssigner_LateUpdate_Prefix(PlayerAssigner __instance)
        {
            try
            {
                // Returning false skips PlayerAssigner.LateUpdate for the whole frame, including
                // the sanitising loop at the end of this prefix.
                // isPlaying decides whether the in-battle rule or the lobby rule applies to Space.
                bool isPlaying = GameManager.instance != null && GameManager.instance.isPlaying;
                float now = Time.realtimeSinceStartup;

                // Cooldown gate on bot creation (B key)
                // Throttle bot/AI spawning (Key B) when key is pressed
                if (Input.GetKeyDown(KeyCode.B))
                {
                    // Real-time cooldown: a second B press within 0.4s skips this frame's assigner
                    // update.
                    // The timestamp moves only when a press is allowed. Presses at 0.0, 0.3 and
                    // 0.5 s: the second is skipped and the third is allowed, since 0.5 s have
                    // passed since 0.0.
                    if (now - _lastBotCreatedTime < BotSpawnCooldown)
                    {
                        return false; // Block double spawn
                    }
                    _lastBotCreatedTime = now;
                }

                // Player join guard (Space key)
                // Throttle keyboard player joining when Space is pressed
                if (isPlaying)
                {
                    // GetKey is true every frame while Space is held, so the cooldown restarts at
                    // every 0.8s pass while it stays held.
                    // GetKey is true on every frame Space is held, so while it is held LateUpdate
                    // runs at most once per 0.8 s.
                    if (Input.GetKey(KeyCode.Space))
                    {
                        // In-game already started: block join if character already spawned in round!
                        // Prevent spawning duplicate players into active battles (index out of bounds crash)
                        if (HasPlayerSpawnedInGame())
                        {
                            return false; // Block join during active gameplay
                        }
                        if (now - _lastPlayerJoinTime < PlayerJoinCooldown)
                        {
                            return false; // Block double join cooldown
                        }
                        _lastPlayerJoinTime = now;
                    }
                }
                else
                {
                    // In Lobby: block if keyboard player has already joined selection or spawned
                    // Role selection lobby: throttle join spam
                    if (Input.GetKey(KeyCode.Space))
                    {
                        // In the lobby, Space is refused once any keyboard human is already
                        // present.
                        if (HasKeyboardPlayerJoined(__instance))
                        {
                            return false; // Block double join from Space
                        }
                        if (now - _lastPlayerJoinTime < PlayerJoinCooldown)
                        {
                            return false; // Block cooldown
                        }
                        _lastPlayerJoinTime = now;
                    }
                }

                // Continuous active cleanup of player actions keys/mouse binding states
                if (__instance != null && __instance.players != null)
                {
                    // Runs every frame on every assigned player, so each device change made by the
                    // sanitiser is applied again each frame.
                    for (int i = 0; i < __instance.players.Count; i++)
                    {
                        SanitizePlayerActions(__instance.players[i]);
                    }
                }
            }
            catch
            {
                // Fully guarded
                // Any exception above falls through to here, so vanilla LateUpdate runs.
            }

            return true;
        }

        // -----------------------------------------------------------------------
        // Character Selection keyboard input normalisation & InControl Cleanup
        // -----------------------------------------------------------------------
        [HarmonyPatch(typeof(CharacterSelectionInstance), "Update")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        public static void CharacterSelectionInstance_Update_Prefix(CharacterSelectionInstance __instance)
        {
            try
            {
                if (__instance != null && __instance.currentPlayer != null && __instance.currentPlayer.data != null)
                {
                    CharacterData data = __instance.currentPlayer.data;
                    SanitizePlayerActions(data);

                    if (IsKeyboardHuman(data))
                    {
                        if (data.input != null)
                        {
                            data.input.inputType = GeneralInput.InputType.Keyboard;
                        }
                        if (data.playerActions != null)
                        {
                            data.playerActions.Device = null;
                        }
                    }
                }
            }
            catch { }
        }

        // -----------------------------------------------------------------------
        // AssignColorID Safety Patch (negative ColorID guard)
        // -----------------------------------------------------------------------
        public static void AssignColorID_Prefix(Player instance, ref int colorID)
        {
            if (colorID < 0)
            {
                colorID = 0;
            }
        }

        // -----------------------------------------------------------------------
        // Helper: InControl keyboard bindings normaliser
        // -----------------------------------------------------------------------
        public static void SanitizePlayerActions(CharacterData data)
        {
            if (data == null)
            {
                return;
            }

            // AI players get the null input device
            if (IsAI(data))
            {
                if (data.playerActions == null)
                {
                    // AI players get default PlayerActions with no bindings and the null device.
                    data.playerActions = new PlayerActions();
                }
                data.playerActions.Device = InControl.InputDevice.Null;
                return;
            }

            // Keyboard detection: with a real device, it is a gamepad player!
            if (data.playerActions != null && data.playerActions.Device != null && data.playerActions.Device != InControl.InputDevice.Null && data.playerActions.Aim != null)
            {
                // Pure Gamepad human, DO NOT strip the device
                return;
            }

            if (data.input != null)
            {
                data.input.inputType = GeneralInput.InputType.Keyboard;
            }

            if (data.playerActions == null)
            {
                // A missing action set is rebuilt with keyboard bindings before the device is
                // cleared, so Device is never set on null.
                data.playerActions = PlayerActions.CreateWithKeyboardBindings();
            }

            // Clear the input device on keyboard human players
            data.playerActions.Device = null;
        }

        public static bool IsRemotePlayer(CharacterData data)
        {
            if (data == null)
            {
                return false;
            }
            try
            {
                // Offline or out of a room, every player counts as local.
                if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
                {
                    return false;
                }

                if (data.view != null && !data.view.IsMine)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        // -----------------------------------------------------------------------
        // GeneralInput.Update() dynamic per-frame inputType sync & MainCam Guard
        // -----------------------------------------------------------------------
        [HarmonyPatch(typeof(GeneralInput), "Update")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        public static void GeneralInput_Update_Prefix(GeneralInput __instance)
        {
            try
            {
                if (__instance == null) return;
                CharacterData data = __instance.GetComponent<CharacterData>();
                if (data == null) return;

                // AI and remote players are returned early before any state is changed, so their
                // input stays as the game set it.
                if (IsAI(data)) return;
                if (IsRemotePlayer(data)) return;

                // Cleared every frame for each local human, which overrides any other code that
                // set it.
                __instance.controlledElseWhere = false;

                // Keyboard detection: with a real device, it is a gamepad player!
                if (data.playerActions != null && data.playerActions.Device != null && data.playerActions.Device != InControl.InputDevice.Null && data.playerActions.Aim != null)
                {
                    // Pure Gamepad human, skip keyboard override
                    return;
                }

                if (data.playerActions == null)
                {
                    data.playerActions = PlayerActions.CreateWithKeyboardBindings();
                }
                data.playerActions.Device = null;

                __instance.inputType = GeneralInput.InputType.Keyboard;

                // MainCam / Camera safety: create or repair the MainCam reference
                if (MainCam.instance == null)
                {
                    // Camera.main is a Unity object, and ?? skips Unity's overloaded null check,
                    // so a destroyed camera still counts as present.
                    Camera main = Camera.main ?? UnityEngine.Object.FindObjectOfType<Camera>();
                    if (main != null)
                    {
                        // A new holder object is created only when a camera exists; with no camera
                        // in the scene the reference stays null.
                        MainCam cam = new GameObject("MainCam").AddComponent<MainCam>();
                        cam.cam = main;
                        MainCam.instance = cam;
                    }
                }
                else if (MainCam.instance.cam == null)
                {
                    MainCam.instance.cam = Camera.main ?? UnityEngine.Object.FindObjectOfType<Camera>();
                }
            }
            catch { }
        }
    }
}
