/*
 * Test window that moves several kinds of data between the application and the uiJson text box
 * through two ExportStuff helpers. Every button handler follows one pattern. When ExportRadio is
 * checked, the helper's export result replaces the text box contents. When ImportRadio is checked,
 * the current text is passed to the helper's import. When neither is checked, the user is asked to
 * choose an action. Any exception is caught per click and only its message is shown.
 */
using System;
using System.Windows;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ExportTestView.xaml
    /// </summary>
    public partial class ExportTestView : Window
    {
        /// <summary>
        /// Helper from RalnoRa.Utils; it serves extra tables, scripts, external connections,
        /// filters and views.
        /// </summary>
        RalnoRa.Utils.ExportStuff p1;
        /// <summary>
        /// Helper from RalnoRa.GC.Core.Utils; it serves dynamic reports, dynamic charts and extra
        /// table reports.
        /// </summary>
        RalnoRa.GC.Core.Utils.ExportStuff p2;
        public ExportTestView()
        {
            InitializeComponent();
           
            // Both helpers are built once here and reused by every click for the window's
            // lifetime.
            p1 = new RalnoRa.Utils.ExportStuff();
            p2 = new RalnoRa.GC.Core.Utils.ExportStuff();
        }

        private void ExtraFields_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, so a null state counts as unchecked. Export is
                // tested first, so it wins if both radios were somehow checked.
                if (ExportRadio.IsChecked.HasValue && ExportRadio.IsChecked.Value)
                {
                    // The returned text overwrites whatever the box held, which lets it be copied
                    // out or fed straight back to an import.
                    uiJson.Text = p1.ExportExtraTables();
                    MessageBox.Show("Concluido");
                    return;
                }
                if (ImportRadio.IsChecked.HasValue && ImportRadio.IsChecked.Value)
                {
                    // Import reads the box as it stands, whether typed, pasted or left from an
                    // earlier export of any kind.
                    p1.ImportExtraTables(uiJson.Text);
                    MessageBox.Show("Concluido");
                    return;
                }

                // Reached only when neither radio is checked; nothing is exported or imported.
                MessageBox.Show("Selecione ação");
            }
            catch (Exception ex)
            {
                // If the export call throws, the assignment never happens, so the box keeps its
                // previous text; only the message is shown, not the stack trace.
                MessageBox.Show(ex.Message);
            }
        }

        private void DynamicReports_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (ExportRadio.IsChecked.HasValue && ExportRadio.IsChecked.Value)
                {
                    // Export here passes GCReportType.Tree as an argument, while the matching
                    // import takes only the text.
                    uiJson.Text = p2.ExportDynamicReports(RalnoRa.Utils.GCReportType.Tree);
                    MessageBox.Show("Concluido");
                    return;
                }
                if (ImportRadio.IsChecked.HasValue && ImportRadio.IsChecked.Value)
                {
                    p2.ImportDynamicReports(uiJson.Text);
                    MessageBox.Show("Concluido");
                    return;
                }

                MessageBox.Show("Selecione ação");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void DynamicCharts_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (ExportRadio.IsChecked.HasValue && ExportRadio.IsChecked.Value)
                {
                    // Charts go through p2, the Core helper, like the report handlers above.
                    uiJson.Text = p2.ExportDynamicCharts();
                    MessageBox.Show("Concluido");
                    return;
                }
                if (ImportRadio.IsChecked.HasValue && ImportRadio.IsChecked.Value)
                {
                    p2.ImportDynamicCharts(uiJson.Text);
                    MessageBox.Show("Concluido");
                    return;
                }

                MessageBox.Show("Selecione ação");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ExtraReports_Click(object sender, RoutedEventArgs e)
        { 
            try
            {
                if (ExportRadio.IsChecked.HasValue && ExportRadio.IsChecked.Value)
                {
                    // Extra table reports use p2, while plain extra tables in ExtraFields_Click
                    // use p1.
                    uiJson.Text = p2.ExportExtraTablesReports();
                    MessageBox.Show("Concluido");
                    return;
                }
                if (ImportRadio.IsChecked.HasValue && ImportRadio.IsChecked.Value)
                {
                    p2.ImportExtraTablesReports(uiJson.Text);
                    MessageBox.Show("Concluido");
                    return;
                }

                MessageBox.Show("Selecione ação");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Scripts_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExportRadio.IsChecked.HasValue && ExportRadio.IsChecked.Value)
                {
                    // Scripts, external connections, filters and views below all go through p1.
                    uiJson.Text = p1.ExportScripts();
                    MessageBox.Show("Concluido");
                    return;
                }
                if (ImportRadio.IsChecked.HasValue && ImportRadio.IsChecked.Value)
                {
                    p1.ImportScripts(uiJson.Text);
                    MessageBox.Show("Concluido");
                    return;
                }

                MessageBox.Show("Selecione ação");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ExternConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExportRadio.IsChecked.HasValue && ExportRadio.IsChecked.Value)
                {
                    uiJson.Text = p1.ExportExternalConnections();
                    MessageBox.Show("Concluido");
                    return;
                }
                if (ImportRadio.IsChecked.HasValue && ImportRadio.IsChecked.Value)
                {
                    p1.ImportExternalConnections(uiJson.Text);
                    MessageBox.Show("Concluido");
                    return;
                }

                MessageBox.Show("Selecione ação");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExportRadio.IsChecked.HasValue && ExportRadio.IsChecked.Value)
                {
                    uiJson.Text = p1.ExportFilters();
                    MessageBox.Show("Concluido");
                    return;
                }
                if (ImportRadio.IsChecked.HasValue && ImportRadio.IsChecked.Value)
                {
                    p1.ImportFilters(uiJson.Text);
                    MessageBox.Show("Concluido");
                    return;
                }

                MessageBox.Show("Selecione ação");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Views_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ExportRadio.IsChecked.HasValue && ExportRadio.IsChecked.Value)
                {
                    uiJson.Text = p1.ExportViews();
                    // As in every handler, the success message is shown only after the helper call
                    // returns without throwing.
                    MessageBox.Show("Concluido");
                    return;
                }
                if (ImportRadio.IsChecked.HasValue && ImportRadio.IsChecked.Value)
                {
                    // The box text is passed on without any check of which export produced it.
                    p1.ImportViews(uiJson.Text);
                    MessageBox.Show("Concluido");
                    return;
                }

                MessageBox.Show("Selecione ação");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
