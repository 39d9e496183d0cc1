/*
 * Stores a named, store-scoped flow kept as JSON text, with response-mode and business-category
 * numbers that have no typed accessors, an active flag and timestamps.
 */
using Nop.Core;

namespace Nop.Plugin.Misc.InstagramAutomation.Domain;

public class InstagramFlowTemplate : BaseEntity
{
    public string Name { get; set; }

    public string Description { get; set; }

    public string FlowJson { get; set; }

    public int ResponseModeId { get; set; }

    public int BusinessCategoryId { get; set; }

    public bool Active { get; set; }

    public int StoreId { get; set; }

    public DateTime CreatedOnUtc { get; set; }

    public DateTime UpdatedOnUtc { get; set; }
}
