// Stand-in for the UnboundLib mod: its plug-in, the MODS menu pages, the game-mode hooks and the
// player colour extension. OpenMenu and TriggerHook are the host's side: opening a page, firing a hook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using TMPro;
using UnboundLib.GameModes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnboundLib
{
    [BepInPlugin("com.willis.rounds.unbound", "UnboundLib", "3.2.14")]
    public class Unbound : BaseUnityPlugin
    {
        private static readonly Dictionary<string, Action<GameObject>> Menus = new Dictionary<string, Action<GameObject>>();

        /// <summary>
        /// Only guiAction is kept, and a repeated name replaces the earlier one; buttonAction,
        /// parent and showInPauseMenu are ignored, whereas UnboundLib adds a button for the page to
        /// the MODS menu.
        /// </summary>
        public static void RegisterMenu(string name, UnityAction buttonAction, Action<GameObject> guiAction, GameObject parent = null, bool showInPauseMenu = false)
        {
            Menus[name] = guiAction;
        }

        /// <summary>
        /// Builds the named page as the MODS menu does when it is opened.
        /// </summary>
        public static GameObject OpenMenu(string name)
        {
            GameObject page = new GameObject(name);
            Menus[name](page);
            return page;
        }
    }
}

namespace UnboundLib.Utils.UI
{
    public static class MenuHandler
    {
        public static GameObject CreateText(string text, GameObject parent, out TextMeshProUGUI uiText, int fontSize = 60)
        {
            GameObject item = new GameObject(text);
            item.transform.parent = parent.transform;
            uiText = item.AddComponent<TextMeshProUGUI>();
            uiText.text = text;
            uiText.fontSize = fontSize;
            return item;
        }

        public static GameObject CreateToggle(bool value, string text, GameObject parent, UnityAction<bool> onValueChangedAction = null, int fontSize = 60)
        {
            GameObject item = CreateText(text, parent, out _, fontSize);
            Toggle toggle = item.AddComponent<Toggle>();
            toggle.isOn = value;
            if (onValueChangedAction != null) toggle.onValueChanged.AddListener(onValueChangedAction);
            return item;
        }
    }
}

namespace UnboundLib.GameModes
{
    public interface IGameModeHandler
    {
    }

    public static class GameModeManager
    {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> Hooks = new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!Hooks.TryGetValue(key, out var list)) Hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        /// <summary>
        /// Runs each hook kept under key to its end.
        /// </summary>
        public static void TriggerHook(string key)
        {
            if (!Hooks.TryGetValue(key, out var list)) return;
            foreach (var hook in list)
            {
                // Each hook gets a null handler and is run to its end at once; in UnboundLib,
                // TriggerHook is itself a coroutine that passes the current game-mode handler.
                IEnumerator run = hook(null);
                while (run.MoveNext())
                {
                }
            }
        }
    }
}

namespace UnboundLib.Extensions
{
    public static class PlayerExtensions
    {
        private static readonly Color[] Colors =
        {
            new Color(1f, 0.5f, 0f, 1f),
            new Color(0.2f, 0.4f, 1f, 1f),
            new Color(1f, 0.2f, 0.2f, 1f),
            new Color(0.2f, 0.8f, 0.2f, 1f)
        };

        /// <summary>
        /// Picks the player's colour by its id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Color AssignColorID(this Player instance, int colorID)
        {
            return Colors[colorID % Colors.Length];
        }
    }
}
