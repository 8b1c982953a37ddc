using System;
using HarmonyLib;
using UnityEngine;
using InControl;
using System.Reflection;

namespace RoundsPatchFpsFix.Patches
{
    [HarmonyPatch]
    public static class BotSafetyFixPatch
    {
        /// <summary>
        /// Cooldowns are in seconds of real time, compared against Time.realtimeSinceStartup.
        /// </summary>
        private const float BotSpawnCooldown = 0.4f;
        private const float PlayerJoinCooldown = 0.8f;
        /// <summary>
        /// Starting at -10 means the first press is never throttled, because now minus -10 is at
        /// least 10 seconds.
        /// </summary>
        private static float _lastBotCreatedTime = -10f;
        private static float _lastPlayerJoinTime = -10f;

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
                // isPlaying decides whether the in-battle rule or the lobby rule applies to Space.
                bool inGame = GameManager.instance != null && GameManager.instance.isPlaying;
                float now = Time.realtimeSinceStartup;

                // 1. Throttle bot/AI spawning (Key B) when key is pressed
                if (Input.GetKeyDown(KeyCode.B))
                {
                    // The timestamp moves only when a press is allowed. Presses at 0.0, 0.3 and
                    // 0.5 s: the second is skipped and the third is allowed, since 0.5 s have
                    // passed since 0.0.
                    if (now - _lastBotCreatedTime < BotSpawnCooldown)
                    {
                        return false; // Skip spawning bots too quickly to prevent NRE
                    }
                    _lastBotCreatedTime = now;
                }

                // 2. Throttle keyboard player joining when Space is pressed
                if (inGame)
                {
                    // GetKey is true on every frame Space is held, so while it is held LateUpdate
                    // runs at most once per 0.8 s.
                    if (Input.GetKey(KeyCode.Space))
                    {
                        // Prevent spawning duplicate players into active battles (index out of bounds crash)
                        if (HasPlayerSpawnedInGame())
                        {
                            return false;
                        }

                        if (now - _lastPlayerJoinTime < PlayerJoinCooldown)
                        {
                            return false; // Skip throttled player joins
                        }
                        _lastPlayerJoinTime = now;
                    }
                }
                else
                {
                    // Role selection lobby: throttle join spam
                    if (Input.GetKey(KeyCode.Space))
                    {
                        // In the lobby, Space is refused once any keyboard human is already
                        // present.
                        if (HasKeyboardPlayerJoined(__instance))
                        {
                            return false;
                        }
                        if (now - _lastPlayerJoinTime < PlayerJoinCooldown)
                        {
                            return false;
                        }
                        _lastPlayerJoinTime = now;
                    }
                }
            }
            catch {}

