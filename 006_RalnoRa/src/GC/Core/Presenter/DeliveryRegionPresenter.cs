/*
 * Passes delivery region reads and writes to DeliveryRegionProvider and returns the regions
 * ordered by Description.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    public class DeliveryRegionPresenter : PresenterBase<DeliveryRegionBE>
    {
        private List<DeliveryRegionBE> _deliveryRegionList;
        private DeliveryRegionProvider _deliveryRegionProvider;

        public DeliveryRegionPresenter()
        {
            _deliveryRegionProvider = new DeliveryRegionProvider();
        }

        public override List<DeliveryRegionBE> GetEntityList(bool LoadFullData = false)
        {
            // Fetches again from the provider on each call and sorts the result ascending by
            // Description.
            _deliveryRegionList = _deliveryRegionProvider.GetAll();
            return _deliveryRegionList.OrderBy(x => x.Description).ToList();
        }

        /// <summary>
        /// Save turns exceptions into false, whereas Delete below has no catch and lets provider
        /// exceptions reach the caller.
        /// </summary>
        public override bool Save(DeliveryRegionBE value, bool isNew)
        {
            try
            {
                return _deliveryRegionProvider.Save(value, isNew);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public override bool Delete(DeliveryRegionBE value)
        {
            return _deliveryRegionProvider.Delete(value);
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for a value of another type, while a null
        /// value passes through as null.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return Save((DeliveryRegionBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((DeliveryRegionBE)value);
        }

        /// <summary>
        /// Adds one to the provider's last id, so a last id of 7 gives 8. Nothing here reserves
        /// that number, so two callers can get the same one.
        /// </summary>
        public int GetNextFreeDeliveryRegionId()
        {
            return _deliveryRegionProvider.GetLastId() + 1;
        }
    }
}
