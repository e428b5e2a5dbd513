using System.Windows.Controls;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The customer screen's contacts tab: the contacts of the customer shown (the screen's Customer.ContactList).
    /// </summary>
    public partial class EntityContactsUC : UserControl
    {
        public EntityContactsUC()
        {
            InitializeComponent();
        }
    }
}
