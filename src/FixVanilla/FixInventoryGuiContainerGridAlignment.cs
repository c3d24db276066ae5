/*
 * A prefix on InventoryGui.Show sets m_firstContainerUpdate to true on every show, before the
 * original Show body runs.
 */
using HarmonyLib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixInventoryGuiContainerGridAlignment
{
	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
	private static void InventoryGui_Show(InventoryGui __instance)
	{
		__instance.m_firstContainerUpdate = true;
	}
}
