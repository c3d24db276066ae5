// Stand-in for Valheim's screens (the game, a host program): inventory, key hints, the barber, HUD, map, text input,
// help texts, terminal and chat, messages and the player list; each builds in Awake the parts the
// project looks up, and nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Splatform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GuiParts {
  public static GameObject Node(string name, Transform parent) {
    var node = new GameObject(name, typeof(RectTransform));
    node.transform.SetParent(parent);
    return node;
  }

  public static TMP_Text Text(string name, Transform parent, string text) {
    var label = Node(name, parent).AddComponent<TextMeshProUGUI>();
    label.text = text;
    return label;
  }
}

public class UIGroupHandler : MonoBehaviour {
  public bool IsActive { get; set; }
}

public class UITooltip : MonoBehaviour {
  public string m_text = "", m_topic = "";
}

public class InventoryElement : MonoBehaviour {
  public Vector2i Position { get; set; }
  public bool m_used;
  public Image m_icon, m_equiped, m_queued, m_noteleport, m_food;
  public TMP_Text m_amount, m_quality;
  public GuiBar m_durability;
  public UITooltip m_tooltip;
}

public class GuiBar : MonoBehaviour { }

public class InventoryGrid : MonoBehaviour {
  public enum Modifier { Select, Split, Move, Drop }

  public Inventory m_inventory;
  public List<InventoryElement> m_elements = new();
  public UIGroupHandler m_uiGroup;
  public Vector2i m_selected;
  public int m_width, m_height;

  public void Awake() => m_uiGroup = gameObject.AddComponent<UIGroupHandler>();

  public Inventory GetInventory() => m_inventory;
  public InventoryElement GetElement(int x, int y, int width) => m_elements[y * width + x];
  public ItemDrop.ItemData GetGamepadSelectedItem() => m_inventory.GetItemAt(m_selected.x, m_selected.y);

  public InventoryElement GetHoveredElement() =>
    m_elements.FirstOrDefault(e => ((RectTransform)e.transform).rect.Contains(e.transform.InverseTransformPoint(ZInput.pointerPosition)));

  /// <summary>Rebuilds the slots when the inventory's size changed, then shows each item in its slot.</summary>
  public void UpdateGui(Player player, ItemDrop.ItemData dragItem) {
    var width = m_inventory.GetWidth();
    var height = m_inventory.GetHeight();
    if (m_width != width || m_height != height) {
      foreach (var old in m_elements) Destroy(old.gameObject);
      m_elements.Clear();
      for (var y = 0; y < height; y++) {
        for (var x = 0; x < width; x++) {
          var position = new Vector2i(x, y);
          var rect = new Rect(x * 70f, y * 70f, 64f, 64f);
          var slot = GuiParts.Node($"Element {x},{y}", transform).AddComponent<InventoryElement>();
          var icon = GuiParts.Node("icon", slot.transform).AddComponent<Image>();
          icon.enabled = false;
          var amount = GuiParts.Text("amount", slot.transform, "");
          amount.enabled = false;
          ((RectTransform)slot.transform).rect = rect;
          slot.Position = position;
          slot.m_icon = icon;
          slot.m_amount = amount;
          m_elements.Add(slot);
        }
      }

      m_width = width;
      m_height = height;
    }

    foreach (var element in m_elements) element.m_used = false;
    var selected = m_uiGroup.IsActive ? m_selected : new Vector2i(-1, -1);
    foreach (var item in m_inventory.GetAllItems()) {
      var element = GetElement(item.m_gridPos.x, item.m_gridPos.y, width);
      element.m_used = true;
      element.m_icon.enabled = item != dragItem;
      element.m_icon.sprite = item.m_shared.m_icons.Length > 0 ? item.GetIcon() : null;
      element.m_amount.enabled = item.m_shared.m_maxStackSize > 1;
      element.m_amount.text = item.m_stack + "/" + item.m_shared.m_maxStackSize;
      if (selected.x == item.m_gridPos.x && selected.y == item.m_gridPos.y) player.m_hoveringItem = item;
    }

    foreach (var element in m_elements) {
      if (element.m_used) continue;
      element.m_icon.enabled = false;
      element.m_amount.enabled = false;
    }
  }
}

