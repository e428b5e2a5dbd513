using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Utils;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A report parameter that holds the key of an entity, found through the lookup registered for TEntity in
    /// Services.EntityLookupService (an IEntityLookup&lt;TEntity, TKey&gt;).
    /// </summary>
    public class ReportParameterLookup<TKey, TEntity> : ReportParameter<TKey>
    {
        public ReportParameterLookup()
        {
            ViewType = ParameterViewType.Lookup;
        }

        /// <summary>The description of the entity of the key, as its lookup gives it.</summary>
        public string EntityDescription { get; private set; }

        /// <summary>The entity of the key, when it was found through FindEntity.</summary>
        public TEntity SelectedEntity { get; private set; }

        /// <summary>The entities to choose from, when the report offers only these (else the lookup searches all).</summary>
        public List<TEntity> ValueList { get; set; }

        public override string ValueHolder => string.IsNullOrEmpty(EntityDescription) ? base.ValueHolder : EntityDescription;

        /// <summary>
        /// Lets the user find the entity from searchString (the lookup's search screen over parent) and takes its key;
        /// with notify, SelectionChanged is raised. Returns the entity found, or null.
        /// </summary>
        public object FindEntity(object parent, bool notify, string searchString)
        {
            var lookup = Services.EntityLookupService.GetService(typeof(TEntity)) as IEntityLookup<TEntity, TKey>;
            if (lookup == null)
                return null;
            TKey key;
            string description;
            TEntity entity = ValueList != null
                ? lookup.Find(parent, ValueList, searchString, out key, out description)
                : lookup.Find(parent, searchString, out key, out description);
            if (entity == null)
                return null;
            EntityDescription = description;
            SelectedEntity = entity;
            SetParameterValue(key, true);
            if (notify)
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            return entity;
        }
    }
}
