/*
 * Opens a ProductionOrdersDetails_To_NEF_WizardManager for a list of ProductionOrderDetailData and
 * returns what its GetResults gives.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views.Wizard
{
    public class ProductionOrdersDetails_To_NEF_WizardFactory : WizardFactory
    {
        public override void ShowManager(out List<object> results, object[] param)
        {
            // Any other first parameter, or null or empty parameters, gives null results.
            if (param != null && param.Count() > 0 && param[0] is List<ProductionOrderDetailData>)
                results = new ProductionOrdersDetails_To_NEF_WizardManager(param[0] as List<ProductionOrderDetailData>).GetResults();
            else
                results = null;
        }
    }
}
