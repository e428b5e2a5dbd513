using System;
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The campaigns (sales promotions) of the back office through CampaignProvider, their lines
    /// saved with them; the item and family searches and the editing order of the lines' grid
    /// (022 CampaignsView).
    /// </summary>
    public class CampaignsPresenter : PresenterBase<SalesPromoBE>
    {
        private readonly CampaignProvider _provider = new CampaignProvider();

        /// <summary>The lines' grid columns in editing order (the rest are read-only).</summary>
        private readonly List<Column> _columns = new List<Column>
        {
            new Column("Type", Language.Translate(14263)),
            new Column("Id", Language.Translate(33475)),
            new Column("DescriptionHolder", Language.Translate(33748), true),
            new Column("RetailPriceHolder", Language.Translate(10153), true),
            new Column("DiscountType", Language.Translate(30128)),
            new Column("Percentage", Language.Translate(30127)),
            new Column("AfterQuantity", Language.Translate(30131))
        };

        public override bool Save(SalesPromoBE value, bool isNew)
        {
            return _provider.Save(value, isNew, true);
        }

        public override bool Save(object value, bool isNew) => Save((SalesPromoBE)value, isNew);

        public override bool Delete(SalesPromoBE value)
        {
            return _provider.Delete(value, true);
        }

        public override bool Delete(object value) => Delete((SalesPromoBE)value);

        public override IList GetAll(bool LoadFullData = false) => GetEntityList(LoadFullData);

        public override List<SalesPromoBE> GetEntityList(bool LoadFullData = false) => _provider.GetAll();

        public override SalesPromoBE GetEntity<K>(K id) => _provider.Get(Convert.ToInt32(id));

        public int GetNextFreePromoId() => _provider.GetNextFreePromoId();

        public bool FindItem(out ItemBE item)
        {
            item = Search.FindEntity<ItemBE>(new ItemPresenter(true), null, string.Empty, false, false);
            return item != null;
        }

        public bool FindItemGroup(out ItemGroupBE itemGroup)
        {
            itemGroup = Search.FindEntity<ItemGroupBE>(GlobalVars.GlobalListItemGroups, null, string.Empty, false);
            return itemGroup != null;
        }

        public Column GetNextEditableColumn(string fieldName) => _columns.GetNextEditableColumn(fieldName);
    }
}
