using System.Globalization;
using System.Text;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

/// <summary>
/// Diacritic-insensitive normalization for transition matching, shared by the runtime resolver
/// and validation. Conservative, Spanish-first: lowercase + trim + canonical decomposition and
/// removal of combining marks. No-op for unaccented Spanish.
/// </summary>
public static class FlowTextNormalizer
{
    /// <summary>
    /// Lowercases, trims, decomposes the string, and strips all non-spacing combining marks —
    /// folding <c>acentó</c> to <c>acento</c>. Returns an empty string when the input is blank.
    /// </summary>
    public static string Fold(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        // Lowercasing happens before decomposition, so "Á" becomes "á", then "a" plus a mark, and
        // finally "a".
        var decomposed = value.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(decomposed.Length);

        foreach (var character in decomposed)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
                builder.Append(character);
        }

        // Recomposing to NFC means that leftover spacing marks or other combined characters
        // compare consistently under ordinal equality.
        return builder.ToString().Normalize(NormalizationForm.FormC);
    }
}
