/*
 * Describes one received event: its ids, type, status, trace id, raw JSON payload and receive and
 * process times, with field labels taken from localized resource keys.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Event;

public record EventModel : BaseNopEntityModel
{
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Event.Fields.EventId")]
    public string EventId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Event.Fields.Type")]
    public string Type { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Event.Fields.Status")]
    public string StatusName { get; set; }

    /// <summary>
    /// Numeric status kept beside StatusName; unlike the other fields, it has no display-name
    /// attribute.
    /// </summary>
    public int StatusId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Event.Fields.TraceId")]
    public string TraceId { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Event.Fields.RawJson")]
    public string RawJson { get; set; }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Event.Fields.ReceivedOn")]
    public DateTime ReceivedOn { get; set; }

    /// <summary>
    /// Nullable, unlike ReceivedOn, so an event can be described before any processing time exists.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Event.Fields.ProcessedOn")]
    public DateTime? ProcessedOn { get; set; }
}
