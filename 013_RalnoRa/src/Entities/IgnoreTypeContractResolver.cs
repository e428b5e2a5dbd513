using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Leaves chosen properties out of the JSON of a type: by name, or all those of a given
    /// property type.
    /// </summary>
    public class IgnoreTypeContractResolver : DefaultContractResolver
    {
        private readonly Dictionary<Type, HashSet<string>> _ignoredNames = new Dictionary<Type, HashSet<string>>();
        private readonly Dictionary<Type, HashSet<Type>> _ignoredTypes = new Dictionary<Type, HashSet<Type>>();

        public void Ignore(Type type, string propertyName)
        {
            if (!_ignoredNames.ContainsKey(type)) {
                _ignoredNames[type] = new HashSet<string>();
            }
            _ignoredNames[type].Add(propertyName);
        }

        public void Ignore(Type type, Type propertyType)
        {
            if (!_ignoredTypes.ContainsKey(type)) {
                _ignoredTypes[type] = new HashSet<Type>();
            }
            _ignoredTypes[type].Add(propertyType);
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (IsIgnored(property)) {
                property.ShouldSerialize = _ => false;
                property.Ignored = true;
            }
            return property;
        }

        private bool IsIgnored(JsonProperty property)
        {
            // A rule set on a base type also applies to the types derived from it.
            return _ignoredNames.Any(x => x.Key.IsAssignableFrom(property.DeclaringType) && x.Value.Contains(property.PropertyName))
                || _ignoredTypes.Any(x => x.Key.IsAssignableFrom(property.DeclaringType) && x.Value.Contains(property.PropertyType));
        }
    }
}
