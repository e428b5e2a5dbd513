using System;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>The B2B console's general settings dialog (B2BGeneralSettingsViewModel); it closes once they are saved.</summary>
    public partial class B2BGeneralSettingsView : DXWindow
    {
        public B2BGeneralSettingsView()
        {
            InitializeComponent();
            var viewModel = new B2BGeneralSettingsViewModel();
            viewModel.CloseViewRequest += (s, e) => Close();
            Title = viewModel.Title;
            DataContext = viewModel;
        }
    }
}
