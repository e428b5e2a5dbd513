/*
 * Forwards every operation to a single ItemComplementProvider created with the presenter. The
 * object overloads cast their argument and call the typed overloads, so a wrong type throws
 * InvalidCastException.
 */
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Presenter
{
    /// <summary>
    /// Presenter of the item complements, read and written through the provider created with it.
    /// </summary>
    public class ItemComplementPresenter : PresenterBase<ItemComplementBE>
    {
        private ItemComplementProvider _provider = new ItemComplementProvider();

        public override System.Collections.Generic.List<ItemComplementBE> GetEntityList(bool LoadFullData = false) => _provider.GetAll();

        public override System.Collections.IList GetAll(bool LoadFullData = false) => GetEntityList(LoadFullData);

        /// <summary>
        /// isNew is not passed on, so the same provider call is made for new and existing
        /// complements.
        /// </summary>
        public override bool Save(ItemComplementBE value, bool isNew) => _provider.Save(value);

        public override bool Delete(ItemComplementBE value) => _provider.Delete(value);

        public override bool Save(object value, bool isNew) => Save((ItemComplementBE)value, isNew);

        public override bool Delete(object value) => Delete((ItemComplementBE)value);
    }
}
