using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The states of a delivery of the old delivery module (table Delivery, DeliveryBE.Status).
    /// </summary>
    public enum DeliveryStates
    {
        NEW = 0,
        ON_DELIVERY = 1,
        CLOSED = 2,
        CANCELED = 3
    }
}

namespace RalnoRa.Data
{
    /// <summary>
    /// The deliveries of the POS's old delivery module (table Delivery) on a database context: a
    /// delivery saved or changed; the open ones (not closed) and the closed ones.
    /// </summary>
    public class OldDeliveryProvider
    {
        private readonly DbUniversal _currentDb;

        public OldDeliveryProvider()
            : this(Db.CurrentDatabase)
        {
        }

        public OldDeliveryProvider(DbUniversal context)
        {
            _currentDb = context ?? Db.CurrentDatabase;
        }

        /// <summary>Saves a new delivery; the number of rows written.</summary>
        public int Insert(DeliveryBE delivery)
        {
            return _currentDb.DeliveryInsert(delivery);
        }

        public int Update(DeliveryBE delivery)
        {
            return _currentDb.DeliveryUpdate(delivery);
        }

        public DeliveryBE Get(int id)
        {
            return _currentDb.DeliverySelect(id);
        }

        /// <summary>Deliveries that are not closed (status other than CLOSED).</summary>
        public List<DeliveryBE> GetAllOpenDeliverys()
        {
            return DeliveryBO.GetInstance().GetAllOpenDeliverys() ?? new List<DeliveryBE>();
        }

        public List<DeliveryBE> GetAllClosedDeliverys()
        {
            return DeliveryBO.GetInstance().GetAllClosedDeliverys() ?? new List<DeliveryBE>();
        }
    }
}
