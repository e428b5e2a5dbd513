/*
 * Builds an editable GTK tree of filter groups and condition rows over the properties of T, and
 * reads that tree back into a FilterCriteriaGroup. The constructor loads the property list and
 * condition labels, then MyBuild turns an initial FilterCriteriaGroup into nested group VBoxes and
 * row HBoxes; the add and remove buttons change that widget tree afterwards. No model is kept in
 * step while editing: TargetObject walks the widgets and rebuilds the criteria on each read.
 * Widgets of one group or row share a Guid in their names, which lets handlers find their
 * container, and combo indexes map to dictionary entries by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// T supplies the properties offered in each row's property combo, and their types for Columns.
    /// </summary>
    public class PropertyQueryFilter<T> : BinContainer
    {
        /// <summary>
        /// Condition key to displayed label, filled by FillFilterOptions; its insertion order is
        /// the order of every condition combo, and BuildFilterCriteriaGroup maps a combo index back
        /// to a key by position.
        /// </summary>
        Dictionary<string, string> _allConditions;
        /// <summary>
        /// Properties of T offered for filtering, in the same order as _discountProperties, so a
        /// property combo index also indexes this array.
        /// </summary>
        System.Reflection.PropertyInfo [] _propertiesInfo;
        /// <summary>
        /// Property name to display label; the values fill the property combo and
        /// ElementAt(Active).Key turns a selection back into a property name.
        /// </summary>
        Dictionary<string, string> _discountProperties;
        /// <summary>
        /// Root of the widget tree; it holds the root group VBox and is the starting widget for
        /// every WidgetUtil.GetElementByName lookup in the handlers.
        /// </summary>
        Gtk.VBox _mainVBox = new Gtk.VBox();

        /// <summary>
        /// Initial criteria shown by MyBuild; TargetObject neither reads nor updates it.
        /// </summary>
        FilterCriteriaGroup _filterCriteriaGroup;

        /// <summary>
        /// Criteria as currently edited, or null when the root group holds no criterion.
        /// </summary>
        public FilterCriteriaGroup TargetObject
        {
            get
            {
                // Passing null lets the first VBox_ group found become the root of the result.
                var filterCriteriaGroup = BuildFilterCriteriaGroup(_mainVBox, null);

                // When no VBox_ group is found the builder returns null, the comparison is false,
                // and null is returned anyway.
                if (filterCriteriaGroup?.Criterias.Count == 0)
                    return null;
                return filterCriteriaGroup;
            }
        }

        /// <summary>
        /// Walks a Box's children in order, recursing through boxes, and fills filterCriteriaGroup
        /// from widget types and name prefixes: each VBox_ opens a group, ComboLogicOperator_ sets
        /// the group's operator, ComboProperty_ appends a FilterCriteriaOperator, and
        /// ComboCondition_ and the Entry complete the last criterion appended. The row layout
        /// property, condition, entry is what makes that last criterion the one the row just
        /// opened. Returns the group passed in, or the first group created when null was passed.
        /// </summary>
        public FilterCriteriaGroup BuildFilterCriteriaGroup(Gtk.Box mainVbox, FilterCriteriaGroup filterCriteriaGroup)
        {
            foreach (var child in mainVbox.Children)
            {
                // Types are compared exactly, so a subclass of VBox, HBox, ComboBox or Entry is
                // skipped; buttons and the Gtk.Fixed spacer match no branch and are ignored.
                if (child.GetType().Equals(typeof(Gtk.VBox)))
                {
                    // Only group containers made by AddNewGroup carry this prefix; any other VBox
                    // is transparent and its children join the current group.
                    if ((child as Gtk.VBox).Name.StartsWith("VBox_"))
                    {
                        FilterCriteriaGroup newFilterCriteriaGroup = new FilterCriteriaGroup();
                        newFilterCriteriaGroup.Criterias = new List<FilterCriteria>();

                        // With no current group the new one becomes the result; otherwise it nests
                        // as a criterion of the enclosing group, in widget order.
                        if (filterCriteriaGroup == null)
                            filterCriteriaGroup = newFilterCriteriaGroup;
                        else
                            filterCriteriaGroup.Criterias.Add(newFilterCriteriaGroup);

                        // The child group is filled in place, so the return value is not needed
                        // here.
                        BuildFilterCriteriaGroup(child as Gtk.Box, newFilterCriteriaGroup);
                    }
                    else
                        BuildFilterCriteriaGroup(child as Gtk.Box, filterCriteriaGroup);
                }
                else if (child.GetType().Equals(typeof(Gtk.HBox)))
                {
                    // Group headers and query rows are both HBoxes, so a header's logic combo and
                    // a row's fields are collected into the group in scope.
                    BuildFilterCriteriaGroup(child as Gtk.Box, filterCriteriaGroup);
                }
                else if (child.GetType().Equals(typeof(Gtk.ComboBox)))
                {
                    // The logic combo sits in the header inside its own VBox_, so it sets the
                    // operator of the group that VBox just opened.
                    if ((child as Gtk.ComboBox).Name.StartsWith("ComboLogicOperator_"))
                    {
                        // Active is -1 when nothing is selected; the group then keeps its current
                        // LogicOperator, null for a new group.
                        if ((child as Gtk.ComboBox).Active >= 0)
                        {
                            filterCriteriaGroup.LogicOperator = ((Gtk.ComboBox)child).ActiveText;
                        }
                    }
                    else if((child as Gtk.ComboBox).Name.StartsWith("ComboProperty_"))
                    {
                        // A row whose property combo has no selection adds no criterion, so its
                        // condition and entry then apply to the group's previous criterion.
                        if ((child as Gtk.ComboBox).Active >= 0)
                        {
                            FilterCriteriaOperator filterCriteriaOperator = new FilterCriteriaOperator();
                            // Relies on dictionary enumeration matching the order the combo was
                            // filled from Values.ToArray(). Example: Active 2 yields the third
                            // property name.
                            filterCriteriaOperator.VariableName = _discountProperties.ElementAt((child as Gtk.ComboBox).Active).Key;
                            filterCriteriaGroup.Criterias.Add(filterCriteriaOperator);
                        }     
                    }
                    else if ((child as Gtk.ComboBox).Name.StartsWith("ComboCondition_"))
                    {
                        // The index is read against _allConditions, which matches the combo
                        // because GetConditionArray always lists that dictionary in order.
                        // Example: index 1 is key "equal" and sets Operation "=="; index 3 is
                        // "endwith" and sets FunctionName "EndsWith". Comparison keys set only
                        // Operation, text keys only FunctionName.
                        if ((child as Gtk.ComboBox).Active >= 0)
                        {
                            // With no criterion in this group there is nothing to complete, so the
                            // selection is dropped.
                            if (filterCriteriaGroup.Criterias != null && filterCriteriaGroup.Criterias.Count > 0)
                            {
                                switch (_allConditions.ElementAt((child as Gtk.ComboBox).Active).Key)
                                {
                                    case "equal":
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count-1] as FilterCriteriaOperator).Operation = "==";
                                        break;
                                    case "notequal":
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).Operation = "!=";
                                        break;
                                    case "greaterthan":
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).Operation = ">";
                                        break;
                                    case "greaterthanorequal":
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).Operation = ">=";
                                        break;
                                    case "lessthan":
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).Operation = "<";
                                        break;
                                    case "lessthanorequal":
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).Operation = "<=";
                                        break;

                                    case "startwith":
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).FunctionName = "StartsWith";
                                        break;
                                    case "endwith":
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).FunctionName = "EndsWith";
                                        break;
                                    case "contain":
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).FunctionName = "Contains";
                                        break;
                                    default:
                                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).FunctionName = "Contains";
                                        break;
                                }
                            }    
                        }
                            
                    }
                }
                else if (child.GetType().Equals(typeof(Gtk.Entry)))
                {
                    // The entry text, unconverted, becomes the Value of the last criterion; a
                    // group with no criterion yet ignores it.
                    if(filterCriteriaGroup.Criterias != null && filterCriteriaGroup.Criterias.Count > 0)
                        (filterCriteriaGroup.Criterias[filterCriteriaGroup.Criterias.Count - 1] as FilterCriteriaOperator).Value = (child as Gtk.Entry).Text;
                }
            }
            return filterCriteriaGroup;
        }

        /// <summary>
        /// One Column per filterable property, in _discountProperties order, built from each
        /// property name and display label.
        /// </summary>
        public List<Column> Columns
        {
            get
            {
                List< Column> columns = new List<Column>();
                if (_discountProperties != null && _discountProperties.Count > 0)
                {
                    foreach (var item in _discountProperties)
                    {
                        Column column = new Column(item.Key, item.Value, false, null, 0.0, true, true);
                        System.Reflection.PropertyInfo property = typeof(T).GetProperty(item.Key);
                        // PropertyType comes from T's property; if GetProperty finds none, the
                        // label's own type, string, is used.
                        column.PropertyType = property?.PropertyType ?? item.Value.GetType();
                        columns.Add(column);
                    }
                }
                return columns;
            }
        }

        /// <summary>
        /// Null criteria start as an empty And group. LoadVars must run before MyBuild, because
        /// building rows reads _discountProperties, _propertiesInfo and _allConditions.
        /// </summary>
        public PropertyQueryFilter(FilterCriteriaGroup filterCriteriaGroup)
        {
            _filterCriteriaGroup = filterCriteriaGroup ?? new FilterCriteriaGroup() { LogicOperator = "And", Criterias = new List<FilterCriteria>() };
            LoadVars();
            MyBuild();
        }

        /// <summary>
        /// Sets up the lookup tables every row depends on; AddNewQuery also calls it if
        /// _discountProperties is still null.
        /// </summary>
        void LoadVars()
        {
            FillFilterOptions();

            // Keeps properties whose BrowsableFlagsAttribute, inherited ones included, carries the
            // Searchable flag.
            _propertiesInfo = typeof(T).GetProperties().Where(x => Attribute.IsDefined(x, typeof(BrowsableFlagsAttribute)) && x.GetCustomAttributes(typeof(BrowsableFlagsAttribute), true).Any(a => (a as BrowsableFlagsAttribute).Flags.HasFlag(BrowsableFlagTypes.Searchable))).ToArray();
            // ToArray never yields null, so in practice this falls back to every public property
            // of T when none is marked Searchable.
            if(_propertiesInfo == null || _propertiesInfo.Length==0)
                _propertiesInfo = typeof(T).GetProperties();

            _discountProperties = new Dictionary<string, string>();
            foreach (var item in _propertiesInfo)
            {
                // The label is the DisplayNameLocalized text when present, otherwise the property
                // name itself.
                if (Attribute.IsDefined(item, typeof(DisplayNameLocalized)))
                {
                    _discountProperties.Add(item.Name, (Attribute.GetCustomAttribute(item, typeof(DisplayNameLocalized)) as DisplayNameLocalized).DisplayName);
                }
                else
                    _discountProperties.Add(item.Name, item.Name);
            }
        }

        /// <summary>
        /// The root group is made without a remove button, so the top level cannot be deleted; its
        /// logic combo starts from _filterCriteriaGroup.LogicOperator.
        /// </summary>
        void MyBuild()
        {
            Gtk.VBox rootGroup = AddNewGroup(_mainVBox, _filterCriteriaGroup, false);

            // Rows and subgroups go inside rootGroup rather than straight into _mainVBox, so
            // BuildFilterCriteriaGroup finds them beneath the root VBox_.
            RecursiveRaiseQueryFilter(_filterCriteriaGroup, rootGroup);

            Add(_mainVBox);

            ShowAll();
        }

        /// <summary>
        /// Mirrors the criteria tree into widgets: a FilterCriteriaGroup becomes a nested group
        /// filled recursively, a FilterCriteriaOperator becomes a row. Exact type checks mean any
        /// other FilterCriteria type gets no widget and so is absent from the next TargetObject
        /// read.
        /// </summary>
        void RecursiveRaiseQueryFilter(FilterCriteriaGroup filterCriteriaGroup, Gtk.VBox content)
        {
            foreach (var item in filterCriteriaGroup.Criterias)
            {
                if (item.GetType() == typeof(FilterCriteriaGroup))
                {
                    Gtk.VBox subContent = AddNewGroup(content, item as FilterCriteriaGroup);

                    RecursiveRaiseQueryFilter(item as FilterCriteriaGroup, subContent);
                }
                else if (item.GetType() == typeof(FilterCriteriaOperator))
                {
                    AddNewQuery(content, item as FilterCriteriaOperator);
                }
            }
        }
        
        /// <summary>
        /// Creates a group VBox with a header of logic combo and buttons, packs it at the end of
        /// content and returns it so rows can be added. One Guid names the VBox ("VBox_"), header
        /// ("HBox_") and combo; each button's Name is the bare Guid so its handler can rebuild
        /// "VBox_" plus that Guid to find the group.
        /// </summary>
        Gtk.VBox AddNewGroup(Gtk.VBox content, FilterCriteriaGroup filterCriteriaGroup, bool showDelete = true)
        {
            Guid myUUID = Guid.NewGuid();
            Gtk.VBox newGroup = new Gtk.VBox();
            Gtk.HBox newheaderQeury = new Gtk.HBox();
            newheaderQeury.Name = "HBox_" + myUUID.ToString();
            newGroup.BorderWidth = 10;
            newGroup.Name = "VBox_" + myUUID.ToString();

            // The chosen option's text is what BuildFilterCriteriaGroup stores as LogicOperator,
            // and the option order fixes the indexes below.
            Gtk.ComboBox LogicOperator = new Gtk.ComboBox(new string[] { "And", "Or", "Not" });

            LogicOperator.Name = "ComboLogicOperator_" + myUUID.ToString();

            // A null group or operator, or an unknown string, selects And at index 0.
            if (filterCriteriaGroup != null && filterCriteriaGroup.LogicOperator != null)
            {
                switch (filterCriteriaGroup.LogicOperator)
                {
                    case "And":
                        LogicOperator.Active = 0;
                        break;
                    case "Or":
                        LogicOperator.Active = 1;
                        break;
                    case "Not":
                        LogicOperator.Active = 2;
                        break;
                    default:
                        LogicOperator.Active = 0;
                        break;
                }
            }
            else
            {
                LogicOperator.Active = 0;

            }

            newheaderQeury.PackStart(LogicOperator, false, false, 1);

            // Arrow button adds a nested group, the new-button adds a row, and the delete button
            // removes this group.
            Gtk.Button btnAddGroup = new Gtk.Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_down.png"));
            btnAddGroup.Name = myUUID.ToString();
            btnAddGroup.Clicked += OnButtonAddGroupClicked;
            btnAddGroup.BorderWidth = 0;
            btnAddGroup.Xalign = 0.5f;
            btnAddGroup.Yalign = 0.5f;
            btnAddGroup.Relief = Gtk.ReliefStyle.None;
            btnAddGroup.HeightRequest = 22;
            btnAddGroup.WidthRequest = 25;
            Gtk.RcStyle style = btnAddGroup.ModifierStyle;
            style.Xthickness = 0;
            style.Ythickness = 0;
            btnAddGroup.ModifyStyle(style);

            newheaderQeury.PackStart(btnAddGroup, false, false, 0);

            Gtk.Button btnAdd = new Gtk.Button(ResourceManagerUtil.GetImage("16x16.new.png"));
            btnAdd.Name = myUUID.ToString();
            btnAdd.Clicked += OnButtonAddClicked;
            btnAdd.BorderWidth = 0;
            btnAdd.Xalign = 0.5f;
            btnAdd.Yalign = 0.5f;
            btnAdd.Relief = Gtk.ReliefStyle.None;
            btnAdd.HeightRequest = 22;
            btnAdd.WidthRequest = 25;
            Gtk.RcStyle styleadd = btnAdd.ModifierStyle;
            styleadd.Xthickness = 0;
            styleadd.Ythickness = 0;
            btnAdd.ModifyStyle(styleadd);

            newheaderQeury.PackStart(btnAdd, false, false, 0);

            Gtk.Button btnRemoveGroup = new Gtk.Button(ResourceManagerUtil.GetImage("16x16.delete2.png"));
            btnRemoveGroup.Name = myUUID.ToString();
            btnRemoveGroup.Clicked += OnButtonRemoveGroupClicked;
            btnRemoveGroup.BorderWidth = 0;
            btnRemoveGroup.Xalign = 0.5f;
            btnRemoveGroup.Yalign = 0.5f;
            btnRemoveGroup.Relief = Gtk.ReliefStyle.None;
            btnRemoveGroup.HeightRequest = 22;
            btnRemoveGroup.WidthRequest = 25;
            Gtk.RcStyle styleRemoveGroup = btnRemoveGroup.ModifierStyle;
            styleRemoveGroup.Xthickness = 0;
            styleRemoveGroup.Ythickness = 0;
            btnRemoveGroup.ModifyStyle(styleRemoveGroup);

            if (showDelete)
            {
                newheaderQeury.PackStart(btnRemoveGroup, false, false, 0);
            }
            
            newGroup.PackStart(newheaderQeury, false, false, 0);

            content.PackStart(newGroup, false, false, 1);

            content.ShowAll();

            return newGroup;
        }

        /// <summary>
        /// Appends an empty subgroup, with And selected, at the end of the clicked group; nothing
        /// happens if that group is not found.
        /// </summary>
        void OnButtonAddGroupClicked(object sender, EventArgs e)
        {
            Gtk.Widget parent = WidgetUtil.GetElementByName(_mainVBox, "VBox_" + (sender as Gtk.Button).Name);

            if(parent != null)
                AddNewGroup(parent as Gtk.VBox, null);
        }

        /// <summary>
        /// Detaching the group VBox drops it, with all its rows and subgroups, from what
        /// TargetObject reads next.
        /// </summary>
        void OnButtonRemoveGroupClicked(object sender, EventArgs e)
        {
            Gtk.Widget widgetRemove = WidgetUtil.GetElementByName(_mainVBox, "VBox_" + (sender as Gtk.Button).Name);

            if (widgetRemove != null && widgetRemove.Parent != null)
            {
                (widgetRemove.Parent as Gtk.Box).Remove(widgetRemove);
            }
        }

        /// <summary>
        /// Appends a blank row to the clicked group; a null operator leaves the row at its default
        /// selections.
        /// </summary>
        void OnButtonAddClicked(object sender, EventArgs e)
        {
            Gtk.Widget parent = WidgetUtil.GetElementByName(_mainVBox, "VBox_" + (sender as Gtk.Button).Name);

            if (parent != null)
                AddNewQuery(parent as Gtk.VBox, null);
        }

        /// <summary>
        /// Builds one row of spacer, property combo, condition combo, value entry and delete
        /// button, in the left-to-right order BuildFilterCriteriaGroup relies on. The shared Guid
        /// lets CmbProperty_Changed pair ComboProperty_ with ComboCondition_, and the delete
        /// button's bare Guid leads back to the HBox_. When filterCriteriaOperator is given,
        /// selections and text are restored from it.
        /// </summary>
        void AddNewQuery(Gtk.VBox content, FilterCriteriaOperator filterCriteriaOperator)
        {
            Guid myUUID = Guid.NewGuid();
            Gtk.HBox newQeury = new Gtk.HBox();
            newQeury.Name = "HBox_" + myUUID.ToString();

            if (_discountProperties == null)
                LoadVars();

            Gtk.ComboBox ComboProperty = new Gtk.ComboBox(_discountProperties.Values.ToArray());
            ComboProperty.Name = "ComboProperty_" + myUUID.ToString();
            ComboProperty.WidthRequest = 80;

            if (_discountProperties.Values.Count > 0)
                ComboProperty.Active = 0;
            ComboProperty.Changed += CmbProperty_Changed;

            // A new row starts on the first property, so its conditions come from that property.
            PropertyInfo prop = _propertiesInfo?.Length > 0 ? _propertiesInfo[0] : null;
            string[] conditionOptions = GetConditionArray(prop).ToArray();

            Gtk.ComboBox ComboCondition = new Gtk.ComboBox(conditionOptions);
            ComboCondition.Name = "ComboCondition_" + myUUID.ToString();
            ComboCondition.WidthRequest = 80;

            if (conditionOptions.Length > 0)
                ComboCondition.Active = 0;


            Gtk.Entry EntryField = new Gtk.Entry();
            EntryField.Name = "EntryField_" + myUUID.ToString();
            EntryField.WidthRequest = 80;

            Gtk.Button Btn_delete = new Gtk.Button(ResourceManagerUtil.GetImage("16x16.delete2.png"));
            Btn_delete.Name = myUUID.ToString();
            Btn_delete.Clicked += OnButtonRemoveClicked;
            Btn_delete.BorderWidth = 0;
            Btn_delete.Xalign = 0.5f;
            Btn_delete.Yalign = 0.5f;
            Btn_delete.Relief = Gtk.ReliefStyle.None;
            Btn_delete.HeightRequest = 22;
            Btn_delete.WidthRequest = 25;
            Gtk.RcStyle style = Btn_delete.ModifierStyle;
            style.Xthickness = 0;
            style.Ythickness = 0;
            Btn_delete.ModifyStyle(style);

            newQeury.PackStart(new Gtk.Fixed(), false, false, 5);

            newQeury.PackStart(ComboProperty, false, false, 1);
            newQeury.PackStart(ComboCondition, false, false, 1);
            newQeury.PackStart(EntryField, false, true, 1);
            newQeury.PackStart(Btn_delete, false, false, 0);

            // The row is packed before selections are restored, so when content is already inside
            // _mainVBox the Changed handler can find this row's condition combo by name.
            content.PackStart(newQeury, true, false, 1);
            {//Preenche com os valores do objeto
                if (filterCriteriaOperator != null)
                {
                    // Property names match case-insensitively; with no match the property stays at
                    // index 0.
                    for (int i = 0; i < _discountProperties.Keys.ToArray().Length; i++)
                    {
                        if (_discountProperties.Keys.ToArray()[i].Equals(filterCriteriaOperator.VariableName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            ComboProperty.Active = i;

                            break;
                        }
                    }

                    // Active indexes _propertiesInfo directly because that array is aligned with
                    // _discountProperties.
                    prop = _propertiesInfo?.Length > 0 ? _propertiesInfo[ComboProperty.Active] : null;

                    // ConvertBack turns the operator into a condition key whose position among the
                    // keys is the combo index. Example: FunctionName "StartsWith" gives
                    // "startwith", index 2. Choosing the property above raises Changed, which
                    // refills this combo and selects 0, so the condition must be set afterwards.
                    for (int i = 0; i < GetConditionDictionary(prop).Select(x=>x.Key).ToArray().Length; i++)
                    {
                        if (GetConditionDictionary(prop).Select(x => x.Key).ToArray()[i].Equals(ConvertBack(filterCriteriaOperator), StringComparison.InvariantCultureIgnoreCase))
                        {
                            ComboCondition.Active = i;

                            break;
                        }
                    }

                    // Value is shown through ToString; reading back stores the entry text, not the
                    // original type.
                    EntryField.Text = filterCriteriaOperator.Value.ToString();
                }
            }
            content.ShowAll();
        }

        /// <summary>
        /// Refills a row's condition combo when its property combo changes, using the newly
        /// selected property, then selects the first option. Any exception is logged and the combo
        /// is left in whatever state it reached.
        /// </summary>
        void CmbProperty_Changed(object sender, EventArgs e)
        {
            try
            {
                // Names are prefix_Guid and a Guid holds hyphens, not underscores, so element 1 is
                // the Guid shared by the row.
                string myUUID = (sender as Gtk.Widget).Name.Split('_')[1];
                Gtk.Widget comboCondition = WidgetUtil.GetElementByName(_mainVBox, "ComboCondition_" + myUUID);

                if (comboCondition != null && comboCondition.GetType() == typeof(Gtk.ComboBox))
                {
                    PropertyInfo prop = _propertiesInfo?.Length > 0 ? _propertiesInfo[(sender as Gtk.ComboBox).Active] : null;

                    (comboCondition as Gtk.ComboBox).Clear();
                    // Clear also removes the cell renderers, so a text renderer bound to column 0
                    // of a new string ListStore is added back before filling.
                    Gtk.CellRendererText renderer = new Gtk.CellRendererText();
                    (comboCondition as Gtk.ComboBox).PackStart(renderer, false);
                    (comboCondition as Gtk.ComboBox).AddAttribute(renderer, "text", 0);
                    Gtk.ListStore store = new Gtk.ListStore(typeof(string));
                    (comboCondition as Gtk.ComboBox).Model = store;
                    foreach (string option in GetConditionArray(prop))
                    {
                        store.AppendValues(option);
                    }
                    if (store.IterNChildren() > 0)
                        (comboCondition as Gtk.ComboBox).Active = 0;
                }
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Removes the row HBox found from the button's Guid; its criterion is then absent from the
        /// next TargetObject read.
        /// </summary>
        void OnButtonRemoveClicked(object sender, EventArgs e)
        {
            Gtk.Widget widgetRemove = WidgetUtil.GetElementByName(_mainVBox, "HBox_" + (sender as Gtk.Button).Name);

            if (widgetRemove != null && widgetRemove.Parent != null)
            {
                (widgetRemove.Parent as Gtk.Box).Remove(widgetRemove);
            }
        }

        /// <summary>
        /// Labels only, in dictionary order, for filling a condition combo.
        /// </summary>
        string[] GetConditionArray(PropertyInfo prop)
        {
            return GetConditionDictionary(prop).Select(x => x.Value).ToArray(); ;
        }

        /// <summary>
        /// Every branch, and a null prop, returns the same _allConditions instance, so all property
        /// types offer the same nine conditions in one order; the index lookup in
        /// BuildFilterCriteriaGroup depends on that.
        /// </summary>
        Dictionary<string,string> GetConditionDictionary(PropertyInfo prop)
        {
            if (prop != null)
            {
                if (prop.PropertyType == typeof(string))
                {
                    return _allConditions;
                }
                else if (prop.PropertyType == typeof(decimal))
                {
                    return _allConditions;
                }
                else if (prop.PropertyType == typeof(int))
                {
                    return _allConditions;
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    return _allConditions;
                }
                else if (prop.PropertyType == typeof(DateTime))
                {
                    return _allConditions;
                }
                else if (prop.PropertyType == typeof(Enum))
                {
                    return _allConditions;
                }
            }
            return _allConditions;
        }

        /// <summary>
        /// Keys are the identifiers used by BuildFilterCriteriaGroup and ConvertBack, values are
        /// the labels shown. Insertion order is combo order: contain 0, equal 1, startwith 2,
        /// endwith 3, greaterthan 4, greaterthanorequal 5, lessthan 6, lessthanorequal 7, notequal
        /// 8.
        /// </summary>
        void FillFilterOptions()
        {
            _allConditions = new Dictionary<string, string>();
            _allConditions.Add("contain", Language.Translate(33145));
            _allConditions.Add("equal", Language.Translate(33147));
            _allConditions.Add("startwith", Language.Translate(33149));
            _allConditions.Add("endwith", Language.Translate(33150));
            _allConditions.Add("greaterthan", Language.Translate(33151));
            // This label and the lessthanorequal label are literal text rather than
            // Language.Translate lookups.
            _allConditions.Add("greaterthanorequal", "Maior ou igual");
            _allConditions.Add("lessthan", Language.Translate(33152));
            _allConditions.Add("lessthanorequal", "Menor ou igual");
            _allConditions.Add("notequal", Language.Translate(33148));
        }

        /// <summary>
        /// Reverse of the switch in BuildFilterCriteriaGroup, used to preselect a row's condition.
        /// Operation is checked before FunctionName, so an operator carrying both shows its
        /// Operation; "like" is shown as equal, so reading it back yields Operation "==".
        /// </summary>
        string ConvertBack(FilterCriteriaOperator filterCriteriaOperator)
        {
            if (filterCriteriaOperator.Operation == "==")
                return "equal";
            else if (filterCriteriaOperator.Operation == "!=")
                return "notequal";
            else if (filterCriteriaOperator.Operation == ">")
                return "greaterthan";
            else if (filterCriteriaOperator.Operation == ">=")
                return "greaterthanorequal";
            else if (filterCriteriaOperator.Operation == "<")
                return "lessthan";
            else if (filterCriteriaOperator.Operation == "<=")
                return "lessthanorequal";
            else if (filterCriteriaOperator.Operation == "like")
                return "equal";

            // Reached only when Operation matches none of the symbols above; a FunctionName
            // outside these three, or none at all, falls through to equal.
            if (!string.IsNullOrEmpty(filterCriteriaOperator.FunctionName))
            {
                if (filterCriteriaOperator.FunctionName.Equals("StartsWith"))
                    return "startwith";
                else if (filterCriteriaOperator.FunctionName.Equals("EndsWith"))
                    return "endwith";
                else if (filterCriteriaOperator.FunctionName.Equals("Contains"))
                    return "contain";
            }

            return "equal";
        }
    }
}
