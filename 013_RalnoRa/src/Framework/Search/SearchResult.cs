using System;

namespace RalnoRa.Framework.Search
{
    /// <summary>One hit of a search: the index entry that matched and the object it stands for.</summary>
    public class SearchResult
    {
        public EntityIndexData IndexData { get; }

        /// <summary>The entity (or command) found; filled by the engine or the provider.</summary>
        public object Result { get; set; }

        /// <summary>How well it matched (higher is better).</summary>
        public float Score { get; set; }

        /// <summary>Type of the hit: the result's own type, or the indexed entity type while no result is loaded.</summary>
        public Type ResultType => Result?.GetType() ?? IndexData?.EntityType;

        public SearchResult(EntityIndexData indexData)
        {
            IndexData = indexData;
        }

        public override string ToString()
        {
            return Result?.ToString() ?? IndexData?.Id;
        }
    }
}
