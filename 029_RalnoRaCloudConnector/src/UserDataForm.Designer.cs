using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RalnoRa.Cloud.Connector
{
    public partial class UserDataForm : Form
    {
        private IContainer components = null;

        /// <summary>
        ///     Variable <c>lbServer</c> Contains the server label. 
        /// </summary>
        private System.Windows.Forms.Label lbServer;

        /// <summary>
        ///     Variable <c>txServer</c> Contains the server text box.
        /// </summary>
        private System.Windows.Forms.TextBox txServer;

        /// <summary>
        ///     Variable <c>txPort</c> Contains the port text box.
        /// </summary>
        private System.Windows.Forms.TextBox txPort;

        /// <summary>
        ///     Variable <c>lbPort</c> Contains the port label. 
        /// </summary>
        private System.Windows.Forms.Label lbPort;

        /// <summary>
        ///     Variable <c>txUser</c> Contains the user text box.
        /// </summary>
        private System.Windows.Forms.TextBox txUser;

        /// <summary>
        ///     Variable <c>lbUser</c> Contains the user label.
        /// </summary>
        private System.Windows.Forms.Label lbUser;

        /// <summary>
        ///     Variable <c>txPass</c> Contains the password text box.
        /// </summary>
        private System.Windows.Forms.TextBox txPass;

        /// <summary>
        ///     Variable <c>lbPass</c> Contains the password label.
        /// </summary>
        private System.Windows.Forms.Label lbPass;

        /// <summary>
        ///     Variable <c>txBd</c> Contains the database text box. 
        /// </summary>
        private System.Windows.Forms.TextBox txBd;

        /// <summary>
        ///     Variable <c>lbBd</c> Contains the database label.
        /// </summary>
        private System.Windows.Forms.Label lbBd;

        /// <summary>
        ///     Variable <c>textBox6</c> Contains the text box.
        /// </summary>
        private System.Windows.Forms.TextBox textBox6;

        /// <summary>
        ///     Variable <c>button1</c> Contains the button.
        /// </summary>
        private System.Windows.Forms.Button button1;

        /// <summary>
        ///     Method <c>Dispose</c> Runs when there are Components to dispose.
        /// </summary>
        /// <param name="disposing"> Component to be dispose. </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Method <c>InitializeComponent</c> Sets up the settings and build of the View.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserDataForm));
            this.lbServer = new System.Windows.Forms.Label();
            this.txServer = new System.Windows.Forms.TextBox();
            this.txPort = new System.Windows.Forms.TextBox();
            this.lbPort = new System.Windows.Forms.Label();
            this.txUser = new System.Windows.Forms.TextBox();
            this.lbUser = new System.Windows.Forms.Label();
            this.txPass = new System.Windows.Forms.TextBox();
            this.lbPass = new System.Windows.Forms.Label();
            this.txBd = new System.Windows.Forms.TextBox();
            this.lbBd = new System.Windows.Forms.Label();
            this.textBox6 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();

            // Suspend layout.
            this.SuspendLayout();

            // 
            // lbServer: Set up the attributes for the server label.
            // 
            this.lbServer.AutoSize = true;
            this.lbServer.Location = new System.Drawing.Point(13, 72);
            this.lbServer.Name = "lbServer";
            this.lbServer.Size = new System.Drawing.Size(49, 13);
            this.lbServer.TabIndex = 0;
            this.lbServer.Text = "Servidor:";

            // 
            // txServer: Set up the attributes for the server text box.
            // 
            this.txServer.Location = new System.Drawing.Point(102, 69);
            this.txServer.Name = "txServer";
            this.txServer.Size = new System.Drawing.Size(170, 20);
            this.txServer.TabIndex = 1;

            // 
            // txPort: Set up the attributes for the port text box.
            // 
            this.txPort.Location = new System.Drawing.Point(102, 95);
            this.txPort.Name = "txPort";
            this.txPort.Size = new System.Drawing.Size(170, 20);
            this.txPort.TabIndex = 3;
            this.txPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txPort_KeyPress);

            // 
            // lbPort: Set up the attributes for the port label.
            // 
            this.lbPort.AutoSize = true;
            this.lbPort.Location = new System.Drawing.Point(13, 98);
            this.lbPort.Name = "lbPort";
            this.lbPort.Size = new System.Drawing.Size(35, 13);
            this.lbPort.TabIndex = 2;
            this.lbPort.Text = "Porta:";

            // 
            // txUser: Set up the attributes for the user text box.
            // 
            this.txUser.Location = new System.Drawing.Point(102, 121);
            this.txUser.Name = "txUser";
            this.txUser.Size = new System.Drawing.Size(170, 20);
            this.txUser.TabIndex = 5;
            
            // 
            // lbUser: Set up the attributes for the user label.
            // 
            this.lbUser.AutoSize = true;
            this.lbUser.Location = new System.Drawing.Point(13, 124);
            this.lbUser.Name = "lbUser";
            this.lbUser.Size = new System.Drawing.Size(58, 13);
            this.lbUser.TabIndex = 4;
            this.lbUser.Text = "Username:";

            // 
            // txPass: Set up the attributes for the pass text box.
            // 
            this.txPass.Location = new System.Drawing.Point(102, 147);
            this.txPass.Name = "txPass";
            this.txPass.Size = new System.Drawing.Size(170, 20);
            this.txPass.TabIndex = 7;

            // 
            // lbPass: Set up the attributes for the pass label.
            // 
            this.lbPass.AutoSize = true;
            this.lbPass.Location = new System.Drawing.Point(13, 150);
            this.lbPass.Name = "lbPass";
            this.lbPass.Size = new System.Drawing.Size(56, 13);
            this.lbPass.TabIndex = 6;
            this.lbPass.Text = "Password:";

            // 
            // txBd: Set up the attributes for the database text box.
            // 
            this.txBd.Location = new System.Drawing.Point(102, 173);
            this.txBd.Name = "txBd";
            this.txBd.Size = new System.Drawing.Size(170, 20);
            this.txBd.TabIndex = 9;

            // 
            // lbBd: Set up the attributes for the database label.
            // 
            this.lbBd.AutoSize = true;
            this.lbBd.Location = new System.Drawing.Point(13, 176);
            this.lbBd.Name = "lbBd";
            this.lbBd.Size = new System.Drawing.Size(83, 13);
            this.lbBd.TabIndex = 8;
            this.lbBd.Text = "Base de Dados:";

            // 
            // textBox6: Set up the attributes for the text box.
            // 
            this.textBox6.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox6.Location = new System.Drawing.Point(13, 13);
            this.textBox6.Multiline = true;
            this.textBox6.Name = "textBox6";
            this.textBox6.ReadOnly = true;
            this.textBox6.Size = new System.Drawing.Size(259, 50);
            this.textBox6.TabIndex = 10;
            this.textBox6.Text = "Por favor introduza os dados de acesso à base de dados XD que pretende sincronizar";

            // 
            // button1: Set up the attributes for the button.
            // 
            this.button1.Location = new System.Drawing.Point(102, 220);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 11;
            this.button1.Text = "Gravar";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);

            // 
            // UserDataForm: Sets up the attributes for the prompt View.
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(284, 255);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox6);
            this.Controls.Add(this.txBd);
            this.Controls.Add(this.lbBd);
            this.Controls.Add(this.txPass);
            this.Controls.Add(this.lbPass);
            this.Controls.Add(this.txUser);
            this.Controls.Add(this.lbUser);
            this.Controls.Add(this.txPort);
            this.Controls.Add(this.lbPort);
            this.Controls.Add(this.txServer);
            this.Controls.Add(this.lbServer);
            this.Icon = ((global::System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UserDataForm";
            this.Text = "XDCloudConnector";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UserDataForm_FormClosing);

            // Resume layout.
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
