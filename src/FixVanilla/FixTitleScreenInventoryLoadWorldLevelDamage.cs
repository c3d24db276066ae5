/*
 * A prefix on the parameterless ItemData.GetDamage skips the original when no Game instance
 * exists. The result is then left at its default value.
 */
using HarmonyLib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal class FixTitleScreenInventoryLoadWorldLevelDamage
{
	[HarmonyPrefix]
	[HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDamage), [])]
	private static bool ItemDrop_ItemData_GetDamage()
	{
		return Game.instance;
	}
}
