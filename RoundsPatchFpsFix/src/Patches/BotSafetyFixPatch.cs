using System;
using HarmonyLib;
using UnityEngine;
using InControl;
using System.Reflection;

namespace RoundsPatchFpsFix.Patches
{
    public static partial class BotSafetyFixPatch
    {
        /// <summary>
        /// Cooldowns are in seconds of real time, compared against Time.realtimeSinceStartup.
        /// </summary>
        private const float BotSpawnCooldown = 0.4f;
        private const float PlayerJoinCooldown = 0.8f;
        /// <summary>
        /// Starting at -10 means the first press is never throttled, because now minus -10 is at
        /// least 10 seconds.
        /// Starting at -10 makes the first press pass every cooldown.
        /// </summary>
        private static float _lastBotCreatedTime = -10f;
        private static float _lastPlayerJoinTime = -10f;

        /// <summary>
        /// True when either PlayerManager or PlayerAssigner holds at least one player of any kind.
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
        /// Any one match counts as AI. The string-based lookups avoid compile-time references to
        /// those component types.
        /// Most checks use string component names so AI types missing at runtime give null and do
        /// not fail to load.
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
                Type extType = AccessTools.TypeByName("RoundsWithBots.Extensions.CharacterDataExtension");
                // If RoundsWithBots is not loaded, TypeByName returns null and this check is
                // skipped.
                // The bot mod is reached only by reflection, so the check adds no compile-time
                // dependency; with that mod absent, extType is null.
                if (extType != null)
                {
                    MethodInfo getAdditionalMethod = AccessTools.Method(extType, "GetAdditionalData", new Type[] { typeof(CharacterData) });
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
                                // A cast failure or an invoke exception lands in the catch and the
                                // result is false.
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
        /// A "keyboard human" is any non-AI player without a real device. A player whose device is
        /// InputDevice.Null always counts.
        /// A gamepad player counts as a gamepad player whether its stick moves or is at rest.
        /// </summary>
        public static bool IsKeyboardHuman(CharacterData data)
        {
            if (data == null) return false;

            // If it's an AI or bot, it doesn't represent a human player
            // AI players are never keyboard humans
            if (IsAI(data))
            {
                return false;
            }

            // A human player with a real device is not treated as keyboard
            // If it has an active device, it is a gamepad human!
            if (data.playerActions != null && data.playerActions.Device != null && data.playerActions.Device != InputDevice.Null && data.playerActions.Aim != null)
            {
                return false; // Exempt from keyboard throttle checks
            }

            // Treat as keyboard human
            return true;
        }

        /// <summary>
        /// Checks PlayerManager, then PlayerAssigner, then the lobby selection screens, and returns
        /// on the first keyboard human. It runs only on lobby frames with Space held.
        /// Checks, in order, spawned players, the assigner's list and selection screens; the first
        /// keyboard human found returns true.
        /// </summary>
        public static bool HasKeyboardPlayerJoined(PlayerAssigner assigner)
        {
            // Check currently active in-game players
            // Check PlayerManager active players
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
            // Check PlayerAssigner list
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
            // Check character selection instances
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
    }
}
