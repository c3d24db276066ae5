/*
 * String and pair helpers: a regex built once strips rich text tags, and AsTuple turns key-value
 * pairs into tuples that a foreach can deconstruct.
 */
using System.Text.RegularExpressions;

namespace Bravetix.Lib.Extension;

public static class Extensions {
  private static readonly Regex RichTextTag = new("<[^>]*>");

  /// <summary>
  /// Removes every tag, e.g. "&lt;color=red&gt;Hot&lt;/color&gt;" gives "Hot".
  /// </summary>
  public static string RemoveRichTextTags(this string text) => RichTextTag.Replace(text, string.Empty);

  public static IEnumerable<(TKey, TValue)> AsTuple<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs) =>
    pairs.Select(pair => (pair.Key, pair.Value));
}
