/*
 * Produces the column definitions for an item stock grid: warehouse id, warehouse description and
 * available quantity, plus one column per attribute of the given item placed before the quantity.
 * Attribute columns carry a formatter that turns the attribute value id stored in each row into
 * the value's display text. It does this by looking up the row's item in
 * GlobalVars.GlobalDictionaryItems.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms.ColumnsSettings
{
    public static class ItemStockColumnsSettings
    {
        public static List<XDctrGridViewColumn.Settings> GetColumnsWithAttributes(ItemBE currentItem)
        {
            var columns = new List<XDctrGridViewColumn.Settings>
            {
                new XDctrGridViewColumn.Settings("WarehouseId", null, typeof(int), true, false)
                {
                    Caption = Language.Translate(31984),
                    HorizontalAlignment = XDctrGridViewColumn.HAlignment.left
                },
                new XDctrGridViewColumn.Settings("WarehouseDescription", null, typeof(string), true, false)
                {
                    Caption = Language.Translate(32099)
                },
                 new XDctrGridViewColumn.Settings("AvailableQuantity", null, typeof(decimal), true, false)
                {
                    Caption = Language.Translate(31985),
                    HorizontalAlignment = XDctrGridViewColumn.HAlignment.right
                }
            };

            // A null item, a null AttributeInfo or HasAttributes being false all yield just the
            // three base columns.
            if (currentItem?.AttributeInfo?.HasAttributes == true)
            {
                foreach (var attribute in currentItem.AttributeInfo.Attributes)
                {
                    // Inserting at Count - 1 keeps AvailableQuantity last while keeping attribute
                    // order. With attributes 4 and 9 the result is WarehouseId,
                    // WarehouseDescription, AttributeValueId_4, AttributeValueId_9,
                    // AvailableQuantity. The id suffix is parsed back by the formatter.
                    columns.Insert(columns.Count - 1, new XDctrGridViewColumn.Settings("AttributeValueId_" + attribute.Id, null, (Type)null, true, false)
                    {
                        Caption = attribute.Name,
                        Formatter = ItemAttributeDisplayFormat,
                        HorizontalAlignment = XDctrGridViewColumn.HAlignment.left,

                    });
                }
            }

            return columns;
        }

        private static string ItemAttributeDisplayFormat(DataRow line, XDctrGridViewColumn.Settings column)
        {
            // DataRow indexing returns DBNull rather than null for empty cells, so this test
            // checks for both.
            if (line[column.Field] == null || line[column.Field] is DBNull || line["ItemKeyId"] == null)
            {
                // An empty cell or a missing item key shows a blank cell rather than N/A.
                return null;
            }

            // The row's table must have an ItemKeyId column; an item absent from the global
            // dictionary is shown as N/A.
            if (!GlobalVars.GlobalDictionaryItems.TryGetValue(line["ItemKeyId"].ToString(), out ItemBE item))
            {
                return "N/A";
            }

            var attributeValueId = Convert.ToInt32(line[column.Field]);
            // For the field AttributeValueId_4, Split gives AttributeValueId and 4, so attributeId
            // is 4.
            var attributeId = Convert.ToInt32(column.Field.Split('_')[1]);

            // Finds the attribute by id on the item, then the value by id within that attribute; a
            // missing attribute or value gives N/A.
            return item?.AttributeInfo.Attributes.FirstOrDefault(x => x.Id == attributeId)?.Values.FirstOrDefault(x => x.Id == attributeValueId)?.Value ?? "N/A";
        }
    }
}
