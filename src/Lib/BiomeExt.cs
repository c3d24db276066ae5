namespace Bravetix.Lib;

public static class BiomeExt {
  /// <summary>
  /// A translation name is "$biome_" and the biome's name in lower case, e.g. "$biome_blackforest".
  /// </summary>
  public static bool TryGetBiomeFromTranslationName(string name, out Heightmap.Biome biome) {
    foreach (Heightmap.Biome value in Enum.GetValues(typeof(Heightmap.Biome))) {
      if (name == "$biome_" + value.ToString().ToLowerInvariant()) {
        biome = value;
        return true;
      }
    }

    biome = Heightmap.Biome.None;
    return false;
  }
}
