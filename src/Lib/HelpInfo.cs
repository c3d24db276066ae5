/*
 * Builds colored rich-text help entries from plain text or BepInEx config entries, and adds each
 * registered mod's help entry to the game's texts dialog after it updates its list. Format cleans
 * the heading and text, then wraps the heading and any value in color and margin tags; the Harmony
 * postfix gathers the non-blank entries and appends them or inserts them at a configured index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using HarmonyLib;

using BepInEx;
using BepInEx.Configuration;

namespace Bravetix.Lib;
[HarmonyPatch]
public partial class HelpInfo {
  private readonly string _topic;
  private readonly string _text;

  /// <summary>Create a generic help entry, or add to existing help info list defined in BravetixMod</summary>
  /// <param name="topic">Help page entry topic</param>
  /// <param name="text">Content of the help entry text</param>
  public HelpInfo(string topic, string text) {
    _topic = topic;
    _text = text;
  }

  public static string Format(string heading, string text, string displayValue = null, bool stripParens = true, bool stripNewLine = true) {
    // Drops a trailing enable/disable marker in any case, so "Auto Pickup - Enabled" becomes "Auto
    // Pickup".
    heading = Regex.Replace(heading, @"\s*- Enabled?$", string.Empty, RegexOptions.IgnoreCase);
    heading = Regex.Replace(heading, @"\s*- Disabled?$", string.Empty, RegexOptions.IgnoreCase);

    if (stripParens)
      text = Regex.Replace(text, @"\s*(\([^)]*\)|\[[^\]]*\])", string.Empty);

    if (stripNewLine) {
      // If any carriage return is present, only "\r\n" pairs are replaced; otherwise bare "\n" is.
      var newLine = text.Contains("\r") ? "\r\n" : "\n";
      text = text.Replace(newLine, " ");
    }

    heading = heading.Trim();
    text = text.Trim();

    var prefix = string.Empty;
    var suffix = string.Empty;

    if (displayValue != null && !displayValue.IsNullOrWhiteSpace()) {
      var valColor = UIColor.ValheimTooltipTitle;
      // A value containing a comma once tags are removed, such as "A, B", goes in brackets after
      // the text; any other value follows the heading after a colon.
      if (displayValue.RemoveRichTextTags().Contains(","))
        suffix = " <color=" + valColor + ">[" + displayValue + "]</color>";
      else
        prefix = ": <color=" + valColor + ">" + displayValue + "</color>";
    }

    return $@"
<color={UIColor.Orange}>{heading}{prefix}</color>
<margin=10>{text}{suffix}</margin>";
  }

  public static string Format<T>(
    ConfigEntry<T> config, bool showValue = false,
    bool stripParens = true, bool stripNewLine = true
  ) {
    // Key "Range" in section "Build" gives "Build: Range", while a "General" key shows alone.
    var heading = config.Definition.Section is "General"
      ? config.Definition.Key
      : config.Definition.Section + ": " + config.Definition.Key;

    var text = config.Description.Description;
    string value = null;

    // When none of the type helpers return true, the value falls back to the config value's
    // ToString.
    if (showValue
      && !(IsBoolean(config, out value) || IsEnumerable(config, out value)
        || IsMouseButton(config, out value) || IsVector3(config, out value)))
      value = config.Value?.ToString();

    return Format(heading, text, value, stripParens, stripNewLine);
  }

  [HarmonyPatch(typeof(TextsDialog), nameof(TextsDialog.UpdateTextsList))]
  [HarmonyPostfix, HarmonyPriority(Priority.Last)]
  private static void TextsDialog_UpdateTextsList(TextsDialog __instance) {
    if (ModLib.Configs.ShowHelpInfo.Value is false) return;

    var helpInfoList = new List<HelpInfo>();

    // BravetixMod helps
    foreach (var mod in BravetixMod.Instances.Values) {
      var info = mod.GetHelpInfo();
      // Entries with a blank topic or text are skipped.
      if (info != null && !info._topic.IsNullOrWhiteSpace() && !info._text.IsNullOrWhiteSpace())
        helpInfoList.Add(info);
    }

    var index = ModLib.Configs.ShowHelpInfoIndex.Value;

    var prefix = ModLib.Configs.ShowHelpInfoPrefix.Value.Trim();
    if (prefix.Length > 0) prefix += " ";

    // An index outside the list appends entries in ascending topic order; otherwise each entry is
    // inserted at the same index in descending order, so the block still reads ascending: B then A
    // at index 2 leaves A at 2 and B at 3.
    var doOrderBy = index < 0 || index > __instance.m_texts.Count - 1;

    foreach (var help in doOrderBy
      ? helpInfoList.OrderBy((h) => h._topic)
      : helpInfoList.OrderByDescending((h) => h._topic)
    ) {
      var text = new TextsDialog.TextInfo(prefix + help._topic, help._text);

      if (doOrderBy)
        __instance.m_texts.Add(text);
      else
        __instance.m_texts.Insert(index, text);
    }
  }
}
