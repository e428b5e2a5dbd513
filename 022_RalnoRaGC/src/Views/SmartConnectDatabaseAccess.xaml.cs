/*
 * User control that loads its layout and binds it to the external-access object it is given.
 */
using System.Windows.Controls;
using RalnoRa.Entities;
using ExternalAccessHelper = RalnoRa.Entities.ExternalAccessBE;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for SmartConnectDatabaseAccess.xaml
    /// </summary>
    public partial class SmartConnectDatabaseAccess : UserControl
    {
        public SmartConnectDatabaseAccess(ref ExternalAccessHelper _extAccess)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the XAML bindings resolve against the passed
            // object.
            DataContext = _extAccess;
        }
    }
}
