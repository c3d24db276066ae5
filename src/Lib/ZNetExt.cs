/*
 * Resolves a player's character ZDOID, and the user id read from it, by matching the name against
 * ZNet's player list regardless of case.
 */
namespace Bravetix.Lib;

public static class ZNetExt {

  public static long GetPlayerUID(this ZNet instance, string playerName) {
    return instance.GetPlayerZDOID(playerName).UserID;
  }

  public static ZDOID GetPlayerZDOID(this ZNet instance, string playerName) {
    return instance.GetPlayerList().FirstOrDefault(p =>
      string.Equals(p.m_name, playerName, StringComparison.OrdinalIgnoreCase)).m_characterID;
  }
}
