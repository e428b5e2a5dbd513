using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    public partial class SalesDocumentViewModel
    {
        partial void IssueReceiptPOS(CommandParameter obj)
        {
            var viewFactory = Services.ViewFactoryService.GetService(typeof(ReceiptDocumentViewModel));
            if (viewFactory != null)
            {
                var viewModel = (ViewModelBase)Activator.CreateInstance(typeof(ReceiptDocumentViewModel));
                // An account of "0" opens an empty receipt. Otherwise the receipt is pre-filled
                // with "RE", the document's entity and its identifier.
                if (!AccountId.Equals("0"))
                {
                    viewModel = (ViewModelBase)Activator.CreateInstance(typeof(ReceiptDocumentViewModel), "RE", _presenter.CurrentDocument.Entity, new List<DocumentIdentifier> { _presenter.CurrentDocument.GetIdentifier() });
                }
                else
                {
                    viewModel = (ViewModelBase)Activator.CreateInstance(typeof(ReceiptDocumentViewModel));
                }
                // A new view opens when both the view model and the user preference allow several
                // instances, or when no view with this ViewId exists. Otherwise the existing view
                // is shown.
                if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !viewFactory.ViewManager.ViewExists(viewModel.ViewId))
                {
                    viewFactory.CreateOrAppendView(viewModel).Show();
                }
                else
                {
                    viewFactory.ViewManager.ShowView(viewModel.ViewId, null);
                }
            }
        }

    }
}
