/*
 * Collects item detail rows for a spreadsheet-style import in an in-memory list; nothing is
 * written to storage here. GetFields offers the importable fields, and the externally set Config
 * chooses which of them are mapped. GetColumns builds grid columns for the mapped fields. Parse
 * turns each DataRow into a new ItemDetailImport and resolves attribute custom values into
 * attribute elements, Validate checks KeyId, and Save appends the row to the list. Config must be
 * assigned before GetColumns or Parse is called, since both read Config.Fields without a null
 * check.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using System.Windows.Forms;
using RalnoRa.GC.Core.ViewModel;
using System.Collections.ObjectModel;
using System.Collections;
using System.Data;

namespace RalnoRa.GC.Core.Presenter
{
	public class ItemDetailImportPresenter : PresenterBase<ItemDetailImport>, ISwiftImport
    {
        /// <summary>
        /// Only storage for imported rows. GetAll and GetEntityList hand out this same instance, so
        /// callers see later additions through references they already hold.
        /// </summary>
        private readonly List<ItemDetailImport> _listItemDetailImport = new List<ItemDetailImport>();

        public ItemDetailImportPresenter()
		{
        }
        public List<ItemDetailImport> ListItemDetailImport
        {
            get { return _listItemDetailImport; }
        }

        /// <summary>
        /// Rows cannot be deleted from the import list; every call throws NotSupportedException.
        /// </summary>
        public override bool Delete(ItemDetailImport value)
        {
            throw new NotSupportedException();
        }

        public override bool Delete(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the live list rather than a copy; LoadFullData has no effect.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            return _listItemDetailImport;
        }

        public override List<ItemDetailImport> GetEntityList(bool LoadFullData = false)
        {
            return _listItemDetailImport;
        }

        /// <summary>
        /// Only new rows are appended. A call with isNew false changes nothing but still reports
        /// success, so updates are silently accepted.
        /// </summary>
        public override bool Save(ItemDetailImport value, bool isNew)
        {
            if (_listItemDetailImport != null && isNew)
            {
                _listItemDetailImport.Add(value);
            }
            return true;
        }

        /// <summary>
        /// A value of another type makes the cast throw InvalidCastException; a null value passes
        /// the cast and goes to the typed overload unchanged.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return Save((ItemDetailImport)value, isNew);
        }

        #region ISwiftImport

        public Type ModelType => typeof(ItemDetailImport);

        public PresenterBase Presenter => this;

        public SwiftImportConfig Config { get; set; }
        public SwiftImportDataSource Source { get; set; }

        /// <summary>
        /// Emits one column per configured field that has a non-empty DataHeader and names a
        /// property of ItemDetailImport. VisibleIndex is the column's position in the result, so
        /// skipped fields leave no gaps: for mapped fields A, B (no header), C, the result is A at
        /// 0 and C at 1.
        /// </summary>
        public ObservableCollection<Framework.Column> GetColumns()
        {
            ObservableCollection<Framework.Column> lstCol = new ObservableCollection<Framework.Column>();

            List<ImportDataField> lstFields = Config.Fields;
            System.ComponentModel.PropertyDescriptorCollection props = System.ComponentModel.TypeDescriptor.GetProperties(typeof(ItemDetailImport));
            for (int i = 0; i < lstFields.Count; i++)
            {
                if (!string.IsNullOrEmpty(lstFields[i].DataHeader))
                {
                    // Find is called with ignoreCase true, so a field name whose case differs from
                    // the property name still matches here.
                    System.ComponentModel.PropertyDescriptor prop = props.Find(lstFields[i].FieldName, true);
                    if (prop != null)
                    {
                        // Reflection's GetProperty is case-sensitive, so a case-mismatched name
                        // yields null here and drops to the fallback below, which builds a plain
                        // 100-wide column from the descriptor.
                        var info = prop.ComponentType.GetProperty(lstFields[i].FieldName);
                        if (info != null)
                        {
                            var colInfo = info.GetColumn();
                            // When GetColumn returns null the field gets no column at all; the
                            // fallback applies only when the property lookup failed.
                            if (colInfo != null)
                            {
                                colInfo.VisibleIndex = lstCol.Count;
                                lstCol.Add(colInfo);
                            }
                        }
                        else
                        {
                            string propDisplayName = prop.GetPropertyDisplayName(false);
                            Column col = new Column(true)
                            {
                                FieldName = prop.Name,
                                FieldCaption = propDisplayName,
                                PropertyType = prop.PropertyType,
                                Width = 100,
                                VisibleIndex = lstCol.Count
                            };
                            lstCol.Add(col);
                        }
                    }
                }
            }
            return lstCol;
        }

        public List<ImportDataField> GetFields()
        {
            // Copied into a new list so the caller can change it without touching the sequence the
            // extension returned.
            return new List<ImportDataField>(typeof(ItemDetailImport).GetSwiftImportFields(true, true));
        }

        public object Parse(DataRow tableRow, out bool isNew)
        {
            // Every parsed row counts as new, so Save appends each one.
            isNew = true;
            var newItem = new ItemDetailImport();
            var lstFields = Config.Fields;
            // Fills newItem from the row using the mapped fields; the CustomValues entries read
            // below are whatever this call leaves there.
            SwiftImportApplyViewModel.SetValues(typeof(ItemDetailImport), tableRow, lstFields, newItem);

            // process custom attributes values
            // custom values contain AttributeId_X or AttributeValueId_X as keys
            if (newItem.CustomValues != null && newItem.CustomValues.Count > 0)
            {
                var attId = string.Empty;
                var attValue = string.Empty;

                ItemBE item = null;
                ItemAttribute iAttribute = null;

                // With a known KeyId, attribute ids and values are checked against that item's own
                // AttributeInfo. Otherwise the global attribute dictionary is used, so an unknown
                // item can still get attributes.
                if (newItem.KeyId != null && GlobalVars.GlobalDictionaryItems.ContainsKey(newItem.KeyId))
                {
                    item = GlobalVars.GlobalDictionaryItems[newItem.KeyId];
                }

                // Holds at most one element per attribute id. A later entry for the same attribute
                // overwrites the value id: if AttributeId_7 and AttributeValueId_7 both resolve,
                // the entry enumerated last wins.
                var attributes = new List<ItemAttributeElement>();
                foreach (var customField in newItem.CustomValues)
                {
                    if (item != null)
                    {
                        // Keys ending in "AttributeValueId_" do not contain "AttributeId_", so the
                        // two key kinds cannot be confused. Here the cell holds the value's
                        // display text.
                        if (customField.Key.Contains("AttributeId_"))
                        {
                            attId = customField.Key.Replace("AttributeId_", string.Empty);
                            attValue = customField.Value?.ToString();
                            // Blank cells are skipped, so an empty cell leaves the attribute unset
                            // instead of clearing it.
                            if (item.AttributeInfo != null && !string.IsNullOrWhiteSpace(attValue))
                            {
                                // The key suffix is compared as text with Id.ToString(), so a
                                // suffix of "07" does not match attribute 7 in this branch.
                                iAttribute = item.AttributeInfo.Attributes.Find(x => x.Id.ToString() == attId);
                                if (iAttribute != null)
                                {
                                    // The text comparison ignores case under the invariant
                                    // culture, so "red" selects a value stored as "Red".
                                    var value = iAttribute.Values.FirstOrDefault(x => string.Equals(x.Value, attValue, StringComparison.InvariantCultureIgnoreCase));
                                    if (value != null)
                                    {
                                        var attribute = attributes.Find(x => x.ItemAttributeId == iAttribute.Id);
                                        if (attribute == null)
                                        {
                                            attribute = new ItemAttributeElement()
                                            {
                                                ItemAttributeId = iAttribute.Id,
                                                ItemAttributeValueId = value.Id
                                            };
                                            attributes.Add(attribute);
                                        }
                                        else
                                        {
                                            attribute.ItemAttributeValueId = value.Id;
                                        }
                                    }
                                }
                            }
                        }
                        else if (customField.Key.Contains("AttributeValueId_"))
                        {
                            // For this key kind the cell holds the value's id, again compared as
                            // text, so "12" matches value id 12 but "12.0" does not.
                            attId = customField.Key.Replace("AttributeValueId_", string.Empty);
                            attValue = customField.Value?.ToString();
                            if (item.AttributeInfo != null && !string.IsNullOrWhiteSpace(attValue))
                            {
                                iAttribute = item.AttributeInfo.Attributes.Find(x => x.Id.ToString() == attId);
                                if (iAttribute != null)
                                {
                                    var value = iAttribute.Values.FirstOrDefault(x => x.Id.ToString() == attValue);
                                    if (value != null)
                                    {
                                        var attribute = attributes.Find(x => x.ItemAttributeId == iAttribute.Id);
                                        if (attribute == null)
                                        {
                                            attribute = new ItemAttributeElement()
                                            {
                                                ItemAttributeId = iAttribute.Id,
                                                ItemAttributeValueId = value.Id
                                            };
                                            attributes.Add(attribute);
                                        }
                                        else
                                        {
                                            attribute.ItemAttributeValueId = value.Id;
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        if (customField.Key.Contains("AttributeId_"))
                        {
                            // Without a known item, the suffix must parse as an int and be present
                            // in GlobalDicItemAttribute. int.TryParse accepts "07" as 7, unlike
                            // the text match in the item branch.
                            if (int.TryParse(customField.Key.Replace("AttributeId_", string.Empty), out var value) && GlobalVars.GlobalDicItemAttribute.TryGetValue(value, out iAttribute))
                            {
                                attValue = customField.Value?.ToString();
                                var xvalue = iAttribute.Values.FirstOrDefault(x => string.Equals(x.Value, attValue, StringComparison.InvariantCultureIgnoreCase));
                                if (xvalue != null)
                                {
                                    var attribute = attributes.Find(x => x.ItemAttributeId == iAttribute.Id);
                                    if (attribute == null)
                                    {
                                        attribute = new ItemAttributeElement()
                                        {
                                            ItemAttributeId = iAttribute.Id,
                                            ItemAttributeValueId = xvalue.Id
                                        };
                                        attributes.Add(attribute);
                                    }
                                    else
                                    {
                                        attribute.ItemAttributeValueId = xvalue.Id;
                                    }
                                }
                            }
                        }
                        else if (customField.Key.Contains("AttributeValueId_"))
                        {
                            // The same lookup as above; the cell's text is then matched against
                            // value ids instead of value texts.
                            if (int.TryParse(customField.Key.Replace("AttributeValueId_", string.Empty), out var value) && GlobalVars.GlobalDicItemAttribute.TryGetValue(value, out iAttribute))
                            {
                                attValue = customField.Value?.ToString();
                                var xvalue = iAttribute.Values.FirstOrDefault(x => x.Id.ToString() == attValue);
                                if (xvalue != null)
                                {
                                    var attribute = attributes.Find(x => x.ItemAttributeId == iAttribute.Id);
                                    if (attribute == null)
                                    {
                                        attribute = new ItemAttributeElement()
                                        {
                                            ItemAttributeId = iAttribute.Id,
                                            ItemAttributeValueId = xvalue.Id
                                        };
                                        attributes.Add(attribute);
                                    }
                                    else
                                    {
                                        attribute.ItemAttributeValueId = xvalue.Id;
                                    }
                                }
                            }
                        }

                    }
                }
                // Attributes is assigned only when at least one entry resolved; otherwise it keeps
                // whatever SetValues or the constructor left.
                if (attributes.Count > 0)
                {
                    newItem.Attributes = attributes;
                }
            }

            return newItem;
        }

        public bool ShowMessages => false;

        /// <summary>
        /// Collects every error instead of stopping at the first. A null KeyId gives only message
        /// 40041, because the length check is guarded. A 30-character KeyId gives only 40042. A
        /// null or non-ItemDetailImport object gives 44871.
        /// </summary>
        public FunctionResponse Validate(object obj)
        {
            FunctionResponse _response = new FunctionResponse();
            ItemDetailImport value = obj as ItemDetailImport;

            if (value != null)
            {
                if (string.IsNullOrWhiteSpace(value.KeyId))
                    _response.ErrorList.Add(Language.Translate(40041));

                if (value.KeyId != null && value.KeyId.Length > 25)
                {
                    _response.ErrorList.Add(Language.Translate(40042));
                }
            }
            else
            {
                _response.ErrorList.Add(Language.Translate(44871));
            }

            // Success is set true only when no error was recorded; otherwise it keeps the value
            // the new FunctionResponse started with.
            if (_response.ErrorList.Count == 0)
                _response.Success = true;

            return _response;
        }

        #endregion
    }
}
