/*
 * Each GetNew call returns a new CustomerViewModel built with true; unlike most sibling CRM
 * factories, this class carries only the nav-bar attribute.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CRMCustomerViewModelFactory : CrmViewModelFactory
    {
        public override ViewModelBase GetNew()
        {
            return new CustomerViewModel(true);
        }
    }
}
