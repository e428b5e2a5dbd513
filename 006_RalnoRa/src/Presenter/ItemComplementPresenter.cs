using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Presenter
{
    /// <summary>
    /// Declares only a provider field, created with the presenter. Everything else is inherited.
    /// </summary>
    public class ItemComplementPresenter : PresenterBase<ItemComplementBE>
    {
        private ItemComplementProvider _provider = new ItemComplementProvider();
    }
}