            // Any exception above falls through to here, so vanilla LateUpdate runs.
            return true;
        }

        /// <summary>
        /// True when either PlayerManager or PlayerAssigner holds at least one player of any kind.
        /// </summary>
        private static bool HasPlayerSpawnedInGame()
        {
            if (PlayerManager.instance != null && PlayerManager.instance.players != null && PlayerManager.instance.players.Count > 0)
            {
                return true;
            }

            PlayerAssigner assigner = PlayerAssigner.instance;
            if (assigner != null && assigner.players != null && assigner.players.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any one match counts as AI. The string-based lookups avoid compile-time references to
        /// those component types.
        /// </summary>
        public static bool IsAI(CharacterData data)
        {
            if (data == null) return false;
            // Any exception in these checks makes the result false, so the player is treated as
            // human.
            try
            {
                // Method A: Check for PlayerAIBase component
                if (data.GetComponent("PlayerAIBase") != null) return true;

                // Method B: Check for any PlayerAI brain components
                if (data.GetComponentInChildren<PlayerAI>() != null ||
                    data.GetComponentInChildren<PlayerAIZorro>() != null ||
                    data.GetComponent("PlayerAIDavid") != null ||
                    data.GetComponent("PlayerAIPhilip") != null ||
                    data.GetComponent("PlayerAIWilhelm") != null ||
                    data.GetComponent("PlayerAIPetter") != null)
                {
                    return true;
                }

                // Method C: Check for an enabled PlayerAPI component
                PlayerAPI api = data.GetComponent<PlayerAPI>();
                if (api != null && api.enabled) return true;

                // Method D: Check RoundsWithBots additional data extension via reflection
                Type molderExtType = AccessTools.TypeByName("RoundsWithBots.Extensions.CharacterDataExtension");
                // If RoundsWithBots is not loaded, TypeByName returns null and this check is
                // skipped.
                if (molderExtType != null)
                {
                    MethodInfo getAdditionalMethod = AccessTools.Method(molderExtType, "GetAdditionalData", new Type[] { typeof(CharacterData) });
                    if (getAdditionalMethod != null)
                    {
                        object additionalData = getAdditionalMethod.Invoke(null, new object[] { data });
                        if (additionalData != null)
                        {
                            PropertyInfo isBotProp = AccessTools.Property(additionalData.GetType(), "IsBot");
                            if (isBotProp != null)
                            {
                                // The cast expects IsBot to be a bool; any other type throws, and
                                // the catch then returns false.
                                bool isBot = (bool)isBotProp.GetValue(additionalData, null);
                                if (isBot) return true;
                            }
                        }
                    }
                }
            }
            catch {}

            return false;
        }

        /// <summary>
        /// A "keyboard human" is any non-AI player without a real device showing aim input. A
        /// player whose device is InputDevice.Null always counts.
        /// </summary>
        public static bool IsKeyboardHuman(CharacterData data)
        {
            if (data == null) return false;

            // If it's an AI or bot, it doesn't represent a human player
            if (IsAI(data))
            {
                return false;
            }

            // A human player with a real device and active aim input is not treated as keyboard
            if (data.playerActions != null && data.playerActions.Device != null && data.playerActions.Device != InputDevice.Null && data.playerActions.Aim != null)
            {
                // Aim must exceed 0.15 in magnitude. For example, (0.1, 0.1) has magnitude 0.141,
                // so that player still counts as keyboard.
                if (data.playerActions.Aim.Vector.magnitude > 0.15f)
                {
                    return false; // Player has moved their mouse! Exempt from keyboard throttle checks
                }
            }

            return true;
        }

        /// <summary>
        /// Checks PlayerManager, then PlayerAssigner, then the lobby selection screens, and returns
        /// on the first keyboard human. It runs only on lobby frames with Space held.
        /// </summary>
        public static bool HasKeyboardPlayerJoined(PlayerAssigner assigner)
        {
            // Check currently active in-game players
            if (PlayerManager.instance != null && PlayerManager.instance.players != null)
            {
                for (int i = 0; i < PlayerManager.instance.players.Count; i++)
                {
                    Player p = PlayerManager.instance.players[i];
                    if (p != null && p.data != null && IsKeyboardHuman(p.data))
                    {
                        return true;
                    }
                }
            }

            // Check players in PlayerAssigner.players list
            if (assigner != null && assigner.players != null)
            {
                for (int i = 0; i < assigner.players.Count; i++)
                {
                    CharacterData data = assigner.players[i];
                    if (data != null && IsKeyboardHuman(data))
                    {
                        return true;
                    }
                }
            }

            // Check role selection lobby instances
            var selectionScreens = UnityEngine.Object.FindObjectsOfType<CharacterSelectionInstance>();
            // FindObjectsOfType scans the scene on each call and returns only active objects.
            if (selectionScreens != null)
            {
                for (int i = 0; i < selectionScreens.Length; i++)
                {
                    CharacterSelectionInstance screen = selectionScreens[i];
                    if (screen != null && screen.currentPlayer != null && screen.currentPlayer.data != null)
                    {
                        if (IsKeyboardHuman(screen.currentPlayer.data))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static void AssignColorID_Prefix(Player instance, ref int colorID)
        {
            if (colorID < 0)
            {
                colorID = 0;
            }
        }
    }
}
