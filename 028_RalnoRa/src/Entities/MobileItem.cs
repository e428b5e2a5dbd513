/*
 * Holds a catalog item's identifiers, names, family and type codes, net purchase price, five
 * retail prices, image reference, attributes and batch and serial-number type ids as settable
 * properties, and makes each new item visible at construction.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public partial class MobileItem
    {
        public MobileItem()
        {
            // Items start visible, while every other property keeps its default until assigned:
            // null strings, zero numbers and a false AskPrice.
            IsVisible = true;
        }
        
        public string Id
        {
            get;
            set;
        }
        
        public string Name
        {
            get;
            set;
        }
        
        public string ShortName
        {
            get;
            set;
        }
        
        public int FamilyId
        {
            get;
            set;
        }
        
        public int Type
        {
            get;
            set;
        }
        
        public double PurchaseNetPrice
        {
            get;
            set;
        }
        
        public double RetailPrice1
        {
            get;
            set;
        }
        
        public double RetailPrice2
        {
            get;
            set;
        }
        
        public double RetailPrice3
        {
            get;
            set;
        }
        
        public double RetailPrice4
        {
            get;
            set;
        }
        
        public double RetailPrice5
        {
            get;
            set;
        }
        
        public bool AskPrice
        {
            get;
            set;
        }
        
        public string Image
        {
            get;
            set;
        }
        
        public bool IsVisible
        {
            get;
            set;
        }
        
        /// <summary>
        /// The constructor does not create this list, so it is null until a caller assigns one.
        /// </summary>
        public List<ItemAttribute> Attributes
        {
            get;
            set;
        }
        
        public int BatchTypeId
        {
            get;
            set;
        }
        
        public int SerialNumberTypeId
        {
            get;
            set;
        }
    }
}
