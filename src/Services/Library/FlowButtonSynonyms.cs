using System.Text.Json;
using Nop.Plugin.Misc.InstagramAutomation.Services.Flows;

namespace Nop.Plugin.Misc.InstagramAutomation.Services.Library;

/// <summary>
/// Parsing and presentation of a catalog button's synonyms.
///
/// A synonym is an alternative wording for the same choice, so duplicates are judged
/// through the same folding the text normalizer applies: a synonym typed with an accent
/// or different case is the same phrase.
/// </summary>
public static class FlowButtonSynonyms
{
    /// <summary>
    /// Normalise a synonym list: trim, fold the duplicates away, drop the empty entries.
    ///
    /// Duplicates are judged by the folded form, not the displayed one: two synonyms that
    /// fold to the same phrase are the same phrase, so only the first is kept.
    /// </summary>
    /// <param name="text">One synonym per line (or comma separated)</param>
    /// <returns>The cleaned list, first occurrence kept</returns>
    public static List<string> Parse(string text)
    {
        var result = new List<string>();

        if (string.IsNullOrWhiteSpace(text))
            return result;

        // Ordinal comparison is enough because folding has already removed case and accent
        // differences.
        var seen = new HashSet<string>(StringComparer.Ordinal);

        // TrimEntries runs before RemoveEmptyEntries, so entries made only of spaces are dropped
        // too; "\r\n" yields no empty entry.
        foreach (var raw in text.Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var folded = FlowTextNormalizer.Fold(raw);

            // A synonym that folds to nothing has nothing for any input to match,
            // so it is not a synonym.
            if (folded.Length == 0 || !seen.Add(folded))
                continue;

            // The raw text of the first occurrence is kept for display; only the folded form
            // decides duplicates.
            result.Add(raw);
        }

        return result;
    }

    /// <summary>
    /// Serialize a synonym list for storage, or null when there is none
    /// </summary>
    /// <param name="text">One synonym per line (or comma separated)</param>
    /// <returns>JSON array, or null</returns>
    public static string ToJson(string text)
    {
        var synonyms = Parse(text);

        // An empty list is stored as null, not "[]", so "no synonyms" has a single stored form.
        return synonyms.Count == 0 ? null : JsonSerializer.Serialize(synonyms);
    }

    /// <summary>
    /// The synonyms rendered one per line, for the admin textarea
    /// </summary>
    /// <param name="json">Stored JSON array</param>
    /// <returns>One synonym per line, empty string when there are none</returns>
    public static string ToText(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return string.Empty;

        try
        {
            var synonyms = JsonSerializer.Deserialize<List<string>>(json);

            // A stored JSON "null" deserializes to null and is shown as empty.
            return synonyms == null ? string.Empty : string.Join(Environment.NewLine, synonyms);
        }
        catch (JsonException)
        {
            // A value that is not a JSON array is shown rather than dropped,
            // so what is stored can be seen and fixed.
            return json;
        }
    }

    /// <summary>
    /// Deserialize a stored synonym list, tolerating a missing or malformed value
    /// </summary>
    /// <param name="json">Stored JSON array</param>
    /// <returns>The synonyms, empty when there are none</returns>
    public static List<string> FromJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return new List<string>();

        try
        {
            return JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>();
        }
        catch (JsonException)
        {
            // A malformed value matches nothing rather than guessing at its content.
            return new List<string>();
        }
    }
}
