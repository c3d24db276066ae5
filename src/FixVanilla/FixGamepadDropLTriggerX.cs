/*
 * A first-priority prefix on InventoryGui.OnSelectedItem skips the original when a gamepad is
 * active, no container is open, the modifier is Move, and both JoyLTrigger and JoyButtonX are
 * held.
 */
using HarmonyLib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixGamepadDropLTriggerX
{
	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
	[HarmonyPriority(Priority.First)]
	private static bool InventoryGui_OnSelectedItem(InventoryGui __instance, InventoryGrid.Modifier mod)
	{
		if (!ModLib.Configs.FixGamepadDropLTriggerX.Value)
		{
			return true;
		}

		// A true return lets the original run, so keyboard use and open containers keep vanilla
		// behavior.
		if (!ZInput.IsGamepadActive() || __instance.IsContainerOpen())
		{
			return true;
		}

		// Gamepad - skip Original
		return mod != InventoryGrid.Modifier.Move
		       || !ZInput.GetButton("JoyLTrigger") || !ZInput.GetButton("JoyButtonX");
	}
}
