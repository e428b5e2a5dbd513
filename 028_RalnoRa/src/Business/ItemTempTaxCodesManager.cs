/*
 * Applies a tax code to items, either at once or by queuing the change under a task. The overloads
 * that take an int id look the tax code up in GlobalListTaxesCodes. The overload that takes
 * ItemTempTaxCode rows maps them to cached items, and all of these end in the
 * List<ItemBE>/XConfigTaxCodeBE overload. That overload sets all five tax fields, recomputes net
 * or retail prices from the primary tax rate, saves each item in one transaction on a cloned
 * database, and patches the global item list. MaxProgress fires once before the loop,
 * CurrentProgress fires per item, and CompleteProcess fires only after a commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
	public class ItemTempTaxCodesManager
	{
		/// <summary>
		/// Carries a 1-based count of finished items, so the last event equals the count sent with
		/// MaxProgress.
		/// </summary>
		public event EventHandler<IncrementProgressArgs> CurrentProgress;
		public event EventHandler<SetMaxProgressArgs> MaxProgress;
		public event EventHandler<CompleteProcessArgs> CompleteProcess;

		private ItemTempTaxCodesProvider _tempTaxCodesProvider = new ItemTempTaxCodesProvider();
		/// <summary>
		/// The immediate-update overload replaces this field with a provider bound to a cloned
		/// database, so later calls on the same instance use that provider.
		/// </summary>
		private RalnoRa.Data.ItemProvider _itemProvider = new RalnoRa.Data.ItemProvider();

		public class IncrementProgressArgs : EventArgs
		{
			public long Progress { get; set; }
		}

		public class SetMaxProgressArgs : EventArgs
		{
			public long Count { get; set; }
		}

		public class CompleteProcessArgs : EventArgs
		{
			public long ItemsProcessed { get; set; }
		}

		#region Public Methods
		public void UpdateItemsTaxCodes(List<ItemTempTaxCode> list, int taxCodeId, bool isTaxIncluded)
		{
			try
			{
				// FirstOrDefault gives null for an unknown id; the overload it calls then logs and
				// throws "Invalid TaxCode".
				XConfigTaxCodeBE taxCode = GlobalVars.GlobalListTaxesCodes.FirstOrDefault(o => o.Id == taxCodeId);

				this.UpdateItemsTaxCodes(list, taxCode, isTaxIncluded);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void UpdateItemsTaxCodes(List<ItemTempTaxCode> list, XConfigTaxCodeBE taxCode, bool isTaxIncluded)
		{
			List<ItemBE> itemsList = new List<ItemBE>();
			ItemBE item = null;

			// Converting list of ItemTempTaxCode to List of ItemBE to use other method
			for (int x = 0; x < list.Count; x++)
			{
				// Rows whose ItemKeyId has no cached item are skipped, so fewer items than rows
				// may be updated.
				item = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == list[x].ItemKeyId);

				if (item != null)
				{
					itemsList.Add(item.Clone());
				}
			}

			try
			{
				this.UpdateItemsTaxCodes(itemsList, taxCode, isTaxIncluded);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void UpdateItemsTaxCodes(List<ItemBE> list, int taxCodeId, bool isTaxIncluded)
		{
			try
			{
				XConfigTaxCodeBE taxCode = GlobalVars.GlobalListTaxesCodes.FirstOrDefault(o => o.Id == taxCodeId);

				this.UpdateItemsTaxCodes(list, taxCode, isTaxIncluded);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// A null list or a null tax code is logged and thrown before any event fires. An empty
		/// list still raises MaxProgress with 0, commits an empty transaction and raises
		/// CompleteProcess with 0.
		/// </summary>
		public void UpdateItemsTaxCodes(List<ItemBE> list, XConfigTaxCodeBE taxCode, bool isTaxIncluded)
		{
			if (list == null)
			{
				Exception ex = new Exception("UpdateItemsTaxCodes: Invalid List");
				RalnoRa.Utils.Log.Write(ex);
				throw ex;
			}

			if (taxCode == null)
			{
				Exception ex = new Exception("UpdateItemsTaxCodes: Invalid TaxCode");
				RalnoRa.Utils.Log.Write(ex);
				throw ex;
			}

			RalnoRa.Data.TaxCodeProvider provider = new RalnoRa.Data.TaxCodeProvider();
			// The primary tax is looked up by tax code and region. If none is found, only the tax
			// fields are changed and the prices stay as they are.
			XConfigTaxesBE primaryTax = provider.GetPrimaryTax(taxCode.Id, GlobalVars.GlobalXConfigBE.RegionId);

			// This sets the progress bar maximum value. EG: value = 35 => item1/35, item2/35 ...
			SetMaxProgressArgs setMaxProgressArgs = new SetMaxProgressArgs() { Count = list.Count };

			if (this.MaxProgress != null)
			{
				MaxProgress(this, setMaxProgressArgs);
			}

			// This updates the progress bar
			IncrementProgressArgs incrementProgressArgs = new IncrementProgressArgs();

			// This closes the opened windows and do whatever when process is complete
			CompleteProcessArgs completeProcessArgs = new CompleteProcessArgs();

			// The transaction runs on a clone of Db.CurrentDatabase, not on the current database
			// object itself.
			Data.DbUniversal clonedDataBase = Data.Db.CurrentDatabase.Clone();
			try
			{
				_itemProvider = new Data.ItemProvider(clonedDataBase);
				_itemProvider.StartTransaction();
				int itemGloporId = -1;

				for (int x = 0; x < list.Count; x++)
				{
					// Converting alltherest TaxCode fields to same TaxCode provided
					list[x].Tax1 = taxCode.Id;
					list[x].Tax2 = taxCode.Id;
					list[x].Tax3 = taxCode.Id;
					list[x].Tax4 = taxCode.Id;
					list[x].Tax5 = taxCode.Id;

					if (primaryTax != null)
					{
						if (isTaxIncluded)
						{
							// This means that we need to put prices in SUBTAOTAL cells (NetPriceX) cause the ones are set in IVA Cells is TotalTaxIncluded
							list[x].NetPrice1 = Math.Round(list[x].RetailPrice1 / (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
							list[x].NetPrice2 = Math.Round(list[x].RetailPrice2 / (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
							list[x].NetPrice3 = Math.Round(list[x].RetailPrice3 / (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
							list[x].NetPrice4 = Math.Round(list[x].RetailPrice4 / (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
							list[x].NetPrice5 = Math.Round(list[x].RetailPrice5 / (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
						}
						else
						{
							// This means that subtotals are currently set and we need to calculate total totals with tax included
							list[x].RetailPrice1 = Math.Round(list[x].NetPrice1 * (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
							list[x].RetailPrice2 = Math.Round(list[x].NetPrice2 * (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
							list[x].RetailPrice3 = Math.Round(list[x].NetPrice3 * (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
							list[x].RetailPrice4 = Math.Round(list[x].NetPrice4 * (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
							list[x].RetailPrice5 = Math.Round(list[x].NetPrice5 * (1 + (primaryTax.Tax / 100)), GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero);
						}
					}

					// Saving
					_itemProvider.Save(list[x], false);

					// The global list is patched right after each save; after a rollback it is
					// read again from the database below.
					itemGloporId = GlobalVars.GlobalListItemBE.FindIndex(o => o.KeyId == list[x].KeyId);

					// Items missing from the global list are still saved; they just have nothing
					// to patch.
					if (itemGloporId >= 0)
					{
						GlobalVars.GlobalListItemBE[itemGloporId].Tax1 = taxCode.Id;
						GlobalVars.GlobalListItemBE[itemGloporId].NetPrice1 = list[x].NetPrice1;
						GlobalVars.GlobalListItemBE[itemGloporId].RetailPrice1 = list[x].RetailPrice1;
						GlobalVars.GlobalListItemBE[itemGloporId].Tax2 = taxCode.Id;
						GlobalVars.GlobalListItemBE[itemGloporId].NetPrice2 = list[x].NetPrice2;
						GlobalVars.GlobalListItemBE[itemGloporId].RetailPrice2 = list[x].RetailPrice2;
						GlobalVars.GlobalListItemBE[itemGloporId].Tax3 = taxCode.Id;
						GlobalVars.GlobalListItemBE[itemGloporId].NetPrice3 = list[x].NetPrice3;
						GlobalVars.GlobalListItemBE[itemGloporId].RetailPrice3 = list[x].RetailPrice3;
						GlobalVars.GlobalListItemBE[itemGloporId].Tax4 = taxCode.Id;
						GlobalVars.GlobalListItemBE[itemGloporId].NetPrice4 = list[x].NetPrice4;
						GlobalVars.GlobalListItemBE[itemGloporId].RetailPrice4 = list[x].RetailPrice4;
						GlobalVars.GlobalListItemBE[itemGloporId].Tax5 = taxCode.Id;
						GlobalVars.GlobalListItemBE[itemGloporId].NetPrice5 = list[x].NetPrice5;
						GlobalVars.GlobalListItemBE[itemGloporId].RetailPrice5 = list[x].RetailPrice5;
					}

					incrementProgressArgs.Progress = (x + 1);

					if (this.CurrentProgress != null)
					{
						CurrentProgress(this, incrementProgressArgs);
					}
					// The catch block reads this counter to decide whether the global list must be
					// reloaded.
					completeProcessArgs.ItemsProcessed += 1;
				}

				_itemProvider.CommitTransaction();
			}
			catch (Exception)
			{
				_itemProvider.RollbackTransaction();
				// A reload from the database is needed only after at least one loop pass has
				// patched the global list.
				if (completeProcessArgs.ItemsProcessed > 0)
				{
					GlobalVars.LoadListItemBE();
				}
				// On failure CompleteProcess is not raised.
				throw;
			}
			
			if (this.CompleteProcess != null)
			{
				CompleteProcess(this, completeProcessArgs);
			}
		}

		public void ScheduleUpdateItemsTaxCodes(UpdateItemsTaxesTask task, List<ItemBE> list, int taxCodeId, bool isTaxIncluded)
		{
			try
			{
				XConfigTaxCodeBE taxCode = GlobalVars.GlobalListTaxesCodes.FirstOrDefault(o => o.Id == taxCodeId);

				this.ScheduleUpdateItemsTaxCodes(task, list, taxCode, isTaxIncluded);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Throws after logging if the task is null or has an empty guid, or if the list or tax
		/// code is null.
		/// </summary>
		public void ScheduleUpdateItemsTaxCodes(UpdateItemsTaxesTask task, List<ItemBE> list, XConfigTaxCodeBE taxCode, bool isTaxIncluded)
		{
			if (task == null || task.TaskGuid == Guid.Empty)
			{
				Exception ex = new Exception("ScheduleUpdateItemsTaxCodes: Invalid Task");
				RalnoRa.Utils.Log.Write(ex);
				throw ex;
			}

			if (list == null)
			{
				Exception ex = new Exception("ScheduleUpdateItemsTaxCodes: Invalid List");
				RalnoRa.Utils.Log.Write(ex);
				throw ex;
			}

			if (taxCode == null)
			{
				Exception ex = new Exception("ScheduleUpdateItemsTaxCodes: Invalid TaxCode");
				RalnoRa.Utils.Log.Write(ex);
				throw ex;
			}

			// This sets the progress bar maximum value. EG: value = 35 => item1/35, item2/35 ...
			SetMaxProgressArgs setMaxProgressArgs = new SetMaxProgressArgs() { Count = list.Count };

			if (this.MaxProgress != null)
			{
				MaxProgress(this, setMaxProgressArgs);
			}

			// This updates the progress bar
			IncrementProgressArgs incrementProgressArgs = new IncrementProgressArgs();

			// This closes the opened windows and do whatever when process is complete
			CompleteProcessArgs completeProcessArgs = new CompleteProcessArgs();

			RalnoRa.Data.DbUniversal clonedDataBase = Data.Db.CurrentDatabase.Clone();
			RalnoRa.Data.Providers.ItemTempTaxCodesProvider provider = new Data.Providers.ItemTempTaxCodesProvider(clonedDataBase);

			try
			{
				ItemTempTaxCode itemTempTaxCode = null;
				provider.StartTransaction();

				// Writes one temp row per list entry with the task guid, item key, new tax code
				// and tax-included flag; no prices are computed here.
				for (int x = 0; x < list.Count; x++)
				{
					itemTempTaxCode = new ItemTempTaxCode();

					itemTempTaxCode.AppTaskGuid = task.TaskGuid;
					itemTempTaxCode.ItemKeyId = list[x].KeyId;
					itemTempTaxCode.NewTaxCode = taxCode.Id;
					itemTempTaxCode.IsTaxIncluded = isTaxIncluded;

					provider.Save(itemTempTaxCode);

					incrementProgressArgs.Progress = (x + 1);

					if (this.CurrentProgress != null)
					{
						CurrentProgress(this, incrementProgressArgs);
					}
				}

				provider.CommitTransaction();

				// The task is registered only after a commit, so a rollback leaves it out of
				// GlobalListItemTaxesTasks.
				RalnoRa.Utils.GlobalVars.GlobalListItemTaxesTasks.Add(task);

				if (this.CompleteProcess != null)
				{
					// On this path ItemsProcessed is never incremented, so it stays 0.
					CompleteProcess(this, completeProcessArgs);
				}
			}
			catch (Exception ex)
			{
				provider.RollbackTransaction();
				RalnoRa.Utils.Log.Write(ex);
				throw ex;
			}
		}
		#endregion
	}
}
