using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The panels of a view (the ribbon's "PanelConfig"; CrmView and InterventionDialogView open
    /// it too): each panel of the view's dock layout shown or closed by its check; OK stores the
    /// view's layout, "default" restores the layout the view was built with.
    /// </summary>
    public partial class ViewConfigView : DXWindow
    {
        private readonly IViewConfig _viewConfig;
        private bool _modal;

        public ViewConfigView(IViewConfig viewConfig)
        {
            InitializeComponent();
            _viewConfig = viewConfig;
            Title = viewConfig.ViewModelBase?.Title;
            DockLayoutManager layout = viewConfig.DockLayoutManager as DockLayoutManager;
            if (layout != null)
                Panels.ItemsSource = layout.GetItems().OfType<LayoutPanel>().Select(x => new CheckBox { Content = x.Caption ?? x.Name, IsChecked = !x.Closed, Tag = x }).ToList();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox check in Panels.Items.OfType<CheckBox>())
                ((LayoutPanel)check.Tag).Closed = check.IsChecked != true;
            _viewConfig.SaveSettings();
            Done();
        }

        private void RestoreDefault_Click(object sender, RoutedEventArgs e)
        {
            _viewConfig.LoadSettings(LoadSettingsMode.RestoreDefault);
            Done();
        }

        /// <summary>The main window opens it modeless while the panels are locked: only a dialog has a result.</summary>
        public new bool? ShowDialog()
        {
            _modal = true;
            return base.ShowDialog();
        }

        private void Done()
        {
            if (_modal)
                DialogResult = true;
            else
                Close();
        }
    }
}
