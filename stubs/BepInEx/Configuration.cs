// Stand-in for BepInEx.Configuration (part of the plug-in loader): a config file that reads the values
// already written, binds entries through TomlTypeConverter and writes itself back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration {
  public class ConfigDefinition : IEquatable<ConfigDefinition> {
    public string Section { get; }
    public string Key { get; }

    public ConfigDefinition(string section, string key) {
      Section = section;
      Key = key;
    }

    public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
    public override int GetHashCode() => HashCode.Combine(Section, Key);
  }

  public class ConfigDescription {
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public object[] Tags { get; }

    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags) {
      Description = description;
      AcceptableValues = acceptableValues;
      Tags = tags;
    }
  }

  public abstract class AcceptableValueBase {
    public abstract object Clamp(object value);
    public abstract string ToDescriptionString();
  }

  public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
    public T MinValue { get; }
    public T MaxValue { get; }

    public AcceptableValueRange(T minValue, T maxValue) {
      MinValue = minValue;
      MaxValue = maxValue;
    }

    public override object Clamp(object value) =>
      MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

    public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
  }

  public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T> {
    public T[] AcceptableValues { get; }

    public AcceptableValueList(params T[] acceptableValues) => AcceptableValues = acceptableValues;

    public override object Clamp(object value) =>
      value is T t && AcceptableValues.Any(v => v.Equals(t)) ? value : AcceptableValues[0];

    public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
  }

  public abstract class ConfigEntryBase {
    public ConfigFile ConfigFile { get; }
    public ConfigDefinition Definition { get; }
    public ConfigDescription Description { get; }
    public Type SettingType { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue,
      ConfigDescription description) {
      ConfigFile = configFile;
      Definition = definition;
      SettingType = settingType;
      DefaultValue = defaultValue;
      Description = description ?? new ConfigDescription("");
    }

    public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

    /// <summary>
    /// A text that does not parse throws here, and so throws out of Bind; BepInEx's
    /// SetSerializedValue catches the failure, logs a warning and keeps the current value.
    /// </summary>
    public void SetSerializedValue(string value) => BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType);

    protected object ClampValue(object value) => Description.AcceptableValues?.Clamp(value) ?? value;
  }

  public sealed class ConfigEntry<T> : ConfigEntryBase {
    private T _value;

    public event EventHandler SettingChanged;

    internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
      : base(configFile, definition, typeof(T), defaultValue, description) {
      _value = (T)ClampValue(defaultValue);
    }

    public T Value {
      get => _value;
      set {
        value = (T)ClampValue(value);
        if (Equals(_value, value)) return;
        _value = value;
        SettingChanged?.Invoke(this, EventArgs.Empty);
        ConfigFile.Save();
      }
    }

    public override object BoxedValue {
      get => Value;
      set => Value = (T)value;
    }
  }

  public class ConfigFile {
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();
    private readonly Dictionary<ConfigDefinition, string> _orphaned = new();

    public string ConfigFilePath { get; }

    public ConfigFile(string configPath, bool saveOnInit) {
      ConfigFilePath = configPath;
      if (File.Exists(configPath)) Reload();
      if (saveOnInit) Save();
    }

    public IEnumerable<ConfigDefinition> Keys => _entries.Keys;

    public ConfigEntryBase this[ConfigDefinition key] => _entries[key];

    /// <summary>
    /// Reads values into the orphan list only; BepInEx's Reload also clears old orphans first,
    /// applies the values it reads to entries that are already bound and then raises
    /// ConfigReloaded.
    /// </summary>
    public void Reload() {
      var section = "";
      foreach (var line in File.ReadAllLines(ConfigFilePath).Select(l => l.Trim())) {
        if (line.StartsWith("#") || line.Length == 0) continue;
        if (line.StartsWith("[") && line.EndsWith("]")) {
          section = line[1..^1];
          continue;
        }

        var split = line.Split('=', 2);
        if (split.Length == 2) _orphaned[new ConfigDefinition(section, split[0].Trim())] = split[1].Trim();
      }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null) {
      var definition = new ConfigDefinition(section, key);
      if (_entries.TryGetValue(definition, out var existing)) return (ConfigEntry<T>)existing;
      if (!TomlTypeConverter.CanConvert(typeof(T))) throw new ArgumentException($"Type {typeof(T)} is not supported by the config system");

      var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
      _entries[definition] = entry;
      if (_orphaned.Remove(definition, out var text)) entry.SetSerializedValue(text);
      Save();
      return entry;
    }

    public void Save() {
      var text = new StringBuilder();
      foreach (var section in _entries.Values.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key)) {
        text.AppendLine($"[{section.Key}]").AppendLine();
        foreach (var entry in section) {
          if (!string.IsNullOrEmpty(entry.Description.Description)) text.AppendLine($"## {entry.Description.Description}");
          text.AppendLine($"# Setting type: {entry.SettingType.Name}");
          text.AppendLine($"# Default value: {TomlTypeConverter.ConvertToString(entry.DefaultValue, entry.SettingType)}");
          if (entry.Description.AcceptableValues != null) text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
          text.AppendLine($"{entry.Definition.Key} = {entry.GetSerializedValue()}").AppendLine();
        }
      }

      // Orphans are appended after all bound entries, each under its own section header, so a
      // section can appear twice; BepInEx writes them inside their sections.
      foreach (var (definition, value) in _orphaned) text.AppendLine($"[{definition.Section}]").AppendLine($"{definition.Key} = {value}");
      Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
      File.WriteAllText(ConfigFilePath, text.ToString());
    }
  }

  public class TypeConverter {
    public Func<object, Type, string> ConvertToString { get; set; }
    public Func<string, Type, object> ConvertToObject { get; set; }
  }

  public static class TomlTypeConverter {
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>
    /// Strings are written and read as they are, whereas BepInEx escapes and unescapes them;
    /// Vector3 is written as comma-separated numbers, whereas BepInEx uses Unity's JSON form, so
    /// the two files differ.
    /// </summary>
    private static readonly Dictionary<Type, TypeConverter> Converters = new() {
      [typeof(string)] = new TypeConverter { ConvertToString = (o, _) => (string)o, ConvertToObject = (s, _) => s },
      [typeof(bool)] = new TypeConverter { ConvertToString = (o, _) => o.ToString().ToLowerInvariant(), ConvertToObject = (s, _) => bool.Parse(s) },
      [typeof(int)] = new TypeConverter { ConvertToString = (o, _) => ((int)o).ToString(Invariant), ConvertToObject = (s, _) => int.Parse(s, Invariant) },
      [typeof(float)] = new TypeConverter { ConvertToString = (o, _) => ((float)o).ToString(Invariant), ConvertToObject = (s, _) => float.Parse(s, Invariant) },
      [typeof(Color)] = new TypeConverter {
        ConvertToString = (o, _) => {
          var c = (Color)o;
          return string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => ((int)MathF.Round(v * 255)).ToString("X2")));
        },
        ConvertToObject = (s, _) => {
          var v = Enumerable.Range(0, 4).Select(i => i * 2 < s.Length ? Convert.ToInt32(s.Substring(i * 2, 2), 16) / 255f : 1f).ToArray();
          return new Color(v[0], v[1], v[2], v[3]);
        },
      },
      [typeof(Vector3)] = new TypeConverter {
        ConvertToString = (o, _) => {
          var v = (Vector3)o;
          return string.Join(", ", new[] { v.x, v.y, v.z }.Select(f => f.ToString(Invariant)));
        },
        ConvertToObject = (s, _) => {
          var v = s.Split(',').Select(f => float.Parse(f, Invariant)).ToArray();
          return new Vector3(v[0], v[1], v[2]);
        },
      },
    };

    private static readonly TypeConverter EnumConverter = new() {
      ConvertToString = (o, _) => o.ToString(),
      ConvertToObject = (s, type) => Enum.Parse(type, s, true),
    };

    public static bool CanConvert(Type type) => GetConverter(type) != null;

    public static bool AddConverter(Type type, TypeConverter converter) => Converters.TryAdd(type, converter);

    public static TypeConverter GetConverter(Type type) =>
      type.IsEnum ? EnumConverter : Converters.GetValueOrDefault(type);

    public static string ConvertToString(object value, Type valueType) => GetConverter(valueType).ConvertToString(value, valueType);

    public static object ConvertToValue(string value, Type valueType) => GetConverter(valueType).ConvertToObject(value, valueType);
  }
}
