using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Keyword;

/// <summary>
/// Represents a keyword list model
/// </summary>
public record KeywordListModel : BasePagedListModel<KeywordModel>
{
}
