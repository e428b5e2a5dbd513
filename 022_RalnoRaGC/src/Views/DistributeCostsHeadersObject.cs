namespace RalnoRa.GC.Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using RalnoRa.Entities;
    using RalnoRa.GC.Views.Wizard;

    /// <summary>
    /// The by-documents step of the cost distribution wizard: the total cost shared among the
    /// chosen documents (by their net value, or by their quantities, as the settings say), and by
    /// each document among its lines the same way; the lines of one document can be changed by
    /// hand (OpenSlideDetails). The step is left only when the documents take the whole total.
    /// </summary>
    public class DistributeCostsHeadersObject : IWizardObject, INotifyPropertyChanged
    {
        private DistributeCostsSettings _settings;
        private ObservableCollection<DistributeCostsDocument> _allDocuments;
        private DistributeCostsDocument _selectedDocument;

        public DistributeCostsHeadersObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
        }

        /// <summary>Asks the wizard to show the lines of the selected document.</summary>
        public event EventHandler OpenSlideDetails;

        public event PropertyChangedEventHandler PropertyChanged;

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        /// <summary>The headers chosen in the previous step.</summary>
        public ObservableCollection<DocumentHeaderBE> AllHeaders { get; set; }

        /// <summary>The chosen documents with their lines.</summary>
        public ObservableCollection<DistributeCostsDocument> AllDocuments
        {
            get => _allDocuments;
            set
            {
                _allDocuments = value;
                RaisePropertyChanged("AllDocuments");
            }
        }

        public DistributeCostsDocument SelectedDocument
        {
            get => _selectedDocument;
            set
            {
                _selectedDocument = value;
                RaisePropertyChanged("SelectedDocument");
            }
        }

        public decimal TotalCost { get; set; }

        /// <summary>Setting them shares the total cost again.</summary>
        public DistributeCostsSettings DistributeCostsSettings
        {
            get => _settings;
            set
            {
                _settings = value;
                if (_settings != null)
                    ApplyDistributeCostsOption();
            }
        }

        /// <summary>0 shares by value, 1 by quantity.</summary>
        public int SelectedDistributeCostsOption
        {
            get => _settings?.DistributeCostsOption ?? 0;
            set
            {
                _settings.DistributeCostsOption = value;
                ApplyDistributeCostsOption();
            }
        }

        public bool UpdateItemPrice
        {
            get => _settings != null && _settings.UpdateItemPrice;
            set => _settings.UpdateItemPrice = value;
        }

        /// <summary>The documents take the whole total cost.</summary>
        public bool IsValid()
        {
            return _allDocuments != null && _allDocuments.Count > 0 && _allDocuments.Sum(x => x.ExtraCost) == TotalCost;
        }

        /// <summary>Shows the lines of the selected document (when one is selected).</summary>
        public void OpenDetails()
        {
            if (_selectedDocument != null)
                OpenSlideDetails?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shares the total cost among the documents, and each document's share among its lines,
        /// by net value (option 0) or by quantity (option 1); shares are rounded to 4 decimals and
        /// the last takes the remainder, so they add up to the whole.
        /// </summary>
        public void ApplyDistributeCostsOption()
        {
            if (_allDocuments == null || _allDocuments.Count == 0 || _settings == null)
                return;
            bool byQuantity = _settings.DistributeCostsOption == 1;
            List<decimal> shares = Share(TotalCost, _allDocuments.Select(x => byQuantity ? x.Details.Sum(d => d.Quantity) : x.Details.Sum(d => d.TotalNetAmount)).ToList());
            for (int i = 0; i < _allDocuments.Count; i++)
            {
                DistributeCostsDocument document = _allDocuments[i];
                document.ExtraCost = shares[i];
                List<decimal> lineShares = Share(shares[i], document.Details.Select(d => byQuantity ? d.Quantity : d.TotalNetAmount).ToList());
                for (int j = 0; j < document.Details.Count; j++)
                    document.Details[j].ExtraCost = lineShares[j];
            }
            RaisePropertyChanged("AllDocuments");
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public IWizardSlide CreateNew()
        {
            return new DistributeCostsHeaders(KeyId, this);
        }

        public Type GetSlideType()
        {
            return typeof(DistributeCostsHeaders);
        }

        /// <summary>The total in parts proportional to the weights (nothing when they add up to zero).</summary>
        private static List<decimal> Share(decimal total, List<decimal> weights)
        {
            decimal sum = weights.Sum();
            List<decimal> shares = weights.Select(w => sum == 0 ? 0 : Math.Round(total * w / sum, 4, MidpointRounding.AwayFromZero)).ToList();
            if (sum != 0 && shares.Count > 0)
                shares[shares.Count - 1] += total - shares.Sum();
            return shares;
        }
    }
}
