/*
 * Wraps a calculator named Calc with a tax spin editor and a collapsible side panel, all within
 * one grid. Add_IVA and Sub_IVA read the tax rate from TaxSpinEdit and the current value from
 * Calc, then act as if keys were pressed: an Add or Sub key, then each digit of the amount through
 * SendNumberToCalculator and GetDigit, then Equal. The side panel toggle only works once
 * AddWindowHeaderButton has put its button into the window header, because SidePanel_Click does
 * nothing while _sidePanelButton is null. The button styles are looked up on every read, using the
 * theme name kept up to date by the ThemeChanging handler.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors.Themes;
using DevExpress.Xpf.Docking;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica de interacción para Calculator.xaml
    /// </summary>
    public partial class Calculator : Grid, INotifyPropertyChanged
    {
        public Calculator(CalcViewModel viewModel,CalcType type)
        {
            // DataContext is set before InitializeComponent so that the bindings in the markup can
            // find the view model as soon as they are created.
            _viewModel = viewModel;
            DataContext = _viewModel;
            this.InitializeComponent();

            ThemeManager.ApplicationThemeChanging += ThemeManager_ApplicationThemeChanging;
        }
        #region Fields
        private CalcViewModel _viewModel;
        /// <summary>
        /// Stays null until AddWindowHeaderButton succeeds; its glyph (Left or Up) records which
        /// way the next SidePanel_Click will animate.
        /// </summary>
        private ButtonInfo _sidePanelButton;
        /// <summary>
        /// DeepBlue is stored as null and any other theme name is kept as it is; the handler below
        /// repeats the same mapping.
        /// </summary>
        private string _themeName = ApplicationThemeHelper.ApplicationThemeName == "DeepBlue" ? null : ApplicationThemeHelper.ApplicationThemeName;
        /// <summary>
        /// Animates the column width down to 0; SidePanel_Click sets From to the current width just
        /// before each run.
        /// </summary>
        private GridLengthAnimation _animationOpenSidePanel = new GridLengthAnimation
        {
            To = new GridLength(0),
            Duration = TimeSpan.FromMilliseconds(500)
        };
        /// <summary>
        /// Animates the column width up to 250 from wherever the column is at the moment.
        /// </summary>
        private GridLengthAnimation _animationCloseSidePanel = new GridLengthAnimation
        {
            To = new GridLength(250),
            Duration = TimeSpan.FromMilliseconds(500)
        };
        #endregion
        #region ThemeManager

        private void ThemeManager_ApplicationThemeChanging(DependencyObject sender, ThemeChangingRoutedEventArgs e)
        {
            // Updates the name ahead of the theme switch, so the next reads of the style
            // properties look up resources for the new theme.
            _themeName = e.ThemeName == "DeepBlue" ? null : e.ThemeName;
        }

        #endregion

        #region Methods(OK)

        /// <summary>
        /// Modifica el style de los botones (este metodo es del calculator de ejemplo)
        /// </summary>
        public Style ButtonOperationStyle
        {
            get
            {
                Type targetType = typeof(Button);
                // If no resource matches, source is null and the new Style has no base, so buttons
                // fall back to the default Button look.
                object source = TryFindResource(new CalculatorThemeKeyExtension
                {
                    ResourceKey = CalculatorThemeKeys.ButtonOperationStyle,
                    ThemeName = _themeName
                });
                return new Style(targetType, source as Style);
            }
        }

        /// <summary>
        /// Modifica el style de los botones digit
        /// </summary>
        public Style ButtonDigitStyle
        {
            get
            {
                Type targetType = typeof(Button);
                object source = TryFindResource(new CalculatorThemeKeyExtension
                {
                    ResourceKey = CalculatorThemeKeys.ButtonDigitStyle,
                    ThemeName = _themeName
                });
                return new Style(targetType, source as Style);
            }
        }

        /// <summary>
        /// Modifica el style del boton CE
        /// </summary>
        public Style ButtonCEStyle
        {
            get
            {
                Type targetType = typeof(Button);
                object source = TryFindResource(new CalculatorThemeKeyExtension
                {
                    ResourceKey = CalculatorThemeKeys.ButtonCEStyle,
                    ThemeName = _themeName
                });
                return new Style(targetType, source as Style);
            }
        }
        #endregion

        #region Events 
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods

        /// <summary>
        /// Notifica a la vista pertinente de los cambios existentes
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad que se la vista que se quiere refrescar</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        #region EventsMethods

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the calculator history; the current value and the tax rate are left
            // alone.
            Calc.ClearHistory();
        }
        private void Tax_SpinButtonUp(object sender, RoutedEventArgs e)
        {
            // An EditValue that is not null but won't parse as a decimal is left as it is; only
            // null is reset to 0. For example, 21 becomes 22.
            if (TaxSpinEdit.EditValue != null)
            {
                decimal val;
                if (decimal.TryParse(TaxSpinEdit.EditValue.ToString(), out val))
                {
                    TaxSpinEdit.EditValue = val + 1;
                }
            }
            // Si es nulo ponerlo a 0.
            else
            {
                TaxSpinEdit.EditValue = 0;
            }
        }
        private void Tax_SpinButtonDown(object sender, RoutedEventArgs e)
        {

            if (TaxSpinEdit.EditValue != null)
            {
                decimal val;
                if (decimal.TryParse(TaxSpinEdit.EditValue.ToString(), out val))
                {
                    TaxSpinEdit.EditValue = val - 1;
                }
            }
            // Si es nulo ponerlo a 0.
            else
            {
                TaxSpinEdit.EditValue = 0;
            }

        }
        /// <summary>
        /// Adds iva percent of the current value. For example, with 100 and 21 the amount is 21, so
        /// the keys are Add, 2, 1, Equal and the result is 121.
        /// </summary>
        private void Add_IVA(object sender, RoutedEventArgs e)
        {
            if (TaxSpinEdit.EditValue != null)
            {
                decimal iva;
                // A zero rate or a zero value leaves the calculator untouched.
                if (decimal.TryParse(TaxSpinEdit.EditValue.ToString(), out iva) && iva != 0)
                {
                    decimal val = Calc.Value;
                    if (val != 0)
                    {
                        decimal amount = val * iva / 100;
                        // The key is chosen from the sign of the amount, and only its absolute
                        // value is typed in, since SendNumberToCalculator drops a minus sign. With
                        // -100 and 21 the amount is -21, so Sub followed by 21 gives -121.
                        Calc.ButtonClickCommand.Execute(amount < 0 ? DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Sub : DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Add);
                        SendNumberToCalculator(Math.Abs(amount));
                        Calc.ButtonClickCommand.Execute(DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Equal);
                    }

                }
            }
            // Salimos si es nulo. solo si hay algun valor valido , se lanza la operacion
            else
            {
                // A null rate is reset to 0 and no calculation is done.
                TaxSpinEdit.EditValue = 0;
                return;
            }


        }
        private void Sub_IVA(object sender, RoutedEventArgs e)
        {

            if (TaxSpinEdit.EditValue != null)
            {

                decimal iva;
                if (decimal.TryParse(TaxSpinEdit.EditValue.ToString(), out iva) && iva != 0)
                {
                    decimal val = Calc.Value;
                    if (val != 0)
                    {
                        // Takes out the tax that is already inside a gross value. With 121 and 21:
                        // 121*21/100 = 25.41, divided by 1.21 gives 21, and Sub then gives 100.
                        decimal amount = (val * iva / 100) / ((iva / 100) + 1);
                        // The keys are the reverse of Add_IVA's: a positive amount is subtracted,
                        // a negative one is added.
                        Calc.ButtonClickCommand.Execute(amount < 0 ? DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Add : DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Sub);

                        SendNumberToCalculator(Math.Abs(amount));
                        Calc.ButtonClickCommand.Execute(DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Equal);
                    }

                }
            }
            else
            {
                TaxSpinEdit.EditValue = 0;
                return;
            }

        }
        /// <summary>
        /// Calcula la comision a sumar o restar a la calculadora, descomponiendo el numero en digitos y 
        /// lamando a la countdadora para que utilice la cadena de digitos.\\
        /// Sino intentamos que la calculadora sea la que resuelva la suma(se la damos en una cadena) no funciona.
        /// </summary>
        /// <param name="d"></param>
        private void SendNumberToCalculator(decimal d)
        {
            // Pasar el resultado a una cadena y recorrer la cadena sacando los digitos,
            int i;
            // ToString follows the current culture, so the separator may be a comma or a point,
            // and both are handled below. For example, 12.5 is sent as 1, 2, DecimalSeparator, 5.
            string s = d.ToString();
            for (int x = 0; x < s.Length; x++)
            {
                if (int.TryParse(s[x].ToString(), out i))
                {
                    Calc.ButtonClickCommand.Execute(GetDigit(i));
                }
                else
                {
                    // Any other character, such as a minus sign or a group separator, is skipped.
                    if (s[x].ToString() == ","
                        || s[x].ToString() == ".")
                        Calc.ButtonClickCommand.Execute(DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.DecimalSeparator);
                }
            }

        }
        /// <summary>
        /// Nos devuelve el valor de tipo CalculatorStandardView>ButtonType
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        private DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType GetDigit(int n)
        {
            // 0 and any value outside 1–9 both map to Digit0.
            switch (n)
            {
                case 1: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit1;
                case 2: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit2;
                case 3: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit3;
                case 4: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit4;
                case 5: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit5;
                case 6: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit6;
                case 7: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit7;
                case 8: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit8;
                case 9: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit9;
                default: return DevExpress.Xpf.Editors.CalculatorStandardView.ButtonType.Digit0;

            }
        }
        /// <summary>
        /// Se llama cuando se marca uno de los items en el popup (con los tipos igic,iva...)
        /// para cerrar este y colocarlo en el editor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TaxSpinEdit_TaxSelected(object sender, SelectionChangedEventArgs e)
        {
            // Closes the popup only when a ListBox gets a non-null selection; a deselection leaves
            // it open.
            if (sender is ListBox && ((ListBox)sender).SelectedItem != null)
            {
                TaxSpinEdit.ClosePopupCommand.Execute(PopupCloseMode.Normal);
            }
        }
        /// <summary>
        /// Eventmethod, respond to click over sidepanel and change buttonglyph and open side panel
        /// </summary>
        public void SidePanel_Click(object sender, RoutedEventArgs e)
        {
            if (_sidePanelButton != null)
            {
                // The button starts as Left, so the first click switches it to Up and widens the
                // panel to 250, and the next click switches it back and shrinks it to 0.
                if (_sidePanelButton.GlyphKind == GlyphKind.Up)
                {
                    _sidePanelButton.GlyphKind = GlyphKind.Left;
                    // Starting from ActualWidth means that a click during a running animation
                    // continues from the current width instead of jumping.
                    _animationOpenSidePanel.From = new GridLength(SidePanel.ActualWidth);
                    SidePanel.BeginAnimation(ColumnDefinition.WidthProperty, _animationOpenSidePanel);
                }
                else if (_sidePanelButton.GlyphKind == GlyphKind.Left)
                {
                    _sidePanelButton.GlyphKind = GlyphKind.Up;
                    _animationCloseSidePanel.From = new GridLength(SidePanel.ActualWidth);
                    SidePanel.BeginAnimation(ColumnDefinition.WidthProperty, _animationCloseSidePanel);
                }
            }
        }
        #endregion


        /// <summary>
        /// Agregamos al titulo de la ventana, un boton que lo distingue para q pulsandolo, aumente.
        /// </summary>
        /// <param name="window"></param>
        public void AddWindowHeaderButton(Window window)
        {
            try
            {
                // Acts only when the panel has exactly four children. Once the button is inserted
                // there are five, so a second call adds no duplicate.
                if (LayoutHelper.FindElementByName(window, "stackPanel") is StackPanel elem && 
                    elem.Children.Count == 4 && elem.Children[0] is Button header)
                {
                    // The resource's content must be a ButtonEdit. A missing resource or a content
                    // of another type throws, and the catch below swallows it, leaving the header
                    // unchanged and _sidePanelButton as it was.
                    var sidePanelButton = (Button)FindResource("SidePanelButton");
                    _sidePanelButton = new ButtonInfo
                    {
                        GlyphKind = GlyphKind.Left,
                        Focusable = false
                    };
                    ((ButtonEdit)sidePanelButton.Content).Buttons.Add(_sidePanelButton);
                    // Sized as a square matching the height of the header's first button.
                    sidePanelButton.Height = header.Height;
                    sidePanelButton.Width = header.Height;
                    elem.Children.Insert(0, sidePanelButton);
                }
            }
            catch
            {
               
            }
        }
    }
}
