/*
 * Holds one grid column's filter: the conditions that fit the column's data type, the chosen
 * condition with up to two operand values, and whether the filter is active. The constructor picks
 * the condition list and, for date-time columns, whether only the date, only the time or both
 * count. ShowFilterDialog builds editors through GetFilterConditionWidget and GetFilterFieldWidget
 * and passes the picked values to a callback. SetFilterValues validates and stores them and swaps
 * the header image. Evaluate then tests each cell value against the stored condition, using
 * Compare, which orders values by the column's type.
 */
using System;
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using Gtk;
using RalnoRa.Framework;
using Action = System.Action;

namespace XRest
{
	public class XDGridColumnFilter
	{
		/// <summary>
		/// The Name of this type selects the condition list, the editor widget and the comparison
		/// rules; it may be null, and the constructor then gives an empty condition list.
		/// </summary>
		private Type _dataType;
		/// <summary>
		/// Stays at its default, DateTime, unless the constructor finds a date-only or time-only
		/// format; Compare and GetFilterFieldWidget read it.
		/// </summary>
		private DateTimeFilter _dateTimeFilter;
		private HBox _header;
		/// <summary>
		/// True only after SetFilterValues accepted a usable condition; while false, Evaluate lets
		/// every value through.
		/// </summary>
		private bool _isActive;
		/// <summary>
		/// Refers to one of the shared static lists below rather than a copy, or to a fresh empty
		/// list, so changing it through FilterConditions changes it for every column of that kind.
		/// </summary>
		private List<KeyValuePair<FilterType, string>> _filterConditions;
		private FilterType _filterCondition;
		/// <summary>
		/// Operands of the current condition; for Between and NotBetween _filter1 holds the lower
		/// bound and _filter2 the upper, and both are null for Null, NotNull and inactive filters.
		/// </summary>
		private object _filter1;
		private object _filter2;
		private static Gdk.Pixbuf _filterIcon = XDctrGridView.GetIcon("filter", 25, 25);
		private static Gdk.Pixbuf _unfilterIcon = XDctrGridView.GetIcon("unfilter", 25, 25);
        /// <summary>
        /// Starts on the pixbuf loaded under "filter"; SetFilterValues swaps it whenever the active
        /// state changes.
        /// </summary>
        private Image _filterImage = new Image(_filterIcon){ WidthRequest = ViewUtils.scaleHeight(35) };

		public enum DateTimeFilter
		{ DateTime, Date, Time }

		public enum FilterType 
		{ None, Contains, NotContains, Equal, NotEqual, StartsWith, EndsWith, GreaterThan, LessThan, Between, NotBetween, Null, NotNull, Bool }

		/// <summary>
		/// Static initializers run in text order, so this table must stay above the condition
		/// lists, which index into it; Bool and None have no entry and no label.
		/// </summary>
		private static Dictionary<FilterType, string> _translate = new Dictionary<FilterType, string>
		{
			{ FilterType.Contains, Language.Translate(33145) },
			{ FilterType.NotContains, Language.Translate(33146) },
			{ FilterType.Equal, Language.Translate(33147) },
			{ FilterType.NotEqual, Language.Translate(33148) },
			{ FilterType.StartsWith, Language.Translate(33149) },
			{ FilterType.EndsWith, Language.Translate(33150) },
			{ FilterType.GreaterThan, Language.Translate(33151) },
			{ FilterType.LessThan, Language.Translate(33152) },
			{ FilterType.Between, Language.Translate(33153) },
			{ FilterType.NotBetween, Language.Translate(33154) },
			{ FilterType.Null, Language.Translate(33155) },
			{ FilterType.NotNull, Language.Translate(33156) }
		};

