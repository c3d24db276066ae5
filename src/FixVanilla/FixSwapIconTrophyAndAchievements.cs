/*
 * A postfix on InventoryGui.Awake swaps the sprites of the info panel's Achievements/Image and
 * Trophies/Image, when FixIconSwapTrophyAndAchievement is enabled.
 */
using HarmonyLib;
using UnityEngine.UI;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal class FixSwapIconTrophyAndAchievements
{
	[HarmonyPostfix]
	[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
	private static void InventoryGui_Awake(InventoryGui __instance)
	{
		if (!ModLib.Configs.FixIconSwapTrophyAndAchievement.Value)
		{
			return;
		}

		var infoPanel = __instance.m_infoPanel;
		var achievementIcon = infoPanel.Find("Achievements/Image").GetComponent<Image>();
		var trophyIcon = infoPanel.Find("Trophies/Image").GetComponent<Image>();
		(achievementIcon.sprite, trophyIcon.sprite) = (trophyIcon.sprite, achievementIcon.sprite);
	}
}
