/*
 * Turns grid cell values into display content for DevExpress grid columns whose Tag holds a
 * CellTemplateAttribute. VerifyColumn is the shared gate: each multi-value converter passes the
 * column as values[0] and the cell value as values[1], and formats only when the column's template
 * name matches its own key. CellTemplateSelector maps a template key to a DataTemplate from a XAML
 * resource dictionary. The converters produce the text: an enum display name, or an amount
 * formatted with a currency's decimal places and symbol, which the amount converters take from the
 * row object in values[2]. Every ConvertBack returns null, so the bindings are one-way.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    public class VerifyColumn
    {
        /// <summary>
        /// Returns true only when column is a DevExpress GridColumn, value is non-null, and the
        /// column's Tag is a CellTemplateAttribute whose DataTemplate equals dataTemplate. cta
        /// stays null unless the Tag holds an attribute, but it is still set when the names differ
        /// and false is returned, so callers should rely on the return value.
        /// </summary>
        public static bool GetCellTemplateAttribute(string dataTemplate, object column, object value, out CellTemplateAttribute cta)
        {
            cta = null;
            if (column != null && column is DevExpress.Xpf.Grid.GridColumn && value != null)
            {
                var col = (DevExpress.Xpf.Grid.GridColumn)column;
                if (col != null && col.Tag != null && col.Tag is CellTemplateAttribute)
                {
                    cta = (CellTemplateAttribute)col.Tag;
                    // String == is ordinal and case-sensitive, so "Cell_enum" would not match
                    // "cell_enum".
                    if (cta.DataTemplate == dataTemplate)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Despite its name this is a value converter, not a DataTemplateSelector: the binding supplies
    /// a template key and receives the template.
    /// </summary>
    public class CellTemplateSelector : System.Windows.Data.IValueConverter
    {
        // Convert to DataTemplate
        /// <summary>
        /// Converts from Name to DataTemplate
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // A new ResourceDictionary is created and loaded from CellTemplates.xaml on each
                // call, because none is kept in a field.
                ResourceDictionary resource = new ResourceDictionary();
                resource.Source = new Uri("/RalnoRa.GC;component/DataTemplates/CellTemplates.xaml", UriKind.RelativeOrAbsolute);

                // value itself is the resource key, so it must equal an x:Key in that file; a key
                // mapped to anything other than a DataTemplate also yields null.
                if (resource.Contains(value))
                {
                    if (resource[value] is DataTemplate)
                    {
                        return (DataTemplate)resource[value];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Not supported; always returns null
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetTypes">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    #region CellTemplate converters 
    public class EnumToCellConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Expects the grid column in values[0] and the cell value in values[1]; the attribute's
        /// Parameters must be EnumCellTemplateAttributeParameters, which supplies the enum Type, or
        /// null is returned.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CellTemplateAttribute cta;
            if (VerifyColumn.GetCellTemplateAttribute("cell_enum", values[0], values[1], out cta) && cta.Parameters != null && cta.Parameters is EnumCellTemplateAttributeParameters)
            {
                try
                {
                    var e = ((EnumCellTemplateAttributeParameters)cta.Parameters).Enum;
                    // Type.GetEnumName returns null for a value not defined in the enum and throws
                    // for a value of an unrelated type; the throw is caught below, logged, and
                    // turned into null.
                    var enumName = e.GetEnumName(values[1]);
                    return new EnumMapper(enumName, new EnumTypeConverter(e).GetDisplayName(enumName)).Description;
                }
                catch
                {
                    Log.Write("Erro no conversor EnumToCellConverter");
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class AmountWithCurrencyFieldToCellConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Expects the column in values[0], the amount in values[1] and the row object in
        /// values[2], and acts only on columns tagged "cell_amount_w_currencyField".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CellTemplateAttribute cta;
            if (VerifyColumn.GetCellTemplateAttribute("cell_amount_w_currencyField", values[0], values[1], out cta))
            { 
                try
                {
                    // Default currency, kept when no currency field is named or the row's field
                    // does not resolve to a currency.
                    var doccurrency = GlobalVars.GlobalCurrency;
                    // A fresh parameters object is used when the attribute carries none, so the
                    // formatting below always has a parms to read.
                    AmountCellTemplateParameters parms = new AmountCellTemplateParameters();
                    if (cta.Parameters != null && cta.Parameters is AmountCellTemplateParameters)
                    { 
                        parms = (AmountCellTemplateParameters)cta.Parameters;
                        if (values[2] != null && !string.IsNullOrEmpty(parms.CurrencyField))
                        {
                            Type domainClass = values[2].GetType();
                            // Rows wrapped in a CheckableBase are unwrapped: the property is
                            // looked up on the wrapped BaseType and read from the wrapped Object,
                            // which is written back into values[2], changing the binding's array
                            // in place.
                            if (domainClass.InheritsFrom(typeof(CheckableBase)))
                            {
                                domainClass = ((CheckableBase)values[2]).BaseType;
                                values[2] = ((CheckableBase)values[2]).Object;
                            }

                            // GetProperty returns null when the type has no such property; the
                            // next access then throws and the catch returns null.
                            var infos = domainClass.GetProperty(parms.CurrencyField); //Get properties from model-object 
                            // The field may hold the currency itself or its integer Id; any other
                            // property type leaves the global default.
                            if (infos.PropertyType == typeof(DocumentCurrencyBE))
                            {
                                doccurrency = (DocumentCurrencyBE)infos.GetValue(values[2], null);
                            }
                            else if (infos.PropertyType == typeof(int))
                            {
                                int id = (int)infos.GetValue(values[2], null);
                                // The first currency in GlobalCurrencyList with a matching Id
                                // wins; an Id with no match keeps the default.
                                foreach (var currency in GlobalVars.GlobalCurrencyList)
                                {
                                    if (currency.Id == id)
                                    {
                                        doccurrency = currency;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached when there is no row object or no CurrencyField; only a
                            // console message is written and the default currency is used.
                            System.Console.WriteLine("values[2] is null");
                        }
                    }

                    var val = values[1];
                    // Prices use DecimalItemPlaces when it is positive, otherwise DecimalPlaces,
                    // else whole units. The inner Format builds the pattern: DecimalPlaces 2 gives
                    // "{0:#,###,###,###,##0.00}", so 1234.5 shows as "1,234.50" with the current
                    // culture's separators; with 0 places 1234.6 shows as "1,235".
                    if (parms.IsPrice && doccurrency.DecimalItemPlaces > 0)
                    {
                        val = String.Format(String.Format("{{0:#,###,###,###,##0.{0}}}", new string('0', doccurrency.DecimalItemPlaces)), val);
                    }
                    else if (doccurrency.DecimalPlaces > 0)
                    {
                        val = String.Format(String.Format("{{0:#,###,###,###,##0.{0}}}", new string('0', doccurrency.DecimalPlaces)), val);
                    }
                    else
                    {
                        val = String.Format("{0:#,###,###,###,##0}", val);
                    }

                    // The symbol is added unless the current user's preference turns it off;
                    // SymbolPosition 0 puts it before the number ("$ 1,234.50"), any other value
                    // after it ("1,234.50 $").
                    if (!SystemSettings.CurrentUser.Preferences.DoNotFormatCurrencyValues)
                    {
                        if (doccurrency.SymbolPosition == 0)
                        {
                            val = string.Format("{1} {0}", val, doccurrency.Symbol);
                        }
                        else
                        {
                            val = string.Format("{0} {1}", val, doccurrency.Symbol);
                        }
                    }
                    return val;
                }
                catch
                {
                    Log.Write("Erro no conversor AmountWithCurrencyFieldToCellConverter");
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    public class AmountWithCreditDebitCellConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Same binding layout as the converter above, for columns tagged
        /// "cell_amount_with_credit_debit"; decimal places and symbol placement follow the same
        /// rules, but the amount is shown unsigned with a balance label.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { 
            CellTemplateAttribute cta;
            if (VerifyColumn.GetCellTemplateAttribute("cell_amount_with_credit_debit", values[0], values[1], out cta))
            { 
                try
                {
                    var doccurrency = GlobalVars.GlobalCurrency;
                    AmountWithDebitCreditCellTemplateParameters parms = new AmountWithDebitCreditCellTemplateParameters();
                    if (cta.Parameters != null && cta.Parameters is AmountWithDebitCreditCellTemplateParameters)
                    { 
                        parms = (AmountWithDebitCreditCellTemplateParameters)cta.Parameters;
                        if (!string.IsNullOrEmpty(parms.CurrencyField))
                        {
                            // Unlike the converter above, the currency field is read straight from
                            // values[2] with no CheckableBase unwrapping and must be an int; a
                            // null row, a missing property or another type throws and ends in the
                            // catch.
                            int id = (int)values[2].GetType().GetProperty(parms.CurrencyField).GetValue(values[2], null);
                            foreach (var currency in GlobalVars.GlobalCurrencyList)
                            {
                                if (currency.Id == id)
                                {
                                    doccurrency = currency;
                                    break;
                                }
                            }
                        }
                    }

                    // values[1] must be a boxed decimal, or the cast throws into the catch. The
                    // amount is shown unsigned: -150 is formatted as 150, and its sign returns
                    // only through the balance label.
                    var val = ((decimal)values[1]) < 0 ? -(decimal)values[1] : values[1];
                    if (parms.IsPrice && doccurrency.DecimalItemPlaces > 0)
                    {
                        val = String.Format(String.Format("{{0:#,###,###,###,##0.{0}}}", new string('0', doccurrency.DecimalItemPlaces)), val);
                    }
                    else if (doccurrency.DecimalPlaces > 0)
                    {
                        val = String.Format(String.Format("{{0:#,###,###,###,##0.{0}}}", new string('0', doccurrency.DecimalPlaces)), val);
                    }
                    else
                    {
                        val = String.Format("{0:#,###,###,###,##0}", val);
                    }

                    if (!SystemSettings.CurrentUser.Preferences.DoNotFormatCurrencyValues)
                    {
                        if (doccurrency.SymbolPosition == 0)
                        {
                            val = string.Format("{1} {0}", val, doccurrency.Symbol);
                        }
                        else
                        {
                            val = string.Format("{0} {1}", val, doccurrency.Symbol);
                        }
                    }

                    // Labels are added only when neither equals the empty string; then a positive
                    // amount gets PositiveBalanceLabel, a negative one NegativeBalanceLabel, and
                    // zero gets none. With 2 places and the symbol after, -150 becomes "150.00 $"
                    // followed by the negative label.
                    if (parms.NegativeBalanceLabel != string.Empty && parms.PositiveBalanceLabel != string.Empty  )
                    {
                        if (((decimal)values[1]) > 0)
                        {
                            val = string.Format("{0} {1}", val, parms.PositiveBalanceLabel);
                        }

                        if (((decimal)values[1]) < 0)
                        {
                            val = string.Format("{0} {1}", val, parms.NegativeBalanceLabel);
                        }
                    }
                    return val;
                }
                catch
                {
                    Log.Write("Erro no conversor AmountToCellConvertor");
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    #endregion
}
