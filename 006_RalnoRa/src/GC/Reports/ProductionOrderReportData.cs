using System;
using System.ComponentModel;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A line of a customer order (NE) that the production orders wizard turns into production:
    /// the ordered item and the quantity of the line the production order takes on
    /// (ReferenceQuantity), with the item's stock figures.
    /// </summary>
    public class ProductionOrderNEDetailData : INotifyPropertyChanged
    {
        public Guid DocumentGuid { get; set; }
        public Guid DetailGuid { get; set; }
        public string ItemKeyId { get; set; }
        public string ItemDescription { get; set; }
        public string AttributeCode { get; set; }
        public decimal Quantity { get; set; }
        public decimal ReferenceQuantity { get; set; }
        public decimal ActualStock { get; set; }
        public decimal MinimumStock { get; set; }
        public decimal RestockStock { get; set; }

        public ProductionOrderNEDetailData Clone()
        {
            var clone = (ProductionOrderNEDetailData)MemberwiseClone();
            clone.PropertyChanged = null;
            return clone;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A material line of a production order that the purchase orders wizard (NEF) buys: the
    /// material, its total quantity for the order and its stock in the materials warehouse.
    /// </summary>
    public class ProductionOrderDetailData
    {
        public Guid Guid { get; set; }
        public Guid ProductionOrderGuid { get; set; }
        public string ItemKeyId { get; set; }
        public string ItemDescription { get; set; }
        public string AttributeCode { get; set; }
        public decimal TotalDetailQuantity { get; set; }
        public int MaterialsWarehouseId { get; set; }
        public decimal ActualStock { get; set; }
        public decimal MinimumStock { get; set; }
        public decimal RestockStock { get; set; }
    }
}
