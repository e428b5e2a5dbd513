/*
 * Writes item price changes in slices of 500 inside one transaction, and turns database search
 * results into cached item objects. UpdateItemsPrices sends each slice to the item provider, can
 * also delete the temp price rows for the same item keys, and reports progress to a
 * BackgroundWorker. Any failure rolls back every slice, logs the error and rethrows it.
 * GetItemsFromCriteria gets matching key ids from the database and returns the matching entries
 * from the global item dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
	public class ItemManager
	{
		private RalnoRa.Data.ItemProvider _itemProvider = new RalnoRa.Data.ItemProvider();
		private ItemTempPricesProvider _tempPricesProvider = new ItemTempPricesProvider();

		public void UpdateItemsPrices(List<ItemBE> itemList, BackgroundWorker bw, bool delete = false, bool reportPercent = false)
		{
			try
			{
				_itemProvider.StartTransaction();
				int count = itemList.Count;
				int limit = 500;
				for (int i = 0; i < count; i += limit)
				{
					// Math.Min makes the last slice shorter: for 1234 items the slices start at i
					// = 0, 500 and 1000 and hold 500, 500 and 234 items.
					List<ItemBE> items = itemList.GetRange(i, Math.Min(limit, count - i));
					_itemProvider.UpdateItemsPrices(items);
					if (delete)
					{
						_tempPricesProvider.DeleteByItems(items.Select(x => x.KeyId).ToList());
					}
					if (reportPercent)
					{
						// The value comes from the slice's start index, cast to decimal so the
						// division is not integer division: for 1234 items the reports are 0, 40
						// and 81.
						int percentage = (int)(((decimal)i / (decimal)count) * 100);
						bw.ReportProgress(percentage);
					}
					else
					{
						// Without reportPercent the raw start index of the slice is reported
						// instead.
						bw.ReportProgress(i);
					}
				}
				_itemProvider.CommitTransaction();
			}
			catch (Exception ex)
			{
				// One transaction spans all slices and deletes, so the rollback undoes every slice
				// written so far.
				_itemProvider.RollbackTransaction();
				RalnoRa.Utils.Log.Write(ex);
				throw ex;
			}
		}

		public List<ItemBE> GetItemsFromCriteria(ItemSelectionCriteria itemSelectionCriteria)
		{
			try
			{
				List<ItemBE> resultList = new List<ItemBE>();
				List<string> foundKeyIds = _itemProvider.GetKeyIdsFromCriteria(itemSelectionCriteria);

				foreach (string keyId in foundKeyIds)
				{
					// Key ids that have no entry in the global dictionary are skipped, so the
					// result can hold fewer items than the search found.
					if (GlobalVars.GlobalDictionaryItems.ContainsKey(keyId))
					{
						resultList.Add(GlobalVars.GlobalDictionaryItems[keyId]);
					}
				}

				return resultList;
			}
			catch (Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);
				throw ex;
			}
		}
	}
}
