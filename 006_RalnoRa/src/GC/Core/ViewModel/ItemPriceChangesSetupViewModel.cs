using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>A document type or series of the price changes setup, ticked when its documents are read.</summary>
    public class ItemPriceChangesSetupLine : BindableBase
    {
        private bool _isSelected = true;

        public int Id { get; set; }

        public string Description { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, "IsSelected"); }
        }
    }

    /// <summary>
    /// The price changes setup wizard: the option, the purchase documents (types that set the
    /// cost price, series, number and date ranges) and the items, suppliers and families the cost
    /// changes are read for; SetupVars hands them to the cost changes screen.
    /// </summary>
    public class ItemPriceChangesSetupViewModel : BindableBase
    {
        private ItemPricesChangesSetupOption _selectedSetupOption;

        public event EventHandler DocTypesDataChanged;
        public event EventHandler DocSeriesDataChanged;

        public ItemPriceChangesSetupViewModel()
        {
            DocDateFilterMin = DateTime.Today.AddMonths(-1);
            DocDateFilterMax = DateTime.Today;
            LoadDocuments();
        }

        public ItemPricesChangesSetupOption SelectedSetupOption
        {
            get { return _selectedSetupOption; }
            set
            {
                _selectedSetupOption = value;
                RaisePropertyChanged("SelectedSetupOption");
                LoadDocuments();
            }
        }

        /// <summary>The purchase document types that set the item cost price.</summary>
        public List<ItemPriceChangesSetupLine> DocTypes { get; private set; }

        public List<ItemPriceChangesSetupLine> DocSeries { get; private set; }

        public int DocNumberFilterMin { get; set; }

        public int DocNumberFilterMax { get; set; }

        public DateTime DocDateFilterMin { get; set; }

        public DateTime DocDateFilterMax { get; set; }

        public decimal VariationValue { get; set; }

        public string InitialItemKey { get; set; }

        public string FinalItemKey { get; set; }

        public string InitialEntityKey { get; set; }

        public string FinalEntityKey { get; set; }

        public int InitialFamilyKey { get; set; }

        public int FinalFamilyKey { get; set; }

        /// <summary>Some series and some document types are ticked.</summary>
        public bool ValidateSeriesAndDocTypes()
        {
            return DocSeries.Any(x => x.IsSelected) && DocTypes.Any(x => x.IsSelected);
        }

        /// <summary>The number and date ranges are not reversed (a maximum number of 0 has no limit).</summary>
        public bool ValidateDocNumbersAndDates()
        {
            return DocNumberFilterMin >= 0 && (DocNumberFilterMax == 0 || DocNumberFilterMax >= DocNumberFilterMin)
                && DocDateFilterMin.Date <= DocDateFilterMax.Date;
        }

        /// <summary>The item, supplier and family ranges are not reversed (an empty end has no limit).</summary>
        public bool ValidateItemFilterVars()
        {
            return InRange(InitialItemKey, FinalItemKey) && InRange(InitialEntityKey, FinalEntityKey)
                && (FinalFamilyKey == 0 || FinalFamilyKey >= InitialFamilyKey);
        }

        /// <summary>What was chosen, for the cost changes screen.</summary>
        public ItemPriceChangesSetupVars SetupVars()
        {
            return new ItemPriceChangesSetupVars
            {
                SelectedSetupOption = _selectedSetupOption,
                SelectedDocTypesIds = DocTypes.Where(x => x.IsSelected).Select(x => x.Id).ToList(),
                SelectedSeriesIds = DocSeries.Where(x => x.IsSelected).Select(x => x.Id).ToList(),
                DocNumberFilterMin = DocNumberFilterMin,
                DocNumberFilterMax = DocNumberFilterMax,
                DocDateFilterMin = DocDateFilterMin,
                DocDateFilterMax = DocDateFilterMax,
                VariationValue = VariationValue,
                InitialItemKey = InitialItemKey,
                FinalItemKey = FinalItemKey,
                InitialEntityKey = InitialEntityKey,
                FinalEntityKey = FinalEntityKey,
                InitialFamilyKey = InitialFamilyKey,
                FinalFamilyKey = FinalFamilyKey
            };
        }

        private void LoadDocuments()
        {
            DocTypes = (GlobalVars.GlobalListXConfigDocumentsTypes ?? new List<XConfigDocumentsTypesBE>())
                .Where(x => x.CanChangeCostPrice())
                .Select(x => new ItemPriceChangesSetupLine { Id = x.Id, Description = x.Description }).ToList();
            DocSeries = (GlobalVars.GlobalListXConfigDocumentsSeries ?? new List<XConfigDocumentsSeriesBE>())
                .Select(x => new ItemPriceChangesSetupLine { Id = x.Id, Description = x.Description }).ToList();
            RaisePropertyChanged("DocTypes");
            RaisePropertyChanged("DocSeries");
            DocTypesDataChanged?.Invoke(this, EventArgs.Empty);
            DocSeriesDataChanged?.Invoke(this, EventArgs.Empty);
        }

        private static bool InRange(string initial, string final)
        {
            return string.IsNullOrEmpty(initial) || string.IsNullOrEmpty(final) || string.Compare(initial, final, StringComparison.OrdinalIgnoreCase) <= 0;
        }
    }
}