		/// <summary>
		/// The order here is the order of the combo rows, and SelectedCondition maps a row index
		/// back through the same list.
		/// </summary>
		private static List<KeyValuePair<FilterType, string>> _conditionNumeric =
			new List<KeyValuePair<FilterType, string>>
			{
				new KeyValuePair<FilterType, string>(FilterType.Equal, _translate[FilterType.Equal]),
				new KeyValuePair<FilterType, string>(FilterType.NotEqual, _translate[FilterType.NotEqual]),
				new KeyValuePair<FilterType, string>(FilterType.LessThan, _translate[FilterType.LessThan]),
				new KeyValuePair<FilterType, string>(FilterType.GreaterThan, _translate[FilterType.GreaterThan]),
				new KeyValuePair<FilterType, string>(FilterType.Between, _translate[FilterType.Between]),
				new KeyValuePair<FilterType, string>(FilterType.NotBetween, _translate[FilterType.NotBetween])
			};

		private static List<KeyValuePair<FilterType, string>> _conditionString =
			new List<KeyValuePair<FilterType, string>>
			{
				new KeyValuePair<FilterType, string>(FilterType.Contains, _translate[FilterType.Contains]),
				new KeyValuePair<FilterType, string>(FilterType.NotContains, _translate[FilterType.NotContains]),
				new KeyValuePair<FilterType, string>(FilterType.Equal, _translate[FilterType.Equal]),
				new KeyValuePair<FilterType, string>(FilterType.NotEqual, _translate[FilterType.NotEqual]),
				new KeyValuePair<FilterType, string>(FilterType.StartsWith, _translate[FilterType.StartsWith]),
				new KeyValuePair<FilterType, string>(FilterType.EndsWith, _translate[FilterType.EndsWith]),
				new KeyValuePair<FilterType, string>(FilterType.Null, _translate[FilterType.Null]),
				new KeyValuePair<FilterType, string>(FilterType.NotNull, _translate[FilterType.NotNull])
			};

		private static List<KeyValuePair<FilterType, string>> _conditionDateOrTime =
			new List<KeyValuePair<FilterType, string>>
			{
				new KeyValuePair<FilterType, string>(FilterType.LessThan, _translate[FilterType.LessThan]),
				new KeyValuePair<FilterType, string>(FilterType.GreaterThan, _translate[FilterType.GreaterThan]),
				new KeyValuePair<FilterType, string>(FilterType.Between, _translate[FilterType.Between]),
				new KeyValuePair<FilterType, string>(FilterType.NotBetween, _translate[FilterType.NotBetween]),
				new KeyValuePair<FilterType, string>(FilterType.Equal, _translate[FilterType.Equal]),
				new KeyValuePair<FilterType, string>(FilterType.NotEqual, _translate[FilterType.NotEqual])
			};

		/// <summary>
		/// Conditions are chosen by the type's Name, not by the Type itself, so any type whose Name
		/// is absent from the cases, Boolean included, gets an empty list.
		/// </summary>
		public XDGridColumnFilter(Type dataType, string format)
		{
			_dataType = dataType;
			if(_dataType != null)
			{
				switch(_dataType.Name)
				{
					case "int": case "Int16": case "Int32": case "Int64":
					case "float": case "Float": case "decimal": case "Decimal":
					case "long": case "Long": case "Double": case "Single":
						_filterConditions = _conditionNumeric; break;
					case "string": case "String":
						_filterConditions = _conditionString; break; ;
					case "date": case "Date": case "DateTime":
						_filterConditions = _conditionDateOrTime;
						// Format letters are checked ignoring case: "dd.MM.yyyy" gives a date-only
						// filter, "HH:mm" a time-only one, and "dd.MM.yyyy HH:mm" or an empty
						// format keeps the default that compares full date and time.
						bool isDate = !string.IsNullOrEmpty(format) && (format.Contains("d", StringComparison.InvariantCultureIgnoreCase) || format.Contains("y", StringComparison.InvariantCultureIgnoreCase));
						bool isTime = !string.IsNullOrEmpty(format) && (format.Contains("h", StringComparison.InvariantCultureIgnoreCase) || format.Contains("s", StringComparison.InvariantCultureIgnoreCase));
						if(isDate && !isTime)
						{ _dateTimeFilter = DateTimeFilter.Date; break; }
						if(!isDate && isTime)
						{ _dateTimeFilter = DateTimeFilter.Time; break; }
						break;
					default:
						_filterConditions = new List<KeyValuePair<FilterType, string>>(); break;
				}
			}
			else
			{ _filterConditions = new List<KeyValuePair<FilterType, string>>(); }
		}


