namespace Bravetix.Components;

/// <summary>
/// A piece's outline: its mode, colour and whether it shows (while enabled). Drawing it is the
/// renderer's part.
/// </summary>
public class QuickOutline : MonoBehaviour {
  public enum Mode {
    OutlineAll,
    OutlineVisible,
    OutlineHidden,
    OutlineAndSilhouette,
    SilhouetteOnly,
  }

  public Mode OutlineMode { get; set; }

  public Color OutlineColor { get; set; } = Color.white;

  public void SetVisible(bool visible) => enabled = visible;
}
