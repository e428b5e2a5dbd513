using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class MobileItemSynchronizer : InMemoryOperationProvider
    {
        public void Save(object entity)
        {
            throw new System.NotSupportedException();
        }

        public void Update(object entity)
        {
            throw new System.NotSupportedException();
        }

        public void Delete(object entity)
        {
            throw new System.NotSupportedException();
        }

        public IEnumerable GetList()
        {
            List<MobileItem> mobileItems = new List<MobileItem>();
            foreach (var i in GlobalVars.GlobalListItemBE)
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
                mobileItems.Add(m);
            }

            return mobileItems;
        }

        public void ReloadList()
        {
            throw new System.NotSupportedException();
        }
    }
}
