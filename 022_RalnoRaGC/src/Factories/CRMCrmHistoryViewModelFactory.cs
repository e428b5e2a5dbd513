/*
 * Each GetNew call returns a new CrmHistoryViewModel from its parameterless constructor, so
 * callers always get a separate instance with its own state.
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
    public class CRMCrmHistoryViewModelFactory : CrmViewModelFactory
    {
        public override ViewModelBase GetNew()
        {
            return new CrmHistoryViewModel(); 
        }
    }
}
