using Bravetix.Lib.Controls;

namespace Bravetix.Lib;

/// <summary>
/// The state of the game's screens, and the interact prompts as hover texts write them.
/// </summary>
public static class UI {
  public static bool IsOpen => InventoryGui.IsVisible() || Minimap.IsOpen() || TextInput.IsVisible();

  public static bool IsBuildModeActive => Player.m_localPlayer && Player.m_localPlayer.InPlaceMode();

  public static string PromptInteract => "[<color=yellow><b>$KEY_Use</b></color>]";

  public static string PromptInteractAlt => $"[<color=yellow><b>$KEY_{InteractAlt.InputAction.Name}</b></color>]";
}

public static class UIColor {
  public const string Orange = "#FFA500";
  public const string ValheimTooltipTitle = "#FFC34D";
}
