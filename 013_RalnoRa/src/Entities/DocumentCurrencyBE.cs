using System;
using RalnoRa.Entities.Interfaces;
using System.ComponentModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
	[ClassTranslation((int)LanguageCodes.Currency_XDTributum)]
	[UniqueKeyId("KeyId")]
	[DataSyncProvider(typeof(RalnoRa.DataSync.Syncers.CurrencySynchronizer))]
	public class DocumentCurrencyBE : ExtendableObject
    {
		/// <summary>
		/// Hash captured at construction. HasChanges compares against it, so only changes that
		/// alter GetHashCode are detected.
		/// </summary>
		private int _initialHashCode;
		private int _id;
		private string _description;
		/// <summary>
		/// Gets or sets the euro convertion rate.
		/// </summary>
		/// <value>
		/// The euro convertion rate.
		/// </value>
		private decimal _euroConvertionRate;
		/// <summary>
		/// Gets or sets the symbol.
		/// </summary>
		/// <value>
		/// The symbol.
		/// </value>
		private string _symbol;
		/// <summary>
		/// Gets or sets the symbol position.
		/// </summary>
		/// <value>
		/// The symbol position.
		/// </value>
		private int _symbolPosition;
		/// <summary>
		/// Gets or sets the key id.
		/// </summary>
		/// <value>
		/// The key id.
		/// </value>
		private string _keyId;
		/// <summary>
		/// Gets or sets the date.
		/// </summary>
		/// <value>
		/// The date.
		/// </value>
		private DateTime _date;
		/// <summary>
		/// Gets or sets the sync stamp.
		/// </summary>
		/// <value>
		/// The sync stamp.
		/// </value>
		private DateTime _syncStamp;
		/// <summary>
		/// Gets or sets the decimal places.
		/// </summary>
		/// <value>
		/// The decimal places.
		/// </value>
		private int _decimalPlaces;
		/// <summary>
		/// Gets or sets the decimal item places.
		/// </summary>
		/// <value>
		/// The decimal places.
		/// </value>
		private int _decimalItemPlaces;
		private string _maskCurrency;

        public DocumentCurrencyBE()
        {
			_initialHashCode = this.GetHashCode();
			// The sync stamp starts at construction time until it is set explicitly.
			_syncStamp = DateTime.Now;
		}

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
		[Browsable(false)]
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}
		/// <summary>
		/// Gets or sets the key id.
		/// </summary>
		/// <value>
		/// The key id.
		/// </value>
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
		[DisplayNameLocalized((int)LanguageCodes.KeyId_XDTributum)]
		public string KeyId
		{
			get { return _keyId; }
			set { _keyId = value; }
		}
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
		[DisplayNameLocalized((int)LanguageCodes.Description_XDTributum)]
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}
		/// <summary>
		/// Gets or sets the euro convertion rate.
		/// </summary>
		/// <value>
		/// The euro convertion rate.
		/// </value>
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
		[DisplayNameLocalized((int)LanguageCodes.EuroConvertionRate_XDTributum)]
		public decimal EuroConvertionRate
		{
			get { return _euroConvertionRate; }
			set { _euroConvertionRate = value; }
		}
		/// <summary>
		/// Gets or sets the symbol.
		/// </summary>
		/// <value>
		/// The symbol.
		/// </value>
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
		[DisplayNameLocalized((int)LanguageCodes.Symbol_XDTributum)]
		public string Symbol
		{
			get { return _symbol; }
			set { _symbol = value; }
		}
		/// <summary>
		/// Gets or sets the symbol position.
		/// </summary>
		/// <value>
		/// The symbol position.
		/// </value>
		[Browsable(false)]
		public int SymbolPosition
		{
			get { return _symbolPosition; }
			set { _symbolPosition = value; }
		}
		/// <summary>
		/// Gets or sets the date.
		/// </summary>
		/// <value>
		/// The date.
		/// </value>
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
		[DisplayNameLocalized((int)LanguageCodes.Date_XDTributum)]
		public DateTime Date
		{
			get { return _date; }
			set { _date = value; }
		}
        /// <summary>
        /// Gets the date formatted as yyyy-MM-dd.
        /// </summary>
        /// <value>
        /// The formatted date.
        /// </value>
        [Browsable(false)]
		public string DateHolder
		{
			get
			{
				return _date.ToString("yyyy-MM-dd");
			}
		}

		/// <summary>
		/// Gets the translated symbol position.
		/// </summary>
		/// <value>
		/// The symbol position text.
		/// </value>
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
		[DisplayNameLocalized((int)LanguageCodes.SymbolPositionHolder_XDTributum)]
		[ColumnWidth(150)]
		public string SymbolPositionHolder
		{
			get
			{
				// Only 0 means left. Any other value is shown as right, matching MaskCurrency.
				if (_symbolPosition == 0)
				{
					return Language.Translate((int)LanguageCodes.Left_Pet);
				}
				else
				{
					return Language.Translate((int)LanguageCodes.Right_Pet);
				}
			}
		}
		/// <summary>
		/// Gets or sets the sync stamp.
		/// </summary>
		/// <value>
		/// The sync stamp.
		/// </value>
		[Browsable(false)]
		public DateTime SyncStamp
		{
			get { return _syncStamp; }
			set { _syncStamp = value; }
		}
		/// <summary>
		/// Gets or sets the decimal places.
		/// </summary>
		/// <value>
		/// The decimal places.
		/// </value>
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized((int)LanguageCodes.DecimalPlaces)]
        public int DecimalPlaces
		{
			get { return _decimalPlaces; }
			set 
			{   
				// Values above 9 become 2, but negative values are kept. A negative count makes
				// MaskCurrency and RoundToDecimalPlaces throw ArgumentOutOfRangeException.
				_decimalPlaces = value;
				//If value above 9 it must be wrong so we set it to 2
                if (value > 9) _decimalPlaces = 2;
			}
		}
		/// <summary>
		/// Gets or sets the decimal item places.
		/// </summary>
		/// <value>
		/// The decimal places.
		/// </value>
		[Browsable(true)]
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
		[DisplayNameLocalized((int)LanguageCodes.DecimalItemPlaces)]
		[ColumnWidth(150)]
		public int DecimalItemPlaces
		{
			get { return _decimalItemPlaces; }
			set
			{
				// Unlike DecimalPlaces, no range check. It must be 0 to 28 for rounding and
				// non-negative for masks.
				_decimalItemPlaces = value;
			}
		}
		public string Mask
		{
			get
			{
				return MaskCurrency();
			}
		}

		/// <summary>
		/// Worked example: 2 places, symbol "€" on the left gives "\€ ###,###,###,##0.00". The item
		/// (price) places are used instead when UsePriceDecimalPlaces is true. Without Separator the
		/// thousands are not grouped ("0.00").
		/// </summary>
		public string MaskCurrency(bool UsePriceDecimalPlaces = false, bool showSymbol = true, bool Separator = true)
		{
			string mask;
			int places = UsePriceDecimalPlaces ? _decimalItemPlaces : _decimalPlaces;

			// With zero places the decimal point is left out. A trailing "." would otherwise
			// appear in the mask.
			if (places == 0)
			{
				mask = "###,###,###,##0";
			}
			else
			{
				mask = string.Format("###,###,###,##0.{0}", new string('0', places));
			}

			if (!Separator)
			{
				mask = mask.Replace("###,###,###,##0", "0");
			}

			if (showSymbol)
			{
				if (this.SymbolPosition == 0)
				{
					// The backslash makes the format treat the character after it as a literal,
					// not a digit placeholder.
					mask = string.Format("{1} {0}", mask, "\\" + Symbol);
				}
				else
				{
					mask = string.Format("{0} {1}", mask, "\\" + Symbol);
				}
			}

			return mask;
		}
		/// <summary>
		/// EuroConvertionRate is units of this currency per base unit and must be non-zero.
		/// Example: value 10, rate 2, base rate 1 gives 5.
		/// </summary>
		public decimal ToBaseCurrency(decimal value, decimal baseCurrencyRate)
		{
			return (value / EuroConvertionRate * baseCurrencyRate);
		}
		/// <summary>
		/// Inverse of ToBaseCurrency: 5 / 1 * 2 = 10. A zero baseCurrencyRate throws
		/// DivideByZeroException.
		/// </summary>
		public decimal FromBaseCurrency(decimal value, decimal baseCurrencyRate)
		{
			return (value / baseCurrencyRate * EuroConvertionRate);
		}
		public decimal FromBaseCurrencyToTarget(decimal value)
		{
			return value * EuroConvertionRate;
		}
		/// <summary>
		/// Example: 20 with rate 2 gives 10. A zero rate throws DivideByZeroException.
		/// </summary>
		public decimal FromTargetToBaseCurrency(decimal value)
		{
			return value / EuroConvertionRate;
		}

		/// <summary>
		/// AwayFromZero rounds 2.345 to 2.35 and -2.345 to -2.35, where the default banker's
		/// rounding gives 2.34.
		/// </summary>
		public decimal RoundToDecimalPlaces(decimal amount)
        {
			return Math.Round(amount, this._decimalPlaces, MidpointRounding.AwayFromZero);
        }

		public decimal RoundToItemDecimalPlaces(decimal amount)
		{
			return Math.Round(amount, this._decimalItemPlaces, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Shallow copy that also copies _initialHashCode. The clone's HasChanges compares against
		/// the source's construction-time hash.
		/// </summary>
		public DocumentCurrencyBE Clone()
		{
			return (DocumentCurrencyBE)this.MemberwiseClone();
		}

		public bool HasChanges()
        {
			if(_initialHashCode != this.GetHashCode())
            {
				return true;
            }
			return false;
        }
    }
}
