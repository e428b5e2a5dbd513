/*
 * Modal dialog that imports the embedded car_repair bundle as soon as it is shown. After the
 * window loads, it finds the bundle among the assembly's manifest resources and hands the stream
 * to BundleManager on a BackgroundWorker. Progress feeds the progress bar, and on completion the
 * dialog shows the result. The close button sets DialogResult from _wasImported, which is what
 * ExportManagerEntryPoint.ExecuteImport checks before restarting.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using RalnoRa.UI.Utils;
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.GC.Auto
{
    /// <summary>
    /// Interaction logic for ImportDialog.xaml
    /// </summary>
    public partial class ImportDialog : DXWindow
    {
        /// <summary>
        /// Becomes true only when the worker finishes without an error. Button_Click turns it into
        /// the dialog result.
        /// </summary>
        private bool _wasImported;

        public ImportDialog()
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/zip.png",
                IconPathType = UriKind.Absolute
            });

            InitializeComponent();

            // The close button stays hidden until the worker reports completion, so it cannot end
            // the dialog in the middle of an import.
            uiClose.Visibility = Visibility.Collapsed;



            this.Loaded += ImportDialog_Loaded;
        }

        private void ImportDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first so the import starts at most once, even if Loaded fires again.
            this.Loaded -= ImportDialog_Loaded;

            Stream stream = null;
            try
            {
                var p = Path.GetFullPath("..//..//bundle//");

                Assembly asm = Assembly.GetExecutingAssembly();
                string[] names = asm.GetManifestResourceNames();
                string resource = string.Empty;
                // Looks for an exact resource name. When no name matches, resource stays empty,
                // and the stream lookup below either throws into the catch or leaves the stream
                // null, so no import starts.
                for (int i = 0; i < names.Count(); i++)
                {
                    if (names[i].Equals("RalnoRa.GC.Auto.Bundle.car_repair.zip"))
                    {
                        resource = names[i];
                        break;
                    }
                }
                stream = asm.GetManifestResourceStream(resource);
            }
            catch (Exception ex)
            {
                uiText.Text = string.Format("Não foi possível importar:\n {0}", ex.Message);
                _wasImported = false;
                Log.Write(ex);
            }
            if (stream != null)
            {
                uiText.Text = "A importar, por favor aguarde...";
                uiProgressBar.Maximum = 100;

                // Queued at ContextIdle, so the worker starts after pending UI work at higher
                // priority. Because the worker starts from the UI thread, its ProgressChanged and
                // RunWorkerCompleted handlers run on that thread.
                uiProgressBar.Dispatcher.Invoke(new Action(() =>
                {
                    //Import
                    BackgroundWorker bw = new BackgroundWorker();

                    // this allows our worker to report progress during work
                    bw.WorkerReportsProgress = true;

                    // what to do in the background thread
                    bw.DoWork += new DoWorkEventHandler(bw_DoWork);

                    // what to do when worker completes its task (notify the user)
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

                    // For progress changed
                    bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);

                    bw.RunWorkerAsync(stream);
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }

        }

        /// <summary>
        /// Runs on the background thread. BundleManager receives the worker so it can report
        /// progress. An exception thrown by Import reaches bw_RunWorkerCompleted as e.Error.
        /// </summary>
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BundleManager manager = new BundleManager((BackgroundWorker)sender);
            manager.Import((Stream)e.Argument);
        }

        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            uiProgressBar.Dispatcher.Invoke(new Action(() => uiProgressBar.Value = e.ProgressPercentage));
        }

        /// <summary>
        /// The close button is shown on both outcomes. On success the bar is forced to 100 in case
        /// the last progress report was lower.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            uiClose.Visibility = Visibility.Visible;
            if (e.Error != null)
            {
                uiText.Text = string.Format("Não foi possível importar:\n {0}", e.Error.Message);
                _wasImported = false;
            }
            else
            {
                uiText.Text = "Importado com sucesso.\nA Aplicação irá reiniciar para aplicar as definições";
                uiProgressBar.Dispatcher.Invoke(new Action(() => uiProgressBar.Value = 100));
                _wasImported = true;
            }
        }

        /// <summary>
        /// In WPF, setting DialogResult closes a modal window and becomes the return value of
        /// ShowDialog.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_wasImported)
                DialogResult = true;
            else
                DialogResult = false;
        }

        private void ShowOpenFileDialog()
        {
        }
    }
}
