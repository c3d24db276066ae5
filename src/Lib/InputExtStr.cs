/*
 * Extension methods that turn input bindings into display text: the action string a gamepad input
 * is currently bound to, a rich-text sprite tag for that action on the active gamepad platform,
 * and a localized label for a keyboard or mouse KeyCode. ToSpriteString builds on ToActionString,
 * so a rebind changes both.
 */
namespace Bravetix.Lib
{
    public static class InputExtStr
    {
        /// <summary>
        /// Looked up on each call, so the current binding shows after a rebind.
        /// </summary>
        public static string ToActionString(this GamepadInput gamepadButton)
        {
            return ZInput.instance.GetBoundActionString(gamepadButton);
        }

        /// <summary>
        /// Returns an empty string when the bound action has no entry in s_gamepadSpriteMap, so
        /// callers can append the result without checking it first.
        /// </summary>
        public static string ToSpriteString(this GamepadInput gamepadButton)
        {
            var actionString = ToActionString(gamepadButton);
            if (ZInput.s_gamepadSpriteMap.TryGetValue(actionString, out var output))
            {
                // The sprite set follows the gamepad platform, as ZInputExt.GetSpriteTag does.
                var platform = ZInput.instance.GetGamepadPlatform();
                // The entry is indexed by the platform value, which also names the sprite asset,
                // so one action maps to a different sprite name per platform.
                return $"<sprite=\"{platform}\" name=\"{output[platform]}\">";
            }

            return string.Empty;
        }

        public static string ToDisplayText(this UnityEngine.KeyCode keycode)
        {
            // Values starting with "$" are translation tokens resolved by Localize below, while
            // entries such as "Mouse-3" or "," are shown as written. Any other key falls back to
            // its enum name, so KeyCode.F1 shows as "F1". KeypadEnter reuses the Return token, so
            // both keys show the same label.
            var rawValue = keycode switch
            {
                UnityEngine.KeyCode.Mouse0 => "$button_mouse0",
                UnityEngine.KeyCode.Mouse1 => "$button_mouse1",
                UnityEngine.KeyCode.Mouse2 => "$button_mouse2",
                UnityEngine.KeyCode.Mouse3 => "Mouse-3",
                UnityEngine.KeyCode.Mouse4 => "Mouse-4",
                UnityEngine.KeyCode.None => "$menu_none",
                UnityEngine.KeyCode.Space => "$button_space",
                UnityEngine.KeyCode.Return => "$button_return",
                UnityEngine.KeyCode.Comma => ",",
                UnityEngine.KeyCode.Period => ".",
                UnityEngine.KeyCode.LeftShift => "$button_lshift",
                UnityEngine.KeyCode.RightShift => "$button_rshift",
                UnityEngine.KeyCode.LeftAlt => "$button_lalt",
                UnityEngine.KeyCode.RightAlt => "$button_ralt",
                UnityEngine.KeyCode.LeftControl => "$button_lctrl",
                UnityEngine.KeyCode.RightControl => "$button_rctrl",
                UnityEngine.KeyCode.KeypadEnter => "$button_return",
                _ => keycode.ToString(),
            };

            return Localization.instance.Localize(rawValue);
        }
    }
}
