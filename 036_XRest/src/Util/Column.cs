/*
 * Turns a grid column's cell-template settings into display data for a data grid. GetFormat gives
 * a numeric format string, GetCellFormatter gives a delegate that formats one DataRow value,
 * GetComboFormat gives a map from raw cell values to labels, and GetIsBitwise flags bitwise enum
 * columns. Each public extension reads either CellTemplateAttribute or CellTemplate with
 * CellTemplateParameters, then branches on a template name. Most branches also overwrite the
 * column's HorizontalContentAlignment as a side effect. Decimal places come from
 * GlobalVars.GlobalCurrency and GlobalXConfigBE, so those globals must be set before formats are
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest.Util
{
    public static class Column
    {
        /// <summary>
        /// Takes the template name from CellTemplateAttribute.DataTemplate when that attribute
        /// exists with IsCellTemplate false. Otherwise it takes CellTemplate, but only if
        /// CellTemplateParameters is also set. A null column, a column with neither source, or an
        /// unknown name returns null.
        /// </summary>
        public static string GetFormat(this RalnoRa.Framework.Column column)
        {
            if (column == null)
            {
                return null;
            }
            string cellTemplate;
            if (column.CellTemplateAttribute != null && !column.CellTemplateAttribute.IsCellTemplate)
            {
                cellTemplate = column.CellTemplateAttribute.DataTemplate;
            }
            else if (column.CellTemplate != null && column.CellTemplateParameters != null)
            {
                cellTemplate = column.CellTemplate;
            }
            else
            {
                return null;
            }
            switch (cellTemplate)
            {
                case "cell_amount_w_currencyField":
                    // The cast throws InvalidCastException if CellTemplateParameters holds another
                    // type. Only IsPrice and the alignment are carried over, and a fresh
                    // AmountCellTemplateAttribute is built so cell_amount can be reused.
                    var cellWithFieldTemplate = (RalnoRa.Utils.AmountWithCurrencyFieldCellTemplateAttribute)column.CellTemplateParameters;
                    column.HorizontalContentAlignment = cellWithFieldTemplate.HorizontalContentAlignment;
                    return cell_amount(new RalnoRa.Utils.AmountCellTemplateAttribute(cellWithFieldTemplate.IsPrice));
                case "cell_amount":
                    column.HorizontalContentAlignment = column.CellTemplateAttribute.HorizontalContentAlignment;
                    return cell_amount((RalnoRa.Utils.AmountCellTemplateAttribute)column.CellTemplateAttribute);
                case "cell_quantity":
                    column.HorizontalContentAlignment = column.CellTemplateAttribute.HorizontalContentAlignment;
                    return cell_quantity((RalnoRa.Utils.QuantityCellTemplateAttribute)column.CellTemplateAttribute);
                case "cell_decimalToInt":
                    column.HorizontalContentAlignment = ColumnHorizontalContentAlignment.Right;
                    // No decimal digits, so under .NET custom numeric formatting a value of 1234.6
                    // shows as 1,235.
                    return "#,###,###,###,##0";
                case "cell_percentage":
                    column.HorizontalContentAlignment = ColumnHorizontalContentAlignment.Right;
                    // The escaped percent sign is a literal character, so the value is not
                    // multiplied by 100: a value of 15 shows as 15%, not 1500%.
                    return "##0\\%";
                case "cell_tax":
                    column.HorizontalContentAlignment = ColumnHorizontalContentAlignment.Right;
                    return "##0.00\\%";
                default:
                    return null;
            }
        }
        /// <summary>
        /// Chooses decimal places in priority order. Price cells use the currency's
        /// DecimalItemPlaces when it is above -1, then the attribute's DecimalPlaces when above -1,
        /// then the currency's DecimalPlaces when positive, and otherwise none. The currency symbol
        /// is then attached.
        /// </summary>
        private static string cell_amount(RalnoRa.Utils.AmountCellTemplateAttribute cellTemplate)
        {
            string format;
            RalnoRa.Entities.DocumentCurrencyBE currency = RalnoRa.Utils.GlobalVars.GlobalCurrency;
            if (cellTemplate.IsPrice && currency.DecimalItemPlaces > -1)
            {
                if (currency.DecimalItemPlaces == 0)
                {
                    format = "###,###,###,###,###,##0";
                }
                else
                {
                    // For example, DecimalItemPlaces 3 yields "###,###,###,###,###,##0.000".
                    format = string.Format("###,###,###,###,###,##0.{0}", new string('0', currency.DecimalItemPlaces));
                }
            }
            else if (cellTemplate.DecimalPlaces > -1)
            {
                if (cellTemplate.DecimalPlaces == 0)
                {
                    format = "###,###,###,###,###,##0";
                }
                else
                {
                    format = string.Format("###,###,###,###,###,##0.{0}", new string('0', cellTemplate.DecimalPlaces));
                }
            }
            else if (currency.DecimalPlaces > 0)
            {
                // Unlike the two branches above, a currency value of 0 falls through to the
                // integer format, which gives the same result.
                format = string.Format("###,###,###,###,###,##0.{0}", new string('0', currency.DecimalPlaces));
            }
            else
            {
                format = "###,###,###,###,###,##0";
            }
            // The backslash makes the symbol's first character literal in the format string.
            // SymbolPosition 0 puts the symbol before the number, for example "\$
            // ###,###,###,###,###,##0.00"; any other value puts it after.
            if (currency.SymbolPosition == 0)
            {
                format = string.Format("{1} {0}", format, "\\" + currency.Symbol);
            }
            else
            {
                format = string.Format("{0} {1}", format, "\\" + currency.Symbol);
            }
            return format;
        }
        /// <summary>
        /// When QuantityDecimalsType is 1, decimals come from global configuration chosen by
        /// document type. Purchase invoices use the purchase setting and stock documents use the
        /// stock setting. Everything else, including a purchase invoice whose purchase setting is
        /// 0, falls to the sales setting. Otherwise the attribute's DecimalPlaces is used, and a
        /// count that is not positive leaves the integer format.
        /// </summary>
        private static string cell_quantity(RalnoRa.Utils.QuantityCellTemplateAttribute cellTemplate)
        {
            string result = "###,###,###,###,###,##0";
            if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsType == 1)
            {
                if (cellTemplate.DocumentType == RalnoRa.Entities.EDocumentType.PurchaseInvoice && RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.PurchaseQuantityDecimalsPlaces > 0)
                {
                    // With no placeholders, string.Format returns its text unchanged; for example,
                    // 2 places appends ".00".
                    result += string.Format("." + new string('0', RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.PurchaseQuantityDecimalsPlaces));
                }
                else if (cellTemplate.DocumentType == RalnoRa.Entities.EDocumentType.StockDocument && RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces > 0)
                {
                    result += string.Format("." + new string('0', RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces));
                }
                else if (RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces > 0)
                {
                    result += string.Format("." + new string('0', RalnoRa.Utils.GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces));
                }
            }
            else if (cellTemplate.DecimalPlaces > 0)
            {
                result += string.Format("."+ new string('0', cellTemplate.DecimalPlaces));
            }
            return result;
        }
        /// <summary>
        /// Returns a delegate that formats the column's FieldName value from a DataRow. It passes
        /// the guard when the attribute has IsCellTemplate true, or when both CellTemplate and its
        /// parameters are set. In either case the switch reads CellTemplate, so an unmatched or
        /// null CellTemplate gives null.
        /// </summary>
        public static Func<System.Data.DataRow, XDctrGridViewColumn.Settings, string> GetCellFormatter(this RalnoRa.Framework.Column column)
        {
            if (column == null || string.IsNullOrEmpty(column.FieldName))
            {
                return null;
            }
            if (column.CellTemplateAttribute is null || !column.CellTemplateAttribute.IsCellTemplate)
            {
                if (column.CellTemplate is null || column.CellTemplateParameters is null)
                {
                    return null;
                }
            }
            switch (column.CellTemplate)
            {
                case "cell_amount_w_currencyField":
                    column.HorizontalContentAlignment = ColumnHorizontalContentAlignment.Right;
                    return cell_amount_w_currencyField(column.FieldName, column.CellTemplateParameters);
                case "cell_attributeCodeDescription":
                    column.HorizontalContentAlignment = ColumnHorizontalContentAlignment.Left;
                    return cell_attributeCodeDescription(column.FieldName);
                default:
                    return null;
            }
        }
        private static Func<System.Data.DataRow, XDctrGridViewColumn.Settings, string> cell_amount_w_currencyField(string field, Object cellTemplateParameters)
        {
            // Parameters are accepted directly, or wrapped in an
            // AmountWithCurrencyFieldCellTemplateAttribute whose Parameters must cast to
            // AmountCellTemplateParameters. Any other type yields no formatter.
            AmountCellTemplateParameters amountParameters = null;
            if (cellTemplateParameters is AmountCellTemplateParameters)
            {
                amountParameters = (AmountCellTemplateParameters)cellTemplateParameters;
            }
            else if (cellTemplateParameters is AmountWithCurrencyFieldCellTemplateAttribute)
            {
                amountParameters = (AmountCellTemplateParameters )((AmountWithCurrencyFieldCellTemplateAttribute)cellTemplateParameters).Parameters;
            }
            else
            {
                return null;
            }
            // The closure captures field and amountParameters once, while the currency is resolved
            // again for every row.
            return (dr, setting) =>
            {
                if (dr.Table.Columns.Contains(field) && dr[field] != null)
                {
                    object value = dr[field];
                    RalnoRa.Entities.DocumentCurrencyBE currency = GlobalVars.GlobalCurrency;
                    // A row can override the global currency. It can hold a DocumentCurrencyBE
                    // directly, or an Int32 id that is looked up in GlobalCurrencyList. An id that
                    // is not found, or any other type, keeps the global currency.
                    if (!String.IsNullOrEmpty(amountParameters.CurrencyField) && dr.Table.Columns.Contains(amountParameters.CurrencyField) && dr[amountParameters.CurrencyField] != null)
                    {
                        object cur = dr[amountParameters.CurrencyField];
                        if (cur is RalnoRa.Entities.DocumentCurrencyBE)
                        {
                            currency = (RalnoRa.Entities.DocumentCurrencyBE)cur;
                        }
                        else if (cur is Int32)
                        {
                            int curId = (Int32)cur;
                            foreach (RalnoRa.Entities.DocumentCurrencyBE c in GlobalVars.GlobalCurrencyList)
                            {
                                if (c.Id == curId)
                                {
                                    currency = c;
                                    break;
                                }
                            }
                        }
                    }
                    string ret;
                    // Prices use DecimalItemPlaces only when it is above 0, so a price with
                    // DecimalItemPlaces 0 falls to DecimalPlaces. With DecimalPlaces 2, the inner
                    // Format builds "{0:#,###,###,###,##0.00}" because doubled braces become
                    // literal braces. The value 1234.5 then renders as "1,234.50".
                    if (amountParameters.IsPrice && currency.DecimalItemPlaces > 0)
                    {
                        ret = string.Format(string.Format("{{0:#,###,###,###,##0.{0}}}", new string('0', currency.DecimalItemPlaces)), value);
                    }
                    else if (currency.DecimalPlaces > 0)
                    {
                        ret = string.Format(string.Format("{{0:#,###,###,###,##0.{0}}}", new string('0', currency.DecimalPlaces)), value);
                    }
                    else
                    {
                        ret = string.Format("{0:#,###,###,###,##0}", value);
                    }
                    // The symbol is added unless the current user's preferences set
                    // DoNotFormatCurrencyValues. Null preferences count as not opting out.
                    if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences == null || !RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.DoNotFormatCurrencyValues)
                    {
                        if (currency.SymbolPosition == 0)
                        {
                            ret = string.Format("{1} {0}", ret, currency.Symbol);
                        }
                        else
                        {
                            ret = string.Format("{0} {1}", ret, currency.Symbol);
                        }
                    }
                    return ret;
                }
                return null;
            };
        }
        /// <summary>
        /// Looks up the cell's text key through ItemAttributeElement.FromKey and returns its
        /// description. If the column is absent, it returns null.
        /// </summary>
        private static Func<System.Data.DataRow, XDctrGridViewColumn.Settings, string> cell_attributeCodeDescription(string field)
        {
            return (dr, setting) =>
            {
                if (dr.Table.Columns.Contains(field) && dr[field] != null)
                {
                    object value = dr[field];
                    if (value != null)
                    {
                        return ItemAttributeElement.FromKey(value.ToString()).GetDescription(false);
                    }
                }
                return null;
            };
        }
        /// <summary>
        /// Applies only to columns whose attribute exists with IsCellTemplate false, which is the
        /// opposite of GetCellFormatter's check. Each case casts Parameters to the type it expects,
        /// so a mismatched type throws.
        /// </summary>
        public static Dictionary<object, string> GetComboFormat(this RalnoRa.Framework.Column column)
        {
            if (column == null)
            {
                return null;
            }
            if (column.CellTemplateAttribute is null || column.CellTemplateAttribute.IsCellTemplate)
            {
                return null;
            }
            switch (column.CellTemplateAttribute.DataTemplate)
            {
                case "cell_enum":
                    column.HorizontalContentAlignment = ColumnHorizontalContentAlignment.Center;
                    return cell_enum((EnumCellTemplateAttributeParameters)column.CellTemplateAttribute.Parameters);
                case "cell_enumObject":
                case "cell_enumBitwise":
                    column.HorizontalContentAlignment = ColumnHorizontalContentAlignment.Center;
                    return cell_enumSomething((Type)column.CellTemplateAttribute.Parameters);
                case "cell_list":
                case "cell_barcodeType":
                case "cell_accountType":
                case "cell_balanceType":
                case "cell_paymentTypes":
                case "cell_paymentModes":
                case "cell_currencyName":
                case "cell_regions":
                case "cell_salesmans":
                case "cell_warehouse":
                case "cell_documentsSeries":
                case "cell_accountCategory":
                case "cell_businessAccount":
                case "cell_documentsTypes":
                case "cell_unitOfSaleItem":
                case "cell_accountHeading":
                case "cell_family":
                case "cell_fixedExpensesAndRevenues":
                    column.HorizontalContentAlignment = ColumnHorizontalContentAlignment.Center;
                    return cell_list((ListCellTemplateAttributeParameters)column.CellTemplateAttribute.Parameters);
                case "cell_countries":
                case "cell_dic":
                    // Copies the supplied dictionary and converts each value to a string, keeping
                    // nulls as null. Unlike the other cases, it leaves the alignment unchanged.
                    return ((DictionaryCellTemplateAttributeParameters)column.CellTemplateAttribute.Parameters).Dic.ToDictionary(x => x.Key, y => y.Value == null ? null: y.Value.ToString());
                default:
                    return null;
            }
        }
        /// <summary>
        /// For the Sex enum, keys become booleans: value 0 maps to false, value 1 maps to true, and
        /// other values are dropped. With PropertyIsInt, keys are ints; otherwise they are the enum
        /// values themselves. An empty result returns null rather than an empty dictionary.
        /// </summary>
        private static Dictionary<object, string> cell_enum(EnumCellTemplateAttributeParameters parameters)
        {
            Dictionary<object, string> ret = new Dictionary<object, string>();
            RalnoRa.Utils.EnumTypeConverter EnumTypeConverter = new RalnoRa.Utils.EnumTypeConverter(parameters.Enum);
            if (parameters.Enum == typeof(RalnoRa.Utils.Sex))
            {
                foreach (object item in parameters.Enum.GetEnumValues())
                {
                    if ((int)item == 0)
                    {
                        ret.Add(false, EnumTypeConverter.GetDisplayName(item));
                    }
                    if ((int)item == 1)
                    {
                        ret.Add(true, EnumTypeConverter.GetDisplayName(item));
                    }
                }
            }
            else if (parameters.PropertyIsInt)
            {
                foreach (object item in parameters.Enum.GetEnumValues())
                {
                    ret.Add((int)item, EnumTypeConverter.GetDisplayName(item));
                }
            }
            else
            {
                foreach (object item in parameters.Enum.GetEnumValues())
                {
                    ret.Add(item, EnumTypeConverter.GetDisplayName(item));
                }
            }
            if (ret.Count > 0)
                return ret;
            return null;
        }
        /// <summary>
        /// Keys are the boxed enum values with their display names. An enum with no members returns
        /// null.
        /// </summary>
        private static Dictionary<object, string> cell_enumSomething(Type enum_type)
        {
            Dictionary<object, string> ret = new Dictionary<object, string>();
            RalnoRa.Utils.EnumTypeConverter EnumTypeConverter = new RalnoRa.Utils.EnumTypeConverter(enum_type);
            foreach (object item in enum_type.GetEnumValues())
            {
                ret.Add(item, EnumTypeConverter.GetDisplayName(item));
            }
            if (ret.Count > 0)
                return ret;
            return null;
        }
        /// <summary>
        /// With MatchByObject, the list items themselves are keys; otherwise the key is read
        /// through ValueProp by reflection. Labels come from DisplayProp, and any non-string label
        /// becomes null through the as cast. Duplicate keys make ToDictionary throw
        /// ArgumentException.
        /// </summary>
        private static Dictionary<object, string> cell_list(ListCellTemplateAttributeParameters parameters)
        {
            Dictionary<object, string> ret;
            if (parameters.MatchByObject)
            {
                ret = parameters.List.ToDictionary(x => x, y => parameters.DisplayProp.GetValue(y, null) as string);
            }
            else
            {
                ret = parameters.List.ToDictionary(x => parameters.ValueProp.GetValue(x, null), y => parameters.DisplayProp.GetValue(y, null) as string);
            }
            if (ret.Count > 0)
                return ret;
            return null;
        }
        /// <summary>
        /// True only for attribute-based columns (IsCellTemplate false) named cell_enumBitwise, the
        /// same columns GetComboFormat maps through cell_enumSomething.
        /// </summary>
        public static bool GetIsBitwise(this RalnoRa.Framework.Column column)
        {
            return (column != null && column.CellTemplateAttribute != null && !column.CellTemplateAttribute.IsCellTemplate && column.CellTemplateAttribute.DataTemplate == "cell_enumBitwise");
        }
    }
}
