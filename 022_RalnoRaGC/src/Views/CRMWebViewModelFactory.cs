/*
 * Makes CRMWebViewModel instances for the CRM view machinery; the report-based overloads return
 * null.
 */
using System;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    public class CRMWebViewModelFactory : CrmViewModelFactory
    {
        public override ViewModelBase GetNew()
        {
            return new CRMWebViewModel();
        }

        /// <summary>
        /// The guid- and type-based overloads return null whatever the argument.
        /// </summary>
        public override ViewModelBase GetNew(string reportGuid)
        {
            return null;
        }

        public override ViewModelBase GetNew(Type reportType)
        {
            return null;
        }
    }
}
