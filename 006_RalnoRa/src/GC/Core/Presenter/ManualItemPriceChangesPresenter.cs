/*
 * Passes manual item price changes straight to the provider for saving, or for deleting by item
 * key, without catching errors or returning a result.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;


namespace RalnoRa.GC.Core.Presenter
{
	public class ManualItemPriceChangesPresenter
	{
		ManualItemPriceChangesProvider _provider = new ManualItemPriceChangesProvider();


		public void Save(ManualItemPriceChanges micc)
		{
			_provider.Save(micc);
		}

		public void Delete(string itemKeyId)
		{
			_provider.Delete(itemKeyId);
		}
	}
}
