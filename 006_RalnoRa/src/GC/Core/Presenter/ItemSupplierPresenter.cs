using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>The suppliers of the items (the supplier's code, price and discounts for each item).</summary>
    public class ItemSupplierPresenter
    {
        private readonly ItemSupplierProvider _provider = new ItemSupplierProvider();

        public List<ItemSupplier> GetAllFromItem(string itemKeyId)
        {
            return _provider.GetAllFromItem(itemKeyId);
        }

        public List<ItemSupplier> GetAllFromSupplier(string supplierKeyId)
        {
            return _provider.GetAllFromSupplier(supplierKeyId);
        }

        public void DeleteFromItem(string itemKeyId)
        {
            _provider.DeleteFromItem(itemKeyId);
        }

        /// <summary>False when the row could not be written (the error is logged).</summary>
        public bool Save(ItemSupplier supplier, bool isNew)
        {
            try
            {
                return _provider.Save(supplier);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
    }
}
