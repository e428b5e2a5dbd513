/*
 * Builds a list of mobile equipment by reading all equipment records through the network-sync data
 * context and copying selected fields into new MobileEquipment objects; a separate event-args type
 * carries one item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using NLog;

using RalnoRa.Framework;
using RalnoRa.Entities;

using RalnoRa.Data;

namespace RalnoRa.DataSync.Syncers
{
    public class NewItemSynchronizedEventArgs : EventArgs
    {
        public ItemBE Item { get; set; }
    }

    //Alterado para InMemoryOperationProvider de modo a que a lista seja sempre obtida a partir 
    //da base de dados
    public class MobileEquipmentSynchronizer : InMemoryOperationProvider
    {
        public void Delete(object entity)
        {
            throw new NotImplementedException();
        }

        public IEnumerable GetList()
        {
            try { 
                // A new provider is created on every call, so no query state is kept between
                // calls.
                IEnumerable<Equipment> equipments = (new EquipmentProvider(Data.DbContexts.NetworkSync)).GetAll();

                // Building the List enumerates the query inside the try, so errors raised while
                // reading rows are caught below.
                return (new List<MobileEquipment>(equipments.Select(c => new MobileEquipment
                {
                    Id = c.Id,
                    Description = c.Description,
                    SerialNumber = c.SerialNumber,
                    Imei = c.Imei,
                    Address = c.Address
                }))).ToList<MobileEquipment>();
            }
            catch (Exception)
            {
                // Any failure gives an empty list, so callers cannot tell an error from having no
                // equipment.
                return new List<MobileEquipment>();
            }
        }

        public void ReloadList()
        {
            throw new NotImplementedException();
        }

        public void Save(object entity)
        {
            throw new NotImplementedException();
        }

        public void Update(object entity)
        {
            throw new NotImplementedException();
        }
    }
}
