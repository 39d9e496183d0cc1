/*
 * Index page model that holds the button and reask-phrase search models together.
 */
using Nop.Web.Framework.Models;

namespace Nop.Plugin.Misc.InstagramAutomation.Models.Library
{
    public record LibraryIndexModel : BaseNopModel
    {
        /// <summary>
        /// Creates both search models so neither is null after construction.
        /// </summary>
        public LibraryIndexModel()
        {
            ButtonSearch = new FlowButtonSearchModel();
            PhraseSearch = new ReaskPhraseSearchModel();
        }

        public FlowButtonSearchModel ButtonSearch { get; set; }

        public ReaskPhraseSearchModel PhraseSearch { get; set; }
    }
}
