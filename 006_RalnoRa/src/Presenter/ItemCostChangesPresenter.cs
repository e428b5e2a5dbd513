/*
 * Applies cost-driven price changes to items and manages staged temporary prices and their
 * price-update tasks. UpdateItemPrice loads the item and finds the primary tax rate of its first
 * tax code in the configured region. It then rewrites one of five net/retail price pairs, derives
 * the other half of that pair, and saves the item through ItemPresenter. SaveTempPricesList writes
 * staged prices in batches of 500 inside one transaction on the temp-prices provider, saving a new
 * task first. The reading methods log failures and return empty or zero defaults instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.Presenter
{
    public class ItemCostChangesPresenter
    {
        private TaxCodeProvider _taxCodeProvider;
        private ItemCostChangesProvider _provider;
        private ItemTempPricesProvider _tempPricesProvider;
        private AppTaskProvider<UpdatePricesTask> _taskProvider;

        public ItemCostChangesPresenter()
        {
            this._taxCodeProvider = new TaxCodeProvider();
            this._provider = new ItemCostChangesProvider();
            this._tempPricesProvider = new ItemTempPricesProvider();
            this._taskProvider = new AppTaskProvider<UpdatePricesTask>();
        }

        /// <summary>
        /// Update item pricing
        /// </summary>
        /// <param name="itemCostChange"></param>
        /// <returns></returns>
        public bool UpdateItemPrice(ItemCostChange itemCostChange)
        {
            // Stays false when the item is not found, so a missing item and a failed save give the
            // same result.
            bool saved = false;
            ItemPresenter itemPresenter = new ItemPresenter();
            ItemBE item = itemPresenter.GetItem(itemCostChange.ItemKeyId);
            if (item != null)
            {
                decimal taxValue = 0;
                // taxValue stays 0 when no primary tax exists for the item's Tax1 code in the
                // configured region.
                XConfigTaxesBE configTaxAux = GetTax(item.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                if (configTaxAux != null)
                {
                    taxValue = configTaxAux.Tax;
                }
                
                // PriceLine picks which of the five pairs changes. Any other value changes no
                // price, but the item is still saved and the current values below still move
                // forward.
                switch (itemCostChange.PriceLine)
                {
                    case 1:
                        if (itemCostChange.SalePriceTaxOption == 1)
                        {
                            item.NetPrice1 = itemCostChange.NewValue;
                            item.RetailPrice1 = Calculate.CalculateTaxIncludedPrice(item.NetPrice1, taxValue);
                        }
                        else
                        {
                            item.RetailPrice1 = itemCostChange.NewValue;
                            item.NetPrice1 = Calculate.CalculateNetPrice(item.RetailPrice1, taxValue);
                        }
                        break;
                    case 2:
                        if (itemCostChange.SalePriceTaxOption == 1)
                        {
                            item.NetPrice2 = itemCostChange.NewValue;
                            item.RetailPrice2 = Calculate.CalculateTaxIncludedPrice(item.NetPrice2, taxValue);
                        }
                        else
                        {
                            item.RetailPrice2 = itemCostChange.NewValue;
                            item.NetPrice2 = Calculate.CalculateNetPrice(item.RetailPrice2, taxValue);
                        }
                        break;
                    case 3:
                        if (itemCostChange.SalePriceTaxOption == 1)
                        {
                            item.NetPrice3 = itemCostChange.NewValue;
                            item.RetailPrice3 = Calculate.CalculateTaxIncludedPrice(item.NetPrice3, taxValue);
                        }
                        else
                        {
                            item.RetailPrice3 = itemCostChange.NewValue;
                            item.NetPrice3 = Calculate.CalculateNetPrice(item.RetailPrice3, taxValue);
                        }
                        break;
                    case 4:
                        if (itemCostChange.SalePriceTaxOption == 1)
                        {
                            item.NetPrice4 = itemCostChange.NewValue;
                            item.RetailPrice4 = Calculate.CalculateTaxIncludedPrice(item.NetPrice4, taxValue);
                        }
                        else
                        {
                            item.RetailPrice4 = itemCostChange.NewValue;
                            item.NetPrice4 = Calculate.CalculateNetPrice(item.RetailPrice4, taxValue);
                        }
                        break;
                    case 5:
                        if (itemCostChange.SalePriceTaxOption == 1)
                        {
                            item.NetPrice5 = itemCostChange.NewValue;
                            item.RetailPrice5 = Calculate.CalculateTaxIncludedPrice(item.NetPrice5, taxValue);
                        }
                        else
                        {
                            item.RetailPrice5 = itemCostChange.NewValue;
                            item.NetPrice5 = Calculate.CalculateNetPrice(item.RetailPrice5, taxValue);
                        }
                        break;
                    default:
                        break;
                }

                // This is an assignment, not a comparison: saved takes the Save result. Only on
                // success does the change record take the new value and percentage as its current
                // ones, so a failed save leaves it showing the old state.
                if (saved = itemPresenter.Save(item, false))
                {
                    itemCostChange.CurrentValue = itemCostChange.NewValue;
                    itemCostChange.CurrentValuePercentage = itemCostChange.NewValuePercentage;
                }
            }

            return saved;
        }

        public XConfigTaxesBE GetTax(int taxCodeId, int regionId)
        {
            return _taxCodeProvider.GetPrimaryTax(taxCodeId, regionId);
        }

        /// <summary>
        /// Any provider exception is logged and becomes false.
        /// </summary>
        public bool SaveTempItemPrices(ItemTempPrices tempPrices)
        {
            try
            {
                _tempPricesProvider.Save(tempPrices);
                return true;
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public void SaveTempPricesList(List<ItemTempPrices> tempPrices,UpdatePricesTask selectedAppTask ,BackgroundWorker bw)
        {
            try
            {
                // The transaction is opened before the task save and the batch writes, and it is
                // committed only after every batch is written.
                _tempPricesProvider.StartTransaction();        
                // Only a task that is not stored yet is saved, so an existing task is reused as it
                // is.
                if(selectedAppTask.IsNew)
                {
                    _taskProvider.Save(selectedAppTask, true);
                }

                int count = tempPrices.Count;
                // Writes in slices of 500. For example, 1200 rows give GetRange(0,500),
                // GetRange(500,500) and GetRange(1000,200), and report progress 0, 500 and 1000,
                // the start index of each batch after it is written. An empty list writes nothing
                // and commits straight away.
                int batchSize = 500;
                int i = 0;
                while (i < count)
                {
                    List<ItemTempPrices> batch = tempPrices.GetRange(i, Math.Min(batchSize, count - i));
                    this._tempPricesProvider.SaveList(batch);
                    // BackgroundWorker.ReportProgress throws InvalidOperationException when
                    // WorkerReportsProgress is false, and that ends in the rollback below.
                    bw.ReportProgress(i);
                    i += batchSize;  
                }

                _tempPricesProvider.CommitTransaction();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Any failure, from the task save, a batch or progress reporting, is logged and
                // rolled back, and then the exception goes on to the caller.
                _tempPricesProvider.RollbackTransaction();
                throw ex;
            }
        }

        public HashSet<string> GetTempPricesKeys()
        {
            HashSet<string> tempPricesKeys = new HashSet<string>();
            try
            {
                // On failure the empty set created above is returned, which looks the same to
                // callers as having no staged prices.
                tempPricesKeys = _tempPricesProvider.GetAllItemKeyId();
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
            

            return tempPricesKeys;
        }

        public Dictionary<string,string> LoadItemPricesScheduleData()
        {
            try
            {
                return _tempPricesProvider.GetScheduleTasks();
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                // A failed load gives an empty dictionary, the same as having no scheduled tasks.
                return new Dictionary<string, string> {};
            }
        }


        public List<UpdatePricesTask> GetUpdatePriceTasks()
        {
            try
            {
                // Reads the same task records as
                // ItemPricesSchedulingPresenter.GetUpdatePriceTasks, and an empty list is returned
                // on failure.
                return _taskProvider.GetAll();
               
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<UpdatePricesTask>();
            }
        }

        public List<ItemCostChange> GetItemCostData(ItemCostChangeCriteria criteria)
        {
            try
            {
                // The criteria go unchanged to the provider, and an empty list on failure cannot
                // be told apart from having no matches.
                return _provider.GetItemCostData(criteria);
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return new List<ItemCostChange>();
            }
        }

        /// <summary>
        /// Reads cost changes taken from purchase data for the same criteria, with the same empty
        /// fallback.
        /// </summary>
        public List<ItemCostChange> GetItemCostFromPurchase(ItemCostChangeCriteria criteria)
        {
            try
            {
                return _provider.GetItemCostFromPurchase(criteria);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemCostChange>();
            }
        }

        /// <summary>
        /// attributeCode defaults to an empty string, which is passed to the provider as it is.
        /// </summary>
        public decimal[] GetCostPrices(string itemKeyId, string attributeCode = "")
        {
            try
            {
                return _provider.GetCostPrices(itemKeyId, attributeCode);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The fallback always has exactly three zero entries.
                return new decimal[] {0.0m, 0.0m, 0.0m};
            }

        }

        /// <summary>
        /// Returns true unless the provider throws, and the exception is logged.
        /// </summary>
        public bool DeleteFromDetail(string detailGuid)
        {
            try
            {
                _provider.DeleteFromDetail(detailGuid);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }

        }
        
    }
}
