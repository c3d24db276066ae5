using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using UnityEngine;
using Bravetix.Aliases;

namespace Bravetix.Lib.Controls;

/// <summary>
/// Remaps gamepad controls to the extended layout
/// </summary>
[HarmonyPatch]
internal static class GamepadRemap
{
    internal enum RemapRule { Automatic, Always, Never }


    /// <summary>
    /// Setup gamepad controls
    /// </summary>
    internal static void SetupControls()
    {
        // Radial setup runs even without the remap, because the config can turn the radial inputs
        // off on their own.
        if (BravetixMod.RequireGamepadRemap)
        {
            RemapControls();
        }
        SetupRadialMenu();
    }

    /// <summary>
    /// Remaps controls to the extended layout
    /// </summary>
    private static void RemapControls()
    {
        ModLogger.Message("Using gamepad extended remap");

        // guardian power
        // L1+Y=GP, keep R3 as an alt
        if (ZInput.InputLayout == InputLayout.buttons_normal)
        {
            if (ZInput.instance.GetButtonDef("JoyGP").RemapTo(GamepadInput.JoyButtonY, altKey: true))
            {
                ModLogger.Message("> Remap 'Guardian Power' to Y+Alt button");
            }
        }
        else
        {
            // Non-normal layouts do not touch Guardian Power; they move Crouch instead, onto the
            // swapped trigger or the left stick press.
            var remap = ZInput.InputLayout == InputLayout.trigger_swapped ? ControlInputs.TriggerSwappedL : GamepadInput.JoyLStickPress;

            if (ZInput.instance.GetButtonDef("JoyCrouch").RemapTo(remap, altKey: false))
            {
                ModLogger.Message($"> Remap 'Crouch' to {remap}");
            }
        }

        // Alt Place prompt presentation
        ZInput.instance.GetButtonDef("JoyAltPlace").UpdatePresentation(null, null, false);


        // Y is used for long-press radial menu
        if (ZInput.instance.GetButtonDef("JoyRadial").RemapTo(GamepadInput.JoyButtonY))
        {
            ModLogger.Message("> Remap 'Radial Menu' to Y button (long press)");
        }

        // Down D-pad is used for show/hide now
        if (ZInput.instance.GetButtonDef("JoyHide").RemapTo(GamepadInput.JoyButtonDown))
        {
            ModLogger.Message("> Remap 'Show/Hide' to D-Pad Down");
        }

        // Sit now uses the Select button with alt press
        if (ZInput.instance.GetButtonDef("JoySit").RemapTo(GamepadInput.JoyButtonStart, altKey: true))
        {
            ModLogger.Message("> Remap 'Sit' to Select button with alt press");
        }


        // remap conflicts that use Start

        if (ZInput.instance.RemoveButton("JoyChat"))
        {
            ModLogger.Message("> Removed 'Chat' button, use a keyboard or mic to chat.");
        }


        ModLogger.Info("Gamepad remap success");
    }

    /// <summary>
    /// Configures the radial menu inputs, or removes them if the radial menu is disabled
    /// </summary>
    public static void SetupRadialMenu()
    {
        // Removed buttons are not added back while running, so turning the option on again only
        // works after a restart.
        if (ModLib.Configs.GamepadRadialMenu.Value == false)
        {
            // Remove radial inputs so they don't show up in the config page
            ZInput.instance.RemoveButton("JoyRadial");
            ZInput.instance.RemoveButton("JoyRadialInteract");
            ZInput.instance.RemoveButton("JoyRadialBack");
            ZInput.instance.RemoveButton("JoyRadialClose");
            ZInput.instance.RemoveButton("JoyRadialSecondaryInteract");
            ModLogger.Message("Radial menu inputs removed per config settings, game restart required to re-enable it.");
            return;
        }

        // These four prompts get the same presentation update as JoyAltPlace when the radial menu
        // is kept.
        ZInput.instance.GetButtonDef("JoyRadialInteract").UpdatePresentation(null, null, false);
        ZInput.instance.GetButtonDef("JoyRadialBack").UpdatePresentation(null, null, false);
        ZInput.instance.GetButtonDef("JoyRadialClose").UpdatePresentation(null, null, false);
        ZInput.instance.GetButtonDef("JoyRadialSecondaryInteract").UpdatePresentation(null, null, false);
    }

    /// <summary>
    /// Updates the game to use Select button for non-remap-safe actions.
    /// ALT-keys is the primary button for crafting and placement modifiers
    /// Now works in every supported control layout
    /// </summary>
    [HarmonyPatch]
    private static class JoyAltHide
    {
        static bool InterceptInPlaceMode(Character character)
        {
            if (BravetixMod.RequireGamepadRemap == false)
            {
                return character.InPlaceMode();
            }


            // let the game know ALTs are active
            bool isPressed = new[] { "JoyLBumper", "JoyLTrigger", "JoyRBumper", "JoyRTrigger" }.Any(ZInput.GetButton);

            if (isPressed)
            {
                return character.InPlaceMode(); // vanilla logic
            }

            // With no alt held, place-mode handling is kept only while a build, inventory or map
            // screen is showing.
            return Hud.IsPieceSelectionVisible() || InventoryGui.IsVisible() || Minimap.IsOpen();
        }


