namespace RalnoRa.Entities.SAFT
{
    using Newtonsoft.Json;
    using System;
    using System.Xml.Serialization;
    using RalnoRa.Utils;

    /// <summary>
    /// Stock line for the tax audit export. Only the members in the Serializable region become XML
    /// elements; the rest hold working data and are kept out with XmlIgnore.
    /// </summary>
    [Serializable]
    public partial class Stock
    {
        private string _productCode;
        private string _productDescription;
        private string _productNumberCode;
        private string _unitOfMeasure;
        private decimal _quantity;
        private int _groupId;
        private decimal _purchaseNetPrice;
        private bool _discontinued;
        private DateTime _checkDate;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build instances, so keep this
        /// one.
        /// </summary>
        public Stock() { }

        #region Serializable

        /// <summary>
        /// O campo 2.2.1 'ProductCategory' é usado para guardar a categoria dos produtos.
        /// </summary>
        [XmlElement("ProductCategory", IsNullable = false)]
        public ProductCategory ProductCategory { get; set; }

        /// <summary>
        /// 2.2.2 'ProductCode' (maximo de 60 caracteres) deve ser único e é usado para guardar o código dos produtos.
        /// </summary>
        [XmlElement("ProductCode", IsNullable = false)]
        public string ProductCode
        {
            // The field keeps the full code and it is cut only when read, so the export never goes
            // over 60 characters. A 75-character code yields its first 60. Null passes through
            // unchanged.
            get { return _productCode == null ? _productCode : _productCode.Length <= 60 ? _productCode : _productCode.Substring(0, 60); }
            set { _productCode = value; }
        }

        /// <summary>
        /// O campo 2.2.3 'ProductDescription' (maximo de 200 caracteres) é usado para guardar o nome dos produtos.
        /// </summary>
        [XmlElement("ProductDescription", IsNullable = false)]
        public string ProductDescription
        {
            // Same rule with a 200-character limit.
            get { return _productDescription == null ? _productDescription : _productDescription.Length <= 200 ? _productDescription : _productDescription.Substring(0, 200); }
            set { _productDescription = value; }
        }

        /// <summary>
        /// O campo 2.2.15 'ProductNumberCode' (maximo de 60 caracteres) é usado para guardar o código de barras dos produtos. Pode estar vazio.
        /// </summary>
        [XmlElement("ProductNumberCode", IsNullable = false)]
        public string ProductNumberCode
        {
            // Same 60-character cut as ProductCode. Null or empty values pass through unchanged.
            get { return _productNumberCode == null ? _productNumberCode : _productNumberCode.Length <= 60 ? _productNumberCode : _productNumberCode.Substring(0, 60); }
            set { _productNumberCode = value; }
        }

        /// <summary>
        /// O campo 2.2.37 'ClosingStockQuantity' é usado para guardar a quantidade de um produto no final do dia.
        /// </summary>
        [XmlElement("ClosingStockQuantity", IsNullable = false)]
        public decimal ClosingStockQuantity { get; set; }

        /// <summary>
        /// O campo 2.2.38 'UnitOfMeasure' é usado para guardar a unidade de medida de um produto.
        /// </summary>
        [XmlElement("UnitOfMeasure", IsNullable = false)]
        public string UnitOfMeasure
        {
            // The unit is cut to 20 characters when read. The limit is set here, since the summary
            // gives none.
            get { return _unitOfMeasure == null ? _unitOfMeasure : _unitOfMeasure.Length <= 20 ? _unitOfMeasure : _unitOfMeasure.Substring(0, 20); }
            set { _unitOfMeasure = value; }
        }
        #endregion
        #region No XML

        [XmlIgnore]
        public decimal Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        [XmlIgnore]
        public decimal Adjustment
        {
            // Counted quantity minus closing stock. Quantity 12 with ClosingStockQuantity 10 gives
            // 2; Quantity 8 gives -2.
            get { return _quantity - ClosingStockQuantity; }
        }

        [XmlIgnore]
        public int GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        [XmlIgnore]
        public decimal PurchaseNetPrice
        {
            get { return _purchaseNetPrice; }
            set { _purchaseNetPrice = value; }
        }

        [XmlIgnore]
        public bool Discontinued
        {
            get { return _discontinued; }
            set { _discontinued = value; }
        }

        [XmlIgnore]
        public DateTime CheckDate
        {
            get { return _checkDate; }
            set { _checkDate = value; }
        }

        #endregion
    }
}
