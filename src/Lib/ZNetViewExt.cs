/*
 * Hands out a view's ZDO only when the view exists and is valid; otherwise it gives null and
 * false.
 */
namespace Bravetix.Lib;

public static class ZNetViewExt {

  public static bool TryGetZDO(this ZNetView nview, out ZDO zdo) {
    if (nview && nview.IsValid()) {
      zdo = nview.GetZDO();
      return true;
    }

    zdo = null;
    return false;
  }
}
