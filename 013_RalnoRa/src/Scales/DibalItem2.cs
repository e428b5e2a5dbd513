namespace RalnoRa.Scales
{
    /// <summary>
    /// An item as Dibalscop.dll's ItemsSend2 reads it (the extended item record, with offer, barcode
    /// and label fields). Passed by value in arrays, so field order and types define the layout.
    /// </summary>
    public struct DibalItem2
    {
        public char operation;
        public int code;
        public int directKey;
        public double price;
        public string itemName;
        public string scaleMessage;
        public int type;
        public int extraField1;
        public int extraField2;
        public int extraField3;
        public int extraField4;
        public double offerPrice;
        public string lastSellDate;
        public string offerDateLimit;
        public double offerNumber;
        public string barcode;
        public int extraField5;
        public int barcodeType;
        public int extraField6;
        public string labelGonderPlace;

        public DibalItem2(char _operation, int _code, int _directKey, double _price, string _itemName, string _scaleMessage, int _type,
            int _extraField1, int _extraField2, int _extraField3, int _extraField4, double _offerPrice, string _lastSellDate,
            string _offerDateLimit, double _offerNumber, string _barcode, int _extraField5, int _barcodeType, int _extraField6, string _labelGonderPlace)
        {
            this.operation = _operation;
            this.code = _code;
            this.directKey = _directKey;
            this.price = _price;
            this.itemName = _itemName;
            this.scaleMessage = _scaleMessage;
            this.type = _type;
            this.extraField1 = _extraField1;
            this.extraField2 = _extraField2;
            this.extraField3 = _extraField3;
            this.extraField4 = _extraField4;
            this.offerPrice = _offerPrice;
            this.lastSellDate = _lastSellDate;
            this.offerDateLimit = _offerDateLimit;
            this.offerNumber = _offerNumber;
            this.barcode = _barcode;
            this.extraField5 = _extraField5;
            this.barcodeType = _barcodeType;
            this.extraField6 = _extraField6;
            this.labelGonderPlace = _labelGonderPlace;
        }
    }
}
