/*
 * Vehicle lookup service that ExportManagerEntryPoint registers for the Vehicle entity.
 * VehicleProvider builds Vehicle objects from XDfree01 extra-table records and finds a record's
 * key by license plate through a direct query. VehicleLookup uses it to resolve a search string or
 * a key to a vehicle, reporting the license plate as the key and Data.Name as the description. The
 * save, delete and untyped GetAll members throw NotImplementedException, so only the lookup and
 * read paths work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Utils;

namespace RalnoRa.GC.Auto
{
    public class VehicleLookup : PresenterBase<Vehicle>, IEntityLookup<Vehicle, string>
    {
        private VehicleProvider provider = new VehicleProvider();

        public override bool Delete(Vehicle value)
        {
            throw new NotImplementedException();
        }

        public override bool Delete(object value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads every vehicle through the provider on each call, then searches that list. Both out
        /// values are null when nothing matches, and the description stays null when the vehicle
        /// has no Data.
        /// </summary>
        public Vehicle Find(string searchString, out string EntityKeyId, out string description)
        {
            EntityKeyId = null;
            description = null;
            List<Vehicle> list = provider.GetAll();
            Vehicle t = Search.FindEntity<Vehicle>(list, null, searchString);
            if (t != null)
            {
                EntityKeyId = t.LicensePlate;
                if (t.Data != null)
                    description = t.Data.Name;
            }
            return t;
        }

        /// <summary>
        /// The parent argument is ignored, and the search is the same as in the two-argument
        /// overload.
        /// </summary>
        public Vehicle Find(object parent, string searchString, out string EntityKeyId, out string description)
        {
            return Find(searchString, out EntityKeyId, out description);
        }

        /// <summary>
        /// Searches the list supplied by the caller instead of loading all vehicles, which avoids a
        /// full reload for each search.
        /// </summary>
        public Vehicle Find(object parent, List<Vehicle> list, string searchString, out string EntityKeyId, out string description)
        {
            EntityKeyId = null;
            description = null;
            Vehicle t = Search.FindEntity<Vehicle>(list, null, searchString);
            if (t != null)
            {
                EntityKeyId = t.LicensePlate;
                if (t.Data != null)
                    description = t.Data.Name;
            }
            return t;
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns an empty string when no vehicle matches the plate or the vehicle has no Data.
        /// EntityKeyId is passed by ref but is never changed here.
        /// </summary>
        public string GetDescription(ref string EntityKeyId, out Entities.Vehicle Entity)
        {
            string d = string.Empty;
            Entity = provider.Get(EntityKeyId);
            if (Entity != null)
                if (Entity.Data != null)
                    d = Entity.Data.Name;
            return d;
        }

        public override List<Vehicle> GetEntityList(bool LoadFullData = false)
        {
            return provider.GetAll();
        }

        /// <summary>
        /// A null vehicle yields null for both the key and the description.
        /// </summary>
        public void GetKeyAndDescription(Vehicle value, out string keyId, out string Description)
        {
            keyId = null;
            Description = null;
            if (value != null)
            {
                keyId = value.LicensePlate;
                if (value.Data != null)
                    Description = value.Data.Name;
            }
        }

        public override bool Save(Vehicle value, bool isNew)
        {
            throw new NotImplementedException();
        }

        public override bool Save(object value, bool isNew)
        {
            throw new NotImplementedException();
        }
    }

    internal class VehicleProvider
    {
        /// <summary>
        /// All reads go through the XDfree01 extra table, which is the same table whose kms column
        /// DocumentExtension updates.
        /// </summary>
        private XDfreeProvider provider = new XDfreeProvider("XDfree01");

        public List<Vehicle> GetAll()
        {
            List<Vehicle> vehicles = new List<Vehicle>();
            var list = provider.GetAll(true);
            foreach (var item in list)
            {
                // Each record returned by the provider is cast to XDfree01. A record of any other
                // type makes the cast throw.
                vehicles.Add(new Vehicle((XDfree01)item));
            }
            return vehicles;
        }

        /// <summary>
        /// Resolves the plate to an XDfree01 key with a direct query on the matricula column, then
        /// loads that record. Returns null when the query yields no id or only whitespace.
        /// </summary>
        public Vehicle Get(string licensePlate)
        {
            Vehicle v = null;
            var xdFreeId = (string)RalnoRa.Data.Db.CurrentDatabase.ExecuteScalarCommand("select XDfree01_KeyId from baseinfo_xdfree01_extrafields where matricula = @p_matricula;",
                           RalnoRa.Data.Db.CurrentDatabase.CreateParameter("@p_matricula", licensePlate));
            if (!string.IsNullOrWhiteSpace(xdFreeId))
            {
                var xf = (XDfree01)provider.Select(xdFreeId);
                v = new Vehicle(xf);
            }
            return v;
        }
    }
}
