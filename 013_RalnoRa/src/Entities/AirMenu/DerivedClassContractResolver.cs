using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RalnoRa.Entities.AirMenu
{
    /// <summary>
    /// Serializes only the properties a derived class adds to the given base class (e.g. the
    /// parameters of a payment method).
    /// </summary>
    public class DerivedClassContractResolver : DefaultContractResolver
    {
        private readonly Type _baseType;

        public DerivedClassContractResolver(Type baseType)
        {
            _baseType = baseType;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization)
                .Where(x => x.DeclaringType != _baseType && !x.DeclaringType.IsAssignableFrom(_baseType))
                .ToList();
        }
    }
}
