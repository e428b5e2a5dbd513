/*
 * Opens the production-orders-from-NE wizard when the first parameter is a
 * ProductionOrderNEDetailData list and returns its results, and returns null results for any other
 * input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Views.Wizard;

public class ProductionOrders_From_NE_WizardFactory : WizardFactory
{
	public override void ShowManager(out List<object> results, object[] param)
	{
		if (param != null && param.Count() > 0 && param[0] is List<ProductionOrderNEDetailData>)
		{
			results = new ProductionOrders_From_NE_WizardManager((List<ProductionOrderNEDetailData>)param[0]).GetResults();
		}
		else
		{
			results = null;
		}
	}
}
