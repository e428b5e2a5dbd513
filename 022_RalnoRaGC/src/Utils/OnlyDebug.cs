/*
 * A markup extension that returns Visible in the designer or when SpecialSettings.IsBetaTester is
 * set, and Collapsed otherwise.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using static RalnoRa.GC.Utils.Utils;

namespace RalnoRa.GC.Utils
{
    public class OnlyDebug : MarkupExtension
    {
        public OnlyDebug() { }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (DesignMode.IsInDesignMode || RalnoRa.Utils.GlobalVars.SpecialSettings.IsBetaTester)
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }
    }
}
