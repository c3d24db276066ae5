/*
 * A postfix on Localize(string) appends one space to the translation of $msg_turretotherammo when
 * it doesn't already end in a space. Example: "X" becomes "X ".
 */
using HarmonyLib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixTurretLocalization
{
	[HarmonyPostfix]
	[HarmonyPatch(typeof(Localization), nameof(Localization.Localize), [typeof(string)])]
	private static void Localization_Localize(Localization __instance, string text, ref string __result)
	{
		if (text == "$msg_turretotherammo" && !__result.EndsWith(" "))
		{
			__result += " ";
		}
	}
}
