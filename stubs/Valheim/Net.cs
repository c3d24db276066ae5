// Stand-in for Valheim's network layer (the game, a host program): ZDOs with owners and values, views,
// the scene's prefab registry and loopback RPCs, with no sockets behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct Vector2i {
  public int x, y;

  public Vector2i(int x, int y) {
    this.x = x;
    this.y = y;
  }
}

public struct Vector2s {
  public short x, y;

  public Vector2s(short x, short y) {
    this.x = x;
    this.y = y;
  }
}

public struct ZDOID {
  public long UserID;
  public uint ID;

  public ZDOID(long userID, uint id) {
    UserID = userID;
    ID = id;
  }
}

public static class StringExtensionMethods {
  /// <summary>A hash that is the same on every peer and every run.</summary>
  public static int GetStableHashCode(this string str) {
    unchecked {
      var hash = (int)2166136261;
      foreach (var c in str) hash = (hash ^ c) * 16777619;
      return hash;
    }
  }
}

public static class Utils {
  /// <summary>The prefab's name of an instance: "Wood(Clone)" gives "Wood".</summary>
  public static string GetPrefabName(string name) {
    var end = name.IndexOf('(');
    return (end < 0 ? name : name[..end]).Trim();
  }
}

public static class ZDOVars {
  public static readonly int s_creator = "creator".GetStableHashCode();
  public static readonly int s_item = "item".GetStableHashCode();
  public static readonly int s_fuel = "fuel".GetStableHashCode();
}

public class ZDO {
  private readonly Dictionary<int, object> m_values = new();
  public long m_owner;
  public int m_prefab;
  public Vector3 m_position;

  public bool IsValid() => true;
  public bool IsOwner() => m_owner == ZNet.GetUID();
  public bool HasOwner() => m_owner != 0;
  public void SetOwner(long uid) => m_owner = uid;
  public int GetPrefab() => m_prefab;
  public Vector3 GetPosition() => m_position;

  public void Set(int hash, long value) => m_values[hash] = value;
  public void Set(int hash, bool value) => m_values[hash] = value;
  public void Set(int hash, float value) => m_values[hash] = value;
  public void Set(int hash, string value) => m_values[hash] = value;
  public long GetLong(int hash, long defaultValue = 0) => m_values.TryGetValue(hash, out var v) ? (long)v : defaultValue;
  public bool GetBool(int hash, bool defaultValue = false) => m_values.TryGetValue(hash, out var v) ? (bool)v : defaultValue;
  public float GetFloat(int hash, float defaultValue = 0f) => m_values.TryGetValue(hash, out var v) ? (float)v : defaultValue;
  public string GetString(int hash, string defaultValue = "") => m_values.TryGetValue(hash, out var v) ? (string)v : defaultValue;
}

public class ZNetView : MonoBehaviour {
  private readonly Dictionary<string, Action<long, object[]>> m_functions = new();
  public ZDO m_zdo;
  public Rigidbody m_body;

  /// <summary>A new view owns a new object, as one the local peer spawns.</summary>
  public void Awake() {
    m_zdo = new ZDO { m_owner = ZNet.GetUID(), m_prefab = Utils.GetPrefabName(name).GetStableHashCode() };
    m_body = GetComponent<Rigidbody>();
  }

  public bool IsValid() => m_zdo != null;
  public ZDO GetZDO() => m_zdo;
  public bool IsOwner() => m_zdo.IsOwner();
  public bool HasOwner() => m_zdo.HasOwner();
  public void ClaimOwnership() => m_zdo.SetOwner(ZNet.GetUID());

  public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, args) => f(sender, (T)args[0]);

  public void Register(string name, Action<long> f) => m_functions[name] = (sender, _) => f(sender);

  /// <summary>The call reaches the object's owner: here when this peer owns it, nowhere when nobody does.</summary>
  public void InvokeRPC(string method, params object[] parameters) {
    if (IsOwner() && m_functions.TryGetValue(method, out var f)) f(ZNet.GetUID(), parameters);
  }
}

