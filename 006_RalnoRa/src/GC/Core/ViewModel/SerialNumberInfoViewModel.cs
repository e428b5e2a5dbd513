/*
 * Builds the serial-number editing model for a set of document details: the constructor turns each
 * detail into groups of SerialNumberViewModel entries keyed by component, item, attribute and
 * batch, one entry per stored serial number plus empty placeholders up to the detail's or batch's
 * quantity. Every entry gets ExistItemSerialNumber as its duplicate lookup, so a value typed in
 * one entry is checked against all groups and, when asked, against the serial numbers already on
 * the current document. Validate asks each entry to check itself, and Save empties each detail's
 * serial list before each entry saves. AutoFill fills empty identifiers in a group by counting on
 * from the value above them, using IncrementValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Holds the grouped serial numbers for the details passed in the event arguments; the groups
    /// are built once, in the constructor, and later calls only read or edit the entries in them.
    /// </summary>
    public class SerialNumberInfoViewModel
    {
        /// <summary>
        /// Copied from the arguments and only exposed through AllowEdit; nothing in this class
        /// checks it before changing entries.
        /// </summary>
        private Boolean _allowEdit;
        /// <summary>
        /// The same detail objects the caller passed, not copies, so Save changes the caller's
        /// details directly.
        /// </summary>
        private List<DocumentDetail> _details;
        private StockFlow _stockFlow;
        /// <summary>
        /// Uses SerialNumberInfoKeyComparer, so two separate key objects with equal
        /// ComponentBelongs, ItemKeyId, AttributeKey and BatchGuid share one group;
        /// ItemDescription, AttributeHolder and BatchKeyId play no part in that match.
        /// </summary>
        private Dictionary<SerialNumberInfoKey, ObservableCollection<SerialNumberViewModel>> _serialNumberByItems;
        private ItemTransactionDocument _currentDocument;
        /// <summary>
        /// When true, ExistItemSerialNumber also scans the serial numbers stored on the current
        /// document's details, not just the entries held here.
        /// </summary>
        private bool _validateAll;

        /// <summary>
        /// Sorts every detail into one of four cases: stored serial numbers with or without
        /// batches, or none with or without batches. In each case entries are added until the count
        /// reaches the quantity, and each is appended to its key's collection or starts a new one.
        /// </summary>
        public SerialNumberInfoViewModel(ItemSerialNumberInfoEventArgs args)
        {
            _allowEdit = args.AllowEdit;
            _details = args.Details;
            _stockFlow = args.StockFlow;
            _serialNumberByItems = new Dictionary<SerialNumberInfoKey, ObservableCollection<SerialNumberViewModel>>(new SerialNumberInfoKeyComparer());
            _currentDocument = args.CurrentDocument;
            _validateAll = args.ValidateAll;

            // Stays null when there is no current document; each view model then gets a null
            // document type.
            XConfigDocumentsTypesBE documentType = null;
            if (_currentDocument != null)
                documentType = _currentDocument.TypeEntity;

            foreach (DocumentDetail d in _details)
            {
                // A new key for every detail, so a detail never adds entries to a key object that
                // was already stored for an earlier detail.
                SerialNumberInfoKey key = new SerialNumberInfoKey();

                // Only component lines carry ComponentBelongs here; for other details it stays
                // null unless a serial number sets it below.
                if (d is SalesDocumentDetailComponent)
                {
                    SalesDocumentDetailComponent comp = (SalesDocumentDetailComponent)d;
                    key.ComponentBelongs = comp.ComponentBelongs;
                }

                key.ItemKeyId = d.ItemKeyId;
                key.ItemDescription = d.Description;
                if (d.AttributesInfo != null)
                {
                    // AttributeKey stays null when the detail has no AttributesInfo, which the
                    // comparer treats as its own value.
                    key.AttributeKey = ItemAttributeElement.GetKey(d.AttributesInfo.Attributes);
                    key.AttributeHolder = d.AttributesHolder;
                }

                // Details that already hold serial numbers get one entry per stored serial number,
                // then placeholders for whatever the quantity still needs.
                if (d.ListItemSerialNumber != null && d.ListItemSerialNumber.Count > 0)
                {
                    if (d.Batches != null && d.Batches.Count > 0)
                    {
                        #region For each batch
                        foreach (var batch in d.Batches)
                        {
                            // The JSON round trip makes a new key object with the same values, so
                            // setting this batch's Guid and KeyId leaves the key already stored
                            // for the previous batch untouched.
                            key = Newtonsoft.Json.JsonConvert.DeserializeObject<SerialNumberInfoKey>(Newtonsoft.Json.JsonConvert.SerializeObject(key));
                            key.BatchGuid = batch.Guid;
                            key.BatchKeyId = batch.KeyId;

                            // Only serial numbers whose BatchGuid matches this batch go into this
                            // batch's group; the rest wait for their own batch.
                            foreach (var sn in d.ListItemSerialNumber)
                            {
                                if (batch.Guid == sn.BatchGuid)
                                {
                                    // The serial number's ComponentBelongs replaces the value
                                    // taken from the detail, so serial numbers from different
                                    // components of the same item are placed by their own
                                    // component.
                                    key.ComponentBelongs = sn.ComponentBelongs;
                                    if (_serialNumberByItems.ContainsKey(key))
                                    {
                                        // Entries built from a stored serial number also get the
                                        // search and extra-field flags; placeholder entries below
                                        // are built with only the batch Guid.
                                        _serialNumberByItems[key].Add(new SerialNumberViewModel(_stockFlow, documentType, d, sn, args.ShowSearchSerialNumber, args.CanEditExtraFields) { FindItemSerialNumber = ExistItemSerialNumber });
                                    }
                                    else
                                    {
                                        _serialNumberByItems.Add(key, new ObservableCollection<SerialNumberViewModel>() { new SerialNumberViewModel(_stockFlow, documentType, d, sn, args.ShowSearchSerialNumber, args.CanEditExtraFields) { FindItemSerialNumber = ExistItemSerialNumber } });

                                    }
                                }
                            }

                            // Counts the dictionary keys whose BatchGuid equals this batch, not
                            // the entries inside them; placeholders are then added from that count
                            // up to the batch quantity.
                            var snlist = _serialNumberByItems.Keys.Count(x => x.BatchGuid == batch.Guid);
                            if (snlist < batch.Quantity)
                            {
                                // Another fresh copy, so the placeholders go under a key object of
                                // their own that carries this batch's Guid and KeyId.
                                key = Newtonsoft.Json.JsonConvert.DeserializeObject<SerialNumberInfoKey>(Newtonsoft.Json.JsonConvert.SerializeObject(key));
                                key.BatchGuid = batch.Guid;
                                key.BatchKeyId = batch.KeyId;
                                // For example a count of 2 and a batch quantity of 5 adds three
                                // placeholders, for i = 2, 3 and 4.
                                for (int i = snlist; i < batch.Quantity; i++)
                                {
                                    if (_serialNumberByItems.ContainsKey(key))
                                    {
                                        _serialNumberByItems[key].Add(new SerialNumberViewModel(_stockFlow, documentType, d, batch.Guid) { FindItemSerialNumber = ExistItemSerialNumber });
                                    }
                                    else
                                    {
                                        _serialNumberByItems.Add(key, new ObservableCollection<SerialNumberViewModel>() { new SerialNumberViewModel(_stockFlow, documentType, d, batch.Guid) { FindItemSerialNumber = ExistItemSerialNumber } });

                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Without Batches
                        // Without batches every stored serial number uses the same key object,
                        // with ComponentBelongs taken from each serial in turn.
                        foreach (var sn in d.ListItemSerialNumber)
                        {
                            key.ComponentBelongs = sn.ComponentBelongs;
                            if (_serialNumberByItems.ContainsKey(key))
                            {
                                _serialNumberByItems[key].Add(new SerialNumberViewModel(_stockFlow, documentType, d, sn, args.ShowSearchSerialNumber, args.CanEditExtraFields) { FindItemSerialNumber = ExistItemSerialNumber });
                            }
                            else
                            {
                                _serialNumberByItems.Add(key, new ObservableCollection<SerialNumberViewModel>() { new SerialNumberViewModel(_stockFlow, documentType, d, sn, args.ShowSearchSerialNumber, args.CanEditExtraFields) { FindItemSerialNumber = ExistItemSerialNumber } });

                            }
                        }
                        // Fills the gap between stored serial numbers and the detail quantity;
                        // with 2 stored and a quantity of 5, three empty entries with Guid.Empty
                        // as batch are added.
                        if (d.ListItemSerialNumber.Count < d.Quantity)
                        {
                            for (int i = d.ListItemSerialNumber.Count; i < d.Quantity; i++)
                            {
                                if (_serialNumberByItems.ContainsKey(key))
                                {
                                    _serialNumberByItems[key].Add(new SerialNumberViewModel(_stockFlow, documentType, d, Guid.Empty) { FindItemSerialNumber = ExistItemSerialNumber });
                                }
                                else
                                {
                                    _serialNumberByItems.Add(key, new ObservableCollection<SerialNumberViewModel>() { new SerialNumberViewModel(_stockFlow, documentType, d, Guid.Empty) { FindItemSerialNumber = ExistItemSerialNumber } });

                                }
                            }
                        }

                        #endregion

                    }
                }
                else
                {
                    // No stored serial numbers but batches: each batch gets exactly batch.Quantity
                    // empty entries under its own copied key.
                    if (d.Batches != null && d.Batches.Count > 0)
                    {
                        #region For each batch
                        foreach (var batch in d.Batches)
                        {
                            key = Newtonsoft.Json.JsonConvert.DeserializeObject<SerialNumberInfoKey>(Newtonsoft.Json.JsonConvert.SerializeObject(key));
                            key.BatchGuid = batch.Guid;
                            key.BatchKeyId = batch.KeyId;
                            // A batch quantity of zero or less adds no entries, so that batch gets
                            // no group.
                            for (int i = 0; i < batch.Quantity; i++)
                            {
                                if (_serialNumberByItems.ContainsKey(key))
                                {
                                    _serialNumberByItems[key].Add(new SerialNumberViewModel(_stockFlow, documentType, d, batch.Guid) { FindItemSerialNumber = ExistItemSerialNumber });
                                }
                                else
                                {
                                    _serialNumberByItems.Add(key, new ObservableCollection<SerialNumberViewModel>() { new SerialNumberViewModel(_stockFlow, documentType, d, batch.Guid) { FindItemSerialNumber = ExistItemSerialNumber } });

                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region Without batches
                        // No serial numbers and no batches: d.Quantity empty entries under the
                        // detail's key; a quantity of zero or less leaves the detail with no
                        // group.
                        for (int i = 0; i < d.Quantity; i++)
                        {
                            if (_serialNumberByItems.ContainsKey(key))
                            {
                                _serialNumberByItems[key].Add(new SerialNumberViewModel(_stockFlow, documentType, d, Guid.Empty) { FindItemSerialNumber = ExistItemSerialNumber });
                            }
                            else
                            {
                                _serialNumberByItems.Add(key, new ObservableCollection<SerialNumberViewModel>() { new SerialNumberViewModel(_stockFlow, documentType, d, Guid.Empty) { FindItemSerialNumber = ExistItemSerialNumber } });

                            }
                        }
                        #endregion

                    }
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers that add to or remove from its collections
        /// change what Save and Validate see.
        /// </summary>
        public Dictionary<SerialNumberInfoKey, ObservableCollection<SerialNumberViewModel>> SerialNumberByItems
        {
            get { return _serialNumberByItems; }
        }

        public Boolean AllowEdit
        {
            get { return _allowEdit; }
        }

        /// <summary>
        /// All detail lists are emptied before any entry's SaveEntity runs, so this order matters;
        /// every detail must have a non-null ListItemSerialNumber or Clear throws.
        /// </summary>
        public void Save()
        {
            foreach (DocumentDetail detail in _details)
            {
                detail.ListItemSerialNumber.Clear();

            }
            foreach (KeyValuePair<SerialNumberInfoKey, ObservableCollection<SerialNumberViewModel>> item in _serialNumberByItems)
            {
                foreach (SerialNumberViewModel viewModel in item.Value)
                {
                    viewModel.SaveEntity(null);
                }
            }
        }

        /// <summary>
        /// Collects errors from all entries, but the first entry whose Error is not empty ends the
        /// scan at once; errors gathered before it stay in the list along with the added translated
        /// message.
        /// </summary>
        public FunctionResponse Validate()
        {
            FunctionResponse fr = new FunctionResponse();

            fr.Success = true;

            foreach (KeyValuePair<SerialNumberInfoKey, ObservableCollection<SerialNumberViewModel>> item in _serialNumberByItems)
            {
                foreach (SerialNumberViewModel viewModel in item.Value)
                {
                    // Error is checked first, so an entry with a pending error is never passed to
                    // its own Validate.
                    if (!string.IsNullOrEmpty(viewModel.Error))
                    {
                        fr.Success = false;
                        fr.ErrorList.Add(Language.Translate(39683));
                        return fr;
                    }
                    else
                    {
                        // The group key is handed over so the entry can check itself against its
                        // component, item, attribute and batch.
                        FunctionResponse serialNumberResponse = viewModel.Validate(item.Key);

                        if (!serialNumberResponse.Success)
                        {
                            fr.Success = false;
                            // Failures do not stop the loop; every later entry is still validated
                            // and its errors appended.
                            fr.ErrorList.AddRange(serialNumberResponse.ErrorList);
                        }
                    }
                }
            }

            return fr;
        }

        /// <summary>
        /// Answers whether a value is already used by another entry. identifier 1 to 3 compares
        /// that identifier, ignoring case, and requires the same serial number type id and, unless
        /// isGlobal, the same ItemKeyId. identifier 4 compares the Guid text exactly. Any other
        /// identifier value never matches. The result is true if any entry matches and is never set
        /// back to false.
        /// </summary>
        public bool ExistItemSerialNumber(String value, Int32 identifier, Int32 serialNumberType, Boolean isGlobal, String itemKeyId, String attributeCode, Guid serialNumberBoxGuid)
        {
            Boolean exist = false;



            // ToList copies the group list, and ForEach runs the lambda once per group.
            _serialNumberByItems.Values.ToList().ForEach(o =>
            {
                foreach (var vm in o)
                {
                    // Skips the entry whose box Guid matches serialNumberBoxGuid, so an entry
                    // doesn't count its own value as a duplicate.
                    if (vm.SerialNumberBoxGuid != serialNumberBoxGuid)
                    {
                        if (identifier == 1)
                        {
                            if (!string.IsNullOrEmpty(vm.ItemSerialNumber.Identifier1))
                            {
                                if (vm.ItemSerialNumber.Identifier1.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (vm.ItemSerialNumber.SerialNumberType.Id == serialNumberType)
                                    {
                                        if (!isGlobal)
                                        {
                                            if (vm.ItemSerialNumber.ItemKeyId == itemKeyId)
                                            {
                                                if ((vm.ItemSerialNumber.ItemKeyId ?? "") == (attributeCode ?? ""))
                                                {
                                                    exist = true;
                                                    // This break leaves only the loop over the current
                                                    // group; ForEach still visits the remaining groups,
                                                    // and exist stays true.
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            exist = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (identifier == 2)
                        {
                            if (!string.IsNullOrEmpty(vm.ItemSerialNumber.Identifier2))
                            {
                                if (vm.ItemSerialNumber.Identifier2.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (vm.ItemSerialNumber.SerialNumberType.Id == serialNumberType)
                                    {
                                        if (!isGlobal)
                                        {
                                            if (vm.ItemSerialNumber.ItemKeyId == itemKeyId)
                                            {
                                                exist = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            exist = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (identifier == 3)
                        {
                            if (!string.IsNullOrEmpty(vm.ItemSerialNumber.Identifier3))
                            {
                                if (vm.ItemSerialNumber.Identifier3.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (vm.ItemSerialNumber.SerialNumberType.Id == serialNumberType)
                                    {
                                        if (!isGlobal)
                                        {
                                            if (vm.ItemSerialNumber.ItemKeyId == itemKeyId)
                                            {
                                                exist = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            exist = true;
                                            break;
                                        }

                                    }
                                }
                            }
                        }
                        else if (identifier == 4)
                        {
                            // Guid.ToString gives lower-case hex with hyphens, so a value in
                            // another format or case is not a match.
                            if (vm.ItemSerialNumber.Guid.ToString() == value)
                            {
                                exist = true;
                                break;
                            }
                        }
                    }
                }
            });
            // The document scan runs even when a match was already found, and it has no box-Guid
            // exclusion, so any stored serial number with the value counts.
            if (_validateAll)
            {
                // Skipped when there is no current document or it has no details.
                if (_currentDocument != null && _currentDocument.Details != null && _currentDocument.Details.Count > 0)
                    _currentDocument.Details.ToList().ForEach(o =>
                    {
                        // Details without a serial list are skipped instead of throwing.
                        if (o.ListItemSerialNumber != null)
                        {
                            foreach (var l in o.ListItemSerialNumber)
                            {
                                if (identifier == 1)
                                {
                                    if (!string.IsNullOrEmpty(l.Identifier1))
                                    {
                                        if (l.Identifier1.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            if (l.SerialNumberType.Id == serialNumberType)
                                            {
                                                if (!isGlobal)
                                                {
                                                    if (l.ItemKeyId == itemKeyId)
                                                    {
                                                        exist = true;
                                                        // As above, the break ends only this detail's list;
                                                        // the other details are still scanned.
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    exist = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (identifier == 2)
                                {
                                    if (!string.IsNullOrEmpty(l.Identifier2))
                                    {
                                        if (l.Identifier2.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            if (l.SerialNumberType.Id == serialNumberType)
                                            {
                                                if (!isGlobal)
                                                {
                                                    if (l.ItemKeyId == itemKeyId)
                                                    {
                                                        exist = true;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    exist = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (identifier == 3)
                                {
                                    if (!string.IsNullOrEmpty(l.Identifier3))
                                    {
                                        if (l.Identifier3.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            if (l.SerialNumberType.Id == serialNumberType)
                                            {
                                                if (!isGlobal)
                                                {
                                                    if (l.ItemKeyId == itemKeyId)
                                                    {
                                                        exist = true;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    exist = true;
                                                    break;
                                                }

                                            }
                                        }
                                    }
                                }
                                else if (identifier == 4)
                                {
                                    if (l.Guid.ToString() == value)
                                    {
                                        exist = true;
                                        break;
                                    }
                                }
                            }
                        }
                    });
            }
            return exist;
        }

        /// <summary>
        /// Returns the CancellationTokenSource of the waiting dialog it opened most recently. The
        /// earlier dialog is cancelled and disposed before the option prompt, and a new one is
        /// opened after it, so the caller must cancel the returned one.
        /// </summary>
        public System.Threading.CancellationTokenSource AutoFill()
        {
            bool isFirst = true;
            var c = MessageDispatcher.ShowWaitingDialog(Language.Translate(42759), true);

            // Only the first group where filling takes place is filled. Once a value has been
            // written, isFirst is false and the next group ends the method. An empty collection
            // also ends the method at once.
            foreach (KeyValuePair<SerialNumberInfoKey, ObservableCollection<SerialNumberViewModel>> item in _serialNumberByItems)
            {
                if (item.Value.Count > 0 & isFirst)
                {
                    var options = new List<MessageMultipleOption>();
                    List<MessageMultipleOption> indentifierSelected = null;
                    // Identifier1 is always offered; Identifier2 and 3 are offered only when the
                    // serial number type of the group's first entry uses them.
                    options.Add(new MessageMultipleOption(1, true, item.Value[0].ItemSerialNumber.SerialNumberType.Identifier1));
                    if (item.Value[0].ItemSerialNumber.SerialNumberType.UseIdentifier2)
                        options.Add(new MessageMultipleOption(2, false, item.Value[0].ItemSerialNumber.SerialNumberType.Identifier2));
                    if (item.Value[0].ItemSerialNumber.SerialNumberType.UseIdentifier3)
                        options.Add(new MessageMultipleOption(3, false, item.Value[0].ItemSerialNumber.SerialNumberType.Identifier3));
                    Boolean finish = false;

                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        // A gap is an entry with an empty Identifier1 right after one with a
                        // value; filling starts there. The gap is judged on Identifier1 alone,
                        // even when other identifiers are chosen.
                        if (string.IsNullOrEmpty(item.Value[i].Identifier1) && i > 0 && !string.IsNullOrEmpty(item.Value[i - 1].Identifier1))
                        {
                            // The user is only asked when more than one identifier is offered;
                            // otherwise indentifierSelected stays null and only Identifier1 is
                            // filled.
                            if (options.Count > 1)
                            {
                                if (c != null)
                                {
                                    c.Cancel();
                                    c.Dispose();
                                }
                                indentifierSelected = MessageDispatcher.ShowMultipleOptionsMessage(true, Language.Translate(42760), Language.Translate(42761), options);
                                c = MessageDispatcher.ShowWaitingDialog(Language.Translate(42759), true);
                            }

                            // An empty selection means the user chose nothing, so nothing is
                            // filled.
                            if (indentifierSelected != null && indentifierSelected.Count == 0)
                            {
                                return c;
                            }

                            // Fills each following entry from the one before it; the first entry
                            // that is already set, or whose predecessor is empty, ends the whole
                            // method.
                            for (int o = i; o < item.Value.Count; o++)
                            {
                                if (indentifierSelected == null)
                                {
                                    if (string.IsNullOrEmpty(item.Value[o].Identifier1) & !string.IsNullOrEmpty(item.Value[o - 1].Identifier1))
                                    {
                                        item.Value[o].Identifier1 = IncrementValue(item.Value[o - 1].Identifier1, ref finish);
                                        item.Value[o].RaisePropertyChanged("Identifier1");
                                        // finish means the previous value could not be increased
                                        // without growing, for example "Z9"; the entry then holds
                                        // an empty string and filling stops.
                                        if (finish)
                                        {
                                            return c;
                                        }
                                        else
                                        {
                                            isFirst = false;
                                        }
                                    }
                                    else
                                    {
                                        return c;
                                    }
                                }
                                else
                                {
                                    // Each chosen identifier is filled in turn on the same entry;
                                    // if any of them is already set on that entry, the method
                                    // returns even though others may have been filled.
                                    foreach (var optionSelected in indentifierSelected)
                                    {
                                        if (optionSelected.Id == 1)
                                        {
                                            if (string.IsNullOrEmpty(item.Value[o].Identifier1) & !string.IsNullOrEmpty(item.Value[o - 1].Identifier1))
                                            {
                                                item.Value[o].Identifier1 = IncrementValue(item.Value[o - 1].Identifier1, ref finish);
                                                item.Value[o].RaisePropertyChanged("Identifier1");
                                                if (finish)
                                                {
                                                    return c;
                                                }
                                                else
                                                {
                                                    isFirst = false;
                                                }
                                            }
                                            else
                                            {
                                                return c;
                                            }
                                        }
                                        else if (optionSelected.Id == 2)
                                        {
                                            if (string.IsNullOrEmpty(item.Value[o].Identifier2) & !string.IsNullOrEmpty(item.Value[o - 1].Identifier2))
                                            {
                                                item.Value[o].Identifier2 = IncrementValue(item.Value[o - 1].Identifier2, ref finish);
                                                item.Value[o].RaisePropertyChanged("Identifier2");
                                                if (finish)
                                                {
                                                    return c;
                                                }
                                                else
                                                {
                                                    isFirst = false;
                                                }
                                            }
                                            else
                                            {
                                                return c;
                                            }
                                        }
                                        else if (optionSelected.Id == 3)
                                        {
                                            if (string.IsNullOrEmpty(item.Value[o].Identifier3) & !string.IsNullOrEmpty(item.Value[o - 1].Identifier3))
                                            {
                                                item.Value[o].Identifier3 = IncrementValue(item.Value[o - 1].Identifier3, ref finish);
                                                item.Value[o].RaisePropertyChanged("Identifier3");
                                                if (finish)
                                                {
                                                    return c;
                                                }
                                                else
                                                {
                                                    isFirst = false;
                                                }
                                            }
                                            else
                                            {
                                                return c;
                                            }
                                        }
                                    }
                                }
                            }


                        }
                    }
                }
                else
                {
                    return c;
                }
            }
            return c;
        }

        /// <summary>
        /// Counts a value on by one, right to left, like an odometer: "A19" gives "A20", "az" gives
        /// "ba", and "A-9" gives "B-0" because characters that are neither letters nor digits pass
        /// the carry on unchanged. When the leftmost letter or digit wraps, isFinish is set and an
        /// empty string is returned instead of the wrapped value. identifier must not be null;
        /// AutoFill only passes non-empty values.
        /// </summary>
        private string IncrementValue(string identifier, ref bool isFinish)
        {
            // Makes a separate char array, so the increment can change characters in place without
            // touching the string.
            char[] identifierToArray = identifier.ToList().ToArray();

            for (int i = identifierToArray.Length - 1; i >= 0; i--)
            {
                // IncremetChar returns false once a character was increased without a carry, which
                // ends the walk.
                if (!IncremetChar(identifierToArray, i, ref isFinish))
                    break;
            }

            string serialNn = "";

            if (!isFinish)
                serialNn = string.Join("", identifierToArray);

            return serialNn;
        }

        /// <summary>
        /// Changes serialN[i] in place and returns true when the carry must move one place to the
        /// left. Letters below Z or z and digits below 9 go up by one. Z, z and 9 wrap to A, a and
        /// 0 and carry on; at index 0 the wrap instead sets isFinish and returns false.
        /// </summary>
        private bool IncremetChar(char[] serialN, int i, ref bool isFinish)
        {
            Boolean c = true;
            if (char.IsLetter(serialN[i]) && serialN[i] != 'Z' && serialN[i] != 'z')
            {
                serialN[i]++;
                c = false;
            }

            else if (char.IsNumber(serialN[i]) && serialN[i] != '9')
            {
                // The digit is parsed and written back, so '3' becomes '4'.
                Int32 plus = int.Parse(serialN[i].ToString()) + 1;
                serialN[i] = Convert.ToChar(plus.ToString());
                c = false;

            }
            else if (serialN[i] == 'Z')
            {
                serialN[i] = 'A';
                // A wrap at the leftmost position means the value has run out of room, for example
                // "Z" or "9", so the caller gets isFinish.
                if (i == 0)
                {
                    isFinish = true;
                    c = false;
                }
            }
            else if (serialN[i] == 'z')
            {
                serialN[i] = 'a';
                if (i == 0)
                {
                    isFinish = true;
                    c = false;
                }
            }
            else if (serialN[i] == '9')
            {
                serialN[i] = '0';
                if (i == 0)
                {
                    isFinish = true;
                    c = false;
                }
            }
            return c;

        }

    }

    /// <summary>
    /// Identifies one group of serial number entries; SerialNumberInfoKeyComparer compares only
    /// four of its fields, while the rest is carried along for display and batch lookup.
    /// </summary>
    public class SerialNumberInfoKey
    {
        /// <summary>Which value of a serial number a search or check is about (the code or one of its identifiers).</summary>
        public const int Code = 0;
        /// <summary>
        /// Values 1 to 3 match the identifier argument taken by ExistItemSerialNumber and the
        /// option ids used by AutoFill; Code (0) is not handled by either of them.
        /// </summary>
        public const int Identifier1 = 1;
        public const int Identifier2 = 2;
        public const int Identifier3 = 3;

        private String _componentBelongs;
        /// <summary>
        /// Part of key equality; set from a component detail or from each stored serial number.
        /// </summary>
        public String ComponentBelongs
        {
            get { return _componentBelongs; }
            set { _componentBelongs = value; }
        }

        private String _itemKeyId;
        public String ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        /// <summary>
        /// Carried for display only; two keys with different descriptions but the same compared
        /// fields are the same group.
        /// </summary>
        private String _itemDescription;
        public String ItemDescription
        {
            get { return _itemDescription; }
            set { _itemDescription = value; }
        }

        private String _attributeKey;

        public String AttributeKey
        {
            get { return _attributeKey; }
            set { _attributeKey = value; }
        }

        /// <summary>
        /// Copied from the detail together with AttributeKey but left out of equality and hashing.
        /// </summary>
        private String _attributeHolder;

        public String AttributeHolder
        {
            get { return _attributeHolder; }
            set { _attributeHolder = value; }
        }

        private Guid _batchGuid;

        public Guid BatchGuid
        {
            get { return _batchGuid; }
            set { _batchGuid = value; }
        }

        /// <summary>
        /// Filled together with BatchGuid from the batch; only the Guid decides which group an
        /// entry joins.
        /// </summary>
        private String _batchKeyId;

        public String BatchKeyId
        {
            get { return _batchKeyId; }
            set { _batchKeyId = value; }
        }

        /// <summary>
        /// True when AttributeKey has text; details without AttributesInfo leave it null.
        /// </summary>
        public Boolean HaveAttribute
        {
            get { return !String.IsNullOrEmpty(_attributeKey); }
        }

        /// <summary>
        /// Keys for details without batches keep the default Guid.Empty, so this is false for them.
        /// </summary>
        public Boolean HaveBatch
        {
            get
            {
                if (_batchGuid != null && _batchGuid != Guid.Empty)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// True once ComponentBelongs has text, whether it came from the detail or from a serial
        /// number.
        /// </summary>
        public Boolean IsComponent
        {
            get
            {
                if (string.IsNullOrEmpty(ComponentBelongs))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }

    /// <summary>
    /// Lets keys created separately, including the JSON copies made in the constructor, find the
    /// same dictionary entry when their compared fields match.
    /// </summary>
    public class SerialNumberInfoKeyComparer : IEqualityComparer<SerialNumberInfoKey>
    {
        public bool Equals(SerialNumberInfoKey x, SerialNumberInfoKey y)
        {
            // ItemKeyId and AttributeKey are compared as plain strings, so case differences make
            // different groups.
            return x.ComponentBelongs == y.ComponentBelongs && x.ItemKeyId == y.ItemKeyId && x.AttributeKey == y.AttributeKey && x.BatchGuid == y.BatchGuid;

        }

        /// <summary>
        /// Joins the same four fields used by Equals with underscores, so keys that are equal
        /// always hash alike; a null string joins as empty.
        /// </summary>
        public int GetHashCode(SerialNumberInfoKey obj)
        {
            return (obj.ComponentBelongs + "_" + obj.ItemKeyId + "_" + (obj.AttributeKey == null ? "" : obj.AttributeKey.ToString()) + "_" + obj.BatchGuid.ToString()).GetHashCode();
        }
    }

    /// <summary>
    /// Pairs an action name with a group name, both given to the constructor and changeable later
    /// through the properties.
    /// </summary>
    public class ActionGroup
    {
        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
        private string _group;

        public string Group
        {
            get { return _group; }
            set { _group = value; }
        }

        public ActionGroup(string action, string group)
        {
            _action = action;
            _group = group;
        }

    }
}
