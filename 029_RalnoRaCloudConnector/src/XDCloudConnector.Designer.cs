using System;
using System.Drawing;
using System.ComponentModel;

namespace RalnoRa.Cloud.Connector {
    public partial class XDCloudConnector : global::System.Windows.Forms.Form {
        /// <summary>
        ///     Variable <c>trayIcon</c> Contains the icon, as well as the attribute of the
        ///     tray control creation.
        /// </summary>
        private global::System.Windows.Forms.NotifyIcon trayIcon;

        /// <summary>
        ///     Variable <c>components</c> Contains the components. Null by default.
        /// </summary>
        private global::System.ComponentModel.IContainer components = null;

        /// <summary>
        ///     Method <c>Dispose</c> Runs when there are Components to dispose.
        /// </summary>
        /// <param name="disposing"> Component to be dispose. </param>
        protected override void Dispose(global::System.Boolean disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Method <c>InitializeComponent</c> Sets up the settings and build of the View.
        /// </summary>
        private void InitializeComponent() {
            this.components = new global::System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(XDCloudConnector));
            this.trayIcon = new global::System.Windows.Forms.NotifyIcon(this.components);

            // Suspend layout.
            this.SuspendLayout();

            // 
            // trayIcon: Set up the attributes for the tray control
            // 
            this.trayIcon.BalloonTipIcon = global::System.Windows.Forms.ToolTipIcon.Info;
            this.trayIcon.BalloonTipText = "Serviço de sincronização XD Cloud";
            this.trayIcon.BalloonTipTitle = "XD Cloud";
            this.trayIcon.Icon = ((global::System.Drawing.Icon)(resources.GetObject("trayIcon.Icon")));
            this.trayIcon.Text = "XD Cloud Connector";
            this.trayIcon.Visible = true;
            this.trayIcon.DoubleClick += new global::System.EventHandler(this.trayIcon_DoubleClick);

            // 
            // XDCloudConnector: Sets up the attributes for the app View.
            // 
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new global::System.Drawing.Size(420, 302);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((global::System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "XDCloudConnector";
            this.Text = "XD Cloud";
            this.WindowState = global::System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new global::System.Windows.Forms.FormClosingEventHandler(this.XDCloudConnector_FormClosing);
            this.Load += new global::System.EventHandler(this.XDCloudConnector_Load);
            
            // Resume layout.
            this.ResumeLayout(false);

        }
    }
}
