/*
 * Adds ownership claiming to smelter fueling and loading (Smelter.OnAddFuel, OnAddOre) and to
 * fireplace use (Fireplace.Interact, UseItem) through Harmony transpilers. Both nested patch
 * classes hand their method's IL and that type's m_nview field to Process. Process splices a
 * pass-through call in after the last load of that field. When the FixFuelLeak config is on, the
 * call claims ownership of the ZNetView before the original code uses it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using JetBrains.Annotations;

namespace Bravetix.FixVanilla;

internal static class FixFuelLeak
{
	/// <summary>
	/// Searches backwards from the end, so only the last ldfld of the field is changed. Advance(1)
	/// places the call after that load. If no load is found, ThrowIfInvalid throws and the
	/// transpiler fails.
	/// </summary>
	private static IEnumerable<CodeInstruction> Process(IEnumerable<CodeInstruction> codes, FieldInfo field)
	{
		Func<ZNetView, ZNetView> intercept = ZNetViewIntercept;
		return new CodeMatcher(codes)
			.End()
			.MatchStartBackwards(
				new CodeMatch(OpCodes.Ldfld, field))
			.ThrowIfInvalid("Unable to match IL")
			.Advance(1)
			.Insert(new CodeInstruction(OpCodes.Call, intercept.Method))
			.InstructionEnumeration();

		// Takes the ZNetView from the stack and returns the same instance, so the IL after the
		// inserted call sees an unchanged stack.
		static ZNetView ZNetViewIntercept(ZNetView nview)
		{
			if (!ModLib.Configs.FixFuelLeak.Value)
			{
				return nview;
			}
			// Claiming is skipped only when m_body is set and HasOwner is true. Otherwise the
			// local side claims.
			if (nview.m_body && nview.HasOwner())
			{
				return nview;
			}

			Logging<ModLib>.Info("Claim ZDO for fueling");
			nview.ClaimOwnership();
			return nview;
		}
	}

	[HarmonyPatch]
	private static class FixSmelters
	{
		[UsedImplicitly]
		private static IEnumerable<MethodBase> TargetMethods()
		{
			yield return AccessTools.DeclaredMethod(typeof(Smelter), nameof(Smelter.OnAddFuel));
			yield return AccessTools.DeclaredMethod(typeof(Smelter), nameof(Smelter.OnAddOre));
		}

		[UsedImplicitly]
		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> codes)
		{
			var m_nview = AccessTools.DeclaredField(typeof(Smelter), nameof(Smelter.m_nview));
			return Process(codes, m_nview);
		}
	}

	[HarmonyPatch]
	private static class FixFireplaces
	{
		[UsedImplicitly]
		private static IEnumerable<MethodBase> TargetMethods()
		{
			yield return AccessTools.DeclaredMethod(typeof(Fireplace), nameof(Fireplace.Interact));
			yield return AccessTools.DeclaredMethod(typeof(Fireplace), nameof(Fireplace.UseItem));
		}

		[UsedImplicitly]
		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> codes)
		{
			var m_nview = AccessTools.DeclaredField(typeof(Fireplace), nameof(Fireplace.m_nview));
			return Process(codes, m_nview);
		}
	}
}
