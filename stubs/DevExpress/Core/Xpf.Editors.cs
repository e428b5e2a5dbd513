// DevExpress WPF stand-in: DevExpress.Xpf.Editors (the data editors and their buttons, events and enums), each a
// plain WPF control with the members the back office's code and XAML use.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.XtraEditors.DXErrorProvider;

namespace DevExpress.Xpf.Editors
{
    public class BaseEdit : Control, IBaseEdit
    {
        public ControlTemplate EditTemplate { get; set; }
        public static readonly DependencyProperty EditValueProperty = Dp.Of<BaseEdit, object>(nameof(EditValue));
        public static readonly DependencyProperty IsReadOnlyProperty = Dp.Of<BaseEdit, bool>(nameof(IsReadOnly));
        public static readonly DependencyProperty ShowBorderProperty = Dp.Of<BaseEdit, bool>(nameof(ShowBorder));
        public static readonly DependencyProperty DisplayFormatStringProperty = Dp.Of<BaseEdit, string>(nameof(DisplayFormatString));
        public static readonly DependencyProperty DisplayTextConverterProperty = Dp.Of<BaseEdit, System.Windows.Data.IValueConverter>(nameof(DisplayTextConverter));
        public static readonly DependencyProperty ValidateOnTextInputProperty = Dp.Of<BaseEdit, bool>(nameof(ValidateOnTextInput));
        public static readonly DependencyProperty ValidateOnEnterKeyPressedProperty = Dp.Of<BaseEdit, bool>(nameof(ValidateOnEnterKeyPressed));
        public static readonly DependencyProperty InvalidValueBehaviorProperty = Dp.Of<BaseEdit, InvalidValueBehavior>(nameof(InvalidValueBehavior));
        public static readonly DependencyProperty ValidationErrorProperty = Dp.Of<BaseEdit, BaseValidationError>(nameof(ValidationError));
        public static readonly RoutedEvent EditValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(EditValueChanged), RoutingStrategy.Bubble, typeof(EditValueChangedEventHandler), typeof(BaseEdit));
        public static readonly RoutedEvent EditValueChangingEvent = EventManager.RegisterRoutedEvent(
            nameof(EditValueChanging), RoutingStrategy.Bubble, typeof(EditValueChangingEventHandler), typeof(BaseEdit));
        public static readonly RoutedEvent ValidateEvent = EventManager.RegisterRoutedEvent(
            nameof(Validate), RoutingStrategy.Bubble, typeof(ValidateEventHandler), typeof(BaseEdit));

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool ShowBorder { get => (bool)GetValue(ShowBorderProperty); set => SetValue(ShowBorderProperty, value); }
        public string DisplayFormatString { get => (string)GetValue(DisplayFormatStringProperty); set => SetValue(DisplayFormatStringProperty, value); }
        public System.Windows.Data.IValueConverter DisplayTextConverter { get => (System.Windows.Data.IValueConverter)GetValue(DisplayTextConverterProperty); set => SetValue(DisplayTextConverterProperty, value); }
        public bool ValidateOnTextInput { get => (bool)GetValue(ValidateOnTextInputProperty); set => SetValue(ValidateOnTextInputProperty, value); }
        public bool ValidateOnEnterKeyPressed { get => (bool)GetValue(ValidateOnEnterKeyPressedProperty); set => SetValue(ValidateOnEnterKeyPressedProperty, value); }
        public InvalidValueBehavior InvalidValueBehavior { get => (InvalidValueBehavior)GetValue(InvalidValueBehaviorProperty); set => SetValue(InvalidValueBehaviorProperty, value); }
        public BaseValidationError ValidationError { get => (BaseValidationError)GetValue(ValidationErrorProperty); set => SetValue(ValidationErrorProperty, value); }
        public bool HasValidationError => ValidationError != null;
        public string DisplayText => EditValue?.ToString() ?? string.Empty;

