using System.Collections;

namespace Bravetix.Timer;

public static class Timing {
  /// <summary>
  /// Runs the action on the next frame, from a coroutine on ModLib's plug-in.
  /// </summary>
  public static void NextFrame(Action action) => ModLib.Instance.StartCoroutine(WaitFrame(action));

  private static IEnumerator WaitFrame(Action action) {
    yield return null;
    action();
  }
}
