namespace Bravetix.Lib;

/// <summary>
/// An item that the world refers to has no prefab.
/// </summary>
public class MissingItemException(string message, Vector3 position) : Exception($"{message} at {position}") {
  public Vector3 Position { get; } = position;
}
