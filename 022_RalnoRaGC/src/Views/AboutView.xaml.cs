using System.Reflection;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The "About" screen (AboutViewModel): the program's version, the licence's number and the licensed client.
    /// </summary>
    public partial class AboutView : ScreenViewBase, IView<AboutViewModel>
    {
        public AboutView(AboutViewModel viewModel)
            : base(viewModel)
        {
            InitializeComponent();

            uiVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            uiLicence.Text = SolroMex.Number;
            uiClient.Text = SolroMex.ClientFiscalName;
        }

        public new AboutViewModel ViewModel
        {
            get { return (AboutViewModel)base.ViewModel; }
        }
    }
}
