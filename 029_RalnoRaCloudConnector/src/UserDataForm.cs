using System;
using System.Windows.Forms;
using System.IO;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.Cloud.Connector
{
    public partial class UserDataForm : Form
    {
        private bool savedData = false;

        public UserDataForm()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Method <c>button1_Click</c> runs the code to save the information, and to close the prompt.
        /// </summary>
        /// <param name="sender"> Unused </param>
        /// <param name="e"> Unused </param>
        private void button1_Click(object sender, EventArgs e)
        {
            // On first run neither the connector folder nor config.ini may exist, so both are
            // created empty before writing.
            string configFile = Path.Combine("connector", "config.ini");
            if (!File.Exists(configFile))
            {
                if (!Directory.Exists("connector"))
                {
                    Directory.CreateDirectory("connector");
                }
                File.Create(configFile).Dispose();
            }

            IniManager ini = new IniManager(configFile);

            string server = txServer.Text;
            string bd = txBd.Text;
            string user = txUser.Text;
            string password = txPass.Text;
            string port = txPort.Text;
            string license = SolroMex.Number;

            // Each value is stored inside double quotes. For example, the server db01 is written
            // as "db01".
            ini.Write("servidor", '"' + server + '"', "base-de-dados");
            ini.Write("basededados", '"' + bd + '"', "base-de-dados");
            ini.Write("username", '"' + user + '"', "base-de-dados");
            ini.Write("password", '"' + password + '"', "base-de-dados");
            ini.Write("porta", '"' + port + '"', "base-de-dados");
            ini.Write("licenca", '"' + license + '"', "config");

            // This is set before Close so that FormClosing can tell a save apart from the window
            // being dismissed.
            savedData = true;
            Close();
        }

        /// <summary>
        ///     Method <c>txPort_KeyPress</c> runs the code to check the character typed in the port text box.
        /// </summary>
        /// <param name="sender"> Unused </param>
        /// <param name="e"> The key pressed, and whether it is accepted. </param>
        private void txPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and control keys such as Backspace are accepted. Any other keystroke is
            // discarded.
            e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
        }

        /// <summary>
        ///     Method <c>UserDataForm_FormClosing</c> runs the code to Exit the app
        ///     if the userData are not saved.
        /// </summary>
        /// <param name="sender"> Unused </param>
        /// <param name="e"> Unused </param>
        private void UserDataForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the prompt without saving ends the whole application, not just this dialog.
            if (!savedData)
            {
                Application.Exit();
            }
        }
    }
}
