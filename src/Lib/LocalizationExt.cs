/*
 * Strips rich-text tags from translations whose keys match any configured regex pattern. Matching
 * keys are collected first and rewritten in a second pass, so the dictionary is not changed while
 * it is being enumerated.
 */
using System.Text.RegularExpressions;

namespace Bravetix.Lib
{
    public static class LocalizationExt
    {
        internal static void RemoveRichTextTags(this Localization instance)
        {
            ModLib.Info("Applying configs to remove rich text tags from translations");

            var translationKeys = new List<string>();
            var translations = instance.m_translations;

            foreach (var (key, text) in translations.AsTuple())
            {
                // Only text with both "<" and ">" is touched, which skips entries that cannot hold
                // a tag.
                if (Include(key) && text.Contains("<") && text.Contains(">"))
                {
                    translationKeys.Add(key);
                }
            }

            foreach (var translationKey in translationKeys)
            {
                ModLib.Info($"Tags removed from {translationKey}");
                translations[translationKey] = translations[translationKey].RemoveRichTextTags();
            }
        }

        internal static bool Include(string text)
        {
            // Regex.Match finds a pattern anywhere in the key, so a pattern must use "^" or "$" to
            // match only at the start or end.
            return ModLib.Configs.RemoveRichTextFromTranslations.Value.Any(key => Regex.Match(text, key).Success);
        }
    }
}
