/*
 * A prefix on ShieldDomeImageEffect.ToggleActiveImageEffect skips the original once
 * ModLib.IsApplicationQuit is true.
 */
using HarmonyLib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixShieldGenNullRefOnQuit
{
	[HarmonyPrefix]
	[HarmonyPatch(typeof(ShieldDomeImageEffect), nameof(ShieldDomeImageEffect.ToggleActiveImageEffect))]
	private static bool ShieldDomeImageEffect_ToggleActiveImageEffect()
	{
		return !ModLib.IsApplicationQuit; // Cancel if application is quitting
	}
}
