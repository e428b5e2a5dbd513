/*
 * Each GetNew call returns a new EntityAddressViewModel, built with null and true as its two
 * constructor arguments, so no earlier instance is ever reused.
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
    public class CRMEntityAddressFactory : CrmViewModelFactory
    {
        public override ViewModelBase GetNew()
        {
            return new EntityAddressViewModel(null, true);
        }
    }
}
