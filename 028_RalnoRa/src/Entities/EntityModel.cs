/*
 * Carries a named entity definition, with its Guid, CLR type, serialized data and default flag,
 * and offers a shallow copy.
 */
using System;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    public class EntityModel
    {

        public Guid Guid { get; set; }

        public string Name { get; set; }	
		
        public string Description { get; set; }
		
        public Type EntityType { get; set; }

        public string EntityData { get; set; }
		
        public bool IsDefault { get; set; }

        

        /// <summary>
        /// MemberwiseClone copies references, so the copy shares the Type and string instances.
        /// Strings are immutable, so setting a property on one copy never changes the other.
        /// </summary>
        public EntityModel Clone()
        {
            return (EntityModel)MemberwiseClone();
        }
    }
}