		public HBox Header
		{
			get { return _header; }
			set { _header = value; }
		}

		public Type DataType
		{ get { return _dataType; } }

		public bool IsActive
		{ get { return _isActive; } }

		public List<KeyValuePair<FilterType, string>> FilterConditions
		{ get { return _filterConditions; } }

		public FilterType FilterCondition
		{ get { return _filterCondition; } }

		public object Filter1
		{ get { return _filter1; } }
		public object Filter2
		{ get { return _filter2; } }

		public Image FilterImage
		{ get { return _filterImage; } }

		/// <summary>
		/// Builds one combo row per condition, carrying the translated label and the enum key, and
		/// preselects the current condition; when that condition is not in the list, such as None,
		/// the first row stays selected.
		/// </summary>
		public ComboBoxXD GetFilterConditionWidget()
		{
			int active = 0;
			List<Node> cbNodes = new List<Node>();
			for(int i = 0; i < _filterConditions.Count; i++)
			{
				cbNodes.Add(new Node(i, -1, new object[] { _filterConditions[i].Value, _filterConditions[i].Key }));
				if(_filterCondition == _filterConditions[i].Key)
				{ active = i; }
			}
			return new ComboBoxXD(cbNodes) { HasEntry = false, Active = active };
		}

		/// <summary>
		/// Picks the editor by the type's Name; a DateTime column gets a calendar, an hour picker
		/// or a date-and-time picker according to the mode found in the constructor, and any
		/// unlisted type falls back to a text entry.
		/// </summary>
		public Gtk.Widget GetFilterFieldWidget()
		{
			Gtk.Widget retWidget;
			switch(_dataType.Name)
			{
				case "int": case "Int16": case "Int32": case "Int64":
					retWidget = new EntryXD{ Format = EntryXD.FormatType.Integer }; break;
				case "float": case "Float": case "decimal": case "Decimal":
				case "long": case "Long": case "Double": case "Single":
					retWidget = new EntryXD{ Format = EntryXD.FormatType.Decimal }; break;
				case "Date":
					retWidget = new XDctrDateCalendarWT(); break;
				case "DateTime":
					switch(_dateTimeFilter)
					{
						case DateTimeFilter.Date:
							retWidget = new XDctrDateCalendarWT(); break;
						case DateTimeFilter.Time:
							retWidget = new HourPickerXD(); break;
						case DateTimeFilter.DateTime:
						default:
							retWidget = new XDctrDateAndTimePickerWT(); break;
					}
					break;
				case "string": case "String":
				default:
					retWidget = new EntryXD{ Format = EntryXD.FormatType.Text }; break;
			}
			return retWidget;
		}

