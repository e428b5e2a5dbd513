/*
 * Keeps marked properties out of JSON. SensitiveFieldAttribute is an empty marker for properties.
 * The resolver lets Json.NET build each type's property list as usual, then gives every property
 * backed by a public property carrying T a ShouldSerialize that returns false, so that property is
 * left out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RalnoRa.Entities {

    [AttributeUsage(AttributeTargets.Property)]
    public class SensitiveFieldAttribute : Attribute {
    }

    public class SkipAttributedFieldsContractResolver<T> : DefaultContractResolver where T : Attribute {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
            var props = base.CreateProperties(type, memberSerialization);
            foreach (var prop in props) {
                var propertyInfo = type.GetProperty(prop.UnderlyingName);
                if (propertyInfo != null && Attribute.IsDefined(propertyInfo, typeof(T))) {
                    prop.ShouldSerialize = obj => false;
                }
            }
            return props;
        }
    }
}
