// Stand-in for Unity's UI packages: UnityEngine.UI (Image, Button) and TextMeshPro (TMPro), text and
// sprites only; nothing is drawn.
namespace UnityEngine.UI {
  public class Image : Behaviour {
    public Sprite sprite { get; set; }
  }

  public class Button : Behaviour { }
}

namespace TMPro {
  using UnityEngine;

  public class TMP_Text : Behaviour {
    public string text { get; set; } = "";
  }

  public class TextMeshProUGUI : TMP_Text { }
}
