using System;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Factory contract for CRM view models, built either without arguments, from a report guid or
    /// from a report type.
    /// </summary>
    public abstract class CrmViewModelFactory
    {
        public abstract ViewModelBase GetNew();
        public abstract ViewModelBase GetNew(String reportGuid);
        public abstract ViewModelBase GetNew(Type reportType);
    }
}