		/// <summary>
		/// Asks the condition and its values (two for Between and NotBetween) in a small window over parent, and
		/// hands them to apply on OK; "Clear" hands None (no filter). Boolean columns ask yes or no.
		/// </summary>
		public void ShowFilterDialog(Gtk.Window parent, Action<FilterType, object, object> apply)
		{
			var dialog = new Gtk.Dialog { TransientFor = parent, Modal = true, Decorated = false, WindowPosition = Gtk.WindowPosition.Mouse };
			var box = new Gtk.VBox(false, 5) { BorderWidth = 8 };
			Gtk.Widget condition;
			Gtk.Widget field1 = null, field2 = null;
			if (_dataType == typeof(bool))
			{
				// Checked unless the stored operand is the boolean false, so a fresh filter starts
				// on yes.
				condition = new CheckButton { Active = !(_filter1 is bool) || (bool)_filter1 };
				box.PackStart(condition, false, false, 0);
			}
			else
			{
				condition = GetFilterConditionWidget();
				field1 = GetFilterFieldWidget();
				// Both operand editors are always built; the second one is shown only for range
				// conditions.
				field2 = GetFilterFieldWidget();
				box.PackStart(condition, false, false, 0);
				box.PackStart(field1, false, false, 0);
				box.PackStart(field2, false, false, 0);
				// ShowAll makes the second field visible, so the Shown handler hides it again when
				// the preselected condition is not a range.
				Action showSecond = () => field2.Visible = IsRange(SelectedCondition((ComboBoxXD)condition));
				((ComboBoxXD)condition).Changed += (sender, e) => showSecond();
				dialog.Shown += (sender, e) => showSecond();
			}
			dialog.VBox.PackStart(box, true, true, 0);
			dialog.AddButton(Stock.Clear, ResponseType.Reject);
			dialog.AddButton(Stock.Ok, ResponseType.Ok);
			dialog.AddButton(Stock.Cancel, ResponseType.Cancel);
			dialog.ShowAll();
			// Run blocks until a button is pressed; Cancel or closing the window calls apply with
			// nothing. The dialog never changes this filter itself and only passes the choice to
			// apply.
			var response = (ResponseType)dialog.Run();
			if (response == ResponseType.Ok)
			{
				if (condition is CheckButton check)
					apply(FilterType.Bool, check.Active, null);
				else
				{
					FilterType type = SelectedCondition((ComboBoxXD)condition);
					// The second value is read only for range conditions, so anything typed into
					// the hidden field is dropped.
					apply(type, FieldValue(field1), IsRange(type) ? FieldValue(field2) : null);
				}
			}
			else if (response == ResponseType.Reject)
				apply(FilterType.None, null, null);
			dialog.Destroy();
		}

		/// <summary>
		/// A negative Active, meaning no selection, or an out-of-range row gives None.
		/// </summary>
		private FilterType SelectedCondition(ComboBoxXD combo)
		{
			return combo.Active >= 0 && combo.Active < _filterConditions.Count ? _filterConditions[combo.Active].Key : FilterType.None;
		}

		private static bool IsRange(FilterType type)
		{
			return type == FilterType.Between || type == FilterType.NotBetween;
		}

