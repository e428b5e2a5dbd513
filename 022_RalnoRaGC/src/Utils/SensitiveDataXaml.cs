/*
 * Masks sensitive values in WPF and DevExpress controls through attached properties set in XAML.
 * Once both Type and Field are set on an element, IsSensitiveData is bound one-way to a flag
 * object that SensitiveDataManager supplies for that type and field. A change to that flag, or to
 * EntityValue, leads to IsSensitiveDataChanged, which waits until the element has loaded if it has
 * not yet done so. That method works out whether to mask and acts only when the result differs
 * from the stored previous state. When masking, it saves the control's original settings,
 * template, text, binding or enabled state in the private WhatWasReplaced property and swaps in a
 * masked form; when unmasking, it restores from that saved state and clears it.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using RalnoRa.UI.Utils;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using RalnoRa.UI.Views.CustomControls;
using DevExpress.Xpf.Editors.Settings;
using System.Windows.Automation.Peers;
using RalnoRa.Framework;
using RalnoRa.Entities;

namespace RalnoRa.GC.Utils
{    
    /// <summary>
    /// All members are static, and per-element state is kept in attached properties, so a single
    /// class serves every element that uses these properties.
    /// </summary>
    public class SensitiveDataXaml
    {
        #region WhatWasReplaced

        /// <summary>
        /// Returns whatever holder of original values was saved when masking began, or null when
        /// the element is unmasked or has never been masked.
        /// </summary>
        public static object GetWhatWasReplaced(DependencyObject element)
        {
            return (object)element.GetValue(WhatWasReplacedProperty);
        }

        #endregion

        #region IsColumn

        /// <summary>
        /// When true, IsSensitiveDataChanged uses the bound flag as the answer for every row and
        /// does not ask SensitiveDataManager about a particular entity value.
        /// </summary>
        public static readonly DependencyProperty IsColumnProperty =
            DependencyProperty.RegisterAttached("IsColumn", typeof(bool),
                typeof(SensitiveDataXaml), new PropertyMetadata(false));

        public static void SetIsColumn(DependencyObject element, bool value)
        {
            element.SetValue(IsColumnProperty, value);
        }
        #endregion

        #region Type

        /// <summary>
        /// Type and Field share one changed callback, so whichever is set second, with the other
        /// already present, creates the binding.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.RegisterAttached("Type", typeof(Type),
                typeof(SensitiveDataXaml), new PropertyMetadata(null, SetSensitiveDataBinding));

        public static void SetType(DependencyObject element, Type value)
        {
            element.SetValue(TypeProperty, value);
        }
        #endregion

        #region Field

        /// <summary>
        /// Property name looked up together with Type, both for the binding to the flag and for the
        /// per-entity check.
        /// </summary>
        public static readonly DependencyProperty FieldProperty =
            DependencyProperty.RegisterAttached("Field", typeof(string),
                typeof(SensitiveDataXaml), new PropertyMetadata(null, SetSensitiveDataBinding));

        public static void SetField(DependencyObject element, string value)
        {
            element.SetValue(FieldProperty, value);
        }

        #endregion

        #region EntityValue

        /// <summary>
        /// The entity being shown; a new value makes per-entity elements reevaluate, because
        /// sensitivity can depend on the entity as well as on type and field.
        /// </summary>
        public static readonly DependencyProperty EntityValueProperty =
            DependencyProperty.RegisterAttached("EntityValue", typeof(object),
                typeof(SensitiveDataXaml), new PropertyMetadata(null, EntityValueChanged));

        public static void SetEntityValue(DependencyObject element, object value)
        {
            element.SetValue(EntityValueProperty, value);
        }

        #endregion

        /// <summary>
        /// Guard set on the first attempt to bind, so later Type or Field changes do not rebuild
        /// the binding; it is set even when SensitiveDataManager returns no flag.
        /// </summary>
        private static readonly DependencyProperty IsSensitiveDataSetProperty =
            DependencyProperty.RegisterAttached("IsSensitiveDataSet", typeof(bool),
                typeof(SensitiveDataXaml), new PropertyMetadata(false));

        /// <summary>
        /// The last masking state applied, defaulting to false, so an unmasked element that first
        /// evaluates as non-sensitive is left as it is.
        /// </summary>
        private static readonly DependencyProperty IsSensitiveDataPreviousStateProperty =
            DependencyProperty.RegisterAttached("IsSensitiveDataPreviousState", typeof(bool),
                typeof(SensitiveDataXaml), new PropertyMetadata(false));

        /// <summary>
        /// Normally driven by the binding made in SetSensitiveDataBinding; each change runs
        /// IsSensitiveChanged.
        /// </summary>
        public static readonly DependencyProperty IsSensitiveDataProperty =
            DependencyProperty.RegisterAttached("IsSensitiveData", typeof(bool),
                typeof(SensitiveDataXaml), new PropertyMetadata(false, IsSensitiveChanged));

        public static void SetIsSensitiveData(DependencyObject element, bool value)
        {
            element.SetValue(IsSensitiveDataProperty, value);
        }        

        /// <summary>
        /// Holds a temporary control or a BindingBase that carries the pre-mask values, and is
        /// reset to null after every restore.
        /// </summary>
        private static readonly DependencyProperty WhatWasReplacedProperty =
            DependencyProperty.RegisterAttached("WhatWasReplaced", typeof(object),
                typeof(SensitiveDataXaml), new PropertyMetadata(null));

        /// <summary>
        /// Shown in place of the real value, for example "John" is displayed as "**********".
        /// </summary>
        public const string HideString = "**********";

        /// <summary>
        /// A single converter instance shared by grid columns, editors and ButtonTextEdit masking.
        /// </summary>
        private static HideSensitiveData _converter = new HideSensitiveData();
        public static HideSensitiveData HideConverter
        {
            get { return _converter; }
        }

        /// <summary>
        /// Converter that ignores its input and yields HideString, so any bound value shows as the
        /// mask text.
        /// </summary>
        public class HideSensitiveData : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return HideString;
            }

            /// <summary>
            /// Returns null for every input, so the masked text cannot be written back as a value.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs on each Type or Field change, but it binds only once both are present and the guard
        /// is still false.
        /// </summary>
        private static void SetSensitiveDataBinding(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool isSensitiveDataSetted = (bool)d.GetValue(IsSensitiveDataSetProperty);
            Type tp = d.GetValue(TypeProperty) as Type;
            String field = d.GetValue(FieldProperty) as String;

            // With only one of Type and Field set, nothing happens yet; the later setter calls
            // this again with both values present.
            if (!isSensitiveDataSetted && tp != null && !String.IsNullOrEmpty(field))
            {
                // FrameworkContentElement (for example GridColumn) and FrameworkElement share no
                // base class with SetBinding, so the two branches repeat the same steps for each
                // type.
                if (d is FrameworkContentElement)
                {
                    FrameworkContentElement frameworkContentElement = d as FrameworkContentElement;

                    // Set before the lookup, so an element whose type and field have no flag is
                    // not looked up again.
                    frameworkContentElement.SetValue(IsSensitiveDataSetProperty, true);

                    // A binding on IsSensitiveData that already exists, such as one set in XAML,
                    // is kept and not replaced.
                    if (frameworkContentElement.GetBindingExpression(IsSensitiveDataProperty) == null)
                    {
                        SensitiveDataManager.SensitiveFlag sensitiveDataBinding =
                            SensitiveDataManager.GetSensitiveFlag(tp, field);

                        // A null flag leaves IsSensitiveData at its default false.
                        if (sensitiveDataBinding != null)
                        {
                            frameworkContentElement.SetBinding(IsSensitiveDataProperty,
                                new Binding("IsSensitive") { Source = sensitiveDataBinding, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                        }
                    }
                }
                else
                {
                    // Elements that are neither kind are ignored; they get no guard and no
                    // binding.
                    FrameworkElement frameworkElement = d as FrameworkElement;
                    if (frameworkElement != null)
                    {
                        frameworkElement.SetValue(IsSensitiveDataSetProperty, true);

                        if (frameworkElement.GetBindingExpression(IsSensitiveDataProperty) == null)
                        {
                            SensitiveDataManager.SensitiveFlag sensitiveDataBinding =
                                SensitiveDataManager.GetSensitiveFlag(tp, field);

                            if (sensitiveDataBinding != null)
                            {
                                frameworkElement.SetBinding(IsSensitiveDataProperty,
                                    new Binding("IsSensitive") { Source = sensitiveDataBinding, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                            }
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Reevaluates an element whose entity changed, but only after Type and Field have set up
        /// the binding, and only for FrameworkElement.
        /// </summary>
        private static void EntityValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The last clause checks that the new value still equals the current EntityValue
            // before any work is done.
            if (d != null && e.OldValue != e.NewValue && e.NewValue == d.GetValue(EntityValueProperty)) 
            {
                if ((bool)d.GetValue(IsSensitiveDataSetProperty))
                {
                    if (d is FrameworkElement)
                    {
                        FrameworkElement sender = (FrameworkElement)d;
                        // Before loading, the swap is postponed to the Loaded event, which is
                        // handled by EntityValueLoaded.
                        if (sender.IsLoaded)
                        {
                            IsSensitiveDataChanged(d);
                        }
                        else
                        {
                            sender.Loaded += EntityValueLoaded;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-shot Loaded handler: it unsubscribes itself first so that later reloads of the
        /// element do not repeat the evaluation.
        /// </summary>
        private static void EntityValueLoaded(object sender, RoutedEventArgs e)
        {
            if (sender != null &&
                sender is FrameworkElement)
            {
                FrameworkElement senderEl = (FrameworkElement)sender;
                senderEl.Loaded -= EntityValueLoaded;
                IsSensitiveDataChanged(senderEl);
            }
        }

        /// <summary>
        /// Reacts when the sensitivity flag changes, applying the change at once to loaded elements
        /// and deferring it for elements not yet loaded.
        /// </summary>
        private static void IsSensitiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value must be a bool equal to the current IsSensitiveData value before any
            // reevaluation starts.
            if (d != null && e.OldValue != e.NewValue &&
             e.NewValue != null && e.NewValue is bool && (bool)e.NewValue == (bool)d.GetValue(IsSensitiveDataProperty))
            {
                if (d is FrameworkElement)
                {
                    FrameworkElement sender = (FrameworkElement)d;
                    if (sender.IsLoaded)
                    {
                        IsSensitiveDataChanged(d);
                    }
                    else
                    {
                        // FrameworkElement and FrameworkContentElement each declare their own
                        // Loaded event, so there are two branches with the same shape.
                        sender.Loaded += IsSensitiveDataLoaded;
                    }
                }
                else if (d is FrameworkContentElement)
                {
                    FrameworkContentElement sender = (FrameworkContentElement)d;
                    if (sender.IsLoaded)
                    {
                        IsSensitiveDataChanged(d);
                    }
                    else
                    {
                        sender.Loaded += IsSensitiveDataLoaded;
                    }
                }
            }
        }

        /// <summary>
        /// One-shot Loaded handler for flag changes; for grid columns it also prepares the hosting
        /// table view before masking.
        /// </summary>
        private static void IsSensitiveDataLoaded(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (sender is FrameworkElement)
                {
                    FrameworkElement senderEl = (FrameworkElement)sender;
                    // Removing the handler first keeps later Loaded events from reapplying the
                    // state; the previous-state check would in any case make a repeat do nothing.
                    senderEl.Loaded -= IsSensitiveDataLoaded;
                    IsSensitiveDataChanged(senderEl);
                }
                else if (sender is FrameworkContentElement)
                {
                    FrameworkContentElement senderEl = (FrameworkContentElement)sender;
                    senderEl.Loaded -= IsSensitiveDataLoaded;

                    // A grid column is a content element; its View is reachable only through the
                    // column, and only a TableView gets a selector.
                    if (senderEl is GridColumn)
                    {
                        GridColumn gridColumn = (GridColumn)senderEl;
                        if (gridColumn.View != null && gridColumn.View is TableView)
                        {
                            TableView tv = (TableView)gridColumn.View;
                            // A CellTemplateSelector that is already set is kept; otherwise
                            // SensitiveDataDummyTemplateSelector is installed.
                            if (tv.CellTemplateSelector == null)
                            {
                                tv.CellTemplateSelector = new SensitiveDataDummyTemplateSelector();
                            }
                        }
                    }

                    IsSensitiveDataChanged(senderEl);
                }
            }
        }

        /// <summary>
        /// Computes whether to mask, compares the result with the previous state and, on a change,
        /// swaps the element's display according to its control type.
        /// </summary>
        private static void IsSensitiveDataChanged(DependencyObject d)
        {
            bool isSensitive = false;

            Type tp = d.GetValue(TypeProperty) as Type;
            String field = d.GetValue(FieldProperty) as String;

            // Columns take the bound flag as it stands, because a column has no single entity
            // value to check.
            if ((bool)d.GetValue(IsColumnProperty))
            {
                isSensitive = (bool)d.GetValue(IsSensitiveDataProperty);
            }
            else
            {
                // Other elements ask SensitiveDataManager using type, field and the current entity
                // value, so the same field can be masked for one entity and shown for another.
                isSensitive = SensitiveDataManager.IsPropertySensitiveData(tp, field, d.GetValue(EntityValueProperty), true);
            }

            // Applies changes only: for example, previous false and computed true masks the
            // element and stores true, and a second computed true then does nothing.
            if (isSensitive != (bool)d.GetValue(IsSensitiveDataPreviousStateProperty))
            {
                d.SetValue(IsSensitiveDataPreviousStateProperty, isSensitive);

                // The branches are tried in order: GridColumn, then BaseEdit editors, Label,
                // TextBlock and Button; an element of any other type only has its state recorded.
                if (d is GridColumn)
                {
                    GridColumn gridColumn = (GridColumn)d;

                    if (isSensitive)
                    {
                        // Keeps the column's alignment for the masked text: it comes from the
                        // existing EditSettings if there are any, otherwise it is Center for a
                        // bool column and Default for all other columns.
                        EditSettingsHorizontalAlignment editSettingsHorizontalAlignment = EditSettingsHorizontalAlignment.Default;
                        if (gridColumn.EditSettings != null)
                        {
                            editSettingsHorizontalAlignment = gridColumn.EditSettings.HorizontalContentAlignment;
                        }
                        else if (gridColumn.FieldType == typeof(Boolean))
                        {
                            editSettingsHorizontalAlignment = EditSettingsHorizontalAlignment.Center;
                        }

                        // A detached GridColumn is used only to carry FieldName, Header,
                        // EditSettings, AllowEditing and ReadOnly for the later restore.
                        gridColumn.SetValue(WhatWasReplacedProperty,
                            new GridColumn() { FieldName = gridColumn.FieldName, Header = gridColumn.Header, EditSettings = gridColumn.EditSettings, AllowEditing = gridColumn.AllowEditing, ReadOnly = gridColumn.ReadOnly });
                        try
                        {
                            // A combo box whose DisplayTextConverter is HideConverter shows
                            // HideString in every cell, whatever the value is; any exception from
                            // the assignment is ignored and masking goes on.
                            gridColumn.EditSettings = new ComboBoxEditSettings()
                            {
                                ValueMember = "Key",
                                DisplayMember = "Value",
                                DisplayTextConverter = HideConverter,
                                HorizontalContentAlignment = editSettingsHorizontalAlignment
                            };
                        }
                        catch { }
                        // Editing is disabled as well as the display being masked.
                        gridColumn.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
                        gridColumn.ReadOnly = true;
                    }
                    else
                    {
                        // Restore runs only if a saved GridColumn exists; either way the saved
                        // value is cleared afterwards.
                        object old = gridColumn.GetValue(WhatWasReplacedProperty);

                        if (old != null && old is GridColumn)
                        {
                            GridColumn oldGridColumn = (GridColumn)old;

                            gridColumn.EditSettings = oldGridColumn.EditSettings;
                            gridColumn.AllowEditing = oldGridColumn.AllowEditing;
                            gridColumn.ReadOnly = oldGridColumn.ReadOnly;
                        }

                        gridColumn.SetValue(WhatWasReplacedProperty, null);
                    }
                }
                else if (d is BaseEdit)
                {
                    BaseEdit baseEdit = (BaseEdit)d;

                    // For images only EditTemplate is swapped; the editor is disabled while masked
                    // and enabled again afterwards.
                    if (baseEdit is ImageEdit)
                    {
                        ImageEdit imageEdit = (ImageEdit)d;
                        if (isSensitive)
                        {
                            // A temporary ImageEdit carries the original EditTemplate until the
                            // restore.
                            imageEdit.SetValue(WhatWasReplacedProperty, new ImageEdit() { EditTemplate = imageEdit.EditTemplate });

                            // The edit template becomes a lone Icon element showing the XAML icon
                            // named here in place of the image.
                            FrameworkElementFactory elementFactory = new FrameworkElementFactory(typeof(Icon));
                            elementFactory.SetValue(Icon.XamlIconProperty, "XamlIcon_ImageHide");
                            imageEdit.EditTemplate = new ControlTemplate { VisualTree = elementFactory };
                        }
                        else
                        {
                            object old = imageEdit.GetValue(WhatWasReplacedProperty);
                            if (imageEdit != null &&
                                old != null && imageEdit != null)
                            {
                                imageEdit.EditTemplate = ((ImageEdit)old).EditTemplate;
                            }

                            imageEdit.SetValue(WhatWasReplacedProperty, null);
                        }
                        ((ImageEdit)baseEdit).IsEnabled = isSensitive ? false : true;
                    }
                    else if (baseEdit is TextEdit ||
                            baseEdit is CheckEdit)
                    {
                        if (isSensitive)
                        {
                            // ButtonTextEdit on the Name field of Entity or UserBE is masked
                            // through its display converter and made read-only, with its template
                            // kept; it returns before any template swap, so nothing is saved in
                            // WhatWasReplaced.
                            if (baseEdit is ButtonTextEdit)
                            {
                                if (tp.Equals(typeof(Entity)) ||
                                    tp.Equals(typeof(UserBE)))
                                {
                                    if (field == "Name")
                                    {
                                        baseEdit.SetValue(BaseEdit.DisplayTextConverterProperty, _converter);
                                        baseEdit.SetValue(BaseEdit.IsReadOnlyProperty, true);

                                        return;
                                    }
                                }
                            }

                            // The original Template is saved in a temporary TextEdit; CheckEdit is
                            // saved this way too.
                            baseEdit.SetValue(WhatWasReplacedProperty, new TextEdit() { Template = baseEdit.Template });

                            // The replacement template builds a disabled control of the same
                            // runtime type, so the masked field looks like the original control.
                            FrameworkElementFactory elementFactory = new FrameworkElementFactory((baseEdit).GetType());
                            elementFactory.SetValue(TextBox.IsEnabledProperty, false);

                            // A password box shows HideString as its value with password
                            // visibility switched on, so the mask text is displayed as plain text.
                            if (baseEdit is PasswordButtonBox)
                            {
                                elementFactory.SetValue(TextEdit.EditValueProperty, HideString);
                                elementFactory.SetValue(PasswordButtonBox.IsPasswordVisibleProperty, true);
                            }
                            else if (baseEdit is CheckEdit)
                            {
                                // A check box shows a null value, so the real checked state is
                                // hidden.
                                elementFactory.SetValue(TextEdit.EditValueProperty, null);
                            }
                            else
                            {
                                // Other text editors keep their value but display it through the
                                // hide converter.
                                elementFactory.SetValue(BaseEdit.DisplayTextConverterProperty, _converter);
                            }

                            baseEdit.Template = new ControlTemplate { VisualTree = elementFactory };
                        }
                        else
                        {
                            // Reverses the ButtonTextEdit Name case by removing the converter and
                            // the read-only flag, and returns early because no template was saved.
                            if (baseEdit is ButtonTextEdit)
                            {
                                if (tp.Equals(typeof(Entity)) ||
                                    tp.Equals(typeof(UserBE)))
                                {
                                    if (field == "Name")
                                    {
                                        baseEdit.SetValue(BaseEdit.DisplayTextConverterProperty, null);
                                        baseEdit.SetValue(BaseEdit.IsReadOnlyProperty, false);

                                        return;
                                    }
                                }
                            }
                            
                            // Restores the saved Template; if nothing was saved, the current
                            // template is kept and only the saved value is cleared.
                            object old = baseEdit.GetValue(WhatWasReplacedProperty);
                            if (old != null && old is TextEdit)
                            {
                                baseEdit.Template = ((TextEdit)old).Template;
                            }

                            baseEdit.SetValue(WhatWasReplacedProperty, null);
                        }
                    }
                }
                else if (d is Label)
                {
                    Label baseEdit = (Label)d;

                    if (isSensitive)
                    {
                        // For labels only ContentTemplate is swapped, so the Content itself is
                        // left unchanged.
                        baseEdit.SetValue(WhatWasReplacedProperty, new Label() { ContentTemplate = ((Label)baseEdit).ContentTemplate });

                        // The template's root is a nested Label whose content is HideString, so
                        // the real content is not shown.
                        FrameworkElementFactory elementFactory = new FrameworkElementFactory(typeof(Label));
                        elementFactory.SetValue(ContentControl.ContentProperty, HideString);
                        baseEdit.ContentTemplate = new DataTemplate { VisualTree = elementFactory };
                    }
                    else
                    {
                        object old = baseEdit.GetValue(WhatWasReplacedProperty);
                        if (old != null && old is Label)
                        {
                            baseEdit.ContentTemplate = ((Label)old).ContentTemplate;
                        }

                        baseEdit.SetValue(WhatWasReplacedProperty, null);
                    }
                }
                else if (d is TextBlock)
                {
                    TextBlock baseEdit = (TextBlock)d;

                    if (isSensitive)
                    {
                        // Saves the Text binding if there is one, otherwise the literal text,
                        // because the masking assignment below replaces either one.
                        BindingExpression be = baseEdit.GetBindingExpression(TextBlock.TextProperty);

                        if (be != null)
                        {
                            baseEdit.SetValue(WhatWasReplacedProperty, be.ParentBindingBase);
                        }
                        else
                        {
                            baseEdit.SetValue(WhatWasReplacedProperty, new TextBlock() { Text = ((TextBlock)baseEdit).Text });
                        }

                        // A local value set on a bound property removes its binding, which is why
                        // the binding was saved first.
                        baseEdit.Text = HideString;
                    }
                    else
                    {
                        object old = baseEdit.GetValue(WhatWasReplacedProperty);
                        if (old != null)
                        {
                            // The saved binding is applied again, so the text follows its source
                            // once more; saved literal text is copied back.
                            if (old is BindingBase)
                            {
                                baseEdit.SetBinding(TextBlock.TextProperty, (BindingBase)old);
                            }
                            else if (old is TextBlock)
                            {
                                baseEdit.Text = ((TextBlock)old).Text;
                            }
                        }

                        baseEdit.SetValue(WhatWasReplacedProperty, null);
                    }
                }
                else if (d is Button)
                {
                    Button baseEdit = (Button)d;

                    if (isSensitive)
                    {                      
                        // For buttons, masking disables the button; the IsEnabled binding or value
                        // is saved so it can be put back.
                        BindingExpression be = baseEdit.GetBindingExpression(Button.IsEnabledProperty);

                        if (be != null)
                        {
                            baseEdit.SetValue(WhatWasReplacedProperty, be.ParentBindingBase);
                        }
                        else
                        {
                            // A temporary Button carries the IsEnabled value when no binding
                            // exists.
                            baseEdit.SetValue(WhatWasReplacedProperty, new Button() { IsEnabled = ((Button)baseEdit).IsEnabled });
                        }

                        // The local false replaces any IsEnabled binding until the restore below
                        // applies it again.
                        baseEdit.IsEnabled = false;
                    }
                    else
                    {
                        object old = baseEdit.GetValue(WhatWasReplacedProperty);
                        if (old != null)
                        {
                            if (old is BindingBase)
                            {
                                // Applying the saved binding again brings back the button's
                                // original enabled logic.
                                baseEdit.SetBinding(Button.IsEnabledProperty, (BindingBase)old);
                            }
                            else if (old is Button)
                            {
                                baseEdit.IsEnabled = ((Button)old).IsEnabled;
                            }
                        }

                        baseEdit.SetValue(WhatWasReplacedProperty, null);
                    }
                }
            }
        }
    }
}
