/*
 * A postfix on KeyHints.ApplySettings rewrites the keyboard Dodge combat hint. It shows the
 * AltDodge binding when that button has a non-blank action path, and the right mouse button
 * otherwise.
 */
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixShowDodgeKeyHint
{
	[HarmonyPostfix]
	[HarmonyPatch(typeof(KeyHints), nameof(KeyHints.ApplySettings))]
	private static void KeyHints_ApplySettings(KeyHints __instance)
	{
		const int indexShow = 2;
		const int indexHide = 3;

		// Keyboard / Dodge
		Transform node = __instance.m_combatHints.transform.Find("Keyboard/Dodge");
		if (!node)
		{
			Logging<ModLib>.Warning("Keyboard/Dodge node is missing, aborting KeyHint rewrite for AltDodge");
			return;
		}

		// Keyboard / Dodge / key_bkg / Key
		TextMeshProUGUI keyHint = node.Find("key_bkg/Key")?.GetComponent<TextMeshProUGUI>();
		if (!keyHint)
		{
			Logging<ModLib>.Warning("key_bkg/Key is missing, aborting KeyHint rewrite for AltDodge");
			return;
		}

		// Rebound means the AltDodge button definition has a non-blank action path.
		bool isRebinded = !ZInput.instance.GetButtonDef("AltDodge").GetActionPath().IsNullOrWhiteSpace();

		keyHint.text = isRebinded ? "$KEY_AltDodge" : "$KEY_MouseRight";
		// Children 2 and 3 are shown only when AltDodge is not rebound.
		node.GetChild(indexShow).gameObject.SetActive(!isRebinded);
		node.GetChild(indexHide).gameObject.SetActive(!isRebinded);

		// Update Localization
		Localization.instance.Localize(node);
	}
}
