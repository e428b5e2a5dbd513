using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.GC.Views.Wizard.ProductionOrdersDetails_To_NEF_WizardManager;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// One row per material and supplier of it (the item's suppliers, else its default one); the
    /// default supplier's row (else the first) comes checked. The result is every row.
    /// </summary>
    public partial class DetailsBySupplierChooserWizardSlide : UserControl, IWizardSlide
    {
        /// <summary>A material to buy from one supplier, checked when it is ordered from it.</summary>
        public class CheckableItemSupplier
        {
            public bool IsChecked { get; set; }

            /// <summary>The material's ItemExtraInfo.Id.</summary>
            [Browsable(false)]
            public string ItemId { get; set; }

            public string ItemKeyId { get; set; }
            public string Description { get; set; }
            public string AttributeCode { get; set; }

            [Browsable(false)]
            public Entity Supplier { get; set; }

            public string SupplierName { get { return Supplier?.KeyId + " " + Supplier?.Name; } }

            public decimal Quantity { get; set; }
        }

        private readonly DetailsBySupplierChooserWizardObject _obj;
        private List<CheckableItemSupplier> _lines = new List<CheckableItemSupplier>();

        public DetailsBySupplierChooserWizardSlide(DetailsBySupplierChooserWizardObject obj)
        {
            _obj = obj;
            KeyId = obj.KeyId;
            InitializeComponent();
        }

        /// <summary>Lists the materials without a supplier (the wizard shows it below the slide).</summary>
        public FrameworkElement ErrorPanel
        {
            get { return (FrameworkElement)FindResource("ErrorPanel"); }
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }
        public string NextButtonText { get { return null; } }
        public object Result { get { return _lines; } }
        public List<Button> ExtraButtons { get { return null; } }

        /// <summary>The rows are made again on each visit, with the quantities of the chosen calculation.</summary>
        public void SlideLoaded()
        {
            var provider = new ItemSupplierProvider();
            var entities = GlobalVars.GlobalListEntity ?? new List<Entity>();
            var missing = new List<string>();
            _lines = new List<CheckableItemSupplier>();
            foreach (ItemExtraInfo info in _obj.Items.Values)
            {
                ItemBE item = GlobalVars.GlobalListItemBE?.FirstOrDefault(x => x.KeyId == info.KeyId);
                List<string> supplierKeys = provider.GetAllFromItem(info.KeyId).Select(x => x.SupplierId).ToList();
                if (supplierKeys.Count == 0 && !string.IsNullOrEmpty(item?.DefaultSupplierKeyId))
                    supplierKeys.Add(item.DefaultSupplierKeyId);
                List<Entity> suppliers = supplierKeys.Distinct().Select(k => entities.FirstOrDefault(e => e.KeyId == k)).Where(e => e != null).ToList();
                if (suppliers.Count == 0)
                {
                    missing.Add(info.Id);
                    continue;
                }
                Entity preferred = suppliers.FirstOrDefault(x => x.KeyId == item?.DefaultSupplierKeyId) ?? suppliers[0];
                foreach (Entity supplier in suppliers)
                {
                    _lines.Add(new CheckableItemSupplier
                    {
                        IsChecked = supplier == preferred,
                        ItemId = info.Id,
                        ItemKeyId = info.KeyId,
                        Description = info.Description,
                        AttributeCode = info.AttributeCode,
                        Supplier = supplier,
                        Quantity = QuantityOf(info)
                    });
                }
            }
            MainGrid.ItemsSource = _lines;
            var error = (TextBlock)ErrorPanel;
            error.Text = missing.Count == 0 ? string.Empty : "Sem fornecedor: " + string.Join(", ", missing);
        }

        private decimal QuantityOf(ItemExtraInfo info)
        {
            switch (_obj.QuantityCalc)
            {
                case ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode.StockQuantity: return info.StockQuantity;
                case ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode.MimimumStockQuantity: return info.StockMinimumQuantity;
                case ProductionOrdersFromNEsettingsWizardObject.QuantityCalcMode.RestockQuantity: return info.RestockQuantity;
                default: return info.TotalQuantity;
            }
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        /// <summary>Something must be ordered: a checked row with a quantity.</summary>
        public bool CanNavigateNextSlide()
        {
            return _lines.Any(x => x.IsChecked && x.Quantity > 0);
        }
    }
}
