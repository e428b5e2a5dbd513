using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The address types (table AddressType) an entity address can have, read through the core's
    /// AddressTypeProvider.
    /// </summary>
    public class AddressTypePresenter : PresenterBase<AddressType>
    {
        private AddressTypeProvider _provider = new AddressTypeProvider();

        public override List<AddressType> GetEntityList(bool LoadFullData = false)
        {
            // The provider answers null when the query fails: the list is then empty.
            return (_provider.GetAll() ?? new List<AddressType>()).OrderBy(x => x.Description).ToList();
        }

        public override bool Save(AddressType value, bool isNew)
        {
            return _provider.Save(value, isNew);
        }

        public override bool Delete(AddressType value)
        {
            return _provider.Delete(value);
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((AddressType)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((AddressType)value);
        }
    }
}