public class InventoryGui : MonoBehaviour {
  public static InventoryGui instance;
  public GameObject m_inventoryRoot;
  public Transform m_infoPanel;
  public InventoryGrid m_playerGrid, m_containerGrid;
  public Button m_stackAllButton;
  public Container m_currentContainer;
  public int m_activeGroup, m_multiCraftAmount = 1;
  public bool m_firstContainerUpdate;
  public ItemDrop.ItemData m_dragItem;
  public Inventory m_dragInventory;
  public int m_dragAmount = 1;
  public List<Recipe> m_availableRecipes = new();

  public void Awake() {
    instance = this;
    m_inventoryRoot = GuiParts.Node("root", transform);
    m_inventoryRoot.SetActive(false);
    m_infoPanel = GuiParts.Node("Info", m_inventoryRoot.transform).transform;
    foreach (var panel in new[] { "Achievements", "Trophies" }) {
      var icon = GuiParts.Node("Image", GuiParts.Node(panel, m_infoPanel).transform).AddComponent<Image>();
      icon.sprite = new Sprite { name = panel.ToLowerInvariant() };
    }

    m_playerGrid = GuiParts.Node("PlayerGrid", m_inventoryRoot.transform).AddComponent<InventoryGrid>();
    m_containerGrid = GuiParts.Node("ContainerGrid", m_inventoryRoot.transform).AddComponent<InventoryGrid>();
    m_stackAllButton = GuiParts.Node("StackAll", m_inventoryRoot.transform).AddComponent<Button>();
  }

  public static bool IsVisible() => instance && instance.m_inventoryRoot.activeSelf;

  public bool IsContainerOpen() => m_currentContainer != null;

  public void Show(Container container, int activeGroup = 1) {
    m_inventoryRoot.SetActive(true);
    m_currentContainer = container;
    m_activeGroup = activeGroup;
    m_playerGrid.m_inventory = Player.m_localPlayer.GetInventory();
    m_containerGrid.m_inventory = container ? container.GetInventory() : null;
  }

  public void Hide() {
    m_inventoryRoot.SetActive(false);
    m_currentContainer = null;
  }

  /// <summary>The inventory key or Y opens the inventory; the inventory key or B closes it.</summary>
  public void Update() {
    if (!IsVisible()) {
      if (ZInput.GetButtonDown("Inventory") || ZInput.GetButtonDown("JoyButtonY")) Show(null, 1);
      return;
    }

    if (ZInput.GetButtonDown("Inventory")) Hide();
    else if (ZInput.GetButtonDown("JoyButtonB")) Hide();
  }

  /// <summary>Moving an item with no container open drops it.</summary>
  public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod) {
    if (mod == InventoryGrid.Modifier.Move && !IsContainerOpen()) Player.m_localPlayer.DropItem(grid.GetInventory(), item, item.m_stack);
    else m_dragItem = item;
  }

  public void OnTakeAll() {
    var from = m_currentContainer.GetInventory();
    foreach (var item in from.GetAllItems().ToList()) {
      from.RemoveItem(item);
      Player.m_localPlayer.GetInventory().AddItem(item);
    }
  }

  public void OnStackAll() {
    var to = m_currentContainer.GetInventory();
    var from = Player.m_localPlayer.GetInventory();
    foreach (var item in from.GetAllItems().Where(item => to.GetItem(item.m_shared.m_name) != null).ToList()) {
      from.RemoveItem(item);
      to.AddItem(item);
    }
  }

  public void OnDropOutside() {
    if (m_dragItem == null) return;
    Player.m_localPlayer.DropItem(m_dragInventory, m_dragItem, m_dragAmount);
    m_dragItem = null;
    UpdateCraftingPanel(false);
  }

  /// <summary>Lists the recipes whose ingredients the player carries.</summary>
  public void UpdateCraftingPanel(bool focusView = false) {
    var inventory = Player.m_localPlayer.GetInventory();
    m_availableRecipes = ObjectDB.instance.m_recipes.Where(recipe => recipe.m_resources.All(r =>
      inventory.GetItem(r.m_resItem.m_itemData.m_shared.m_name) is { } item && item.m_stack >= r.m_amount)).ToList();
  }
}

public class KeyHints : MonoBehaviour {
  public static KeyHints instance;
  public bool m_keyHintsEnabled = true;
  public GameObject m_buildHints, m_combatHints, m_inventoryHints, m_inventoryWithContainerHints;
  public GameObject m_barberHints, m_fishingHints, m_radialHints;

