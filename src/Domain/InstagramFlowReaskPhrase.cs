/*
 * Stores a store-scoped phrase with its text, a description, an active flag, a display order, and
 * its creation and update times.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public class InstagramFlowReaskPhrase : BaseEntity
{
    public string Text { get; set; }

    public string Description { get; set; }

    public bool Active { get; set; }

    public int DisplayOrder { get; set; }

    public int StoreId { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}