public class ZNetScene : MonoBehaviour {
  public static ZNetScene instance;
  public List<GameObject> m_prefabs = new();
  private readonly Dictionary<int, GameObject> m_namedPrefabs = new();

  public void Awake() {
    instance = this;
    foreach (var prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
  }

  public GameObject GetPrefab(int hash) => m_namedPrefabs.GetValueOrDefault(hash);
}

public class SyncedList {
  private readonly List<string> m_list = new();

  public void Add(string value) => m_list.Add(value);
  public bool Contains(string value) => m_list.Contains(value);
}

public class ZSocket {
  private readonly string m_hostName;

  public ZSocket(string hostName) => m_hostName = hostName;

  public string GetHostName() => m_hostName;
}

/// <summary>One end of a peer connection; an invoked method runs the handler registered for it.</summary>
public class ZRpc {
  private readonly ZSocket m_socket;
  private readonly Dictionary<string, Action<ZRpc, object[]>> m_functions = new();

  public ZRpc(ZSocket socket) => m_socket = socket;

  public ZSocket GetSocket() => m_socket;

  public void Register<T>(string name, Action<ZRpc, T> f) => m_functions[name] = (rpc, args) => f(rpc, (T)args[0]);

  /// <summary>
  /// Runs this end's own handler; in the game the call is sent to the peer at the other end of the
  /// socket.
  /// </summary>
  public void Invoke(string method, params object[] parameters) {
    if (m_functions.TryGetValue(method, out var f)) f(this, parameters);
  }
}

/// <summary>Routed calls between peers; this peer runs the ones addressed to it or to everybody.</summary>
public class ZRoutedRpc {
  public const long Everybody = 0;
  public static ZRoutedRpc instance;
  public readonly Dictionary<int, Action<long, object[]>> m_functions = new();

  public ZRoutedRpc(bool server) => instance = this;

  public void Register<T1, T2>(string name, Action<long, T1, T2> f) =>
    m_functions[name.GetStableHashCode()] = (sender, args) => f(sender, (T1)args[0], (T2)args[1]);

  public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) {
    if (targetPeerID != Everybody && targetPeerID != ZNet.GetUID()) return;
    if (m_functions.TryGetValue(methodName.GetStableHashCode(), out var f)) f(ZNet.GetUID(), parameters);
  }
}

public class ZNet : MonoBehaviour {
  public static ZNet instance;
  public bool m_isServer = true;
  public bool m_isDedicated;
  public double m_netTime;
  public string m_localUserId = "";
  public ZRpc m_serverRpc;
  public SyncedList m_adminList = new();
  public List<string> m_globalKeys = new();
  public List<PlayerInfo> m_players = new();

  public struct PlayerInfo {
    public string m_name;
    public string m_host;
    public ZDOID m_characterID;
  }

  public void Awake() => instance = this;

  /// <summary>
  /// Fixed at 1 here, so the local peer, the owner of every new view and every routed sender share
  /// one ID; in the game the ID comes from the network session.
  /// </summary>
  public static long GetUID() => 1;

  public bool IsServer() => m_isServer;
  public bool IsDedicated() => m_isDedicated;
  public double GetTimeSeconds() => m_netTime;
  public List<PlayerInfo> GetPlayerList() => m_players;
  public bool ListContainsId(SyncedList list, string id) => list.Contains(id);

  /// <summary>A client sends a remote command to the server.</summary>
  public void RemoteCommand(string command) => m_serverRpc?.Invoke("RemoteCommand", command);

  /// <summary>The server runs a command from an admin in its admin list.</summary>
  public void RPC_RemoteCommand(ZRpc rpc, string command) {
    if (!ListContainsId(m_adminList, rpc.GetSocket().GetHostName())) {
      RemotePrint(rpc, "You are not admin");
      return;
    }

    InternalCommand(rpc, command);
  }

  private void InternalCommand(ZRpc rpc, string command) => Chat.instance.TryRunCommand(command);

  public void RemotePrint(ZRpc rpc, string text) => rpc.Invoke("RemotePrint", text);
}
