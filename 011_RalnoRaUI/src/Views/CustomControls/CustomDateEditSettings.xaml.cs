/*
 * Editor settings whose bindings resolve against the settings object itself, as its own
 * DataContext.
 */
using DevExpress.Xpf.Editors.Settings;

namespace RalnoRa.UI.Views.CustomControls
{
    public partial class CustomDateEditSettings : PopupBaseEditSettings
    {
        public CustomDateEditSettings()
        {
            this.DataContext = this;
            InitializeComponent();
        }
    }
}
