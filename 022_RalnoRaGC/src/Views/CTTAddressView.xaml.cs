/*
 * A dialog that lists candidate addresses and lets the user pick a street. It uses itself as data
 * context, so the XAML binds to its street list and its SelectedStreet property. Confirming sets
 * DialogResult to true through the apply button, a double-click in the list, or Return while the
 * apply button has focus. Escape or the exit button sets it to false.
 */
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Business.AddressSearch;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica interna para CTTAddressView.xaml
    /// </summary>
    public partial class CTTAddressView : DXWindow
    {
        private List<EnderecoCTT> _enderecoCTTs;
        private String _selectedStreet;

        public CTTAddressView(List<EnderecoCTT> listEnderecoCTT)
        {
            // The tool window helper is created before InitializeComponent and gives the window
            // its address book icon.
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/address_book.png",
                IconPathType = UriKind.Absolute,
            });

            InitializeComponent();
            _enderecoCTTs = listEnderecoCTT;
            // The dialog is its own binding source, so the XAML binds straight to ListStreets and
            // SelectedStreet.
            this.DataContext = this;
        }

        public EnderecoCTT EnderecoCTT
        {
            // Returns the first address, or null when the list is empty.
            get { return _enderecoCTTs.FirstOrDefault(); }
        }

        public List<EnderecoCTT> listEnderecoCTT
        {
            get { return _enderecoCTTs; }
        }

        public List<String> ListStreets
        {
            // A new list of street names is projected on each read, in the same order as the
            // addresses.
            get { return _enderecoCTTs.Select(x => x.Arruamento).ToList(); }
        }

        public String SelectedStreet
        {
            get { return _selectedStreet; }
            // No change notification is raised; the value is set by the binding and read by the
            // caller after the dialog closes.
            set { _selectedStreet = value; }
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The focused element is saved before focus moves, so the check below tests the
                // control that had focus when Return was pressed.
                UIElement UIElementIsFocused = Keyboard.FocusedElement as UIElement;

                RalnoRa.GC.Utils.Utils.FocusNext();

                // Se o controlo atualmente com foco for o botão ok dá-se como igual ao pressionar o botão do rato neste.
                if (UIElementIsFocused is ImageButton && ((ImageButton)UIElementIsFocused).Name == "btApply")
                {
                    this.DialogResult = true;
                    return;
                }
                // For any other focused control, Return only moves focus and is marked handled so
                // it does nothing else.
                e.Handled = true;
            }
            // Cancelar
            else if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }
        }

        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ListBoxStreets_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
