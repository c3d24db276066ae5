// Stand-in for Valheim's items, inventories, recipes and pieces (the game, a host program).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemDrop : MonoBehaviour {
  public ItemData m_itemData = new();

  /// <summary>Reads an item's stored fields; index -1 is the object's own item, others its slots.</summary>
  public static void LoadFromZDO(ItemData itemData, ZDO zdo, int index = -1) {
    var prefix = index < 0 ? "" : index.ToString();
    itemData.m_stack = (int)zdo.GetLong((prefix + "stack").GetStableHashCode(), itemData.m_stack);
    itemData.m_quality = (int)zdo.GetLong((prefix + "quality").GetStableHashCode(), itemData.m_quality);
    itemData.m_durability = zdo.GetFloat((prefix + "durability").GetStableHashCode(), itemData.m_durability);
  }

  public class ItemData {
    public SharedData m_shared = new();
    public int m_stack = 1, m_quality = 1, m_variant, m_worldLevel;
    public float m_durability = 100f;
    public bool m_equipped;
    public Vector2i m_gridPos;
    public GameObject m_dropPrefab;
    public Dictionary<string, string> m_customData = new();

    public enum ItemType {
      None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Customization, Legs, Hands,
      Trophy, TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach_Atgeir, Fish, TwoHandedWeaponLeft,
      AmmoNonEquipable, Trinket,
    }

    public enum AnimationState { Unarmed, FishingRod }

    public ItemData Clone() {
      var clone = (ItemData)MemberwiseClone();
      clone.m_customData = new Dictionary<string, string>(m_customData);
      return clone;
    }

    public bool IsWeapon() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.Bow or ItemType.TwoHandedWeapon
      or ItemType.TwoHandedWeaponLeft or ItemType.Torch;

    public Sprite GetIcon() => m_shared.m_icons[m_variant];

    /// <summary>The damage at the world's level, which the running game sets.</summary>
    public float GetDamage() => m_shared.m_damage * (1f + Game.m_worldLevel * Game.instance.m_worldLevelDamageBonus);

    /// <summary>
    /// Builds only the name, stack and quality, ignoring crafting, worldLevel and appending; the
    /// game's tooltip lists the item's stats as well.
    /// </summary>
    public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1,
      bool appending = false) =>
      $"{item.m_shared.m_name} x{(stackOverride < 0 ? item.m_stack : stackOverride)} q{qualityLevel}";

    public class SharedData {
      public string m_name = "";
      public ItemType m_itemType;
      public AnimationState m_animationState;
      public int m_maxStackSize = 1;
      public float m_timedBlockBonus, m_weight = 1f, m_damage;
      public Sprite[] m_icons = [];
    }
  }
}

public class Inventory {
  public string m_name;
  public int m_width, m_height;
  public List<ItemDrop.ItemData> m_inventory = new();

  public Inventory(string name, Sprite bkg, int w, int h) {
    m_name = name;
    m_width = w;
    m_height = h;
  }

  public int GetWidth() => m_width;
  public int GetHeight() => m_height;
  public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

  public List<ItemDrop.ItemData> GetAllItemsInGridOrder() =>
    m_inventory.OrderBy(item => item.m_gridPos.y).ThenBy(item => item.m_gridPos.x).ToList();

  public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
  public ItemDrop.ItemData GetItem(string name) => m_inventory.FirstOrDefault(item => item.m_shared.m_name == name);
  public float GetTotalWeight() => m_inventory.Sum(item => item.m_shared.m_weight * item.m_stack);

  /// <summary>Puts the item in the first free slot; false when the inventory is full.</summary>
  public bool AddItem(ItemDrop.ItemData item) {
    for (var i = 0; i < m_width * m_height; i++) {
      if (GetItemAt(i % m_width, i / m_width) == null) return AddItem(item, new Vector2i(i % m_width, i / m_width));
    }

    return false;
  }

  public bool AddItem(ItemDrop.ItemData item, Vector2i pos) {
    item.m_gridPos = pos;
    m_inventory.Add(item);
    return true;
  }

  public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

  public bool RemoveItem(ItemDrop.ItemData item, int amount) {
    if (!m_inventory.Contains(item)) return false;
    item.m_stack -= amount;
    if (item.m_stack <= 0) m_inventory.Remove(item);
    return true;
  }

  public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item) {
    fromInventory.RemoveItem(item);
    return AddItem(item);
  }
}

public class ObjectDB : MonoBehaviour {
  public static ObjectDB instance;
  public List<GameObject> m_items = new();
  public List<Recipe> m_recipes = new();

  public void Awake() => instance = this;

  public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
  public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(item => item.name.GetStableHashCode() == hash);
  public bool TryGetItemPrefab(int hash, out GameObject prefab) => prefab = GetItemPrefab(hash);

  public bool TryGetItemPrefab(ItemDrop.ItemData.SharedData shared, out GameObject prefab) =>
    prefab = m_items.FirstOrDefault(item => item.GetComponent<ItemDrop>()?.m_itemData.m_shared == shared);

  public Recipe GetRecipe(ItemDrop.ItemData item) =>
    m_recipes.FirstOrDefault(recipe => recipe.m_item && recipe.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
}

public class Recipe : Object {
  public ItemDrop m_item;
  public int m_amount = 1;
  public bool m_requireOnlyOneIngredient;
  public Piece.Requirement[] m_resources = [];

  /// <summary>
  /// The amount made; a recipe that needs only one of its ingredients makes more with a better one.
  /// </summary>
  public int GetAmount(int quality, out int need, out ItemDrop.ItemData singleReqItem, int craftMultiplier = 1) {
    need = 0;
    singleReqItem = null;
    var amount = m_amount;
    if (m_requireOnlyOneIngredient) {
      var inventory = Player.m_localPlayer.GetInventory();
      foreach (var requirement in m_resources) {
        singleReqItem ??= inventory.GetItem(requirement.m_resItem.m_itemData.m_shared.m_name);
      }

      amount += (singleReqItem.m_quality - 1) * m_amount;
    }

    return amount * craftMultiplier;
  }
}

public class Piece : MonoBehaviour {
  public string m_name = "";

  public void OnDestroy() { }

  public class Requirement {
    public ItemDrop m_resItem;
    public int m_amount = 1;
    public int m_amountPerLevel = 1;
    public bool m_recover = true;
  }
}

public class CraftingStation : MonoBehaviour { }

public class BossStone : MonoBehaviour { }

public class ItemStand : MonoBehaviour {
  public StatusEffect m_guardianPower;
  public bool m_autoAttach, m_canBeRemoved = true;
  public List<OrientationSettings> m_orientationSettings = new();

  public class OrientationSettings { }

  public string GetAttachedItem() => GetComponent<ZNetView>().GetZDO().GetString(ZDOVars.s_item);
}
