/*
 * Code-behind for a WPF control that collects the inputs for a periodic IVA declaration: a period
 * type (monthly or quarterly), a period of that type and a NIF. BuildPeriods fills both period
 * lists from the current date and selects a default period before the XAML loads. The bindings
 * read PeriodTypes, Periods, SelectedPeriod and TocNif, and IDataErrorInfo reports errors for
 * TocNif and SelectedPeriod. When the GetData routed event fires and TocNif is valid, it stores a
 * snapshot of the selection in XmlInfo and raises a change notification for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace RalnoRa.GC.Views.UserControls
{
    /// <summary>
    /// Interaction logic for PeriodicIvaDeclaration.xaml
    /// </summary>
    public partial class PeriodicIvaDeclaration : UserControl, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// One selectable period: a quarter or a month within a year. Quarter takes priority over
        /// Month when both are set.
        /// </summary>
        public class Period
        {
            public int Quarter { get; set; }
            public int Month { get; set; }
            public int Year { get; set; }

            /// <summary>
            /// Text shown for the period. A positive Quarter gives the quarter number, a translated
            /// word and the year. Otherwise a positive Month gives the month padded to two digits
            /// and the year. If neither is positive the result is null. The "00" format only pads,
            /// so a four-digit year prints in full.
            /// </summary>
            public string Description
            {
                get
                {
                    if (Quarter > 0)
                        return Quarter.ToString() + "º " + RalnoRa.Utils.Localization.Language.Translate(31593) + "/" + Year.ToString("00");
                    else if (Month > 0)
                        return Month.ToString("00") + "/" + Year.ToString("00");

                    return null;
                }
            }

            /// <summary>
            /// MemberwiseClone is a shallow copy, and every member is an int, so the copy shares no
            /// state with the source.
            /// </summary>
            public Period Clone()
            {
                return (Period)this.MemberwiseClone();
            }
        }
        public class Line
        {
            public string Nif { get; set; }
            public string Name { get; set; }
            public string Base { get; set; }
            public string IVA { get; set; }
        }
        /// <summary>
        /// Snapshot of the declaration inputs built by GetData. Items starts as an empty list
        /// rather than null.
        /// </summary>
        public class Data
        {
            Period _selectedPeriod;
            public Period SelectedPeriod
            {
                get { return _selectedPeriod; }
                set { _selectedPeriod = value; }
            }
            string _tocNif;
            public string TocNif
            {
                get { return _tocNif; }
                set { _tocNif = value; }
            }
            decimal _field1;
            public decimal Field1
            {
                get { return _field1; }
                set { _field1 = value; }
            }
            decimal _field2;
            public decimal Field2
            {
                get { return _field2; }
                set { _field2 = value; }
            }
            decimal _field3;
            public decimal Field3
            {
                get { return _field3; }
                set { _field3 = value; }
            }
            decimal _field4;
            public decimal Field4
            {
                get { return _field4; }
                set { _field4 = value; }
            }
            decimal _field5;
            public decimal Field5
            {
                get { return _field5; }
                set { _field5 = value; }
            }
            decimal _field6;
            public decimal Field6
            {
                get { return _field6; }
                set { _field6 = value; }
            }
            decimal _field40;
            public decimal Field40
            {
                get { return _field40; }
                set { _field40 = value; }
            }
            List<Line> _items = new List<Line>();
            public List<Line> Items
            {
                get { return _items; }
                set { _items = value; }
            }

        }

        /// <summary>
        /// Maps a period-type key (1 = monthly, 2 = quarterly) to its translated label and its
        /// periods, most recent first.
        /// </summary>
        Dictionary<int, Tuple<string, List<Period>>> _periodsTypes;
        int _selectedPeriodType = 1;
        Period _selectedPeriod;
        string _tocNif;
        Data _xmlInfo;

        /// <summary>
        /// BuildPeriods runs before InitializeComponent so that PeriodTypes, Periods and
        /// SelectedPeriod already hold values when the XAML bindings first read them.
        /// </summary>
        public PeriodicIvaDeclaration()
        {
            BuildPeriods();

            InitializeComponent();
        }

        public Dictionary<int, Tuple<string, List<Period>>> PeriodTypes
        {
            get { return _periodsTypes; }
        }

        /// <summary>
        /// Changing the type tells bindings that Periods changed, then selects the second entry.
        /// Index 0 is the current month or quarter, so index 1 is the one before it. If the current
        /// month is 3, the monthly list begins 3, 2, 1, 12, and month 2 is selected. An unknown key
        /// yields an empty list, which leaves the selection null.
        /// </summary>
        public int SelectedPeriodType
        {
            get
            {
                return _selectedPeriodType;
            }
            set
            {
                _selectedPeriodType = value;
                RaisePropertyChanged("Periods");
                var periods = Periods;
                if (periods != null && periods.Count > 1)
                    _selectedPeriod = periods[1];
                else
                    _selectedPeriod = null;

                RaisePropertyChanged("SelectedPeriod");
            }
        }

        /// <summary>
        /// Returns a fresh empty list for a key that isn't in the dictionary, so callers never get
        /// null.
        /// </summary>
        public List<Period> Periods
        {
            get
            {
                if (!_periodsTypes.ContainsKey(_selectedPeriodType))
                    return new List<Period>();

                return _periodsTypes[_selectedPeriodType].Item2;
            }
        }

        /// <summary>
        /// The setter raises no change notification; only SelectedPeriodType announces a new
        /// SelectedPeriod.
        /// </summary>
        public Period SelectedPeriod
        {
            get
            {
                return _selectedPeriod;
            }
            set
            {
                _selectedPeriod = value;
            }
        }

        public string TocNif
        {
            get
            {
                return _tocNif;
            }
            set
            {
                _tocNif = value;
            }
        }

        public Data XmlInfo
        {
            get
            {
                return _xmlInfo;
            }
            set
            {
                _xmlInfo = value;
            }
        }

        public void ExportXML()
        {
            var data = _xmlInfo;
        }

        /// <summary>
        /// Builds twelve consecutive months and four consecutive quarters, each list counting back
        /// from now with the current one first. DateTime.AddMonths rolls the year back across
        /// January.
        /// </summary>
        private void BuildPeriods()
        {
            DateTime currentTime = DateTime.Now;

            List<Period> monthPeriods = new List<Period>();
            for (int i = 1; i <= 12; i++)
            {
                var p = currentTime.AddMonths(-(i - 1));
                monthPeriods.Add(new Period() { Month = p.Month, Year = p.Year });
            }

            List<Period> quarterPeriods = new List<Period>();
            for (int i = 1; i <= 4; i++)
            {
                // Steps back three months at a time. In month 5 this visits months 5, 2, 11 and 8,
                // giving quarters 2, 1, 4 and 3, and the last two fall in the previous year.
                var p = currentTime.AddMonths(-(i - 1) * 3);
                quarterPeriods.Add(new Period() { Quarter = GetQuarter(p.Month), Year = p.Year });
            }

            _periodsTypes = new Dictionary<int, Tuple<string, List<Period>>>
            {
                { 1, new Tuple<string, List<Period>>(RalnoRa.Utils.Localization.Language.Translate(33050), monthPeriods) },
                { 2, new Tuple<string, List<Period>>(RalnoRa.Utils.Localization.Language.Translate(43637), quarterPeriods) }
            };

            SelectedPeriodType = 1;
        }

        /// <summary>
        /// Handler for a routed event. Error checks only TocNif, so this method goes ahead whenever
        /// the NIF passes ValidateNIF.
        /// </summary>
        private void GetData(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.Error))
                return;

            _xmlInfo = new Data()
            {
                SelectedPeriod = _selectedPeriod.Clone(),
                TocNif = _tocNif
            };

            RaisePropertyChanged("XmlInfo");
        }

        /// <summary>
        /// Maps a month from 1 to 12 to its quarter. Any other value gives 0, and a Period with a
        /// Quarter of 0 and no Month has a null Description.
        /// </summary>
        private int GetQuarter(int m)
        {
            if (m >= 1 && m <= 3)
                return 1;
            if (m >= 4 && m <= 6)
                return 2;
            if (m >= 7 && m <= 9)
                return 3;
            if (m >= 10 && m <= 12)
                return 4;

            return 0;
        }

        #region IDataErrorInfo members

        public string Error
        {
            get { return this["TocNif"]; }
        }

        /// <summary>
        /// Returns the translated error text for TocNif or SelectedPeriod when it is invalid. Any
        /// other name, or a valid value, gives null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "TocNif":
                        if (!RalnoRa.Utils.FunctionValidation.ValidateNIF(_tocNif))
                            return RalnoRa.Utils.Localization.Language.Translate(31332);
                        break;

                    case "SelectedPeriod":
                        if (_selectedPeriod == null)
                            return RalnoRa.Utils.Localization.Language.Translate(43638);
                        break;
                }
                return null;
            }
        }

        #endregion

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
}
