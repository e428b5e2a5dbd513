/*
 * Shows the members of a flags enumeration as check boxes and keeps them in step with one long
 * bitmask, EditValue. Setting Source reads the enum members and their attributes into a map from
 * value to (name, description) and a map of groups. It then builds one of four editors: a checked
 * ComboBoxEdit or ListBoxEdit for flat lists, or the nested BitwiseGroupControl, shown directly or
 * inside a combo popup, when groups exist. An incoming mask is split into single bits and turned
 * into selected items, and user ticks flow back as the sum of the selected keys. The _updating and
 * UpdatingEditValue flags mute the change handlers while the code rewrites a selection itself,
 * which stops the two directions from feeding each other.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Internal;
using DevExpress.Xpf.Editors.Settings;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Hosts the chosen editor as its Content. _uiControl is replaced whenever the layout changes,
    /// and the old editor's EditValueChanged handler is detached first.
    /// </summary>
    public class BitwiseControl : ContentControl
    {
        /// <summary>
        /// Chooses a drop-down instead of an always-open list; each change rebuilds the editor
        /// through SetInplaceControl.
        /// </summary>
        public static readonly DependencyProperty UseComboBoxProperty =
                    DependencyProperty.Register(
                        "UseComboBox",
                        typeof(bool),
                        typeof(BitwiseControl), new PropertyMetadata(false,InplaceControlChanged));

        /// <summary>
        /// Shows or hides the search bar of the grouped editor; the default true matches the
        /// _showSearch cache below.
        /// </summary>
        public static readonly DependencyProperty ShowSearchProperty =
                    DependencyProperty.Register(
                        "ShowSearch",
                        typeof(bool),
                        typeof(BitwiseControl), new PropertyMetadata(true, ShowSearchChanged));

        /// <summary>
        /// Enum type whose members become the options. SourceChanged ignores a null value, so
        /// clearing it keeps the previous items.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
                    DependencyProperty.Register(
                        "Source",
                        typeof(Type),
                        typeof(BitwiseControl), new PropertyMetadata(null, SourceChanged));

        /// <summary>
        /// The combined mask. It binds two-way by default, so ticks made in the editor reach the
        /// bound source. Bits that have no visible member are dropped when the value is applied.
        /// </summary>
        public static readonly DependencyProperty EditValueProperty =
                    DependencyProperty.Register(
                        "EditValue",
                        typeof(long),
                        typeof(BitwiseControl),
                        new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, EditValueChanged));

        /// <summary>
        /// Receives the list of ticked values from the BitwiseGroupControl inside the drop-down
        /// popup, through a one-way-to-source binding. The callback copies the list to the CLR
        /// property that uiEditValueChanged sums.
        /// </summary>
        public static readonly DependencyProperty InternalEditValueProperty =
                    DependencyProperty.Register(
                        "InternalEditValue",
                        typeof(List<long>),
                        typeof(BitwiseControl),
                        new PropertyMetadata(new List<long>(), new PropertyChangedCallback(InternalEditValueChanged)));

        /// <summary>
        /// True while SetEditValue rewrites the selection, so uiEditValueChanged ignores the change
        /// events this causes.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Set by SetSource when any named group exists; it picks BitwiseGroupControl over the flat
        /// editors.
        /// </summary>
        private bool _useGroups;
        /// <summary>
        /// Last mode applied by SetInplaceControl. Together with _useGroups it decides whether the
        /// mask is read from InternalEditValue.
        /// </summary>
        private bool _useComboBox;
        /// <summary>
        /// Cache of ShowSearch, used to skip repeated values and to seed newly built group
        /// controls.
        /// </summary>
        private bool _showSearch = true;

        /// <summary>
        /// The current editor; its SelectedItems hold KeyValuePair entries taken from _values.
        /// </summary>
        private ISelectorEdit _uiControl;
        /// <summary>
        /// Maps a group name to its member values. Ungrouped values sit under the empty-string key,
        /// which is added last.
        /// </summary>
        private Dictionary<string, HashSet<long>> _groups;
        /// <summary>
        /// Maps a member value to (display name, description). Only visible members are present,
        /// and only these bits can be selected.
        /// </summary>
        private Dictionary<long, Tuple<string, string>> _values;
        /// <summary>
        /// Mask last applied to or read from the editor. Comparing against it stops repeated work
        /// when EditValue is set back to the same number.
        /// </summary>
        private long _value;

        /// <summary>
        /// Setter only; SetSource reads the value through GetValue(UseComboBoxProperty).
        /// </summary>
        public bool UseComboBox
        {
            set { this.SetValue(UseComboBoxProperty, value); }
        }

        public bool ShowSearch
        {
            get { return ((bool)this.GetValue(ShowSearchProperty)); }
            set { this.SetValue(ShowSearchProperty, value); }
        }

        /// <summary>
        /// Setter only; the value takes effect only through SourceChanged.
        /// </summary>
        public Type Source
        {
            set { this.SetValue(SourceProperty, value); }
        }

        public long EditValue
        {
            get { return (long)this.GetValue(EditValueProperty); }
            set { this.SetValue(EditValueProperty, value); }
        }

        /// <summary>
        /// Plain auto-property filled by InternalEditValueChanged. It is null until the popup first
        /// pushes a list, because the dependency property's default is not copied here.
        /// </summary>
        public List<long> InternalEditValue
        {
            get;
            set;
        }

        /// <summary>
        /// Updates the cache and passes the value on when the current editor is a
        /// BitwiseGroupControl. A grouped drop-down gets the value only when its popup template is
        /// next built.
        /// </summary>
        private static void ShowSearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is BitwiseControl && e.NewValue != null && e.NewValue is bool)
            {
                bool newValue = (bool)e.NewValue;
                var _this = (BitwiseControl)d;
                if (_this._showSearch != newValue)
                {
                    _this._showSearch = newValue;
                    if (_this._uiControl != null && _this._uiControl is BitwiseGroupControl)
                        ((BitwiseGroupControl)_this._uiControl).ShowSearch = _this._showSearch;
                }
            }
        }

        /// <summary>
        /// Rebuilds the editor whenever UseComboBox changes.
        /// </summary>
        private static void InplaceControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is BitwiseControl && e.NewValue != null && e.NewValue is bool)
                ((BitwiseControl)d).SetInplaceControl((bool)e.NewValue);
        }

        /// <summary>
        /// Ignores null, so clearing Source leaves the existing items in place.
        /// </summary>
        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is BitwiseControl && e.NewValue != null && e.NewValue is Type)
                ((BitwiseControl)d).SetSource((Type)e.NewValue);
        }

        /// <summary>
        /// Runs both for outside changes and for the code's own SetCurrentValue calls; the _value
        /// check in SetEditValue turns the second kind into a no-op.
        /// </summary>
        private static void EditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is BitwiseControl && e.NewValue != null && e.NewValue is long)
                ((BitwiseControl)d).SetEditValue((long)e.NewValue);
        }

        /// <summary>
        /// Mirrors the pushed list into InternalEditValue; null values are ignored.
        /// </summary>
        private static void InternalEditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is BitwiseControl && e.NewValue != null && e.NewValue is List<long>)
                ((BitwiseControl)d).InternalEditValue = (List<long>)e.NewValue;
        }

        /// <summary>
        /// Builds a new editor for the current _useGroups and the given mode, wires it to
        /// uiEditValueChanged and places it in Content. Apart from the popup template, it fills no
        /// ItemsSource itself; SetSource assigns items after calling it.
        /// </summary>
        private void SetInplaceControl(bool useComboBox)
        {
            _useComboBox = useComboBox;
            // Detaches the old editor so it no longer writes into EditValue once replaced.
            if (_uiControl != null)
                _uiControl.EditValueChanged -= uiEditValueChanged;
            if (_useGroups)
            {
                if (_useComboBox)
                {
                    // The popup content is a BitwiseGroupControl created from a template, so every
                    // popup instance gets the group and value maps captured here. New items
                    // therefore need a fresh template, which SetSource's rebuild condition
                    // provides.
                    FrameworkElementFactory visualTree = new FrameworkElementFactory(typeof(BitwiseGroupControl));
                    _uiControl = new ComboBoxEdit { StyleSettings = new CheckedComboBoxStyleSettings(), PopupContentTemplate = new ControlTemplate { VisualTree = visualTree } };
                    visualTree.SetValue(MarginProperty, new Thickness(10));
                    visualTree.SetValue(BitwiseGroupControl.ShowSearchProperty, _showSearch);
                    visualTree.SetValue(BitwiseGroupControl.ItemsSourceProperty, new Tuple<Dictionary<string, HashSet<long>>, Dictionary<long, Tuple<string, string>>>(_groups, _values));
                    // The popup mirrors the combo's selected items one way, and its list of ticked
                    // values flows back one way into InternalEditValue.
                    visualTree.SetBinding(BitwiseGroupControl.SelectedItemsProperty, new Binding("SelectedItems") { Source = _uiControl, Mode = BindingMode.OneWay });                    
                    visualTree.SetBinding(BitwiseGroupControl.EditValueProperty, new Binding("InternalEditValue") { Source = this, Mode = BindingMode.OneWayToSource });
                }
                else
                    _uiControl = new BitwiseGroupControl(Padding) { ShowSearch = _showSearch };
            }
            else
            {
                // Flat layout: both editors use checked styles and the two-line item template from
                // GetItemTemplate.
                _uiControl = useComboBox ? 
                                   (ISelectorEdit)new ComboBoxEdit { StyleSettings = new CheckedComboBoxStyleSettings(), ItemTemplate = GetItemTemplate() } : 
                                   new ListBoxEdit { StyleSettings = new CheckedListBoxEditStyleSettings(), ItemTemplate = GetItemTemplate() };
            }
            // Items are KeyValuePair<long, Tuple<string, string>> entries from _values, so the key
            // is the bit and Item1 of the value is the display name. BitwiseGroupControl only
            // stores these two settings.
            _uiControl.ValueMember = "Key";
            _uiControl.DisplayMember = "Value.Item1";
            _uiControl.EditValueChanged += uiEditValueChanged;
            this.Content = _uiControl;
        }

        /// <summary>
        /// Rebuilds _values and _groups from the enum members and decides whether grouping is
        /// needed. It then rebuilds the editor if required, loads the items and applies EditValue
        /// again.
        /// </summary>
        private void SetSource(Type type)
        {
            bool useGroups = false;
            try
            {
                _values = new Dictionary<long, Tuple<string, string>>();
                _groups = new Dictionary<string, HashSet<long>>();
                HashSet<long> others = new HashSet<long>();
                // The long element type unboxes each boxed enum value, which works only for enums
                // whose underlying type is long. Any other underlying type throws here and lands
                // in the catch, leaving _values null.
                foreach (long value in Enum.GetValues(type))
                {
                    string name = Enum.GetName(type, value);
                    // A null result means one of the member's attributes hides it, so the member
                    // gets neither a value entry nor a group.
                    Tuple<string, string, string> nameAndDisplayName = GetEnumGroupNameAndDisplayNameAndValueDescription(type, name);
                    if (nameAndDisplayName != null)
                    {
                        _values.Add(value, new Tuple<string, string>(nameAndDisplayName.Item2,nameAndDisplayName.Item3));
                        // Members without a group name collect in others, which is added once
                        // under the empty key after the loop, so it comes after every named group
                        // in _groups.
                        if (String.IsNullOrEmpty(nameAndDisplayName.Item1))
                            others.Add(value);
                        else if (_groups.ContainsKey(nameAndDisplayName.Item1))
                            _groups[nameAndDisplayName.Item1].Add(value);
                        else
                            _groups.Add(nameAndDisplayName.Item1, new HashSet<long> { value });
                    }
                }
                if (others.Count > 0)
                    _groups.Add(string.Empty, others);
                // Grouping is used for two or more groups, or for a single group that has a name.
                // Example: members only under "" give false; members under "A" and "" give true;
                // members only under "A" give true.
                useGroups = _groups.Count > 1 || (_groups.Count == 1 && !String.IsNullOrEmpty(_groups.First().Key));
            }
            catch
            {
                // A failure keeps whatever _groups held so far, sets _values to null and falls
                // back to the flat layout. For a non-zero mask, SetEditValue then fails inside its
                // own catch and clears the selection.
                _values = null;
                useGroups = false;
            }
            // The editor is only rebuilt when none exists yet, when the grouped and flat layouts
            // swap, or when the grouped drop-down's popup template must take the new items;
            // otherwise the new items go into the current editor.
            if (this._uiControl == null || _useGroups != useGroups || (useGroups && _useComboBox))
            {
                _useGroups = useGroups;
                SetInplaceControl((bool)GetValue(UseComboBoxProperty));
            }
            
            // The grouped editor takes both maps as one tuple; the flat editors and the combo
            // hosting the popup take only the value map.
            if (_uiControl is BitwiseGroupControl)
            {
                _uiControl.ItemsSource = new Tuple<Dictionary<string, HashSet<long>>, Dictionary<long, Tuple<string, string>>>(_groups, _values);
            }
            else
                _uiControl.ItemsSource = _values;
            // The editor starts with nothing ticked, so the current value is applied again.
            _value = 0;
            // When EditValue is 0 this call does nothing, which matches the empty selection of a
            // fresh editor.
            SetEditValue(EditValue);
        }

        /// <summary>
        /// Turns a mask into selected items. Example with 1, 4 and 8 visible and value 13: the loop
        /// takes the highest power of two each time, first 8, then 4 from the remaining 5, then 1.
        /// It sorts them to 1, 4, 8 and selects all three, so _value ends at 13.
        /// </summary>
        private void SetEditValue(long value)
        {
            if (_value != value)
            {
                // Both flags mute the editors' change handlers while the selection is cleared and
                // refilled, so partial states never reach EditValue.
                _updating = true;

                if (_uiControl is BitwiseGroupControl)
                    ((BitwiseGroupControl)_uiControl).UpdatingEditValue = true;
                try
                {
                    // Without a selection collection nothing is applied and _value keeps its old
                    // number.
                    if (_uiControl.SelectedItems != null)
                    {
                        _uiControl.SelectedItems.Clear();
                        _value = 0;
                        long all = value;
                        List<long> bits = new List<long>();
                        // Zero and negative masks skip the loop, so they end with nothing selected
                        // and _value at 0.
                        while (all > 0)
                        {
                            // The floor of the base-2 logarithm gives the highest set bit; for all
                            // = 5 it yields 2^2 = 4. A bit without a visible member is not kept
                            // but is still subtracted, so the loop ends.
                            long bit = (long)Math.Pow(2, Math.Floor(Math.Log(all, 2)));
                            if (_values.ContainsKey(bit))
                                bits.Add(bit);
                            all -= bit;
                        }
                        // Sorting makes the editor receive the items in ascending bit order.
                        bits.Sort();
                        foreach (long bit in bits)
                        {
                            if (_values.ContainsKey(bit))
                            {
                                _value += bit;
                                _uiControl.SelectedItems.Add(_values.FirstOrDefault(x => x.Key == bit));
                            }
                        }
                        // Unknown bits were dropped, so EditValue is corrected to what is shown.
                        // Example: 13 with only 1 and 8 visible gives 9. SetCurrentValue keeps any
                        // binding on EditValue, and the nested SetEditValue(9) stops at the _value
                        // check.
                        if (value != _value)
                            this.SetCurrentValue(BitwiseControl.EditValueProperty, _value);
                    }
                }
                catch
                {
                    // On any failure the selection and _value fall back to empty.
                    if (_uiControl.SelectedItems != null)
                        _uiControl.SelectedItems.Clear();
                    _value = 0;
                }
                _updating = false;

                // Turning UpdatingEditValue off makes the group control sync its check boxes once
                // with the new selection.
                if (_uiControl is BitwiseGroupControl)
                    ((BitwiseGroupControl)_uiControl).UpdatingEditValue = false;
            }
        }

        /// <summary>
        /// Reads a member's attributes into (group name, display name, description), or returns
        /// null when the member must be hidden. Hiding takes priority: Browsable(false), or an
        /// attribute whose validity check fails, returns null even if other attributes were already
        /// read.
        /// </summary>
        private Tuple<string, string, string> GetEnumGroupNameAndDisplayNameAndValueDescription(Type type, string value)
        {
            string name = null;
            string displayName = null;
            string valueDescription = null;
            try
            {
                MemberInfo info = type.GetMember(value).First();
                if (info != null)
                {
                    // GetCustomAttributes(false) reads only attributes declared on the member
                    // itself; for each attribute kind, the first one found wins.
                    foreach (Attribute a in info.GetCustomAttributes(false))
                    {
                        if (a is BrowsableAttribute &&!((BrowsableAttribute)a).Browsable)
                            return null;

                        if (a is LicenseCountryVisibilityAttribute && !((LicenseCountryVisibilityAttribute)a).IsValid())
                            return null;

                        if (a is SubscriptionOnlyAttribute && !((SubscriptionOnlyAttribute)a).IsValid)
                            return null;

                        if (a is ModuleActiveAttribute && !((ModuleActiveAttribute)a).IsValid)
                            return null;

                        if (name == null && a is EnumGroupAttribute)
                            name = ((EnumGroupAttribute)a).Name;

                        if (displayName == null && a is EnumDisplayNameAttribute)
                            displayName = ((EnumDisplayNameAttribute)a).DisplayName;

                        if (valueDescription == null && a is EnumValueDescriptionAttribute)
                            valueDescription = ((EnumValueDescriptionAttribute)a).Description;
                    }
                    // An empty group name stands for no group. The display name falls back to the
                    // member name, and the description may stay null.
                    return new Tuple<string, string, string>(String.IsNullOrEmpty(name) ? string.Empty : name, String.IsNullOrEmpty(displayName) ? value : displayName, valueDescription);
                }
            }
            catch
            {
            }
            // Reached when the lookup throws, for example when First finds no member of that name.
            // The member is then shown ungrouped under its own name.
            return new Tuple<string, string, string>(string.Empty, value, null);
        }

        /// <summary>
        /// Builds the two-line template for the flat editors: the display name, with the
        /// description below it in smaller, faded text.
        /// </summary>
        private DataTemplate GetItemTemplate()
        {
            // Created only to read the default TextBlock font size, which is scaled to 80 percent
            // for the description.
            TextBlock txt = new TextBlock();
            FrameworkElementFactory fac1 = new FrameworkElementFactory(typeof(TextBlock));
            fac1.SetBinding(TextBlock.TextProperty, new Binding("Value.Item1") { Mode = BindingMode.OneWay });

            FrameworkElementFactory fac2 = new FrameworkElementFactory(typeof(TextBlock));
            // Visibility follows the description text through ValueExistToVisible, bound to the
            // TextBlock's own Text.
            fac2.SetBinding(VisibilityProperty, new Binding("Text") { RelativeSource = new RelativeSource(RelativeSourceMode.Self), Converter = new ValueExistToVisible(), Mode = BindingMode.OneWay });
            fac2.SetBinding(TextBlock.TextProperty, new Binding("Value.Item2") { Mode = BindingMode.OneWay });
            fac2.SetValue(TextBlock.FontSizeProperty, txt.FontSize * 0.8);
            fac2.SetValue(TextBlock.OpacityProperty, 0.7);

            FrameworkElementFactory fac3 = new FrameworkElementFactory(typeof(StackPanel));
            fac3.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);
            fac3.AppendChild(fac1);
            fac3.AppendChild(fac2);

            return new DataTemplate() { VisualTree = fac3 };
        }

        /// <summary>
        /// Reads the user's ticks back into EditValue unless SetEditValue caused the change. The
        /// grouped drop-down reports through InternalEditValue; every other editor reports through
        /// its selected KeyValuePair items.
        /// </summary>
        private void uiEditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (!_updating)
            {
                if (_useGroups && _useComboBox)
                {
                    // The entries come from separate check boxes, so ticking values 1 and 8 gives
                    // 9. The list is then written back as the combo's own value.
                    this.SetCurrentValue(EditValueProperty, InternalEditValue.Sum());
                    _uiControl.EditValue = InternalEditValue;
                }
                else
                {
                    bool okay = true;
                    long value = 0;
                    if (_uiControl.SelectedItems != null && _uiControl.SelectedItems != null)
                        foreach (object o in _uiControl.SelectedItems)
                        {
                            // Any selected item of another type abandons the read, so EditValue
                            // keeps its old value.
                            if (o is KeyValuePair<long, Tuple<string, string>>)
                                value += ((KeyValuePair<long, Tuple<string, string>>)o).Key;
                            else
                            {
                                okay = false;
                                break;
                            }
                        }
                    else
                        okay = false;
                    // The chained assignment sets _value first, so the EditValueChanged callback
                    // that follows finds no difference and does not rebuild the selection.
                    // Example: ticks on 2 and 4 give 6.
                    if (okay && _value != value)
                        EditValue = _value = value;
                }
            }
        }

        /// <summary>
        /// Grouped checklist used as an ISelectorEdit, with a search bar on top and, below it, one
        /// labeled section per group holding a CheckEdit for each value. SelectedItems holds the
        /// same KeyValuePair entries the outer control uses, and EditValue holds the ticked values
        /// as a list. _updating mutes check-box events while the code ticks boxes, and
        /// _updatingEditValue mutes selection events while the code rewrites the selection.
        /// </summary>
        private class BitwiseGroupControl : Grid, ISelectorEdit
        {
            /// <summary>
            /// Toggles the visibility of the search bar built by setItemsSource.
            /// </summary>
            public static readonly DependencyProperty ShowSearchProperty =
                   DependencyProperty.Register(
                       "ShowSearch",
                       typeof(bool),
                       typeof(BitwiseGroupControl), new PropertyMetadata(true, ShowSearchChanged));

            /// <summary>
            /// Expects a Tuple of the group map and the value map; setItemsSource ignores any other
            /// value.
            /// </summary>
            public static readonly DependencyProperty ItemsSourceProperty =
                   DependencyProperty.Register(
                       "ItemsSource",
                       typeof(object),
                       typeof(BitwiseGroupControl), new PropertyMetadata(null, ItemsSourceChanged));

            /// <summary>
            /// Set by the popup binding from the combo's SelectedItems. The CLR property of the
            /// same name returns _selected instead, and the callback copies the new items into it.
            /// </summary>
            public static readonly DependencyProperty SelectedItemsProperty =
                   DependencyProperty.Register(
                       "SelectedItems",
                       typeof(ObservableCollection<object>),
                       typeof(BitwiseGroupControl), new PropertyMetadata(new ObservableCollection<object>(), SelectedItemsChanged));

            /// <summary>
            /// List of ticked values, published with SetCurrentValue. In the popup it is bound
            /// one-way-to-source to the outer InternalEditValue.
            /// </summary>
            public static readonly DependencyProperty EditValueProperty =
                   DependencyProperty.Register(
                       "EditValue",
                       typeof(List<long>),
                       typeof(BitwiseGroupControl), new PropertyMetadata(new List<long>(), EditValueUpdated));
            
            /// <summary>
            /// Section for one group. Childs keeps only the options, so Search can hide and show
            /// them without touching the label and separators.
            /// </summary>
            private class GroupControl : StackPanel
            {
                public List<OptionControl> Childs { get { return _childs; } }
                public string Key { get; set; }

                public void Add(UIElement control)
                {
                    this.Children.Add(control);
                    if (control is OptionControl)
                        _childs.Add((OptionControl)control);
                }

                private List<OptionControl> _childs = new List<OptionControl>();
            }

            /// <summary>
            /// Wraps one value's check box and description. Key holds the display name and
            /// Description the text that Search matches.
            /// </summary>
            private class OptionControl : StackPanel
            {
                public string Key { get; set; }
                public string Description { get; set; }
                public OptionControl(string key = null, string description = null)
                {
                    this.Key = key;
                    this.Description = description;
                }
            }

            /// <summary>
            /// True while check boxes are ticked from the selection, so uiEditValueChanged skips
            /// the events this raises.
            /// </summary>
            private bool _updating;
            /// <summary>
            /// True while code rewrites the selection, so SelectedItemsCollectionChanged does not
            /// react to every single change.
            /// </summary>
            private bool _updatingEditValue;
            private bool _showSearch = true;

            private Dictionary<long, Tuple<string, string>> _values;
            /// <summary>
            /// Maps each check box to its value; setItemsSource rebuilds it along with the
            /// controls.
            /// </summary>
            private Dictionary<CheckEdit, long> _uiValues;
            /// <summary>
            /// Group sections in display order, used by Search.
            /// </summary>
            private List<GroupControl> _panels;
            /// <summary>
            /// Backs SelectedItems. Its CollectionChanged is hooked once in the constructor, and
            /// the collection is only refilled, never replaced.
            /// </summary>
            private ObservableCollection<object> _selected = new ObservableCollection<Object>();
            /// <summary>
            /// Padding of the outer control. setItemsSource applies its left and right to the
            /// search bar and list, its top above the search bar and its bottom below the list.
            /// </summary>
            private Thickness _parentPadding = new Thickness(0);
            private List<long> _editValue;
            /// <summary>
            /// Kept so ShowSearch can hide the search bar after it is built.
            /// </summary>
            private StackPanel _uiSearchPanel;

            /// <summary>
            /// Parameterless form used when the popup template creates the control; it keeps zero
            /// padding.
            /// </summary>
            public BitwiseGroupControl()
                : this(null)
            {
            }

            /// <summary>
            /// Sets a minimum width and two rows: the search bar sized to its content and the list
            /// taking the remaining height.
            /// </summary>
            public BitwiseGroupControl(Thickness? parentPadding = null)
            {
                this.MinWidth = 170;
                this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                _selected.CollectionChanged += SelectedItemsCollectionChanged;
                if (parentPadding.HasValue)
                    _parentPadding = parentPadding.Value;
            }

            public bool ShowSearch
            {
                // base.GetValue is needed because this class declares its own GetValue, which
                // returns null.
                get { return ((bool)base.GetValue(ShowSearchProperty)); }
                set { this.SetValue(ShowSearchProperty, value); }
            }

            public object ItemsSource
            {
                get { return base.GetValue(ItemsSourceProperty); }
                set { this.SetValue(ItemsSourceProperty, value); }
            }

            public ObservableCollection<object> SelectedItems
            {
                get { return _selected; }
            }

            /// <summary>
            /// Any value other than a List&lt;long&gt;, null included, becomes a new empty list, so
            /// once set the getter never returns null.
            /// </summary>
            public object EditValue
            {
                get { return _editValue; }
                set { _editValue = value != null && value is List<Int64> ? ((List<Int64>)value) : new List<Int64>(); }
            }

            /// <summary>
            /// Turning this off after it was on runs one sync of the check boxes with the current
            /// selection, so a batch of selection changes is applied in a single pass.
            /// </summary>
            public bool UpdatingEditValue
            {
                get { return _updatingEditValue; }
                set
                {
                    if (!value && _updatingEditValue)
                    {
                        _updatingEditValue = value;
                        SelectedItemsCollectionChanged(null, null);
                    }
                    else
                        _updatingEditValue = value;
                }
            }

            /// <summary>
            /// Updates the cache and the built search bar; before setItemsSource runs, the cache
            /// alone decides the bar's first visibility.
            /// </summary>
            private static void ShowSearchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                if (d != null && d is BitwiseGroupControl && e.NewValue != null && e.NewValue is bool)
                {
                    bool newValue = (bool)e.NewValue;
                    var _this = (BitwiseGroupControl)d;
                    if (_this._showSearch != newValue)
                    {
                        _this._showSearch = newValue;
                        if (_this._uiSearchPanel != null)
                            _this._uiSearchPanel.Visibility = _this._showSearch ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }

            /// <summary>
            /// Passes on any non-null value; setItemsSource itself ignores values that are not the
            /// expected tuple.
            /// </summary>
            private static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                if (d != null && d is BitwiseGroupControl && e.NewValue != null && e.NewValue != null)
                    ((BitwiseGroupControl)d).setItemsSource(e.NewValue);
            }

            /// <summary>
            /// Copies the combo's selection into _selected with syncing held off; releasing
            /// UpdatingEditValue then ticks the boxes once.
            /// </summary>
            private static void SelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                if (d != null && d is BitwiseGroupControl && e.NewValue != null && e.NewValue is ObservableCollection<object>)
                {
                    var _this = (BitwiseGroupControl)d;
                    _this.UpdatingEditValue = true;
                    _this._selected.Clear();
                    foreach (var i in (ObservableCollection<object>)e.NewValue)
                        _this._selected.Add(i);
                    _this.UpdatingEditValue = false;
                }
            }

            /// <summary>
            /// Keeps the CLR EditValue in step when the property is set from outside or by
            /// SetCurrentValue.
            /// </summary>
            private static void EditValueUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                if (d != null && d is BitwiseGroupControl && e.NewValue != null && e.NewValue is List<long>)
                    ((BitwiseGroupControl)d).EditValue = (List<long>)e.NewValue;
            }

            /// <summary>
            /// Ticks the check boxes that match the selection and publishes the ticked values. It
            /// runs on selection changes, and with null arguments when UpdatingEditValue is
            /// released. A value counts as selected when its KeyValuePair entry from _values is in
            /// _selected.
            /// </summary>
            private void SelectedItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                if (!_updatingEditValue)
                {
                    _updating = true;

                    List<long> editValue = new List<long>();

                    foreach (var uiValue in _uiValues)
                    {
                        if (_selected.Contains(_values.FirstOrDefault(x => x.Key == uiValue.Value)))
                        {
                            editValue.Add(uiValue.Value);
                            uiValue.Key.IsChecked = true;
                        }
                        else
                            uiValue.Key.IsChecked = false;
                    }
                    // SetCurrentValue updates the value while leaving the popup's binding to the
                    // outer InternalEditValue in place.
                    this.SetCurrentValue(EditValueProperty, editValue);

                    _updating = false;
                }
            }

            /// <summary>
            /// Handles a user click on a check box: it rebuilds the selection from all ticked
            /// boxes, then raises EditValueChanged so the outer control recomputes its mask.
            /// </summary>
            private void uiEditValueChanged(object sender, EditValueChangedEventArgs e)
            {
                if (!_updating)
                {
                    // Muting selection events stops each Add below from ticking boxes again
                    // halfway through the rebuild.
                    _updatingEditValue = true;

                    _selected.Clear();
                    List<long> editValue = new List<long>();

                    foreach (var uiValue in _uiValues)
                    {
                        if (uiValue.Key.IsChecked.GetValueOrDefault())
                        {
                            editValue.Add(uiValue.Value);
                            _selected.Add(_values.FirstOrDefault(x => x.Key == uiValue.Value));
                        }
                    }
                    this.SetCurrentValue(EditValueProperty, editValue);

                    _updatingEditValue = false;

                    // Raised after the flags are cleared, so an outer handler that reads
                    // SelectedItems sees the finished selection.
                    if (this.EditValueChanged != null)
                        this.EditValueChanged(this, new EditValueChangedEventArgs(null, null));
                }
            }

            /// <summary>
            /// Discards the previous controls and builds the whole view from the tuple: the search
            /// bar in row 0 and a scrolling list of group sections in row 1.
            /// </summary>
            private void setItemsSource(object value)
            {
                if (value != null && value is Tuple<Dictionary<string, HashSet<long>>, Dictionary<long, Tuple<string, string>>>)
                {
                    var dicts = (Tuple<Dictionary<string, HashSet<long>>, Dictionary<long, Tuple<string, string>>>) value;
                    _values = dicts.Item2;
                    // The old check boxes are detached from uiEditValueChanged before they are
                    // dropped.
                    if (_uiValues != null)
                        foreach (CheckEdit oldValue in _uiValues.Keys)
                            oldValue.EditValueChanged -= uiEditValueChanged;
                    this.Children.Clear();
                    _uiValues = new Dictionary<CheckEdit, long>();
                    _panels = new List<GroupControl>();

                    var uiSearchValue = new TextEdit
                    {
                        Margin = new Thickness(5, 0, 0, 0),
                        HorizontalAlignment = HorizontalAlignment.Left
                    };
                    uiSearchValue.SetValue(Grid.ColumnProperty, 1);

                    // Starts ticked and collapsed, so searches include descriptions while the box
                    // stays hidden.
                    var uiSearchDescription = new CheckEdit
                    {
                        Content = RalnoRa.Utils.Localization.Language.Translate(43506), // search in description too
                        IsChecked = true,
                        FontSize = uiSearchValue.FontSize * 0.8,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Visibility = Visibility.Collapsed
                    };
                    uiSearchDescription.SetValue(Grid.RowProperty, 1);
                    uiSearchDescription.SetValue(Grid.ColumnSpanProperty, 2);

                    // Any change in either box runs Search again with the current text and option.
                    uiSearchValue.EditValueChanged += (a, b) => Search(uiSearchValue.Text, uiSearchDescription.IsChecked.GetValueOrDefault());
                    uiSearchDescription.EditValueChanged += (a, b) => Search(uiSearchValue.Text, uiSearchDescription.IsChecked.GetValueOrDefault());

                    Grid uiSearchPanel = new Grid();
                    // Keeps the search box inside its column: a column wider than 250 gives a
                    // fixed 245, otherwise the width is 5 less than the column, so 200 gives 195.
                    uiSearchPanel.SizeChanged += (a, b) => uiSearchValue.Width = uiSearchPanel.ColumnDefinitions[1].ActualWidth > 250 ? 245 : (uiSearchPanel.ColumnDefinitions[1].ActualWidth - 5);

                    uiSearchPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                    uiSearchPanel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    uiSearchPanel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    uiSearchPanel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                    // Column 0 holds the translated label, column 1 the search box, and row 1 the
                    // description option across both columns.
                    uiSearchPanel.Children.Add(new TextBlock() { Text = RalnoRa.Utils.Localization.Language.Translate(10432), VerticalAlignment = VerticalAlignment.Center });
                    uiSearchPanel.Children.Add(uiSearchValue);
                    uiSearchPanel.Children.Add(uiSearchDescription);

                    // Visibility comes from the cached ShowSearch value, so a value set before the
                    // items arrive still applies.
                    _uiSearchPanel = new StackPanel() { Visibility = _showSearch ? Visibility.Visible : Visibility.Collapsed };
                    _uiSearchPanel.Children.Add(new DevExpress.Xpf.Docking.LayoutPanel()
                    {
                        Content = uiSearchPanel,
                        ShowCaption = false,
                        Padding = new Thickness(_parentPadding.Left, 10, _parentPadding.Right, 10),
                        ShowBorder = false,
                        Margin = new Thickness(0, _parentPadding.Top, 0, 0),
                        Background = Brushes.Transparent
                    });
                    _uiSearchPanel.Children.Add(new Separator() { Margin = new Thickness(0), Padding = new Thickness(0) });
                    this.Children.Add(_uiSearchPanel);

                    StackPanel uiDesign = new StackPanel();
                    ScrollViewer svDesign = new ScrollViewer
                    {
                        Content = uiDesign,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                        Padding = new Thickness(_parentPadding.Left, 0, _parentPadding.Right, 0),
                        Margin = new Thickness(0, 0, 0, _parentPadding.Bottom)
                    };
                    svDesign.SetValue(Grid.RowProperty, 1);
                    
                    this.Children.Add(svDesign);

                    // One section per group, in the map's order; the ungrouped values under the
                    // empty key come last, as SetSource adds them.
                    foreach (var groupItem in dicts.Item1)
                    {
                        GroupControl uiGroupControl = new GroupControl();
                        _panels.Add(uiGroupControl);
                        uiDesign.Children.Add(uiGroupControl);
                        int indent;

                        // The ungrouped section has no header and no Key, so Search can reveal its
                        // options only by their own text. Named sections get a header and indent
                        // their options by 10.
                        if (String.IsNullOrEmpty(groupItem.Key))
                        {
                            indent = 0;
                            uiGroupControl.Add(new Separator() { Margin = new Thickness(0, 10, 0, 0) });
                        }
                        else
                        {
                            indent = 10;
                            uiGroupControl.Key = groupItem.Key;
                            uiGroupControl.Add(new Label() { Content = groupItem.Key, FontWeight = FontWeights.DemiBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 10,0,0) });
                            uiGroupControl.Add(new Separator() { Margin = new Thickness(0) });
                        }
                        foreach (long item in groupItem.Value)
                        {
                            // The option keeps the display name and description that Search
                            // compares against.
                            OptionControl uiOptionControl = new OptionControl(description: _values[item].Item2, key: _values[item].Item1);
                            uiGroupControl.Add(uiOptionControl);
                            if (_values.ContainsKey(item))
                            {
                                var uiValue = new CheckEdit { Content = new TextBlock { Text = _values[item].Item1, TextWrapping = TextWrapping.Wrap }, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(indent, 5, 0, 0) };
                                uiValue.EditValueChanged += uiEditValueChanged;
                                _uiValues.Add(uiValue, item);
                                uiOptionControl.Children.Add(uiValue);
                                // The description line appears only when there is text, in the
                                // same smaller, faded style as the flat item template.
                                if (!string.IsNullOrEmpty(_values[item].Item2))
                                    uiOptionControl.Children.Add(new TextBlock { Text = _values[item].Item2, TextWrapping = TextWrapping.Wrap, FontSize = uiSearchValue.FontSize * 0.8, Opacity = 0.7, Margin = new Thickness(indent, 0, 0, 0) });
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Filters the sections by case-insensitive substring, and an empty text shows
            /// everything. A section whose group name matches stays fully visible. Otherwise it is
            /// collapsed and shown again only if one of its options matches by name, or by
            /// description when inDescription is set. Example: "port" shows all of a group named
            /// "Ports", but only the matching options elsewhere.
            /// </summary>
            private void Search(string value, bool inDescription)
            {
                if (string.IsNullOrEmpty(value))
                {
                    _panels.ForEach(x =>
                    {
                        x.Visibility = Visibility.Visible;
                        x.Childs.ForEach(y => y.Visibility = Visibility.Visible);
                    });
                }
                else
                {
                    _panels.ForEach(x =>
                    {
                        if (!string.IsNullOrEmpty(x.Key) && x.Key.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            x.Visibility = Visibility.Visible;
                            x.Childs.ForEach(y => y.Visibility = Visibility.Visible);
                        }
                        else
                        {
                            x.Visibility = Visibility.Collapsed;
                            x.Childs.ForEach(y =>
                            {
                                if (!string.IsNullOrEmpty(y.Key) && y.Key.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                                    (inDescription && !string.IsNullOrEmpty(y.Description) && y.Description.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) >= 0))
                                {
                                    x.Visibility = Visibility.Visible;
                                    y.Visibility = Visibility.Visible;
                                }
                                else
                                    y.Visibility = Visibility.Collapsed;
                            });
                        }
                    });
                }
            }

            #region not implemented

            /// <summary>
            /// Stored for ISelectorEdit. The outer control sets this and ValueMember, but nothing
            /// here reads them.
            /// </summary>
            public string DisplayMember { get; set; }

            /// <summary>
            /// From here on, members return null, false or defaults, or only store what is set.
            /// Apart from the EditValueChanged event, the outer control relies only on ItemsSource,
            /// SelectedItems and EditValue above.
            /// </summary>
            public DevExpress.Xpf.Editors.EditStrategyBase EditStrategy
            {
                get { return null; }
            }

            public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria { get; set; }

            public object GetCurrentSelectedItem()
            {
                return null;
            }

            public System.Collections.IEnumerable GetCurrentSelectedItems()
            {
                return null;
            }

            public System.Collections.IEnumerable GetPopupContentCustomItemsSource()
            {
                return null;
            }

            public object GetPopupContentItemsSource()
            {
                return null;
            }

            public System.Collections.IEnumerable GetPopupContentMRUItemsSource()
            {
                return null;
            }

            public ObservableCollection<System.Windows.Controls.GroupStyle> GroupStyle
            {
                get { return null; }
            }

            public DataTemplate ItemTemplate
            {
                get { return null; }
            }

            public DevExpress.Xpf.Editors.ListItemCollection Items
            {
                get { return null; }
            }

            public DevExpress.Xpf.Editors.Helpers.ItemsProvider ItemsProvider
            {
                get { return null; }
            }

            public DevExpress.Xpf.Editors.Helpers.IListNotificationOwner ListNotificationOwner
            {
                get { return null; }
            }

            public ICommand SelectAllItemsCommand
            {
                get { return null; }
            }

            public int SelectedIndex { get; set; }

            public object SelectedItem { get; set; }

            /// <summary>
            /// Reports multiple selection, which matches the set of check boxes.
            /// </summary>
            public System.Windows.Controls.SelectionMode SelectionMode
            {
                get { return System.Windows.Controls.SelectionMode.Multiple; }
            }

            public DevExpress.Xpf.Editors.Internal.ISelectionProvider SelectionProvider
            {
                get { return null; }
            }

            public string ValueMember { get; set; }

            public object DataContext { get; set; }

            public bool CanAcceptFocus { get; set; }

            public void ClearError()
            {
                
            }

            /// <summary>
            /// ClearValue, GetValue, SetBinding, Focus and several other members here share names
            /// with inherited WPF members. Calls made through a BitwiseGroupControl reference reach
            /// these versions, while calls through base types reach the inherited ones.
            /// </summary>
            public void ClearValue(DependencyProperty dp)
            {
                
            }

            public void BeginInit(bool callBase)
            {
                
            }

            public void BeginInit()
            {
                
            }

            public bool AllowCollectionView
            {
                get { return false; }
            }

            public System.Windows.Controls.ControlTemplate DisplayTemplate { get; set; }

            public string DisplayFormatString { get; set; }

            public IValueConverter DisplayTextConverter { get; set; }

            public System.Windows.FrameworkElement EditCore
            {
                get { return null; }
            }

            public bool IsSynchronizedWithCurrentItem
            {
                get { return false; }
            }

            public string DisplayText
            {
                get { return null; }
            }

            public DevExpress.Xpf.Editors.EditMode EditMode { get; set; }

            public System.Windows.Controls.ControlTemplate EditTemplate { get; set; }

            public DevExpress.Xpf.Editors.Validation.InvalidValueBehavior InvalidValueBehavior { get; set; }

            public DevExpress.Xpf.Editors.Validation.BaseValidationError ValidationError { get; set; }

            public bool HasValidationError
            {
                get { return false; }
            }

            public bool DoValidate()
            {
                return true;
            }

            public bool? DisableExcessiveUpdatesInInplaceInactiveMode { get; set; }

            public bool ShouldDisableExcessiveUpdatesInInplaceInactiveMode { get; set; }

            public bool IsActivatingKey(Key key, ModifierKeys modifiers)
            {
                return false;
            }

            public bool IsPrintingMode { get; set; }
            
            void IBaseEdit.SetInplaceEditingProvider(IInplaceEditingProvider provider)
            {
                
            }

            public bool IsReadOnly { get; set; }

            public double MaxWidth { get; set; }

            public string NullText { get; set; }

            public object NullValue { get; set; }

            public bool NeedsKey(Key key, ModifierKeys modifiers)
            {
                return false;
            }

            public void FlushPendingEditActions()
            {
                
            }

            public void ForceInitialize(bool callBase)
            {
                
            }

            public string GetDisplayText(object editValue, bool applyFormatting)
            {
                return null;
            }

            public bool GetShowEditorButtons()
            {
                return false;
            }

            /// <summary>
            /// Returns null for every property; code in this class uses base.GetValue to read real
            /// values.
            /// </summary>
            public object GetValue(DependencyProperty d)
            {
                return null;
            }

            public HorizontalAlignment HorizontalContentAlignment { get; set; }

            public bool IsChildElement(IInputElement element, DependencyObject root = null)
            {
                return false;
            }

            /// <summary>
            /// The only event raised in this class, by uiEditValueChanged with null old and new
            /// values; the outer control subscribes through ISelectorEdit.
            /// </summary>
            public event EditValueChangedEventHandler EditValueChanged;

            public event RoutedEventHandler EditorActivated;

            public void EndInit(bool callBase, bool shouldSync = true)
            {
            }

            public void EndInit()
            {
            }
            /// <summary>
            /// Like the other input and lifecycle events below, it hides the inherited routed event
            /// for subscribers using this class, and it is never raised here.
            /// </summary>
            public event RoutedEventHandler Loaded;

            public void ProcessActivatingKey(Key key, ModifierKeys modifiers)
            {
            }

            public void RaiseEvent(RoutedEventArgs e)
            {
            }

            public void SelectAll()
            {
            }

            public bool IsEditorActive
            {
                get { return false; }
            }

            public bool IsValueChanged { get; set; }

            /// <summary>
            /// Returns null without creating a binding when called through this class; the popup's
            /// bindings are set on the template factory instead.
            /// </summary>
            public BindingExpressionBase SetBinding(DependencyProperty dp, BindingBase binding)
            {
                return null;
            }

            public void SetSettings(BaseEditSettings settings)
            {
            }

            public void SetShowEditorButtons(bool show)
            {
            }

            public BaseEditSettings Settings
            {
                get { return null; }
            }

            public bool ShowEditorButtons { get; set; }

            public event RoutedEventHandler Unloaded;

            public VerticalAlignment VerticalContentAlignment { get; set; }

            public void AddHandler(RoutedEvent routedEvent, Delegate handler)
            {
            }

            public bool CaptureMouse()
            {
                return false;
            }

            public bool CaptureStylus()
            {
                return false;
            }

            public bool Focus()
            {
                return false;
            }

            public bool Focusable { get; set; }

            public event KeyboardFocusChangedEventHandler GotKeyboardFocus;

            public event MouseEventHandler GotMouseCapture;

            public event StylusEventHandler GotStylusCapture;

            /// <summary>
            /// IsEnabled, IsMouseOver and the other state getters below return false, whatever the
            /// grid's real state, when read through this class.
            /// </summary>
            public bool IsEnabled
            {
                get { return false; }
            }

            public bool IsKeyboardFocused
            {
                get { return false; }
            }

            public bool IsKeyboardFocusWithin
            {
                get { return false; }
            }

            public bool IsMouseCaptured
            {
                get { return false; }
            }

            public bool IsMouseDirectlyOver
            {
                get { return false; }
            }

            public bool IsMouseOver
            {
                get { return false; }
            }

            public bool IsStylusCaptured
            {
                get { return false; }
            }

            public bool IsStylusDirectlyOver
            {
                get { return false; }
            }

            public bool IsStylusOver
            {
                get { return false; }
            }

            public event KeyEventHandler KeyDown;

            public event KeyEventHandler KeyUp;

            public event KeyboardFocusChangedEventHandler LostKeyboardFocus;

            public event MouseEventHandler LostMouseCapture;

            public event StylusEventHandler LostStylusCapture;

            public event MouseEventHandler MouseEnter;

            public event MouseEventHandler MouseLeave;

            public event MouseButtonEventHandler MouseLeftButtonDown;

            public event MouseButtonEventHandler MouseLeftButtonUp;

            public event MouseEventHandler MouseMove;

            public event MouseButtonEventHandler MouseRightButtonDown;

            public event MouseButtonEventHandler MouseRightButtonUp;

            public event MouseWheelEventHandler MouseWheel;

            public event KeyboardFocusChangedEventHandler PreviewGotKeyboardFocus;

            public event KeyEventHandler PreviewKeyDown;

            public event KeyEventHandler PreviewKeyUp;

            public event KeyboardFocusChangedEventHandler PreviewLostKeyboardFocus;

            public event MouseButtonEventHandler PreviewMouseLeftButtonDown;

            public event MouseButtonEventHandler PreviewMouseLeftButtonUp;

            public event MouseEventHandler PreviewMouseMove;

            public event MouseButtonEventHandler PreviewMouseRightButtonDown;

            public event MouseButtonEventHandler PreviewMouseRightButtonUp;

            public event MouseWheelEventHandler PreviewMouseWheel;

            public event StylusButtonEventHandler PreviewStylusButtonDown;

            public event StylusButtonEventHandler PreviewStylusButtonUp;

            public event StylusDownEventHandler PreviewStylusDown;

            public event StylusEventHandler PreviewStylusInAirMove;

            public event StylusEventHandler PreviewStylusInRange;

            public event StylusEventHandler PreviewStylusMove;

            public event StylusEventHandler PreviewStylusOutOfRange;

            public event StylusSystemGestureEventHandler PreviewStylusSystemGesture;

            public event StylusEventHandler PreviewStylusUp;

            public event TextCompositionEventHandler PreviewTextInput;

            public void ReleaseMouseCapture()
            {
            }

            public void ReleaseStylusCapture()
            {
            }

            public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
            {
            }

            public event StylusButtonEventHandler StylusButtonDown;

            public event StylusButtonEventHandler StylusButtonUp;

            public event StylusDownEventHandler StylusDown;

            public event StylusEventHandler StylusEnter;

            public event StylusEventHandler StylusInAirMove;

            public event StylusEventHandler StylusInRange;

            public event StylusEventHandler StylusLeave;

            public event StylusEventHandler StylusMove;

            public event StylusEventHandler StylusOutOfRange;

            public event StylusSystemGestureEventHandler StylusSystemGesture;

            public event StylusEventHandler StylusUp;

            public event TextCompositionEventHandler TextInput;

            /// <summary>
            /// Explicit interface members, reachable only through ISelectorEdit or IBaseEdit and
            /// fixed at null, false or defaults.
            /// </summary>
            DevExpress.Xpf.Editors.Helpers.IItemsProvider2 ISelectorEdit.ItemsProvider
            {
                get { return null; }
            }

            bool ISelectorEdit.SelectItemWithNullValue
            {
                get { return false; }
            }

            bool ISelectorEdit.UseCustomItems
            {
                get { return false; }
            }

            DevExpress.Xpf.Editors.Popups.SelectionEventMode ISelectorEdit.SelectionEventMode
            {
                get { return default(DevExpress.Xpf.Editors.Popups.SelectionEventMode); }
            }

            bool ISelectorEdit.AllowRejectUnknownValues
            {
                get { return false; }
            }

            bool ISelectorEdit.IncrementalSearch
            {
                get { return false; }
            }

            void ISelectorEdit.BeginDataUpdate()
            {
            }

            void ISelectorEdit.EndDataUpdate()
            {
            }

            /// <summary>
            /// The setters discard the value, so these members read back the same after being set.
            /// </summary>
            ToolTip IBaseEdit.CustomToolTip
            {
                get { return null; }
                set { }
            }

            DataTemplate IBaseEdit.ErrorToolTipContentTemplate
            {
                get { return null; }
                set { }
            }

            DataTemplate IBaseEdit.ValidationErrorTemplate
            {
                get { return null; }
                set { }
            }

            bool IBaseEdit.ShowNullText
            {
                get { return false; }
                set { }
            }

            bool IBaseEdit.ShowNullTextForEmptyValue
            {
                get { return false; }
                set { }
            }

            void IBaseEdit.UpdateDisplayText()
            {
            }

            void IBaseEdit.UpdateErrorTooltip()
            {
            }

            void IBaseEdit.UpdateToolTip()
            {
            }
            #endregion
        }
    }
}
