/*
 * Guards methods of other mods and of the game against null references by attaching Harmony
 * prefixes at runtime. Apply finds each target by type and method name through AccessTools, so
 * when a mod is not loaded its lookup returns null and that step is skipped. Each step runs in its
 * own try block and sets its own flag once patched, so a failing step does not stop the rest, and
 * a later Apply call retries only the steps not yet done. The prefixes return false to skip the
 * original method when the state it needs is missing, and true to let it run.
 */
using HarmonyLib;
using UnityEngine;

namespace RoundsPatchFpsFix.Patches
{
    public static class ModSafetyFixesPatch
    {
        /// <summary>
        /// Set while Apply runs, so a nested call made during patching returns at once instead of
        /// patching a second time.
        /// </summary>
        private static bool _isApplying = false;
        /// <summary>
        /// One flag per step, set only after harmony.Patch succeeds, so repeated Apply calls never
        /// patch the same target twice.
        /// </summary>
        private static bool _patchedRwfFollow = false;
        private static bool _patchedWwcFollow = false;
        private static bool _patchedRwfSpotlight = false;
        private static bool _patchedUnboundColor = false;
        private static bool _patchedGoBack = false;
        private static bool _patchedDeckCustomization = false;
        private static bool _patchedCardsPlus = false;
        private static bool _patchedDemonicPact = false;
        private static bool _patchedWWCPlasma = false;

