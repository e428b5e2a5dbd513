using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Names the synchronizer (an in-memory operation provider) that applies changes of this
    /// entity type received from other terminals.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class DataSyncProviderAttribute : Attribute
    {
        public DataSyncProviderAttribute(Type providerType)
        {
            ProviderType = providerType;
        }

        public Type ProviderType { get; }
    }
}
