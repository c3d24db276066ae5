namespace Bravetix.Extensions.Tools;

/// <summary>
/// Counts per key; a key not counted yet reads 0, so tally[key]++ and tally[key] += n just work.
/// </summary>
public class Tally : Dictionary<string, int> {
  public new int this[string key] {
    get => TryGetValue(key, out var count) ? count : 0;
    set => base[key] = value;
  }
}
