using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// Consumption of the item contracts a customer bought (ItemContractRecord): which lines of a
    /// document the customer's valid contracts cover, and how much of each (quantity and value
    /// left on each contract line, oldest contract first); marking the lines the operator picks
    /// with a reference to the contract line (DocumentRelationType.ItemContract); moving those
    /// lines out of a sale into a consumption document of the configured contract document type
    /// (OtherConfigurations.ItemContractDocumentType), issued when the sale is saved or in its
    /// place when nothing else is left to sell; undoing those changes; recomputing a contract's
    /// totals after its lines change, and switching off the contracts a document sold.
    /// Saving a document of the contract type adds the referenced quantities and values to the
    /// contract lines (SalesDocumentProvider).
    /// </summary>
    public class ItemContractManager
    {
        private readonly DbUniversal _context;
        private readonly Dictionary<Guid, string> _originIdentifiers = new Dictionary<Guid, string>();
        private string _entityKeyId;
        private List<SalesDocumentDetail> _originDetails;
        private List<DocumentReferenceBE> _originReferences;
        private SalesDocumentManager _consumptionManager;

        public ItemContractManager(DbUniversal context)
        {
            _context = context ?? Db.CurrentDatabase;
        }

        /// <summary>The valid contracts of the current customer, oldest first.</summary>
        public List<ItemContractRecord> EntityContracts { get; private set; } = new List<ItemContractRecord>();

        /// <summary>The parts of lines picked for consumption (SetItemContractsDetailsFromSelection).</summary>
        public List<ItemContractSalesDocumentDetailHolder> DetailsToContract { get; } = new List<ItemContractSalesDocumentDetailHolder>();

        /// <summary>
        /// False when the consumption covers every line of the sale: the consumption document is
        /// then issued in place of the sale, which is not saved.
        /// </summary>
        public bool SaveOriginDocument { get; set; } = true;

        /// <summary>Forgets the picked lines, the pending consumption document and the stored lines.</summary>
        public void Init()
        {
            DetailsToContract.Clear();
            SaveOriginDocument = true;
            _consumptionManager = null;
            _originDetails = null;
            _originReferences = null;
        }

        public void SetItemContracts(Entity entity)
        {
            SetItemContracts(entity?.KeyId);
        }

        /// <summary>Loads the valid contracts of a customer (none for no customer or "0") and starts over.</summary>
        public void SetItemContracts(string entityKeyId)
        {
            Init();
            _entityKeyId = entityKeyId;
            EntityContracts = string.IsNullOrEmpty(entityKeyId) || entityKeyId == "0"
                ? new List<ItemContractRecord>()
                : new ItemContractRecordProvider(_context).GetAllForEntity(entityKeyId)
                    .Where(x => x.State == ItemContractState.Valid)
                    .OrderBy(x => x.RecordDate)
                    .ToList();
        }

        /// <summary>Marks the lines of the document a contract of its customer can cover.</summary>
        public void ApplyEntityContracts(SalesDocumentManager documentManager)
        {
            ItemTransactionDocument document = documentManager?.CurrentDocument;
            if (document?.Details == null)
                return;
            EnsureContracts(document.EntityId);
            foreach (SalesDocumentDetail detail in document.Details.ToList())
                MarkCoverage(detail);
        }

        /// <summary>Marks a new line when a contract of the document's customer can cover it.</summary>
        public void ApplyEntityContracts(SalesDocumentManager documentManager, SalesDocumentDetail detail)
        {
            ItemTransactionDocument document = documentManager?.CurrentDocument;
            if (document == null || detail == null)
                return;
            EnsureContracts(document.EntityId);
            MarkCoverage(detail);
        }

        /// <summary>
        /// The parts of the document's lines the customer's contracts cover, all ticked. The list
        /// is null when the customer has no valid contract, empty when none covers a line. False
        /// when they could not be worked out.
        /// </summary>
        public bool ItemContractSalesDetailsHolder(ItemTransactionDocument document, out List<ItemContractSalesDocumentDetailHolder> holders)
        {
            return BuildHolders(document, true, out holders);
        }

        /// <summary>
        /// As ItemContractSalesDetailsHolder, with the parts ticked or not (checkAll); the list is
        /// null when nothing is covered.
        /// </summary>
        public bool ValidateItemContracts(SalesDocument document, out List<ItemContractSalesDocumentDetailHolder> holders, bool checkAll)
        {
            bool result = BuildHolders(document, checkAll, out holders);
            if (holders != null && holders.Count == 0)
                holders = null;
            return result;
        }

        /// <summary>
        /// Marks the ticked parts on their lines: a part smaller than its line is split off into a
        /// new line. Each marked line gets a reference to the contract line it uses, with the
        /// quantity; the unticked lines lose the coverage mark.
        /// </summary>
        public void SetItemContractsDetailsFromSelection(List<ItemContractSalesDocumentDetailHolder> selection)
        {
            DetailsToContract.Clear();
            if (selection == null)
                return;

            foreach (ItemContractSalesDocumentDetailHolder holder in selection.Where(x => x.IsChecked && x.Detail != null && x.Document != null))
            {
                SalesDocumentDetail detail = holder.Detail;
                ItemTransactionDocument document = holder.Document;
                int index = document.Details.IndexOf(detail);
                if (index < 0 || HasContractReference(detail) || holder.DetailQuantiy <= 0)
                    continue;

                SalesDocumentDetail target = detail;
                decimal quantity = Math.Min(holder.DetailQuantiy, detail.Quantity);
                if (quantity < detail.Quantity)
                {
                    target = detail.Clone(true, true, false);
                    target.Quantity = quantity;
                    detail.Quantity -= quantity;
                    document.Details.Insert(index + 1, target);
                }

                target.DetailReferences.Add(new DocumentReferenceBE(holder.RecordGuid, holder.DetailRecordGuid, quantity,
                    document.Guid, target.Guid, DocumentRelationType.ItemContract));
                target.SetStatus(ObjectStatus.ContractConsumption);
                holder.Detail = target;
                holder.DetailGuid = target.Guid;
                holder.DetailQuantiy = quantity;
                DetailsToContract.Add(holder);
            }

            foreach (ItemTransactionDocument document in selection.Select(x => x.Document).Where(x => x?.Details != null).Distinct())
            {
                foreach (SalesDocumentDetail detail in document.Details.Where(x => !HasContractReference(x)))
                    detail.ResetStatus(ObjectStatus.ContractConsumption);
            }
        }

        /// <summary>
        /// On a document of the contract type itself: its marked lines are the consumption, so
        /// their references become the document's. False (with a warning) when no line is marked.
        /// </summary>
        public bool PrepareItemContractDocumentConsumption(SalesDocumentManager documentManager)
        {
            ItemTransactionDocument document = documentManager.CurrentDocument;
            List<DocumentReferenceBE> references = ContractReferences(document.Details).ToList();
            if (references.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(40950), Language.Translate(40951));
                return false;
            }

            if (document.DocumentReferences == null)
                document.DocumentReferences = new List<DocumentReferenceBE>();
            foreach (DocumentReferenceBE reference in references)
            {
                reference.DestinationDocumentGuid = document.Guid;
                if (!document.DocumentReferences.Contains(reference))
                    document.DocumentReferences.Add(reference);
            }
            documentManager.Calculate();
            return true;
        }

        /// <summary>Keeps a copy of the document's lines and references for UndoItemContractChanges.</summary>
        public void StoreOriginDetails(SalesDocumentManager documentManager)
        {
            ItemTransactionDocument document = documentManager?.CurrentDocument;
            if (document == null)
                return;
            _originDetails = document.Details.Select(x => x.Clone(false, true, true)).ToList();
            _originReferences = document.DocumentReferences?.ToList();
        }

        /// <summary>
        /// Moves the marked lines of a sale into the consumption document (created on first use,
        /// for the sale's customer, of the contract document type). False when no line is marked
        /// or the contract document type is not configured.
        /// </summary>
        public bool UpdateConsumptionDocument(ItemTransactionDocument document)
        {
            List<SalesDocumentDetail> lines = document.Details.Where(HasContractReference).ToList();
            if (lines.Count == 0)
                return false;

            if (_consumptionManager == null)
            {
                string typeKeyId = GlobalVars.GlobalXConfigBE?.OtherConfigurations?.ItemContractDocumentType;
                XConfigDocumentsTypesBE type = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => string.Equals(x.KeyId, typeKeyId, StringComparison.InvariantCultureIgnoreCase));
                if (type == null)
                {
                    Log.Write("Item contracts: the contract document type '" + typeKeyId + "' is not configured.");
                    return false;
                }

                var manager = new SalesDocumentManager(_context, EDocumentType.Sales);
                manager.Init(type.Id, 0, true);
                if (manager.CurrentDocument.Series == 0)
                    manager.SetSeries(manager.GetDefaultSerie());
                manager.SetEntity(document.Entity, true);
                if (manager.CurrentDocument.DocumentReferences == null)
                    manager.CurrentDocument.DocumentReferences = new List<DocumentReferenceBE>();
                _consumptionManager = manager;
            }

            ItemTransactionDocument consumption = _consumptionManager.CurrentDocument;
            foreach (SalesDocumentDetail line in lines)
            {
                document.Details.Remove(line);
                document.DocumentReferences?.RemoveAll(x => line.DetailReferences.Contains(x));
                line.DocumentGuid = consumption.Guid;
                foreach (DocumentReferenceBE reference in ContractReferences(new[] { line }))
                {
                    reference.DestinationDocumentGuid = consumption.Guid;
                    consumption.DocumentReferences.Add(reference);
                }
                consumption.Details.Add(line);
            }
            _consumptionManager.Calculate();
            SaveOriginDocument = document.Details.Count > 0;
            return true;
        }

        /// <summary>
        /// UpdateConsumptionDocument on a manager's document, with the consumed lines in a message
        /// and the totals recalculated when asked.
        /// </summary>
        public bool PrepareItemContractDetails(SalesDocumentManager documentManager, out string message, bool recalculate)
        {
            message = string.Join(Environment.NewLine, DetailsToContract.Select(x => x.ItemKeyId + " " + x.ItemDescription + " x " + x.DetailQuantiy.ToString("0.###")));
            if (documentManager?.CurrentDocument == null || !UpdateConsumptionDocument(documentManager.CurrentDocument))
                return false;
            if (recalculate)
                documentManager.Calculate();
            return true;
        }

        /// <summary>
        /// Saves the pending consumption document (nothing to do when there is none). The saved
        /// document is the response data.
        /// </summary>
        public FunctionResponse<ItemTransactionDocument> IssueConsumptionDocument()
        {
            var response = new FunctionResponse<ItemTransactionDocument>(true);
            if (_consumptionManager == null)
                return response;

            try
            {
                _consumptionManager.Calculate();
                if (!_consumptionManager.Validate(false, true, false, false) || !_consumptionManager.Save())
                {
                    response.AppendError(Language.Translate(44470));
                    return response;
                }
                response.ResponseData = _consumptionManager.CurrentDocument;
                _consumptionManager = null;
                DetailsToContract.Clear();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                response.AppendError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Puts back the lines and references stored by StoreOriginDetails, without the contract
        /// marks, and drops the pending consumption document.
        /// </summary>
        public void UndoItemContractChanges(SalesDocumentManager documentManager)
        {
            ItemTransactionDocument document = documentManager?.CurrentDocument;
            if (document != null && _originDetails != null)
            {
                document.Details.Clear();
                foreach (SalesDocumentDetail stored in _originDetails)
                {
                    SalesDocumentDetail detail = stored.Clone(false, true, true);
                    detail.DetailReferences.RemoveAll(x => x.RelationType == DocumentRelationType.ItemContract);
                    detail.ResetStatus(ObjectStatus.ContractConsumption);
                    detail.DocumentGuid = document.Guid;
                    document.Details.Add(detail);
                }
                document.DocumentReferences = (_originReferences ?? new List<DocumentReferenceBE>())
                    .Where(x => x.RelationType != DocumentRelationType.ItemContract).ToList();
                documentManager.Calculate();
            }
            _consumptionManager = null;
            DetailsToContract.Clear();
            SaveOriginDocument = true;
        }

        /// <summary>
        /// Recomputes a contract after its lines changed: the value used is the sum of its lines';
        /// it is used up when no line is left to use, or once used when it closes on first use.
        /// </summary>
        public bool UpdateItemContractRecordValues(Guid recordGuid)
        {
            var provider = new ItemContractRecordProvider(_context);
            ItemContractRecord record = provider.Get(recordGuid);
            if (record == null)
                return false;

            bool used = record.Details.Any(x => x.TotalQuantity > 0 || x.TotalValue > 0);
            record.TotalValue = record.Details.Sum(x => x.TotalValue);
            record.FullyCharged = !record.Details.Any(x => x.State == ItemContractDetailState.Valid) || (record.CloseOnFirstUse && used);
            record.Credited = record.State == ItemContractState.ExpiredAmount;
            provider.Save(record, false);

            int index = EntityContracts.FindIndex(x => x.Guid == recordGuid);
            if (index >= 0)
            {
                if (record.State == ItemContractState.Valid)
                    EntityContracts[index] = record;
                else
                    EntityContracts.RemoveAt(index);
            }
            return true;
        }

        /// <summary>Switches off the contracts sold by a document (voided or credited).</summary>
        public bool InactiveItemContractRecord(ItemTransactionDocument document)
        {
            return document == null || InactiveItemContractRecord(document.Guid);
        }

        public bool InactiveItemContractRecord(DocumentHeaderBE header)
        {
            return header == null || InactiveItemContractRecord(header.Guid);
        }

        private bool InactiveItemContractRecord(Guid documentGuid)
        {
            try
            {
                var provider = new ItemContractRecordProvider(_context);
                DataTable table = _context.GetDataTable("SELECT Guid FROM ItemContractRecord WHERE DocumentGuid = @p_documentGuid AND Active = 1;",
                    _context.CreateParameter("@p_documentGuid", documentGuid.ToString()));
                foreach (DataRow row in table.Rows)
                {
                    ItemContractRecord record = provider.Get(new Guid(row["Guid"].ToString()));
                    if (record == null)
                        continue;
                    record.Active = false;
                    provider.Save(record, false);
                }
                EntityContracts.RemoveAll(x => x.DocumentGuid == documentGuid);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        private void EnsureContracts(string entityKeyId)
        {
            if (!string.Equals(entityKeyId, _entityKeyId, StringComparison.Ordinal))
                SetItemContracts(entityKeyId);
        }

        private void MarkCoverage(SalesDocumentDetail detail)
        {
            bool covered = HasContractReference(detail)
                || (IsEligible(detail) && EntityContracts.Any(r => r.Details.Any(d => d.State == ItemContractDetailState.Valid && Covers(d, detail))));
            if (covered)
                detail.SetStatus(ObjectStatus.ContractConsumption);
            else
                detail.ResetStatus(ObjectStatus.ContractConsumption);
        }

        private bool BuildHolders(ItemTransactionDocument document, bool isChecked, out List<ItemContractSalesDocumentDetailHolder> holders)
        {
            holders = null;
            try
            {
                if (document?.Details == null)
                    return true;
                EnsureContracts(document.EntityId);
                if (EntityContracts.Count == 0)
                    return true;

                holders = new List<ItemContractSalesDocumentDetailHolder>();
                var left = new ContractAllowance(EntityContracts);
                // Marks not saved yet already use the contracts: those of a new document and
                // those of the pending consumption document.
                if (document.IsNew)
                    left.Use(document.Details.Where(HasContractReference), EntityContracts);
                if (_consumptionManager != null)
                    left.Use(_consumptionManager.CurrentDocument.Details, EntityContracts);

                foreach (SalesDocumentDetail detail in document.Details.Where(IsEligible).ToList())
                {
                    decimal toCover = detail.Quantity;
                    decimal grossUnit = detail.TotalAmount / detail.Quantity;
                    decimal netUnit = detail.TotalNetAmount / detail.Quantity;
                    foreach (ItemContractRecord record in EntityContracts)
                    {
                        decimal unit = record.TaxInclude ? grossUnit : netUnit;
                        foreach (ItemContractDetailRecord line in record.Details.Where(x => x.State == ItemContractDetailState.Valid && Covers(x, detail)))
                        {
                            decimal quantity = left.Fit(record, line, toCover, unit);
                            if (quantity <= 0)
                                continue;
                            left.Take(record, line, quantity, quantity * unit);
                            holders.Add(new ItemContractSalesDocumentDetailHolder
                            {
                                IsChecked = isChecked,
                                DocumentIdentifier = OriginIdentifier(record.DocumentGuid),
                                ContractDescription = ItemDescription(record.ItemKeyId),
                                ItemKeyId = detail.ItemKeyId ?? detail.Item.KeyId,
                                ItemDescription = string.IsNullOrEmpty(detail.Description) ? detail.Item.Description : detail.Description,
                                DetailQuantiy = quantity,
                                DetailTotalAmount = quantity * grossUnit,
                                DetailGuid = detail.Guid,
                                RecordGuid = record.Guid,
                                DetailRecordGuid = line.Guid,
                                ContractValue = quantity * unit,
                                Document = document,
                                Detail = detail
                            });
                            toCover -= quantity;
                            if (toCover <= 0)
                                break;
                        }
                        if (toCover <= 0)
                            break;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                holders = null;
                return false;
            }
        }

        /// <summary>A line a contract may cover: an item sold (not returned, not a contract item itself), not yet marked.</summary>
        private static bool IsEligible(SalesDocumentDetail detail)
        {
            return detail.Item != null && detail.Quantity > 0 && !detail.IsReturn
                && detail.Item.ItemType != (int)ItemTypes.ItemContract && !HasContractReference(detail);
        }

        private static bool HasContractReference(SalesDocumentDetail detail)
        {
            return detail.DetailReferences != null && detail.DetailReferences.Any(x => x.RelationType == DocumentRelationType.ItemContract);
        }

        private static IEnumerable<DocumentReferenceBE> ContractReferences(IEnumerable<SalesDocumentDetail> details)
        {
            return details.Where(x => x.DetailReferences != null)
                .SelectMany(x => x.DetailReferences)
                .Where(x => x.RelationType == DocumentRelationType.ItemContract);
        }

        /// <summary>
        /// Whether a contract line covers a document line: the same item, the family (or one of
        /// its parents) or a category of the item. Family and category keys are their ids.
        /// </summary>
        public static bool Covers(ItemContractDetailRecord contractLine, SalesDocumentDetail detail)
        {
            ItemBE item = detail.Item;
            if (item == null)
                return false;
            switch (contractLine.DetailType)
            {
                case ItemContractDetailType.Item:
                    return string.Equals(contractLine.ComponentKeyId, detail.ItemKeyId ?? item.KeyId, StringComparison.InvariantCultureIgnoreCase);
                case ItemContractDetailType.ItemGroup:
                    return int.TryParse(contractLine.ComponentKeyId, out int groupId) && InGroup(item.GroupId, groupId);
                case ItemContractDetailType.ItemCategory:
                    return int.TryParse(contractLine.ComponentKeyId, out int categoryId) && item.Categories != null && item.Categories.ContainsKey(categoryId);
                default:
                    return false;
            }
        }

        private static bool InGroup(int groupId, int wanted)
        {
            var seen = new HashSet<int>();
            while (groupId != 0 && seen.Add(groupId))
            {
                if (groupId == wanted)
                    return true;
                ItemGroupBE group = GlobalVars.GlobalListItemGroups?.FirstOrDefault(x => x.Id == groupId);
                if (group == null)
                    break;
                groupId = group.IdParent;
            }
            return false;
        }

        private string OriginIdentifier(Guid documentGuid)
        {
            if (_originIdentifiers.TryGetValue(documentGuid, out string identifier))
                return identifier;

            identifier = string.Empty;
            DataTable table = _context.GetDataTable("SELECT DocumentTypeId, SerieId, Number FROM DocumentsHeaders WHERE Guid = @p_guid;",
                _context.CreateParameter("@p_guid", documentGuid.ToString()));
            if (table != null && table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                int typeId = Convert.ToInt32(row["DocumentTypeId"]);
                XConfigDocumentsTypesBE type = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == typeId);
                identifier = DocumentIdentifier.GenerateIdentifier(type?.KeyId ?? typeId.ToString(), Convert.ToInt32(row["SerieId"]), Convert.ToInt32(row["Number"]));
            }
            _originIdentifiers[documentGuid] = identifier;
            return identifier;
        }

        private static string ItemDescription(string itemKeyId)
        {
            if (itemKeyId != null && GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.TryGetValue(itemKeyId, out ItemBE item))
                return item.Description;
            return itemKeyId;
        }
    }
}
