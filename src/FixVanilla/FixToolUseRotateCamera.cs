using System.Collections.Generic;
using HarmonyLib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixToolUseRotateCamera
{
	[HarmonyTranspiler]
	[HarmonyPatch(typeof(Player), nameof(Player.AlwaysRotateCamera))]
	private static IEnumerable<CodeInstruction> Player_AlwaysRotateCamera(IEnumerable<CodeInstruction> codes)
	{
		var targetMethod = AccessTools.Method(typeof(Character), nameof(Character.InPlaceMode), null);
		System.Func<Character, bool> interceptMethod = InPlaceMode_Intercept;
		// Replaces every InPlaceMode call in AlwaysRotateCamera.
		return Transpilers.MethodReplacer(codes, targetMethod, interceptMethod.Method);
	}

	private static bool InPlaceMode_Intercept(Character c)
	{
		// Returns: False if Character is not in InPlaceMode,
		// OR if Hud is user forced hidden.
		return c.InPlaceMode() && !Hud.IsUserHidden();
	}
}
