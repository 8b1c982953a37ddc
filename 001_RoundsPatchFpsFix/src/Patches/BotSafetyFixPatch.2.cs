using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace RoundsPatchFpsFix.Patches
{
    [HarmonyPatch]
    public static class BotSafetyFixPatch
    {
        /// <summary>
        /// Starting at -10 makes the first press pass every cooldown.
        /// </summary>
        private static float _lastBotCreatedTime = -10f;
        private static float _lastPlayerJoinTime = -10f;
        private const float BotSpawnCooldown = 0.4f;
        private const float PlayerJoinCooldown = 0.8f;

        // -----------------------------------------------------------------------
        // 1. Bot Creation (B Key) & Player Join (Space Key) Deduplication & Occupancy
        // -----------------------------------------------------------------------
        [HarmonyPatch(typeof(PlayerAssigner), "LateUpdate")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        public static bool PlayerAssigner_LateUpdate_Prefix(PlayerAssigner __instance)
        {
            try
            {
                // Returning false skips PlayerAssigner.LateUpdate for the whole frame, including
                // the sanitising loop at the end of this prefix.
                bool isPlaying = GameManager.instance != null && GameManager.instance.isPlaying;
                float now = Time.realtimeSinceStartup;

                // A. Cooldown gate on bot creation (B key)
                if (Input.GetKeyDown(KeyCode.B))
                {
                    // Real-time cooldown: a second B press within 0.4s skips this frame's assigner
                    // update.
                    if (now - _lastBotCreatedTime < BotSpawnCooldown)
                    {
                        return false; // Block double spawn
                    }
                    _lastBotCreatedTime = now;
                }

                // B. Player join guard (Space key)
                if (isPlaying)
                {
                    // GetKey is true every frame while Space is held, so the cooldown restarts at
                    // every 0.8s pass while it stays held.
                    if (Input.GetKey(KeyCode.Space))
                    {
                        // In-game already started: block join if character already spawned in round!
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
                    if (Input.GetKey(KeyCode.Space))
                    {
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

                // C. Continuous active cleanup of player actions keys/mouse binding states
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
            }

            return true;
        }

        /// <summary>
        /// During play this returns true as soon as any player exists, whether human or bot.
        /// </summary>
        private static bool HasPlayerSpawnedInGame()
        {
            // Check if any player has already spawned in the game level
            if (PlayerManager.instance != null && PlayerManager.instance.players != null && PlayerManager.instance.players.Count > 0)
            {
                return true;
            }

            // Check PlayerAssigner instance list
            PlayerAssigner assigner = PlayerAssigner.instance;
            if (assigner != null && assigner.players != null && assigner.players.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Most checks use string component names so AI types missing at runtime give null and do
        /// not fail to load.
        /// </summary>
        public static bool IsAI(CharacterData data)
        {
            if (data == null)
            {
                return false;
            }
            try
            {
                if (data.GetComponent("PlayerAIBase") != null) return true;
                if (data.GetComponentInChildren<PlayerAI>() != null) return true;
                if (data.GetComponentInChildren<PlayerAIZorro>() != null) return true;
                if (data.GetComponent("PlayerAIDavid") != null) return true;
                if (data.GetComponent("PlayerAIPhilip") != null) return true;
                if (data.GetComponent("PlayerAIWilhelm") != null) return true;
                if (data.GetComponent("PlayerAIPetter") != null) return true;

                PlayerAPI api = data.GetComponent<PlayerAPI>();
                if (api != null && api.enabled)
                {
                    return true;
                }

                // The bot mod is reached only by reflection, so the check adds no compile-time
                // dependency; with that mod absent, extType is null.
                Type extType = AccessTools.TypeByName("RoundsWithBots.Extensions.CharacterDataExtension");
                if (extType != null)
                {
                    MethodInfo getMethod = AccessTools.Method(extType, "GetAdditionalData", new Type[] { typeof(CharacterData) });
                    if (getMethod != null)
                    {
                        object extData = getMethod.Invoke(null, new object[] { data });
                        if (extData != null)
                        {
                            PropertyInfo isBotProp = AccessTools.Property(extData.GetType(), "IsBot");
                            // A cast failure or an invoke exception lands in the catch and the
                            // result is false.
                            if (isBotProp != null && (bool)isBotProp.GetValue(extData, null))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Anything not AI and not moving a gamepad stick past 0.15 counts as keyboard, including a
        /// gamepad player whose stick is at rest.
        /// </summary>
        public static bool IsKeyboardHuman(CharacterData data)
        {
            if (data == null)
            {
                return false;
            }
            // AI players are never keyboard humans
            if (IsAI(data))
            {
                return false;
            }

            // If it has an active device with stick activity, it is a gamepad human!
            if (data.playerActions != null && data.playerActions.Device != null && data.playerActions.Device != InControl.InputDevice.Null && data.playerActions.Aim != null)
            {
                if (data.playerActions.Aim.Vector.magnitude > 0.15f)
                {
                    return false;
                }
            }

            // Treat as keyboard human
            return true;
        }

        /// <summary>
        /// Checks, in order, spawned players, the assigner's list and selection screens; the first
        /// keyboard human found returns true.
        /// </summary>
        public static bool HasKeyboardPlayerJoined(PlayerAssigner assigner)
        {
            // Check PlayerManager active players
            if (PlayerManager.instance != null && PlayerManager.instance.players != null)
            {
                for (int i = 0; i < PlayerManager.instance.players.Count; i++)
                {
                    Player apiPlyr = PlayerManager.instance.players[i];
                    if (apiPlyr != null && apiPlyr.data != null && IsKeyboardHuman(apiPlyr.data))
                    {
                        return true;
                    }
                }
            }

            // Check PlayerAssigner list
            if (assigner != null && assigner.players != null)
            {
                for (int i = 0; i < assigner.players.Count; i++)
                {
                    CharacterData cData = assigner.players[i];
                    if (cData != null && IsKeyboardHuman(cData))
                    {
                        return true;
                    }
                }
            }

            // Check character selection instances
            CharacterSelectionInstance[] instances = UnityEngine.Object.FindObjectsOfType<CharacterSelectionInstance>();
            if (instances != null)
            {
                for (int i = 0; i < instances.Length; i++)
                {
                    CharacterSelectionInstance inst = instances[i];
                    if (inst != null && inst.currentPlayer != null && inst.currentPlayer.data != null)
                    {
                        if (IsKeyboardHuman(inst.currentPlayer.data))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        // -----------------------------------------------------------------------
        // 2. Character Selection keyboard input normalisation & InControl Cleanup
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
        // 4. AssignColorID Safety Patch (negative ColorID guard)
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

            // Keyboard detection: if Aim is moving, it is a gamepad player!
            if (data.playerActions != null && data.playerActions.Device != null && data.playerActions.Device != InControl.InputDevice.Null && data.playerActions.Aim != null)
            {
                if (data.playerActions.Aim.Vector.magnitude > 0.15f)
                {
                    // Pure Gamepad human, DO NOT strip the device
                    return;
                }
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
        // 3. GeneralInput.Update() dynamic per-frame inputType sync & MainCam Guard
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

                // Keyboard detection: if Aim is moving, it is a gamepad player!
                if (data.playerActions != null && data.playerActions.Device != null && data.playerActions.Device != InControl.InputDevice.Null && data.playerActions.Aim != null)
                {
                    if (data.playerActions.Aim.Vector.magnitude > 0.15f)
                    {
                        // Pure Gamepad human, skip keyboard override
                        return;
                    }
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
