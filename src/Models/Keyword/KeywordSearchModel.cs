/*
 * Keyword search filter that also carries page state for the view: whether any keywords exist, an
 * account option list, and trial usage figures with a purchase link.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Keyword;

public record KeywordSearchModel : BaseSearchModel
{
    public KeywordSearchModel()
    {
        // Empty rather than null, so the account options can be enumerated without a null check.
        AvailableAccounts = new List<SelectListItem>();
    }

    [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Keyword.Fields.Keyword")]
    public string SearchKeyword { get; set; }

    public bool HasKeywords { get; set; }

    public List<SelectListItem> AvailableAccounts { get; set; }

    public bool ShowTrialBanner { get; set; }

    public bool TrialLocked { get; set; }

    public int TrialUsed { get; set; }

    public int TrialQuota { get; set; }

    public string PurchaseUrl { get; set; }
}
