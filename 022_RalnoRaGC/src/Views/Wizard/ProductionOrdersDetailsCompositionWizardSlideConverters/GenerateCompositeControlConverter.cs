/*
 * Builds a composite-info user control from a wizard's POInfo binding value. It stores both the
 * event args and the new control back on that POInfo. Any other value yields null, and ConvertBack
 * always returns null.
 */
using System;
using System.Globalization; 
using System.Windows;
using System.Windows.Data;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.GC.Views.UserControls;
using RalnoRa.License;
using RalnoRa.UI;
using RalnoRa.Utils;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Wizard.ProductionOrdersDetailsCompositionWizardSlideConverters
{
    public class GenerateCompositeControlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is ProductionOrders_From_NE_WizardManager.POInfo)
            {
                var PoInfo = (ProductionOrders_From_NE_WizardManager.POInfo)value;
                // The item is looked up in the global item dictionary by the settings' KeyId, and
                // editing after validation is switched off for this control.
                PoInfo.Args = new ItemCompositeInfoEventArgs()
                {
                    Item = GlobalVars.GlobalDictionaryItems[PoInfo.Settings.KeyId],
                    AllowEditAfterValidated = false
                };
                // Each conversion creates a fresh control and overwrites any control already
                // stored on the POInfo.
                PoInfo.Control = new CompositeInfoUC(PoInfo.Args, true);
                return PoInfo.Control;
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
