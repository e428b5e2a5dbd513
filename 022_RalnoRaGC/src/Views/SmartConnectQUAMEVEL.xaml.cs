/*
 * User control that loads its layout and fills three editors with a password, an email and a
 * telephone number.
 */
using System.Windows.Controls;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for SmartConnectQUAMEVEL.xaml
    /// </summary>
    public partial class SmartConnectQUAMEVEL : UserControl
    {
        public SmartConnectQUAMEVEL(string password, string email, string telephone)
        {
            InitializeComponent();
            // These editors are created by InitializeComponent, so they must be assigned after
            // that call.
            SmartConnectPasswordValue.EditValue = password;
            QUAMEVELEmail.EditValue = email;
            QUAMEVELTelephone.EditValue = telephone;
        }
    }
}
