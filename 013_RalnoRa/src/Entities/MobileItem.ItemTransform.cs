using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class MobileItem
    {
        public bool GroupOnAccount { get; set; }

        public bool GroupOnOrders { get; set; }

        public string UnitOfSaleShortName { get; set; }

        /// <summary>Where the item may be sold (the item's restriction flags).</summary>
        public int RestrictedAvailability { get; set; }

        /// <summary>Until when the item is not sold (Unix time).</summary>
        public long UnavailableUntil { get; set; }

        /// <summary>The item as the handhelds list it.</summary>
        public static MobileItem Transform(ItemBE i)
        {
            MobileItem m = new MobileItem();
            m.Id = i.KeyId;
            m.Name = i.Description;
            m.PurchaseNetPrice = (double)i.PurchaseNetPrice;
            m.RetailPrice1 = (double)i.RetailPrice1;
            m.RetailPrice2 = (double)i.RetailPrice2;
            m.RetailPrice3 = (double)i.RetailPrice3;
            m.RetailPrice4 = (double)i.RetailPrice4;
            m.RetailPrice5 = (double)i.RetailPrice5;
            m.Type = i.ItemType;
            m.FamilyId = i.GroupId;
            m.GroupOnAccount = i.GroupOnAccount;
            m.GroupOnOrders = i.GroupOnOrders;
            m.UnitOfSaleShortName = i.UnitOfSaleShortName;
            m.RestrictedAvailability = i.RestrictedAvailability;
            m.UnavailableUntil = i.UnavailableUntil.ToUnix();
            if (i.AttributeInfo != null && i.AttributeInfo.Attributes.Count > 0)
            {
                m.Attributes = i.AttributeInfo.Attributes;
            }
            if (i.BatchType != null)
            {
                m.BatchTypeId = i.BatchType.Id;
            }
            if (i.SerialNumberType != null)
            {
                m.SerialNumberTypeId = i.SerialNumberType.Id;
            }
            return m;
        }
    }
}
