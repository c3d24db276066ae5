/*
 * Adds each configured food item to the Wolf prefab's MonsterAI consume list. Nothing happens if
 * the Wolf prefab or its MonsterAI component is not found.
 */
using UnityEngine;
using Bravetix.Lib;

namespace Bravetix.FixVanilla;

internal static class FixWolfEatMeat
{
	private const string WolfPrefabName = "Wolf";

	public static void InitPrefab()
	{
		if (GlobalStatic.TryGetPrefab(WolfPrefabName, out GameObject? prefab, false)
		    && prefab.TryGetComponent(out MonsterAI monster))
		{
			foreach (string foodID in ModLib.Configs.FixWolfEatMeats.Value)
			{
				AddFood(monster, foodID);
			}
		}
	}

	private static void AddFood(this MonsterAI monster, string foodID)
	{
		ItemDrop food = GlobalStatic.GetPrefab<ItemDrop>(foodID);
		// The Contains check prevents duplicates, so repeated calls or repeated IDs in the config
		// add each item only once.
		if (!monster.m_consumeItems.Contains(food))
		{
			monster.m_consumeItems.Add(food);
		}
	}
}
