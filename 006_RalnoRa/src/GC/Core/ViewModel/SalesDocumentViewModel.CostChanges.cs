using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using RalnoRa.Business;
using RalnoRa.Business.Document;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Interfaces;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.GC.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel
    {
        /// <summary>
        /// In purchase documents, if option is enabled, shows all items cost changes
        /// </summary>
        partial void ShowItemCostChanges()
        {
            if (!_presenter.SalesManager.IsPurchase)
                return;

            if (!_presenter.CurrentDocument.TypeEntity.ShowCostChanges)
                return;

            List<ItemCostChange> itemCostChanges = new ItemCostChangesProvider().GetItemCostData(new ItemCostChangeCriteria { SelectedDocTypesIds = new List<int> { _presenter.CurrentDocument.Type }, SelectedSeriesIds = new List<int> { _presenter.CurrentDocument.Series }, DocNumberFilterMin = _presenter.CurrentDocument.Number, DocNumberFilterMax = _presenter.CurrentDocument.Number });

            // Nothing is shown when there are no cost changes.
            if (itemCostChanges == null || (itemCostChanges != null && itemCostChanges.Count == 0))
                return;

            ViewFactory viewFactory = ViewFactoryService.GetService(typeof(ItemCostChangesViewModel));

            if (viewFactory == null)
                return;

            // Both number filters equal this document's number, so the popup is limited to this
            // document together with its type and series.
            var popUpSetup = new ItemPriceChangesSetupVars
            {
                SelectedSetupOption = ItemPricesChangesSetupOption.ItemCostData,
                DocNumberFilterMin = _presenter.CurrentDocument.Number,
                DocNumberFilterMax = _presenter.CurrentDocument.Number,
                SelectedDocTypesIds = new List<int> { _presenter.CurrentDocument.Type },
                SelectedSeriesIds = new List<int> { _presenter.CurrentDocument.Series },
            };

            var itemCostChangesViewModel = new ItemCostChangesViewModel(itemCostChanges, popUpSetup);

            // && binds before ||, so a new view opens when both the view model and the user
            // preference allow multiple instances, or when no view with this id exists. Otherwise
            // the existing view is shown.
            if (itemCostChangesViewModel.AllowMultipleInstances &&
                SystemSettings.CurrentUser.Preferences.AllowMultipleViews ||
                !viewFactory.ViewManager.ViewExists(itemCostChangesViewModel.ViewId))
            { viewFactory.CreateOrAppendView(itemCostChangesViewModel).Show(); }
            else
            { viewFactory.ViewManager.ShowView(itemCostChangesViewModel.ViewId, null); }
        }

    }
}
