/*
 * Applies and manages scheduled item prices, which are stored as ItemTempPrices rows under
 * UpdatePricesTask records. UpdateItemPrice loads the item and may change its tax. It then writes
 * each price line that is not ignored, either onto the item or onto a matching attribute price
 * combination. After a successful save it deletes the temporary row. The delete methods work
 * through the providers and also remove tasks from the application's task manager. Failures are
 * logged and give false or an empty list.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using RalnoRa.Data;

namespace RalnoRa.Presenter
{
    public class ItemPricesSchedulingPresenter
    {
        private ItemTempPricesProvider _pricesProvider;
        private AppTaskProvider<UpdatePricesTask> _taskProvider;
        public ItemPricesSchedulingPresenter()
        {
            this._taskProvider = new AppTaskProvider<UpdatePricesTask>();
            this._pricesProvider = new ItemTempPricesProvider();
        }

        public List<UpdatePricesTask> GetUpdatePriceTasks()
        {
            try
            {
                return _taskProvider.GetAll();
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return new List<UpdatePricesTask>();
            }
        }

        public bool UpdateItemPrice(ItemTempPrices tempPrices)
        {
            bool saved = false;
            try
            {
                TaxCodeProvider _taxCodeProvider = new TaxCodeProvider();
                ItemPresenter itemPresenter = new ItemPresenter();
                // When the item is not found nothing changes: the result is false and the
                // temporary row is kept.
                ItemBE item = itemPresenter.GetItem(tempPrices.ItemKeyId);

                ItemAttributePrices attribPrices = null;

                bool taxChanged = false;



                if (item != null)
                {
                    // If GetItemAttributePrice returns null, attribPrices stays null and the
                    // prices go onto the item itself.
                    if (tempPrices.HasAttributes())
                    {
                        attribPrices = item.AttributeInfo.AttributePriceInfo.GetItemAttributePrice(tempPrices.AttributesInfo.Attributes);
                    }

                    // A NewTax of 0 means no tax change. A non-zero code is applied only when it
                    // has a primary tax in the configured region, and otherwise the old tax stays
                    // without any error.
                    if (tempPrices.NewTax != 0)
                    {
                        if(_taxCodeProvider.GetPrimaryTax(tempPrices.NewTax, RalnoRa.Utils.GlobalVars.GlobalXConfigBE.RegionId) != null)
                        {
                            item.Tax1 = tempPrices.NewTax;
                            taxChanged = true;
                        }
                    }

                    if(attribPrices == null)
                    {

                        // Each IgnorePrice flag skips its whole net/retail pair. Both values are
                        // copied as they are staged and are not recalculated from the tax.
                        if (tempPrices.IgnorePrice1 == false)
                        {
                            item.NetPrice1 = tempPrices.NetPrice1;
                            item.RetailPrice1 = tempPrices.RetailPrice1;
                        }

                        if (tempPrices.IgnorePrice2 == false)
                        {
                            item.NetPrice2 = tempPrices.NetPrice2;
                            item.RetailPrice2 = tempPrices.RetailPrice2;
                        }

                        if (tempPrices.IgnorePrice3 == false)
                        {
                            item.NetPrice3 = tempPrices.NetPrice3;
                            item.RetailPrice3 = tempPrices.RetailPrice3;
                        }

                        if (tempPrices.IgnorePrice4 == false)
                        {
                            item.NetPrice4 = tempPrices.NetPrice4;
                            item.RetailPrice4 = tempPrices.RetailPrice4;
                        }

                        if (tempPrices.IgnorePrice5 == false)
                        {
                            item.NetPrice5 = tempPrices.NetPrice5;
                            item.RetailPrice5 = tempPrices.RetailPrice5;
                        }
                        // One save writes the new tax and the item-level prices together.
                        saved = itemPresenter.Save(item, false);
                    }
                    else 
                    {
                        if (tempPrices.IgnorePrice1 == false)
                        {
                            // Each line that is not ignored gets a new Price object, which
                            // replaces the old one.
                            attribPrices.Price1 = new RalnoRa.Entities.CommonStructures.Price() { NetPrice = tempPrices.NetPrice1, TaxIncludedPrice = tempPrices.RetailPrice1 };
                        }

                        if (tempPrices.IgnorePrice2 == false)
                        {
                            attribPrices.Price2 = new RalnoRa.Entities.CommonStructures.Price() { NetPrice = tempPrices.NetPrice2, TaxIncludedPrice = tempPrices.RetailPrice2 };
                        }

                        if (tempPrices.IgnorePrice3 == false)
                        {
                            attribPrices.Price3 = new RalnoRa.Entities.CommonStructures.Price() { NetPrice = tempPrices.NetPrice3, TaxIncludedPrice = tempPrices.RetailPrice3};
                        }

                        if (tempPrices.IgnorePrice4 == false)
                        {
                            attribPrices.Price4 = new RalnoRa.Entities.CommonStructures.Price() { NetPrice = tempPrices.NetPrice4, TaxIncludedPrice = tempPrices.RetailPrice4 };
                        }

                        if (tempPrices.IgnorePrice5 == false)
                        {
                            attribPrices.Price5 = new RalnoRa.Entities.CommonStructures.Price() { NetPrice = tempPrices.NetPrice5, TaxIncludedPrice = tempPrices.RetailPrice5 };
                        }
                        ItemAttributePricesProvider attribProvider = new ItemAttributePricesProvider();
                        // On the attribute path the item is saved only when its tax changed,
                        // because the prices are written through the attribute provider.
                        if (taxChanged)
                        {
                            saved = itemPresenter.Save(item, false);
                        }
                        // The attribute prices are written only if no tax change was needed or the
                        // tax save succeeded. If the tax save succeeds but UpdateAttributePrices
                        // returns false, the result is false even though the new tax has been
                        // saved.
                        if((!taxChanged || saved) && attribProvider.UpdateAttributePrices(attribPrices))
                        {
                            saved = true;
                            // The item update notice goes out only after the attribute prices are
                            // written.
                            SubscriberManager.Notify(typeof(List<ItemBE>), item, NotifyingAction.Update);
                        }
                        else
                        {
                            saved = false;
                        }
                    }

                    // The temporary row is deleted only after the prices are applied, so a row
                    // that fails to apply stays stored.
                    if (saved)
                    {
                        _pricesProvider.Delete(tempPrices);
                    }
                }
            }
            catch(Exception ex)
            {
                // saved keeps whatever value it had when the exception came. If the exception
                // comes from the delete above, saved is already true and the method returns true.
                Log.Write(ex);
            }

            return saved;
            
        }


        /// <summary>
        /// Removes the task record and its entry in the application task manager, and does not
        /// delete any temporary prices.
        /// </summary>
        public bool DeleteTaskOnly(UpdatePricesTask task)
        {
            try
            {
                _taskProvider.Delete(task);
                // If RemoveTask throws, the method returns false even though the stored task is
                // already deleted.
                MainWindowViewModel.AppTaskManager.RemoveTask(task);
                
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns true as soon as the provider delete returns, and false after a logged failure.
        /// </summary>
        public bool DeleteItemPrice(ItemTempPrices tempPrices)
        {
            bool result = false;
            try
            {
               _pricesProvider.Delete(tempPrices);
                return true;
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
            return result;
        }

        public bool DeleteTaskAndTempPrices(UpdatePricesTask task)
        {
            try
            {
                // One provider call, keyed by the task guid as a string, does the stored deletion,
                // and only after it does the task leave the task manager.
                _pricesProvider.DeleteAllFromTaskJoinTask(task.TaskGuid.ToString());
                MainWindowViewModel.AppTaskManager.RemoveTask(task);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public List<ItemTempPrices> GetItemTempPricesFromTask(string taskGuid)
        {
            try
            {
                // An empty list comes back both for a task with no rows and for a failed read.
                return _pricesProvider.GetAllFromTask(taskGuid);
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return new List<ItemTempPrices>();
            }
        }

        public bool DeleteItemPriceList(List<ItemTempPrices> tempPricesList)
        {
            try
            {
                // The whole list goes to the provider in one call, and any failure gives false.
                _pricesProvider.DeleteItemPricesList(tempPricesList);
                return true;
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
    }
}
