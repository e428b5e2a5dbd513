/*
 * Lets the user pick a street from a list of address records inside a host dialog, and closes that
 * dialog with a true or false result.
 */
using DevExpress.Xpf.Core;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;

namespace RalnoRa.UI.Views.CustomControls
{
    public partial class CTTAddressView : UserControl
    {
        DXWindow _window;
        List<EnderecoCTT> _enderecoCTTs;
        string _selectedStreet;

        public CTTAddressView(DXWindow window, List<EnderecoCTT> enderecoCTTs)
        {
            _window = window;
            // The host window is changed as well as stored: it is sized to this control and locked
            // at that size.
            _window.SizeToContent = SizeToContent.WidthAndHeight;
            _window.ResizeMode = ResizeMode.NoResize;
            _enderecoCTTs = enderecoCTTs; 
            InitializeComponent();
        }

        public EnderecoCTT EnderecoCTT
        {
            // Returns the first record, or null for an empty list; it does not depend on
            // SelectedStreet.
            get { return _enderecoCTTs.FirstOrDefault(); }
        }

        public List<EnderecoCTT> EnderecoCTTs
        {
            get { return _enderecoCTTs; }
        }

        public List<string> ListStreets
        {
            // Builds a new list on each read, with one entry per record and duplicates kept.
            get { return _enderecoCTTs.Select(x => x.Arruamento).ToList(); }
        }

        public string SelectedStreet
        {
            get { return _selectedStreet; }
            set { _selectedStreet = value; }
        }

        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            _window.DialogResult = true;
        }

        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            _window.DialogResult = false;
        }

        private void ListBoxStreets_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a street acts the same as Apply and closes the dialog with a true
            // result.
            _window.DialogResult = true;
        }
    }
}
