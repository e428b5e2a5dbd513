/*
 * XAML markup extension that returns Visible or Collapsed once, at load time, from a
 * VisibilityFlag combination checked against an attached debugger, the designer, SolroMex.IsDemo
 * and SolroMex.IsPT.
 */
using System.Windows.Markup;
using System.Diagnostics;
using System.Windows;
using RalnoRa.Utils;
using static RalnoRa.UI.Utils.Utils;

namespace RalnoRa.UI.Utils
{
    public class VisibleIn : MarkupExtension
    {
        VisibilityFlag _flag;

        public VisibleIn(VisibilityFlag flag)
        {
            _flag = flag;
        }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            Visibility result = Visibility.Collapsed;
            // Cases match exact flag combinations, not single bits. A combination that is not
            // listed, such as Debug with Portugal, falls to default and stays Collapsed.
            switch (_flag)
            {
                case VisibilityFlag.Debug:
                    if (Debugger.IsAttached || DesignMode.IsInDesignMode)
                        result = Visibility.Visible;
                    break;
                case VisibilityFlag.Debug | VisibilityFlag.NotDemo:
                    if ((Debugger.IsAttached || DesignMode.IsInDesignMode) && !SolroMex.IsDemo)
                        result = Visibility.Visible;
                    break;
                // Here the designer alone does not make the element visible, unlike the Portugal
                // and NotDemo cases, where design mode alone is enough.
                case VisibilityFlag.Debug | VisibilityFlag.Portugal | VisibilityFlag.NotDemo:
                    if ((Debugger.IsAttached || DesignMode.IsInDesignMode) && !SolroMex.IsDemo && SolroMex.IsPT)
                        result = Visibility.Visible;
                    break;
                case VisibilityFlag.Portugal:
                    if (SolroMex.IsPT || DesignMode.IsInDesignMode)
                        result = Visibility.Visible;
                    break;
                case VisibilityFlag.Portugal | VisibilityFlag.NotDemo:
                    if ((SolroMex.IsPT && !SolroMex.IsDemo) || DesignMode.IsInDesignMode)
                        result = Visibility.Visible;
                    break;
                case VisibilityFlag.NotDemo:
                    if (!SolroMex.IsDemo || DesignMode.IsInDesignMode)
                        result = Visibility.Visible;
                    break;
                default:
                    break;
            }

            return result;
        }
    }
}
