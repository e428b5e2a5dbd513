/*
 * Builds a DevExpress layout form at run time from a keyed dictionary of request items, picks an
 * editor for each item by value type and template, tracks edited values, and writes them back on
 * validation. RenderRequestItem walks the items through GetUIElement and GetLayoutItem. Each
 * editor is named after its key, so OnValueChanged and ButtonControlClick can store edits in
 * _valuesDictionary under that key. Grouped items get generated keys of the form
 * "group{n}_item{i}". GetUIElement, GetValues and SetValues each rebuild these keys with a counter
 * that starts at 0 and rises at the same points, so the keys line up. RequestItemValidation must
 * run after rendering: it validates the editors, copies stored values into the items and runs any
 * global validator.
 */
namespace RalnoRa.GC.Views
{
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.Validation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpf.LayoutControl;
    using RalnoRa.Utils;
    using RalnoRa.GC.Core.Utils;
    using System.Windows.Data;
    using RalnoRa.Entities;
    using System.Windows.Input;

    public partial class DataRequestItemPanel : UserControl
    {
        /// <summary>
        /// Gate for the required-field Validate handlers. ViewValidation sets it to true so they
        /// enforce their rules, and OnValueChanged sets it back to false so typing shows no errors
        /// until the next full validation.
        /// </summary>
        private bool _validate;
        /// <summary>
        /// Current value per item key, including generated group keys. It is filled at render time,
        /// updated by editors and the folder dialog, and read by GetValues and SetValues.
        /// </summary>
        private readonly Dictionary<string, object> _valuesDictionary;
        /// <summary>
        /// Top-level items given to RenderRequestItem; callbacks walk it again to rebuild group
        /// keys.
        /// </summary>
        private Dictionary<string, BaseRequestItem> _data;
        /// <summary>
        /// Maps each rendered DataRequestItem to its editor, so refresh and resync requests raised
        /// by the item can reach the control.
        /// </summary>
        private Dictionary<DataRequestItem, FrameworkElement> _itemToUI;
        /// <summary>
        /// Whole-form check taken from a RequestItemValidator entry; when several are present, the
        /// last one enumerated wins.
        /// </summary>
        private Func<BaseRequestItem[], bool> _globalValidate;

        public DataRequestItemPanel()
        {
            // Creates MainGroup, the root layout group that rendered items are added to.
            this.InitializeComponent();

            this._valuesDictionary = new Dictionary<string, object>();
        }

        /// <summary>
        /// Builds the UI for data and appends it to MainGroup. This must run before the value and
        /// validation methods, which rely on _data and _itemToUI being set.
        /// </summary>
        public void RenderRequestItem(Dictionary<string, BaseRequestItem> data)
        {
            this._data = data;

            // A fresh map on every render, so refresh and resync reach only controls from the
            // latest render.
            this._itemToUI = new Dictionary<DataRequestItem, FrameworkElement>();

            // Counter for generated group keys. It starts at 0 here, as in GetValues and
            // SetValues, so all three produce the same keys for the same tree.
            var groupId = 0;

            foreach (var item in this.GetUIElement(data, ref groupId))
            {
                this.MainGroup.Children.Add(item);
            }
        }

