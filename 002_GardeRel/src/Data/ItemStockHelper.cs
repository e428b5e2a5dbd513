using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using MySql.Data.MySqlClient;
using RalnoRa.Utils;
using GardeRel.Entities;
using System.Data.Common;
using GardeRel.Importer;
using GardeRel.Utils;

namespace GardeRel.Data
{
    /// <summary>
    /// Guarda la existencia de un item en un almacen concreto
    /// </summary>
    public class ItemStockHelper
    {
        string _itemKeyId;
        List<ItemAttributeElement> _attributesElements;
        int _warehouseId;
        decimal _availableQty;
        decimal _reorderPoint;
        decimal _restockLevel;
        string _warehouseLocation;

        /// <summary>
        /// Identificador del item
        /// </summary>
        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }
        /// <summary>
        /// Talla y color del item existente en el almacen
        /// </summary>
        public List<ItemAttributeElement> AttributesElements
        {
            get { return _attributesElements; }
            set { _attributesElements = value; }
        }

        /// <summary>
        /// Identifiacdor del almacen al que pertenece esta cantidad de item
        /// </summary>
        public Int32 WarehouseId
        {
            get { return _warehouseId; }
            set { _warehouseId = value; }
        }
        /// <summary>
        /// Disponibilidad del item
        /// </summary>
        public decimal AvailableQty
        {
            get { return _availableQty; }
            set { _availableQty = value; }
        }

        /// <summary>
        /// Reorder point and restock level are copied as read. This class does not relate them to
        /// AvailableQty.
        /// </summary>
        public decimal ReorderPoint
        {
            get { return _reorderPoint; }
            set { _reorderPoint = value; }
        }
        public decimal RestockLevel
        {
            get { return _restockLevel; }
            set { _restockLevel = value; }
        }
        /// <summary>
        /// Localización del item dentro del almacen que lo contiene
        /// </summary>
        public string WarehouseLocation
        {
            get { return _warehouseLocation; }
            set { _warehouseLocation = value; }
        }
    }
}
