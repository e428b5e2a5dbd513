/*
 * Turns the cell template attribute declared on an entity property into DevExpress grid edit
 * settings for the matching column, and in some cases reconfigures that column directly. The
 * values array holds the attribute first, its horizontal alignment second and the GridColumn
 * third. A private builder exists for each attribute kind: enum and enum-object attributes become
 * key/display combo boxes, amounts and quantities become numeric masked text editors, and list and
 * search attributes become bound combo boxes. Image and extendable-object attributes rewrite the
 * column's Binding, and its EditSettings or DisplayTemplate, on the GridColumn in values[2].
 * horizontalAlignment then applies the requested alignment to a plain text or combo result. Masks
 * and link templates depend on shared global state: GlobalVars currency and configuration, and
 * SystemSettings user preferences.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;

namespace RalnoRa.GC.Utils
{
    public partial class CellTemplateAtributeToColumnEditSettings : IMultiValueConverter
    {
        /// <summary>
        /// Single-value entry point. It packs the attribute into the three-slot array the
        /// multi-value Convert expects. The column slot is null, so builders that need a GridColumn
        /// in values[2] (cell_image, cell_extendableObject_customValue) leave every column
        /// untouched on this path.
        /// </summary>
        public object Convert(object value)
        {
            // The alignment slot is filled only when value is a CellTemplateAttribute; for null or
            // any other object it is null.
            return Convert(new object[] { value, value != null && value is RalnoRa.Utils.CellTemplateAttribute ? (object)((RalnoRa.Utils.CellTemplateAttribute)value).HorizontalContentAlignment : null, null }, null, null, null);
        }

        /// <summary>
        /// The conversion is one-way; grid edits are never mapped back to an attribute.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Builds a key/display combo box from the enum type in
        /// EnumCellTemplateAttributeParameters. It returns null when the attribute or its
        /// parameters are missing or of another type.
        /// </summary>
        private ComboBoxEditSettings cell_enum(RalnoRa.Utils.EnumCellTemplateAttribute cellTemplate)
        {
            if (cellTemplate != null && cellTemplate.Parameters != null && cellTemplate.Parameters is RalnoRa.Utils.EnumCellTemplateAttributeParameters)
            {
                RalnoRa.Utils.EnumCellTemplateAttributeParameters parameters = (RalnoRa.Utils.EnumCellTemplateAttributeParameters)cellTemplate.Parameters;
                var converter = new RalnoRa.Utils.EnumTypeConverter(parameters.Enum);
                Dictionary<object, string> list = new Dictionary<object, string>();
                // A Sex column is treated as a bool property, so each enum member is keyed by a
                // bool and not by the enum value.
                if (parameters.Enum == typeof(Sex))
                {
                    foreach (var enum1 in parameters.Enum.GetEnumValues())
                    {
                        // Male maps to the key false and Female to true. Any other Sex member is
                        // left out of the list.
                        if ((int)enum1 == (int)Sex.Male)
                            list.Add(false, converter.GetDisplayName(enum1));
                        if ((int)enum1 == (int)Sex.Female)
                            list.Add(true, converter.GetDisplayName(enum1));
                    }
                    // The Sex combo allows clearing the cell to null. The general enum combo below
                    // instead disables typed text.
                    return new ComboBoxEditSettings
                    {
                        ItemsSource = list,
                        ValueMember = "Key",
                        DisplayMember = "Value",
                        AllowNullInput = true
                    };
                }
                else
                {
                    // When the property is stored as int, keys are the numeric values so they
                    // equal the property's values; otherwise the boxed enum values are the keys.
                    if (parameters.PropertyIsInt)
                    {
                        foreach (var enum1 in parameters.Enum.GetEnumValues())
                        {
                            // Unboxing to int succeeds only for enums whose underlying type is
                            // int; any other underlying type throws InvalidCastException.
                            list.Add((int)enum1, converter.GetDisplayName(enum1));
                        }
                    }
                    else
                    {
                        foreach (var enum2 in parameters.Enum.GetEnumValues())
                        {
                            list.Add(enum2, converter.GetDisplayName(enum2));
                        }
                    }
                    return new ComboBoxEditSettings
                    {
                        ItemsSource = list,
                        ValueMember = "Key",
                        DisplayMember = "Value",
                        IsTextEditable = false
                    };
                }
            }
            // Reached when the attribute, its parameters, or their type do not fit, which leaves
            // the caller free to fall back to other settings.
            return null;
        }

        /// <summary>
        /// Like the general enum branch of cell_enum, but the enum Type is the attribute's
        /// Parameters itself. Keys are always the boxed enum values.
        /// </summary>
        private ComboBoxEditSettings cell_enumObject(RalnoRa.Utils.EnumObjectCellTemplateAttribute cellTemplate)
        {
            if (cellTemplate != null && cellTemplate.Parameters != null)
            {
                Type t = cellTemplate.Parameters as Type;
                RalnoRa.Utils.EnumTypeConverter converter = new RalnoRa.Utils.EnumTypeConverter(t);

                Dictionary<object, string> list = new Dictionary<object, string>();
                foreach (var enum1 in t.GetEnumValues())
                {
                    list.Add(enum1, converter.GetDisplayName(enum1));
                }
                return new ComboBoxEditSettings
                {
                    ItemsSource = list,
                    ValueMember = "Key",
                    DisplayMember = "Value",
                    IsTextEditable = false
                };
            }
            return null;
        }

        /// <summary>
        /// Builds a numeric mask with currency symbol for money columns. For example, a price with
        /// DecimalItemPlaces 2 and symbol "$" at position 0 gives the mask "\$
        /// ###,###,###,###,###,##0.00".
        /// </summary>
        public TextEditSettings cell_amount(AmountCellTemplateAttribute cellTemplate)
        {
            if (cellTemplate != null)
            {
                string mask = null;
                DocumentCurrencyBE currency = GlobalVars.GlobalCurrency;
                // Precedence runs in this order: item decimals for prices (when not negative),
                // then the attribute's own DecimalPlaces (when not negative), then the currency's
                // general DecimalPlaces.
                if (cellTemplate.IsPrice && currency.DecimalItemPlaces > -1)
                {
                    if (currency.DecimalItemPlaces == 0)
                        mask = string.Format("###,###,###,###,###,##0");
                    else
                        mask = string.Format("###,###,###,###,###,##0.{0}", new String('0', currency.DecimalItemPlaces));
                }
                else if (cellTemplate.DecimalPlaces > -1)
                {
                    if (cellTemplate.DecimalPlaces == 0)
                        mask = string.Format("###,###,###,###,###,##0");
                    else
                        mask = string.Format("###,###,###,###,###,##0.{0}", new String('0', cellTemplate.DecimalPlaces));
                }
                else
                {
                    // In this fallback, 0 or a negative place count gives an integer mask.
                    if (currency.DecimalPlaces > 0)
                        mask = string.Format("###,###,###,###,###,##0.{0}", new String('0', currency.DecimalPlaces));
                    else
                        mask = string.Format("###,###,###,###,###,##0");
                }

                // The symbol is prefixed with a backslash so the mask treats it as a literal.
                // SymbolPosition 0 places it before the number; any other value places it after.
                if (currency.SymbolPosition == 0)
                    mask = string.Format("{1} {0}", mask, "\\" + currency.Symbol);
                else
                    mask = string.Format("{0} {1}", mask, "\\" + currency.Symbol);
                // MaskUseAsDisplayFormat makes read-only cells show the same grouping and symbol
                // as the editor.
                return new TextEditSettings
                {
                    MaskType = MaskType.Numeric,
                    Mask = mask,
                    MaskUseAsDisplayFormat = true
                };
            }
            return null;
        }

        /// <summary>
        /// Builds a numeric mask for quantity columns, starting with the integer grouping pattern
        /// and appending decimals when the configuration asks for them.
        /// </summary>
        public TextEditSettings cell_quantity(QuantityCellTemplateAttribute cellTemplate)
        {
            if (cellTemplate != null)
            {
                string mask = "###,###,###,###,###,##0";
                // Type 1 takes decimals from the global configuration by document type; any other
                // type uses the attribute's own DecimalPlaces.
                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.QuantityDecimalsType == 1)
                {
                    // Any other document type, and a Purchase or Stock type whose own setting is
                    // 0, falls through to the sales setting. For example, 3 sales places give the
                    // mask "###,###,###,###,###,##0.000".
                    if (cellTemplate.DocumentType == EDocumentType.Purchase && GlobalVars.GlobalXConfigBE.OtherConfigurations.PurchaseQuantityDecimalsPlaces > 0)
                        mask += string.Format("." + new String('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.PurchaseQuantityDecimalsPlaces));
                    else if (cellTemplate.DocumentType == EDocumentType.Stock && GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces > 0)
                        mask += string.Format("." + new String('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces));
                    else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces > 0)
                        mask += string.Format("." + new String('0', GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces));
                }
                else
                {
                    // A DecimalPlaces of 0 or less keeps the integer-only mask.
                    if (cellTemplate.DecimalPlaces > 0)
                        mask += string.Format("." + new String('0', cellTemplate.DecimalPlaces));
                }
                return new TextEditSettings
                {
                    MaskType = MaskType.Numeric,
                    Mask = mask,
                    MaskUseAsDisplayFormat = true
                };
            }
            return null;
        }

        /// <summary>
        /// Builds a combo box over a caller-supplied list, using the display and value member names
        /// from the parameters.
        /// </summary>
        private ComboBoxEditSettings cell_list(ListCellTemplateAttribute cellTemplate)
        {
            if (cellTemplate != null && cellTemplate.Parameters != null)
            {
                // Parameters must be a ListCellTemplateAttributeParameters; with any other type
                // the direct cast throws InvalidCastException.
                ListCellTemplateAttributeParameters parameters = (ListCellTemplateAttributeParameters)cellTemplate.Parameters;
                var setting = new ComboBoxEditSettings
                {
                    ItemsSource = parameters.List,
                    DisplayMember = parameters.Display,
                    IsTextEditable = false,
                };
                // With MatchByObject, no ValueMember is set, so the selected item object itself
                // becomes the edit value.
                if (!parameters.MatchByObject)
                    setting.ValueMember = parameters.Value;
                return setting;
            }
            return null;
        }

        /// <summary>
        /// Builds a read-only combo box over every entity the presenter returns, with its default
        /// drop-down button replaced by a search button that opens the entity search.
        /// </summary>
        private ComboBoxEditSettings cell_search(SearchCellTemplateAttribute cellTemplate)
        {
            if (cellTemplate != null && cellTemplate.Parameters != null)
            {
                SearchCellTemplateAttributeParameters param = (SearchCellTemplateAttributeParameters)cellTemplate.Parameters;
                // The property is looked up once here and captured by the click handler, which
                // uses its type as the editor's value type.
                System.Reflection.PropertyInfo pi = param.Type.GetProperty(param.Value);
                // GetAll runs once, when the settings are built. Entities added afterwards appear
                // only after the settings are rebuilt.
                var setting = new ComboBoxEditSettings()
                {
                    ItemsSource = param.Presenter.GetAll(false),
                    ValueMember = param.Value,
                    DisplayMember = param.Display,
                    IsTextEditable = false,
                    AllowDefaultButton = false,
                };
                // AllowDefaultButton is false above, so this search glyph button is the editor's
                // only button.
                var buttonInfo = new ButtonInfo
                {
                    GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Search
                };
                // The handler climbs from the clicked Button through its ButtonInfo DataContext to
                // the owning ComboBoxEdit. If any link in that chain is missing or has another
                // type, the handler does nothing.
                buttonInfo.Click += (sender, e) =>
                {
                    if (sender != null && sender is Button)
                    {
                        object dataContext = ((Button)sender).DataContext;
                        if (dataContext != null && dataContext is ButtonInfo)
                        {
                            object parent = ((ButtonInfo)dataContext).Parent;
                            if (parent != null && parent is ComboBoxEdit)
                            {
                                ComboBoxEdit cb = (ComboBoxEdit)parent;
                                // EditValueType is set before selecting, so the value taken from
                                // the chosen entity has the property's type.
                                cb.EditValueType = pi.PropertyType;
                                // FindEntity returns the chosen entity, or null when the search is
                                // closed without a choice.
                                object newItem = Search.FindEntity(param.Presenter, null, "", false, false);
                                if (newItem != null)
                                {
                                    // Assigning SelectedItem lets the combo derive EditValue
                                    // through ValueMember. A null result leaves the current value
                                    // unchanged.
                                    cb.SelectedItem = newItem;
                                }
                            }
                        }
                    }
                };
                setting.Buttons.Add(buttonInfo);
                return setting;
            }
            return null;
        }

        /// <summary>
        /// Configures how an image column shows Guid, Bitmap or Uri values by rewriting the
        /// GridColumn in values[2]. Parameters names the source type; for any other type, no
        /// column, or a non-GridColumn slot, nothing is changed.
        /// </summary>
        private ImageEditSettings cell_image(CellTemplateAttribute cta, object[] values)
        {
            Type t = cta.Parameters as Type;
            if (t != null && values.Length >= 3 && values[2] != null)
            {
                GridColumn column = values[2] as GridColumn;
                if (column != null)
                {
                    // A dotted FieldName (a nested path) cannot simply be rebound, so it takes the
                    // MultiBinding branch below.
                    string[] properties = column.FieldName.Split(new Char[] { '.' });
                    if (properties.Length == 1)
                    {
                        // Guid and Bitmap values go through converters that produce an image
                        // source for display.
                        if (t == typeof(Guid))
                        {
                            column.Binding = new Binding(column.FieldName)
                            {
                                Converter = new GuidToBitmapImage(),
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            };
                        }
                        else if (t == typeof(Bitmap))
                        {
                            column.Binding = new Binding(column.FieldName)
                            {
                                Converter = new BitmapToBitmapImage(),
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            };
                        }
                        else if (t == typeof(Uri))
                        {
                            column.Binding = new Binding(column.FieldName)
                            {
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            };
                            // Uri images are shown at natural size, centred, in a column whose
                            // width is fixed after best-fitting to its rows.
                            column.BestFitArea = BestFitArea.Rows;
                            column.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                            column.FixedWidth = true;
                            column.EditSettings = new ImageEditSettings
                            {
                                Stretch = System.Windows.Media.Stretch.None,
                                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                                HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center,
                            };
                        }
                    }
                    else if (properties.Length > 1)
                    {
                        // GetFirstValueConverter passes on only the converted image from the first
                        // inner binding. Any bindings added later are extra sources whose values
                        // are ignored.
                        MultiBinding multiBinding = new MultiBinding
                        {
                            Converter = new GetFirstValueConverter(),
                            Mode = BindingMode.OneWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        };
                        // Only the Guid and Bitmap cases add the first inner binding.
                        if (t == typeof(Guid))
                        {
                            multiBinding.Bindings.Add(new Binding(column.FieldName)
                            {
                                Converter = new GuidToBitmapImage(),
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            });
                        }
                        else if (t == typeof(Bitmap))
                        {
                            multiBinding.Bindings.Add(new Binding(column.FieldName)
                            {
                                Converter = new BitmapToBitmapImage(),
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            });
                        }
                        else if (t == typeof(Uri))
                        {
                            // The Uri case binds the full path directly and leaves the
                            // MultiBinding empty, so the count check below skips it.
                            column.Binding = new Binding(column.FieldName)
                            {
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            };
                            column.BestFitArea = BestFitArea.Rows;
                            column.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                            column.FixedWidth = true;
                            column.EditSettings = new ImageEditSettings
                            {
                                Stretch = System.Windows.Media.Stretch.None,
                                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                                HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Center,
                            };
                        }

                        // Exactly one inner binding means a Guid or Bitmap binding was added, and
                        // only then is the MultiBinding installed.
                        if (multiBinding.Bindings.Count == 1)
                        {
                            string bindingPath = "";
                            // Every segment except the last contributes a further binding.
                            for (int i = 0; i < properties.Length - 1; i++)
                            {
                                bindingPath += properties[i];
                                multiBinding.Bindings.Add(new Binding(bindingPath)
                                {
                                    Mode = BindingMode.OneWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                });
                            }
                            column.Binding = multiBinding;
                        }
                    }
                }
            }
            // A new empty ImageEditSettings is returned in every case, including when the column
            // was left unchanged.
            return new ImageEditSettings();
        }

        /// <summary>
        /// Returns the first bound value and ignores the rest. It returns null for a null or empty
        /// array.
        /// </summary>
        private class GetFirstValueConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                if (values != null && values.Length > 0)
                    return values[0];
                else
                    return null;
            }

            /// <summary>
            /// Used only in one-way bindings, so nothing is converted back.
            /// </summary>
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        /// <summary>
        /// Binds an extendable-object column to an indexer entry built from Path, TableName and
        /// FieldName. It optionally swaps in a mail or web link template.
        /// </summary>
        private void cell_extendableObject_customValue(RalnoRa.Utils.CellTemplateAttribute cta, object[] values)
        {
            // All checks must pass: the parameters have the right type, and a GridColumn is in the
            // third slot. Otherwise the column is not touched.
            if (cta.Parameters != null && cta.Parameters is RalnoRa.Utils.ExtendableObjectParameters && values.Length >= 3 && values[2] != null && values[2] is GridColumn)
            {
                ExtendableObjectParameters parameters = (ExtendableObjectParameters)cta.Parameters;
                if (!String.IsNullOrEmpty(parameters.Path) && !String.IsNullOrEmpty(parameters.TableName) && !String.IsNullOrEmpty(parameters.FieldName) && parameters.FieldType != null)
                {
                    GridColumn column = (GridColumn)values[2];
                    // The binding path is Path followed by a bracketed key made of TableName and
                    // FieldName joined by a separator character. All four parameters must be
                    // non-empty, which the check above ensures.
                    column.Binding = new Binding(parameters.Path + System.Convert.ToChar(91) + parameters.TableName + System.Convert.ToChar(46) + parameters.FieldName + System.Convert.ToChar(93));

                    switch (parameters.FormatType)
                    {
                        case RalnoRa.Utils.ExtraFieldFormatType.Email:
                            // The link template is applied only if the current user's preference
                            // enables it; otherwise the column keeps its plain text display.
                            if (!SystemSettings.CurrentUser.Preferences.ShowMailToLink)
                                break;
                            // The resource dictionary is loaded from the assembly on each call.
                            // The template is applied only when the key exists and holds a
                            // ControlTemplate.
                            ResourceDictionary resources = new ResourceDictionary() { Source = new Uri("/RalnoRa.GC;component/DataTemplates/CellTemplates.xaml", UriKind.RelativeOrAbsolute) };
                            if (resources.Contains("cell_mailTo") && resources["cell_mailTo"] is ControlTemplate)
                                column.DisplayTemplate = (ControlTemplate)resources["cell_mailTo"];
                            break;
                        // Url mirrors Email, using the web-link preference and the cell_url
                        // template. Other format types get only the binding.
                        case RalnoRa.Utils.ExtraFieldFormatType.Url:
                            if (!SystemSettings.CurrentUser.Preferences.ShowWebHyperLink)
                                break;
                            ResourceDictionary resc = new ResourceDictionary() { Source = new Uri("/RalnoRa.GC;component/DataTemplates/CellTemplates.xaml", UriKind.RelativeOrAbsolute) };
                            if (resc.Contains("cell_url") && resc["cell_url"] is ControlTemplate)
                                column.DisplayTemplate = (ControlTemplate)resc["cell_url"];
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies a non-default alignment to a result whose exact type is TextEditSettings or
        /// ComboBoxEditSettings, or creates a TextEditSettings when there is no result. Derived or
        /// other settings types are returned unchanged.
        /// </summary>
        private object horizontalAlignment(object result, ColumnHorizontalContentAlignment horizontalContentAlignment)
        {
            if (horizontalContentAlignment != ColumnHorizontalContentAlignment.Default)
            {
                // The exact-type comparison excludes subclasses, so a SpinEditSettings or
                // CheckEditSettings keeps its own alignment.
                if (result == null || result.GetType() == typeof(TextEditSettings) || result.GetType() == typeof(ComboBoxEditSettings))
                {
                    // The enums are matched by member name. A ColumnHorizontalContentAlignment
                    // name with no counterpart makes Enum.Parse throw ArgumentException.
                    var alignment = (EditSettingsHorizontalAlignment)Enum.Parse(typeof(EditSettingsHorizontalAlignment), horizontalContentAlignment.ToString());
                    if (result != null)
                        (result as DevExpress.Xpf.Editors.Settings.BaseEditSettings).HorizontalContentAlignment = alignment;
                    else
                        result = new TextEditSettings { HorizontalContentAlignment = alignment };
                }
            }
            return result;
        }

        /// <summary>
        /// Picks a default editor from a property's CLR type. Any type not listed returns null.
        /// </summary>
        public DevExpress.Xpf.Editors.Settings.BaseEditSettings GetEditSettingsByPropertyType(Type type)
        {
            if (type == typeof(bool))
            {
                return new CheckEditSettings();
            }
            else if (type == typeof(int) || type == typeof(double))
            {
                // Integers and doubles use a grouped whole-number mask, so double values display
                // without decimals.
                return new SpinEditSettings
                {
                    Mask = "# ### ### ### ##0"
                };
            }
            else if (type == typeof(decimal) || type == typeof(float))
            {
                // Decimals and floats show at least two decimals, with further optional digits.
                return new SpinEditSettings
                {
                    Mask = "# ### ### ### ##0.00# ###"
                };
            }
            else if (type == typeof(DateTime) || type == typeof(Date))
            {
                return new CustomDateEditSettings();
            }
            return null;
        }

        /// <summary>
        /// Cuts a string down to its first line. The parameter only switches truncation on; its
        /// number does not set how many lines are kept.
        /// </summary>
        private class TextMaxNumLinesConverter : IValueConverter
        {
            /// <summary>
            /// -1 turns truncation off. A null parameter keeps -1, while a non-numeric parameter
            /// makes TryParse store 0, which turns truncation on.
            /// </summary>
            private int _numLines = -1;
            public TextMaxNumLinesConverter(object param)
            {
                if (param != null)
                    int.TryParse(param.ToString(), out _numLines);
            }
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Non-string values, and all values when truncation is off, pass through
                // unchanged.
                if (_numLines > -1 && value != null && value is string)
                {
                    string s = value as string;
                    int newLineIndex = s.IndexOf("\n");
                    int newLineIndex2 = s.IndexOf("\r");
                    // A text that starts with a line break yields a single space, not an empty
                    // string.
                    if (newLineIndex == 0 || newLineIndex2 == 0)
                        return " ";
                    else if (newLineIndex >= 0 || newLineIndex2 >= 0)
                    {
                        // The text is cut at whichever of "\n" and "\r" comes first. For example,
                        // "abc\r\ndef" has "\r" at 3 and "\n" at 4, so the result is "abc".
                        if (newLineIndex < 0 || (newLineIndex2 >= 0 && newLineIndex > newLineIndex2))
                            s = s.Substring(0, newLineIndex2);
                        else
                            s = s.Substring(0, newLineIndex);
                    }
                    return s;
                }
                else
                    return value;
            }
            /// <summary>
            /// The conversion is display-only, so nothing is converted back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }
    }
}
