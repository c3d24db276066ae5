/*
 * Hides player identity text from non-admins. A postfix on SessionPlayerListEntry.SetValues
 * toggles the platform user id text. A postfix on ConnectPanel.Update toggles each player list
 * element's "hostname" text every frame. Both show the text only when Jotunn's
 * SynchronizationManager reports the local player as an admin.
 */
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using Valheim.UI;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal class FixPrivatePlayerList
{
	[HarmonyPostfix]
	[HarmonyPatch(typeof(SessionPlayerListEntry), nameof(SessionPlayerListEntry.SetValues))]
	private static void SessionPlayerListEntry_SetValues(SessionPlayerListEntry __instance)
	{
		__instance._platformUserIdText.enabled = SynchronizationManager.Instance.PlayerIsAdmin;
	}

	[HarmonyPostfix]
	[HarmonyPatch(typeof(ConnectPanel), nameof(ConnectPanel.Update))]
	private static void ConnectPanel_Update(ConnectPanel __instance)
	{
		foreach (GameObject element in __instance.m_playerListElements)
		{
			Transform transform = element.transform.Find("hostname");
			// Elements without a "hostname" child, or whose child has no TMP_Text, are skipped.
			if (transform && transform.TryGetComponent(out TMP_Text text))
			{
				text.enabled = SynchronizationManager.Instance.PlayerIsAdmin;
			}
		}
	}
}
