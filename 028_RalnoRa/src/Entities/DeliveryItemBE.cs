/*
 * Holds one item of a delivery order, keeping quantity and price as strings with decimal views
 * over them. Most string setters replace null with an empty string. The decimal setters format the
 * value and store it as text, so each pair of views shares one field. Clone returns a
 * field-by-field copy.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class DeliveryItemBE
    {
        private String itemKeyId;
        private String description;
        private String quantity;
        private String price;
        private String type;
        private String status;
        private String statusDh;
        private int orderNumber;
        private int groupNumber;
        private int deliveryStatusId;
        private int productionOrder;
        private decimal zeroPriceDH;
        private String famiItemIdDH;

        /// <summary>
        /// Only ZeroPriceDH, FamiItemIdDH and DiscountValueHolder get values here. The other
        /// strings stay null until set, because the constructor does not go through their setters.
        /// </summary>
        public DeliveryItemBE()
        {
            ZeroPriceDH = 0;
            FamiItemIdDH = "";
            DiscountValueHolder = "";
        }

        public String ItemKeyId
        {
            get { return itemKeyId; }
            set { itemKeyId = value != null ? value : ""; }
        }

        public String Description
        {
            get { return description; }
            set { description = value != null ? value : ""; }
        }

        public String Quantity
        {
            get { return quantity; }
            set { quantity = value != null ? value : ""; }
        }

        /// <summary>
        /// Reads 0 for a null or empty quantity; otherwise parses the text with
        /// StringUtils.StringToDecimal.
        /// </summary>
        public decimal QuantityDecimal
        {
            get
            {
                if (String.IsNullOrEmpty(quantity))
                {
                    return 0;
                }
                return StringUtils.StringToDecimal(quantity);
            }
            set
            {
                // Setting 2.5 stores the text with three decimals, such as 2.500, using the
                // current culture's decimal separator.
                quantity = value.ToString("0.000");
            }
        }

        public String Price
        {
            get { return price; }
            set { price = value != null ? value : ""; }
        }

        public decimal PriceDecimal
        {
            get
            {
                if (String.IsNullOrEmpty(price))
                {
                    return 0;
                }
                // A null or empty price reads as 0 instead of failing to parse.
                return StringUtils.StringToDecimal(price);
            }
            set
            {
                // Setting 3.456 stores the text rounded to two decimals, 3.46, so the decimal read
                // back is 3.46.
                price = value.ToString("0.00");
            }
        }

        public String Type
        {
            get { return type; }
            set { type = value != null ? value : ""; }
        }

        public String Status
        {
            get { return status; }
            set { status = value != null ? value : ""; }
        }

        public String StatusDh
        {
            get { return statusDh; }
            set { statusDh = value != null ? value : ""; }
        }

        public int OrderNumber
        {
            get { return orderNumber; }
            set { orderNumber = value; }
        }

        public int GroupNumber
        {
            get { return groupNumber; }
            set { groupNumber = value; }
        }

        public int DeliveryStatusId
        {
            get { return deliveryStatusId; }
            set { deliveryStatusId = value; }
        }

        public int ProductionOrder
        {
            get { return productionOrder; }
            set { productionOrder = value; }
        }

        public decimal ZeroPriceDH
        {
            get { return zeroPriceDH; }
            set { zeroPriceDH = value; }
        }

        public String FamiItemIdDH
        {
            get { return famiItemIdDH; }
            // Unlike most string properties here, this setter keeps a null value.
            set { famiItemIdDH = value; }
        }

        public String DiscountValueHolder
        {
            get;
            set;
        }

        /// <summary>
        /// MemberwiseClone copies fields one by one. Every field is a string, int or decimal, so
        /// the copy shares no mutable state with the original.
        /// </summary>
        public DeliveryItemBE Clone()
        {
            return (DeliveryItemBE)this.MemberwiseClone();
        }
    }
}
