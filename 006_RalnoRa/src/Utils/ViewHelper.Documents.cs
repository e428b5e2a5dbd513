using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.License;
using RalnoRa.Plugins.Manager;
using RalnoRa.Utils.Exceptions;

namespace RalnoRa.Utils
{
    public partial class ViewHelper
    {
        partial void SetOtherDocumentEntity(object entity, ref ViewModelBase viewModel)
        {
            if (entity is ReceiptDocument && viewModel is ReceiptDocumentViewModel)
            {
                viewModel = new ReceiptDocumentViewModel(((ReceiptDocument)entity).TypeEntity.InvoiceType);
            }
            else if (entity is PointsDiscountDocument && viewModel is PointsDiscountViewModel)
            {
                (viewModel as PointsDiscountViewModel).SetDocument((PointsDiscountDocument)entity);
            }
            else if (entity is ManualCheckingAccount && viewModel is ManualCheckingAccountViewModel)
            {
                (viewModel as ManualCheckingAccountViewModel).SetLinkedDocument((ManualCheckingAccount)entity);
            }

        }
    }
}
