using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The batches of a set of document lines (the batch dialog of documents): one group of batch
    /// entries per line (BatchInfoKey), the line's batches first or one new entry for its whole
    /// quantity. An entry's quantity below what is left of its line adds an entry for the rest;
    /// AutoFill takes the rest from the batches with stock, the ones that expire first first;
    /// Save writes the entries back to the lines.
    /// </summary>
    public class BatchInfoViewModel
    {
        private readonly ItemBatchInfoEventArgs _args;
        private readonly Dictionary<BatchInfoKey, ObservableCollection<ItemBatchViewModel>> _batchByDetails = new Dictionary<BatchInfoKey, ObservableCollection<ItemBatchViewModel>>();
        private readonly Dictionary<BatchInfoKey, DocumentDetail> _details = new Dictionary<BatchInfoKey, DocumentDetail>();

        public BatchInfoViewModel(ItemBatchInfoEventArgs args)
        {
            _args = args;
            foreach (DocumentDetail detail in args.Details ?? new List<DocumentDetail>())
            {
                var entries = new ObservableCollection<ItemBatchViewModel>();
                if (detail.Batches != null && detail.Batches.Count > 0)
                {
                    foreach (ItemBatch batch in detail.Batches)
                    {
                        ItemBatchViewModel entry = NewEntry(detail, detail.Quantity);
                        entry.SetItemBatchToShow(batch.Clone());
                        entries.Add(entry);
                    }
                }
                else
                {
                    entries.Add(NewEntry(detail, detail.Quantity));
                }
                BatchInfoKey key = entries[0].GetKey();
                _batchByDetails[key] = entries;
                _details[key] = detail;
                Refresh(key);
            }
            if (args.AutoFill)
                AutoFill(false);
        }

        /// <summary>The entries of each line, as the dialog lists them.</summary>
        public Dictionary<BatchInfoKey, ObservableCollection<ItemBatchViewModel>> BatchByDetails
        {
            get { return _batchByDetails; }
        }

        public bool AllowEdit
        {
            get { return _args.AllowEdit; }
        }

        /// <summary>Every entry is valid (errors of all entries together).</summary>
        public FunctionResponse Validate()
        {
            var response = new FunctionResponse(true);
            foreach (ItemBatchViewModel entry in _batchByDetails.Values.SelectMany(x => x))
                response.Merge(entry.Validate());
            return response;
        }

        /// <summary>Each line's batches become its entries.</summary>
        public void Save()
        {
            foreach (KeyValuePair<BatchInfoKey, ObservableCollection<ItemBatchViewModel>> group in _batchByDetails)
            {
                DocumentDetail detail = _details[group.Key];
                detail.Batches = new List<ItemBatch>();
                foreach (ItemBatchViewModel entry in group.Value)
                    entry.SaveEntity(null);
            }
        }

        /// <summary>Takes an entry away; the last entry of a line stays.</summary>
        public bool RemoveBatch(ItemBatchViewModel entry)
        {
            BatchInfoKey key = entry.GetKey();
            ObservableCollection<ItemBatchViewModel> entries;
            if (!_batchByDetails.TryGetValue(key, out entries) || entries.Count < 2 || !entries.Remove(entry))
                return false;
            Refresh(key);
            return true;
        }

        /// <summary>
        /// A line whose entries hold less than its quantity gets an entry for the rest; true when
        /// one was added.
        /// </summary>
        public bool CheckQuantity()
        {
            bool added = false;
            foreach (BatchInfoKey key in _batchByDetails.Keys.ToList())
            {
                decimal rest = _details[key].Quantity - _batchByDetails[key].Sum(x => x.Quantity);
                if (rest > 0)
                {
                    _batchByDetails[key].Add(NewEntry(_details[key], rest));
                    added = true;
                }
                Refresh(key);
            }
            return added;
        }

        /// <summary>
        /// The quantity left of each line (all of it when replaceAll) is taken from the item's
        /// batches with stock in the line's warehouse, the ones that expire (else entered) first
        /// first; what no batch covers stays in an entry of its own.
        /// </summary>
        public void AutoFill(bool replaceAll)
        {
            var presenter = new ItemBatchPresenter();
            foreach (BatchInfoKey key in _batchByDetails.Keys.ToList())
            {
                DocumentDetail detail = _details[key];
                ObservableCollection<ItemBatchViewModel> entries = _batchByDetails[key];
                List<ItemBatchViewModel> kept = replaceAll ? new List<ItemBatchViewModel>() : entries.Where(x => !string.IsNullOrEmpty(x.ItemBatch.KeyId)).ToList();
                decimal rest = detail.Quantity - kept.Sum(x => x.Quantity);
                var filled = new List<ItemBatchViewModel>(kept);
                string attributeCode = detail.AttributesInfo != null ? ItemAttributeElement.GetKey(detail.AttributesInfo.Attributes) : string.Empty;
                foreach (ItemBatch batch in presenter.GetList(detail.ItemKeyId, attributeCode, detail.OriginWarehouse)
                    .Where(x => x.Quantity > 0 && !kept.Any(k => k.ItemBatch.KeyId == x.KeyId))
                    .OrderBy(x => x.ExpirationDate ?? System.DateTime.MaxValue).ThenBy(x => x.SystemEntryDate))
                {
                    if (rest <= 0)
                        break;
                    decimal take = System.Math.Min(rest, batch.Quantity);
                    ItemBatch taken = batch.Clone();
                    taken.Quantity = take;
                    ItemBatchViewModel entry = NewEntry(detail, take);
                    entry.SetItemBatchDirectly(taken);
                    filled.Add(entry);
                    rest -= take;
                }
                if (rest > 0)
                    filled.Add(NewEntry(detail, rest));
                entries.Clear();
                foreach (ItemBatchViewModel entry in filled)
                    entries.Add(entry);
                Refresh(key);
            }
        }

        private ItemBatchViewModel NewEntry(DocumentDetail detail, decimal quantity)
        {
            return new ItemBatchViewModel(_args.StockFlow, detail, _args.DocumentType, quantity, _args.AllowEditSecondaryFields, _args.OriginalBatches)
            {
                FindItemBatch = ExistItemBatch,
                CheckQuantity = CheckQuantity
            };
        }

        /// <summary>The batch is already an entry of the line.</summary>
        private bool ExistItemBatch(BatchInfoKey key, string batchKeyId)
        {
            ObservableCollection<ItemBatchViewModel> entries;
            return _batchByDetails.TryGetValue(key, out entries) && entries.Count(x => x.ItemBatch.KeyId == batchKeyId) > 1;
        }

        /// <summary>Each entry may hold what the others of its line leave; the last one is marked.</summary>
        private void Refresh(BatchInfoKey key)
        {
            ObservableCollection<ItemBatchViewModel> entries = _batchByDetails[key];
            decimal sum = entries.Sum(x => x.Quantity);
            foreach (ItemBatchViewModel entry in entries)
            {
                entry.UpdateMaxQuantity(sum);
                entry.IsLast = entry == entries.Last();
            }
        }
    }
}
