/*
 * A very-low-priority transpiler on EffectArea.IsPointPlus025InsideBurningArea reroutes the result
 * of a Bounds.Contains test through an intercept before the following brfalse uses it. The
 * intercept also gets the address of local 1 as a KeyValuePair of Bounds and EffectArea. When
 * FixFireIsLit is on, an area only counts if its EffectArea still exists and is active and
 * enabled.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixIsInsideBurningArea
{
	[HarmonyTranspiler]
	[HarmonyPatch(typeof(EffectArea), nameof(EffectArea.IsPointPlus025InsideBurningArea))]
	[HarmonyPriority(Priority.VeryLow)]
	private static IEnumerable<CodeInstruction> EffectArea_IsPointPlus025InsideBurningArea(
		IEnumerable<CodeInstruction> codes)
	{
		// MatchEndForward leaves the cursor on the brfalse. Insert puts the new instructions
		// before it, so they consume the Contains bool and leave a bool for the branch.
		CodeMatch[] searchSequence =
		[
			new(OpCodes.Ldarg_0),
			new(OpCodes.Call, AccessTools.DeclaredMethod(typeof(Bounds), nameof(Bounds.Contains))),
			new(OpCodes.Brfalse),
		];
		var intercept = IsInsideWorkingFlameIntercept;
		// Ldloca_S pushes local 1 by address to match the ref parameter. This depends on local 1
		// being the KeyValuePair<Bounds, EffectArea> in the target method.
		return new CodeMatcher(codes)
			.MatchEndForward(searchSequence)
			.ThrowIfInvalid("Unable to match IL sequence")
			.Insert([
				new CodeInstruction(OpCodes.Ldloca_S, (byte)1),
				new CodeInstruction(OpCodes.Call, intercept.Method),
			])
			.InstructionEnumeration();

		// Example: the point is inside the bounds but the EffectArea's GameObject is inactive.
		// With the config on, this returns false and the brfalse treats the area as not containing
		// the point.
		static bool IsInsideWorkingFlameIntercept(bool inArea, ref KeyValuePair<Bounds, EffectArea> burningArea)
		{
			if (!inArea)
			{
				// Original
				return false;
			}

			if (!ModLib.Configs.FixFireIsLit.Value)
			{
				// Always true if ConfigEntry is false
				return true;
			}

			// If GameObject is missing, or is not active, fire is not working!
			EffectArea effectArea = burningArea.Value;
			// The Unity bool conversion is false for a destroyed EffectArea, so missing areas also
			// return false.
			return effectArea && effectArea.isActiveAndEnabled;
		}
	}
}
