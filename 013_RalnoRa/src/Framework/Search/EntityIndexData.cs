using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Framework.Search
{
    /// <summary>What the search index keeps of one entity: its id, its type and its searchable fields.</summary>
    public class EntityIndexData
    {
        public string Id { get; set; }

        /// <summary>Type of the indexed entity (the provider that turns it back into an entity).</summary>
        public Type EntityType { get; set; }

        public List<IndexField> Fields { get; set; } = new List<IndexField>();

        public EntityIndexData()
        {
        }

        public EntityIndexData(string id)
        {
            Id = id;
        }

        public EntityIndexData(Type entityType, string id)
        {
            EntityType = entityType;
            Id = id;
        }

        /// <summary>The value of a field, or null.</summary>
        public string this[string fieldName]
        {
            get { return Fields?.FirstOrDefault(f => f.Name == fieldName)?.Value; }
        }

        public void Add(string name, string value)
        {
            Fields.Add(new IndexField(name, value));
        }
    }
}
