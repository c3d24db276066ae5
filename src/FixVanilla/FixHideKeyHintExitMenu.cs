/*
 * A postfix on KeyHints.Awake hides the Inventory ExitMenu key hint every time Awake runs. No
 * config gate applies.
 */
using HarmonyLib;
using Bravetix.Lib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixHideKeyHintExitMenu
{
	[HarmonyPostfix]
	[HarmonyPatch(typeof(KeyHints), nameof(KeyHints.Awake))]
	internal static void KeyHints_Awake()
	{
		Logging<ModLib>.Info("Hiding KeyHint: Inventory.ExitMenu");
		KeyHint.SetVisible(HintType.Inventory, HintName.ExitMenu, false);
	}
}
