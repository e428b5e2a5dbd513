/*
 * Supplies WPF binding converters for a DevExpress grid. The first pair turn a row's indicator
 * state and its error and warning texts into flags and a validation error object. The next pair
 * produce the row indicator's number or label and widen the indicator column to fit that label.
 * The last pair map ObjectStatus flags to row brushes. Each converter reads its inputs by position
 * in the values array and falls back to a default (false, empty string, empty error or null) when
 * the count or types don't match.
 */
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Grid;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using RalnoRa.Utils;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils
{
    public class GridControlErrorIndicatorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values as [IndicatorState, error text, warning text] and a parameter naming the
        /// indicator part to test, and returns a boxed bool. Any other parameter or malformed input
        /// gives false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Boolean lcRetVal = false;

            if (values != null && values.Length == 3 && values[0] != null && values[0] is IndicatorState && parameter != null && parameter is string)
            {
                IndicatorState lcParIndicatorState = (IndicatorState)values[0];
                String lcParameter = parameter.ToString();

                switch (lcParameter)
                {
                    case "Error":
                    case "FocusedError":
                        // A state already equal to the parameter (Error or FocusedError) counts
                        // whatever the text. Otherwise a plain or focused row is flagged only when
                        // it carries a non-empty error text; for example, parameter FocusedError,
                        // state Focused and values[1] "Required" give true.
                        if (lcParameter == lcParIndicatorState.ToString())
                        {
                            lcRetVal = true;
                        }
                        else if ((lcParameter == "Error" && lcParIndicatorState == IndicatorState.None) || (lcParameter == "FocusedError" && lcParIndicatorState == IndicatorState.Focused))
                        {
                            lcRetVal = values[1] != null && values[1] is string && String.IsNullOrEmpty(values[1].ToString()) == false;
                        }
                        break;
                    case "Warning":
                    case "FocusedWarning":
                        // No IndicatorState value is checked here, so warnings are flagged from
                        // the warning text alone, and only on None rows (Warning) or Focused rows
                        // (FocusedWarning). An Error state therefore never shows the warning mark.
                        if ((lcParameter == "Warning" && lcParIndicatorState == IndicatorState.None) || (lcParameter == "FocusedWarning" && lcParIndicatorState == IndicatorState.Focused))
                        {
                            lcRetVal = values[2] != null && values[2] is string && String.IsNullOrEmpty(values[2].ToString()) == false;
                        }
                        break;
                    case "ToolTip":
                        // A tooltip is wanted whenever there is an error state or either text is
                        // non-empty.
                        if (lcParIndicatorState == IndicatorState.Error || lcParIndicatorState == IndicatorState.FocusedError)
                        {
                            lcRetVal = true;
                        }
                        else
                        {
                            lcRetVal = (values[1] != null && values[1] is string && String.IsNullOrEmpty(values[1].ToString()) == false) ||
                                (values[2] != null && values[2] is string && String.IsNullOrEmpty(values[2].ToString()) == false);
                        }
                        break;
                }
            }

            return lcRetVal;
        }

        /// <summary>
        /// ConvertBack returns null in every converter in this file, so each one works in one
        /// direction only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class ErrorContentToTypeConverter : IMultiValueConverter
    {
        /// <summary>
        /// Builds the row's validation error by priority. A passed BaseValidationError with
        /// non-empty string content is returned as is; otherwise a non-empty error text becomes a
        /// Critical error, then a non-empty warning text becomes a Warning, and anything else gives
        /// an empty BaseValidationError.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null && values.Length == 3)
            {
                if (values[0] != null && values[0] is BaseValidationError && ((BaseValidationError)values[0]).ErrorContent != null && ((BaseValidationError)values[0]).ErrorContent is string && String.IsNullOrEmpty(((BaseValidationError)values[0]).ErrorContent.ToString()) == false) //Class específica
                {
                    return (BaseValidationError)values[0];
                }
                else if (values[1] != null && values[1] is string && String.IsNullOrEmpty(values[1].ToString()) == false) //Montar Erro
                {
                    string lcErroText = values[1].ToString();

                    if (String.IsNullOrEmpty(lcErroText) == false)
                    {
                        return new BaseValidationError(lcErroText, new Exception(lcErroText), ErrorType.Critical);
                    }
                }
                else if (values[2] != null && values[2] is string) //Montar Warning
                {
                    string lcWarningText = values[2].ToString();

                    if (String.IsNullOrEmpty(lcWarningText) == false)
                    {
                        return new BaseValidationError(lcWarningText, new Exception(lcWarningText), ErrorType.Warning);
                    }
                }
            }


            return new BaseValidationError();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class RowIndicatorNumber : IMultiValueConverter
    {
        /// <summary>
        /// Values are [row handle, TableView, optional RowData]. Returns a one-based number as
        /// text, or an empty string when the first two are missing or of the wrong type.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            String lcRetVal = String.Empty;

            if (values != null && values.Length > 1 && values[0] != null && values[0] is int && values[1] != null && values[1] is TableView)
            {
                // No ORMER para país principal, conta todos os registros (antes em algunas situações deixava contar os detalhes)
                TableView lcPkView = (TableView)values[1];
               
                if (values.Length > 2 && values[2] != null && values[2] is RowData)
                {
                    // A negative master row handle means the row's grid has no master row, so the
                    // row shows its own handle plus one (handle 0 shows "1"). Inside a detail grid
                    // every row shows its master row's number instead; for example, master handle
                    // 4 shows "5".
                    if (((GridControl)((RowData)values[2]).View.DataControl).GetMasterRowHandle() < 0)
                    {   
                       lcRetVal = (((int)values[0]) + 1).ToString();                        
                    }
                    else
                    {
                        lcRetVal = (((GridControl)((RowData)values[2]).View.DataControl).GetMasterRowHandle() + 1).ToString();
                    }
                }
                else
                {   
                    // Without RowData the handle alone decides the number.
                    lcRetVal = (((int)values[0]) + 1).ToString();
                }
            }

            return lcRetVal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
    
    public class RowIndicatorLabelAndWidth : IMultiValueConverter
    {
        /// <summary>
        /// Values are [row handle, GridControl] and the parameter is the member name to display.
        /// Returns that member's value from the row object and, as a side effect, widens the view's
        /// IndicatorWidth to fit it.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Object lcRetVal = "";

            if (values != null && values.Length == 2 && values[0] != null && values[0] is int && values[1] != null && values[1] is GridControl && parameter != null && parameter is string)
            {
                int lcRowHandle = (int)values[0];
                double lcDesiredWidth = 20;

                GridControl lcPkGridControl = (GridControl)values[1];

                /*  Esse bloco de código aqui, busca que é preciso chamar a propriedade valor de uma linha a ser exibida no painel de indicador.  */

                try
                {
                    // Failures while fetching the row or its value are swallowed, leaving the
                    // result as the empty string.
                    object lcRowObject = lcPkGridControl.GetRow(lcRowHandle);

                    if(lcRowObject != null)
                    {
                        // If this yields null, the measurement below is skipped and the width
                        // stays at its 20 default unless the current width is larger.
                        lcRetVal = lcRowObject.GetType().GetValue(parameter.ToString(), lcRowObject);
                    }
                }
                catch
                {
                }

                /*  Esse bloco de código aqui, busca calcular a laguna que cada indicador precisa ter para acomodar totalmente o valor do texto a ser exibido.  */
                if (lcPkGridControl.View is TableView)
                {
                    TableView lcTableView = (TableView)lcPkGridControl.View;

                    if (lcRetVal != null)
                    {
                        try
                        {
                            // The width is the label measured in the view's own font family,
                            // style, weight, stretch and size, plus 10; a label measuring 35 gives
                            // 45. A failed measurement keeps the 20 default.
                            lcDesiredWidth = new FormattedText(
                                lcRetVal.ToString(),
                                CultureInfo.CurrentUICulture,
                                System.Windows.FlowDirection.LeftToRight,
                                new Typeface(
                                    (System.Windows.Media.FontFamily)lcTableView.GetValue(System.Windows.Documents.TextElement.FontFamilyProperty),
                                    (System.Windows.FontStyle)lcTableView.GetValue(System.Windows.Documents.TextElement.FontStyleProperty),
                                    (System.Windows.FontWeight)lcTableView.GetValue(System.Windows.Documents.TextElement.FontWeightProperty), 
                                    (System.Windows.FontStretch)lcTableView.GetValue(System.Windows.Documents.TextElement.FontStretchProperty)),
                                    (double)lcTableView.GetValue(System.Windows.Documents.TextElement.FontSizeProperty),
                                    System.Windows.Media.Brushes.Black
                                ).Width + 10; // O + 10 é o tamanho do espaçamento dos texto;
                            
                        }
                        catch
                        {
                        }
                    }

                    // The indicator only grows: a current width of 60 beats a desired 45, so a
                    // short label never narrows a column already widened for a longer one.
                    if (lcTableView.IndicatorWidth > lcDesiredWidth)
                    {
                        lcDesiredWidth = lcTableView.IndicatorWidth;
                    }

                    // Writing only on change avoids setting the property on every conversion when
                    // the width already fits.
                    if (lcTableView.IndicatorWidth != lcDesiredWidth)
                    {
                        lcTableView.IndicatorWidth = lcDesiredWidth;
                    }
                }
            }

            return lcRetVal;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class ObjectStatusRowBackgroundColorConverter : IValueConverter
    {
        /// <summary>
        /// Picks a row background from ObjectStatus flags. The checks run in a fixed priority, so
        /// the first matching flag wins; for example, Alert|Test gives Red. Returns null for input
        /// that is not an ObjectStatus or when no listed flag is set.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is ObjectStatus)
            {
                ObjectStatus lcObjectStatus = (ObjectStatus)value;

                if ((lcObjectStatus & ObjectStatus.Alert) == ObjectStatus.Alert)
                {
                    return System.Windows.Media.Brushes.Red;
                }
                else if ((lcObjectStatus & ObjectStatus.SubGroupAlert) == ObjectStatus.SubGroupAlert)
                {
                    return System.Windows.Media.Brushes.Orange;
                }
                else if ((lcObjectStatus & ObjectStatus.Test) == ObjectStatus.Test)
                {
                    return System.Windows.Media.Brushes.LightBlue;
                }
                else if ((lcObjectStatus & ObjectStatus.Pro) == ObjectStatus.Pro)
                {
                    return System.Windows.Media.Brushes.LightGreen;
                }
                else if ((lcObjectStatus & ObjectStatus.Stable) == ObjectStatus.Stable)
                {
                    return System.Windows.Media.Brushes.SeaGreen;
                }
                else if ((lcObjectStatus & ObjectStatus.Development) == ObjectStatus.Development)
                {
                    return System.Windows.Media.Brushes.LightSkyBlue;
                }
                else if ((lcObjectStatus & ObjectStatus.ImageDefault) == ObjectStatus.ImageDefault)
                {
                    return System.Windows.Media.Brushes.Orange;
                }

            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    public class ObjectStatusRowForegroundColorConverter : IValueConverter
    {
        /// <summary>
        /// Uses the same first-match priority for the foreground, but also checks Editado and
        /// VERIFICADA, which the background ignores. Here Alert|Test gives Blue.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is ObjectStatus)
            {
                ObjectStatus lcObjectStatus = (ObjectStatus)value;

                if ((lcObjectStatus & ObjectStatus.Alert) == ObjectStatus.Alert)
                {
                    return System.Windows.Media.Brushes.Blue;
                }
                else if ((lcObjectStatus & ObjectStatus.SubGroupAlert) == ObjectStatus.SubGroupAlert)
                {
                    return System.Windows.Media.Brushes.Green;
                }
                else if ((lcObjectStatus & ObjectStatus.Test) == ObjectStatus.Test)
                {
                    return System.Windows.Media.Brushes.Red;
                }
                else if ((lcObjectStatus & ObjectStatus.Pro) == ObjectStatus.Pro)
                {
                    return System.Windows.Media.Brushes.DarkGreen;
                }
                else if ((lcObjectStatus & ObjectStatus.Stable) == ObjectStatus.Stable)
                {
                    return System.Windows.Media.Brushes.White;
                }
                else if ((lcObjectStatus & ObjectStatus.Editado) == ObjectStatus.Editado)
                {
                    return System.Windows.Media.Brushes.Red;
                }
                else if ((lcObjectStatus & ObjectStatus.VERIFICADA) == ObjectStatus.VERIFICADA)
                {
                    return System.Windows.Media.Brushes.DarkGreen;
                }
                else if ((lcObjectStatus & ObjectStatus.Development) == ObjectStatus.Development)
                {
                    return System.Windows.Media.Brushes.DarkBlue;
                }
                else if ((lcObjectStatus & ObjectStatus.ImageDefault) == ObjectStatus.ImageDefault)
                {
                    return System.Windows.Media.Brushes.Black;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