        /// <summary>
        /// Recursively turns entries into layout elements. Validators are consumed, and groups
        /// become LayoutGroups whose children are built from generated keys. Everything else goes
        /// through GetLayoutItem, and entries that produce no control are dropped.
        /// </summary>
        private List<UIElement> GetUIElement(Dictionary<string, BaseRequestItem> data, ref int groupId)
        {
            var result = new List<UIElement>();

            foreach (var item in data)
            {
                if (item.Value is RequestItemValidator validator)
                {
                    this._globalValidate = validator.Validate;

                    continue;
                }

                // Groups are matched by MainType rather than by a type test.
                if (item.Value.MainType == typeof(RequestItemGroup))
                {
                    var requestItemGroup = (RequestItemGroup)item.Value;

                    var result1 = new LayoutGroup
                    {
                        Header = requestItemGroup.Caption,
                        View = LayoutGroupView.GroupBox,
                        ItemLabelsAlignment = LayoutItemLabelsAlignment.Local,
                        Orientation = requestItemGroup.Orientation == ItemGroupOrientation.Vertical ? System.Windows.Controls.Orientation.Vertical : System.Windows.Controls.Orientation.Horizontal
                    };

                    // Keys come from the group counter and the child's index; for example, the
                    // second child of the first group met is "group0_item1".
                    var dic = new Dictionary<string, BaseRequestItem>();
                    for (int i = 0; i < requestItemGroup.Content.Count; i++)
                    {
                        dic.Add("group" + groupId + "_item" + i, requestItemGroup.Content[i]);
                    }

                    // The counter advances before recursing, so a group nested in group 0 becomes
                    // group 1 and the next sibling group becomes group 2. GetValues and SetValues
                    // advance it at the same points.
                    groupId++;

                    FrameworkElementFactory activator = null;
                    // With activation on, the header is a CheckEdit bound two-way to
                    // IsGroupActive, and each child's IsEnabled below follows that flag one-way.
                    if (requestItemGroup.AllowGroupActivation)
                    {
                        activator = new FrameworkElementFactory(typeof(CheckEdit));
                        activator.SetValue(CheckEdit.ContentProperty, requestItemGroup.Caption);
                        activator.SetBinding(CheckEdit.IsCheckedProperty, new Binding(nameof(requestItemGroup.IsGroupActive)) { Source = requestItemGroup, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                        result1.HeaderTemplate = new DataTemplate { VisualTree = activator };
                    }
                    else if (string.IsNullOrWhiteSpace(requestItemGroup.Caption) && !requestItemGroup.AllowGroupActivation)
                    {
                        result1.View = LayoutGroupView.Group;
                    }

                    result.Add(result1);

                    // groupId is passed by ref so that numbering continues across nested and
                    // sibling groups.
                    var generatedUI = this.GetUIElement(dic, ref groupId);

                    for (int index = 0; index < generatedUI.Count; index++)
                    {
                        result1.Children.Add(generatedUI[index]);
                        if (activator != null)
                        {
                            ((FrameworkElement)generatedUI[index]).SetBinding(IsEnabledProperty, new Binding(nameof(requestItemGroup.IsGroupActive)) { Source = requestItemGroup, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                        }
                    }

                    continue;
                }

                var itemResult = this.GetLayoutItem(item.Key, item.Value);

                // Only items with a ValueType get an initial entry. GetValues later reads every
                // DataRequestItem by key and throws KeyNotFoundException for one with no entry,
                // unless an edit has added it since.
                if (item.Value is DataRequestItem { ValueType: { } })
                {
                    // Convert.ChangeType needs the value to be convertible to ValueType. A null
                    // Value for a value type such as int throws InvalidCastException, while null
                    // for string stays null. Add throws ArgumentException if the key is already
                    // stored.
                    this._valuesDictionary.Add(item.Key, Convert.ChangeType((item.Value as DataRequestItem)?.Value, (item.Value as DataRequestItem).ValueType));
                }

                if (itemResult != null)
                {
                    result.Add(itemResult);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one labelled LayoutItem for a single item, choosing the editor by ValueType and
        /// Template, and wires it to the item and to _valuesDictionary. It returns null when no
        /// editor applies, for example for an Action item without a button template, or for an item
        /// whose MainType is neither DataRequestItem nor a direct subclass of it.
        /// </summary>
        private LayoutItem GetLayoutItem(string key, BaseRequestItem baseItem)
        {
            Control currentItem = null;
            FrameworkElement contentControl = null;
            DataRequestItem tmpItem = null;

            // CaptionPosition is converted through its integer value, so its numbering must match
            // that of LayoutItemLabelPosition.
            var result = new LayoutItem
            {
                VerticalAlignment = VerticalAlignment.Top,
                LabelPosition = (LayoutItemLabelPosition)Convert.ToInt32(baseItem.CaptionPosition),
                Label = baseItem.Caption,
                ToolTip = baseItem.Tooltip
            };

            // Options items are tested before the DataRequestItem branch, so they always get a
            // combo box.
            if (baseItem is RequestItemOptions tmpOptionsItem)
            {
                tmpItem = this.GetRequestOptionsItem(baseItem, ref currentItem, tmpOptionsItem);
            }
            else if (baseItem.MainType == typeof(DataRequestItem) || baseItem.MainType.BaseType == typeof(DataRequestItem))
            {
                tmpItem = (DataRequestItem)baseItem;

                // Lets the item ask the panel to push its Value into the editor, or to pull the
                // editor's value into EditValue.
                tmpItem.OnRefreshValueRequest += this.OnDataRequestItemRefreshValueRequest;
                tmpItem.OnResyncValueRequest += this.OnDataRequestItemResyncValueRequest;

                if (tmpItem.ValueType == typeof(DateTime))
                {
                    currentItem = new DateEdit();
                }
                else if (tmpItem.ValueType == typeof(int))
                {
                    // A whole-number spinner, so edited values stay int.
                    currentItem = new SpinEdit { EditValueType = typeof(int), IsFloatValue = false };
                }
                else if (tmpItem.ValueType == typeof(decimal) || tmpItem.ValueType == typeof(double))
                {
                    currentItem = this.GetDecimalTextEditControl(tmpItem);
                }
                else if (tmpItem.ValueType == typeof(bool))
                {
                    currentItem = new CheckEdit();
                    // Check boxes keep the label on the left whatever CaptionPosition says.
                    result.LabelPosition = LayoutItemLabelPosition.Left;
                }
                else if (tmpItem.ValueType == typeof(string))
                {
                    // Full-width custom UI is a plain Button that shows the value; the shared tail
                    // below wires its click to the folder browser.
                    if (tmpItem.Template == ItemTemplate.CustomUIFullWidth)
                    {
                        currentItem = new Button { HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Top };
                        if (tmpItem.ItemSize != DataRequestItemHeight.SingleRow)
                        {
                            currentItem.Width = 300;
                        }
                    }
                    else if (tmpItem.Template == ItemTemplate.OpenFile)
                    {
                        // The drop-down glyph opens a file dialog through OnSearchFileCommand,
                        // which receives both the editor and the item so it can update each.
                        currentItem = new ButtonEdit { HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Top };
                        if (tmpItem.ItemSize != DataRequestItemHeight.SingleRow)
                        {
                            (currentItem as ButtonEdit).AcceptsReturn = true;
                            currentItem.Width = 300;
                        }
                        (currentItem as ButtonEdit).Buttons.Add(new ButtonInfo
                        {
                            GlyphKind = GlyphKind.DropDown,
                            CommandParameter = new Tuple<ButtonEdit, DataRequestItem>(currentItem as ButtonEdit, tmpItem),
                            Command = new RalnoRa.GC.Utils.NotifyMessage.DelegateCommand(OnSearchFileCommand, null)
                        });
                        (currentItem as ButtonEdit).AllowDefaultButton = false;
                        (currentItem as ButtonEdit).DefaultButtonClick += (a, b) =>
                        {
                        };
                    }
                    else if (tmpItem.Template == ItemTemplate.SaveFile)
                    {
                        currentItem = new ButtonEdit { HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Top };
                        if (tmpItem.ItemSize != DataRequestItemHeight.SingleRow)
                        {
                            (currentItem as ButtonEdit).AcceptsReturn = true;
                            currentItem.Width = 300;
                        }
                        (currentItem as ButtonEdit).Buttons.Add(new ButtonInfo
                        {
                            GlyphKind = GlyphKind.DropDown,
                            CommandParameter = new Tuple<ButtonEdit, DataRequestItem>(currentItem as ButtonEdit, tmpItem),
                            Command = new RalnoRa.GC.Utils.NotifyMessage.DelegateCommand(OnFileSaveCommand, null)
                        });
                        (currentItem as ButtonEdit).AllowDefaultButton = false;
                        (currentItem as ButtonEdit).DefaultButtonClick += (a, b) =>
                        {
                        };
                    }
                    else if (tmpItem.Template == ItemTemplate.OptionActionButton)
                    {
                        // OptionActionButton: the default button runs the item's Action with the
                        // current form values.
                        currentItem = new ButtonEdit { HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Top };
                        if (tmpItem.ItemSize != DataRequestItemHeight.SingleRow)
                        {
                            (currentItem as ButtonEdit).AcceptsReturn = true;
                            currentItem.Width = 300;
                        }

                        (currentItem as ButtonEdit).AllowDefaultButton = true;
                        (currentItem as ButtonEdit).DefaultButtonClick += (a, b) =>
                        {
                            (currentItem as ButtonEdit).DoValidate();

                            // Values are gathered from _valuesDictionary with a counter starting
                            // at 0, so group keys match those built at render time.
                            var groupId = 0;
                            var values = this.GetValues(this._data, ref groupId);

                            // Value is set from the editor before Action runs, so the callback
                            // sees the current text on the item as well as in the values map.
                            tmpItem.Value = (currentItem as ButtonEdit).EditValue;

                            tmpItem.Action.Invoke(tmpItem, values);
                        };
                    }
                    else if (tmpItem.Template == ItemTemplate.EntityAccount)
                    {
                        // EntityAccount: a ButtonEdit for the account key, placed next to a label
                        // that shows the account's name.
                        var panel = new StackPanel { Orientation = Orientation.Horizontal };

                        var tmpBtn = new ButtonEdit { Width = 100 };
                        currentItem = tmpBtn;
                        (currentItem as ButtonEdit).AllowDefaultButton = false;

                        var lbEntityName = new Label
                        {
                            Width = 200,
                            MaxWidth = 200,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(10, 0, 0, 0),
                        };

                        var button = new ButtonInfo { GlyphKind = GlyphKind.DropDown };
                        button.Click += (sender, e) =>
                        {
                            // The search result is cast to Account before its key and name are
                            // used.
                            var entitySearch = Search.FindEntity<Entity>(GlobalVars.GlobalListEntity, null, "", false, null);

                            (currentItem as ButtonEdit).EditValue = (entitySearch as Account).KeyId;
                            lbEntityName.Content = (entitySearch as Account).Name;
                        };

                        currentItem.KeyDown += (sender, e) =>
                        {
                            // Return moves focus to the next control.
                            if (e.Key == Key.Return || e.Key == Key.Return)
                            {
                                RalnoRa.GC.Utils.Utils.FocusNext();
                            }
                        };

                        // On leaving the editor, the typed key is looked up in the global entity
                        // dictionary. A match shows the account's name; otherwise the label is
                        // cleared.
                        currentItem.LostFocus += (a, b) =>
                        {
                            string str = "";
                            if ((currentItem as ButtonEdit).EditValue != null)
                            {
                                str = (currentItem as ButtonEdit).EditValue.ToString();
                            }
                            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(str))
                            {
                                lbEntityName.Content = (GlobalVars.GlobalDictionaryEntities[str] as Account).Name;
                            }
                            else
                            {
                                lbEntityName.Content = "";
                            }
                        };

                        (currentItem as ButtonEdit).Buttons.Add(button);

                        panel.Children.Add(currentItem);
                        panel.Children.Add(lbEntityName);

                        // The LayoutItem shows the panel, while _itemToUI and the value wiring use
                        // the ButtonEdit. ViewValidation checks only LayoutItems whose content is
                        // a BaseEdit, so it does not validate this editor.
                        contentControl = panel;
                    }
                    else if (tmpItem.Template == ItemTemplate.Password)
                    {
                        currentItem = new PasswordBoxEdit { HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Top };
                        if (tmpItem.ItemSize != DataRequestItemHeight.SingleRow)
                        {
                            (currentItem as PasswordBoxEdit).AcceptsReturn = true;
                            currentItem.Width = 300;
                        }
                    }
                    else if (tmpItem.Template == ItemTemplate.TextBlock)
                    {
                        // A Label is neither a BaseEdit nor a Button, so the tail below gives it
                        // no value and no handlers.
                        currentItem = new Label();
                    }
                    else
                    {
                        // Default string editor. TwoRows and ThreeRows allow line breaks at width
                        // 300, and Megastory stretches and scrolls.
                        currentItem = new TextEdit { HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Top };
                        if (tmpItem.ItemSize == DataRequestItemHeight.ThreeRows || tmpItem.ItemSize == DataRequestItemHeight.TwoRows)
                        {
                            (currentItem as TextEdit).AcceptsReturn = true;
                            currentItem.Width = 300;
                        }
                        else if (tmpItem.ItemSize == DataRequestItemHeight.Megastory)
                        {
                            (currentItem as TextEdit).AcceptsReturn = true;
                            (currentItem as TextEdit).HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                            (currentItem as TextEdit).VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                            (currentItem as TextEdit).VerticalAlignment = VerticalAlignment.Stretch;
                            (currentItem as TextEdit).HorizontalAlignment = HorizontalAlignment.Stretch;
                        }
                    }
                }
                else if (tmpItem.ValueType?.IsEnum == true)
                {
                    // Enums get a read-only list of every value of the enum type.
                    currentItem = new ComboBoxEdit { IsTextEditable = false, ItemsSource = Enum.GetValues(tmpItem.ValueType) };
                }
                else if (tmpItem.ValueType != null && tmpItem.ValueType == typeof(Action))
                {
                    // Any other template on an Action item creates no editor, so the item is not
                    // shown.
                    if (tmpItem.Template == ItemTemplate.ActionButton || tmpItem.Template == ItemTemplate.ActionImageButton)
                    {
                        // The caption moves onto the button text, so the layout label is cleared.
                        result.Label = string.Empty;

                        currentItem = new ButtonEdit { HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center };
                        (currentItem as ButtonEdit).ShowText = false;
                        (currentItem as ButtonEdit).AllowDefaultButton = false;

                        var textBlock = new System.Windows.Controls.TextBlock();
                        textBlock.Text = tmpItem.Caption;

                        // The caption becomes the default button, and ShowText is off, so only the
                        // button is visible.
                        var button = new ButtonInfo { GlyphKind = GlyphKind.User, Content = textBlock, IsDefaultButton = true };
                        (currentItem as ButtonEdit).Buttons.Add(button);

                        // Width follows ItemSize: 100, 200 and 300 for one to three rows, and 200
                        // for Megastory.
                        if (tmpItem.ItemSize == DataRequestItemHeight.SingleRow)
                        {
                            currentItem.Width = 100;
                        }
                        else if (tmpItem.ItemSize == DataRequestItemHeight.TwoRows)
                        {
                            currentItem.Width = 200;
                        }
                        else if (tmpItem.ItemSize == DataRequestItemHeight.ThreeRows)
                        {
                            currentItem.Width = 300;
                        }
                        else if (tmpItem.ItemSize == DataRequestItemHeight.Megastory)
                        {
                            currentItem.Width = 200;
                        }

                        (currentItem as ButtonEdit).DefaultButtonClick += (a, b) =>
                        {
                            ((Action)tmpItem.Value).Invoke();
                        };
                    }
                }
            }

            // Shared tail for every item that got a control.
            if (tmpItem != null && currentItem != null)
            {
                // The key becomes the control's Name. OnValueChanged and ButtonControlClick use it
                // to find the item's entry in _valuesDictionary and _data.
                currentItem.Name = key;

                if (currentItem is BaseEdit regularItem)
                {
                    regularItem.IsEnabled = tmpItem.AllowEdit;
                    regularItem.IsReadOnly = tmpItem.IsReadOnly;
                    regularItem.ValidateOnEnterKeyPressed = false;
                    // The initial value is set before EditValueChanged is attached, so loading it
                    // does not run OnValueChanged.
                    regularItem.EditValue = tmpItem.Value;
                    regularItem.EditValueChanged += this.OnValueChanged;

                    if (tmpItem.ValueType != typeof(bool))
                    {
                        // Text input does not trigger validation, except for check boxes.
                        regularItem.ValidateOnTextInput = false;
                    }

                    // Required items get a handler that enforces a value only while _validate is
                    // set.
                    if (tmpItem.IsRequired)
                    {
                        regularItem.ShowErrorToolTip = true;
                        regularItem.AllowNullInput = !tmpItem.IsRequired;
                        regularItem.Validate += (sender, e) =>
                        {
                            // Outside a full validation pass, every value is accepted.
                            if (this._validate)
                            {
                                if (tmpItem.Validate == null)
                                {
                                    // Without a custom check, a DateTime must fall on or after 1
                                    // January 1900, so DateTime.MinValue fails. Any other value
                                    // must have non-blank text, so null or "  " fails.
                                    if (e.Value is DateTime value)
                                    {
                                        e.IsValid = value >= new DateTime(1900, 1, 1);
                                    }
                                    else
                                    {
                                        e.IsValid = !string.IsNullOrWhiteSpace(e.Value?.ToString());
                                    }

                                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                                    e.ErrorContent = RalnoRa.Utils.Localization.Language.Translate(44000);
                                }
                                else
                                {
                                    // A custom Validate delegate replaces the default checks and
                                    // sets no error type or message here.
                                    e.IsValid = tmpItem.Validate(e.Value);
                                }
                            }
                            else
                                e.IsValid = true;

                            e.Handled = true;
                        };
                    }
                }
                else if (currentItem is Button button)
                {
                    // Button items show their value as text, and their clicks go to the folder
                    // browser.
                    button.Content = tmpItem.Value;
                    button.Click += this.ButtonControlClick;
                }

                // If the same item object appears twice, only its first control is kept for
                // refresh and resync.
                if (!this._itemToUI.ContainsKey(tmpItem))
                {
                    this._itemToUI.Add(tmpItem, (FrameworkElement)currentItem);
                }

                // contentControl is set only for EntityAccount, whose panel wraps the editor.
                result.Content = contentControl ?? currentItem;
                return result;
            }

            return default;
        }

        /// <summary>
        /// Builds a non-editable combo box over the option values, hands it back through
        /// currentItem, and returns the options item as the DataRequestItem that the tail wires up.
        /// </summary>
        private DataRequestItem GetRequestOptionsItem(BaseRequestItem baseItem, ref Control currentItem, RequestItemOptions tmpItem)
        {
            var comboBoxItem = new ComboBoxEdit { IsTextEditable = false, ItemsSource = tmpItem.Values };
            // ThreeRows widens the box to 400 and TwoRows to 300; other sizes keep the default
            // width.
            if (baseItem.ItemSize == DataRequestItemHeight.ThreeRows)
            {
                comboBoxItem.Width = 400;
            }
            else if (baseItem.ItemSize == DataRequestItemHeight.TwoRows)
            {
                comboBoxItem.Width = 300;
            }

            if (!string.IsNullOrEmpty(tmpItem.DisplayMember))
            {
                comboBoxItem.DisplayMember = tmpItem.DisplayMember;
            }

            if (!string.IsNullOrEmpty(tmpItem.ValueMember))
            {
                comboBoxItem.ValueMember = tmpItem.ValueMember;
            }
            else
            {
                // Without a ValueMember, the item's Value is itself a list entry and is
                // preselected; the tail later also sets EditValue from Value.
                comboBoxItem.SelectedItem = tmpItem.Value;
            }

            // This handler runs before OnValueChanged, which the tail attaches later. It stores
            // the selected object in Value and EditValue, while OnValueChanged stores EditValue in
            // _valuesDictionary. With a ValueMember set, the two can differ: the whole object
            // versus the member value.
            comboBoxItem.EditValueChanged += (sender, e) =>
            {
                tmpItem.Value = comboBoxItem.SelectedItem;
                tmpItem.EditValue = comboBoxItem.SelectedItem;
            };

            if (tmpItem.Action != null)
            {
                // When an Action is set, an arrow button passes the item and the current values,
                // keyed by item Id, to that action.
                comboBoxItem.Buttons.Add(new ButtonInfo { IsDefaultButton = true, GlyphKind = GlyphKind.Right });
                comboBoxItem.DefaultButtonClick += (a, b) =>
                {
                    var groupId = 0;
                    tmpItem.Action(tmpItem, this.GetValues(this._data, ref groupId));
                };
            }
            currentItem = comboBoxItem;

            return tmpItem;
        }

        /// <summary>
        /// Flattens the stored values into a map from item Id to value, walking groups in the same
        /// order and with the same key scheme as GetUIElement. Non-data entries such as validators
        /// are skipped, and duplicate Ids throw ArgumentException from Add.
        /// </summary>
        private Dictionary<Guid, object> GetValues(Dictionary<string, BaseRequestItem> data, ref int groupId)
        {
            var tmp = new Dictionary<Guid, object>();

            foreach (var item in data)
            {
                if (item.Value is not RequestItemGroup group)
                {
                    if (item.Value is not DataRequestItem dataItem)
                    {
                        continue;
                    }

                    // Reads the value captured by the editors, not the item's own Value.
                    tmp.Add(dataItem.Id, this._valuesDictionary[item.Key]);

                    continue;
                }

                var dic = new Dictionary<string, BaseRequestItem>();
                for (int i = 0; i < group.Content.Count; i++)
                {
                    dic.Add("group" + groupId + "_item" + i, group.Content[i]);
                }

                // Advanced at the same point as in GetUIElement, so the generated keys match.
                groupId++;

                var tmpValues = this.GetValues(dic, ref groupId);

                foreach (var value in tmpValues)
                {
                    tmp.Add(value.Key, value.Value);
                }
            }

            return tmp;
        }

        /// <summary>
        /// Copies the editor's current value into the item's EditValue on request. A sender that is
        /// not a DataRequestItem becomes null, and ContainsKey then throws ArgumentNullException.
        /// </summary>
        private void OnDataRequestItemResyncValueRequest(object sender, EventArgs e)
        {
            if (this._itemToUI.ContainsKey(sender as DataRequestItem))
            {
                if (this._itemToUI[sender as DataRequestItem] is BaseEdit setValue)
                {
                    (sender as DataRequestItem).EditValue = setValue.EditValue;
                }
            }
        }

        /// <summary>
        /// Pushes the item's Value into its editor. When this changes EditValue, EditValueChanged
        /// fires, so OnValueChanged also stores the value and clears _validate.
        /// </summary>
        private void OnDataRequestItemRefreshValueRequest(object sender, EventArgs e)
        {
            if (this._itemToUI.ContainsKey(sender as DataRequestItem))
            {
                if (this._itemToUI[sender as DataRequestItem] is BaseEdit setValue)
                {
                    setValue.EditValue = (sender as DataRequestItem).Value;
                }
            }
        }

        /// <summary>
        /// Shows a WinForms open dialog seeded with the item's current path; on OK, the chosen file
        /// is written to both the editor and the item.
        /// </summary>
        private void OnSearchFileCommand(object obj)
        {
            var path = obj as Tuple<ButtonEdit, DataRequestItem>;

            var fileDialog = new System.Windows.Forms.OpenFileDialog() { FileName = path.Item2.Value as string };
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Setting EditValue also runs OnValueChanged, which keeps _valuesDictionary in
                // step.
                path.Item1.EditValue = fileDialog.FileName;
                path.Item2.Value = fileDialog.FileName;
            }
        }

        private void OnFileSaveCommand(object obj)
        {
            var path = obj as Tuple<ButtonEdit, DataRequestItem>;

            // CheckFileExists is off, so a file name that does not exist yet can be chosen.
            var fileDialog = new System.Windows.Forms.OpenFileDialog() { FileName = path.Item2.Value as string, CheckFileExists = false };
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path.Item1.EditValue = fileDialog.FileName;
                path.Item2.Value = fileDialog.FileName;
            }
        }

        /// <summary>
        /// Shared EditValueChanged handler that records the new value under the editor's Name,
        /// which is the item key.
        /// </summary>
        private void OnValueChanged(object sender, EditValueChangedEventArgs e)
        {
            var editor = sender as BaseEdit;

            // The indexer inserts or replaces, so this also adds keys that had no entry at render
            // time.
            this._valuesDictionary[editor.Name] = editor.EditValue;

            // Only keys at the top level of _data are matched. Items inside groups have generated
            // keys and are found only if _data uses the same string.
            if (this._data.ContainsKey(editor.Name) && this._data[editor.Name] is DataRequestItem dataItem)
            {
                dataItem.EditValue = editor.EditValue;
            }

            // Any edit turns the required checks off until the next RequestItemValidation.
            this._validate = false;
        }

        /// <summary>
        /// Folder picker for CustomUIFullWidth buttons. The chosen path becomes the button text and
        /// the stored value, keyed by the button's Name; the item itself gets the path only when
        /// SetValues runs.
        /// </summary>
        private void ButtonControlClick(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog() { ShowNewFolderButton = true };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var button = sender as Button;

                button.Content = dialog.SelectedPath;
                this._valuesDictionary[button.Name] = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Public entry point: validates the editors, copies stored values into the items, then
        /// runs the global validator. It returns false at the first invalid editor without copying
        /// any values, and true when no global validator was given.
        /// </summary>
        public bool RequestItemValidation()
        {
            if (!this.ViewValidation(this.MainGroup.Children))
            {
                return false;
            }

            var groupId = 0;
            this.SetValues(this._data, ref groupId);

            if (this._globalValidate == null)
            {
                return true;
            }

            // The global validator gets top-level entries only, leaving out those whose runtime
            // type is exactly RequestItemValidator; grouped items reach it inside their
            // RequestItemGroup.
            return this._globalValidate(this._data.Values.Where(x => x.GetType() != typeof(RequestItemValidator)).ToArray());
        }

        /// <summary>
        /// Walks the layout tree depth-first, validating each BaseEdit until one fails; that editor
        /// gets focus and the walk stops. _validate is set first so the required handlers enforce
        /// their rules, and it stays set until the next edit.
        /// </summary>
        private bool ViewValidation(UIElementCollection elements)
        {
            this._validate = true;

            var validate = true;
            for (int i = 0; i < elements.Count; i++)
            {
                // GroupBox elements are skipped, and nothing inside them is validated.
                if (elements[i] is DevExpress.Xpf.LayoutControl.GroupBox)
                {
                    //skip 
                }
                else if (elements[i] is LayoutGroup)
                {
                    validate = this.ViewValidation((elements[i] as LayoutGroup).Children);
                    if (!validate)
                    {
                        break;
                    }
                }
                else
                {
                    // Items whose content is not a BaseEdit, such as plain buttons and the
                    // EntityAccount panel, are skipped.
                    if ((elements[i] as LayoutItem).Content is not BaseEdit item)
                    {
                        continue;
                    }

                    validate = item.DoValidate();
                    if (!validate)
                    {
                        item.Focus();
                        break;
                    }
                }
            }

            return validate;
        }

        /// <summary>
        /// Copies each stored value into its item's Value, walking groups with the same key scheme
        /// as GetUIElement. Items with no stored entry keep their Value.
        /// </summary>
        private void SetValues(Dictionary<string, BaseRequestItem> data, ref int groupId)
        {
            foreach (var item in data)
            {
                // Accepts DataRequestItem and types up to two levels below it, judged by MainType.
                if (item.Value.MainType.BaseType?.BaseType == typeof(DataRequestItem) || item.Value.MainType.BaseType == typeof(DataRequestItem) || item.Value.MainType == typeof(DataRequestItem))
                {
                    if (this._valuesDictionary.ContainsKey(item.Key))
                    {
                        (item.Value as DataRequestItem).Value = this._valuesDictionary[item.Key];
                    }

                    continue;
                }

                // Other non-group entries, such as validators, are skipped.
                if (item.Value.MainType != typeof(RequestItemGroup))
                {
                    continue;
                }

                var rig = (RequestItemGroup)item.Value;
                var dic = new Dictionary<string, BaseRequestItem>();
                for (int i = 0; i < rig.Content.Count; i++)
                {
                    dic.Add("group" + groupId + "_item" + i, rig.Content[i]);
                }

                // Advanced at the same point as in GetUIElement and GetValues.
                groupId++;

                this.SetValues(dic, ref groupId);
            }
        }

        /// <summary>
        /// decimal and double both use a right-aligned TextEdit with a numeric mask. The Currency
        /// template applies the global currency mask and uses it as the display format too.
        /// </summary>
        private System.Windows.Controls.Control GetDecimalTextEditControl(DataRequestItem dataRequestItem)
        {
            var result = new TextEdit { HorizontalContentAlignment = HorizontalAlignment.Right, MaskType = MaskType.Numeric };
            if (dataRequestItem.Template == ItemTemplate.Currency)
            {
                result.Mask = GlobalVars.CurrencyMaskFormat;
                result.MaskUseAsDisplayFormat = true;
            }

            return result;
        }
    }
}
