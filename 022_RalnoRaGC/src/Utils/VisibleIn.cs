/*
 * A markup extension that turns a VisibilityFlag combination into Visible or Collapsed. It decides
 * from whether a debugger is attached, design mode, and the SolroMex IsPT and IsDemo flags.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using static RalnoRa.GC.Utils.Utils;
using VisibilityFlag = RalnoRa.UI.Utils.VisibilityFlag;

namespace RalnoRa.GC.Utils
{
    public class VisibleIn : MarkupExtension
    {
        private VisibilityFlag _flag;

        public VisibleIn(VisibilityFlag flag)
        {
            _flag = flag;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Visibility visibility = Visibility.Collapsed;
            // The switch matches exact flag combinations. A combination without a case, such as
            // Debug with Portugal alone, stays Collapsed.
            switch (_flag)
            {
                case (VisibilityFlag.Debug):
                    if (System.Diagnostics.Debugger.IsAttached || DesignMode.IsInDesignMode)
                    {
                        visibility = Visibility.Visible;
                    }
                    break;
                // Here design mode does not override the demo check: even in the designer a demo
                // build stays Collapsed.
                case (VisibilityFlag.Debug | VisibilityFlag.NotDemo):
                    if (System.Diagnostics.Debugger.IsAttached || DesignMode.IsInDesignMode)
                    {
                        if (!RalnoRa.Utils.SolroMex.IsDemo)
                        {
                            visibility = Visibility.Visible;
                        }
                    }
                    break;
                case (VisibilityFlag.Portugal):
                    if (RalnoRa.Utils.SolroMex.IsPT || DesignMode.IsInDesignMode)
                    {
                        visibility = Visibility.Visible;
                    }
                    break;
                case (VisibilityFlag.Portugal | VisibilityFlag.NotDemo):
                    // Unlike the Debug combinations, design mode on its own is enough to show the
                    // element here.
                    if ((RalnoRa.Utils.SolroMex.IsPT && !RalnoRa.Utils.SolroMex.IsDemo) || DesignMode.IsInDesignMode)
                    {
                        visibility = Visibility.Visible;
                    }
                    break;
                // In this combination every condition must hold: a debugger or the designer, not a
                // demo build, and IsPT.
                case (VisibilityFlag.Debug | VisibilityFlag.Portugal | VisibilityFlag.NotDemo):
                    if (System.Diagnostics.Debugger.IsAttached || DesignMode.IsInDesignMode)
                    {
                        if (!RalnoRa.Utils.SolroMex.IsDemo && RalnoRa.Utils.SolroMex.IsPT)
                        {
                            visibility = Visibility.Visible;
                        }
                    }
                    break;
                case (VisibilityFlag.NotDemo):
                    if (!RalnoRa.Utils.SolroMex.IsDemo || DesignMode.IsInDesignMode)
                    {
                        visibility = Visibility.Visible;
                    }
                    break;
            }

            return visibility;
        }
    }
}
