/*
 * A very-low-priority transpiler on InventoryGui.Update retargets its first two InventoryGui.Hide
 * calls. The first now always hides the inventory and closes any visible TextInput first. The
 * second hides the inventory only when no TextInput is visible.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixTextInputInventoryHide
{
	[HarmonyTranspiler]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
	[HarmonyPriority(Priority.VeryLow)]
	private static IEnumerable<CodeInstruction> InventoryGui_Update_Transpiler(IEnumerable<CodeInstruction> codes)
	{
		var searchSequence = new CodeMatch(OpCodes.Call, AccessTools.Method(typeof(InventoryGui), nameof(InventoryGui.Hide)));

		System.Action<InventoryGui> cancelMethod = InventoryGui_HideCancel_Intercept;
		System.Action<InventoryGui> forceMethod = InventoryGui_HideForce_Intercept;
		// After the first Set, that instruction no longer calls Hide. The second forward search
		// therefore finds the next Hide call rather than the same one.
		return new CodeMatcher(codes)
			.MatchStartForward(searchSequence)
			.ThrowIfInvalid("Unable to match first IL")
			.Set(OpCodes.Call, forceMethod.Method)
			.MatchStartForward(searchSequence)
			.ThrowIfInvalid("Unable to match second IL")
			.Set(OpCodes.Call, cancelMethod.Method)
			.InstructionEnumeration();
	}

	/// <summary>
	/// Each intercept is static and takes the InventoryGui the instance call already had on the
	/// stack, so no other IL changes are needed.
	/// </summary>
	private static void InventoryGui_HideForce_Intercept(InventoryGui gui)
	{
		// Force hide even if TextInput is visible
		if (TextInput.IsVisible())
		{
			TextInput.instance.Hide();
		}

		gui.Hide();
	}

	private static void InventoryGui_HideCancel_Intercept(InventoryGui gui)
	{
		if (!TextInput.IsVisible())
		{
			gui.Hide();
		}
	}
}
