/*
 * A transpiler on Recipe.GetAmount replaces the last read of m_quality from the item behind
 * argument 3 with a call to SingleReqItemQuality_Intercept. The item reference is loaded through
 * the pointer as before. The intercept then reads the quality, returning 1 when the item is null.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using ItemData = ItemDrop.ItemData;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixRecipeGetAmountSingleItem
{
	[HarmonyTranspiler]
	[HarmonyPatch(typeof(Recipe), nameof(Recipe.GetAmount))]
	private static IEnumerable<CodeInstruction> Recipe_GetAmount_Transpiler(IEnumerable<CodeInstruction> codes)
	{
		System.Func<ItemData, int> targetFor = SingleReqItemQuality_Intercept;
		CodeMatch[] searchSequence =
		[
			new(OpCodes.Ldarg_3), // load the req out
			new(OpCodes.Ldind_Ref), // load the req value
			new(OpCodes.Ldfld, AccessTools.Field(typeof(ItemData), nameof(ItemData.m_quality))), // load quality
		];
		// MatchEndBackwards leaves the cursor on the ldfld. Set swaps it for the call, which takes
		// the same ItemData from the stack and pushes the same int.
		return new CodeMatcher(codes)
			.End()
			.MatchEndBackwards(searchSequence)
			.ThrowIfInvalid("Unable to match IL")
			.Set(OpCodes.Call, targetFor.Method)
			.InstructionEnumeration();
	}

	private static int SingleReqItemQuality_Intercept(ItemData singleReqItem)
	{
		// Example: the item behind argument 3 is null, so this returns 1 instead of reading a
		// field.
		if (singleReqItem == default)
		{
			return 1;
		}
		return singleReqItem.m_quality;
	}
}
