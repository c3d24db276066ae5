/*
 * Keeps the inventory open while a text input is visible, and lets gamepad B close that text input
 * while the inventory is shown.
 */
using HarmonyLib;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixInventoryTextInput
{
	[HarmonyPrefix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
	private static void InventoryGui_Hide(InventoryGui __instance, ref bool __runOriginal)
	{
		// Leaves the decision alone if another prefix has already cancelled Hide. Otherwise Hide
		// is cancelled whenever TextInput is visible.
		if (__runOriginal)
		{
			// True if TextInput is not visible
			__runOriginal = !TextInput.IsVisible();
		}
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(TextInput), nameof(TextInput.Update))]
	private static void TextInput_Update(TextInput __instance)
	{
		if (!InventoryGui.IsVisible())
		{
			return;
		}

		// Already hiding, nothing to do
		if (__instance.m_bShouldHideNextFrame)
		{
			return;
		}

		// Runs after TextInput.Update, only while the inventory is visible and no hide is already
		// pending.
		if (ZInput.GetButtonDown("JoyButtonB"))
		{
			__instance.Hide();
		}
	}
}
