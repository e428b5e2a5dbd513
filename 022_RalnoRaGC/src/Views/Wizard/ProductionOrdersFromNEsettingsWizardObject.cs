/*
 * Holds the settings the wizard uses to create production orders: a quantity calculation mode, a
 * document series, a production-calculation flag, three warehouses and three dates. The
 * constructor seeds the warehouses and the series from the terminal configuration and the global
 * lists, and sets the dates to the current time. Each setter stores its value and raises
 * PropertyChanged with the property's name, so a bound view sees the change. CreateNew builds the
 * settings slide around this same object, and GetSlideType reports that slide's type.
 */
using System;
using System.Linq;
using System.ComponentModel;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    public class ProductionOrdersFromNEsettingsWizardObject : IWizardObject, INotifyPropertyChanged
    {
        public enum QuantityCalcMode
        { 
            [EnumDisplayNameAttribute(44676)]
            TotalQuantity,
            [EnumDisplayNameAttribute(44677)]
            StockQuantity,
            [EnumDisplayNameAttribute(44678)]
            MimimumStockQuantity,
            [EnumDisplayNameAttribute(44679)]
            RestockQuantity
        }

        /// <summary>
        /// Left uninitialized, so the mode starts as TotalQuantity, the enum member with value 0.
        /// </summary>
        QuantityCalcMode _quantityCalc;
        XConfigDocumentsSeriesBE _documentSerie;
        bool _productionCalc = true;
        /// <summary>
        /// All three warehouses stay 0 when there is no terminal default and the global warehouse
        /// list is null or empty.
        /// </summary>
        int _materialWarehouse;
        int _productionWarehouse;
        int _finalWarehouse; 
        DateTime _creationDate;
        DateTime _productionDate;
        DateTime _finalDate;
        
        public ProductionOrdersFromNEsettingsWizardObject(WizardBarItem barItem)
        {
            this.KeyId = barItem.KeyId;
            this.BarItem = barItem;

            // A non-zero terminal default warehouse takes precedence; otherwise the first entry of
            // the global list is used for all three warehouses.
            if (IniFile.TerminalConfiguration.DefaultWarehouseId != 0)
            {
                _materialWarehouse = _productionWarehouse = _finalWarehouse = IniFile.TerminalConfiguration.DefaultWarehouseId;
            }
            else if (GlobalVars.GlobalListWarehouses != null && GlobalVars.GlobalListWarehouses.Count > 0)
            {
                _materialWarehouse = _productionWarehouse = _finalWarehouse = GlobalVars.GlobalListWarehouses[0].Id;
            }

            // The terminal's default series is tried first. If it is not found, the code takes the
            // first active series, and when offline that series must also have the offline series
            // id. The field may stay null if nothing matches.
            _documentSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultSerieId);
            if (_documentSerie == null)
                _documentSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Inactive == false && (GlobalVars.IsOffline ? x.Id == IniFile.TerminalConfiguration.OfflineSerieId : true));

            // DateTime.Now is read once, so all three dates start with the same value.
            _creationDate = _productionDate = _finalDate = DateTime.Now;
        }

        public IWizardSlide CreateNew()
        {
            // Each call creates a new slide that shares this settings object, so edits made in one
            // slide instance are kept on the object.
            return new ProductionOrdersFromNEsettingsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ProductionOrdersFromNEsettingsWizardSlide);
        }

        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }

        public QuantityCalcMode QuantityCalc
        {
            get { return _quantityCalc; }
            set
            {
                _quantityCalc = value;
                RaisePropertyChanged("QuantityCalc");
            }
        }

        public XConfigDocumentsSeriesBE DocumentSerie
        {
            get { return _documentSerie; }
            set
            {
                _documentSerie = value;
                RaisePropertyChanged("DocumentSerie");
            }
        }

        public bool ProductionCalc
        {
            get { return _productionCalc; }
            set
            {
                _productionCalc = value;
                RaisePropertyChanged("ProductionCalc");
            }
        }

        public int MaterialWarehouse
        {
            get { return _materialWarehouse; }
            set
            {
                _materialWarehouse = value;
                RaisePropertyChanged("MaterialWarehouse");
            }
        }

        public int ProductionWarehouse
        {
            get { return _productionWarehouse; }
            set
            {
                _productionWarehouse = value;
                RaisePropertyChanged("ProductionWarehouse");
            }
        }

        public int FinalWarehouse
        {
            get { return _finalWarehouse; }
            set
            {
                _finalWarehouse = value;
                RaisePropertyChanged("FinalWarehouse");
            }
        }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set
            {
                _creationDate = value;
                RaisePropertyChanged("CreationDate");
            }
        }

        public DateTime ProductionDate
        {
            get { return _productionDate; }
            set
            {
                _productionDate = value;
                RaisePropertyChanged("ProductionDate");
            }
        }

        public DateTime FinalDate
        {
            get { return _finalDate; }
            set
            {
                _finalDate = value;
                RaisePropertyChanged("FinalDate");
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
