/*
 * Stores a store-scoped flow button with a label, a payload string, synonyms kept as JSON text, a
 * description, an active flag and a display order, plus its creation and update times.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public class InstagramFlowButton : BaseEntity
{
    public string Label { get; set; }

    public string Payload { get; set; }

    public string SynonymsJson { get; set; }

    public string Description { get; set; }

    public bool Active { get; set; }

    public int DisplayOrder { get; set; }

    public int StoreId { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}
