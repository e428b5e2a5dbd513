/*
 * Attribute carrying a target Type, two flags and a DataOperations value, all fixed by the
 * constructor and read through get-only properties; omitted arguments leave both flags false and
 * Operations at default(DataOperations).
 */
using System;
using RalnoRa.Framework;

namespace RalnoRa.CloudSync
{
    public class CloudSyncConfigMappingAttribute : Attribute
    {
        public CloudSyncConfigMappingAttribute(Type type, bool isDocumentEntity = false, bool isAccumulated = false, DataOperations dataOperations = default(DataOperations))
        {
            Type = type;
            IsDocumentEntity = isDocumentEntity;
            IsAccumulated = isAccumulated;
            Operations = dataOperations;
        }

        public Type Type { get; }
        public bool IsDocumentEntity { get; }
        public bool IsAccumulated { get; }
        public DataOperations Operations { get; }
    }
}
