using System;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Factory contract for CRM view models, built either without arguments, from a report guid or
    /// from a report type; a factory whose view model takes neither builds its plain one.
    /// </summary>
    public abstract class CrmViewModelFactory
    {
        public abstract ViewModelBase GetNew();
        public virtual ViewModelBase GetNew(String reportGuid) { return GetNew(); }
        public virtual ViewModelBase GetNew(Type reportType) { return GetNew(); }
    }
}