        [HarmonyTranspiler]
        [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        [HarmonyPriority(Priority.Last)]
        static IEnumerable<CodeInstruction> Player_Update(IEnumerable<CodeInstruction> codes)
        {
            var inPlaceMode = AccessTools.Method(typeof(Character), nameof(Character.InPlaceMode));

            // Every InPlaceMode call in Player.Update is routed through InterceptInPlaceMode, which
            // takes the same Character argument, so the call site signature still matches.
            return Transpilers.MethodReplacer(codes, inPlaceMode, ((Func<Character, bool>)InterceptInPlaceMode).Method);
        }
    }

    /// <summary>
    /// Updates the Guardian Power key so it doesn't conflict with L1 vault/switch weapon sets
    /// </summary>
    [HarmonyPatch]
    private static class GuardianPowerY
    {
        [HarmonyTranspiler]
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
        [HarmonyPriority(Priority.VeryLow)]
        static IEnumerable<CodeInstruction> InventoryGui_Update(IEnumerable<CodeInstruction> codes)
        {
            var show = AccessTools.DeclaredMethod(typeof(InventoryGui), nameof(InventoryGui.Show));

            return Transpilers.MethodReplacer(codes, show, ((Action<InventoryGui, Container, int>)InterceptInventoryGuiShow).Method);

            void InterceptInventoryGuiShow(InventoryGui gui, Container container, int activeGroup)
            {
                // Only the buttons_normal layout maps Guardian Power to alt+Y, matching
                // RemapControls; other layouts always fall through to the normal Show call.
                if (BravetixMod.RequireGamepadRemap && ZInput.IsGamepadActive() && ZInput.InputLayout == InputLayout.buttons_normal)
                {
                    var isAlt = ZInput.GetButton(ControlInputs.JoyAlt);
                    var isGPHeld = ModLib.Configs.GamepadRadialMenu.Value ? ControlInputs.GetButtonPressQuick("JoyGP") : ZInput.GetButtonDown("JoyGP");

                    // Alt plus a GP press (a quick one while Y also holds the radial) starts the
                    // guardian power and skips opening the inventory, because Y would otherwise
                    // also open it.
                    if (isAlt && isGPHeld)
                    {
                        if (Player.m_localPlayer) Player.m_localPlayer.StartGuardianPower();
                        return;
                    }
                }

                gui.Show(container, activeGroup);
            }
        }

        [HarmonyTranspiler]
        [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        [HarmonyPriority(Priority.VeryLow)]
        static IEnumerable<CodeInstruction> Player_Update(IEnumerable<CodeInstruction> codes)
        {
            // Every "JoyGP" string load in Player.Update is swapped for a call returning the name
            // to poll, so vanilla Guardian Power polling reads a button name that is never defined
            // while the remap is active. With the remap off, the original "JoyGP" is returned and
            // behaviour is unchanged.
            return Transpilers.Manipulator(codes,
                instruction => instruction.Is(OpCodes.Ldstr, "JoyGP"),
                instruction =>
                {
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = ((Func<string>)InterceptJoyGP).Method;
                });

            string InterceptJoyGP()
            {
                if (BravetixMod.RequireGamepadRemap == false)
                {
                    return "JoyGP";
                }

                return "JoyGP_BRAVETIX_DISABLED";
            }
        }
    }

    /// <summary>
    /// Updates the game so that tapping the Y button will open up the inventory, which is now better suited on the D-Pad
    /// </summary>
    [HarmonyPatch]
    private static class TapToOpenInv
    {

        [HarmonyTranspiler]
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
        [HarmonyPriority(Priority.High)]
        static IEnumerable<CodeInstruction> InventoryGui_Update(IEnumerable<CodeInstruction> codes)
        {
            bool DetectTap(bool isJoyButtonYDown)
            {
                // requires patch, radial needs to be on, and UI should be "closed" state
                if (!BravetixMod.RequireGamepadRemap || !ModLib.Configs.GamepadRadialMenu.Value || UI.IsOpen == true)
                {
                    return isJoyButtonYDown;
                }

                // With the radial menu on, Y is shared with the long-press radial, so only a quick
                // press opens the inventory; a held Y is left to the radial.
                return ControlInputs.GetButtonPressQuick("JoyButtonY");
            }

            var matcher = new CodeMatch[] 
            {
                new(OpCodes.Ldstr, "Inventory"),
                new(OpCodes.Call, AccessTools.DeclaredMethod(typeof(ZInput), nameof(ZInput.GetButtonDown))),
                new(OpCodes.Brtrue),

                // matches IL for: ZInput.GetButtonDown("JoyButtonY");
                new(OpCodes.Ldstr, "JoyButtonY"),
                new(OpCodes.Call, AccessTools.DeclaredMethod(typeof(ZInput), nameof(ZInput.GetButtonDown))),
            };

            return new CodeMatcher(codes)
                .MatchEndForward(matcher)
                .ThrowIfInvalid("Unable to match IL sequence: InventoryGui_Update")
                .Advance(1) // moves past the GetButtonDown call so the insert lands right after it
                .Insert(new CodeInstruction(OpCodes.Call, ((Func<bool, bool>)DetectTap).Method)) // DetectTap receives the output of the Call and puts its own output on the stack
                .InstructionEnumeration();
        }
    }

