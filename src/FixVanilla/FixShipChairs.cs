/*
 * A very-low-priority postfix on ZNetScene.Awake finds every registered prefab with a Ship in its
 * children. It sets m_inShip on each Chair in those prefabs.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Bravetix.FixVanilla;

[HarmonyPatch]
internal static class FixShipChairs
{
	[HarmonyPostfix]
	[HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
	[HarmonyPriority(Priority.VeryLow)]
	private static void ZNetScene_Awake(ZNetScene __instance)
	{
		// Where relies on Unity's bool conversion, which is false when no Ship component is found.
		__instance.m_prefabs
			.Where(prefab => prefab.GetComponentInChildren<Ship>())
			.Do(ship => ship.GetComponentsInChildren<Chair>().Do(chair => chair.m_inShip = true));
	}
}
