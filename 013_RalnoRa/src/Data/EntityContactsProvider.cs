using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// The contacts of customers and suppliers (table CustomersContacts).
    /// </summary>
    public class EntityContactsProvider
    {
        private readonly DbUniversal _currentDb;

        public EntityContactsProvider() : this(null)
        {
        }

        public EntityContactsProvider(DbUniversal context)
        {
            _currentDb = context ?? Db.CurrentDatabase;
        }

        /// <summary>Inserts or updates the contact; the contact's id.</summary>
        public int Save(EntityContactsBE contact, bool isNew)
        {
            if (isNew)
                contact.Id = _currentDb.EntityContactsInsert(contact);
            else
                _currentDb.EntityContactsUpdate(contact);
            return contact.Id;
        }

        public bool Delete(EntityContactsBE contact)
        {
            return _currentDb.EntityContactsDelete(contact) > 0;
        }

        public EntityContactsBE Get(int id)
        {
            return _currentDb.EntityContactsSelect(id);
        }

        public List<EntityContactsBE> GetEntityContactsByEntityKeyId(string entityKeyId)
        {
            DataTable table = _currentDb.GetDataTable("SELECT *, CustomerKeyId AS EntityKeyId FROM CustomersContacts WHERE CustomerKeyId = @p_entityKeyId ORDER BY Id",
                _currentDb.CreateParameter("@p_entityKeyId", entityKeyId));
            return table.Rows.Cast<DataRow>().Select(DataRowMapper.Fill<EntityContactsBE>).ToList();
        }

        public void UpdateGeoCoordinates(IEntityGeoLocalize contact)
        {
            _currentDb.ExecuteCommand("UPDATE CustomersContacts SET Latitude = @p_latitude, Longitude = @p_longitude WHERE Id = @p_id",
                _currentDb.CreateParameter("@p_latitude", contact.Latitude), _currentDb.CreateParameter("@p_longitude", contact.Longitude),
                _currentDb.CreateParameter("@p_id", contact.Id));
        }
    }
}
