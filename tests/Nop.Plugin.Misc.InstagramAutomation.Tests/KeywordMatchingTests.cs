/*
 * Exercises the keyword matching of InstagramKeywordService on hand-built rules: match modes,
 * accent folding, JSON variant lists, post-specific rules and list order, and how trigger variants
 * are normalised.
 */
using Nop.Plugin.Misc.InstagramAutomation.Domain;
using Nop.Plugin.Misc.InstagramAutomation.Services;
using Xunit;

namespace Nop.Plugin.Misc.InstagramAutomation.Tests;

public class KeywordMatchingTests
{
    // The matching methods are pure: neither the repository nor the cache is touched.
    private readonly InstagramKeywordService _service = new(null, null);

    /// <summary>
    /// DisplayOrder is set to the id, so rules listed in id order are also in display order.
    /// </summary>
    private static InstagramKeyword Rule(string keyword, MatchMode mode = MatchMode.Word, bool accents = false, string variants = null, string postId = null, int id = 0) =>
        new() { Id = id, Keyword = keyword, MatchMode = mode, NormalizeAccents = accents, KeywordVariants = variants, PostId = postId, DisplayOrder = id };

    [Theory]
    [InlineData("precio", MatchMode.Word, false, null, "¿Cuál es el PRECIO?", true)]
    [InlineData("precio", MatchMode.Word, false, null, "aprecio preciosa", false)]
    [InlineData("precio", MatchMode.Contains, false, null, "aprecio preciosa", true)]
    [InlineData("info", MatchMode.Exact, false, null, "INFO", true)]
    [InlineData("info", MatchMode.Exact, false, null, "info please", false)]
    [InlineData("envío", MatchMode.Word, true, null, "ENVIO gratis?", true)]
    [InlineData("envio", MatchMode.Word, true, null, "el envío", true)]
    [InlineData("envío", MatchMode.Word, false, null, "envio gratis", false)]
    [InlineData("precio", MatchMode.Word, false, "[\"costo\",\"cuánto sale\"]", "y cuánto sale?", true)]
    [InlineData("precio", MatchMode.Word, false, "costo", "costo", false)] // malformed variants: primary only
    [InlineData("precio", MatchMode.Contains, false, "[\" \"]", "anything", false)] // blank variant never matches
    public void MatchKeyword_AppliesModeAccentsAndVariants(string keyword, MatchMode mode, bool accents, string variants, string text, bool matches)
    {
        var rule = Rule(keyword, mode, accents, variants);

        // Assert.Same checks that the very rule instance is returned, or null when nothing
        // matches.
        Assert.Same(matches ? rule : null, _service.MatchKeyword(new[] { rule }, text, null));
    }

    [Theory]
    [InlineData("p1", 1)]
    [InlineData("p2", 2)]
    public void MatchKeyword_ReturnsFirstInListOrder_SkippingOtherPosts(string postId, int expectedId)
    {
        var rules = new[] { Rule("promo", postId: "p1", id: 1), Rule("promo", id: 2), Rule("promo", id: 3) };

        // Rule 1 applies only to post p1. For p2 it is skipped, and rule 2, which has no post,
        // wins over the equal rule 3 by coming first.
        Assert.Equal(expectedId, _service.MatchKeyword(rules, "promo!", postId).Id);
    }

    [Theory]
    [InlineData("cuanto sale el costo", "cuánto")]
    [InlineData("nada", null)]
    public void FindMatchingVariant_ReturnsFirstMatchingVariantAsWritten(string text, string expected)
    {
        var rule = Rule("precio", accents: true, variants: "[\"cuánto\",\"costo\"]");

        // The variant comes back as written, accent included, even though the text matched it only
        // after accent folding.
        Assert.Equal(expected, _service.FindMatchingVariant(rule, text));
    }

    [Theory]
    [InlineData("[\"precio\",\"  \",\" Costo \",\"COSTO\",null]", "Precio|Costo")]
    [InlineData("not json", "Precio")]
    [InlineData("null", "Precio")]
    public void GetTriggerVariants_PutsPrimaryFirst_TrimsAndDropsBlanksAndDuplicates(string variants, string expected)
    {
        // The trimmed primary comes first. The variant precio is dropped as a case-insensitive
        // duplicate of it, and COSTO as one of Costo; blank and null entries vanish. Non-JSON or a
        // JSON null leaves only the primary.
        Assert.Equal(expected.Split('|'), _service.GetTriggerVariants(Rule(" Precio ", variants: variants)));
    }
}
