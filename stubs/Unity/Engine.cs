// Stand-in for the Unity engine's services (UnityEngine.CoreModule): time and frames, coroutines,
// logging, PlayerPrefs in memory, and the plain asset and component types the project touches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public static class Time {
    public static float time => (float)timeAsDouble;
    public static double timeAsDouble { get; private set; }
    public static int frameCount { get; private set; }

    internal static void Advance(float seconds) {
      timeAsDouble += seconds;
      frameCount++;
    }
  }

  /// <summary>The host's frame step: moves Time one frame on and resumes the coroutines that are due.</summary>
  public static class Frame {
    public static void Step(float deltaTime = 0.02f) {
      Time.Advance(deltaTime);
      Coroutine.StepAll();
    }
  }

  public sealed class Coroutine {
    private static readonly List<Coroutine> Running = new();
    private readonly MonoBehaviour _owner;
    private readonly IEnumerator _routine;
    private object _wait;
    private double _resumeAt;

    private Coroutine(MonoBehaviour owner, IEnumerator routine) {
      _owner = owner;
      _routine = routine;
    }

    internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
      var coroutine = new Coroutine(owner, routine);
      Running.Add(coroutine);
      coroutine.Resume();
      return coroutine;
    }

    private void Resume() {
      if (!_routine.MoveNext()) {
        Stop();
        return;
      }

      _wait = _routine.Current;
      if (_wait is WaitForSeconds wait) _resumeAt = Time.timeAsDouble + wait.Seconds;
    }

    private bool IsDue => _wait switch {
      WaitForSeconds => Time.timeAsDouble >= _resumeAt - 1e-6,
      WaitWhile wait => !wait.Predicate(),
      _ => true,
    };

    internal static void StepAll() {
      foreach (var coroutine in Running.ToArray()) {
        if (!Running.Contains(coroutine)) continue;
        if (!coroutine._owner || !coroutine._owner.gameObject.activeInHierarchy) coroutine.Stop();
        else if (coroutine.IsDue) coroutine.Resume();
      }
    }

    internal void Stop() => Running.Remove(this);

    internal static void StopAll(MonoBehaviour owner) => Running.RemoveAll(coroutine => coroutine._owner == owner);
  }

  public sealed class WaitForSeconds {
    internal readonly float Seconds;
    public WaitForSeconds(float seconds) => Seconds = seconds;
  }

  public sealed class WaitWhile {
    internal readonly Func<bool> Predicate;
    public WaitWhile(Func<bool> predicate) => Predicate = predicate;
  }

  public static class Debug {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.Error.WriteLine($"Error: {message}");
  }

  public static class PlayerPrefs {
    private static readonly Dictionary<string, object> Values = new();

    public static string GetString(string key, string defaultValue = "") =>
      Values.TryGetValue(key, out var value) ? (string)value : defaultValue;

    public static void SetString(string key, string value) => Values[key] = value;

    public static int GetInt(string key, int defaultValue = 0) =>
      Values.TryGetValue(key, out var value) ? (int)value : defaultValue;
  }

  public static class Shader {
    private static readonly List<string> Properties = new();

    public static int PropertyToID(string name) {
      if (!Properties.Contains(name)) Properties.Add(name);
      return Properties.IndexOf(name);
    }
  }

  public class Material : Object {
    private readonly Dictionary<int, object> _properties = new();

    public void SetFloat(int id, float value) => _properties[id] = value;
    public void SetColor(int id, Color value) => _properties[id] = value;
    public Color GetColor(int id) => _properties.TryGetValue(id, out var value) ? (Color)value : default;
  }

  public class Sprite : Object { }

  public class Rigidbody : Component { }

  public class Camera : Behaviour { }

  public enum KeyCode {
    None, Backspace, Tab, Return, Escape, Space, Comma, Period,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    KeypadEnter, CapsLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
  }
}
