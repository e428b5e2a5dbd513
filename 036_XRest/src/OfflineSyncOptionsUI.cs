/*
 * A borderless modal dialog that runs offline-database transfers on background threads and shows
 * their progress. The upload action calls ExportOfflineDocuments, and the download action calls
 * InitializeOfflineDatabase and then Start, each on a new OfflineDatabaseManager instance.
 * Progress comes in through the static StatusChanged event, whose handler posts to the GTK main
 * loop and advances the most recently created progress bar. When a worker ends, whether it
 * succeeded or not, a posted delegate destroys the bar and re-enables the button that started it.
 */
namespace XRest
{
    using System;
    using System.IO;
    using System.Threading;
    using Gtk;
    using RalnoRa.Business;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using Action = System.Action;

    public class OfflineSyncOptionsUI : Dialog
    {
        /// <summary>
        /// Shared by both click handlers and the status handler. Each click replaces it, so status
        /// events and cleanup act on the newest bar.
        /// </summary>
        private XDProgressBar       _progressBar;
        private XDctrButtonWT       downloadBt;
        private XDctrButtonWT       uploadBt;
        private int                 _width = 500;
        private int                 _height = 290;      

        public OfflineSyncOptionsUI(Window parent)
        {
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterOnParent;           
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            // MyBuild ends with ShowAll, so the dialog is already visible when the constructor
            // returns.
            this.MyBuild();

            // The handler subscribes to a static event and is removed again when the dialog is
            // closed with the exit button.
            OfflineDatabaseManager.StatusChanged += new EventHandler<OfflineProgressArgs>(OfflineDatabaseManager_StatusChanged);
        }

        private void MyBuild()
        {                    
            this.SetSizeRequest(_width, _height);

            var _mainVBox = new VBox();
            _mainVBox.BorderWidth = 10;
            _mainVBox.SetSizeRequest(_width, _height);

            var fixedBackground = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedBackground, _width, _height);
            fixedBackground.Put(_mainVBox, 0, 0);

            this.VBox.Add(fixedBackground);

            uploadBt = new XDctrButtonWT();
            uploadBt.Clicked += this.UploadBt_Clicked;
            if (File.Exists(Constant.PathStyleImageIcon + "transfers.png"))
                uploadBt.Image = new Gdk.Pixbuf(Constant.PathStyleImageIcon + "transfers.png", 45, 45);
            uploadBt.Text = Language.Translate(38598);
            // A transfer is possible only while the application is online and the offline system
            // is active in the ini settings. The download button below uses the same rule.
            uploadBt.Sensitive = !GlobalVars.IsOffline && IniFile.OfflineSystemActive;

            downloadBt = new XDctrButtonWT();
            downloadBt.Clicked += this.DownloadBt_Clicked;            
            if (File.Exists(Constant.PathStyleImageIcon + "transfers.png"))
                downloadBt.Image = new Gdk.Pixbuf(Constant.PathStyleImageIcon + "transfers.png", 45, 45);
            downloadBt.Text = Language.Translate(38599);
            downloadBt.Sensitive = !GlobalVars.IsOffline && IniFile.OfflineSystemActive;

            var exitBt = new XDctrButtonWT(ButtonType.Exit);            
            
            var hboxTransactions = new HBox();
            // PackEnd places the exit button at the right edge of the bottom row.
            hboxTransactions.PackEnd(exitBt, false, false, 5);
            exitBt.Clicked += this.ExitBt_Clicked;

            Label lblTitle = new Label(Language.Translate(38597));
            SkinUtilsUI.Font.SetLabelFont(lblTitle, true, SkinUtilsUI.Font.FontSize.H1);

            _mainVBox.PackStart(lblTitle, true, true, 5);
            _mainVBox.PackStart(uploadBt, true, true, 5);
            _mainVBox.PackStart(downloadBt, true, true, 5);
            _mainVBox.PackStart(hboxTransactions, false, true, 5);
                                                
            this.ShowAll(); 
        }

        protected void UploadBt_Clicked(XDctrButtonWT button)
        {
            _progressBar = new XDProgressBar(6, this);
            try
            {
                _progressBar.ShowAll();
                // Disabled while its thread runs so the same transfer cannot be started twice. It
                // is re-enabled only in the delegate that is posted when the worker finishes.
                uploadBt.Sensitive = false;
                new Thread(() => 
                {
                    // Worker failures are only logged. The user sees no message, but the bar is
                    // still removed and the button restored.
                    try
                    {
                        OfflineDatabaseManager offlineDatabaseManager = new OfflineDatabaseManager();
                        offlineDatabaseManager.ExportOfflineDocuments();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }

                    // GTK widgets may only be touched on the main loop, so the cleanup is queued
                    // rather than run on the worker thread.
                    Gtk.Application.Invoke(delegate 
                    { 
                        if (_progressBar != null)
                            _progressBar.Destroy(); 
                        uploadBt.Sensitive = true;
                    });
                }).Start();
            }
            catch(Exception ex)
            {
                // This catch covers only showing the bar and starting the thread; errors inside
                // the thread are handled by the worker's own catch.
                if (_progressBar != null)
                    _progressBar.Destroy(); 
                Log.Write(ex);
                MessageDG.ShowError(this, "", ex.Message);
            }
        }

        protected void DownloadBt_Clicked(XDctrButtonWT button)
        {
            _progressBar = new XDProgressBar(6, this);
            try
            {
                _progressBar.ShowAll();
                downloadBt.Sensitive = false;
                new Thread(() =>
                {
                    try
                    {
                        OfflineDatabaseManager offlineDatabaseManager = new OfflineDatabaseManager();
                        // The database is initialised before Start runs, on the same manager
                        // instance.
                        offlineDatabaseManager.InitializeOfflineDatabase();
                        offlineDatabaseManager.Start();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }

                    Gtk.Application.Invoke(delegate
                    {
                        if (_progressBar != null)
                            _progressBar.Destroy(); 
                        downloadBt.Sensitive = true;
                    });
                }).Start();
            }
            catch(Exception ex)
            {
                if (_progressBar != null)
                    _progressBar.Destroy(); 
                Log.Write(ex);
                MessageDG.ShowError(this, "", ex.Message);
            }
        }

        protected void ExitBt_Clicked(XDctrButtonWT button)
        {
            // The event is static and holds a reference to this dialog, so it must be detached
            // before Destroy or later transfers would keep calling into it.
            OfflineDatabaseManager.StatusChanged -= OfflineDatabaseManager_StatusChanged;
            this.Destroy(); 
        }

        /// <summary>
        /// Raised from the worker thread that does the transfer, so the progress bar update is
        /// handed to the GTK main loop.
        /// </summary>
        protected void OfflineDatabaseManager_StatusChanged(object sender, OfflineProgressArgs e)
        {
            Gtk.Application.Invoke(delegate
            {
            try
            {
                string message = OfflineDatabaseManager.GetStatusMessage(e.Status);
                // Each status event advances the bar by one step and shows the manager's text for
                // that status.
                _progressBar.Increment(1, message);

            }   
            catch(Exception ex)
            {                
                if (_progressBar != null)
                    _progressBar.Destroy();
                Log.Write(ex);
            }
            });
        }
    }
}
