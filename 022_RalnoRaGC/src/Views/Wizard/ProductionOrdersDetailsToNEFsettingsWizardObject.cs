using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The settings of the purchase orders (NEF) wizard for production orders: the series and
    /// document type of the orders to make, and how the quantity to buy is worked out (the
    /// need, or the need less the stock, plus the minimum or restock stock).
    /// </summary>
    public class ProductionOrdersDetailsToNEFsettingsWizardObject : IWizardObject
    {
        private List<XConfigDocumentsSeriesBE> _documentSeries = new List<XConfigDocumentsSeriesBE>();
        private List<XConfigDocumentsTypesBE> _documentTypes = new List<XConfigDocumentsTypesBE>();

        public ProductionOrdersDetailsToNEFsettingsWizardObject(WizardBarItem barItem)
        {
            BarItem = barItem;
        }

        /// <summary>The series offered; the first is chosen.</summary>
        public List<XConfigDocumentsSeriesBE> DocumentSeries
        {
            get { return _documentSeries; }
            set
            {
                _documentSeries = value ?? new List<XConfigDocumentsSeriesBE>();
                DocumentSerie = _documentSeries.FirstOrDefault();
            }
        }

        /// <summary>The document types offered (the supplier orders); the first is chosen.</summary>
        public List<XConfigDocumentsTypesBE> DocumentTypes
        {
            get { return _documentTypes; }
            set
            {
                _documentTypes = value ?? new List<XConfigDocumentsTypesBE>();
                DocumentType = _documentTypes.FirstOrDefault();
            }
        }

        public XConfigDocumentsSeriesBE DocumentSerie { get; set; }

        public XConfigDocumentsTypesBE DocumentType { get; set; }

        public ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode QuantityCalc { get; set; }

        public IWizardSlide CreateNew()
        {
            return new ProductionOrdersDetailsToNEFsettingsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ProductionOrdersDetailsToNEFsettingsWizardSlide);
        }

        /// <summary>The key is the bar item's.</summary>
        public string KeyId
        {
            get { return BarItem.KeyId; }
            set { }
        }

        public WizardBarItem BarItem { get; set; }
    }
}
