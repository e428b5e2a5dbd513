/*
 * Builds the Gtk input widget for a report parameter, as extension methods on ReportParameter.
 * GetControl picks a builder from the parameter's ViewType, and for ViewType None, or any other
 * value, from the lowercased short name of its ParameterType. The builders put the parameter's
 * current value into a new control and hook the control's change event to write edits back,
 * through SetParameterValue or, for multi-selection, the Values property set by reflection.
 * List-backed builders read ValueStore by reflection and run the parameter's SelectedChanged
 * command once after building and again after each change. The static IsDynamicReport flag is read
 * while a datetime control is built, so it must be set before GetControl is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using Gtk;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using System.ComponentModel;
using System.Reflection;
using Widget = Gtk.Widget;

namespace XRest
{
    /// <summary>
    /// Static class, so its methods can be called as extension methods on any ReportParameter, as
    /// the parameters view does with param.GetControl(this).
    /// </summary>
    public static class SyvoVanParameter
    {
        /// <summary>
        /// Backing store for IsDynamicReport. Being static, one value is shared by every call in
        /// the process rather than held per parameter or per form.
        /// </summary>
        private static Boolean _isDynamicReport { get; set; }
        #region  Metodos que recuperar os widgets das  os controles por tipo de parametro.
        /// <summary>
        /// Parameter.GetControl 
        /// Obtém um controle Gtk+ para entrada de informação de um determinado parâmetro, de acordo com sua propriedade ViewType e ParamType.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <param name="parent">Recebe a janela pai</param>
        /// <param name="width">Recebe a largura do controle</param>
        /// <param name="height">Recebe a altura do controle</param>
        /// <returns>Retorna o controle de acordo com o tipo de parametro</returns>
        public static Widget GetControl(this RalnoRa.GC.Reports.Model.ReportParameter param, Window parent, int width, int height)
        {
            // The sizes are applied only when a control was built. A null result is passed back
            // unchanged, so callers must handle null from both overloads.
            Widget newControl = GetControl(param, parent);
            if (newControl != null)
            {
                newControl.WidthRequest = width;
                newControl.HeightRequest = height;
            }
            return newControl;
        }

        /// <summary>
        /// Parameter.GetControl 
        /// Obtém um controle Gtk+ para entrada de informação de um determinado parâmetro, de acordo com sua propriedade ViewType e ParamType.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <param name="parent">Recebe a janela pai</param>
        /// <returns>Retorna o controle de acordo com o tipo de parametro</returns>
        public static Widget GetControl(this RalnoRa.GC.Reports.Model.ReportParameter param, Window parent)
        {
            Widget newControl;
            // ViewType is checked first. The parameter's type name only decides the control when
            // ViewType is None or a value not listed here.
            switch (param.ViewType)
            {
                case RalnoRa.GC.Reports.Model.ReportParameter.ParameterViewType.ComboBox:
                    if (param.AllowMultipleSelection)
                    {
                        newControl = param.GetComboBoxMultiSelectionControl();
                    }
                    else
                    {
                        newControl = param.GetComboBoxControl();
                    }
                    break;
                case RalnoRa.GC.Reports.Model.ReportParameter.ParameterViewType.ListBox:
                    newControl = param.GetListBoxControl();
                    break;
                case RalnoRa.GC.Reports.Model.ReportParameter.ParameterViewType.Lookup:
                    newControl = param.GetLookupControl(parent);
                    break;
                case RalnoRa.GC.Reports.Model.ReportParameter.ParameterViewType.Dynamic:
                    newControl = param.GetDynamicControl();
                    break;
                case RalnoRa.GC.Reports.Model.ReportParameter.ParameterViewType.Query:
                    newControl = param.GetQueryControl();
                    break;
                case RalnoRa.GC.Reports.Model.ReportParameter.ParameterViewType.None:
                default:
                    // Name is the short type name without namespace, lowercased, so System.Int32
                    // gives "int32". A nullable type such as int? has the name "Nullable`1", so it
                    // matches no case and goes to the default branch.
                    switch (param.ParameterType.Name.ToLower())
                    {
                        case "boolean":
                            newControl = param.GetBooleanControl();
                            break;
                        case "int":
                        case "int32":
                        case "int64":
                            // All three integer names get the same integer entry, and the negative
                            // sign is not accepted for any of them.
                            newControl = param.GetEntryControl(parent, EntryXD.FormatType.Integer, false);
                            
                            break;
                        case "decimal":
                            newControl = param.GetEntryControl(parent, EntryXD.FormatType.Decimal, false);
                            
                            break;
                        case "string":
                            newControl = param.GetEntryControl(parent, EntryXD.FormatType.Text, false);
                            
                            break;
                        // The date entry in this switch is only reached when the type name is
                        // "Date", which matches RalnoRa.Framework.Date and not System.DateTime.
                        case "date":
                            newControl = param.GetDateControl();
                            
                            break;
                        // System.DateTime lowercases to "datetime", so DateTime parameters get
                        // GetTimeControl, whose widget depends on IsDynamicReport.
                        case "datetime":
                            newControl = param.GetTimeControl();
                            break;
                        default:
                            // Any other type name, for example "double", ends here.
                            // GetDefaultControl returns null, and the parameters view skips a
                            // parameter whose control is null.
                            newControl = param.GetDefaultControl();
                            break;
                    }
                    break;
            }
            return newControl;
        }
        /// <summary>
        /// Obtém caixa de seleção CheckBoxXD para preenchimento de dados que necessitam de bobina de definição de valores.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <returns>Retorna um controle CheckBoxXD</returns>
        private static Widget GetBooleanControl(this RalnoRa.GC.Reports.Model.ReportParameter param)
        {
            // The box starts checked only when ParamValue equals true.ToString(), which is "True".
            // The string comparison is ordinal and case-sensitive, so a stored "true" shows as
            // unchecked.
            CheckBoxXD callOutBox = new CheckBoxXD() { Value = param.ParamValue.Equals(true.ToString()) };
            // Each toggle writes the new bool through SetParameterValue. Nothing is written at
            // build time, so the parameter keeps its stored value until the user clicks.
            callOutBox.ValueChanged += delegate { param.SetParameterValue(callOutBox.Value, true); };
            VBox vbox = new VBox(false, 0);
            // The expanding spacers above and below centre the checkbox vertically. The one after
            // it in the HBox keeps the box at the left edge instead of stretched across the row.
            vbox.PackStart(new Dummie(), true, true, 0);
            vbox.PackStart(callOutBox, false, false, 0);
            vbox.PackStart(new Dummie(), true, true, 0);

            HBox hbox = new HBox(false, 0);
            hbox.PackStart(vbox, false, false, 0);
            hbox.PackStart(new Dummie(), true, true, 0);
            return hbox;
        }

        /// <summary>
        /// Obtém entrada EntryXD de texto e suas derivações para preenchimento de dados do tipo texto, inteiro, decimais e data.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <param name="parent">Recebe a janela pai</param>
        /// <param name="formatType">Recebe o tipo de formatação</param>
        /// <param name="acceptNegativeSignal">Recebe se aceita sinal negativo (- digitado por teclado)</param>
        /// <returns> Retorna um controle EntryXD</returns>
        private static Widget GetEntryControl(
            this RalnoRa.GC.Reports.Model.ReportParameter param,
            Window parent,
            EntryXD.FormatType formatType,
            Boolean acceptNegativeSignal = false)
        {
            EntryXD entryBox = new EntryXD()
            {
                Text = param.ParamValue,
                Format = formatType,
                AcceptsNegativeSignal = acceptNegativeSignal,
                HasFrame = true
            };

            // SetEntryKeyboard exists only on CommonFormUI, so for any other parent window the
            // entry is built without that call.
            if (parent != null && parent is CommonFormUI)
            {
                ((CommonFormUI)parent).SetEntryKeyboard(entryBox);
            }

            // Every edit, keystroke by keystroke, is written to the parameter. There is no
            // separate commit step.
            entryBox.Changed += delegate { param.SetParameterValue(entryBox.Text, true); };

            // Writes the initial text back at once, so the parameter has passed through
            // SetParameterValue with the control's value even if the user never edits it.
            param.SetParameterValue(entryBox.Text, true);

            return entryBox;
        }

        /// <summary>
        /// Obtém entrada XDctrDateCalendarWT para preenchimento de dados do tipo DateTime.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <returns>Retorna um controle XDctrDateCalendarWT</returns>
        private static Widget GetDateControl(this RalnoRa.GC.Reports.Model.ReportParameter param)
        {
            DateTime value;
            object defaultVaule = param.GetParameterValue();
            // A DateTime value is used as is and a Framework Date is converted through
            // DateTimeValue. Null or any other type falls back to the current moment.
            if (defaultVaule != null && defaultVaule is DateTime)
            {
                value = (DateTime)defaultVaule;
            }
            else if (defaultVaule != null && defaultVaule is RalnoRa.Framework.Date)
            {
                value = ((RalnoRa.Framework.Date)defaultVaule).DateTimeValue;
            }
            else
            {
                value = DateTime.Now;
            }
            
            XDctrDateCalendarWT dateCalendar = new XDctrDateCalendarWT()
            {
                Value = value,
                WidthRequest = ViewUtils.scale(170)
            };
            dateCalendar.ValueChanged += delegate {
                param.SetParameterValue(dateCalendar.Value, true);
            };
            // Pushing the shown value back means an unset date parameter ends up holding the date
            // and time at which the form was built, not staying empty.
            param.SetParameterValue(dateCalendar.Value, true);

            return dateCalendar;
        }

        /// <summary>
        /// Obtém caixa de seleção HourPickerXD para preenchimento de dados do tipoD ateTime.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <returns>Retorna um controle HourPickerXD</returns>
        private static Widget GetTimeControl(this RalnoRa.GC.Reports.Model.ReportParameter param) {
            DateTime value;
            object defaultValue = param.GetParameterValue();
            // The same three-way fallback as in GetDateControl. The is test is already false for
            // null, so no separate null check is needed.
            if (defaultValue is DateTime)
            {
                value = (DateTime)defaultValue;
            }
            else if (defaultValue is RalnoRa.Framework.Date)
            {
                value = ((RalnoRa.Framework.Date)defaultValue).DateTimeValue;
            }
            else
            {
                value = DateTime.Now;
            }

            // The flag picks the widget: a date-and-time picker when set, otherwise an hour
            // picker. Both are the same width and both write their Value back on change and once
            // at build.
            if (IsDynamicReport)
            {
                XDctrDateAndTimePickerWT timePicker = new XDctrDateAndTimePickerWT()
                {
                    Value = value,
                    WidthRequest = ViewUtils.scale(170)
                };
                timePicker.ValueChanged += delegate {
                    param.SetParameterValue(timePicker.Value, true);
                };
                param.SetParameterValue(timePicker.Value, true);

                return timePicker;
            }
            else
            {
                HourPickerXD timePicker = new HourPickerXD()
                {
                    Value = value,
                    WidthRequest = ViewUtils.scale(170)
                };
                timePicker.ValueChanged += delegate {
                    param.SetParameterValue(timePicker.Value, true);
                };
                param.SetParameterValue(timePicker.Value, true);

                return timePicker;
            }
        }
        
        /// <summary>
        /// Obtém caixa de seleção ComboBoxXD baseado na parametrização fornecida pela propriedade ValueStore.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <returns>Retorna um controle ComboBoxXD</returns>
        private static Widget GetComboBoxControl(this RalnoRa.GC.Reports.Model.ReportParameter param)
        {
            var paramType = param.GetType();
            // The parameter's runtime type must be a constructed generic type, since
            // GetGenericTypeDefinition throws for a non-generic one. Only ReportParameterList<T>
            // passes here, and any other generic type gets null.
            if (paramType.GetGenericTypeDefinition() == typeof(RalnoRa.GC.Reports.Model.ReportParameterList<>))
            {
                //Verifica se a lista de classificadores de combo é nula
                PropertyInfo prop = paramType.GetProperty("ValueStore");
                if (prop != null)
                {
                    List<KeyValuePair<object, string>> values = prop.GetValue(param) as List<KeyValuePair<object, string>>;
                    // A missing, non-list or empty ValueStore produces no combo, and the method
                    // falls through to return null.
                    if (values != null && values.Count > 0)
                    {
                        int initialValueIndex = 0;
                        object initialValue = param.GetParameterValue();
                        List<Node> nodes = new List<Node>();
                        for (int i = 0; i < values.Count; i++)
                        {
                            // Each node carries the display text first and the key second. Its id
                            // is the list index, which lets combo.Active be used directly as an
                            // index into values.
                            nodes.Add(new Node(i, -1, new object[] { values[i].Value, values[i].Key }));
                            // The last key equal to the current value wins, and no match leaves
                            // index 0. For example, with keys 5, 7, 7 and value 7 the combo starts
                            // on index 2; with value 9 it starts on index 0.
                            if (values[i].Key.Equals(initialValue))
                                initialValueIndex = i;
                        }

                        ComboBoxXD combo = new ComboBoxXD(nodes)
                        {
                            Active = initialValueIndex,
                            HasEntry = false,
                        };
                        // The same CommandParameter is reused for the build-time call and for
                        // every change, and it names the command it is sent to.
                        CommandParameter commandParam = new CommandParameter("SelectedChanged");

                        combo.Changed += delegate {
                            // Writes the key, not the display text, of the newly active item, then
                            // lets the parameter's SelectedChanged command react if it allows it.
                            param.SetParameterValue(values[combo.Active].Key, true);
                            if (param.SelectedChanged.CanExecute(commandParam))
                                param.SelectedChanged.Execute(commandParam);
                        };

                        // The value read before building is written back as it was, even when no
                        // key matched and the combo shows index 0. The command then runs once so
                        // dependent parameters can react to the starting state.
                        param.SetParameterValue(initialValue, true);
                        if (param.SelectedChanged.CanExecute(commandParam))
                            param.SelectedChanged.Execute(commandParam);
                        return combo;

                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Obtém caixa de seleção ComboBoxMultiselectionXD baseado na parametrização fornecida pela propriedade ValueStore, a partir da iteração de um grupo de opções.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <returns>Retorna um controle ComboBoxMultiselectionXD</returns>
        private static Widget GetComboBoxMultiSelectionControl(this RalnoRa.GC.Reports.Model.ReportParameter param)
        {
            var paramType = param.GetType();
            if (paramType.GetGenericTypeDefinition() == typeof(RalnoRa.GC.Reports.Model.ReportParameterList<>))
            {
                //Verifica se a lista de classificadores de combo é nula
                PropertyInfo prop = paramType.GetProperty("ValueStore");
                // Values is read and written by reflection. It holds the selected keys, while
                // ValueStore holds the offered pairs.
                PropertyInfo propValues = paramType.GetProperty("Values");
                if (prop != null)
                {
                    List<KeyValuePair<object, string>> values = prop.GetValue(param) as List<KeyValuePair<object, string>>;
                    List<object> reportValues = propValues.GetValue(param) as List<object>;
                    if (values != null && values.Count > 0)
                    {
                        List<int> initialValueIndex = new List<int>();
                        List<Node> nodes = new List<Node>();
                        // No current selection is treated as an empty one, so no item starts
                        // checked.
                        if (reportValues == null)
                            reportValues = new List<object>();
                        for (int i = 0; i < values.Count; i++)
                        {
                            nodes.Add(new Node(i, -1, new object[] { values[i].Value, values[i].Key }));
                            // Contains compares with Equals, so a stored key only pre-selects an
                            // item when it equals the ValueStore key, for example the same boxed
                            // int.
                            if (reportValues.Contains(values[i].Key))
                                initialValueIndex.Add(i);
                        }

                        ComboBoxMultiselectionXD combo = new ComboBoxMultiselectionXD(nodes);
                        combo.SelectedIndexes=initialValueIndex;
                        CommandParameter commandParam = new CommandParameter("SelectedChanged");

                        combo.Changed += delegate (object a, EventArgs b) {
                            // Tag receives the combo's displayed text, so the text of the
                            // selection travels with the parameter next to the key list.
                            param.Tag = combo.Text;
                            // When every item is selected, all keys are stored in ValueStore order
                            // rather than read from SelectedIndexes.
                            if (combo.IsAllSelected)
                                propValues.SetValue(param, values.Select(x => x.Key).ToList());
                            else
                                propValues.SetValue(param, combo.SelectedIndexes.Where(x => x >= 0 && x < values.Count).Select (y=>values[y].Key).ToList());
                            if (param.SelectedChanged.CanExecute(commandParam))
                                param.SelectedChanged.Execute(commandParam);
                        };

                        // At build time only Tag and the command are refreshed. Values keeps its
                        // stored list until the first Changed event.
                        param.Tag = combo.Text;
                        if (param.SelectedChanged.CanExecute(commandParam))
                            param.SelectedChanged.Execute(commandParam);
                        return combo;

                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Obtém caixa de seleção ListItemSelectionBoxWT baseado na parametrização fornecida pela propriedade ValueStore.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <returns>Retorna um controle ListItemSelectionBoxWT</returns>
        private static Widget GetListBoxControl(this RalnoRa.GC.Reports.Model.ReportParameter param)
        {
            var paramType = param.GetType();
            if (paramType.GetGenericTypeDefinition() == typeof(RalnoRa.GC.Reports.Model.ReportParameterList<>))
            {
                //Verifica se a lista de classificadores de ListBox é nula
                PropertyInfo prop = paramType.GetProperty("ValueStore");
                if (prop != null)
                {
                    List<KeyValuePair<object, string>> values = prop.GetValue(param) as List<KeyValuePair<object, string>>;
                    if (values != null && values.Count > 0)
                    {
                        int initialValueIndex = 0;
                        object initialValue = param.GetParameterValue();
                        List<Node> nodes = new List<Node>();
                        for (int i = 0; i < values.Count; i++)
                        {
                            nodes.Add(new Node(i, -1, new object[] { values[i].Value, values[i].Key }));
                            // The starting index follows the same last-match rule as the combo
                            // box, with 0 when nothing matches.
                            if (values[i].Key.Equals(initialValue))
                                initialValueIndex = i;
                        }

                        // The list gets its own node list built from values. The nodes list above
                        // is used here only for its count, in the height rule below.
                        ListItemSelectionBoxWT listSelection = new ListItemSelectionBoxWT(values.Select(x => new Node(values.IndexOf(x), -1, new object[] { x.Value, x.Key })).ToList(), false)
                        {
                            SelectedIndex = initialValueIndex,
                            ShowVerticalScrollBar = false,
                        };
                        // The height fits at most two rows plus a fixed margin. Before scaling,
                        // two or more items give 2 × 25 + 50 = 100 and one item gives 25 + 50 =
                        // 75, and the scroll bar is hidden.
                        listSelection.HeightRequest = ((nodes.Count >= 2 ? 2 : 1) * ViewUtils.scale(25)) + ViewUtils.scale(50);
                        var commandParam = new CommandParameter("SelectedChanged");

                        listSelection.ValueChanged += delegate {
                            // SelectedIndex indexes values directly, because each node id is the
                            // position of its pair in values.
                            param.SetParameterValue(values[listSelection.SelectedIndex].Key, true);

                            if (param.SelectedChanged.CanExecute(commandParam))
                                param.SelectedChanged.Execute(commandParam);
                        };

                        param.SetParameterValue(initialValue, true);
                        if (param.SelectedChanged.CanExecute(commandParam))
                            param.SelectedChanged.Execute(commandParam);

                        return listSelection;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Obtém EntryXD e botão para pesquisa de parametros por código ou descrição, baseado na implementação do metodo FindEntity, implementado no ReportParameterEntity.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <param name="parent">Recebe a janela pai</param>
        /// <returns>Retorna um container com os controles</returns>
        private static Widget GetLookupControl(this RalnoRa.GC.Reports.Model.ReportParameter param, Window parent)
        {
            EntryXD.FormatType formatType;
            // Only "int" and "int32" get integer formatting here. An Int64 parameter, which gets
            // an integer entry in GetControl, gets a text entry in a lookup.
            switch (param.ParameterType.Name.ToLower())
            {
                case "int":
                case "int32":
                    formatType = EntryXD.FormatType.Integer;
                    break;
                case "decimal":
                    formatType = EntryXD.FormatType.Decimal;
                    break;
                default:
                    formatType = EntryXD.FormatType.Text;
                    break;
            }
            // FindEntity is looked up by its exact signature (object, bool, string). When the
            // parameter's type has no such method, find is null and the search button does
            // nothing.
            MethodInfo find = param.GetType().GetMethod("FindEntity", new Type[] { typeof(object), typeof(bool), typeof(string) });

            EntryXD entryBox = new EntryXD()
            {
                Text = param.ParamValue,
                Format = formatType,
                HasFrame = false,
                Xalign = 1f,
                HeightRequest = ViewUtils.scale(30),
            };

            if (parent != null && parent is CommonFormUI)
            {
                ((CommonFormUI)parent).SetEntryKeyboard(entryBox);
            }

            entryBox.Changed += delegate { param.SetParameterValue(entryBox.Text, true); };
            // When the parameter's selection changes, for example after a search, the entry is
            // refilled from ParamValue, so the typed text and the parameter stay in step in both
            // directions.
            param.SelectionChanged += delegate { entryBox.Text = param.ParamValue; };

            XDctrButtonWT buttonFind = new XDctrButtonWT(RalnoRa.Utils.ButtonType.PlusDrug, ViewUtils.scale(28), ViewUtils.scaleHeight(28));
            buttonFind.Clicked += delegate {
                if (find != null)
                    find.Invoke(param, new object[] { parent, true, entryBox.Text });
            };

            // The row width is ValueWidth plus 27 before scaling; for a ValueWidth of 100 it is
            // scale(127). The height matches the entry's 30.
            HBox hbox = new HBox(false, 0)
            { 
                WidthRequest = ViewUtils.scale((int)param.ValueWidth + 27),
                HeightRequest = ViewUtils.scale(30),
            };
            hbox.PackStart(entryBox, true, true, 0);
            hbox.PackStart(buttonFind, false, false, 0);

            return hbox;
        }

        private static Widget GetDynamicControl(this RalnoRa.GC.Reports.Model.ReportParameter param)
        {
            return null;
        }

        /// <summary>
        /// Obtém caixa de seleção ComboBoxXD baseado na parametrização fornecida pela propriedade ValueList.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <returns>Retorna um controle ComboBoxXD</returns>
        private static Widget GetQueryControl(this RalnoRa.GC.Reports.Model.ReportParameter param)
        {
            var paramType = param.GetType();
            // Only ReportParameterQuery<T> gets a combo. Its items are not known yet at build time
            // and are filled in when the parameter reports a ValueList change.
            if (paramType.GetGenericTypeDefinition() == typeof(RalnoRa.GC.Reports.Model.ReportParameterQuery<>))
            {
                //Verifica se a lista de classificadores de combo é nula
                PropertyInfo prop = paramType.GetProperty("ValueStore");
                if (prop != null)
                {
                    // This list is shared by both handlers below. The PropertyChanged handler
                    // refills it in place and Changed indexes into it, so it must stay the same
                    // list object.
                    List<KeyValuePair<object, string>> values = new List<KeyValuePair<object, string>>();
                    ComboBoxXD combo = new ComboBoxXD(new List<Node>())
                    {
                        HasEntry = false,
                    };
                    CommandParameter commandParam = new CommandParameter("SelectedChanged");

                    combo.Changed += delegate {
                        param.SetParameterValue(values[combo.Active].Key, true);
                        if (param.SelectedChanged.CanExecute(commandParam))
                            param.SelectedChanged.Execute(commandParam);
                    };
                    // On a "ValueList" change the items are rebuilt from ValueStore. A null or
                    // empty store leaves the combo with no items, and the starting index follows
                    // the last-match rule with 0 as fallback.
                    param.PropertyChanged += (object sender, PropertyChangedEventArgs e) => {
                        if (e != null && e.PropertyName == "ValueList")
                        {
                            values.Clear();
                            List<KeyValuePair<object, string>> valuesList = prop.GetValue(param) as List<KeyValuePair<object, string>>;
                            if (valuesList != null && valuesList.Count > 0)
                                values.AddRange(valuesList);

                            int initialValueIndex = 0;
                            object initialValue = param.GetParameterValue();
                            List<Node> nodes = new List<Node>();
                            for (int i = 0; i < values.Count; i++)
                            {
                                nodes.Add(new Node(i, -1, new object[] { values[i].Value, values[i].Key }));
                                if (values[i].Key.Equals(initialValue))
                                    initialValueIndex = i;
                            }
                            // The items are replaced before Active is set, so the index refers to
                            // the new list.
                            combo.ModifyList(nodes);
                            combo.Active = initialValueIndex;
                        }
                    };

                    // The PropertyChanged handler is attached before Refresh is invoked, so any
                    // ValueList change raised during Refresh already reaches this combo.
                    var refreshMethod = paramType.GetMethod("Refresh");
                    refreshMethod.Invoke(param, null);

                    return combo;
                }
            }

            return null;
        }

        /// <summary>
        /// Não há controle default para os parametros não implementados.
        /// </summary>
        /// <param name="param">Recebe o parametro</param>
        /// <returns>Retorna nulo</returns>
        private static Widget GetDefaultControl(this RalnoRa.GC.Reports.Model.ReportParameter param)
        {
            return null;
        }
        #endregion

        #region  Membros static que permitem ações customizadas

        /// <summary>
        /// Process-wide switch read by GetTimeControl at build time. Changing it afterwards does
        /// not alter controls that were already built.
        /// </summary>
        public static Boolean IsDynamicReport
        {
            get { return SyvoVanParameter._isDynamicReport; }
            set {
                SyvoVanParameter._isDynamicReport = value;
            }
        }
        #endregion
    }

}
