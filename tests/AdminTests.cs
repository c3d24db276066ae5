/*
 * Tests the admin features against the stub game. Each test sets config entries and client or
 * server state, acts through chat, the minimap, spawns or a remote command, and asserts what an
 * admin and a non-admin each get. The constructor saves the shared static and ZNet state the tests
 * change and adds a remote console command, rcheat. Dispose puts all of that back, restores each
 * config entry changed through Set, destroys each object made through Make, Spawn, FirstSpawn or
 * Respawn, and removes any fake server_devcommands plugin, so one test's state does not reach the
 * next.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using Configs = Bravetix.ModLib.Configs;
using Object = UnityEngine.Object;

namespace ModLib.Tests;

public class AdminTests : GameTest, IDisposable {
  private const string Ctrl = "<Keyboard>/leftCtrl";
  private readonly List<string> _sent = new();
  private readonly List<GameObject> _made = new();
  private readonly Dictionary<ConfigEntry<bool>, bool> _configs = new();
  /// <summary>
  /// The tuple's order must match the deconstruction in Dispose, or values would be restored into
  /// the wrong fields.
  /// </summary>
  private readonly (bool, bool, SyncedList, string, ZRpc, bool, Game, Player, bool, Vector3) _saved;

  public AdminTests() {
    var net = ZNet.instance;
    _saved = (net.m_isServer, net.m_isDedicated, net.m_adminList, net.m_localUserId, net.m_serverRpc, Terminal.m_cheat,
      Game.instance, Player.m_localPlayer, Terminal.commands["listkeys"].RemoteCommand, ZInput.pointerPosition);
    FirstSpawn(false); // each test plays in a session of its own, past its first spawn
    // The command is marked remote: J24 expects a client to forward it to the server, and J27
    // expects the server to run it, which prints "ran".
    new Terminal.ConsoleCommand("rcheat", "", args => args.Context.AddString("ran"), true, remoteCommand: true);
  }

  public void Dispose() {
    var net = ZNet.instance;
    (net.m_isServer, net.m_isDedicated, net.m_adminList, net.m_localUserId, net.m_serverRpc, Terminal.m_cheat,
      Game.instance, Player.m_localPlayer, Terminal.commands["listkeys"].RemoteCommand, ZInput.pointerPosition) = _saved;
    // Each entry gets back the value it had before its first Set in this test.
    foreach (var (entry, value) in _configs) entry.Value = value;
    foreach (var go in _made) Object.Destroy(go);
    Chainloader.PluginInfos.Remove("server_devcommands");
    Terminal.commands.Remove("rcheat");
    // Released here as well, because a failing J25 could stop before its own release and leave
    // Ctrl held for later tests.
    ZInput.Release(Ctrl);
  }

  [Fact]
  public void J23_AdminFirstSpawnResetsCheatAndRunsConfiguredModes() {
    Set(Configs.AdminLoginAutoGodMode, true);
    Set(Configs.AdminLoginAutoGhostMode, true);
    Set(Configs.AdminLoginAutoNoCostMode, false);
    // Runs twice, first without and then with devcommands mode, to show that only cheat mode
    // follows that setting while god and ghost mode are applied either way.
    foreach (var dev in new[] { false, true }) {
      Set(Configs.AdminLoginAutoDevCommandsMode, dev);
      var player = FirstSpawn(true);
      Assert.Equal(dev, Terminal.m_cheat);
      Assert.True(player.m_godMode && player.m_ghostMode && !player.m_noPlacementCost);
      // A respawn later in the same session must not turn god mode on again.
      Assert.False(Respawn().m_godMode);
    }

    // A non-admin's first spawn gets no god mode, and the cheat flag that Client set stays as it
    // was.
    Assert.False(FirstSpawn(false).m_godMode);
    Assert.True(Terminal.m_cheat);
    Set(Configs.AdminAllowServerCommands, false);
    Assert.False(FirstSpawn(true).m_godMode);
    Assert.True(Terminal.m_cheat);
  }

  [Fact]
  public void J24_AdminInCheatModeGetsPermissions() {
    var chest = Make<Container>();
    chest.m_privacy = Container.PrivacySetting.Private;
    Make<PrivateArea>();
    var chat = Chat.instance;
    // Six checks: cheats enabled, the save command valid, god from chat, a private chest opened by
    // another player, a ward's area, and whether rcheat was sent to the server. _sent.Remove also
    // clears that entry, so the next call starts empty.
    bool[] Allowed(bool admin) {
      Client(admin);
      chat.TryRunCommand("rcheat");
      return [chat.IsCheatsEnabled(), Terminal.commands["save"].IsValid(chat), GodFromChat(),
        chest.CheckAccess(5), PrivateArea.CheckAccess(Vector3.zero), _sent.Remove("rcheat")];
    }

    Assert.All(Allowed(true), Assert.True);
    Assert.All(Allowed(false), Assert.False);
    Set(Configs.AdminProcessChatSlash, false);
    Client(true);
    // With chat slash processing off, god from chat works only when the allowed check is skipped.
    Assert.Equal((false, true), (GodFromChat(), GodFromChat(true)));
    Assert.True(DevCommandsRefused(false));
    Assert.True(DevCommandsRefused(true, true));
    Assert.False(DevCommandsRefused(true));
    Assert.False(ListKeysRemote());

    Chainloader.PluginInfos["server_devcommands"] = new PluginInfo();
    // With server_devcommands present, the five permissions are all refused and only the
    // forwarding of rcheat remains.
    Assert.Equal(new[] { false, false, false, false, false, true }, Allowed(true));
    Assert.False(DevCommandsRefused(false));
    Assert.True(ListKeysRemote());
  }

  [Fact]
  public void J25_AdminMiddleClickTeleportsWithKeyHeld() {
    var pings = Minimap.instance.m_pings;
    var count = pings.Count;
    ZInput.pointerPosition = new Vector3(30f, 40f, 0f);
    ZInput.Press(Ctrl);
    // The pointer's x and y come back as the world's x and z.
    Assert.Equal(new Vector3(30f, 0f, 40f), Click(true));
    Assert.Equal(Vector3.zero, Click(false));
    Chainloader.PluginInfos["server_devcommands"] = new PluginInfo();
    Assert.Equal(Vector3.zero, Click(true));
    Chainloader.PluginInfos.Remove("server_devcommands");
    ZInput.Release(Ctrl);
    Assert.Equal(Vector3.zero, Click(true));
    // The three clicks that did not teleport each added a ping; RemoveRange drops them so the
    // shared minimap list is as it was.
    Assert.Equal(3, pings.Count - count);
    pings.RemoveRange(count, 3);
  }

  [Fact]
  public void J26_GodAndGhostModeSharedThroughZdo() {
    Player other = null;
    foreach (var admin in new[] { false, true }) {
      Client(admin);
      var local = Spawn();
      other = Make<Player>();
      // Both players share one ZDO, so the modes set on local can only reach other through the
      // values stored in that ZDO.
      other.m_nview.m_zdo = local.m_nview.GetZDO();
      local.SetGodMode(true);
      local.SetGhostMode(true);
      Assert.True(other.InGodMode() && other.InGhostMode());
      Assert.False(EdgeOfWorld(other).IsDead() || other.IsEncumbered());
    }

    // A new player without god mode dies at the world's edge.
    Assert.True(EdgeOfWorld(Make<Player>()).IsDead());
    Set(Configs.AdminUnencumberedGods, false);
    Assert.True(other.IsEncumbered());
    Set(Configs.AdminUnencumberedGods, true);
    Chainloader.PluginInfos["server_devcommands"] = new PluginInfo();
    Assert.True(other.IsEncumbered());
  }

  [Fact]
  public void J27_DedicatedServerRunsAdminCommandsAndReplies() {
    Assert.Equal(new[] { "ran" }, Remote("admin"));
    Assert.Equal(new[] { "You are not admin" }, Remote("guest"));
    Set(Configs.AdminAllowServerCommands, false);
    Assert.Equal(new[] { "Not allowed: rcheat" }, Remote("admin"));
  }

  private void Set(ConfigEntry<bool> entry, bool value) {
    // TryAdd keeps only the first original value, so repeated Sets of one entry still restore its
    // value from before the test.
    _configs.TryAdd(entry, entry.Value);
    entry.Value = value;
  }

  /// <summary>A client in cheat mode, in the admin list or not; its commands for the server are kept.</summary>
  private void Client(bool admin) {
    var net = ZNet.instance;
    net.m_isServer = net.m_isDedicated = false;
    net.m_localUserId = "me";
    net.m_adminList = new SyncedList();
    if (admin) net.m_adminList.Add("me");
    net.m_serverRpc = new ZRpc(new ZSocket("server"));
    // This handler records each command the client sends to the server into _sent, in place of a
    // network.
    net.m_serverRpc.Register<string>("RemoteCommand", (_, text) => _sent.Add(text));
    Terminal.m_cheat = true;
  }

  private T Make<T>() where T : Component {
    var go = new GameObject(typeof(T).Name);
    _made.Add(go);
    // The view is added before T, so a component that looks up its ZNetView in Awake, as Smelter
    // and Fireplace do, finds it.
    go.AddComponent<ZNetView>();
    return go.AddComponent<T>();
  }

  private Player Spawn() {
    var player = Game.instance.SpawnPlayer(Vector3.zero);
    _made.Add(player.gameObject);
    return player;
  }

  /// <summary>Runs the god cheat from the chat on a new player; true when it ran.</summary>
  private bool GodFromChat(bool skipAllowedCheck = false) {
    var player = Spawn();
    Chat.instance.TryRunCommand("god", skipAllowedCheck: skipAllowedCheck);
    return player.InGodMode();
  }

  private Vector3 Click(bool admin) {
    Client(admin);
    var player = Spawn();
    Minimap.instance.OnMapMiddleClick(null);
    return player.transform.position;
  }

  /// <summary>The first spawn of a new game session.</summary>
  private Player FirstSpawn(bool admin) {
    Client(admin);
    // AddComponent runs the new Game's Awake at once, which makes it Game.instance with
    // m_firstSpawn still true.
    _made.Add(new GameObject("Game").AddComponent<Game>().gameObject);
    return Respawn();
  }

  private Player Respawn() {
    var player = Game.instance.Respawn(Vector3.zero);
    _made.Add(player.gameObject);
    return player;
  }

  /// <summary>Runs devcommands from cheat mode; true when it was refused and cheat mode kept.</summary>
  private bool DevCommandsRefused(bool admin, bool dedicated = false) {
    Client(admin);
    // Overrides the flags Client cleared, to test a dedicated server as well.
    ZNet.instance.m_isServer = ZNet.instance.m_isDedicated = dedicated;
    Chat.instance.TryRunCommand("devcommands");
    return Terminal.m_cheat;
  }

  private static bool ListKeysRemote() {
    // Sets the flag and reinitialises the terminal; the result tells whether initialisation kept
    // the flag or cleared it.
    Terminal.commands["listkeys"].RemoteCommand = true;
    Terminal.InitTerminal();
    return Terminal.commands["listkeys"].RemoteCommand;
  }

  private static Player EdgeOfWorld(Player player) {
    player.transform.position = new Vector3(11000f, 0f, 0f);
    // A negative limit makes any carried weight count as too much, so only the god mode setting
    // can keep the player unencumbered.
    player.m_maxCarryWeight = -1f;
    player.EdgeOfWorldKill(0.1f);
    return player;
  }

  private static List<string> Remote(string host) {
    var net = ZNet.instance;
    // A dedicated server with cheat mode off, where the only admin is the host named "admin"; the
    // ZRpc's socket host name is what gets checked against that list.
    net.m_isServer = net.m_isDedicated = true;
    Terminal.m_cheat = false;
    net.m_adminList = new SyncedList();
    net.m_adminList.Add("admin");
    var printed = new List<string>();
    var rpc = new ZRpc(new ZSocket(host));
    rpc.Register<string>("RemotePrint", (_, text) => printed.Add(text));
    net.RPC_RemoteCommand(rpc, "rcheat");
    return printed;
  }
}
