/*
 * Defines a discount series. It holds a numbered range from StartSerie to EndSerie, consumption
 * limits, a price, an entry price, behaviour flags and a SeriesDiscountType. It also offers
 * Portuguese display strings for status, type and range. Change tracking works in two steps: the
 * constructor records ComputeStateHash() of the fresh object, and HasChanges recomputes it and
 * compares the two. Clone makes a shallow copy.
 */
using System;

using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class SeriesDiscountBE
    {
        private int _initialHashCode;
        private int _id;
        private string _name;
        private int _startSerie;
        private int _endSerie;
        private decimal _minConsumption;
        private decimal _maxConsumption;
        private int _price;
        private string _observation;
        private bool _reservedToTables = false;
        private bool _prepaidCards = false;
        private decimal _entryPrice;
        private bool _entryPriceAsConsumption;
        private bool _internalConsumption;
        private bool _openTablesOnce;
        private bool _initializedCardsOnly;
        private bool _active;
        private SeriesDiscountType _serieType;
        private bool _closeOnDayclose;

        public SeriesDiscountBE()
        {
            // The baseline is taken while every field still holds its default (0, null, false).
            // Any later assignment, including loading saved values into a new object, makes
            // HasChanges report true unless the hash happens to come out equal.
            _initialHashCode = ComputeStateHash();
        }

        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }

        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        public int StartSerie
        {
            set { _startSerie = value; }
            get { return _startSerie; }
        }

        public int EndSerie
        {
            set { _endSerie = value; }
            get { return _endSerie; }
        }

        public decimal MinConsumption
        {
            set { _minConsumption = value; }
            get { return _minConsumption; }
        }

        public decimal MaxConsumption
        {
            set { _maxConsumption = value; }
            get { return _maxConsumption; }
        }

        public int Price
        {
            set { _price = value; }
            get { return _price; }
        }

        public string Observation
        {
            set { _observation = value; }
            get { return _observation; }
        }

        public bool ReservedToTables
        {
            set { _reservedToTables = value; }
            get { return _reservedToTables; }
        }

        public bool PrepaidCards
        {
            set { _prepaidCards = value; }
            get { return _prepaidCards; }
        }

        public decimal EntryPrice
        {
            set { _entryPrice = value; }
            get { return _entryPrice; }
        }

        public bool EntryPriceAsConsumption
        {
            set { _entryPriceAsConsumption = value; }
            get { return _entryPriceAsConsumption; }
        }

        public bool InternalConsumption
        {
            set { _internalConsumption = value; }
            get { return _internalConsumption; }
        }

        public bool OpenTablesOnce
        {
            set { _openTablesOnce = value; }
            get { return _openTablesOnce; }
        }

        public bool InitializedCardsOnly
        {
            set { _initializedCardsOnly = value; }
            get { return _initializedCardsOnly; }
        }

        public bool Active
        {
            set { _active = value; }
            get { return _active; }
        }

        public string ActiveHolder
        {
            get
            {
                if(_active)
                    return "Em utilização";
                else
                    return "";
            }
        }

        public SeriesDiscountType SerieType
        {
            set { _serieType = value; }
            get { return _serieType; }
        }

        public string SerieTypeHolder
        {
            get 
            {
                switch (_serieType)
                {
                    case SeriesDiscountType.InternalConsumptionCard: return "Cartões de Consumo Interno";
                    case SeriesDiscountType.VIPCard: return "Cartões de Cliente VIP (Pré-Pago)";
                    case SeriesDiscountType.PrepaidCard: return "Cartões Pré-Pagos";
                    case SeriesDiscountType.Table: return "Mesas";
                    // Any enum value not listed above, including one added to SeriesDiscountType
                    // later, falls through to this consumer-card label.
                    default: return "Cartões de Consumo";
                }
            }
        }

        public bool CloseOnDayClose
        {
            set { _closeOnDayclose = value; }
            get { return _closeOnDayclose; }
        }

        public string IntervalHolder
        {
            // For example, StartSerie 100 and EndSerie 199 give "100 - 199". Nothing here checks
            // that the start is at most the end.
            get { return String.Format("{0} - {1}", _startSerie, _endSerie); }
        }

        public SeriesDiscountBE Clone()
        {
            // The copy keeps the original's _initialHashCode. So a clone of an already-modified
            // object reports HasChanges as true at once, measured from the original's construction
            // state.
            SeriesDiscountBE entity = (SeriesDiscountBE)this.MemberwiseClone();

            return entity;
        }

        public bool HasChanges()
        {
            if (_initialHashCode != ComputeStateHash())
            {
                return true;
            }
            return false;
        }

        private int ComputeStateHash()
        {
            // unchecked lets the multiply-add wrap around on overflow instead of throwing, even in
            // a build with overflow checking on.
            unchecked
            {
                // This uses the usual 17/31 fold: each field in turn is added to the running hash
                // multiplied by 31. Null strings count as 0. Every field except the baseline
                // itself is included. A new field must be added here, or changes to it go
                // unnoticed. String hash codes are not guaranteed stable between runs, so the
                // result should only be compared within one process.
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + (_name == null ? 0 : _name.GetHashCode());
                hash = hash * 31 + _startSerie;
                hash = hash * 31 + _endSerie;
                // Decimals that are numerically equal hash alike, so changing 1.0m to 1.00m alone
                // does not register as a change.
                hash = hash * 31 + _minConsumption.GetHashCode();
                hash = hash * 31 + _maxConsumption.GetHashCode();
                hash = hash * 31 + _price;
                hash = hash * 31 + (_observation == null ? 0 : _observation.GetHashCode());
                hash = hash * 31 + _reservedToTables.GetHashCode();
                hash = hash * 31 + _prepaidCards.GetHashCode();
                hash = hash * 31 + _entryPrice.GetHashCode();
                hash = hash * 31 + _entryPriceAsConsumption.GetHashCode();
                hash = hash * 31 + _internalConsumption.GetHashCode();
                hash = hash * 31 + _openTablesOnce.GetHashCode();
                hash = hash * 31 + _initializedCardsOnly.GetHashCode();
                hash = hash * 31 + _active.GetHashCode();
                hash = hash * 31 + _serieType.GetHashCode();
                hash = hash * 31 + _closeOnDayclose.GetHashCode();
                return hash;
            }
        }
    }
}
