// Stand-in for the game's platform layer (Splatform): a platform user id built from "Platform_id" text.
using UnityEngine;

namespace Splatform {
  public struct PlatformUserID {
    public string m_platform;
    public string m_userID;

    public PlatformUserID(string platformCombinedString) {
      var split = platformCombinedString.Split('_', 2);
      m_platform = split.Length == 2 ? split[0] : "";
      m_userID = split[^1];
      Debug.Log("Parsed platform user id: " + this);
    }

    public override string ToString() => $"{m_platform}_{m_userID}";
  }
}
