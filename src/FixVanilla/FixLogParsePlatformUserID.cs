/*
 * A last-priority transpiler on the PlatformUserID(string) constructor replaces every
 * Debug.Log(object) call with DebugLog_Intercept. That call forwards the message only when
 * Logging<ModLib> is enabled. Running last means Debug.Log calls added by earlier transpilers are
 * replaced too.
 */
using System.Collections.Generic;
using HarmonyLib;
using Splatform;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixLogParsePlatformUserID
{
	[HarmonyTranspiler]
	[HarmonyPatch(typeof(PlatformUserID), MethodType.Constructor, typeof(string))]
	[HarmonyPriority(Priority.Last)]
	private static IEnumerable<CodeInstruction> PlatformUserID_Transpiler(IEnumerable<CodeInstruction> codes)
	{
		var targetMethod = AccessTools.Method(typeof(Debug), nameof(Debug.Log), [typeof(object)]);
		System.Action<object> interceptMethod = DebugLog_Intercept;
		return Transpilers.MethodReplacer(codes, targetMethod, interceptMethod.Method);
	}

	/// <summary>
	/// Has the same signature as Debug.Log(object), so MethodReplacer can swap the call target
	/// without touching the stack.
	/// </summary>
	private static void DebugLog_Intercept(object message)
	{
		if (Logging<ModLib>.IsEnabled)
		{
			Debug.Log(message);
		}
	}
}
