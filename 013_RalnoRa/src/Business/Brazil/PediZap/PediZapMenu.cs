/*
 * Synchronises a list of local items with the PediZap platform's categories and products as one
 * cancellable background process. Upload registers the process and passes it a (config, api,
 * items) tuple. UploadMenu groups the items by item group and matches remote categories and
 * products by key. It then updates or inserts each group and the items in it, and deletes whatever
 * was left unmatched. The matched-remote dictionaries are shared state across these steps: each
 * entry that is sent successfully is removed from them, so whatever remains is deleted in cleanup.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;

namespace RalnoRa.Business.Brazil.PediZap
{
    public static class PediZapMenu
    {
        private const string _dummy = "dummy";
        /// <summary>
        /// Created once per application run, so every call to Upload uses the same process id.
        /// </summary>
        private static readonly Guid _uploadProcessId = Guid.NewGuid();
        public static Guid UploadProcessId { get { return _uploadProcessId; } }


        #region Upload

        internal static void Upload(PediZapConfig config, PediZapAPI api, List<ItemBE> items)
        {
            // While a previous run is still registered, this call does nothing; the completion
            // handler removes the process, which allows the next call to start.
            if (BackgroundProcessManager.Exists(_uploadProcessId))
            {
                return;
            }

            var process = new BackgroundProcess(_uploadProcessId)
            {
                Name = "Cadastrar Produtos",
                Description = "Atualização das categorias e artigos na plataforma PediZap",
                MaxProgress = 1,
                AllowCancelation = true,
                AllowLog = true
            };

            process.DoWork = UploadMenu;
            process.RunWorkerCompleted = (sender, e) => {
                if (sender is BackgroundProcess p)
                {
                    // Every detail log message is written one per line to a file whose name
                    // carries the run's start time, such as
                    // pedizap_update_2024-01-31_14-05-00.log.
                    Log.WriteToFile("\n" + string.Join("\n", p.DetailLogList.Select(x => x.Message)), Constant.PathLog + $"pedizap_update_{p.StartDateTime.ToString("yyyy-MM-dd_HH-mm-ss")}.log");
                }

                BackgroundProcessManager.Remove(BackgroundProcessManager.GetProcessItem(_uploadProcessId));
                MessageDispatcher.Notify("Cadastrar Produtos", $"Processo de cadastrar produtos {(e.Cancelled ? "cancelado" : "terminado")}.", MessageImage.Information, NotificationTarget.Terminal);
            };

            BackgroundProcessManager.Register(process);
            // This tuple must match the ValueTuple pattern in UploadMenu exactly; otherwise the
            // worker returns without doing any work.
            process.Start((config, api, items), false);
        }
        private static void UploadMenu(object sender, ProcessEventArgs e)
        {
            var process = sender as BackgroundProcess;
            if (process == null)
            {
                return;
            }

            // A missing or differently typed argument ends the run silently; the completion
            // handler still fires and reports it as finished.
            if (!(e.Argument is ValueTuple<PediZapConfig, PediZapAPI, List<ItemBE>> data))
            {
                return;
            }

            (PediZapConfig config, PediZapAPI api, List<ItemBE> itemsList) = data;
            if (!(itemsList?.Count > 0))
            {
                return;
            }

            // Categories must be sent before products, because each product needs the Id of the
            // category returned by the send step.
            UploadMenu_GetXdInfo(e, itemsList, out Dictionary<string, ItemBE> items, out Dictionary<string, PediZapPizzaConfig> pizzas, out Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies);

            if (e.CancellationPending)
            {
                return;
            }

            // If GetCategories returns null, both outputs stay empty, so every group is inserted
            // as a new category and no remote category is deleted.
            UploadMenu_ValidateCategories(process, e, itemsFamilies, api.GetCategories(), api.DeleteCategory, out Dictionary<string, PediZapCategory> pedizapCategories, out List<PediZapCategory> categoriesToRemove);

            if (e.CancellationPending)
            {
                return;
            }

            UploadMenu_ValidateProducts(process, e, items, pizzas, api.GetProducts(), out Dictionary<string, PediZapProduct> pedizapProducts, out List<PediZapProduct> productsToRemove);
           
            if (e.CancellationPending)
            {
                return;
            }

            int categoriesInserted = 0, categoriesUpdated = 0, categoriesDeleted = 0, categoriesImageUploaded = 0;
            int productsInserted = 0, productsUpdated = 0, productsDeleted = 0, productsImageUploaded = 0;
            // A new placeholder category is inserted on every run; it hosts the placeholder
            // products used to obtain category image paths.
            var dummyCategory = new PediZapDummyCategory(api.InsertCategory(new PediZapDummyCategory()));
            foreach (var itemsFamily in itemsFamilies)
            {
                if (e.CancellationPending)
                {
                    return;
                }

                UploadMenu_SendCategory(itemsFamily.Value.Item1, dummyCategory, pedizapCategories, api.InsertProduct, api.InsertCategory, api.UpdateCategory, 
                                        ref categoriesInserted, ref categoriesUpdated, ref categoriesImageUploaded, out var category);
                
                if (e.CancellationPending)
                {
                    return;
                }
                
                // A null category means the insert failed, so the group's items are skipped; their
                // matched remote products stay in pedizapProducts and are deleted during cleanup.
                if (category != null)
                {
                    foreach (var keyId in itemsFamily.Value.Item2)
                    {
                        if (e.CancellationPending)
                        {
                            return;
                        }
                        UploadMenu_SendProduct(config, category.Id, keyId, items, pizzas, pedizapProducts,
                                               api.InsertProduct, api.UpdateProduct, 
                                               ref productsInserted, ref productsUpdated, ref productsImageUploaded);
                    }
                }
            }

            // Cleanup is reached only when no cancellation was seen in the steps above.
            UploadMenu_CleanCategoriesAndProducts(e, api, pedizapCategories, pedizapProducts, categoriesToRemove, productsToRemove, ref categoriesDeleted, ref productsDeleted);
            UploadMenu_LogSummary(process, categoriesInserted, categoriesUpdated, categoriesDeleted, categoriesImageUploaded, productsInserted, productsUpdated, productsDeleted, productsImageUploaded);
        }
        /// <summary>
        /// Builds three lookups from the input: regular items by KeyId, pizzas by their config's
        /// ItemKeyId, and groups by Id string, each with its item keys in input order. A repeated
        /// KeyId is only checked against regular items, so the first one wins. An item whose
        /// GroupId has no match in GlobalListItemGroups is dropped, so it is not uploaded, and any
        /// remote product with its key is later treated as unmatched.
        /// </summary>
        private static void UploadMenu_GetXdInfo(ProcessEventArgs e, List<ItemBE> itemsList, out Dictionary<string, ItemBE> items, out Dictionary<string, PediZapPizzaConfig> pizzas, out Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies)
        {
            items = new Dictionary<string, ItemBE>();
            pizzas = new Dictionary<string, PediZapPizzaConfig>();
            itemsFamilies = new Dictionary<string, Tuple<ItemGroupBE, List<string>>>();
            foreach (var item in itemsList)
            {
                if (e.CancellationPending)
                {
                    return;
                }
                if (!items.ContainsKey(item.KeyId))
                {
                    var group = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == item.GroupId);
                    if (group != null)
                    {
                        string groupIdStr = group.Id.ToString();
                        if (!itemsFamilies.ContainsKey(groupIdStr))
                        {
                            itemsFamilies.Add(groupIdStr, new Tuple<ItemGroupBE, List<string>>(group, new List<string>()));
                        }

                        // Pizzas are kept out of items, so validation and SendProduct can tell
                        // them apart from regular items by which dictionary holds the key.
                        if (item.ItemType == (int)ItemType.Pizza)
                        {
                            var pizza = new PediZapPizzaConfig(item);
                            string key = pizza.Config.ItemKeyId;
                            pizzas[key] = pizza;              
                            itemsFamilies[groupIdStr].Item2.Add(pizzas[key].Config.ItemKeyId);
                        }
                        else
                        {
                            items.Add(item.KeyId, item);                    
                            itemsFamilies[groupIdStr].Item2.Add(item.KeyId);
                        }
                    }
                }
            }
            pizzas = pizzas.ToDictionary(x => x.Value.Config.ItemKeyId, y => y.Value);
        }
        /// <summary>
        /// Sorts remote categories into kept and to-remove by KeyId. A null or blank key, or a key
        /// with no matching group, queues the category for removal. Example: with groups "3" and
        /// "5" and remote keys "5", "9" and "5", the first "5" is displaced by the second and
        /// queued, "9" is queued, and pedizapCategories holds only the second "5".
        /// </summary>
        private static void UploadMenu_ValidateCategories(BackgroundProcess process, ProcessEventArgs e, Dictionary<string, Tuple<ItemGroupBE, List<string>>> itemsFamilies, IList<PediZapCategory> categories, Func<PediZapCategory, bool> delete, out Dictionary<string, PediZapCategory> pedizapCategories, out List<PediZapCategory> categoriesToRemove)
        {
            pedizapCategories = new Dictionary<string, PediZapCategory>();
            categoriesToRemove = new List<PediZapCategory>();

            if (categories == null)
            {
                process.AddLog("Fail to obtain categories");
                return;
            }

            foreach (var cat in categories)
            {
                if (e.CancellationPending)
                {
                    return;
                }
                // KeyId is converted with ToString, so keys are compared as the same string form
                // as family.Id.ToString().
                string keyId = cat.KeyId?.ToString();
                if (string.IsNullOrWhiteSpace(keyId))
                {
                    categoriesToRemove.Add(cat);
                }
                else if (_dummy.Equals(keyId))
                {
                    // Leftover placeholder categories are deleted at once instead of being queued,
                    // so they are not counted in the summary.
                    delete(cat);
                }
                else if (itemsFamilies.ContainsKey(keyId))
                {
                    if (pedizapCategories.ContainsKey(keyId))
                    {
                        categoriesToRemove.Add(pedizapCategories[keyId]);
                    }

                    pedizapCategories[keyId] = cat;
                }
                else
                {
                    categoriesToRemove.Add(cat);
                }
            }
        }
        /// <summary>
        /// Follows the same rules as category validation, keyed on the product's KeyId.
        /// </summary>
        private static void UploadMenu_ValidateProducts(BackgroundProcess process, ProcessEventArgs e, Dictionary<string, ItemBE> items, Dictionary<string, PediZapPizzaConfig> pizzas, IList<PediZapProduct> products, out Dictionary<string, PediZapProduct> pedizapProducts, out List<PediZapProduct> productsToRemove)
        {
            pedizapProducts = new Dictionary<string, PediZapProduct>();
            productsToRemove = new List<PediZapProduct>();

            if (products == null)
            {
                process.AddLog("Fail to obtain products");
                return;
            }

            foreach (var prod in products)
            {
                if (e.CancellationPending)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(prod.KeyId))
                {
                    productsToRemove.Add(prod);
                }
                else if (pizzas.ContainsKey(prod.KeyId))
                {
                    productsToRemove.Add(prod);
                }                
                else if (items.ContainsKey(prod.KeyId))
                {
                    if (pedizapProducts.ContainsKey(prod.KeyId))
                    {
                        productsToRemove.Add(pedizapProducts[prod.KeyId]);
                    }
                    pedizapProducts[prod.KeyId] = prod;
                }
                else
                {
                    productsToRemove.Add(prod);
                }
            }
        }
        /// <summary>
        /// Obtains an image path for a category by inserting a placeholder product linked to the
        /// category and the placeholder category, then copying the returned ImagePath onto the
        /// category.
        /// </summary>
        private static void UploadMenu_SendCategoryImage(PediZapCategory category, PediZapDummyCategory dummyCategory, Func<PediZapProduct, PediZapProduct> insertDummy)
        {
            var dummyProd = new PediZapDummyProduct(dummyCategory, category);
            // If the insert fails, the result is null, ImagePath stays empty, and the category
            // keeps its current image path.
            dummyProd.ImagePath = insertDummy(dummyProd)?.ImagePath;

            if (!string.IsNullOrWhiteSpace(dummyProd.ImagePath))
            {
                category.ImagePath = dummyProd.ImagePath;
            }
        }
        /// <summary>
        /// Updates the matching remote category or inserts the group as a new one. A successful
        /// update removes it from pedizapCategories so cleanup will not delete it. A failed update
        /// removes it as well, so it is kept on the platform.
        /// </summary>
        private static void UploadMenu_SendCategory(ItemGroupBE family, PediZapDummyCategory dummyCategory, Dictionary<string, PediZapCategory> pedizapCategories, Func<PediZapProduct, PediZapProduct> insertDummy, Func<PediZapCategory, PediZapCategory> insert, Func<PediZapCategory, bool> update, 
                                                    ref int categoriesInserted, ref int categoriesUpdated, ref int categoriesImageUploaded, out PediZapCategory category)
        {
            string familyIdStr = family.Id.ToString();
            if (pedizapCategories.ContainsKey(familyIdStr))
            {
                // The entry is removed before the update runs, so a failed update still leaves the
                // remote category out of cleanup; the later Remove calls find nothing to remove.
                category = pedizapCategories[familyIdStr].Update(family);
                pedizapCategories.Remove(familyIdStr);
                if (category.Image == null)
                {
                    if (update(category))
                    {
                        categoriesUpdated++;
                        pedizapCategories.Remove(familyIdStr);
                    }                       
                }
                else
                {
                    UploadMenu_SendCategoryImage(category, dummyCategory, insertDummy);
                    if (update(category))
                    {
                        categoriesUpdated++;
                        categoriesImageUploaded++;
                        pedizapCategories.Remove(familyIdStr);
                    }
                }
            }
            else
            {
                // No remote match, so the group itself is inserted. An image is only counted once
                // the insert returns a non-null category, which is also what the caller uses.
                category = family;
                if (category.Image == null)
                {
                    category = insert(category);
                }
                else
                {
                    UploadMenu_SendCategoryImage(category, dummyCategory, insertDummy);
                    category = insert(category);
                    if (category != null)
                    {
                        categoriesImageUploaded++;
                    }
                }                   
                if (category != null)
                {
                    categoriesInserted++;
                }
            }
        }
        /// <summary>
        /// Updates an existing product only when it is a regular item; pizzas and unmatched keys go
        /// to insert. Unlike categories, a failed update leaves the product in pedizapProducts, so
        /// it is deleted during cleanup.
        /// </summary>
        private static void UploadMenu_SendProduct(PediZapConfig config, string categoryId, string keyId, Dictionary<string, ItemBE> items, Dictionary<string, PediZapPizzaConfig> pizzas, Dictionary<string, PediZapProduct> pedizapProducts, 
                                                   Func<PediZapProduct, PediZapProduct> insert, Func<PediZapProduct, bool> update, 
                                                   ref int productsInserted, ref int productsUpdated, ref int productsImageUploaded)
        {
            PediZapProduct product = null;
            // Both dictionaries must hold the key. A remote product matching a pizza was already
            // queued for removal in validation, and pizzas never enter items, so pizzas always
            // take the insert path.
            if (pedizapProducts.ContainsKey(keyId) && items.ContainsKey(keyId))
            {
                product = pedizapProducts[keyId].Update(items[keyId], config.PriceLine);
                product.CategoryId = categoryId;
                if (update(product))
                {
                    productsUpdated++;
                    pedizapProducts.Remove(keyId);
                    // An image is counted only after a successful update or insert, and only when
                    // the product carries a non-null Image.
                    if (product.Image != null)
                    {
                        productsImageUploaded++;
                    }
                }
            }
            else
            {
                if (pizzas.ContainsKey(keyId))
                {
                    product = new PediZapProduct().Update(pizzas[keyId], config.PriceLine);
                }
                else if (items.ContainsKey(keyId))
                {
                    product = new PediZapProduct().Update(items[keyId], config.PriceLine);
                }
                // A key found in neither dictionary leaves product null, so nothing is sent.
                if (product != null)
                {
                    product.CategoryId = categoryId;
                    product = insert(product);
                    if (product != null)
                    {
                        productsInserted++;
                        if (product.Image != null)
                        {
                            productsImageUploaded++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Merges the remote entries that no send step claimed into the removal lists, then deletes
        /// categories first and products second.
        /// </summary>
        private static void UploadMenu_CleanCategoriesAndProducts(ProcessEventArgs e, PediZapAPI api, Dictionary<string, PediZapCategory> pedizapCategories, Dictionary<string, PediZapProduct> pedizapProducts, List<PediZapCategory> categoriesToRemove, List<PediZapProduct> productsToRemove, ref int categoriesDeleted, ref int productsDeleted)
        {
            // Local counters are used because the ForEach lambdas cannot capture ref parameters;
            // the totals are added to them at the end.
            int categories_deleted = 0, products_deleted = 0;
            categoriesToRemove.AddRange(pedizapCategories.Values);
            productsToRemove.AddRange(pedizapProducts.Values);

            categoriesToRemove.ForEach(x => {
                // This return only leaves the lambda for the current element, so after
                // cancellation each remaining element is skipped in turn.
                if (e.CancellationPending)
                {
                    return;
                }
                // Iterating backwards keeps RemoveAt from shifting indexes not yet visited.
                // Products of a category being deleted are dropped from the list, so they are
                // neither deleted one by one nor counted.
                for (int i = productsToRemove.Count - 1; i >= 0; i--)
                {
                    if (x.Id.Equals(productsToRemove[i].CategoryId))
                    {
                        productsToRemove.RemoveAt(i);
                    }
                }
                if (api.DeleteCategory(x))
                {
                    categories_deleted++;
                }
            });

            productsToRemove.ForEach(x => {
                if (e.CancellationPending)
                {
                    return;
                }
                if (api.DeleteProduct(x))
                {
                    products_deleted++;
                }
            });

            categoriesDeleted += categories_deleted;
            productsDeleted += products_deleted;
        }
        /// <summary>
        /// Writes the eight counters into the process log, framed by blank lines; the completion
        /// handler then writes that log to the file.
        /// </summary>
        private static void UploadMenu_LogSummary(BackgroundProcess process, int categoriesInserted, int categoriesUpdated, int categoriesDeleted, int categoriesImageUploaded, int productsInserted, int productsUpdated, int productsDeleted, int productsImageUploaded)
        {
            process.AddLog(string.Empty);
            process.AddLog("Summary:");
            process.AddLog("Categories inserted: " + categoriesInserted.ToString());
            process.AddLog("Categories updated: " + categoriesUpdated.ToString());
            process.AddLog("Categories deleted: " + categoriesDeleted.ToString());
            process.AddLog("Categories images uploaded: " + categoriesImageUploaded.ToString());
            process.AddLog("Products inserted: " + productsInserted.ToString());
            process.AddLog("Products updated: " + productsUpdated.ToString());
            process.AddLog("Products deleted: " + productsDeleted.ToString());
            process.AddLog("Products images uploaded: " + productsImageUploaded.ToString());
            process.AddLog(string.Empty);
        }

        #endregion
    }
}
