using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Saft;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core
{
    /// <summary>
    /// What the SAF-T import does with a record whose code already exists (the int of the
    /// wizard's entity and item settings).
    /// </summary>
    public static class SaftImportExisting
    {
        public const int Skip = 0;
        public const int Update = 1;
    }

    /// <summary>
    /// The document page's choice: the SAF-T invoice types (FT, FS, NC...) of the file to import.
    /// </summary>
    public class SaftDocumentImportSettings
    {
        public List<string> InvoiceTypes { get; set; } = new List<string>();
    }

    /// <summary>
    /// Stores the customers, suppliers and products of a SAF-T file through the entity and item
    /// presenters. A new record starts from the chosen entity model (none: a plain new record) and
    /// takes the file's code, name, tax number and address; an existing code is skipped or updated
    /// by the existing rule. Each record is reported to log (operation, status, key, message).
    /// </summary>
    public class SaftDataImporter
    {
        public const string StatusOk = "OK";
        public const string StatusSkipped = "Skipped";
        public const string StatusError = "Error";

        private readonly Action<string, string, string, string> _log;

        public SaftDataImporter(Action<string, string, string, string> log)
        {
            _log = log ?? ((o, s, k, m) => { });
        }

        public int ImportCustomers(AuditFile saft, int existing, EntityModel model)
        {
            var records = saft?.MasterFiles?.Customer ?? new List<Customer>();
            return records.Count(x => ImportEntity(EntityTypes.CUSTOMER, x.CustomerID, x.CompanyName, x.CustomerTaxID, x.BillingAddress, existing, model));
        }

        public int ImportSuppliers(AuditFile saft, int existing, EntityModel model)
        {
            var records = saft?.MasterFiles?.Supplier ?? new List<Supplier>();
            return records.Count(x => ImportEntity(EntityTypes.SUPPLIER, x.SupplierID, x.CompanyName, x.SupplierTaxID, x.BillingAddress, existing, model));
        }

        public int ImportItems(AuditFile saft, int existing, EntityModel model)
        {
            var presenter = new ItemPresenter();
            var modelProvider = new EntityModelProvider();
            int count = 0;
            foreach (Product product in saft?.MasterFiles?.Product ?? new List<Product>())
            {
                string operation = "Item";
                try
                {
                    ItemBE item = new ItemProvider().Get(product.ProductCode);
                    bool isNew = item == null;
                    if (!isNew && existing != SaftImportExisting.Update)
                    {
                        _log(operation, StatusSkipped, product.ProductCode, product.ProductDescription);
                        continue;
                    }

                    if (isNew)
                    {
                        item = modelProvider.ApplyEntityModel(model, ItemBE.NewItem());
                        item.KeyId = product.ProductCode;
                    }

                    item.Description = product.ProductDescription;
                    if (product.ProductType == "S")
                        item.ItemType = (int)ItemType.Service;

                    if (presenter.Save(item, isNew))
                    {
                        count++;
                        _log(operation, StatusOk, item.KeyId, item.Description);
                    }
                    else
                        _log(operation, StatusError, product.ProductCode, product.ProductDescription);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    _log(operation, StatusError, product.ProductCode, ex.Message);
                }
            }

            return count;
        }

        private bool ImportEntity(int entityType, string keyId, string name, string vat, SaftAddress address, int existing, EntityModel model)
        {
            string operation = entityType == EntityTypes.CUSTOMER ? "Customer" : "Supplier";
            try
            {
                var presenter = new EntityPresenter(entityType, Db.CurrentDatabase);
                Entity entity = new EntityProvider().Get(keyId);
                bool isNew = entity == null;
                if (!isNew && existing != SaftImportExisting.Update)
                {
                    _log(operation, StatusSkipped, keyId, name);
                    return false;
                }

                if (isNew)
                {
                    entity = new EntityModelProvider().ApplyEntityModel(model, presenter.CreateNewEntity());
                    entity.KeyId = keyId;
                    entity.IsNew = true;
                    entity.EntityType = entityType;
                    if (entity.Types == null)
                        entity.Types = new Dictionary<int, EntityTypes>();
                }

                entity.Name = name;
                entity.Vat = vat;
                if (address != null)
                {
                    entity.Address = address.AddressDetail;
                    entity.PostalCode = address.PostalCode;
                    entity.City = address.City;
                    entity.Country = address.Country;
                }

                if (!presenter.Save(entity, isNew))
                {
                    _log(operation, StatusError, keyId, name);
                    return false;
                }

                _log(operation, StatusOk, keyId, name);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                _log(operation, StatusError, keyId, ex.Message);
                return false;
            }
        }
    }
}