  public void Awake() {
    instance = this;
    m_buildHints = Bar("BuildHints", "Place", "Close Build Menu", "Remove", "Build Menu", "Alt Place", "Snap", "Copy");
    m_combatHints = Bar("CombatHints", "PrimaryAttack", "BowDraw", "Secondary attack", "Block", "Dodge", "Move");
    m_inventoryHints = Bar("InventoryHints", "ExitMenu", "Use", "Split", "Drop", "Multicraft", "Look");
    m_inventoryWithContainerHints = Bar("ContainerHints", "Use", "Split", "Drop", "Transfer", "Look");
    m_barberHints = Bar("BarberHints", "Rotate");
    m_fishingHints = Bar("FishingHints", "Reel");
    m_radialHints = Bar("RadialHints", "Select");
    Localization.instance.Localize(transform);
  }

  private GameObject Bar(string name, params string[] hints) {
    var bar = GuiParts.Node(name, transform);
    var keyboard = GuiParts.Node("Keyboard", bar.transform).transform;
    var gamepad = GuiParts.Node("Gamepad", bar.transform).transform;
    foreach (var hint in hints) {
      var node = GuiParts.Node(hint, keyboard).transform;
      GuiParts.Text("Text", node, hint);
      GuiParts.Text("Key", GuiParts.Node("key_bkg", node).transform, "$KEY_" + hint.Replace(" ", ""));
      if (hint == "Dodge") {
        GuiParts.Text("Plus", node, "+");
        GuiParts.Text("Key", GuiParts.Node("key_bkg (1)", node).transform, "$KEY_Jump");
      }

      // The container bar's gamepad texts give the key first, the others the label first.
      foreach (var gamepadHint in hint == "Copy" ? new[] { "Copy Alt1-2", "Copy Default" } : [hint]) {
        var key = $"<mspace=0.6em>$KEY_Joy{hint.Replace(" ", "")}</mspace>";
        GuiParts.Text("Text - " + gamepadHint, gamepad, name == "ContainerHints" ? $"{key}   {gamepadHint}" : $"{gamepadHint}   {key}");
      }
    }

    bar.SetActive(false);
    return bar;
  }

  public void ApplySettings() => m_keyHintsEnabled = PlayerPrefs.GetInt("KeyHints", 1) == 1;

  /// <summary>
  /// Shows the bar of what the player is doing: building, the inventory with or without a container, the barber, the
  /// radial menu, fishing with a rod, or fighting.
  /// </summary>
  public void UpdateHints() {
    var player = Player.m_localPlayer;
    var inventory = InventoryGui.IsVisible();
    var container = inventory && InventoryGui.instance.IsContainerOpen();
    var building = !inventory && player && player.InPlaceMode();
    var menu = inventory || building || PlayerCustomizaton.IsBarberGuiVisible() || Hud.InRadial();
    var fishing = !menu && player && player.m_rightItem?.m_shared.m_animationState == ItemDrop.ItemData.AnimationState.FishingRod;
    m_buildHints.SetActive(m_keyHintsEnabled && building);
    m_inventoryHints.SetActive(m_keyHintsEnabled && inventory && !container);
    m_inventoryWithContainerHints.SetActive(m_keyHintsEnabled && container);
    m_barberHints.SetActive(m_keyHintsEnabled && PlayerCustomizaton.IsBarberGuiVisible());
    m_radialHints.SetActive(m_keyHintsEnabled && Hud.InRadial());
    m_fishingHints.SetActive(m_keyHintsEnabled && fishing);
    m_combatHints.SetActive(m_keyHintsEnabled && !menu && !fishing && player);
  }
}

/// <summary>The barber's screen, where the player picks hair and beard.</summary>
public static class PlayerCustomizaton {
  public static bool m_barberGuiVisible;

  public static bool IsBarberGuiVisible() => m_barberGuiVisible;
}

public class Hud : MonoBehaviour {
  public static Hud instance;
  public TMP_Text m_hoverName;
  public bool m_userHidden, m_radialOpen, m_pieceSelectionVisible;

  public void Awake() {
    instance = this;
    m_hoverName = GuiParts.Text("HoverName", transform, "");
  }

  public static bool IsUserHidden() => instance && instance.m_userHidden;
  public static bool InRadial() => instance && instance.m_radialOpen;
  public static bool IsPieceSelectionVisible() => instance && instance.m_pieceSelectionVisible;

