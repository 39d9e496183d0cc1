/*
 * Paged grid result holding ReaskPhraseModel rows for the phrase library.
 */
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Library
{
    public record ReaskPhraseListModel : BasePagedListModel<ReaskPhraseModel>
    {
    }
}
