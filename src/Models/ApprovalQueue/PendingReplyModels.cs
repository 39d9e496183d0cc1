/*
 * Admin models for the pending reply queue. One record is a grid row with a reply's comment id,
 * sender, public reply and DM text, status, attempts and trace id. The other is the search form,
 * holding the chosen status filter and the options for its dropdown. Labels come from localization
 * resource keys via NopResourceDisplayName; StatusId and IsSimulated have no label.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Services.Localization;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Validators;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.ApprovalQueue
{
    /// <summary>
    /// Record model for a pending reply row.
    /// </summary>
    public record PendingReplyModel : BaseNopEntityModel
    {
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.CommentId")]
        public string CommentId { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.FromUser")]
        public string FromUser { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.PublicReplyText")]
        public string PublicReplyText { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.DmText")]
        public string DmText { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.ResourceUrl")]
        public string ResourceUrl { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.Status")]
        public string StatusName { get; set; }

        /// <summary>
        /// Numeric status value carried next to the display text in StatusName.
        /// </summary>
        public int StatusId { get; set; }

        public bool IsSimulated { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.Account")]
        public string AccountLabel { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.Attempts")]
        public int Attempts { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.TraceId")]
        public string TraceId { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.CreatedOn")]
        public DateTime CreatedOn { get; set; }
    }

    /// <summary>
    /// Record model for the pending replies search form.
    /// </summary>
    public record PendingReplySearchModel : BaseSearchModel
    {
        public PendingReplySearchModel()
        {
            // Set here so AvailableStatuses starts as an empty list, not null, and callers can add
            // items without a null check.
            AvailableStatuses = new List<SelectListItem>();
        }

        /// <summary>
        /// Holds the selected status value; being an int, it stays 0 when the form sends nothing
        /// for it.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.PendingReply.Fields.Status")]
        public int SearchStatusId { get; set; }

        public List<SelectListItem> AvailableStatuses { get; set; }
    }
}
