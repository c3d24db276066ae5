/*
 * Refreshes the crafting panel after actions that change the visible inventories: take all, stack
 * all, moving an item into the player or open container inventory, and a successful drop by the
 * local player. The last three refresh only while the inventory GUI is visible. A transpiler also
 * blanks the last UpdateCraftingPanel call in OnDropOutside.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Bravetix.Lib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixInventoryChangeCraftingUpdate
{
	[HarmonyPostfix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTakeAll))]
	private static void InventoryGui_OnTakeAll()
	{
		InventoryGui.instance.UpdateCraftingPanel();
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnStackAll))]
	private static void InventoryGui_OnStackAll()
	{
		InventoryGui.instance.UpdateCraftingPanel();
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Inventory), nameof(Inventory.MoveItemToThis), typeof(Inventory), typeof(ItemDrop.ItemData))]
	private static void Inventory_MoveItemToThis(Inventory __instance)
	{
		if (!InventoryGui.IsVisible())
		{
			return;
		}

		InventoryGui gui = InventoryGui.instance;
		// Only the player grid's inventory or the open container's inventory triggers a refresh.
		// The ?. returns null when m_containerGrid is null, so that comparison fails rather than
		// throwing.
		if (__instance == gui.m_playerGrid.GetInventory() || __instance == gui.m_containerGrid?.GetInventory())
		{
			InventoryGui.instance.UpdateCraftingPanel();
		}
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.DropItem))]
	private static void Humanoid_DropItem(Humanoid __instance, bool __result)
	{
		// Drops by other humanoids, or drops made while the GUI is hidden, cause no refresh.
		if (!Player.m_localPlayer.Is(__instance) || !InventoryGui.IsVisible())
		{
			return;
		}

		// A false result means nothing was dropped, so the panel is left as is.
		if (__result)
		{
			InventoryGui.instance.UpdateCraftingPanel();
		}
	}

	[HarmonyTranspiler]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnDropOutside))]
	private static IEnumerable<CodeInstruction> InventoryGui_OnDropOutside_Transpiler(IEnumerable<CodeInstruction> codes)
	{
		// Matches the last "this, constant 0, call UpdateCraftingPanel" sequence, the call's
		// receiver and argument plus the call itself.
		CodeMatch[] sequence =
		[
			new(OpCodes.Ldarg_0),
			new(OpCodes.Ldc_I4_0),
			new(OpCodes.Call, AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.UpdateCraftingPanel))),
		];
		// All three instructions become nop together, so the stack stays balanced. SetAndAdvance
		// keeps the instructions in place, so branch labels on them still resolve.
		return new CodeMatcher(codes)
			.End()
			.MatchStartBackwards(sequence)
			.ThrowIfInvalid("Unable to match IL sequence")
			.SetAndAdvance(OpCodes.Nop, null)
			.SetAndAdvance(OpCodes.Nop, null)
			.SetAndAdvance(OpCodes.Nop, null)
			.InstructionEnumeration();
	}
}