  /// <summary>
  /// The bow draw percentage is ignored in this stub, and only the hover name is set; the game also
  /// draws the bow's draw progress at the crosshair.
  /// </summary>
  public void UpdateCrosshair(Player player, float bowDrawPercentage) {
    var hoverable = player.m_hovering ? player.m_hovering.GetComponentInParent<Hoverable>() : null;
    m_hoverName.text = hoverable != null ? hoverable.GetHoverText() : "";
  }
}

public class UIInputHandler : MonoBehaviour { }

public class Minimap : MonoBehaviour {
  public static Minimap instance;
  public bool m_largeMapOpen, m_pinTextInputVisible;
  public List<Vector3> m_pings = new();

  public void Awake() => instance = this;

  public static bool IsOpen() => instance && instance.m_largeMapOpen;

  /// <summary>A middle click pings the clicked point of the map.</summary>
  public void OnMapMiddleClick(UIInputHandler handler) => m_pings.Add(ScreenToWorldPoint(ZInput.pointerPosition));

  public void HidePinTextInput(bool delayTextInputRemoval = false) => m_pinTextInputVisible = false;

  /// <summary>
  /// Screen x and y become world x and z with no scaling or offset in this stub; the game converts
  /// the point through the large map's position and zoom.
  /// </summary>
  public Vector3 ScreenToWorldPoint(Vector3 mousePos) => new(mousePos.x, 0f, mousePos.y);

  public void DebugTeleport(Vector3 pos) => Player.m_localPlayer.transform.position = pos;
}

public class TextInput : MonoBehaviour {
  public static TextInput instance;
  public GameObject m_panel;
  public bool m_bShouldHideNextFrame;

  public void Awake() {
    instance = this;
    m_panel = GuiParts.Node("panel", transform);
    m_panel.SetActive(false);
  }

  public static bool IsVisible() => instance && instance.m_panel.activeSelf;

  public void Hide() => m_panel.SetActive(false);

  public void Update() {
    if (!m_bShouldHideNextFrame) return;
    m_bShouldHideNextFrame = false;
    Hide();
  }
}

public class TextsDialog : MonoBehaviour {
  public List<TextInfo> m_texts = new();

  public class TextInfo {
    public string m_topic, m_text;

    public TextInfo(string topic, string text) {
      m_topic = topic;
      m_text = text;
    }
  }

  /// <summary>Lists the texts the local player has found.</summary>
  public void UpdateTextsList() {
    m_texts.Clear();
    foreach (var (topic, text) in Player.m_localPlayer.m_knownTexts) m_texts.Add(new TextInfo(topic, text));
  }
}

public class Terminal : MonoBehaviour {
  public static readonly Dictionary<string, ConsoleCommand> commands = new();
  public static bool m_cheat;
  private static bool m_terminalInitialized;
  public readonly List<string> m_chatBuffer = new();

  public delegate void ConsoleEvent(ConsoleEventArgs args);

  public class ConsoleEventArgs {
    public string[] Args;
    public Terminal Context;

    public ConsoleEventArgs(string line, Terminal context) {
      Args = line.Split(' ');
      Context = context;
    }
  }

  public class ConsoleCommand {
    public string Command, Description;
    public bool IsCheat, OnlyServer, RemoteCommand;
    private readonly ConsoleEvent action;

    public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false, bool onlyServer = false,
      bool remoteCommand = false) {
      Command = command;
      Description = description;
      this.action = action;
      IsCheat = isCheat;
      OnlyServer = onlyServer;
      RemoteCommand = remoteCommand;
      commands[command.ToLowerInvariant()] = this;
    }

    public bool IsValid(Terminal context, bool skipAllowedCheck = false) =>
      (!IsCheat || context.IsCheatsEnabled()) && (skipAllowedCheck || context.isAllowedCommand(this)) &&
      (!OnlyServer || ZNet.instance.IsServer());

