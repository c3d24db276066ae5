/*
 * A transpiler in Player.Update finds the first "IsGamepadActive, brfalse, ldloc.0" sequence and
 * inserts ApplyFix right after the ldloc.0. The loaded local then passes through ApplyFix before
 * the original code consumes it.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Bravetix.Lib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixJoyAltPlaceNoBuild
{
	[HarmonyTranspiler]
	[HarmonyPatch(typeof(Player), nameof(Player.Update))]
	private static IEnumerable<CodeInstruction> Player_Update_Transpile(IEnumerable<CodeInstruction> codes)
	{
		return new CodeMatcher(codes)
			.MatchEndForward(
				new CodeMatch(OpCodes.Call, AccessTools.Method(typeof(ZInput), nameof(ZInput.IsGamepadActive))),
				new CodeMatch(OpCodes.Brfalse),
				new CodeMatch(OpCodes.Ldloc_0))
			.ThrowIfInvalid("Invalid IL match sequence")
			.Advance(1)
			.Insert(
				new CodeInstruction(OpCodes.Call, ((System.Func<bool, bool>)ApplyFix).Method))
			.InstructionEnumeration();
	}

	/// <summary>
	/// Passes true through unchanged. It turns false into true only when build mode is inactive.
	/// Example: with the local false and build mode active, it returns false.
	/// </summary>
	private static bool ApplyFix(bool isInventoryGuiVisible)
	{
		return isInventoryGuiVisible || !UI.IsBuildModeActive;
	}
}
