// Stand-in for HarmonyX (the Harmony that BepInEx ships, not served): the real Harmony, taught the two
// habits of HarmonyX that the plug-in's patches rely on. Transpilers see long branch forms only, and a
// prefix may skip the original by setting ref bool __runOriginal.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace BepInEx.Bootstrap {
  internal static class HarmonyX {
    private static readonly Dictionary<OpCode, OpCode> LongJumps =
      (Dictionary<OpCode, OpCode>)AccessTools.Field("HarmonyLib.CodeTranspiler:allJumpCodes").GetValue(null);

    private static bool _installed;

    internal static void Install() {
      if (_installed) return;
      _installed = true;
      var harmony = new Harmony("BepInEx.HarmonyX");
      harmony.Patch(AccessTools.Method("HarmonyLib.ILInstruction:GetCodeInstruction"),
        postfix: new HarmonyMethod(typeof(HarmonyX), nameof(LongBranch)));
      harmony.Patch(AccessTools.Method("HarmonyLib.MethodCreatorTools:EmitCallParameter"),
        postfix: new HarmonyMethod(typeof(HarmonyX), nameof(WritableRunOriginal)));
    }

    private static void LongBranch(CodeInstruction __result) {
      if (LongJumps.TryGetValue(__result.opcode, out var longJump)) __result.opcode = longJump;
    }

    /// <summary>Passes the run-original flag by reference to a prefix that takes it by reference.</summary>
    private static void WritableRunOriginal(object __0, MethodInfo __1, List<CodeInstruction> __result) {
      if (!__1.GetParameters().Any(p => p.Name == "__runOriginal" && p.ParameterType.IsByRef)) return;
      var runOriginal = Traverse.Create(__0).Field("config").Field("runOriginalVariable").GetValue();
      foreach (var code in __result.Where(code => code.operand == runOriginal)) code.opcode = OpCodes.Ldloca;
    }
  }
}
