using System.Windows.Controls;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PaymentDetailsPanelView.xaml
    /// </summary>
    public partial class PaymentDetailsPanelView // class just for xaml
    {
        #region [ Constructors. ]

        /// <summary>
        /// This panel has no code-behind logic; its list is defined entirely in XAML.
        /// </summary>
        public PaymentDetailsPanelView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
