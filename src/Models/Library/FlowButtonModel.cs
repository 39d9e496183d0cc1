/*
 * Edit and grid-row model for one flow button. Each field with a NopResourceDisplayName attribute
 * takes its caption from the named locale resource, and FlowButtonValidator checks the model on
 * submit.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Library
{
    public record FlowButtonModel : BaseNopEntityModel
    {
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Button.Fields.Label")]
        public string Label { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Button.Fields.Payload")]
        public string Payload { get; set; }

        /// <summary>
        /// Has no display-name attribute, unlike the editable fields around it.
        /// </summary>
        public string EffectivePayload { get; set; }

        /// <summary>
        /// Kept as one raw string; the validator splits it with FlowButtonSynonyms.Parse to check
        /// the entry count and each entry's length.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Button.Fields.Synonyms")]
        public string Synonyms { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Button.Fields.Description")]
        public string Description { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Button.Fields.Active")]
        public bool Active { get; set; }

        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Button.Fields.DisplayOrder")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Holds an integer count, although its resource key ends in InUse.
        /// </summary>
        [NopResourceDisplayName("Plugins.Misc.InstagramAutomation.Library.Button.Fields.InUse")]
        public int InUseCount { get; set; }
    }
}
