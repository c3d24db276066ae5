// Stand-in for the game's start-up (the host's part): builds the input map, the language, the terminal
// commands and the main scene with the game's singletons, once, as the game does when it starts.
using UnityEngine;
using Valheim.UI;

public static class GameHost {
  public static GameObject Main { get; private set; }

  public static void Start() {
    ZInput.Initialize();
    _ = Localization.instance;
    Terminal.InitTerminal();
    new ZRoutedRpc(false);
    Main = new GameObject("_GameMain");
    Main.AddComponent<ZNet>();
    Main.AddComponent<ObjectDB>();
    Main.AddComponent<ZNetScene>();
    Main.AddComponent<Game>();
    Main.AddComponent<GameCamera>();
    Main.AddComponent<KeyHints>();
    Main.AddComponent<InventoryGui>();
    Main.AddComponent<Hud>();
    Main.AddComponent<Minimap>();
    Main.AddComponent<Chat>();
    Main.AddComponent<TextInput>();
    Main.AddComponent<TextsDialog>();
    Main.AddComponent<MessageHud>();
    Main.AddComponent<ConnectPanel>();
    Main.AddComponent<SessionPlayerListEntry>();
  }
}
