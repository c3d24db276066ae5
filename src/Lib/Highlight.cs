using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using HarmonyLib;

using UnityEngine;
using Bravetix.Components;

namespace Bravetix.Lib;
[HarmonyPatch]
public static class Highlight {
  public static Color DefaultColor => ModLib.Configs.DefaultHighlightColor.Value;
  public static int Count => FxOperations.Count;

  private static QuickOutline GetOutline(this Piece piece) {
    if (!piece.gameObject.TryGetComponent<QuickOutline>(out var outline)) {
      outline = piece.gameObject.AddComponent<QuickOutline>();
      outline.OutlineMode = QuickOutline.Mode.OutlineAll;
      outline.SetVisible(false);
    }

    return outline;
  }

  /// <summary>Removes any highlight and cancels all running highlight/fx coroutines</summary>
  public static void Unselect(Piece piece) {
    Logging<ModLib>.Info($"Unhighlight: {piece?.m_name}");

    Select(piece, false, 0f, false, default, null);
  }

  /// <summary>Highlight a piece in a specific color</summary>
  /// <param name="piece">Piece to highlight with the given color and effect</param>
  /// <param name="blink">True to add a "blink" effect (Note: subsequent calls with blink == false stops blinking). Otherwise no FX.</param>
  /// <param name="color">Color to apply to the piece highlighting. Default: <see cref="ModLib.Configs.DefaultHighlightColor"/></param>
  public static void Select(Piece piece, bool blink, Color color = default)
    => Select(piece, -1f, blink, color);

  /// <summary>Highlight a piece in a specific color</summary>
  /// <param name="piece">Piece to highlight with the given color and effect</param>
  /// <param name="duration">Number of seconds before clearing any highlight effect. Use <see cref="Unselect"/> to clear highlights immediately.</param>
  /// <param name="blink">True to add a "blink" effect (Note: subsequent calls with blink == false stops blinking). Otherwise no FX.</param>
  /// <param name="color">Color to apply to the piece highlighting. Default: <see cref="ModLib.Configs.DefaultHighlightColor"/></param>
  public static void Select(Piece piece, float duration, bool blink, Color color = default, Action onFinish = null) {
    Logging<ModLib>.Info($"Highlight: {piece?.m_name}");

    Select(piece, true, duration, blink, color, onFinish);
  }

  private static readonly Dictionary<Piece, FxOperation> FxOperations = [];
  private static readonly WaitForSeconds BlinkDelay = new(0.5f);

  private sealed class FxOperation {
    public Coroutine Coroutine;
    public bool IsCancelled;
  }

  private static void Select(Piece piece, bool isActive, float duration, bool blink, Color color, Action onFinish) {
    if (ModLib.Configs.EnableHighlightOutline.Value is false) {
      Logging<ModLib>.Info("Highlights are disabled via configs");
      return;
    }

    if (!piece) return;

    // clear out any operations in-progress for the given piece
    StopFX(piece);

    var outline = piece.GetOutline();
    // default(Color) is all zeros, so a caller passing transparent black gets the configured
    // default colour instead.
    outline.OutlineColor = color == default ? DefaultColor : color;
    outline.SetVisible(isActive);

    if (isActive)
      StartFX(piece, duration, blink, onFinish);
  }

  private static void StartFX(Piece piece, float duration, bool blink, Action onFinish) {
    // A negative duration without blinking is a steady outline with no end, so no coroutine or
    // tracking entry is created.
    if (duration < 0f && !blink) return;

    // Registered before the coroutine starts, since the coroutine compares against this entry when
    // it ends.
    var operation = FxOperations[piece] = new FxOperation();
    operation.Coroutine = piece.StartCoroutine(ApplyFx(piece, duration, blink, onFinish, operation));
  }

  private static IEnumerator ApplyFx(Piece piece, float duration, bool blink, Action onFinish, FxOperation operation) {
    if (duration < 0f && !blink) yield break;

    Logging<ModLib>.Info($"Applying FX to {piece.m_name} @ {piece.transform.position.XZY()}");

    var outline = piece.GetOutline();

    void StopAndCleanup() {
      // Only the operation still registered for the piece may clean up, so a finished older effect
      // cannot hide a newer outline.
      if (!FxOperations.TryGetValue(piece, out var value) || value != operation) return;

      FxOperations.Remove(piece);
      outline.SetVisible(false);
      onFinish?.Invoke();
    }

    if (blink is false) {
      yield return new WaitForSeconds(duration);

      // Cancellation is checked after each wait because StopFX may run while the coroutine is
      // suspended.
      if (operation.IsCancelled) yield break;

      StopAndCleanup();
      yield break;
    }

    // blinking
    var hide = false;
    var start = Time.timeAsDouble;

    // A negative duration blinks until StopFX cancels it; each visibility toggle lasts 0.5 s, so 2
    // s gives about four toggles.
    while (duration < 0f || Time.timeAsDouble < start + duration) {
      outline.SetVisible(hide = !hide);
      yield return BlinkDelay;

      if (operation.IsCancelled) yield break;
    }

    StopAndCleanup();
  }

  private static void StopFX(Piece piece) {
    if (!FxOperations.TryGetValue(piece, out var op)) return;

    Logging<ModLib>.Info($"Stopping FX for {piece.m_name} @ {piece.transform.position.XZY()}");

    op.IsCancelled = true;
    if (op.Coroutine is not null) piece.StopCoroutine(op.Coroutine);

    FxOperations.Remove(piece);
  }

  public static void None() {
    Logging<ModLib>.Info("Stop all FX coroutines", 1);

    // Keys are copied because Unselect removes entries from the dictionary during the loop.
    foreach (var piece in FxOperations.Keys.ToArray())
      Unselect(piece);
  }

  [HarmonyPatch(typeof(Piece), nameof(Piece.OnDestroy))]
  [HarmonyPrefix]
  private static void Piece_OnDestroy(Piece __instance) {
    // Stops the piece's coroutine and drops its entry so the dictionary holds no destroyed pieces.
    StopFX(__instance);
  }
}
