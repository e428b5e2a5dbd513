using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Whether unknown items on imported or typed lines are created on the fly, and the entity
    /// model the new items are built from.
    /// </summary>
    public class ItemAutoCreationSettings
    {
        public bool Active { get; set; }

        public Guid ItemModelGuid { get; set; }
    }
}
