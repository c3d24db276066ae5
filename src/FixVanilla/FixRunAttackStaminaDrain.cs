/*
 * A postfix on Character.CheckRun turns a true result into false while the character is in an
 * attack, when FixRunAttackStaminaDrain is enabled. False results are never changed.
 */
using HarmonyLib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixRunAttackStaminaDrain
{
	[HarmonyPostfix]
	[HarmonyPatch(typeof(Character), nameof(Character.CheckRun))]
	private static void Character_CheckRun(Character __instance, ref bool __result)
	{
		if (!ModLib.Configs.FixRunAttackStaminaDrain.Value)
		{
			return;
		}

		// False if Character is in Attack
		if (__result)
		{
			__result = !__instance.InAttack();
		}
	}
}