    public void RunAction(ConsoleEventArgs args) => action(args);
  }

  /// <summary>Defines the game's commands once.</summary>
  public static void InitTerminal() {
    // Only six commands are defined in this stub, where the game's terminal defines many more, so
    // any other command name gives "Unknown command" here.
    if (m_terminalInitialized) return;
    m_terminalInitialized = true;
    new ConsoleCommand("devcommands", "toggle cheats", args => {
      m_cheat = !m_cheat;
      args.Context.AddString("Dev commands: " + m_cheat);
    });
    new ConsoleCommand("god", "invincible mode", args => Player.m_localPlayer.SetGodMode(Toggle(args, Player.m_localPlayer.InGodMode())), true);
    new ConsoleCommand("ghost", "hidden from enemies", args => Player.m_localPlayer.SetGhostMode(Toggle(args, Player.m_localPlayer.InGhostMode())), true);
    new ConsoleCommand("nocost", "build without cost", args => Player.m_localPlayer.SetNoPlacementCost(Toggle(args, Player.m_localPlayer.m_noPlacementCost)), true);
    new ConsoleCommand("listkeys", "list the world's global keys",
      args => args.Context.AddString("Keys: " + string.Join(", ", ZNet.instance.m_globalKeys)), remoteCommand: true);
    new ConsoleCommand("save", "save the world", args => args.Context.AddString("World saved"), onlyServer: true);
  }

  private static bool Toggle(ConsoleEventArgs args, bool current) => args.Args.Length > 1 ? args.Args[1] == "on" : !current;

  public bool IsCheatsEnabled() => m_cheat && ZNet.instance && ZNet.instance.IsServer();

  public virtual bool isAllowedCommand(ConsoleCommand cmd) => true;

  /// <summary>Kept out of its callers, as the game's longer method is, so its patch reaches every caller.</summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  public void AddString(string text) => m_chatBuffer.Add(text);

  /// <summary>Remote commands of a client go to the server; other commands run here when they are valid.</summary>
  public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false) {
    var args = text.Trim().Split(' ');
    if (!commands.TryGetValue(args[0].ToLowerInvariant(), out var command)) {
      if (!silentFail) AddString("Unknown command: " + args[0]);
      return;
    }

    if (command.RemoteCommand && !ZNet.instance.IsServer()) {
      ZNet.instance.RemoteCommand(text);
      return;
    }

    if (!command.IsValid(this, skipAllowedCheck)) {
      if (!silentFail) AddString("Not allowed: " + args[0]);
      return;
    }

    command.RunAction(new ConsoleEventArgs(text.Trim(), this));
  }
}

public class Chat : Terminal {
  public static Chat instance;

  public void Awake() => instance = this;

  /// <summary>The chat's own rule: no cheat commands.</summary>
  public override bool isAllowedCommand(ConsoleCommand cmd) => !cmd.IsCheat;
}

public class MessageHud : MonoBehaviour {
  public enum MessageType { TopLeft = 1, Center = 2 }

  public static MessageHud instance;
  public TMP_Text m_messageText;

  public void Awake() {
    instance = this;
    m_messageText = GuiParts.Text("Message", transform, "");
    ZRoutedRpc.instance.Register<int, string>("ShowMessage", (_, type, text) => ShowMessage((MessageType)type, text));
  }

  /// <summary>
  /// The message type is ignored in this stub, and every message replaces the one text; in the
  /// game, top-left messages and center messages are shown in different places.
  /// </summary>
  public void ShowMessage(MessageType type, string text) => m_messageText.text = text;
}

public class ConnectPanel : MonoBehaviour {
  public List<GameObject> m_playerListElements = new();

  /// <summary>One element a connected player, with its name and host.</summary>
  public void Update() {
    var players = ZNet.instance.GetPlayerList();
    while (m_playerListElements.Count < players.Count) {
      var element = GuiParts.Node("PlayerElement", transform);
      GuiParts.Text("name", element.transform, "");
      GuiParts.Text("hostname", element.transform, "");
      m_playerListElements.Add(element);
    }

    for (var i = 0; i < players.Count; i++) {
      m_playerListElements[i].transform.Find("name").GetComponent<TMP_Text>().text = players[i].m_name;
      m_playerListElements[i].transform.Find("hostname").GetComponent<TMP_Text>().text = players[i].m_host;
    }
  }
}

namespace Valheim.UI {
  public class SessionPlayerListEntry : MonoBehaviour {
    public TMP_Text _nameText, _platformUserIdText;

    public void Awake() {
      _nameText = GuiParts.Text("name", transform, "");
      _platformUserIdText = GuiParts.Text("platformUserId", transform, "");
    }

    public void SetValues(string characterName, PlatformUserID platformUserId) {
      _nameText.text = characterName;
      _platformUserIdText.text = platformUserId.ToString();
    }
  }
}
