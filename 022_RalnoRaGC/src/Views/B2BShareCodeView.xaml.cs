using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>The B2B console's share code dialog (B2BShareCodeViewModel).</summary>
    public partial class B2BShareCodeView : DXWindow
    {
        public B2BShareCodeView()
        {
            InitializeComponent();
            Title = Language.Translate(46601, string.Empty);
            DataContext = new B2BShareCodeViewModel();
        }
    }
}