    /// <summary>
    /// Updates the Sit button remap to use L1 for ALT key instead of Start. 
    /// can also use ALT to sit on chair instead of click. 
    /// Now works in every control layout because it's its own button that never changes
    /// </summary>
    [HarmonyPatch]
    private static class JoySitAltInteract
    {
        [HarmonyTranspiler]
        [HarmonyPatch(typeof(Player), nameof(Player.HandleRadialInput))]
        static IEnumerable<CodeInstruction> Player_HandleRadialInput(IEnumerable<CodeInstruction> codes)
        {
            bool InterceptJoyAltKeys(bool isBtnPressed)
            {
                if (BravetixMod.RequireGamepadRemap == false)
                {
                    return isBtnPressed;
                }

                // Forcing false removes the JoyAltKeys branch in HandleRadialInput whenever the
                // remap is on.
                return false; // always false because this is a ButtonUp event. must return false or else hint toast will show
            }

            bool InterceptJoySit(bool isBtnUp)
            {
                if (BravetixMod.RequireGamepadRemap == false)
                {
                    return isBtnUp;
                }
                // Sit fires only when the button is released while the alt modifier is held, so a
                // plain Select release no longer sits.
                var isJoyAlt = ZInput.GetButton(ControlInputs.JoyAlt);
                var result = isBtnUp && isJoyAlt;

                if (result)
                {
                    // always restore delay, vanilla only restores on ButtonUp, which would leave control disabled for subsequent clicks
                    PlayerController.SetTakeInputDelay(.8f);
                }

                return result;
            }


            var matcher = new CodeMatch[] 
            {
                new(OpCodes.Ldstr, "JoyAltKeys"),
                new(OpCodes.Call, AccessTools.Method(typeof(ZInput), nameof(ZInput.GetButton))),
                new(OpCodes.Brtrue),

                new(OpCodes.Ldstr, "JoySit"),
                new(OpCodes.Call, AccessTools.Method(typeof(ZInput), nameof(ZInput.GetButtonUp)))
            };

            // The two inserted calls each take the bool left by the preceding ZInput call and
            // return a replacement, so the stack shape and the branch that follows stay intact.
            // Advance(2) lands on the Brtrue after GetButton("JoyAltKeys"), and the first insert
            // goes before it.
            return new CodeMatcher(codes)
                .MatchStartForward(matcher)
                .ThrowIfInvalid("Could not match IL")
                .Advance(2)
                .InsertAndAdvance(new CodeInstruction(OpCodes.Call, ((Func<bool, bool>)InterceptJoyAltKeys).Method)) // input function
                .Advance(3) // move past the JoySit GetButtonUp call
                .InsertAndAdvance(new CodeInstruction(OpCodes.Call, ((Func<bool, bool>)InterceptJoySit).Method)) // input function
                .InstructionEnumeration();
        }
    }


    [HarmonyPatch]
    private static class SetRadialPressDuration
    {
        [HarmonyTranspiler]
        [HarmonyPatch(typeof(Player), nameof(Player.HandleRadialInput))]
        static IEnumerable<CodeInstruction> Player_HandleRadialInput(IEnumerable<CodeInstruction> codes)
        {
            float GetDuration()
            {
                return ModLib.Configs.GamepadRadialMenuDuration.Value;
            }

            var matcher = new CodeMatch[] 
            {
                new(OpCodes.Ldstr, "JoyRadial"),
                new(OpCodes.Call, AccessTools.DeclaredMethod(typeof(ZInput), nameof(ZInput.GetButtonPressedTimer))),
                new(OpCodes.Ldc_R4)
            };

            // Only the float constant compared with the JoyRadial press timer is replaced by a
            // call, so the hold time is read from config each time the method runs instead of
            // being fixed in IL.
            return new CodeMatcher(codes)
                .MatchEndForward(matcher)
                .ThrowIfInvalid("Unable to match IL")
                .Set(OpCodes.Call, ((Func<float>)GetDuration).Method)
                .InstructionEnumeration();
        }

    }
}
