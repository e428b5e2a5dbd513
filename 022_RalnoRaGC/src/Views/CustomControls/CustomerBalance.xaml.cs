/*
 * Shows an entity's balance split into aging periods and lets the user copy it or ask for a
 * recalculation. Values come in through three dependency properties. The copy handler writes the
 * displayed labels and rounded amounts to the clipboard, and the recalculate handler forwards the
 * current balance to a bound command.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.LayoutControl;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.CustomControls
{
    public partial class CustomerBalance : LayoutControl
	{
        public CustomerBalance()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as attached properties, but this control reads and writes them through the
        /// instance wrappers below.
        /// </summary>
        public static readonly DependencyProperty EntityValueProperty = DependencyProperty.RegisterAttached("EntityValue", typeof(Entity), typeof(CustomerBalance), new PropertyMetadata());
        public static readonly DependencyProperty EntityBalanceProperty = DependencyProperty.RegisterAttached("EntityBalance", typeof(EntityBalance), typeof(CustomerBalance), new PropertyMetadata());
        public static readonly DependencyProperty ReCalculateEntityBalanceCommandProperty = DependencyProperty.RegisterAttached("ReCalculateEntityBalanceCommand", typeof(ICommand), typeof(CustomerBalance), new PropertyMetadata());

        public Entity EntityValue
        {
            get { return (Entity)GetValue(EntityValueProperty); }
            set { SetValue(EntityValueProperty, value); }
        }

        public EntityBalance EntityBalance
        {
            get { return (EntityBalance)GetValue(EntityBalanceProperty); }
            set { SetValue(EntityBalanceProperty, value); }
        }

        public ICommand ReCalculateEntityBalanceCommand
        {
            get { return (ICommand)GetValue(ReCalculateEntityBalanceCommandProperty); }
            set { SetValue(ReCalculateEntityBalanceCommandProperty, value); }
        }

        #region Commands
        private void uiCustomerBalanceCopyClipBoard(object sender, RoutedEventArgs e)
        {
            // With no balance loaded there is nothing to copy.
            if (EntityBalance == null) return;

            try
            {
                // Runs the clipboard write on the application's UI thread, since the clipboard
                // needs that thread's apartment.
                Application.Current.Dispatcher.Invoke(() =>
                { 
                    // Each line is label, colon, amount and currency symbol. Amounts are rounded
                    // to the current currency's decimal places, away from zero, so with 0 places
                    // 2.5 becomes 3. Points are formatted with no decimals. A null label Content
                    // contributes empty text.
                    Clipboard.SetText(
                    uiCustomerBalance2TotalLabel.Content?.ToString()  + ": " +Math.Round(EntityBalance.Balance, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero)  + " " + GlobalVars.GlobalActualCurrency.Symbol + "\r\n" +
                    uiCustomerUnexpiredLabel.Content?.ToString() + ": " + Math.Round(EntityBalance.Unexpired, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero)  + " " + GlobalVars.GlobalActualCurrency.Symbol + "\r\n" +
                    uiCustomerBalanceM30Label.Content?.ToString() + ": " + Math.Round(EntityBalance.Period1, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero)  + " " + GlobalVars.GlobalActualCurrency.Symbol + "\r\n" +
                    uiCustomerBalance30To60Label.Content?.ToString() + ": " + Math.Round(EntityBalance.Period2, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero)  + " " + GlobalVars.GlobalActualCurrency.Symbol + "\r\n" +
                    uiCustomerBalance60To90Label.Content?.ToString() + ": " + Math.Round(EntityBalance.Period3, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero)  + " " + GlobalVars.GlobalActualCurrency.Symbol + "\r\n" +
                    uiCustomerBalanceM90Label.Content?.ToString() + ": " + Math.Round(EntityBalance.Period4, GlobalVars.GlobalActualCurrency.DecimalPlaces, MidpointRounding.AwayFromZero)  + " " + GlobalVars.GlobalActualCurrency.Symbol + "\r\n" +
                    "----------------------\r\n" +
                    uiCustomerPoints.Content?.ToString() + ": " + string.Format("{0:0}", EntityBalance.PointsBalance) + "\r\n"
                    );
                });
            }
            catch (Exception) {}
        }

        private void ReCalculateEntityBalance(object sender, RoutedEventArgs e)
        {
            if (ReCalculateEntityBalanceCommand != null)
            {
                // Does nothing when no command is bound. Otherwise the parameter names the
                // EntityBalance type and carries the current balance in ExtraData.
                ReCalculateEntityBalanceCommand.Execute(new CommandParameter(typeof(EntityBalance)) { ExtraData = EntityBalance });
            }
        }
        #endregion
    }      
}
