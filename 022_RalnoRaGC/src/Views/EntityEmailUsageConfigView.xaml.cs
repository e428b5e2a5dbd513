using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The e-mail usage configurations of an entity (its screen's EmailConfigs), each opened in
    /// EmailServerConfigView to be edited.
    /// </summary>
    public partial class EntityEmailUsageConfigView : UserControl
    {
        public EntityEmailUsageConfigView()
        {
            InitializeComponent();
        }

        private void OnEmailConfigDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(EmailConfigsListBox.SelectedItem is EmailConfigurationUsage usage))
                return;

            var editor = new EmailServerConfigView(usage);
            if (editor.ShowDialog() == true)
            {
                usage.Function = editor.ConfigurationUsage.Function;
                usage.EmailConfigurationId = editor.ConfigurationUsage.EmailConfigurationId;
                usage.Recipients = editor.ConfigurationUsage.Recipients;
                usage.Layout = editor.ConfigurationUsage.Layout;
                EmailConfigsListBox.Items.Refresh();
            }
        }
    }
}
