// Stand-in for Valheim's characters (the game, a host program): Character, Humanoid and Player with
// plain bodies for the moments the project patches.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public interface Hoverable {
  string GetHoverText();
}

public interface Interactable {
  bool Interact(Humanoid user, bool hold, bool alt);
}

public interface IDoodadController {
  bool IsValid();
  Component GetControlledComponent();
}

public class StatusEffect : Object {
  public float m_cooldown;
}

public class Attack { }

public class PieceTable : Object {
  public Vector2Int m_selectedPiece;
}

public class Heightmap {
  [System.Flags]
  public enum Biome {
    None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64,
    Ocean = 256, Mistlands = 512, All = 895,
  }
}

public struct BiomeSector {
  public Vector2i? m_sector;
  public Heightmap.Biome m_biome;

  public BiomeSector(Vector2i? sector, Heightmap.Biome biome) {
    m_sector = sector;
    m_biome = biome;
  }
}

public class Character : MonoBehaviour {
  public ZNetView m_nview;
  public float m_health = 100f;
  public bool m_run, m_running, m_inDodge;
  public Vector3 m_moveDir;

  public void Awake() => m_nview = GetComponent<ZNetView>();

  public virtual bool InAttack() => false;
  public virtual bool InPlaceMode() => false;
  public virtual bool IsTeleporting() => false;
  public bool IsDead() => m_health <= 0f;
  public bool InDodge() => m_inDodge;
  public bool IsRunning() => m_running;
  public Vector3 GetMoveDir() => m_moveDir;

  /// <summary>Whether the character runs this frame: it does while the run input is held.</summary>
  public bool CheckRun(Vector3 moveDir, float dt) => m_run;
}

public class Humanoid : Character {
  public Inventory m_inventory = new("Inventory", null, 8, 4);
  public ItemDrop.ItemData m_leftItem, m_rightItem, m_hiddenLeftItem, m_hiddenRightItem;
  public Attack m_currentAttack;

  public ItemDrop.ItemData LeftItem => m_leftItem;
  public ItemDrop.ItemData RightItem => m_rightItem;

  public Inventory GetInventory() => m_inventory;
  public override bool InAttack() => m_currentAttack != null;
  public bool IsUsingRangedWeapon() => m_rightItem?.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow;

  public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true) {
    if (item.m_shared.m_itemType is ItemDrop.ItemData.ItemType.Shield or ItemDrop.ItemData.ItemType.Torch) m_leftItem = item;
    else m_rightItem = item;
    item.m_equipped = true;
    return true;
  }

  public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true) {
    if (m_leftItem == item) m_leftItem = null;
    if (m_rightItem == item) m_rightItem = null;
    item.m_equipped = false;
  }

  /// <summary>Takes the amount out of the inventory; it falls into the world.</summary>
  public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount) =>
    amount > 0 && inventory.RemoveItem(item, amount);
}

public class Player : Humanoid {
  public static Player m_localPlayer;
  public readonly HashSet<string> m_knownBiome = new();
  public readonly Dictionary<string, string> m_knownTexts = new();
  private readonly Dictionary<string, string> m_uniqueKeyValues = new();
  public PieceTable m_buildPieces;
  public GameObject m_hovering;
  public ItemDrop.ItemData m_hoveringItem;
  public IDoodadController m_doodadController;
  public string m_guardianPower = "";
  public int m_guardianPowerHash;
  public StatusEffect m_guardianSE;
  public float m_guardianPowerCooldown;
  public bool m_godMode, m_ghostMode, m_noPlacementCost, m_altPlace, m_hideHandItems;
  public float m_maxCarryWeight = 300f;
  public string m_emote = "";
  public long m_playerID;

  public override bool InPlaceMode() => m_buildPieces != null;
  public long GetPlayerID() => m_playerID;
  public void SetGodMode(bool godMode) => m_godMode = godMode;
  public bool InGodMode() => m_godMode;
  public void SetGhostMode(bool ghostMode) => m_ghostMode = ghostMode;
  public bool InGhostMode() => m_ghostMode;
  public void SetNoPlacementCost(bool value) => m_noPlacementCost = value;
  public void SetInventorySize(int rows) => m_inventory.m_height = rows;
  public void SetSelectedPiece(Vector2Int p) => m_buildPieces.m_selectedPiece = p;
  public bool IsBiomeKnown(BiomeSector sector) => m_knownBiome.Contains("$biome_" + sector.m_biome.ToString().ToLowerInvariant());
  public void AddUniqueKeyValue(string key, string value) => m_uniqueKeyValues[key] = value;
  public bool TryGetUniqueKeyValue(string key, out string value) => m_uniqueKeyValues.TryGetValue(key, out value);
  public IDoodadController GetDoodadController() => m_doodadController;
  public Ship GetControlledShip() => m_doodadController is { } c && c.IsValid() ? c.GetControlledComponent() as Ship : null;
  public void StopDoodadControl() => m_doodadController = null;
  public void StartEmote(string emote) => m_emote = emote;
  public bool IsEncumbered() => m_inventory.GetTotalWeight() > m_maxCarryWeight;

  public bool StartGuardianPower() {
    if (!m_guardianSE || m_guardianPowerCooldown > 0f) return false;
    m_guardianPowerCooldown = m_guardianSE.m_cooldown;
    return true;
  }

  /// <summary>Beyond the world's edge the player dies.</summary>
  public void EdgeOfWorldKill(float dt) {
    if (transform.position.magnitude > 10500f) m_health = 0f;
  }

  public bool AlwaysRotateCamera() => InPlaceMode() || m_currentAttack != null;

  /// <summary>Kept out of its callers, as the game's longer method is, so its patch reaches every caller.</summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public void Interact(GameObject go, bool hold, bool alt) => go.GetComponentInParent<Interactable>()?.Interact(this, hold, alt);

  /// <summary>The player's input each frame: alt placement, hiding hand items, guardian power and Use.</summary>
  public void Update() {
    var inventoryVisible = InventoryGui.IsVisible();
    if (ZInput.IsGamepadActive() && !inventoryVisible && ZInput.GetButtonDown("JoyAltPlace")) m_altPlace = !m_altPlace;
    if (!InPlaceMode() && ZInput.GetButtonDown("JoyHide")) m_hideHandItems = !m_hideHandItems;
    if (ZInput.GetButtonDown("JoyGP")) StartGuardianPower();
    if (ZInput.GetButtonDown("Use") || ZInput.GetButtonDown("JoyUse")) {
      var alt = ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyAltPlace");
      if (m_hovering) Interact(m_hovering, false, alt);
      else if (m_doodadController != null) StopDoodadControl();
    }
  }

  /// <summary>Sit on releasing the sit button; open the radial menu when its button is held long enough.</summary>
  public void HandleRadialInput() {
    if (!ZInput.GetButton("JoyAltKeys") && ZInput.GetButtonUp("JoySit")) StartEmote("sit");
    if (ZInput.GetButtonPressedTimer("JoyRadial") > 0.33f) Hud.instance.m_radialOpen = true;
  }
}

public class MonsterAI : MonoBehaviour {
  public List<ItemDrop> m_consumeItems = new();
}