        public static void Apply(Harmony harmony)
        {
            // A null Harmony instance, or a call that arrives while Apply is already running, does
            // nothing.
            if (harmony == null || _isApplying) return;
            _isApplying = true;

            try
            {
                // 1. RWF FollowPlayer Update Null Safety
                try
                {
                    if (!_patchedRwfFollow)
                    {
                        // TypeByName returns null when RWF is not loaded, so the step is skipped
                        // now and tried again on the next Apply call.
                        var rwfType = AccessTools.TypeByName("RWF.UI.FollowPlayer");
                        if (rwfType != null)
                        {
                            var updateMethod = AccessTools.Method(rwfType, "Update");
                            // The prefix is private, so it is looked up with NonPublic binding
                            // flags; renaming FollowPlayer_Prefix without changing this string
                            // leaves the step unpatched with no error.
                            var prefix = typeof(ModSafetyFixesPatch).GetMethod("FollowPlayer_Prefix", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                            if (updateMethod != null && prefix != null)
                            {
                                harmony.Patch(updateMethod, prefix: new HarmonyMethod(prefix));
                                _patchedRwfFollow = true;
                                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] RWF FollowPlayer NRE safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // 2. WWC FollowPlayer Update Null Safety
                try
                {
                    if (!_patchedWwcFollow)
                    {
                        var wwcType = AccessTools.TypeByName("WWC.UI.FollowPlayer");
                        if (wwcType != null)
                        {
                            var updateMethod = AccessTools.Method(wwcType, "Update");
                            // Same prefix as the RWF step; it works on any Component that has a
                            // public player field, so one method serves both mods.
                            var prefix = typeof(ModSafetyFixesPatch).GetMethod("FollowPlayer_Prefix", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                            if (updateMethod != null && prefix != null)
                            {
                                harmony.Patch(updateMethod, prefix: new HarmonyMethod(prefix));
                                _patchedWwcFollow = true;
                                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] WWC FollowPlayer NRE safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // 3. RWF PlayerSpotlight SetShadowOpacity Null Safety
                try
                {
                    if (!_patchedRwfSpotlight)
                    {
                        var spotlightType = AccessTools.TypeByName("RWF.UI.PlayerSpotlight");
                        if (spotlightType != null)
                        {
                            var setOpacityMethod = AccessTools.Method(spotlightType, "SetShadowOpacity");
                            var prefix = typeof(ModSafetyFixesPatch).GetMethod("Spotlight_Prefix", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                            if (setOpacityMethod != null && prefix != null)
                            {
                                harmony.Patch(setOpacityMethod, prefix: new HarmonyMethod(prefix));
                                _patchedRwfSpotlight = true;
                                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] RWF PlayerSpotlight NRE safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // 4. UnboundLib AssignColorID Bot/Null Safety
                try
                {
                    if (!_patchedUnboundColor)
                    {
                        var extType = AccessTools.TypeByName("UnboundLib.Extensions.PlayerExtensions");
                        if (extType != null)
                        {
                            var assignMethod = AccessTools.Method(extType, "AssignColorID");
                            // This prefix lives on BotSafetyFixPatch and is looked up with Public
                            // binding flags, so it must stay public and static there for this step
                            // to apply.
                            var prefix = typeof(BotSafetyFixPatch).GetMethod("AssignColorID_Prefix", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                            if (assignMethod != null && prefix != null)
                            {
                                harmony.Patch(assignMethod, prefix: new HarmonyMethod(prefix));
                                _patchedUnboundColor = true;
                                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] UnboundLib AssignColorID safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // 5. GoBack Update (InControl.InputManager.ActiveDevices NRE Guard)
                try
                {
                    if (!_patchedGoBack)
                    {
                        // GoBack is a game type referenced directly rather than by name, so this
                        // step needs no TypeByName lookup.
                        var goBackMethod = AccessTools.Method(typeof(GoBack), "Update");
                        var prefix = typeof(ModSafetyFixesPatch).GetMethod("GoBack_Update_Prefix", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                        if (goBackMethod != null && prefix != null)
                        {
                            harmony.Patch(goBackMethod, prefix: new HarmonyMethod(prefix));
                            _patchedGoBack = true;
                            RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] GoBack.Update NRE safety patch applied.");
                        }
                    }
                }
                catch { }

                // 6. DeckCustomization RarityUtils.GetThemeColor (CardChoice.instance.cardThemes NRE Guard)
                try
                {
                    if (!_patchedDeckCustomization)
                    {
                        var rarityUtilsType = AccessTools.TypeByName("DeckCustomization.RarityUtils");
                        if (rarityUtilsType != null)
                        {
                            var getThemeColorMethod = AccessTools.Method(rarityUtilsType, "GetThemeColor");
                            var prefix = typeof(ModSafetyFixesPatch).GetMethod("DeckCustomization_GetThemeColor_Prefix", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                            if (getThemeColorMethod != null && prefix != null)
                            {
                                harmony.Patch(getThemeColorMethod, prefix: new HarmonyMethod(prefix));
                                _patchedDeckCustomization = true;
                                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] DeckCustomization GetThemeColor safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // 7. CardsPlus CyberCardEffect.SetFont (transform.GetChild NRE Guard)
                try
                {
                    if (!_patchedCardsPlus)
                    {
                        var cyberType = AccessTools.TypeByName("CardsPlusPlugin.Cards.Cyberpunk.CyberCardEffect");
                        if (cyberType != null)
                        {
                            var setFontMethod = AccessTools.Method(cyberType, "SetFont");
                            var prefix = typeof(ModSafetyFixesPatch).GetMethod("CyberCardEffect_SetFont_Prefix", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                            if (setFontMethod != null && prefix != null)
                            {
                                harmony.Patch(setFontMethod, prefix: new HarmonyMethod(prefix));
                                _patchedCardsPlus = true;
                                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] CardsPlus CyberCardEffect safety patch applied.");
                            }
                        }
                    }
                }
                catch { }

                // 8. DemonicPact & ModdingUtils PlayerPatchFullReset.Prefix (Player null guard)
                try
                {
                    if (!_patchedDemonicPact)
                    {
                        var demonicPactType = AccessTools.TypeByName("DemonicPactPatch.PlayerPatchFullReset");
                        var modUtilsType = AccessTools.TypeByName("ModdingUtils.Patches.PlayerPatchFullReset");
                        
                        // Either entry is null when its mod is absent; the loop checks each one on
                        // its own.
                        var targetTypes = new System.Type[] { demonicPactType, modUtilsType };
                        var prefix = typeof(ModSafetyFixesPatch).GetMethod("DemonicPact_Prefix_Guard", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

                        foreach (var t in targetTypes)
                        {
                            if (t != null)
                            {
                                var prefixMethod = AccessTools.Method(t, "Prefix");
                                if (prefixMethod != null && prefix != null)
                                {
                                    harmony.Patch(prefixMethod, prefix: new HarmonyMethod(prefix));
                                    // The flag is set after the first successful patch, but the
                                    // loop goes on, so when both mods are loaded both targets are
                                    // patched in the same call.
                                    _patchedDemonicPact = true;
                                    RoundsPatchFpsFixPlugin.Logger?.LogInfo($"[RoundsPatchFpsFix] {t.FullName} safety patch applied.");
                                }
                            }
                        }
                    }
                }
                catch { }

                // 9. WWC PlasmaWeapon_Mono.UpdateChargeBar (UnityEngine.UI.Image chargeImage NRE Guard)
                try
                {
                    if (!_patchedWWCPlasma)
                    {
                        var plasmaType = AccessTools.TypeByName("WWC.MonoBehaviours.PlasmaWeapon_Mono");
                        if (plasmaType != null)
                        {
                            var updateChargeBarMethod = AccessTools.Method(plasmaType, "UpdateChargeBar");
                            var prefix = typeof(ModSafetyFixesPatch).GetMethod("PlasmaWeapon_UpdateChargeBar_Prefix", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                            if (updateChargeBarMethod != null && prefix != null)
                            {
                                harmony.Patch(updateChargeBarMethod, prefix: new HarmonyMethod(prefix));
                                _patchedWWCPlasma = true;
                                RoundsPatchFpsFixPlugin.Logger?.LogInfo("[RoundsPatchFpsFix] WWC PlasmaWeapon_Mono.UpdateChargeBar safety patch applied.");
                            }
                        }
                    }
                }
                catch { }
            }
            catch (System.Exception ex)
            {
                RoundsPatchFpsFixPlugin.Logger?.LogWarning($"[RoundsPatchFpsFix] Mod safety fixes note: {ex.Message}");
            }
            finally
            {
                // Cleared even after an exception, so the reentrancy guard does not block later
                // Apply calls.
                _isApplying = false;
            }
        }

        /// <summary>
        /// Prefix for FollowPlayer.Update. It reads the public instance field player by reflection.
        /// When that field holds null or a destroyed Unity object, it destroys the follower's
        /// GameObject and skips Update; Unity's overloaded == treats both cases as null. When there
        /// is no player field, or reflection throws, the original Update runs.
        /// </summary>
        private static bool FollowPlayer_Prefix(Component __instance)
        {
            try
            {
                if (__instance == null) return false;
                
                var playerField = __instance.GetType().GetField("player", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                if (playerField != null)
                {
                    var player = playerField.GetValue(__instance) as Object;
                    if (player == null)
                    {
                        Object.Destroy(__instance.gameObject);
                        return false;
                    }
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Prefix for SetShadowOpacity that takes no parameters and reads the static property BG of
        /// PlayerSpotlight. The original is skipped only when BG is null. It runs when the type or
        /// property cannot be found, or when reading the property throws.
        /// </summary>
        private static bool Spotlight_Prefix()
        {
            try
            {
                var spotlightType = AccessTools.TypeByName("RWF.UI.PlayerSpotlight");
                if (spotlightType != null)
                {
                    var bgProp = AccessTools.Property(spotlightType, "BG");
                    if (bgProp != null)
                    {
                        // The target object is null because BG is read as a static property.
                        var bg = bgProp.GetValue(null, null);
                        if (bg == null)
                        {
                            return false;
                        }
                    }
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Replaces GoBack.Update outright. Every path returns false, so the original never runs.
        /// This body repeats the back action with null checks on the device list, on each device
        /// and on its Action2.
        /// </summary>
        private static bool GoBack_Update_Prefix(GoBack __instance)
        {
            try
            {
                if (__instance == null) return false;

                var activeDevices = InControl.InputManager.ActiveDevices;
                if (activeDevices != null)
                {
                    // Each device whose Action2 was pressed this frame fires the back action once.
                    // Two devices pressing together fire it twice, and an Escape press in the same
                    // frame adds one more.
                    for (int i = 0; i < activeDevices.Count; i++)
                    {
                        InControl.InputDevice device = activeDevices[i];
                        if (device != null && device.Action2 != null && device.Action2.WasPressed)
                        {
                            // The null-conditional calls let a GoBack with no event listeners, or
                            // no target, still perform the other half of the action.
                            __instance.goBackEvent?.Invoke();
                            __instance.target?.Open();
                        }
                    }
                }

                if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
                {
                    __instance.goBackEvent?.Invoke();
                    __instance.target?.Open();
                }
            }
            catch { }
            // Also returned after an exception, so a failure here skips Update for that frame
            // rather than falling back to the original.
            return false;
        }

        /// <summary>
        /// Replaces GetThemeColor. It searches CardChoice.instance.cardThemes in array order, skips
        /// null entries, and returns the targetColor of the first entry whose themeType equals
        /// theme.
        /// </summary>
        private static bool DeckCustomization_GetThemeColor_Prefix(CardThemeColor.CardThemeColorType theme, ref UnityEngine.Color __result)
        {
            try
            {
                if (CardChoice.instance != null && CardChoice.instance.cardThemes != null)
                {
                    for (int i = 0; i < CardChoice.instance.cardThemes.Length; i++)
                    {
                        var themeCol = CardChoice.instance.cardThemes[i];
                        if (themeCol != null && themeCol.themeType == theme)
                        {
                            __result = themeCol.targetColor;
                            return false;
                        }
                    }
                }
            }
            catch { }

            // Fallback when CardChoice.instance or its themes are missing, when no entry matches,
            // or when the search throws. For example, a theme absent from cardThemes yields
            // Color.white. The original method is not called on any path.
            __result = UnityEngine.Color.white;
            return false;
        }

        /// <summary>
        /// Prefix for SetFont that lets the original run only when the component's transform has at
        /// least one child, which covers the transform.GetChild call named in Apply. Any exception
        /// also skips the original.
        /// </summary>
        private static bool CyberCardEffect_SetFont_Prefix(Component __instance)
        {
            try
            {
                if (__instance == null || __instance.transform == null)
                {
                    return false;
                }
                if (__instance.transform.childCount <= 0)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The targets are static, so the player is their first argument (__0), not __instance.
        /// </summary>
        private static bool DemonicPact_Prefix_Guard(Player __0)
        {
            // Unity's == also treats a destroyed gameObject as null, so a player whose object was
            // destroyed is skipped too. Returning false skips the patched Prefix method.
            if (__0 == null || __0.gameObject == null || __0.data == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prefix for UpdateChargeBar that reads the fields gun and chargeImage by name. If either
        /// field is renamed in that type, its value reads as null and the original is skipped.
        /// </summary>
        private static bool PlasmaWeapon_UpdateChargeBar_Prefix(UnityEngine.MonoBehaviour __instance)
        {
            try
            {
                if (__instance == null) return false;

                var type = __instance.GetType();
                
                // Resolve or recover missing gun link from parent CharacterData
                var gunField = AccessTools.Field(type, "gun");
                Gun gun = gunField?.GetValue(__instance) as Gun;

                var chargeImageField = AccessTools.Field(type, "chargeImage");
                UnityEngine.UI.Image chargeImage = chargeImageField?.GetValue(__instance) as UnityEngine.UI.Image;

                if (gun == null)
                {
                    // When gun is unset, the gun of the nearest CharacterData up the hierarchy is
                    // written back into the field, so later calls find it directly. chargeImage
                    // has no such recovery.
                    var characterData = __instance.GetComponentInParent<CharacterData>();
                    if (characterData != null && characterData.weaponHandler != null && characterData.weaponHandler.gun != null)
                    {
                        gunField?.SetValue(__instance, characterData.weaponHandler.gun);
                        gun = characterData.weaponHandler.gun;
                    }
                }

                // Skips UpdateChargeBar if either reference is still missing; when both are
                // present the original runs.
                if (gun == null || chargeImage == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
