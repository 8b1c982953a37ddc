/*
 * Checks ModSafetyFixesPatch against other mods. It must skip mods that are not loaded and patch
 * each target with exactly one prefix once they are. Its guards must keep game and mod methods
 * from throwing on null, destroyed or out-of-range input. The Lazy field runs the load-and-apply
 * step once for the whole class, and every test's constructor reads it first. ModTargets is kept
 * out of line, so the mod types it names are resolved only when it is called.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CardsPlusPlugin.Cards.Cyberpunk;
using HarmonyLib;
using InControl;
using RoundsPatchFpsFix.Patches;
using UnboundLib.Extensions;
using UnityEngine;
using UnityEngine.UI;
using WWC.MonoBehaviours;
using Xunit;

namespace RoundsPatchFpsFix.Tests
{
    public class SafetyFixTests
    {
        /// <summary>
        /// The other mods are loaded here only, after the plug-in has started, as mods that load
        /// later would be; then Apply runs twice.
        /// </summary>
        private static readonly Lazy<(bool VisibleAtStart, bool[] PatchedAtStart, MethodBase[] Targets)> Mods =
            new Lazy<(bool, bool[], MethodBase[])>(LoadModsAndApplyTwice);

        /// <summary>
        /// Records whether a mod type can be found by name before any mod is loaded, then whether
        /// any target already has patches. It then applies twice, so a second apply can be shown to
        /// add nothing.
        /// </summary>
        private static (bool, bool[], MethodBase[]) LoadModsAndApplyTwice()
        {
            _ = Host.Plugin;
            // Looked up by name before ModTargets runs, so the mod type is expected to be absent
            // at this point.
            bool visible = AccessTools.TypeByName("RWF.UI.FollowPlayer") != null;
            MethodBase[] targets = ModTargets();
            // Patch info must be missing for every target before Apply runs.
            bool[] patched = targets.Select(t => Harmony.GetPatchInfo(t) != null).ToArray();
            ModSafetyFixesPatch.Apply(RoundsPatchFpsFixPlugin.HarmonyInstance);
            ModSafetyFixesPatch.Apply(RoundsPatchFpsFixPlugin.HarmonyInstance);
            return (visible, patched, targets);
        }

        /// <summary>
        /// Runs before a test method that names the mods' types is compiled, which would load them.
        /// </summary>
        public SafetyFixTests()
        {
            _ = Mods.Value;
        }

        /// <summary>
        /// NoInlining keeps this method compiled on its own, so the mod types it names are loaded
        /// only when it is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static MethodBase[] ModTargets()
        {
            return new MethodBase[]
            {
                AccessTools.Method(typeof(RWF.UI.FollowPlayer), "Update"),
                AccessTools.Method(typeof(WWC.UI.FollowPlayer), "Update"),
                AccessTools.Method(typeof(RWF.UI.PlayerSpotlight), "SetShadowOpacity"),
                AccessTools.Method(typeof(DeckCustomization.RarityUtils), "GetThemeColor"),
                AccessTools.Method(typeof(CyberCardEffect), "SetFont"),
                AccessTools.Method(typeof(DemonicPactPatch.PlayerPatchFullReset), "Prefix"),
                AccessTools.Method(typeof(ModdingUtils.Patches.PlayerPatchFullReset), "Prefix"),
                AccessTools.Method(typeof(PlasmaWeapon_Mono), "UpdateChargeBar")
            };
        }

        [Fact]
        public void Apply_SkipsAbsentMods_PatchesEachOnceWhenLoaded()
        {
            (bool VisibleAtStart, bool[] PatchedAtStart, MethodBase[] Targets) mods = Mods.Value;

            Assert.False(mods.VisibleAtStart);
            Assert.All(mods.PatchedAtStart, Assert.False);
            // Besides the mod targets, GoBack.Update and AssignColorID must also carry exactly one
            // prefix from this plug-in after two applies.
            Assert.All(mods.Targets.Concat(new MethodBase[] { AccessTools.Method(typeof(GoBack), "Update"), AccessTools.Method(typeof(PlayerExtensions), "AssignColorID") }),
                target => Assert.Single(Harmony.GetPatchInfo(target).Prefixes, p => p.owner == RoundsPatchFpsFixPlugin.ModId));
        }

        [Fact]
        public void Guards_KeepTheGameAndModsFromThrowing()
        {
            RWF.UI.FollowPlayer follower = new GameObject("Follower").AddComponent<RWF.UI.FollowPlayer>();
            follower.player = PlayerTests.NewPlayer().GetComponent<Player>();
            UnityEngine.Object.Destroy(follower.player.gameObject);
            // The followed player is already destroyed. Update must not throw and is expected to
            // destroy the follower itself.
            follower.Update();
            Assert.True(follower == null);

            RWF.UI.PlayerSpotlight.BG = null;
            // With BG null, SetShadowOpacity must return without throwing.
            RWF.UI.PlayerSpotlight.SetShadowOpacity(0.5f);

            Player player = PlayerTests.NewPlayer().GetComponent<Player>();
            // A negative color id gives the same result as 0.
            Assert.Equal(player.AssignColorID(0), player.AssignColorID(-1));

            InputManager.ActiveDevices = null;
            GoBack goBack = new GameObject("GoBack").AddComponent<GoBack>();
            int wentBack = 0;
            goBack.goBackEvent.AddListener(() => wentBack++);
            // With ActiveDevices null, Escape must still fire the go-back event exactly once.
            Host.Hold(KeyCode.Escape, goBack.Update);
            Assert.Equal(1, wentBack);

            CardChoice.instance = null;
            // Without a CardChoice instance, the theme color falls back to white.
            Assert.Equal(Color.white, DeckCustomization.RarityUtils.GetThemeColor(CardThemeColor.CardThemeColorType.DefensiveBlue));

            new GameObject("Card").AddComponent<CyberCardEffect>().SetFont();

            DemonicPactPatch.PlayerPatchFullReset.Prefix(null);
            DemonicPactPatch.PlayerPatchFullReset.Prefix(player);
            // The null player is skipped, so only the real player's data ends up in Reset.
            Assert.Equal(new[] { player.data }, DemonicPactPatch.PlayerPatchFullReset.Reset);

            CharacterData holder = PlayerTests.NewPlayer();
            holder.weaponHandler = holder.gameObject.AddComponent<WeaponHandler>();
            holder.weaponHandler.gun = holder.gameObject.AddComponent<Gun>();
            holder.weaponHandler.gun.currentCharge = 0.7f;
            PlasmaWeapon_Mono plasma = new GameObject("Plasma").AddComponent<PlasmaWeapon_Mono>();
            plasma.transform.parent = holder.transform;
            plasma.chargeImage = plasma.gameObject.AddComponent<Image>();
            // The plasma weapon sits under a player whose gun holds a charge of 0.7.
            // UpdateChargeBar is expected to find that gun through the parent and fill the bar to
            // 0.7.
            plasma.UpdateChargeBar();
            Assert.Same(holder.weaponHandler.gun, plasma.gun);
            Assert.Equal(0.7f, plasma.chargeImage.fillAmount);
        }
    }
}