		/// <summary>
		/// Reads the value from whichever editor GetFilterFieldWidget built; cases are tried in
		/// order, so a widget implementing IEditorWidgetXD is read through EditValue first, and an
		/// unknown widget yields null.
		/// </summary>
		private static object FieldValue(Gtk.Widget field)
		{
			switch (field)
			{
				case IEditorWidgetXD editor:
					return editor.EditValue;
				case HourPickerXD hour:
					return hour.Value;
				case XDctrDateAndTimePickerWT dateTime:
					return dateTime.Value;
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns whether the filter is now active; any rejected input clears the condition and
		/// both operands, so a failed call also drops a filter that was set earlier.
		/// </summary>
		public bool SetFilterValues(FilterType filterCondition, object filter1, object filter2)
		{
			switch(filterCondition)
			{
				case FilterType.Contains: case FilterType.NotContains:
				case FilterType.Equal: case FilterType.NotEqual:
				case FilterType.StartsWith: case FilterType.EndsWith:
				case FilterType.GreaterThan: case FilterType.LessThan:
					// For string columns an empty text counts as missing, so Contains with ""
					// turns the filter off instead of matching every value.
					if(filter1 != null && (!_dataType.Equals(typeof(string)) || !string.IsNullOrEmpty(filter1.ToString())))
					{ _isActive = true; _filter1 = filter1; _filter2 = null; }
					else
					{ _isActive = false; }
					break;
				case FilterType.Between: case FilterType.NotBetween:
					if(filter1 != null && filter2 != null)
					{
						if(_dataType.Equals(typeof(string)))
						{ _isActive = !string.IsNullOrEmpty(filter1.ToString()) && !string.IsNullOrEmpty(filter2.ToString()); }
						else
						{ _isActive = true; }
						if(_isActive)
						{
							// Orders the bounds so that _filter1 is the lower one: Between(10, 5)
							// compares 5 against 10, gets -1 and stores 5 and 10; equal bounds are
							// swapped with no effect.
							if(Compare(filter2, filter1) > 0)
							{ _filter1 = filter1; _filter2 = filter2; }
							else
							{ _filter1 = filter2; _filter2 = filter1; }
						}
					}
					else { _isActive = false; }
					break;
				case FilterType.Null: case FilterType.NotNull:
					// Null and NotNull need no operand and are always accepted.
					_isActive = true; _filter1 = null; _filter2 = null;
					break;
				case FilterType.Bool:
					if(filter1 != null && filter1 is bool)
					{ _isActive = true; _filter1 = filter1; }
					else
					{ _isActive = false; }
					_filter2 = null;
					break;
				case FilterType.None:
				default:
					_isActive = false; break;
			}

			// The header image follows the state, showing the "unfilter" pixbuf while active and
			// the "filter" pixbuf otherwise; the Pixbuf checks avoid reassigning an unchanged
			// image.
			if(_isActive)
			{
				_filterCondition = filterCondition;
                if(_filterImage != null && _filterImage.Pixbuf != _unfilterIcon)
                {
					_filterImage.Pixbuf = _unfilterIcon;
				}
				return true;
			}
			else
			{
                _filterCondition = FilterType.None;
                _filter1 = null;
				_filter2 = null;
				if(_filterImage != null && _filterImage.Pixbuf != _filterIcon)
				{
					_filterImage.Pixbuf = _filterIcon;
				}
				return false;
			}
		}

		/// <summary>
		/// Text conditions compare the ToString forms ignoring case, while Equal, ordering and
		/// range conditions go through Compare with the column's type rules.
		/// </summary>
		public bool Evaluate(object value)
		{
			if(_isActive)
			{
				switch(_filterCondition)
				{
					case FilterType.None:
						return true;
					case FilterType.Contains:
						// A null cell fails Contains, StartsWith and EndsWith but passes
						// NotContains.
						if(value == null) { return false; }
						return value.ToString().IndexOf(_filter1.ToString(), StringComparison.InvariantCultureIgnoreCase) >= 0;
					case FilterType.NotContains:
						if(value == null) { return true; }
						return value.ToString().IndexOf(_filter1.ToString(), StringComparison.InvariantCultureIgnoreCase) < 0;
					case FilterType.Equal:
						return Compare(value, _filter1) == 0;
					case FilterType.NotEqual:
						return Compare(value, _filter1) != 0;
					case FilterType.StartsWith:
						if(value == null) { return false; }
						return value.ToString().StartsWith(_filter1.ToString(), StringComparison.InvariantCultureIgnoreCase);
					case FilterType.EndsWith:
						if(value == null) { return false; }
						return value.ToString().EndsWith(_filter1.ToString(), StringComparison.InvariantCultureIgnoreCase);
					case FilterType.GreaterThan:
						return Compare(value, _filter1) == 1;
					case FilterType.LessThan:
						return Compare(value, _filter1) == -1;
					// Between includes both ends: with bounds 3 and 7, the values 3, 5 and 7 pass.
					// NotBetween is its exact complement and passes only values below 3 or above
					// 7.
					case FilterType.Between:
						int compare1 = Compare(value, _filter1);
						int compare2 = Compare(value, _filter2);
						return (compare1 == 0 || compare1 == 1) && (compare2 == -1 || compare2 == 0);
					case FilterType.NotBetween:
						int compare3 = Compare(value, _filter1);
						int compare4 = Compare(value, _filter2);
						return compare3 == -1 || compare4 == 1;
					case FilterType.Null:
						return value == null;
					case FilterType.NotNull:
						return value != null;
					case FilterType.Bool:
						// A yes filter passes any non-null value except false and empty strings; a
						// no filter passes only null, false and empty strings. Other types, such
						// as numbers, always count as yes.
						if((bool)_filter1)
						{ return value != null && (!(value is bool || value is string) || (value is bool && (bool)value) || (value is string && !string.IsNullOrEmpty(value.ToString()))); }
						else
						{ return value == null || ((value is bool && !(bool)value) || (value is string && string.IsNullOrEmpty(value.ToString()))); }
					default:
						return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Orders two values by the column's type; for numeric and text columns a null becomes an
		/// empty string before comparing.
		/// </summary>
		private int Compare(object objA, object objB)
		{
			string strA = string.Empty;
			string strB = string.Empty;
			if(objA != null) { strA = objA.ToString(); }
			if(objB != null) { strB = objB.ToString(); }

			switch(_dataType.Name)
			{
				case "int": case "Int16": case "Int32": case "Int64":
				case "float": case "Float": case "decimal": case "Decimal":
				case "long": case "Long": case "Double": case "Single":
					double fA, fB;

					// Both sides are parsed from their text through StringUtils.TryGetDouble, so
					// every integer and decimal type compares as double.
					StringUtils.TryGetDouble(strA, out fA);
					StringUtils.TryGetDouble(strB, out fB);

					if(fA > fB)
						return 1;

					if(fA < fB)
						return -1;

					return 0;

				case "date": case "Date":
				{
					// For Date values, a null on either side or a failed conversion counts as
					// equal.
					if(objA == null || objB == null)
					{ return 0; }
					try
					{
						Date dtA = (Date)Convert.ChangeType(objA, typeof(Date));
						Date dtB = (Date)Convert.ChangeType(objB, typeof(Date));
						return (dtA > dtB) ? 1 : (dtA < dtB) ? -1 : 0;
					}
					catch
					{ return 0; }
				}

				case "datetime": case "DateTime":
				{
					// For DateTime a null sorts below any value, so LessThan passes null cells and
					// GreaterThan fails them; a failed conversion counts as equal.
					if(objA == null)
					{ return -1; }
					if(objB == null)
					{ return 1; }
					try
					{
						DateTime dtA, dtB;
						switch(_dateTimeFilter)
						{
							case DateTimeFilter.Date:
							{
								dtA = (DateTime)Convert.ChangeType(objA, typeof(DateTime));
								// Date mode drops the time part, so two moments on the same day
								// compare equal.
								DateTime tempA = new DateTime(dtA.Year, dtA.Month, dtA.Day);

								dtB = (DateTime)Convert.ChangeType(objB, typeof(DateTime));
								DateTime tempB = new DateTime(dtB.Year, dtB.Month, dtB.Day);

								return (tempA > tempB) ? 1 : (tempA < tempB) ? -1 : 0;
							}
							case DateTimeFilter.Time:
							{
								dtA = (DateTime)Convert.ChangeType(objA, typeof(DateTime));
								// Time mode moves both values to the same day and keeps hours,
								// minutes and seconds, so 09:30 on any day sorts below 14:00 on
								// any other.
								DateTime tempA = new DateTime(1, 1, 1, dtA.Hour, dtA.Minute, dtA.Second);

								dtB = (DateTime)Convert.ChangeType(objB, typeof(DateTime));
								DateTime tempB = new DateTime(1, 1, 1, dtB.Hour, dtB.Minute, dtB.Second);

								return (tempA > tempB) ? 1 : (tempA < tempB) ? -1 : 0;
							}
							case DateTimeFilter.DateTime:
							default:
								dtA = (DateTime)Convert.ChangeType(objA, typeof(DateTime));
								dtB = (DateTime)Convert.ChangeType(objB, typeof(DateTime));
								return (dtA > dtB) ? 1 : (dtA < dtB) ? -1 : 0;
						}
					}
					catch
					{ return 0; }
				}

				case "string": case "String":
				default:
					// Text and every other type compare their ToString forms, ignoring case in the
					// invariant culture.
					return string.Compare(strA, strB, StringComparison.InvariantCultureIgnoreCase);
			}
		}
	}
}
