/*
 * Filter model for the plugin's log grid. It holds a level, a trace id and an optional creation
 * date range, plus the level choices shown in a drop-down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Log
{
    public record LogSearchModel : BaseSearchModel
    {
        public LogSearchModel()
        {
            // Starts as an empty list so it is not null before any level options are added.
            AvailableLevels = [];
        }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.Level")]
        public int SearchLevelId { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.TraceId")]
        public string SearchTraceId { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.CreatedFrom")]
        [UIHint("DateNullable")]
        public DateTime? SearchCreatedFrom { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Log.Fields.CreatedTo")]
        [UIHint("DateNullable")]
        public DateTime? SearchCreatedTo { get; set; }

        public List<SelectListItem> AvailableLevels { get; set; }
    }
}
