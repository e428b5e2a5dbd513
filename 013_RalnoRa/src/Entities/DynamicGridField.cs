using System;
using System.Linq;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A field shown in a configurable grid: a column a user adds, computed by its expression over
    /// the grid's other fields.
    /// </summary>
    public class DynamicGridField
    {
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public string Description { get; set; }

        public string Expression { get; set; }

        /// <summary>The full name of the value's type (kept, as Type is not stored).</summary>
        public string TypeName { get; set; }

        [JsonIgnore]
        public Type Type => TypeName == null ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(TypeName)).FirstOrDefault(t => t != null);
    }
}
