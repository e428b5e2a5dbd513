/*
 * Holds the state behind a wizard step that turns the rows of a report into item import lines.
 * Assigning Report reads the report's columns or properties and sorts them into candidate item,
 * attribute, quantity and price fields. It keeps earlier selections where the new report still
 * offers them, and the Mapping properties then hold the user's choices. CalcResults walks the
 * report's values with those choices and splits them into Items and ItemsError. Changing any field
 * list or selection through its property clears both result collections, so CalcResults must run
 * again after the last change, and Report must be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Reports.Model;
using DevExpress.Xpf.Grid;
using System.Reflection;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Wizard
{
    /// <MetaDataID>{eb64a1c4-5862-4575-9a9a-5c4b04e27141}</MetaDataID>
    public class ItemReportFieldsMappingWizardObject : IWizardObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <MetaDataID>{bcc2637f-86ce-46b0-a1d9-dc5de96ea9a4}</MetaDataID>
        private ReportViewModel _report;
        /// <MetaDataID>{77afe995-05f7-4788-98ad-c6e48db8ca35}</MetaDataID>
        private bool _returnLines;

        /// <MetaDataID>{08b577a1-249a-48d6-a221-cd2231eaa4b7}</MetaDataID>
        private Dictionary<Tuple<ItemDetailReportMapping.EntityFieldMapping, string>, string> _itemFields;

        /// <MetaDataID>{22b08adb-9968-472f-985d-5a21182ac5ac}</MetaDataID>
        private Dictionary<string, string> _attributesFields;


        /// <MetaDataID>{9fe63793-ff5b-41ec-9a16-39c7de03eb63}</MetaDataID>
        private Dictionary<string, string> _quantityFields;
        /// <MetaDataID>{37dc4c37-d9a8-43b9-8d8e-ea926afbca5d}</MetaDataID>
        private Dictionary<string, string> _priceFields;

        /// <MetaDataID>{ef937428-f939-45d3-910e-38c45d135702}</MetaDataID>
        private List<ItemDetailImport> _items;
        /// <MetaDataID>{57b71592-dc1d-47c5-86c3-2f7a510c346d}</MetaDataID>
        private Dictionary<ItemDetailImport, string> _itemsError;

        /// <MetaDataID>{d5332a16-d8ae-417c-97cd-83cf9dfc8d04}</MetaDataID>
        private Tuple<ItemDetailReportMapping.EntityFieldMapping, string> _itemMapping;
        /// <MetaDataID>{86350cc4-72f3-4711-90ff-8dcae6785a01}</MetaDataID>
        private string _attributesMapping;
        /// <MetaDataID>{b57e3ac9-0959-461b-9517-e3b1ebe09c80}</MetaDataID>
        private string _quantityMapping;
        /// <MetaDataID>{a87b1722-2a99-496c-8748-974f4654b195}</MetaDataID>
        private string _priceMapping;
		/// <summary>Constructor</summary>
		public ItemReportFieldsMappingWizardObject(WizardBarItem barItem, bool returnLines = false):this(barItem == null?"":barItem.KeyId)
		{
			// The chained constructor has already set KeyId from the bar item, or to an empty
			// string when barItem is null; ReturnLines is fixed here because the property has no
			// setter.
			this.BarItem = barItem;
			_returnLines = returnLines;
			
		}

		/// <summary>Constructor</summary>
		public ItemReportFieldsMappingWizardObject(string keyId)
            : base()
		{
            // Only KeyId is set here; BarItem stays null and ReturnLines stays false when this
            // constructor is called directly.
            this.KeyId = keyId;
		}


		/// <summary>Creates the slide.</summary>
		public IWizardSlide CreateNew()
		{ 
			// Each call builds a new slide bound to this same object, so every slide made from it
			// shares its field lists, selections and results.
			return new ItemReportFieldsMappingWizardSlide(this);
		}


		/// <summary>Gets the type of the slide.</summary>
		public Type GetSlideType()
		{
			// Gives the slide type without building a slide; it is the same type CreateNew
			// instantiates.
			return typeof(ItemReportFieldsMappingWizardSlide);
		}


		/// <summary>Gets or sets the keyid of this wizard object.</summary>
		public string KeyId { get; set; }


		/// <summary>Gets or sets the bar item.</summary>
		public WizardBarItem BarItem { get; set; }

        /// <MetaDataID>{6ed68e73-bd01-4d38-98fc-9f76e67c57a4}</MetaDataID>
        public ReportViewModel Report
        {
            get
            {
                return _report;
            }
            set
            {
                // Null, or the report already held, is ignored, so reassigning the current report
                // neither rebuilds the field lists nor resets the selections.
                if (value != null && _report != value)
                {
                    _report = value;
                    // Called on the new model before any of its fields are read and before
                    // listeners hear of the change.
                    _report.Model.UpdateValuesWithVisibleData();
                    RaisePropertyChanged("Report");
                    _itemFields = new Dictionary<Tuple<ItemDetailReportMapping.EntityFieldMapping, string>, string>();
                    // Attribute, quantity and price lists each start with the "@" entry, which
                    // CalcResults treats as no field chosen. Dictionary.Add throws on a repeated
                    // key, so a field or property named "@", or two fields with the same name in
                    // one list, raises an ArgumentException here.
                    _attributesFields = new Dictionary<string, string>() { { "@", Language.Translate(32248 /*No attributes*/) } };
                    _quantityFields = new Dictionary<string, string>() { { "@", Language.Translate(32248/*No attributes*/) } };
                    _priceFields = new Dictionary<string, string>() { { "@", Language.Translate(32248/*No attributes*/) } };
                    // The old selections are captured before the lists are rebuilt so they can be
                    // restored below when the new report offers the same field.
                    var previousItemMapping = _itemMapping;
                    var previousAttributesMapping = _attributesMapping;
                    var previousQuantityMapping = _quantityMapping;
                    var previousPriceMapping = _priceMapping;

                    // Three kinds of model are handled: a DynamicReport is read from its data
                    // field descriptions; a model whose row type is assignable to
                    // ItemAttributesHolder, and any other model, are read by reflection over the
                    // row type's public properties.
                    if (_report.Model is DynamicReport)
                    {
                        DynamicReport dynamicReport = (DynamicReport)_report.Model;
                        // After the cast dynamicReport cannot be null, but Data or Fields can; in
                        // that case each list keeps only the "@" entry added above.
                        if (dynamicReport != null && dynamicReport.Data != null && dynamicReport.Data.Fields != null)
                        {
                            foreach (var @field in dynamicReport.Data.Fields)
                            {
                                // An empty or null caption falls back to the field name.
                                string fieldCaption = string.IsNullOrEmpty(@field.Caption) ? @field.Name : @field.Caption;
                                // ItemBE fields map as ItemKeyId and ItemBarcodeBE fields as
                                // Barcode. This test is independent of the type test below, so a
                                // string field can be listed both as an item field and as an
                                // attribute field.
                                if (@field.EntityType == typeof(ItemBE))
                                    _itemFields.Add(new Tuple<ItemDetailReportMapping.EntityFieldMapping, string>(ItemDetailReportMapping.EntityFieldMapping.ItemKeyId, @field.Name), fieldCaption);
                                else if (@field.EntityType == typeof(ItemBarcodeBE))
                                    _itemFields.Add(new Tuple<ItemDetailReportMapping.EntityFieldMapping, string>(ItemDetailReportMapping.EntityFieldMapping.Barcode, @field.Name), fieldCaption);

                                // String fields become attribute candidates; int, long, decimal,
                                // double and float fields go to both the quantity and the price
                                // list, so one numeric column can serve either role. Fields of
                                // other types are not offered at all.
                                if (@field.FieldType == typeof(string))
                                    _attributesFields.Add(@field.Name, fieldCaption);
                                else if (@field.FieldType == typeof(int) || @field.FieldType == typeof(long) || @field.FieldType == typeof(decimal) || @field.FieldType == typeof(double) || @field.FieldType == typeof(float))
                                {
                                    _quantityFields.Add(@field.Name, fieldCaption);
                                    _priceFields.Add(@field.Name, fieldCaption);
                                }
                            }
                        }
                    }
                    else if (typeof(ItemAttributesHolder).IsAssignableFrom(_report.Model.ValuesType))
                    {
                        // No attribute candidates are added on this path, so the attribute list
                        // keeps only "@"; CalcResults takes each row's own Attributes instead.
                        var properties = _report.Model.ValuesType.GetProperties();
                        foreach (var pi in properties)
                        {
                            bool isItemField = false;
                            bool isQuantityField = false;
                            bool isPriceField = false;

                            string fieldCaption = pi.Name;
                            // When several DisplayNameLocalized attributes exist the last one read
                            // wins. The flags follow the else-if chain, so each attribute counts
                            // only for the first kind it matches.
                            var attributes = pi.GetCustomAttributes(false);
                            foreach (var attribute in attributes)
                            {
                                if (attribute is DisplayNameLocalized)
                                {
                                    fieldCaption = ((DisplayNameLocalized)attribute).DisplayName;
                                }
                                else if (attribute is EntityTypeAttribute && ((EntityTypeAttribute)attribute).EntityType == typeof(ItemBE))
                                    isItemField = true;
                                else if (attribute is QuantityCellTemplateAttribute)
                                    isQuantityField = true;
                                else if (attribute is AmountWithCurrencyFieldCellTemplateAttribute || attribute is AmountCellTemplateAttribute)
                                    isPriceField = true;
                            }

                            // A property takes at most one role, in the order item, quantity,
                            // price; a property marked with an ItemBE entity type and a quantity
                            // template is listed only as an item field. Item fields on this path
                            // always map as ItemKeyId.
                            if (isItemField)
                                _itemFields.Add(new Tuple<ItemDetailReportMapping.EntityFieldMapping, string>(ItemDetailReportMapping.EntityFieldMapping.ItemKeyId, pi.Name), fieldCaption );
                            else if (isQuantityField)
                                _quantityFields.Add(pi.Name, fieldCaption);
                            else if (isPriceField)
                                _priceFields.Add(pi.Name, fieldCaption);
                        }
                    }
                    else
                    {
                        // Properties typed ItemBE or ItemBarcodeBE map as whole entities; all
                        // others are classified by their attributes as in the branch above, with
                        // an ItemBarcodeBE entity-type attribute also accepted as a Barcode field.
                        var properties = _report.Model.ValuesType.GetProperties();
                        foreach (var pi in properties)
                        {
                            string fieldCaption = pi.Name;
                            if (pi.PropertyType == typeof(ItemBE))
                            {
                                var attributes = pi.GetCustomAttributes(typeof(DisplayNameLocalized), false);
                                // The caption is replaced only when exactly one
                                // DisplayNameLocalized is present; otherwise the property name
                                // stays.
                                if (attributes != null && attributes.Length == 1)
                                {
                                    fieldCaption = ((DisplayNameLocalized)attributes[0]).DisplayName;
                                }
                                _itemFields.Add(new Tuple<ItemDetailReportMapping.EntityFieldMapping, string>(ItemDetailReportMapping.EntityFieldMapping.ItemBE, pi.Name), fieldCaption);
                            }
                            else if (pi.PropertyType == typeof(ItemBarcodeBE))
                            {
                                var attributes = pi.GetCustomAttributes(typeof(DisplayNameLocalized), false);
                                if (attributes != null && attributes.Length == 1)
                                {
                                    fieldCaption = ((DisplayNameLocalized)attributes[0]).DisplayName;
                                }
                                _itemFields.Add(new Tuple<ItemDetailReportMapping.EntityFieldMapping, string>(ItemDetailReportMapping.EntityFieldMapping.ItemBarcodeBE, pi.Name), fieldCaption);
                            }
                            else
                            {
                                bool isItemField = false;
                                bool isItemBarcodeField = false;
                                bool isQuantityField = false;
                                bool isPriceField = false;
                                var attributes = pi.GetCustomAttributes(false);
                                foreach (var attribute in attributes)
                                {
                                    if (attribute is DisplayNameLocalized)
                                    {
                                        fieldCaption = ((DisplayNameLocalized)attribute).DisplayName;
                                    }
                                    else if (attribute is EntityTypeAttribute && ((EntityTypeAttribute)attribute).EntityType == typeof(ItemBE))
                                        isItemField = true;
                                    else if (attribute is EntityTypeAttribute && ((EntityTypeAttribute)attribute).EntityType == typeof(ItemBarcodeBE))
                                        isItemBarcodeField = true;
                                    else if (attribute is QuantityCellTemplateAttribute)
                                        isQuantityField = true;
                                    else if (attribute is AmountWithCurrencyFieldCellTemplateAttribute || attribute is AmountCellTemplateAttribute)
                                        isPriceField = true;
                                }
                                // Same one-role rule as above, with barcode fields ranking between
                                // item fields and quantity fields.
                                if (isItemField)
                                    _itemFields.Add(new Tuple<ItemDetailReportMapping.EntityFieldMapping, string>(ItemDetailReportMapping.EntityFieldMapping.ItemKeyId, pi.Name), fieldCaption);
                                else if (isItemBarcodeField)
                                    _itemFields.Add(new Tuple<ItemDetailReportMapping.EntityFieldMapping, string>(ItemDetailReportMapping.EntityFieldMapping.Barcode, pi.Name), fieldCaption);
                                else if (isQuantityField)
                                    _quantityFields.Add(pi.Name, fieldCaption);
                                else if (isPriceField)
                                    _priceFields.Add(pi.Name, fieldCaption);
                            }
                        }
                    }
                    // Listeners are told of the new lists while the Mapping fields still hold the
                    // old selections; those are recomputed and announced afterwards.
                    RaisePropertyChanged("ItemFields");
                    RaisePropertyChanged("AttributesFields");
                    RaisePropertyChanged("QuantityFields");
                    RaisePropertyChanged("PriceFields");

                    // Restoring the item selection tries, in order: the same key (Tuple compares
                    // its components, not the reference); any key with the same field name but
                    // another kind; any key of the same kind; finally the first entry enumerated.
                    // Example: previous (ItemKeyId, "Code") against new fields {(Barcode, "Code"),
                    // (ItemKeyId, "Item")} yields (Barcode, "Code") through the name rule.
                    if (_itemFields.Count > 0)
                    {
                        _itemMapping = null;
                        if (previousItemMapping != null)
                        {
                            if (_itemFields.ContainsKey(previousItemMapping))
                            {
                                _itemMapping = previousItemMapping;
                            }
                            else
                            {
                                var itemMapping = _itemFields.FirstOrDefault(x => x.Key.Item2 == previousItemMapping.Item2);
                                // FirstOrDefault returns a default KeyValuePair, with null key and
                                // value, when nothing matches, so comparing against a new default
                                // detects the no-match case.
                                if (!itemMapping.Equals(new KeyValuePair<Tuple<ItemDetailReportMapping.EntityFieldMapping, string>, string>()))
                                {
                                    _itemMapping = itemMapping.Key;
                                }
                                else
                                {
                                    itemMapping = _itemFields.FirstOrDefault(x => x.Key.Item1 == previousItemMapping.Item1);
                                    if (!itemMapping.Equals(new KeyValuePair<Tuple<ItemDetailReportMapping.EntityFieldMapping, string>, string>()))
                                        _itemMapping = itemMapping.Key;
                                }
                            }
                        }
                        if (_itemMapping == null)
                            _itemMapping = _itemFields.First().Key;
                    }
                    else
                        _itemMapping = null;
                    // Because "@" is always added above, these three lists are never empty here; a
                    // previous selection missing from the new list falls back to the first entry
                    // enumerated.
                    if (_attributesFields.Count > 0)
                    {
                        if (previousAttributesMapping != null && _attributesFields.ContainsKey(previousAttributesMapping))
                            _attributesMapping = previousAttributesMapping;
                        else
                            _attributesMapping = _attributesFields.First().Key;
                    }
                    else
                        _attributesMapping = null;
                    if (_quantityFields.Count > 0)
                    {
                        if (previousQuantityMapping != null && _quantityFields.ContainsKey(previousQuantityMapping))
                            _quantityMapping = previousQuantityMapping;
                        else
                            _quantityMapping = _quantityFields.First().Key;
                    }
                    else
                        _quantityMapping = null;
                    if (_priceFields.Count > 0)
                    {
                        if (previousPriceMapping != null && _priceFields.ContainsKey(previousPriceMapping))
                            _priceMapping = previousPriceMapping;
                        else
                            _priceMapping = _priceFields.First().Key;
                    }
                    else
                        _priceMapping = null;
                    // The selections above were written to the backing fields, so the setters'
                    // clearing of Items and ItemsError did not run; these events only inform
                    // listeners.
                    RaisePropertyChanged("ItemMapping");
                    RaisePropertyChanged("AttributesMapping");
                    RaisePropertyChanged("QuantityMapping");
                    RaisePropertyChanged("PriceMapping");
                }
            }
        }

        /// <summary>Gets whether the report is creating item lines</summary>
        public bool ReturnLines
        {
            get
            {
                return _returnLines;
            }
        }

        /// <MetaDataID>{b0569a27-0506-41e3-bfc8-2f6e7d3955da}</MetaDataID>
        public Dictionary<Tuple<ItemDetailReportMapping.EntityFieldMapping, string>, string> ItemFields
        {
            get
            {
                return _itemFields;
            }
            set
            {
                // Dictionaries are compared by reference, so assigning another instance with equal
                // content still clears the results. The value is stored and the event raised even
                // when nothing changed.
                if (_itemFields != value)
                {
                    _items = null;
                    _itemsError = null;
                }
                _itemFields = value;
                RaisePropertyChanged("ItemFields");
            }
        }

        /// <MetaDataID>{8809c654-92f2-4af2-9f1e-89a2ddf2ea07}</MetaDataID>
        public Tuple<ItemDetailReportMapping.EntityFieldMapping, string> ItemMapping
        {
            get
            {
                return _itemMapping;
            }
            set
            {
                // Tuple has no == overload, so this is a reference test: an equal tuple built
                // elsewhere still clears Items and ItemsError.
                if (_itemMapping != value)
                {
                    _items = null;
                    _itemsError = null;
                }
                _itemMapping = value;
                RaisePropertyChanged("ItemMapping");
            }
        }

        /// <MetaDataID>{0bb449b7-6dbb-425e-bf88-5952458b19f7}</MetaDataID>
        public Dictionary<string, string> AttributesFields
        {
            get
            {
                return _attributesFields;
            }
            set
            {
                if (_attributesFields != value)
                {
                    _items = null;
                    _itemsError = null;
                }
                _attributesFields = value;
                RaisePropertyChanged("AttributesFields");
            }
        }

        /// <MetaDataID>{80e48f04-d52e-4b35-9c7e-1e11b38d44d3}</MetaDataID>
        public string AttributesMapping
        {
            get
            {
                return _attributesMapping;
            }
            set
            {
                // Strings compare by value, so only a different field name clears the results; the
                // event is raised either way.
                if (_attributesMapping != value)
                {
                    _items = null;
                    _itemsError = null;
                }
                _attributesMapping = value;
                RaisePropertyChanged("AttributesMapping");
            }
        }

        /// <MetaDataID>{eb9ab7b9-aa6c-4a24-87e5-b91ba3034eb0}</MetaDataID>
        public Dictionary<string, string> QuantityFields
        {
            get
            {
                return _quantityFields;
            }
            set
            {
                // Same reset rule as the other setters: a new instance drops the results until
                // CalcResults runs again.
                if (_quantityFields != value)
                {
                    _items = null;
                    _itemsError = null;
                }
                _quantityFields = value;
                RaisePropertyChanged("QuantityFields");
            }
        }

        /// <MetaDataID>{1870555f-1cb3-464f-bef7-4b9b15b35e57}</MetaDataID>
        public string QuantityMapping
        {
            get
            {
                return _quantityMapping;
            }
            set
            {
                // Clearing here means Items no longer reflects a quantity field the user has just
                // switched away from.
                if (_quantityMapping != value)
                {
                    _items = null;
                    _itemsError = null;
                }
                _quantityMapping = value;
                RaisePropertyChanged("QuantityMapping");
            }
        }

        /// <MetaDataID>{88ae75c5-8209-4dd7-90d0-0c569f7264ce}</MetaDataID>
        public Dictionary<string, string> PriceFields
        {
            get
            {
                return _priceFields;
            }
            set
            {
                // Reference comparison, as for the other lists.
                if (_priceFields != value)
                {
                    _items = null;
                    _itemsError = null;
                }
                _priceFields = value;
                RaisePropertyChanged("PriceFields");
            }
        }

        /// <MetaDataID>{8d319534-d1d7-4dc9-934e-b99efa805d29}</MetaDataID>
        public string PriceMapping
        {
            get
            {
                return _priceMapping;
            }
            set
            {
                // A different price field name clears both result collections; the same name keeps
                // them.
                if (_priceMapping != value)
                {
                    _items = null;
                    _itemsError = null;
                }
                _priceMapping = value;
                RaisePropertyChanged("PriceMapping");
            }
        }

        /// <MetaDataID>{89e6968c-f7c2-4bb4-9c91-ae2f6c21e3bd}</MetaDataID>
        public List<ItemDetailImport> Items
        {
            get
            {
                // Null until CalcResults builds it, and null again after a changed selection or
                // field list is set through its property, or after CalcResults finds nothing to
                // read.
                return _items;
            }
        }

        /// <MetaDataID>{27ce72b7-c482-4b80-a041-96a35797c3df}</MetaDataID>
        public Dictionary<ItemDetailImport, string> ItemsError
        {
            get
            {
                // Null until CalcResults builds it; each entry pairs a rejected line with its
                // translated message.
                return _itemsError;
            }
        }

        /// <MetaDataID>{fe479b68-69e4-4952-87a0-ed7af5a0a521}</MetaDataID>
        internal void CalcResults()
        {
            // Report must already be set, or reading Report.Model throws a NullReferenceException.
            // Rows are read only when there are values and an item field with a non-empty name is
            // selected.
            if ( Report.Model.Values!=null && Report.Model.Values.Count > 0 && _itemMapping!=null && !String.IsNullOrEmpty(_itemMapping.Item2))
            {
                Report.GetVisibleData();
            }
            // The same test is made again after GetVisibleData, so the lists are built only if
            // values still pass it after that call.
            if (Report.Model.Values != null && Report.Model.Values.Count > 0 && _itemMapping != null && !String.IsNullOrEmpty(_itemMapping.Item2))
            {
                // Fresh collections on each run; results of an earlier run are discarded.
                _items = new List<ItemDetailImport>();
                _itemsError = new Dictionary<ItemDetailImport, string>();
                // Dynamic rows are handled only for ItemKeyId and Barcode selections, the only
                // kinds the dynamic field list built in Report offers; rows under any other kind
                // yield no line.
                if (Report.Model is DynamicReport)
                {
                    // Values of a dynamic report are enumerated as DataRowView, and each column is
                    // read by its field name from the underlying DataRow.
                    foreach (System.Data.DataRowView rowView in Report.Model.Values)
                    {
                        object reportItemDetailValue = rowView.Row[_itemMapping.Item2];
                        // A database null reads as DBNull, whose text is empty, so such rows are
                        // skipped without an error, as are null cells.
                        if (reportItemDetailValue != null && reportItemDetailValue.ToString().Length > 0)
                        {
                            string itemKeyId = reportItemDetailValue.ToString();
                            string errorText = null;

                            // map the item attributes
                            object reportAttributesValue = string.Empty;
                            // Attributes are read only for an ItemKeyId selection with a real
                            // attribute field chosen; otherwise the text stays empty.
                            if (_itemMapping.Item1 == ItemDetailReportMapping.EntityFieldMapping.ItemKeyId && _attributesMapping != "@")
                                reportAttributesValue = rowView.Row[_attributesMapping];


                            // map the field path that holds the quantity value
                            string attributesText = reportAttributesValue.ToString();
                            decimal? quantity = null;
                            // No selection or the "@" placeholder leaves quantity null without an
                            // error. Otherwise the cell text is parsed as a decimal with the
                            // current culture; an empty or DBNull cell, or "abc", sets the
                            // quantity message.
                            if (_quantityMapping != null && _quantityMapping != "@")
                            {
                                decimal tryDecimalValue;
                                object reportQuantityValue = rowView.Row[_quantityMapping];
                                if (reportQuantityValue != null && decimal.TryParse(reportQuantityValue.ToString(), out tryDecimalValue))
                                    quantity = tryDecimalValue;
                                else
                                    errorText = Language.Translate(44575) /*Your quantity mapping field has no correct value*/;
                            }

                            // map the price field path
                            decimal? netPrice = null;
                            // A price failure records its message only if no quantity message was
                            // set, so a row failing both shows the quantity message.
                            if (_priceMapping != null && _priceMapping != "@")
                            {
                                decimal tryDecimalValue;
                                object reportPriceValue = rowView.Row[_priceMapping];
                                if (reportPriceValue != null && decimal.TryParse(reportPriceValue.ToString(), out tryDecimalValue))
                                    netPrice = tryDecimalValue;
                                else if (string.IsNullOrEmpty(errorText))
                                    errorText = Language.Translate(44576) /*Your value mapping field has no correct value*/;
                            }
                            // ItemKeyId rows need the key in the global item dictionary; unknown
                            // keys are dropped and appear in neither Items nor ItemsError.
                            if (_itemMapping.Item1 == ItemDetailReportMapping.EntityFieldMapping.ItemKeyId)
                            {
                                if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
                                {
                                    ItemBE item = GlobalVars.GlobalDictionaryItems[itemKeyId];
                                    List<ItemAttributeElement> attributes = new List<ItemAttributeElement>();
                                    // Attribute text is parsed only for items that have
                                    // attributes; otherwise the line keeps an empty list. A parse
                                    // failure replaces any quantity or price message with the
                                    // attribute message plus the exception text.
                                    if (item != null && item.AttributeInfo != null && item.AttributeInfo.HasAttributes)
                                    {
                                        try
                                        {
                                            attributes = ItemAttributeElement.FromKey(attributesText);
                                        }
                                        catch (Exception ex)
                                        {
                                            errorText = Language.Translate(44577) /*Apparently one of your attribute mapping field has an incorrect value*/ + ": " + ex.Message;
                                        }
                                    }
                                    // The line goes to Items when no message was set, otherwise to
                                    // ItemsError with the item's description added for display.
                                    ItemDetailImport itemLine = new ItemDetailImport() { KeyId = itemKeyId, Quantity = quantity, NetPrice = netPrice };
                                    ((ItemAttributesHolder)itemLine).Attributes = attributes;
                                    if (string.IsNullOrEmpty(errorText))
                                        _items.Add(itemLine);
                                    else
                                    {
                                        itemLine.Description = item.Description;
                                        _itemsError.Add(itemLine, errorText);
                                    }
                                }
                            }
                            else if (_itemMapping.Item1 == ItemDetailReportMapping.EntityFieldMapping.Barcode)
                            {
                                // The cell text is parsed as a barcode; a null result drops the
                                // row. On success the key and attributes come from the barcode,
                                // replacing the raw text first set as KeyId.
                                ItemDetailImport itemLine = new ItemDetailImport() { KeyId = itemKeyId, Quantity = quantity, NetPrice = netPrice };
                                ItemBarcodeBE itemBarcode = BarcodeGenerator.ParseBarcode(itemKeyId);
                                if (itemBarcode != null)
                                {
                                    itemLine.KeyId = itemBarcode.ItemKeyId;
                                    ((ItemAttributesHolder)itemLine).Attributes = itemBarcode.Attributes;
                                    if (string.IsNullOrEmpty(errorText))
                                        _items.Add(itemLine);
                                    else
                                    {
                                        itemLine.Description = itemBarcode.Description;
                                        _itemsError.Add(itemLine, errorText);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (typeof(ItemAttributesHolder).IsAssignableFrom(Report.Model.ValuesType))
                {
                    // Values are read through GetValue on the row type with the selected field
                    // name. Attributes come from each row itself, so the attribute selection is
                    // not used on this path.
                    Type itemDetailType = Report.Model.ValuesType;
                    foreach (ItemAttributesHolder itemDetail in Report.Model.Values)
                    {
                        object reportItemDetailValue = itemDetailType.GetValue(_itemMapping.Item2, itemDetail);
                        // Null or empty item values skip the row without an error.
                        if (reportItemDetailValue != null && reportItemDetailValue.ToString().Length > 0)
                        {
                            string itemKeyId = reportItemDetailValue.ToString();
                            string errorText = null;

                            // map the field path that holds the quantity value
                            decimal? quantity = null;
                            if (_quantityMapping != null && _quantityMapping != "@")
                            {
                                decimal tryDecimalValue;
                                object reportQuantityValue = itemDetailType.GetValue(_quantityMapping, itemDetail);
                                if (reportQuantityValue != null && decimal.TryParse(reportQuantityValue.ToString(), out tryDecimalValue))
                                    quantity = tryDecimalValue;
                                else
                                    errorText = Language.Translate(44575) /*Your quantity mapping field has no correct value*/;
                            }

                            // map the price field path
                            decimal? netPrice = null;
                            if (_priceMapping != null && _priceMapping != "@")
                            {
                                decimal tryDecimalValue;
                                object reportPriceValue = itemDetailType.GetValue(_priceMapping, itemDetail);
                                if (reportPriceValue != null && decimal.TryParse(reportPriceValue.ToString(), out tryDecimalValue))
                                    netPrice = tryDecimalValue;
                                else if (string.IsNullOrEmpty(errorText))
                                    errorText = Language.Translate(44576) /*Your value mapping field has no correct value*/;
                            }
                            // A line is accepted here without looking the key up in the global
                            // item dictionary; the dictionary is used only to add a description to
                            // an error line when the key is known.
                            ItemDetailImport itemLine = new ItemDetailImport() { KeyId = itemKeyId, Quantity = quantity, NetPrice = netPrice };
                            ((ItemAttributesHolder)itemLine).Attributes = ((ItemAttributesHolder)itemDetail).Attributes;
                            if (string.IsNullOrEmpty(errorText))
                                _items.Add(itemLine);
                            else
                            {
                                if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
                                    itemLine.Description = GlobalVars.GlobalDictionaryItems[itemKeyId].Description;
                                _itemsError.Add(itemLine, errorText);
                            }
                        }
                    }
                }
                else
                {
                    // The item key and attributes are derived per row according to the kind of the
                    // item selection, then quantity and price are read as in the other branches.
                    Type rowType = Report.Model.ValuesType;
                    foreach (var row in Report.Model.Values)
                    {
                        string errorText = null;
                        string itemKeyId = string.Empty;
                        List<ItemAttributeElement> attributes = null;
                        switch (_itemMapping.Item1)
                        {
                            // The cell text is the key. Attributes are parsed only when an
                            // attribute field is chosen, its value is not null, and the item is
                            // known and has attributes; otherwise they stay null. A parse failure
                            // sets the attribute message.
                            case ItemDetailReportMapping.EntityFieldMapping.ItemKeyId:
                                object reportItemDetailsValue = rowType.GetValue(_itemMapping.Item2, row);
                                if (reportItemDetailsValue != null)
                                {
                                    itemKeyId = reportItemDetailsValue.ToString();
                                    // map the item attributes
                                    if (_attributesMapping != "@")
                                    {
                                        object reportAttributesValue = rowType.GetValue(_attributesMapping, row);
                                        if (reportAttributesValue != null)
                                        {
                                            if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
                                            {
                                                ItemBE item = GlobalVars.GlobalDictionaryItems[itemKeyId];
                                                if (item != null && item.AttributeInfo != null && item.AttributeInfo.HasAttributes)
                                                {
                                                    try
                                                    {
                                                        attributes = ItemAttributeElement.FromKey(reportAttributesValue.ToString());
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        errorText = Language.Translate(44577) /*Apparently one of your attribute mapping field has an incorrect value*/ + ": " + ex.Message;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // The key comes from the entity. Attributes stay null in this case, so
                            // an item whose AttributeInfo reports attributes is always sent to
                            // ItemsError with the attribute message.
                            case ItemDetailReportMapping.EntityFieldMapping.ItemBE:
                                object reportItemDetailsKeyIdValue = rowType.GetValue(_itemMapping.Item2, row);
                                if (reportItemDetailsKeyIdValue != null)
                                {
                                    if (reportItemDetailsKeyIdValue is ItemBE)
                                    {
                                        ItemBE itemKeyIdValue = (ItemBE)reportItemDetailsKeyIdValue;
                                        itemKeyId = itemKeyIdValue.KeyId;
                                        if (itemKeyIdValue != null && itemKeyIdValue.AttributeInfo != null && itemKeyIdValue.AttributeInfo.HasAttributes)
                                            errorText = Language.Translate(44577) /*Apparently one of your attribute mapping field has an incorrect value*/;
                                    }
                                }
                                break;
                            // The cell text is parsed as a barcode; a null result leaves the key
                            // empty and the row is skipped below.
                            case ItemDetailReportMapping.EntityFieldMapping.Barcode:
                                object reportItemDetailsBarcodeValue = rowType.GetValue(_itemMapping.Item2, row);
                                if (reportItemDetailsBarcodeValue != null)
                                {
                                    ItemBarcodeBE barcodeItemDetailsBarcodeValue = BarcodeGenerator.ParseBarcode(reportItemDetailsBarcodeValue.ToString());
                                    if (barcodeItemDetailsBarcodeValue != null)
                                    {
                                        itemKeyId = barcodeItemDetailsBarcodeValue.ItemKeyId;
                                        attributes = barcodeItemDetailsBarcodeValue.Attributes;
                                    }
                                }
                                break;
                            // Key and attributes are taken from the barcode entity; a null value
                            // or one of another type leaves the key empty.
                            case ItemDetailReportMapping.EntityFieldMapping.ItemBarcodeBE:
                                object reportItemDetailsBarcodeDetailsValue = rowType.GetValue(_itemMapping.Item2, row);
                                if (reportItemDetailsBarcodeDetailsValue != null && reportItemDetailsBarcodeDetailsValue is ItemBarcodeBE)
                                {
                                    ItemBarcodeBE itemBarcodeDetailsBarcodeValue = (ItemBarcodeBE)reportItemDetailsBarcodeDetailsValue;
                                    itemKeyId = itemBarcodeDetailsBarcodeValue.ItemKeyId;
                                    attributes = itemBarcodeDetailsBarcodeValue.Attributes;
                                }
                                break;
                            default:
                                break;
                        }
                        // Rows without a key are dropped silently, whatever message the switch may
                        // have set.
                        if (!string.IsNullOrEmpty(itemKeyId))
                        {
                            // map the field path that holds the quantity value
                            decimal? quantity = null;
                            // Unlike the dynamic branch, a quantity failure here overwrites an
                            // attribute message set in the switch, while a price failure still
                            // fills only an empty message; bad attributes plus an unparsable
                            // quantity yield the quantity message.
                            if (_quantityMapping != null && _quantityMapping != "@")
                            {
                                decimal tryDecimalValue;
                                object reportQuantityValue = rowType.GetValue(_quantityMapping, row);
                                if (reportQuantityValue != null && decimal.TryParse(reportQuantityValue.ToString(), out tryDecimalValue))
                                    quantity = tryDecimalValue;
                                else
                                    errorText = Language.Translate(44575) /*Your quantity mapping field has no correct value*/;
                            }

                            // map the price field path
                            decimal? netPrice = null;
                            if (_priceMapping != null && _priceMapping != "@")
                            {
                                decimal tryDecimalValue;
                                object reportPriceValue = rowType.GetValue(_priceMapping, row);
                                if (reportPriceValue != null && decimal.TryParse(reportPriceValue.ToString(), out tryDecimalValue))
                                    netPrice = tryDecimalValue;
                                else if (string.IsNullOrEmpty(errorText))
                                    errorText = Language.Translate(44576) /*Your value mapping field has no correct value*/;
                            }
                            ItemDetailImport itemLine = new ItemDetailImport() { KeyId = itemKeyId, Quantity = quantity, NetPrice = netPrice };
                            ((ItemAttributesHolder)itemLine).Attributes = attributes;
                            if (string.IsNullOrEmpty(errorText))
                                _items.Add(itemLine);
                            else
                            {
                                // The description is added only when the key is in the global item
                                // dictionary; unknown keys still go to ItemsError, without one.
                                if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
                                    itemLine.Description = GlobalVars.GlobalDictionaryItems[itemKeyId].Description;
                                _itemsError.Add(itemLine, errorText);
                            }
                        }
                    }
                }
            }
            else
                _items = null;
        }

        /// <MetaDataID>{f6a70eba-f231-405a-915b-9fad4da468f0}</MetaDataID>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <MetaDataID>{0a2a66b7-1677-40d4-95ed-355c55a386b3}</MetaDataID>
        public void RaisePropertyChanged(string propertyName)
        {
            // The event is raised only when listeners are attached; the name passed must match a
            // public property for a binding to refresh it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
