/*
 * Shows a modal dialog about a counter and document pair whose stored values disagree, and lets
 * the user ignore it, repair it automatically, or report it to support. The constructor keeps the
 * first pair from the list and makes the view its own DataContext, so the XAML binds to the
 * translated title and to the error text built from that pair. Each button closes the dialog with
 * a result, except a refused automatic repair, which leaves the dialog open.
 */
using System.Windows;
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using RalnoRa.Business;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for RectifyHeadersView.xaml
    /// </summary>
    public partial class RectifyHeadersView
    {
        #region Private properties

        List<System.Tuple<string, string>> _listDocNumber;
        private string _documentIdentifier;
        private string _counterIdentifier;

        #endregion Private properties
        
        #region Constructor

        public RectifyHeadersView(List<System.Tuple<string, string>> listDocNumber)
        {
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/database-update.png", IconPathType = System.UriKind.Absolute });

            _listDocNumber = listDocNumber;
            // The list must hold at least one entry, because an empty list makes this index throw.
            // Only the first pair feeds the message.
            _documentIdentifier = listDocNumber[0].Item1;
            _counterIdentifier = listDocNumber[0].Item2;

            InitializeComponent();
            DataContext = this;
        }

        #endregion

        #region Public properties

        public string WindowTitle
        {
            get { return Language.Translate(38504); }
        }

        public string MessageErrorDataBase
        {
            get { 
                // The counter goes into placeholder 0 and the document into placeholder 1. For a
                // first pair ("A", "B") the message receives "B" and then "A".
                return string.Format(Language.Translate(38508), _counterIdentifier, _documentIdentifier);
            }
        }

        #endregion

        private void buttonIgnore_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void buttonAutoRetify_Click(object sender, RoutedEventArgs e)
        {
            FixCountersManager manager = new FixCountersManager();
            if (manager.CanAutomaticRectifyCounters())
            {
                manager.RunScripts();
                RalnoRa.Framework.MessageDispatcher.ViewMessage(
                    Language.Translate(38504),
                    Language.Translate(38509));
                DialogResult = true;
            }
            else
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Stop,
                    Language.Translate(38504),                    
                    Language.Translate(38510));
                // Disabling the button stops repeated attempts while the dialog stays open for
                // Ignore or Send to Support.
                buttonAutoRetify.IsEnabled = false;
            }
        }

        private void buttonSendSupport_Click(object sender, RoutedEventArgs e)
        {
            Utils.ProgressDialog.ProgressDialog.Execute(Window.GetWindow(this), Language.Translate(35910), delegate
            {
                SupportViewModel viewModel = new SupportViewModel();
                viewModel.ProblemDescription = MessageErrorDataBase;
                // Reports the sub-partner name when a sub-partner key is set, and the partner name
                // otherwise.
                viewModel.Description = string.IsNullOrEmpty(SolroMex.SubPartnerKeyId) ? SolroMex.PartnerName : SolroMex.SubPartnerName;
                viewModel.Execute();
            });

            DialogResult = true;
        }
    }
}