        public event EditValueChangedEventHandler EditValueChanged { add => AddHandler(EditValueChangedEvent, value); remove => RemoveHandler(EditValueChangedEvent, value); }
        public event EditValueChangingEventHandler EditValueChanging { add => AddHandler(EditValueChangingEvent, value); remove => RemoveHandler(EditValueChangingEvent, value); }
        public event ValidateEventHandler Validate { add => AddHandler(ValidateEvent, value); remove => RemoveHandler(ValidateEvent, value); }
        public event CustomDisplayTextEventHandler CustomDisplayText;

        public bool DoValidate() => !HasValidationError;

        ToolTip IBaseEdit.CustomToolTip { get; set; }
        DataTemplate IBaseEdit.ErrorToolTipContentTemplate { get; set; }
        DataTemplate IBaseEdit.ValidationErrorTemplate { get; set; }
        bool IBaseEdit.ShowNullText { get; set; }
        bool IBaseEdit.ShowNullTextForEmptyValue { get; set; }
        void IBaseEdit.SetInplaceEditingProvider(DevExpress.Xpf.Editors.Internal.IInplaceEditingProvider provider) { }
        void IBaseEdit.UpdateDisplayText() { }
        void IBaseEdit.UpdateErrorTooltip() { }
        void IBaseEdit.UpdateToolTip() { }
        public bool AllowNullInput { get; set; }
        public bool ShowErrorToolTip { get; set; }
        public bool ShowError { get; set; }
        public void ClearError() => ValidationError = null;
        public virtual void SelectAll() { }
        public void SetToolTip(object toolTip) => ToolTip = toolTip;
    }

    /// <summary>An editor, as the editor settings create it and as grid cells host it.</summary>
    public interface IBaseEdit : IInputElement
    {
        object EditValue { get; set; }
        HorizontalAlignment HorizontalContentAlignment { get; set; }
        ToolTip CustomToolTip { get; set; }
        DataTemplate ErrorToolTipContentTemplate { get; set; }
        DataTemplate ValidationErrorTemplate { get; set; }
        bool ShowNullText { get; set; }
        bool ShowNullTextForEmptyValue { get; set; }
        void SetInplaceEditingProvider(DevExpress.Xpf.Editors.Internal.IInplaceEditingProvider provider);
        void UpdateDisplayText();
        void UpdateErrorTooltip();
        void UpdateToolTip();
    }

    /// <summary>An editor that selects among items.</summary>
    public interface ISelectorEdit : IBaseEdit
    {
        object ItemsSource { get; set; }
        ObservableCollection<object> SelectedItems { get; }
        string DisplayMember { get; set; }
        string ValueMember { get; set; }
        event EditValueChangedEventHandler EditValueChanged;
        DevExpress.Xpf.Editors.Helpers.IItemsProvider2 ItemsProvider { get; }
        bool SelectItemWithNullValue { get; }
        bool UseCustomItems { get; }
        DevExpress.Xpf.Editors.Popups.SelectionEventMode SelectionEventMode { get; }
        bool AllowRejectUnknownValues { get; }
        bool IncrementalSearch { get; }
        void BeginDataUpdate();
        void EndDataUpdate();
    }

    public abstract class EditStrategyBase
    {
    }

    public class ListItemCollection : ObservableCollection<object>
    {
    }

    public enum CriteriaOperatorType { And, Or }

    public enum EditMode { Standalone, InplaceActive, InplaceInactive }

    public class TextEditBase : BaseEdit
    {
        public static readonly DependencyProperty TextProperty = Dp.Of<TextEditBase, string>(nameof(Text));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool AcceptsTab { get; set; }
        public static readonly DependencyProperty NullTextProperty = Dp.Of<TextEditBase, string>(nameof(NullText));
        public string NullText { get => (string)GetValue(NullTextProperty); set => SetValue(NullTextProperty, value); }
        public bool AcceptsReturn { get; set; }
        public int MaxLength { get; set; }
        public int CaretIndex { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public override void SelectAll() { SelectionStart = 0; SelectionLength = Text?.Length ?? 0; }
        public void Select(int start, int length) { SelectionStart = start; SelectionLength = length; }
        protected virtual void OnTextChanged(string oldText, string text) { }
    }

    public class TextEdit : TextEditBase
    {
        public static readonly DependencyProperty MaskProperty = Dp.Of<TextEdit, string>(nameof(Mask));
        public static readonly DependencyProperty MaskTypeProperty = Dp.Of<TextEdit, MaskType>(nameof(MaskType));
        public static readonly DependencyProperty MaskUseAsDisplayFormatProperty = Dp.Of<TextEdit, bool>(nameof(MaskUseAsDisplayFormat));
        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }
        public MaskType MaskType { get => (MaskType)GetValue(MaskTypeProperty); set => SetValue(MaskTypeProperty, value); }
        public bool MaskUseAsDisplayFormat { get => (bool)GetValue(MaskUseAsDisplayFormatProperty); set => SetValue(MaskUseAsDisplayFormatProperty, value); }
        public Type EditValueType { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
    }

    [ContentProperty(nameof(Buttons))]
    public class ButtonEdit : TextEdit
    {
        public static readonly DependencyProperty AllowDefaultButtonProperty = Dp.Of<ButtonEdit, bool?>(nameof(AllowDefaultButton));
        public static readonly DependencyProperty IsTextEditableProperty = Dp.Of<ButtonEdit, bool>(nameof(IsTextEditable));
        public static readonly DependencyProperty ShowEditorButtonsProperty = Dp.Of<ButtonEdit, bool>(nameof(ShowEditorButtons));
        public bool? AllowDefaultButton { get => (bool?)GetValue(AllowDefaultButtonProperty); set => SetValue(AllowDefaultButtonProperty, value); }
        public bool IsTextEditable { get => (bool)GetValue(IsTextEditableProperty); set => SetValue(IsTextEditableProperty, value); }
        public bool ShowEditorButtons { get => (bool)GetValue(ShowEditorButtonsProperty); set => SetValue(ShowEditorButtonsProperty, value); }
        public bool ShowText { get; set; }
        public ButtonInfoCollection Buttons { get; set; } = new ButtonInfoCollection();
        public event RoutedEventHandler DefaultButtonClick;
    }

    public class PopupBaseEdit : ButtonEdit
    {
        public static readonly RoutedEvent PopupOpeningEvent = EventManager.RegisterRoutedEvent(
            nameof(PopupOpening), RoutingStrategy.Direct, typeof(OpenPopupEventHandler), typeof(PopupBaseEdit));
        public static readonly DependencyProperty IsPopupOpenProperty = Dp.Of<PopupBaseEdit, bool>(nameof(IsPopupOpen));
        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }
        public ControlTemplate PopupContentTemplate { get; set; }
        public ControlTemplate PopupTopAreaTemplate { get; set; }
        public bool FocusPopupOnOpen { get; set; }
        protected virtual bool CanShowPopup => !IsReadOnly;
        public event RoutedEventHandler PopupOpened;
        public event RoutedEventHandler PopupClosed;
        public event OpenPopupEventHandler PopupOpening { add => AddHandler(PopupOpeningEvent, value); remove => RemoveHandler(PopupOpeningEvent, value); }
        public ICommand OpenPopupCommand => new PopupCommand(this, true);
        public ICommand ClosePopupCommand => new PopupCommand(this, false);
        public void ShowPopup() => IsPopupOpen = true;
        public void ClosePopup() => IsPopupOpen = false;
        public void CancelPopup() => IsPopupOpen = false;

        sealed class PopupCommand : ICommand
        {
            readonly PopupBaseEdit _edit;
            readonly bool _open;
            public PopupCommand(PopupBaseEdit edit, bool open) { _edit = edit; _open = open; }
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => _edit.IsPopupOpen = _open;
        }
    }

    public class LookUpEditBase : PopupBaseEdit, ISelectorEdit
    {
        DevExpress.Xpf.Editors.Helpers.IItemsProvider2 ISelectorEdit.ItemsProvider => null;
        bool ISelectorEdit.SelectItemWithNullValue => false;
        bool ISelectorEdit.UseCustomItems => false;
        DevExpress.Xpf.Editors.Popups.SelectionEventMode ISelectorEdit.SelectionEventMode => default;
        bool ISelectorEdit.AllowRejectUnknownValues => false;
        bool ISelectorEdit.IncrementalSearch => false;
        void ISelectorEdit.BeginDataUpdate() { }
        void ISelectorEdit.EndDataUpdate() { }
        public static readonly DependencyProperty ItemsSourceProperty = Dp.Of<LookUpEditBase, object>(nameof(ItemsSource));
        public DataTemplateSelector ItemTemplateSelector { get; set; }
        public static readonly DependencyProperty DisplayMemberProperty = Dp.Of<LookUpEditBase, string>(nameof(DisplayMember));
        public static readonly DependencyProperty ValueMemberProperty = Dp.Of<LookUpEditBase, string>(nameof(ValueMember));
        public static readonly DependencyProperty SelectedItemProperty = Dp.Of<LookUpEditBase, object>(nameof(SelectedItem));
        public static readonly DependencyProperty SelectedIndexProperty = Dp.Of<LookUpEditBase, int>(nameof(SelectedIndex));
        public static readonly DependencyProperty ItemTemplateProperty = Dp.Of<LookUpEditBase, DataTemplate>(nameof(ItemTemplate));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public string ValueMember { get => (string)GetValue(ValueMemberProperty); set => SetValue(ValueMemberProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public bool AutoComplete { get; set; }
        public bool ImmediatePopup { get; set; }
        public string AutoSearchText { get; set; }
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public AddNewButtonPlacement AddNewButtonPlacement { get; set; }
        public void Clear() => EditValue = null;
        public BaseEditStyleSettings StyleSettings { get; set; }
        public event RoutedEventHandler SelectedIndexChanged;
        public event ProcessNewValueEventHandler ProcessNewValue;
    }

    public class ComboBoxEdit : LookUpEditBase
    {
    }

    public class FontEdit : ComboBoxEdit
    {
        public FontFamily Font { get; set; }
    }

    public class DateEdit : PopupBaseEdit
    {
        public BaseEditStyleSettings StyleSettings { get; set; }
        public static readonly DependencyProperty MinValueProperty = Dp.Of<DateEdit, DateTime?>(nameof(MinValue));
        public static readonly DependencyProperty DateTimeProperty = Dp.Of<DateEdit, DateTime>(nameof(DateTime));
        public DateTime? MinValue { get => (DateTime?)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public DateTime DateTime { get => (DateTime)GetValue(DateTimeProperty); set => SetValue(DateTimeProperty, value); }
    }

    public class SpinEdit : ButtonEdit
    {
        public static readonly DependencyProperty ValueProperty = Dp.Of<SpinEdit, decimal>(nameof(Value));
        public decimal Value { get => (decimal)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public decimal? MinValue { get; set; }
        public decimal? MaxValue { get; set; }
        public bool IsFloatValue { get; set; }
        public decimal Increment { get; set; }
    }

    public class PasswordBoxEdit : TextEditBase
    {
        public string Password { get; set; }
        public DataTemplate CapsLockWarningToolTipTemplate { get; set; }
    }

    public class CheckEdit : BaseEdit
    {
        public static readonly DependencyProperty IsCheckedProperty = Dp.Of<CheckEdit, bool?>(nameof(IsChecked));
        public static readonly DependencyProperty IsThreeStateProperty = Dp.Of<CheckEdit, bool>(nameof(IsThreeState));
        public static readonly DependencyProperty ContentProperty = Dp.Of<CheckEdit, object>(nameof(Content));
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public bool IsThreeState { get => (bool)GetValue(IsThreeStateProperty); set => SetValue(IsThreeStateProperty, value); }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
    }

    public class ListBoxEdit : BaseEdit, ISelectorEdit
    {
        DevExpress.Xpf.Editors.Helpers.IItemsProvider2 ISelectorEdit.ItemsProvider => null;
        bool ISelectorEdit.SelectItemWithNullValue => false;
        bool ISelectorEdit.UseCustomItems => false;
        DevExpress.Xpf.Editors.Popups.SelectionEventMode ISelectorEdit.SelectionEventMode => default;
        bool ISelectorEdit.AllowRejectUnknownValues => false;
        bool ISelectorEdit.IncrementalSearch => false;
        void ISelectorEdit.BeginDataUpdate() { }
        void ISelectorEdit.EndDataUpdate() { }
        public static readonly DependencyProperty ItemsSourceProperty = Dp.Of<ListBoxEdit, object>(nameof(ItemsSource));
        public static readonly DependencyProperty SelectedItemProperty = Dp.Of<ListBoxEdit, object>(nameof(SelectedItem));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public int SelectedIndex { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public BaseEditStyleSettings StyleSettings { get; set; }
        public event RoutedEventHandler SelectedIndexChanged;
    }

    public class RangeBaseEdit : BaseEdit
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double Value { get; set; }
    }

    public class ProgressBarEdit : RangeBaseEdit
    {
        public object Content { get; set; }
        public ContentDisplayMode ContentDisplayMode { get; set; }
    }

    public class TrackBarEdit : RangeBaseEdit
    {
    }

    public class PopupColorEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty ColorProperty = Dp.Of<PopupColorEdit, Color>(nameof(Color));
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class ImageEdit : BaseEdit
    {
        public ImageSource Source { get; set; }
        public ControlTemplate MenuTemplate { get; set; }
    }

    public class ImageEditToolButton : Button
    {
    }

    public class ImageEditClearToolButton : ImageEditToolButton
    {
    }

    public class ButtonClose : Button
    {
    }

    /// <summary>A calculator; it does not calculate in the stand-in.</summary>
    public class Calculator : Control
    {
        public decimal Value { get; }
        public System.Windows.Input.ICommand ButtonClickCommand { get; }
        public void ClearHistory() { }
    }

    public class CalculatorStandardView
    {
        public enum ButtonType
        {
            Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, DecimalSeparator, Add, Sub, Equal
        }
    }

    public class ColorChooser : Control
    {
        public Color Color { get; set; }
    }

    public class DateNavigator : Control
    {
        public System.Collections.Generic.IList<DateTime> SelectedDates { get; } = new ObservableCollection<DateTime>();
        public int RowCount { get; set; }
    }

    public class SearchControl : Control
    {
        public DevExpress.Data.Filtering.FilterCondition FilterCondition { get; set; }
        public CriteriaOperatorType CriteriaOperatorType { get; set; }
    }

    public class FlyoutControl : ContentControl
    {
        public UIElement PlacementTarget { get; set; }
        public bool IsOpen { get; set; }
    }

    /// <summary>A button of a ButtonEdit.</summary>
    public abstract class ButtonInfoBase : FrameworkContentElement
    {
        public static readonly DependencyProperty VisibilityProperty = Dp.Of<ButtonInfoBase, Visibility>(nameof(Visibility));
        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
    }

    public class ButtonInfo : ButtonInfoBase
    {
        public static readonly DependencyProperty CommandProperty = Dp.Of<ButtonInfo, ICommand>(nameof(Command));
        public static readonly DependencyProperty ContentProperty = Dp.Of<ButtonInfo, object>(nameof(Content));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public object CommandParameter { get; set; }
        public GlyphKind GlyphKind { get; set; }
        public ButtonKind ButtonKind { get; set; }
        public bool? IsChecked { get; set; }
        public bool IsDefaultButton { get; set; }
        public event RoutedEventHandler Click;
    }

    public class CommandButtonInfo : ButtonInfo
    {
    }

    public class SpinButtonInfo : ButtonInfoBase
    {
        public event RoutedEventHandler SpinUpClick;
        public event RoutedEventHandler SpinDownClick;
    }

    public class ButtonInfoCollection : ObservableCollection<ButtonInfoBase>
    {
    }

    /// <summary>The values of an enumeration as items of a list editor.</summary>
    public class EnumItemsSourceExtension : MarkupExtension
    {
        public Type EnumType { get; set; }
        public override object ProvideValue(IServiceProvider serviceProvider) => EnumType == null ? null : Enum.GetValues(EnumType);
    }

    public enum EditorOptimizationMode { Disabled, Simple, Lightweight }

    public enum MaskType { None, Simple, Regular, RegEx, Numeric, DateTime, DateTimeAdvancingCaret, TimeSpan }
    public enum ButtonKind { Simple, Repeat, Toggle }
    public enum GlyphKind { None, User, Regular, Cancel, Apply, Plus, Minus, Redo, Undo, Refresh, Search, NextPage, PrevPage, Next, Prev, Last, First, Up, Down, Left, Right, DropDown, Edit, Delete, Info }
    public enum AddNewButtonPlacement { None, Popup, EditBox }
    public enum ContentDisplayMode { None, Value, Content }
    public enum PopupCloseMode { Normal, Cancel, Close }

    public delegate void EditValueChangedEventHandler(object sender, EditValueChangedEventArgs e);
    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);
    public delegate void OpenPopupEventHandler(object sender, OpenPopupEventArgs e);
    public delegate void ProcessNewValueEventHandler(DependencyObject sender, ProcessNewValueEventArgs e);
    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    public class EditValueChangedEventArgs : RoutedEventArgs
    {
        public EditValueChangedEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class EditValueChangingEventArgs : EditValueChangedEventArgs
    {
        public EditValueChangingEventArgs(object oldValue, object newValue) : base(oldValue, newValue) { }
        public bool IsCancel { get; set; }
    }

    public class ValidationEventArgs : RoutedEventArgs
    {
        public ValidationEventArgs(object value) { Value = value; IsValid = true; }
        public object Value { get; }
        public bool IsValid { get; set; }
        public object ErrorContent { get; set; }
        public ErrorType ErrorType { get; set; }
        public void SetError(object errorContent, ErrorType errorType = ErrorType.Default)
        {
            IsValid = false;
            ErrorContent = errorContent;
            ErrorType = errorType;
        }
    }

    public class OpenPopupEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }

    public class ProcessNewValueEventArgs : RoutedEventArgs
    {
        public ProcessNewValueEventArgs(string displayText) { DisplayText = displayText; }
        public string DisplayText { get; }
    }

    public class CustomDisplayTextEventArgs : RoutedEventArgs
    {
        public object EditValue { get; set; }
        public string DisplayText { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Validation
{
    public enum InvalidValueBehavior { WaitForValidValue, AllowLeaveEditor }

    public delegate void ValidateEventHandler(object sender, ValidationEventArgs e);

    public class BaseValidationError
    {
        public BaseValidationError() { }
        public BaseValidationError(object errorContent, Exception exception = null, ErrorType errorType = ErrorType.Default)
        {
            ErrorContent = errorContent;
            Exception = exception;
            ErrorType = errorType;
        }
        public object ErrorContent { get; }
        public Exception Exception { get; }
        public ErrorType ErrorType { get; }
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ErrorType { None, Default, Information, Warning, Critical, User1, User2, User3, User4, User5, User6, User7, User8, User9 }
}

namespace DevExpress.Xpf.Editors.Popups.Calendar
{
    public class DateEditCalendar : Control
    {
        public static readonly DependencyProperty DateTimeProperty = Dp.Of<DateEditCalendar, DateTime>(nameof(DateTime));
        public DateTime DateTime { get => (DateTime)GetValue(DateTimeProperty); set => SetValue(DateTimeProperty, value); }
    }
}

namespace DevExpress.Xpf.Editors.Filtering
{
    /// <summary>A filter editor: the criteria being edited (ActualFilterCriteria) and the applied ones.</summary>
    public class FilterControl : Control
    {
        public static readonly DependencyProperty FilterCriteriaProperty = Dp.Of<FilterControl, DevExpress.Data.Filtering.CriteriaOperator>(nameof(FilterCriteria));
        public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria { get => (DevExpress.Data.Filtering.CriteriaOperator)GetValue(FilterCriteriaProperty); set => SetValue(FilterCriteriaProperty, value); }
        public DevExpress.Data.Filtering.CriteriaOperator ActualFilterCriteria { get; set; }
        public System.Collections.Generic.IEnumerable<FilterColumn> FilterColumns { get; set; }
        public void ApplyFilter() => FilterCriteria = ActualFilterCriteria;
    }

    public class FilterColumn
    {
        /// <summary>Whether the filter editor offers the clause for this column (all by default).</summary>
        public virtual bool IsValidClause(DevExpress.Data.Filtering.Helpers.ClauseType clause) => true;
        public string FieldName { get; set; }
        public object ColumnCaption { get; set; }
        public Type ColumnType { get; set; }
        public DevExpress.Xpf.Editors.Settings.BaseEditSettings EditSettings { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.Internal
{
    public interface IInplaceEditingProvider
    {
    }

    public interface ISelectionProvider
    {
    }
}

namespace DevExpress.Xpf.Editors.Helpers
{
    public static class BaseEditHelper
    {
        public static void SetValidationError(DependencyObject edit, DevExpress.Xpf.Editors.Validation.BaseValidationError error) =>
            edit.SetValue(BaseEdit.ValidationErrorProperty, error);
        public static DevExpress.Xpf.Editors.Validation.BaseValidationError GetValidationError(DependencyObject edit) =>
            (DevExpress.Xpf.Editors.Validation.BaseValidationError)edit.GetValue(BaseEdit.ValidationErrorProperty);
    }

    public interface IItemsProvider2
    {
    }

    public interface IListNotificationOwner
    {
    }

    public class ItemsProvider : IItemsProvider2
    {
    }
}

namespace DevExpress.Xpf.Editors.Popups
{
    public enum SelectionEventMode { MouseDown, MouseUp }
}

namespace DevExpress.Xpf.Core
{
    /// <summary>Called when a dialog closes, with its result.</summary>
    public delegate void DialogClosedDelegate(bool? dialogResult);
}

namespace DevExpress.Xpf.Editors.ExpressionEditor
{
    /// <summary>The expression editor of a column's unbound expression: Expression starts as the column's.</summary>
    public class ExpressionEditorControl : Control
    {
        public ExpressionEditorControl(DevExpress.Xpf.Grid.ColumnBase column)
        {
            Column = column;
            Expression = column?.UnboundExpression;
        }

        public DevExpress.Xpf.Grid.ColumnBase Column { get; }
        public string Expression { get; set; }
    }
}

namespace DevExpress.Xpf.Editors.ExpressionEditor.Native
{
    public static class ExpressionEditorHelper
    {
        /// <summary>Shows the editor in a window owned by owner's; closed gets the window's result.</summary>
        public static void ShowExpressionEditor(ExpressionEditorControl editor, FrameworkElement owner, DevExpress.Xpf.Core.DialogClosedDelegate closed)
        {
            var window = new Window { Content = editor, Owner = owner == null ? null : Window.GetWindow(owner), SizeToContent = SizeToContent.WidthAndHeight };
            window.Closed += (sender, e) => closed?.Invoke(window.DialogResult);
            window.Show();
        }
    }
}
