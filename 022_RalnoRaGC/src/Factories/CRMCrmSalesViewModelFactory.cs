/*
 * Each GetNew call returns a new CrmSalesViewModel, built with null as its only constructor
 * argument, so no earlier instance is ever reused.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [GenerateContextMenuFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CRMCrmSalesViewModelFactory : CrmViewModelFactory
    {
        public override ViewModelBase GetNew()
        {
            return new CrmSalesViewModel(null);
        }
    }
}
