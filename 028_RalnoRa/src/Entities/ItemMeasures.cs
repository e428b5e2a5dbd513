using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class ItemMeasures
    {
        private decimal _measure1;
        private decimal _measure2;
        private decimal _measure3;

        private string _formula;
        private string _measure1Description;
        private string _measure2Description;
        private string _measure3Description;

        public ItemMeasures() { }

        [DisplayNameLocalized(37320, new string[] { "1" })]
        public decimal Measure1
        {
            get
            {
                return _measure1;
            }
            set
            {
                _measure1 = value;
            }
        }

        [DisplayNameLocalized(37320, new string[] { "2" })]
        public decimal Measure2
        {
            get
            {
                return _measure2;
            }
            set
            {
                _measure2 = value;
            }
        }

        [DisplayNameLocalized(37320, new string[] { "3" })]
        public decimal Measure3
        {
            get
            {
                return _measure3;
            }
            set
            {
                _measure3 = value;
            }
        }

        [DisplayNameLocalized(37284, null)]
        public string Formula
        {
            get
            {
                return _formula;
            }
            set
            {
                _formula = value;
            }
        }

        public string Measure1Description
        {
            get
            {
                return _measure1Description;
            }
            set
            {
                _measure1Description = value;
            }
        }

        public string Measure2Description
        {
            get
            {
                return _measure2Description;
            }
            set
            {
                _measure2Description = value;
            }
        }

        public string Measure3Description
        {
            get
            {
                return _measure3Description;
            }
            set
            {
                _measure3Description = value;
            }
        }

        public ItemMeasures Clone()
        {
            return (ItemMeasures) this.MemberwiseClone();
        }

    }
}
