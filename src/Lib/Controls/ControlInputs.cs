using System.Reflection;
using UnityEngine.InputSystem.LowLevel;

namespace Bravetix.Lib.Controls;

/// <summary>
///   Support for managing custom controls
/// </summary>
public static class ControlInputs
{
    /// <summary>
    ///   Create a new control action
    /// </summary>
    public static ActionString Create(string label = null)
    {
        // GetCallingAssembly ties the action to the mod that called Create, which decides the name
        // prefix and shutdown grouping.
        return new ActionString(Assembly.GetCallingAssembly(), label);
    }

    internal static ActionString Create(string label, string nameOverride)
    {
        return new ActionString(Assembly.GetCallingAssembly(), label, nameOverride);
    }

    /// <summary>
    ///   Get the enhanced keyboard key action
    /// </summary>
    public static string JoyAlt => "JoyAltKeys";

    /// <summary>
    /// These names follow the game's trigger swap setting, so the same logical side maps to the
    /// physical button the player chose.
    /// </summary>
    private static string JoyLTriggerSwapped => ZInput.SwapTriggers ? "JoyRTrigger" : "JoyLTrigger";

    private static string JoyLBumperSwapped => ZInput.SwapTriggers ? "JoyRBumper" : "JoyLBumper";

    /// <summary>
    ///   Get the game's setting for swapping the trigger buttons
    /// </summary>
    public static GamepadInput TriggerSwappedL => ZInput.SwapTriggers ? GamepadInput.R2 : GamepadInput.L2;

    /// <summary>
    ///   Get the game's setting for swapping the trigger buttons
    /// </summary>
    public static GamepadInput TriggerSwappedR => ZInput.SwapTriggers ? GamepadInput.L2 : GamepadInput.R2;


    /// <summary>
    ///   Test for a button quick press action
    /// </summary>
    /// <param name="name">Button action name</param>
    /// <param name="maxDuration">Allowable "quick" press time in seconds</param>
    /// <returns>True if button was quickly pressed.</returns>
    public static bool GetButtonPressQuick(string name, float maxDuration = 0.3f)
    {
        var up = ZInput.GetButtonUp(name);
        var lastPressed = ZInput.GetButtonLastPressedTimer(name);
        // A timer of zero or less is not counted as a press; the upper limit is exclusive.
        var pressedQuick = up && lastPressed > 0 && lastPressed < maxDuration;
        if (pressedQuick)
        {
            // Resetting the status stops the same release from being seen as a quick press again
            // in the same frame.
            ZInput.ResetButtonStatus(name);
        }

        return pressedQuick;
    }

    /// <summary>
    ///   Test for a long button press action
    /// </summary>
    /// <param name="name">Button action name</param>
    /// <param name="minDuration">Amount of time in seconds to count as a long action</param>
    /// <returns>True if button has been pressed "long enough"</returns>
    public static bool GetButtonPressLong(string name, float minDuration = 0.5f)
    {
        var pressed = ZInput.GetButton(name);
        var pressTimer = ZInput.GetButtonPressedTimer(name);
        // This stays true every frame while the button is held past minDuration; callers must
        // handle repeats.
        return pressed && pressTimer >= minDuration;
    }
}
