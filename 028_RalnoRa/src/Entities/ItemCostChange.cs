/*
 * Holds the data for item cost and price changes. ItemCostChange is one item's row, with grid
 * display attributes on its properties. It raises PropertyChanged only for NewTax and
 * HasPriceChanged, and its own IgnoreUpdateChanged delegate whenever IgnoreUpdate is assigned.
 * ItemCostChangesDocData and ItemCostChangesItemDocData are plain rows identifying source
 * documents, the second adding item, count and variation columns. ItemCostChangeCriteria collects
 * the ranges and id lists a caller fills in. None of these classes validates or computes any
 * value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Xml.Serialization;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	/// <summary>
	/// Every value is stored exactly as assigned, with no rounding and no consistency check between
	/// PreviousValue, DocumentValue, Variation, CurrentValue, NewValue and the percentages, so
	/// whatever fills the row must keep those figures in step. Setters other than NewTax,
	/// IgnoreUpdate and HasPriceChanged notify nobody, so a bound view that relies on
	/// PropertyChanged will not refresh when they change.
	/// </summary>
	public class ItemCostChange : INotifyPropertyChanged
	{
		private bool _ignoreUpdate;
		private string _itemKeyId;
		private string _itemDescription;
		private int _priceLine;
		private decimal _previousValue;
		private decimal _documentValue;
		private decimal _averageCostPrice;
		private decimal _variation;
		private decimal _newValue;
		private decimal _newValuePercentage;
		private decimal _currentValuePercentage;
		private decimal _currentValue;
		/// <summary>
		/// Both tax options start at 1 rather than the int default of 0, so a row created without
		/// setting them already carries option 1.
		/// </summary>
		private int _costPriceTaxOption = 1;
		private int _salePriceTaxOption = 1;
		
		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
		[DisplayNameLocalized(35134)]
		[ColumnWidth(100)]
		public string ItemKeyId
		{
			get { return _itemKeyId; }
			set { _itemKeyId = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32239)]
		[ColumnWidth(150)]
		public string ItemDescription
		{
			get { return _itemDescription; }
			set { _itemDescription = value; }
		}
		
		/// <summary>
		/// Tax1 and NewTax are separate int values shown through TaxCellTemplate; the row keeps no
		/// link between them, and only NewTax announces a change.
		/// </summary>
		private int _tax1;
		[TaxCellTemplate]
		[DisplayNameLocalized(31343)]
		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		public int Tax1
		{
			get { return _tax1; }
			set { _tax1 = value; }
		}

		private int _newTax;
		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(38337)]
		[TaxCellTemplate]
		public int NewTax
		{
			get { return _newTax; }
			set
			{
				_newTax = value;
				// Raised on every assignment, even when the value is unchanged, so a listener may
				// receive repeated notifications for the same tax.
				OnPropertyChanged("NewTax");
			}
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[ColumnWidth(75)]
		[DisplayNameLocalized(32240)]
		public int PriceLine
		{
			get { return _priceLine; }
			set { _priceLine = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32241)]
		[AmountCellTemplate(true)]
		[ColumnWidth(75)]
		public decimal PreviousValue
		{
			get { return _previousValue; }
			set { _previousValue = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32875)]
		[AmountCellTemplate(true)]
		[ColumnWidth(75)]
		public decimal DocumentValue
		{
			get { return _documentValue; }
			set { _documentValue = value; }
		}

        [BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
        [DisplayNameLocalized(31934)]
        [AmountCellTemplate(true)]
        [ColumnWidth(75)]
        public decimal AverageCostPrice
        {
            get { return _averageCostPrice; }
            set { _averageCostPrice = value; }
        }

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32243)]
		[ColumnWidth(75)]
		[PercentageCellTemplate]
		public decimal Variation
		{
			get { return _variation; }
			set { _variation = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32244)]
		[AmountCellTemplate(true)]
		[ColumnWidth(75)]
		public decimal CurrentValue
		{
			get { return _currentValue; }
			set { _currentValue = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32245)]
		[PercentageCellTemplate]
		[ColumnWidth(75)]
		public decimal CurrentValuePercentage
		{
			get { return _currentValuePercentage; }
			set { _currentValuePercentage = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32246)]
		[AmountCellTemplate(true)]
		[ColumnWidth(75)]
		public decimal NewValue
		{
			get { return _newValue; }
			set { _newValue = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32247)]
		[PercentageCellTemplate]
		[ColumnWidth(75)]
		public decimal NewValuePercentage
		{
			get { return _newValuePercentage; }
			set { _newValuePercentage = value; }
		}
		
		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32248)]
		[ColumnWidth(75)]
		public bool IgnoreUpdate
		{
			get { return _ignoreUpdate; }
			set
			{
				// The field is written before the delegate runs, so a handler that reads
				// IgnoreUpdate sees the new value; the delegate fires even when the value did not
				// change, and PropertyChanged is not raised for this property.
				_ignoreUpdate = value;
				// The null check is needed because the field stays null until a handler is
				// attached; without it, setting IgnoreUpdate on a row nobody listens to would
				// throw NullReferenceException.
				if (IgnoreUpdateChanged != null)
					IgnoreUpdateChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A public delegate field rather than an event: outside code can subscribe with +=, but an
		/// assignment with = replaces every handler already attached, and assigning null silences
		/// it.
		/// </summary>
		public EventHandler IgnoreUpdateChanged;

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public int CostPriceTaxOption
		{
			get { return _costPriceTaxOption; }
			set { _costPriceTaxOption = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public int SalePriceTaxOption
		{
			get { return _salePriceTaxOption; }
			set { _salePriceTaxOption = value; }
		}

		/// <summary>
		/// IsAlreadyScheduled, CreatedManually, DocumentGuid and DetailGuid are auto-properties
		/// hidden from the list and raise no notification.
		/// </summary>
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public bool IsAlreadyScheduled { get; set; }
		
		private bool _hasPriceChanged;
		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public bool HasPriceChanged
		{
			get { return _hasPriceChanged; }
			set
			{
				// Notifies on each assignment; SetHasPriceChanged exists for changing the flag
				// without triggering PropertyChanged listeners.
				_hasPriceChanged = value;
				OnPropertyChanged("HasPriceChanged");
			}
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public bool CreatedManually { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string DocumentGuid { get; set; }

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string DetailGuid { get; set; }

		//métodos:
		public void SetHasPriceChanged(bool value)
		{
			// Writes the backing field directly and skips OnPropertyChanged, so a view bound to
			// HasPriceChanged keeps showing the old value until something else refreshes it.
			_hasPriceChanged = value;
		}

		public ItemCostChange Clone()
		{
			// MemberwiseClone makes a shallow copy: value fields and string references are copied,
			// and so are the IgnoreUpdateChanged delegate and the PropertyChanged backing field,
			// so the copy calls the same handlers as the original until they are reassigned on the
			// copy.
			return (ItemCostChange) MemberwiseClone();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate into a local first means a handler removed by another thread
			// between the null check and the call cannot turn the invocation into a
			// NullReferenceException.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// The EntityLinkCellTemplate on DocShotName refers to DocTypeId, SerieId and Number by string,
	/// and the compiler does not check those strings, so renaming any of the three properties needs
	/// the matching string changed too.
	/// </summary>
	public class ItemCostChangesDocData
	{
		private string _docGuid;
		private int _docTypeId;
		private int _serieId;
		private int _number;
		private string _entityKeyId;
		/// <summary>
		/// LastCostPrice is carried with the row but flagged IgnoreInList, like DocGuid, DocTypeId
		/// and SerieHolder.
		/// </summary>
		private decimal _lastCostPrice;
		private DateTime _creationDate;
		private string _entityDescription;

		/// <summary>
		/// Chave short-name gerada a partir do tipo, série e número de documento
		/// </summary>
		[DisplayNameLocalized(35268)]
		[EntityLinkCellTemplate("DocTypeId", DocTypeField.Id, "SerieId", "Number")]
		public string DocShotName { get; set; }

		[ColumnWidth(50)]
		[DisplayNameLocalized(35003)]
		[EntityLinkCellTemplate(typeof(XConfigDocumentsSeriesBE))]
		public int SerieId
		{
			get { return _serieId; }
			set { _serieId = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string DocGuid
		{
			get { return _docGuid; }
			set { _docGuid = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public int DocTypeId
		{
			get { return _docTypeId; }
			set { _docTypeId = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string SerieHolder { get; set; }

		[ColumnWidth(60)]
		[DisplayNameLocalized(35002)]
		public int Number
		{
			get { return _number; }
			set { _number = value; }
		}

		[ColumnWidth(80)]
		[DateCellTemplate(true, false)]
		[DisplayNameLocalized(35012)]
		public DateTime CreationDate
		{
			get { return _creationDate; }
			set { _creationDate = value; }
		}

		[EntityLinkCellTemplate(typeof(Entity), null)]
		[EntityType(typeof(Entity), "EntityKeyId", true)]
		[ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
		[DisplayNameLocalized(35016)]
		[ColumnWidth(70)]
		public string EntityKeyId
		{
			get { return _entityKeyId; }
			set { _entityKeyId = value; }
		}

		[DisplayNameLocalized(35017)]
		[ColumnWidth(150)]
		public string EntityDescription
		{
			get { return _entityDescription; }
			set { _entityDescription = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public decimal LastCostPrice
		{
			get { return _lastCostPrice; }
			set { _lastCostPrice = value; }
		}
	}
	
	/// <summary>
	/// Repeats the document columns of ItemCostChangesDocData, with the same string references in
	/// DocShotName, and adds the item key and description, a Variation shown as a percentage and a
	/// hidden DocCount; it has no LastCostPrice. The two classes share no base type, so a change to
	/// a common column has to be made in both.
	/// </summary>
	public class ItemCostChangesItemDocData
	{
		private string _itemKeyId;
		private string _itemDescription;
		private int _docCount;
		private int _docTypeId;
		private int _serieId;
		private int _number;
		private string _docGuid;
		private decimal _variation;
		private string _entityKeyId;
		private DateTime _creationDate;
		private string _entityDescription;

		[EntityType(typeof(ItemBE), "KeyId", true)]
		[EntityLinkCellTemplate(typeof(ItemBE))]
		[DisplayNameLocalized(35134)]
		[ColumnWidth(100)]
		public string ItemKeyId
		{
			get { return _itemKeyId; }
			set { _itemKeyId = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32239)]
		[ColumnWidth(150)]
		public string ItemDescription
		{
			get { return _itemDescription; }
			set { _itemDescription = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public int DocCount
		{
			get { return _docCount; }
			set { _docCount = value; }
		}

		/// <summary>
		/// Chave short-name gerada a partir do tipo, série e número de documento
		/// </summary>
		[DisplayNameLocalized(35268)]
		[EntityLinkCellTemplate("DocTypeId", DocTypeField.Id, "SerieId", "Number")]
		public string DocShotName { get; set; }

		[ColumnWidth(50)]
		[DisplayNameLocalized(35003)]
		[EntityLinkCellTemplate(typeof(XConfigDocumentsSeriesBE))]
		public int SerieId
		{
			get { return _serieId; }
			set { _serieId = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string DocGuid
		{
			get { return _docGuid; }
			set { _docGuid = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public int DocTypeId
		{
			get { return _docTypeId; }
			set { _docTypeId = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
		public string SerieHolder { get; set; }

		[ColumnWidth(60)]
		[DisplayNameLocalized(35002)]
		public int Number
		{
			get { return _number; }
			set { _number = value; }
		}

		[ColumnWidth(80)]
        [DateCellTemplate(true, false)]
		[DisplayNameLocalized(35012)]
		public DateTime CreationDate
		{
			get { return _creationDate; }
			set { _creationDate = value; }
		}

		[BrowsableFlags(BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.ReadOnly)]
		[DisplayNameLocalized(32243)]
		[ColumnWidth(75)]
		[PercentageCellTemplate]
		public decimal Variation
		{
			get { return _variation; }
			set { _variation = value; }
		}
	    
		[EntityLinkCellTemplate(typeof(Entity), null)]
		[EntityType(typeof(Entity), "EntityKeyId", true)]
		[ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.StringNumber)]
		[DisplayNameLocalized(35016)]
		[ColumnWidth(70)]
		public string EntityKeyId
		{
			get { return _entityKeyId; }
			set { _entityKeyId = value; }
		}

		[DisplayNameLocalized(35017)]
		[ColumnWidth(150)]
		public string EntityDescription
		{
			get { return _entityDescription; }
			set { _entityDescription = value; }
		}
	}

	/// <summary>
	/// Filter values only: nothing here checks that a minimum is below its maximum or that any
	/// range is set. Unset numbers are 0, unset dates DateTime.MinValue and unset keys null, so
	/// whatever reads the criteria has to handle those defaults itself.
	/// </summary>
	public class ItemCostChangeCriteria
	{
        public ItemCostChangeCriteria()
        {
            // Both id lists are created here so a fresh criteria object can be filled with Add
            // straight away; the setters still accept null, which would undo that.
            _selectedSeriesIds = new List<int>();
            _selectedDocTypesIds = new List<int>();
        }

		private List<int> _selectedSeriesIds;
		public List<int> SelectedSeriesIds
		{
			get { return _selectedSeriesIds; }
			set { _selectedSeriesIds = value; }
		}

		private List<int> _selectedDocTypesIds;
		public List<int> SelectedDocTypesIds
		{
			get { return _selectedDocTypesIds; }
			set { _selectedDocTypesIds = value; }
		}

		private int _docNumberFilterMin;
		public int DocNumberFilterMin
		{
			get { return _docNumberFilterMin; }
			set { _docNumberFilterMin = value; }
		}

		private int _docNumberFilterMax;
		public int DocNumberFilterMax
		{
			get { return _docNumberFilterMax; }
			set { _docNumberFilterMax = value; }
		}

		private DateTime _docDateFilterMin;
		public DateTime DocDateFilterMin
		{
			get { return _docDateFilterMin; }
			set { _docDateFilterMin = value; }
		}

		private DateTime _docDateFilterMax;
		public DateTime DocDateFilterMax
		{
			get { return _docDateFilterMax; }
			set { _docDateFilterMax = value; }
		}

		private decimal _variationValue;
		public decimal VariationValue
		{
			get { return _variationValue; }
			set { _variationValue = value; }
		}

        private string _finalEntityKey;
        public string FinalEntityKey
        {
            get { return _finalEntityKey; }
            set { _finalEntityKey = value; }
        }

        private string _initialEntityKey; 
        public string InitialEntityKey
        {
            get { return _initialEntityKey; }
            set { _initialEntityKey = value; }
        }

        private string _finalItemKey;
        public string FinalItemKey
        {
            get { return _finalItemKey; }
            set { _finalItemKey = value; }
        }

        private string _initialItemKey;
        public string InitialItemKey
        {
            get { return _initialItemKey; }
            set { _initialItemKey = value; }
        }

        /// <summary>
        /// Family keys are int, unlike the string entity and item keys, so an unset family bound is
        /// 0 rather than null.
        /// </summary>
        private int _finalFamilyKey;
        public int FinalFamilyKey
        {
            get { return _finalFamilyKey; }
            set { _finalFamilyKey = value; }
        }

        private int _initialFamilyKey;
        public int InitialFamilyKey
        {
            get { return _initialFamilyKey; }
            set { _initialFamilyKey = value; }
        }
    }
}
