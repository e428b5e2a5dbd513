/*
 * Shows a modal, undecorated dialog where the user picks a public property of T, a condition
 * suited to that property's type and one or two values, then filters a list of T by reflection.
 * The constructor builds the condition tables first and the widgets second, because the widgets
 * read those tables. The property combo, the condition combo and the tables are linked only by
 * position: each combo's Active index is mapped back to a dictionary key through that dictionary's
 * enumeration order. Changing the property rebuilds the condition list. OK, Enter or the virtual
 * keyboard's Enter store the matches in FilterList, answer Accept and destroy the dialog; Cancel
 * answers Cancel, and an exception while filtering answers Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static XRest.SkinUtilsUI;
using static RalnoRa.Utils.IniFile;

namespace XRest
{
    /// <summary>
    /// The offered properties come from typeof(T), while ApplyFilter reads each value through the
    /// item's runtime type.
    /// </summary>
    public class FilterRuleUI<T> : Dialog
    {
        /// <summary>
        /// When not null or empty, this replaces the value prefilled into the first entry after the
        /// widgets are built.
        /// </summary>
        string _filterText = null;
        /// <summary>
        /// Source list; when it is null, ApplyFilter filters nothing and FilterList stays null
        /// although the dialog still answers Accept.
        /// </summary>
        List<T> _objectList = null;
        /// <summary>
        /// Item whose current value of the preselected property prefills both value entries.
        /// </summary>
        T _selectedObject = default;
        /// <summary>
        /// Result of ApplyFilter and null until it runs; a condition key with no case in its switch
        /// yields an empty list rather than null.
        /// </summary>
        List<T> _filterList = null;

        /// <summary>
        /// Maps each internal condition key, the identifiers matched in ApplyFilter's switch, to
        /// its translated label; the per-type tables copy their labels from here.
        /// </summary>
        Dictionary<string, string> _allConditions = null;
		/// <summary>
		/// Per-type subsets: their insertion order is the row order of the condition combo, and the
		/// first entry becomes the default condition.
		/// </summary>
		Dictionary<string, string> _conditionString = null;
		Dictionary<string, string> _conditionInt = null;
		Dictionary<string, string> _conditionBool = null;
		Dictionary<string, string> _conditionDate = null;
		Dictionary<string, string> _conditionEnum = null;

        /// <summary>
        /// The property whose type chooses the condition table; null means the string table.
        /// CbProperty_Changed replaces it when the user picks another property.
        /// </summary>
        PropertyInfo _selectedProperty = null;

        /// <summary>
        /// Read by the caller after the dialog answers; it stays null after Cancel.
        /// </summary>
        public List<T> FilterList { get { return _filterList; } }

        /// <summary>
        /// FillFilterOptions must run before MyBuild, because MyBuild fills the condition combo
        /// from the per-type tables. An exception in either is logged and the dialog destroys
        /// itself.
        /// </summary>
        public FilterRuleUI(Window parent, List<T> objectList, T selectedObject, PropertyInfo selectedProperty = null, string filterText = null)
		{
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Modal = true;
			this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            _objectList = objectList;
            _selectedProperty = selectedProperty;

			_selectedObject = selectedObject;
			_filterText = filterText;

            try
            {
                FillFilterOptions();
                MyBuild();
            }
			catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
				this.Destroy();
            }
		}

        /// <summary>
        /// Property name to display text; the property combo lists the values in this dictionary's
        /// order, so combo row i stands for the i-th key.
        /// </summary>
        Dictionary<string, string> properties = null;

        Gtk.ComboBox _cbProperty = null;
        Gtk.ComboBox _cbCondition = null;
        Gtk.Entry _txtEntryFilter1 = null;
        Gtk.Entry _txtEntryFilter2 = null;

        /// <summary>
        /// Builds the property list, both combos, two value entries and the buttons, lays them out
        /// in a scaled 600 by 200 area, shows everything and then hides what must start hidden.
        /// </summary>
        void MyBuild()
 		{
            // Keeps only properties carrying a BrowsableFlagsAttribute with the Browsable flag
            // set.
            PropertyInfo[] propertyInfos = typeof(T).GetProperties().Where(x => Attribute.IsDefined(x, typeof(BrowsableFlagsAttribute)) && x.GetCustomAttributes(typeof(BrowsableFlagsAttribute), true).Any(a => (a as BrowsableFlagsAttribute).Flags.HasFlag(BrowsableFlagTypes.Browsable) )).ToArray();

            // If no property is marked, every public property of T is offered instead.
            if (propertyInfos == null || propertyInfos.Length == 0)
            {
                propertyInfos = typeof(T).GetProperties();
            }

            properties = new Dictionary<string, string>();
            foreach (var item in propertyInfos)
            {
                // A DisplayNameLocalized attribute supplies the shown text; otherwise the raw
                // property name is shown.
                if (Attribute.IsDefined(item, typeof(DisplayNameLocalized)))
                {
                    properties.Add(item.Name, (Attribute.GetCustomAttribute(item, typeof(DisplayNameLocalized)) as DisplayNameLocalized).DisplayName);
                }
                else
                {
                    properties.Add(item.Name, item.Name);
                }
            }

            // Initialize components
            Label lbTitle = new Label(Language.Translate(31542));
            Font.SetLabelFont(lbTitle, false, Font.FontSize.H1);
            Gtk.Label lbProperty = new Label(Language.Translate(33138)) { Xalign = 0, WidthRequest = ViewUtils.scale(100) };
            Gtk.Label lbCondition = new Label(Language.Translate(33139)) { Xalign = 0, WidthRequest = ViewUtils.scale(100) };
            Gtk.Label lbFilter1 = new Label(Language.Translate(33140)) { Xalign = 0, WidthRequest = ViewUtils.scale(150) };
            Gtk.Label lbFilter2 = new Label(Language.Translate(33140)) { Xalign = 0, WidthRequest = ViewUtils.scale(150) };

            Font.SetLabelsFont(new Label[] { lbProperty, lbCondition, lbFilter1, lbFilter2 }, false, Font.FontSize.Paragraph1);

            _cbProperty = new ComboBox(properties.Values.ToArray());
            _cbProperty.WidthRequest = ViewUtils.scale(100);
            // Preselects the row of the given property by walking the dictionary in the same order
            // the combo was filled; an absent or missing property selects row 0.
            if (_selectedProperty != null)
            {
                if (properties.ContainsKey(_selectedProperty.Name))
                {
                    var index = 0;
                    foreach (var item in properties)
                    {
                        if (item.Key == _selectedProperty.Name)
                        {
                            _cbProperty.Active = index;
                            break;
                        }
                        index++;
                    }
                }
                else
                {
                    _cbProperty.Active = 0;
                }
            }
            else
            {
                _cbProperty.Active = 0;
            }

            // Attached after the initial Active is set, so the preselection does not run
            // CbProperty_Changed, which would clear the prefilled entries.
            _cbProperty.Changed += CbProperty_Changed;

            // Condition rows for the preselected property's type; with no property this is the
            // string table.
            _cbCondition = new ComboBox(GetConditionArray(_selectedProperty));
            _cbCondition.WidthRequest = ViewUtils.scale(100);
            _cbCondition.Active = 0;
            // Attached after Active is set: the handler uses _txtEntryFilter2, which has not been
            // created yet at this point.
            _cbCondition.Changed += CbCondition_Changed;

            _txtEntryFilter1 = new Entry();
            // Focus-in may open the virtual keyboard; focus-out clears the dialog's Focus, so
            // BtKeyboard_Clicked falls back to this entry.
            _txtEntryFilter1.FocusInEvent += _txtEntryFilter1_FocusInEvent;
            _txtEntryFilter1.FocusOutEvent += _txtEntryFilter1_FocusOutEvent;
            _txtEntryFilter1.WidthRequest = ViewUtils.scale(150);
            // Prefilled with the selected object's current value of that property as text, or
            // empty when no property was given or the value is null.
            _txtEntryFilter1.Text = (_selectedProperty != null) ? _selectedProperty.GetValue(_selectedObject, null)?.ToString() ?? string.Empty : string.Empty;

            _txtEntryFilter2 = new Entry();
            _txtEntryFilter2.WidthRequest = ViewUtils.scale(150);
            // Gets the same prefill; it is only read by the between and notbetween conditions.
            _txtEntryFilter2.Text = (_selectedProperty != null) ? _selectedProperty.GetValue(_selectedObject, null)?.ToString() ?? string.Empty : string.Empty;

            var btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
            btKeyboard.Clicked += BtKeyboard_Clicked;

            var btCancel = new XDctrButtonWT(ButtonType.Cancel);
            btCancel.Clicked += BtCancel_Clicked;

            var btFilter = new XDctrButtonWT(ButtonType.OK);
            btFilter.Clicked += BtFilter_Clicked;

            this.SetSizeRequest(ViewUtils.scale(600), ViewUtils.scaleHeight(200));

            var container = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(container, ViewUtils.scale(600), ViewUtils.scaleHeight(200));
            VBox vBox = new VBox();
            vBox.BorderWidth = (uint)ViewUtils.scale(10); ;
            vBox.SetSizeRequest(ViewUtils.scale(600), ViewUtils.scaleHeight(200));

            HBox hBoxLabel = new HBox();
            hBoxLabel.PackStart(lbProperty, false, false, 5);
            hBoxLabel.PackStart(lbCondition, false, false, 5);
            hBoxLabel.PackStart(lbFilter1, false, false, 5);
            hBoxLabel.PackStart(lbFilter2, false, false, 5);

			HBox hBox = new HBox();
            hBox.PackStart(_cbProperty, false, false, 5);
			hBox.PackStart(_cbCondition, false, false, 5);
            hBox.PackStart(_txtEntryFilter1, false, false, 5);
            hBox.PackStart(_txtEntryFilter2, false, false, 5);

            HBox hBoxBt = new HBox();
            hBoxBt.PackStart(btKeyboard, false, false, 5);
            // PackEnd puts the first packed widget at the far end, so OK ends up rightmost with
            // Cancel to its left.
            hBoxBt.PackEnd(btFilter, false, false, 5);
            hBoxBt.PackEnd(btCancel, false, false, 5);

            HBox hBoxTitle = new HBox();
            var image = ResourceManagerUtil.GetImage("32x32.find.png");
            hBoxTitle.PackStart(image, false, false, 5);
            hBoxTitle.PackStart(lbTitle, false, false, 5);

            vBox.PackStart(hBoxTitle, false, false, 5);
            vBox.PackStart(hBoxLabel, false, false, 5);
            vBox.PackStart(hBox, false, false, 5);
            vBox.PackEnd(hBoxBt, false, false, 5);

            container.Put(vBox, 0, 0);
            
			this.VBox.Add(container);
			// ShowAll makes every child visible, so the second entry and its label have to be
			// hidden after this call.
			this.ShowAll();

            // The second entry stays visible only when the initial condition is between or
            // notbetween; its label is always hidden.
            _txtEntryFilter2.Visible = (GetConditionDictionary(_selectedProperty).ElementAtOrDefault(_cbCondition.Active).Key == "between" || GetConditionDictionary(_selectedProperty).ElementAtOrDefault(_cbCondition.Active).Key == "notbetween");
            lbFilter2.Visible = false;

            // Enter, on the main or the keypad key, runs the filter from anywhere in the dialog
            // when the key is released.
            this.KeyReleaseEvent += delegate (object o, KeyReleaseEventArgs args)
            {
                if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
                {
                    ApplyFilter();
                }
            };

            // A supplied filter text overrides the value prefilled from the selected object, in
            // the first entry only.
            if (!string.IsNullOrEmpty(_filterText))
            {
                _txtEntryFilter1.Text = _filterText;
            }

            this.Focus = _txtEntryFilter1;
        }

        /// <summary>
        /// Clearing Focus makes BtKeyboard_Clicked target the first entry again the next time it
        /// runs.
        /// </summary>
        void _txtEntryFilter1_FocusOutEvent(object o, FocusOutEventArgs args)
        {
            this.Focus = null;
        }

        /// <summary>
        /// Opens the virtual keyboard automatically when the terminal configuration asks for it, by
        /// calling the keyboard button handler with no button.
        /// </summary>
        void _txtEntryFilter1_FocusInEvent(object o, FocusInEventArgs args)
        {
            if (TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard)
            {
                this.BtKeyboard_Clicked(null);
            }
        }

        /// <summary>
        /// Only a widget whose type is exactly Entry is handed to the keyboard; otherwise nothing
        /// happens. The keyboard's Enter runs ApplyFilter, which closes this dialog.
        /// </summary>
        void BtKeyboard_Clicked(XDctrButtonWT button)
        {
            if(this.Focus == null)
            {
                this.Focus = _txtEntryFilter1;
            }

			if (this.Focus != null && this.Focus.GetType() == typeof(Entry))
			{
				Entry entry = (Entry)this.Focus;
				KeyboardWT keyboard = new KeyboardWT(
					this,
					ref entry,
					true,
					true);

				keyboard.OnEnterKeyPress += delegate
				{
					this.ApplyFilter();
				};
			}
        }

        void BtFilter_Clicked(XDctrButtonWT button)
        {
            ApplyFilter();
        }

		/// <summary>
		/// Reads the property key, the condition key and both entries at the moment of the call,
		/// builds FilterList with reflection on each item, then answers Accept and destroys the
		/// dialog. Items whose value is null are dropped by every condition except null. Any
		/// exception is logged and the dialog answers Close instead.
		/// </summary>
		void ApplyFilter()
		{
            try
            {
                if (_objectList != null)
                {
                    string propertyName = properties.ElementAtOrDefault(_cbProperty.Active).Key;
                    string filterValue1 = _txtEntryFilter1.Text;
                    string filterValue2 = _txtEntryFilter2.Text;
                    
                    var conditions = GetConditionDictionary(_selectedProperty);
                    // A combo with no active row gives a null key here, which falls to the default
                    // case and an empty list.
                    string condition = conditions.Keys.ElementAtOrDefault(_cbCondition.Active);
                    
                    switch (condition)
                    {
                        // Text conditions compare the value's ToString form with the filter text,
                        // ignoring case under the invariant culture.
                        case "contain":
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().Contains(filterValue1, StringComparison.InvariantCultureIgnoreCase))).ToList();
                            break;
                        case "notcontain":
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (!e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().Contains(filterValue1, StringComparison.InvariantCultureIgnoreCase))).ToList();
                            break;
                        // Equal also serves bool, date and enum tables as text: with a bool
                        // property and the filter "true", values whose ToString is "True" match.
                        case "equal":
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().Equals(filterValue1, StringComparison.InvariantCultureIgnoreCase))).ToList();
                            break;
                        case "notequal":
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (!e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().Equals(filterValue1, StringComparison.InvariantCultureIgnoreCase))).ToList();
                            break;
                        case "startwith":
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().StartsWith(filterValue1, StringComparison.InvariantCultureIgnoreCase))).ToList();
                            break;
                        case "endwith":
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().EndsWith(filterValue1, StringComparison.InvariantCultureIgnoreCase))).ToList();
                            break;
                        case "greaterthan":
                            // Dates are compared as dates. Otherwise both sides go through
                            // StringToDecimal on their ToString form, so the comparison is
                            // numeric: "9" is less than "10" here, unlike in a text comparison.
                            if (conditions == _conditionDate)
                            {
                                // If the filter does not parse, lowerDate stays DateTime.MinValue,
                                // so any non-null date later than that matches.
                                DateTime.TryParse(filterValue1, out DateTime lowerDate);
                                _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && ((DateTime)e.GetType().GetProperty(propertyName).GetValue(e, null) > lowerDate)).ToList();
                                break;
                            }
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().StringToDecimal() > filterValue1.StringToDecimal())).ToList();
                            break;
                        case "lessthan":
                            if (conditions == _conditionDate)
                            {
                                // If the filter does not parse, upperDate stays DateTime.MinValue;
                                // no date is earlier than that, so the result is empty.
                                DateTime.TryParse(filterValue1, out DateTime upperDate);
                                _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && ((DateTime)e.GetType().GetProperty(propertyName).GetValue(e, null) < upperDate)).ToList();
                                break;
                            }
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().StringToDecimal() < filterValue1.StringToDecimal())).ToList();
                            break;
                        case "between":
                            // Both bounds are exclusive: with 5 and 10, a value of 7 matches, but
                            // 5 and 10 do not.
                            if (conditions == _conditionInt)
                            {
                                _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().StringToDecimal() > filterValue1.StringToDecimal()) && (e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().StringToDecimal() < filterValue2.StringToDecimal())).ToList();
                                break;
                            }
                            // Date range: each value is turned into text and parsed back, and
                            // values that do not parse are skipped. A bound that does not parse
                            // stays DateTime.MinValue, so a failed upper bound empties the result.
                            DateTime propDate = new DateTime();
                            DateTime valueDate1 = new DateTime();
                            DateTime.TryParse(filterValue1, out valueDate1);
                            DateTime valueDate2 = new DateTime();
                            DateTime.TryParse(filterValue2, out valueDate2);
                            // propDate is shared by the lambda and overwritten for each item;
                            // ToList runs the test right away, so each comparison uses that item's
                            // own parse.
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (DateTime.TryParse(e.GetType().GetProperty(propertyName).GetValue(e, null).ToString(), out propDate)) && (propDate > valueDate1) && (propDate < valueDate2)).ToList();
                            break;
                        case "notbetween":
                            // Also exclusive: with 5 and 10, 4 and 11 match, while 5 and 10 match
                            // neither between nor notbetween.
                            if (conditions == _conditionInt)
                            {
                                _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && ((e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().StringToDecimal() < filterValue1.StringToDecimal()) || (e.GetType().GetProperty(propertyName).GetValue(e, null).ToString().StringToDecimal() > filterValue2.StringToDecimal()))).ToList();
                                break;
                            }
                            propDate = new DateTime();
                            valueDate1 = new DateTime();
                            DateTime.TryParse(filterValue1, out valueDate1);
                            valueDate2 = new DateTime();
                            DateTime.TryParse(filterValue2, out valueDate2);
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (DateTime.TryParse(e.GetType().GetProperty(propertyName).GetValue(e, null).ToString(), out propDate)) && ((propDate < valueDate1) || (propDate > valueDate2))).ToList();
                            break;
                        case "null":
                            // The only condition that keeps items whose value is null.
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) == null)).ToList();
                            break;
                        case "notnull":
                            _filterList = _objectList.Where(e => (e.GetType().GetProperty(propertyName).GetValue(e, null) != null) && (e.GetType().GetProperty(propertyName).GetValue(e, null) != null)).ToList();
                            break;
                        default:
                            _filterList = new List<T>();
                            break;
                    }
                }

                // Accept is sent even when _objectList was null, and in that case FilterList is
                // null.
                Respond(Gtk.ResponseType.Accept);
                this.Destroy();
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                Respond(Gtk.ResponseType.Close);
                this.Destroy();
            }
		}

        /// <summary>
        /// Looks up the key of the chosen row in the current property's table and shows the second
        /// entry only for between or notbetween.
        /// </summary>
        void CbCondition_Changed(object sender, EventArgs e)
        {
            _txtEntryFilter2.Visible = (GetConditionDictionary(_selectedProperty).ElementAtOrDefault(_cbCondition.Active).Key == "between" || GetConditionDictionary(_selectedProperty).ElementAtOrDefault(_cbCondition.Active).Key == "notbetween");
        }

        /// <summary>
        /// Switches _selectedProperty to the chosen property and rebuilds the condition combo from
        /// that property's table. It selects the first condition and empties both entries, so text
        /// typed for the old property is not kept.
        /// </summary>
        void CbProperty_Changed(object sender, EventArgs e)
        {
            PropertyInfo prop = typeof(T).GetProperty(properties.ElementAtOrDefault(_cbProperty.Active).Key);
            _selectedProperty = prop;

            // Clear removes the combo's cell renderers, so a text renderer has to be packed and
            // bound to column 0 again before any rows show.
            _cbCondition.Clear();

			var cell = new Gtk.CellRendererText();
			_cbCondition.PackStart(cell, false);
			_cbCondition.AddAttribute(cell, "text", 0);

            ListStore store = new ListStore(typeof(string));
            _cbCondition.Model = store;

            foreach (var item in GetConditionArray(prop))
            {
                store.AppendValues(item);
            }

            // Selecting the first row can raise Changed, which lets CbCondition_Changed update the
            // visibility of the second entry.
            _cbCondition.Active = 0;

            _txtEntryFilter1.Text = string.Empty;
            _txtEntryFilter2.Text = string.Empty;
            _cbCondition.ShowAll();
        }

        bool HasAtribute(PropertyAttributes attributes, BrowsableFlagTypes flag)
		{
            return attributes.HasFlag(flag);
		}

        /// <summary>
        /// Returns the translated labels in the table's order, which is the row order of the
        /// condition combo.
        /// </summary>
        string[] GetConditionArray(PropertyInfo prop)
        {
            return GetConditionDictionary(prop).Select(x => x.Value).ToArray();
        }

        /// <summary>
        /// Picks a table by exact property type: decimal and int share the numeric table. Any other
        /// type, including nullable ones such as int?, gets the string table, and so does a null
        /// property.
        /// </summary>
        Dictionary<string, string> GetConditionDictionary(PropertyInfo prop)
        {
            if (prop != null)
            {
                if (prop.PropertyType == typeof(string))
                {
                    return _conditionString;
                }
                else if (prop.PropertyType == typeof(decimal))
                {
                    return _conditionInt;
                }
                else if (prop.PropertyType == typeof(int))
                {
                    return _conditionInt;
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    return _conditionBool;
                }
                else if (prop.PropertyType == typeof(DateTime))
                {
                    return _conditionDate;
                }
                else if (prop.PropertyType == typeof(Enum))
                {
                    return _conditionEnum;
                }
                else
                {
                    return _conditionString;
                }
            }

            return _conditionString;
        }

		/// <summary>
		/// Answers Cancel without filtering, so FilterList keeps null.
		/// </summary>
		void BtCancel_Clicked(XDctrButtonWT button)
		{
            Respond(Gtk.ResponseType.Cancel);
            this.Destroy();
		}

        /// <summary>
        /// Builds the translated labels once and then the per-type subsets from them. The keys must
        /// match the case labels in ApplyFilter. Order matters: a table's first key is its default,
        /// so a date property starts on lessthan, a number or bool on equal, and a string on
        /// contain.
        /// </summary>
        void FillFilterOptions()
        {
            _allConditions = new Dictionary<string, string>();
            _allConditions.Add("contain", Language.Translate(33145));
            _allConditions.Add("notcontain", Language.Translate(33146));
            _allConditions.Add("equal", Language.Translate(33147));
            _allConditions.Add("notequal", Language.Translate(33148));
            _allConditions.Add("startwith", Language.Translate(33149));
            _allConditions.Add("endwith", Language.Translate(33150));
            _allConditions.Add("greaterthan", Language.Translate(33151));
            _allConditions.Add("lessthan", Language.Translate(33152));
            _allConditions.Add("between", Language.Translate(33153));
            _allConditions.Add("notbetween", Language.Translate(33154));
            _allConditions.Add("null", Language.Translate(33155));
            _allConditions.Add("notnull", Language.Translate(33156));

            _conditionString = new Dictionary<string, string>();
            _conditionString.Add("contain", _allConditions["contain"]);
            _conditionString.Add("notcontain", _allConditions["notcontain"]);
            _conditionString.Add("equal", _allConditions["equal"]);
            _conditionString.Add("notequal", _allConditions["notequal"]);
            _conditionString.Add("startwith", _allConditions["startwith"]);
            _conditionString.Add("endwith", _allConditions["endwith"]);
            _conditionString.Add("null", _allConditions["null"]);
            _conditionString.Add("notnull", _allConditions["notnull"]);

            // between and notbetween take their decimal branches in ApplyFilter only because it
            // checks by reference that this exact table is in use.
            _conditionInt = new Dictionary<string, string>();
            _conditionInt.Add("equal", _allConditions["equal"]);
            _conditionInt.Add("notequal", _allConditions["notequal"]);
            _conditionInt.Add("lessthan", _allConditions["lessthan"]);
            _conditionInt.Add("greaterthan", _allConditions["greaterthan"]);
            _conditionInt.Add("between", _allConditions["between"]);
            _conditionInt.Add("notbetween", _allConditions["notbetween"]);

            _conditionBool = new Dictionary<string, string>();
            _conditionBool.Add("equal", _allConditions["equal"]);
            _conditionBool.Add("null", _allConditions["null"]);
            _conditionBool.Add("notnull", _allConditions["notnull"]);

            // ApplyFilter checks which table is in use by reference, so greaterthan, lessthan,
            // between and notbetween take their date branches here, while equal and notequal still
            // compare text.
            _conditionDate = new Dictionary<string, string>();
            _conditionDate.Add("lessthan", _allConditions["lessthan"]);
            _conditionDate.Add("greaterthan", _allConditions["greaterthan"]);
            _conditionDate.Add("between", _allConditions["between"]);
            _conditionDate.Add("notbetween", _allConditions["notbetween"]);
            _conditionDate.Add("equal", _allConditions["equal"]);
            _conditionDate.Add("notequal", _allConditions["notequal"]);

			_conditionEnum = new Dictionary<string, string>();
			_conditionEnum.Add("equal", _allConditions["equal"]);
            _conditionEnum.Add("notequal", _allConditions["notequal"]);
			_conditionEnum.Add("null", _allConditions["null"]);
            _conditionEnum.Add("notnull", _allConditions["notnull"]);
        }
	}
}
