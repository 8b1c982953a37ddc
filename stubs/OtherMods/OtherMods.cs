// Stand-ins for the other mods whose methods ModSafetyFixesPatch guards (RWF, WWC, DeckCustomization,
// CardsPlus, DemonicPact, ModdingUtils): one class each with only the members it names, doing their
// plain work. NoInlining keeps every patch in effect.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace RWF.UI
{
    public class FollowPlayer : MonoBehaviour
    {
        public Player player;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            transform.position = player.transform.position;
        }
    }

    public static class PlayerSpotlight
    {
        public static GameObject BG { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetShadowOpacity(float opacity)
        {
            BG.GetComponent<Image>().color = new Color(0f, 0f, 0f, opacity);
        }
    }
}

namespace WWC.UI
{
    public class FollowPlayer : MonoBehaviour
    {
        public Player player;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update()
        {
            transform.position = player.transform.position;
        }
    }
}

namespace WWC.MonoBehaviours
{
    public class PlasmaWeapon_Mono : MonoBehaviour
    {
        public Gun gun;
        public Image chargeImage;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateChargeBar()
        {
            chargeImage.fillAmount = gun.currentCharge;
        }
    }
}

namespace DeckCustomization
{
    public static class RarityUtils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Color GetThemeColor(CardThemeColor.CardThemeColorType theme)
        {
            return Array.Find(CardChoice.instance.cardThemes, t => t.themeType == theme).targetColor;
        }
    }
}

namespace CardsPlusPlugin.Cards.Cyberpunk
{
    public class CyberCardEffect : MonoBehaviour
    {
        public Transform fontTarget;

        /// <summary>
        /// The font goes on the card's first child.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFont()
        {
            fontTarget = transform.GetChild(0);
        }
    }
}

namespace DemonicPactPatch
{
    public class PlayerPatchFullReset
    {
        public static readonly List<CharacterData> Reset = new List<CharacterData>();

        /// <summary>
        /// Clears the pact of the player being reset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Prefix(Player __instance)
        {
            Reset.Add(__instance.data);
        }
    }
}

namespace ModdingUtils.Patches
{
    public class PlayerPatchFullReset
    {
        public static readonly List<CharacterData> Reset = new List<CharacterData>();

        /// <summary>
        /// Clears the effects of the player being reset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Prefix(Player __instance)
        {
            Reset.Add(__instance.data);
        }
    }
}
