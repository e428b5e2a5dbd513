/*
 * Dialog that runs a database fix script chosen by numeric id and protected by a password.
 * Execute_Click checks the id and password text, parses the id, and passes both to an
 * XDFixProvider on the current database. Each result maps to its own message. Only Sucess sets
 * DialogResult to true, and Cancel sets it to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Utils;

using DevExpress.Xpf.NavBar;
using DevExpress.Xpf.Core;

namespace RalnoRa.GC.Views
{
    public partial class XDFixView : DXWindow
    {
        public XDFixView()
        {
            DXToolWindow toolWindow = new DXToolWindow(this,
                new DXToolWindowStyle()
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/database-script.png",
                    IconPathType = UriKind.Absolute
                });
            InitializeComponent();
        }

        private void Execute_Click(object sender, RoutedEventArgs e)
        {
            // Read before validation, but not checked until the query id has passed its own check.
            // This order means an empty id is reported before an empty password.
            string password = txPassword.Text;

            if (string.IsNullOrEmpty(txQueryId.Text))
            {
                // Returns early, so the provider never runs without an id.
                System.Windows.MessageBox.Show(Language.Translate(37310),
                Language.Translate(37311), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                System.Windows.MessageBox.Show(Language.Translate(37312),
                    Language.Translate(37311), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Non-numeric or out-of-range text is reported the same way as an empty id.
            int queryId;
            if (!int.TryParse(txQueryId.Text, out queryId))
            {
                System.Windows.MessageBox.Show(Language.Translate(37310),
                    Language.Translate(37311), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Bound to Db.CurrentDatabase at click time, so the fix runs against whatever database
            // is current.
            XDFixProvider provider = new XDFixProvider(Db.CurrentDatabase);

            switch (provider.Execute(queryId, password))
            {
                // AlreadyExecuted, ConnectionError, QueryNotFound and PasswordError only show a
                // message. The dialog stays open for another attempt.
                case XDFixProvider.XDFixExecutionResult.AlreadyExecuted:
                    System.Windows.MessageBox.Show(Language.Translate(37313),
                        Language.Translate(37314), MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case XDFixProvider.XDFixExecutionResult.ConnectionError:
                    System.Windows.MessageBox.Show(Language.Translate(37315),
                        Language.Translate(30299), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    break;
                case XDFixProvider.XDFixExecutionResult.QueryNotFound:
                    System.Windows.MessageBox.Show(Language.Translate(37316),
                        Language.Translate(37309), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    break;
                case XDFixProvider.XDFixExecutionResult.PasswordError:
                    System.Windows.MessageBox.Show(Language.Translate(37317),
                        Language.Translate(31581), MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case XDFixProvider.XDFixExecutionResult.Sucess:
                    System.Windows.MessageBox.Show(Language.Translate(37318),
                        Language.Translate(37319), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // Closes the dialog with a true result when it is shown modally. This is the
                    // only path to a true result.
                    this.DialogResult = true;
                    break;
                // Any other result is ignored silently and the dialog stays open.
                default:
                    break;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
