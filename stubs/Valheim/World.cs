// Stand-in for Valheim's world objects (the game, a host program): fuelled stations, burning areas,
// containers and wards, ships, the game session and its camera.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Switch : MonoBehaviour { }

public class Smelter : MonoBehaviour {
  public ZNetView m_nview;
  public readonly List<string> m_queue = new();

  public void Awake() {
    m_nview = GetComponent<ZNetView>();
    m_nview.Register("RPC_AddFuel", _ => m_nview.GetZDO().Set(ZDOVars.s_fuel, m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) + 1f));
    m_nview.Register<string>("RPC_AddOre", (_, name) => m_queue.Add(name));
  }

  public bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item) {
    if (!user.GetInventory().RemoveItem(item, 1)) return false;
    m_nview.InvokeRPC("RPC_AddFuel");
    return true;
  }

  public bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item) {
    if (!user.GetInventory().RemoveItem(item, 1)) return false;
    m_nview.InvokeRPC("RPC_AddOre", item.m_shared.m_name);
    return true;
  }
}

public class Fireplace : MonoBehaviour, Interactable {
  public ZNetView m_nview;
  public ItemDrop m_fuelItem;

  public void Awake() {
    m_nview = GetComponent<ZNetView>();
    // Fuel has no cap here; the game's fireplace refuses fuel once it is full.
    m_nview.Register("RPC_AddFuel", _ => m_nview.GetZDO().Set(ZDOVars.s_fuel, m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) + 1f));
  }

  public bool Interact(Humanoid user, bool hold, bool alt) {
    var fuel = user.GetInventory().GetItem(m_fuelItem.m_itemData.m_shared.m_name);
    if (fuel == null || !user.GetInventory().RemoveItem(fuel, 1)) return false;
    m_nview.InvokeRPC("RPC_AddFuel");
    return true;
  }

  public bool UseItem(Humanoid user, ItemDrop.ItemData item) {
    if (item.m_shared.m_name != m_fuelItem.m_itemData.m_shared.m_name || !user.GetInventory().RemoveItem(item, 1)) return false;
    m_nview.InvokeRPC("RPC_AddFuel");
    return true;
  }
}

public class EffectArea : MonoBehaviour {
  [System.Flags]
  public enum Type { None = 0, Heat = 1, Fire = 2, Burning = 4 }

  public static readonly List<KeyValuePair<Bounds, EffectArea>> s_BurningAreas = new();
  public Type m_type;
  public float m_radius = 1f;

  public void Awake() {
    if ((m_type & Type.Burning) != 0) s_BurningAreas.Add(new(new Bounds(transform.position, Vector3.one * m_radius * 2f), this));
  }

  /// <summary>A quarter metre above the point lies inside the bounds of a burning area.</summary>
  public static bool IsPointPlus025InsideBurningArea(Vector3 point) {
    point.y += 0.25f;
    foreach (KeyValuePair<Bounds, EffectArea> area in s_BurningAreas) {
      var bounds = area.Key;
      if (bounds.Contains(point)) return true;
    }

    return false;
  }
}

public class Container : MonoBehaviour {
  public enum PrivacySetting { Private, Group, Public }

  public PrivacySetting m_privacy = PrivacySetting.Public;
  public bool m_checkGuardStone;
  public Inventory m_inventory = new("Chest", null, 5, 2);

  public Inventory GetInventory() => m_inventory;

  public bool CheckAccess(long playerID) =>
    m_privacy != PrivacySetting.Private || GetComponent<ZNetView>().GetZDO().GetLong(ZDOVars.s_creator) == playerID;
}

public class PrivateArea : MonoBehaviour {
  public static readonly List<PrivateArea> m_allAreas = new();
  public float m_radius = 10f;
  public bool m_enabled = true;
  public List<long> m_permitted = new();

  public void Awake() => m_allAreas.Add(this);

  /// <summary>False inside an active ward that does not permit the local player.</summary>
  public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false) {
    var playerID = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0;
    return m_allAreas.All(area => !area || !area.m_enabled || area.m_permitted.Contains(playerID) ||
      Vector3.Distance(area.transform.position, point) > area.m_radius + radius);
  }
}

public class Ship : MonoBehaviour { }

public class ShipControlls : MonoBehaviour, IDoodadController {
  public Ship m_ship;

  public bool IsValid() => this;
  public Component GetControlledComponent() => m_ship;
}

public class Chair : MonoBehaviour {
  public bool m_inShip;
}

public class ShieldDomeImageEffect : MonoBehaviour {
  private static ShieldDomeImageEffect s_instance;

  public void Awake() => s_instance = this;
  public void OnDestroy() => s_instance = null;

  public static void ToggleActiveImageEffect(bool active) => s_instance.enabled = active;
}

public class Game : MonoBehaviour {
  public static Game instance;
  public static int m_worldLevel;
  public float m_worldLevelDamageBonus = 0.5f;
  public bool m_firstSpawn = true;

  public void Awake() => instance = this;

  public Player SpawnPlayer(Vector3 spawnPoint) {
    var go = new GameObject("Player");
    go.AddComponent<ZNetView>();
    var player = go.AddComponent<Player>();
    player.transform.position = spawnPoint;
    Player.m_localPlayer = player;
    return player;
  }

  /// <summary>The game's respawn: spawns the local player; the first spawn of a session clears m_firstSpawn.</summary>
  public Player Respawn(Vector3 spawnPoint) {
    var player = SpawnPlayer(spawnPoint);
    m_firstSpawn = false;
    return player;
  }
}

public class GameCamera : MonoBehaviour {
  public static GameCamera instance;
  public Camera m_camera;

  public void Awake() {
    instance = this;
    m_camera = new GameObject("Main Camera").AddComponent<Camera>();
  }
}
