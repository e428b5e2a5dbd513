using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Marks a property that holds the key of an object of another entity type: the type, the
    /// property (path) that holds the key and whether the link is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class EntityTypeAttribute : Attribute, EntityType
    {
        public EntityTypeAttribute(Type entityType, string keyProperty) : this(entityType, keyProperty, false)
        {
        }

        public EntityTypeAttribute(Type entityType, string keyProperty, bool showLink)
        {
            EntityType = entityType;
            KeyProperty = keyProperty;
            ShowLink = showLink;
        }

        public Type EntityType { get; private set; }

        public string KeyProperty { get; private set; }

        public bool ShowLink { get; private set; }

        Type EntityType.Type => EntityType;
    }

    /// <summary>
    /// The linked entity type of an EntityTypeAttribute, as the code that scans a property's
    /// attributes reads it (obj is EntityType, .Type).
    /// </summary>
    public interface EntityType
    {
        Type Type { get; }
    }
}
