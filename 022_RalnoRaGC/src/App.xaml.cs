/*
 * Starts and stops the desktop application. Startup reads the command-line switches first: it can
 * preview a license file and quit early, run an update, choose the ini and license files, record a
 * completed update or request POS mode. It then loads the language package, debug and beta flags,
 * runs the shared StartUp object and reads the ini file. Next it builds MainWindow and shows
 * either that window or the point-of-sale view attached to it, and ContextWindow later picks
 * whichever of the two is visible. StartUp and ShortcutKeyManager sit in static fields reached
 * through App, and exit disposes shared services before ending the process.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.XPath;
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.POS;
using RalnoRa.License;
using RalnoRa.Utils;
using Localization = RalnoRa.Utils.Localization;

namespace RalnoRa.GC
{
    /// <summary>
    /// Application class
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created in the constructor, so it exists before Application_Startup runs; it is disposed
        /// early when a .lic file is only being previewed.
        /// </summary>
        private static StartUp _startup;
        /// <summary>
        /// Stays null until Application_Startup builds it after _startup.Start(), so code that
        /// reads App.ShortcutKeyManager before then gets null.
        /// </summary>
        private static ShortcutKeyManager _shortcutKeyManager;

        public App()
        {
            _startup = new StartUp();
            // For the whole life of the application, every item-attribute request raised through
            // GlobalVars is answered by the modal dialog in the handler below.
            GlobalVars.RequestItemAttributesEvent += GlobalVars_RequestItemAttributesEvent;          
        }

        private void GlobalVars_RequestItemAttributesEvent(object sender, SelectItemAttributeEventArgs e)
        {
            SelectItemAttributeView view = new SelectItemAttributeView(e);
            // ShowDialog blocks the code that raised the request until the user closes the view,
            // which receives the event arguments directly.
            view.ShowDialog();
        }

        /// <summary>
        /// AppStartUp
        /// </summary>
        public static StartUp StartUp
        {
            get { return _startup; }
        }

        /// <summary>
        /// ShortcutKeyManager
        /// </summary>
        public static ShortcutKeyManager ShortcutKeyManager
        {
            get { return _shortcutKeyManager; }
        }

        /// <summary>
        /// RalnoRa application exits
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Shared services are disposed here because the Kill below ends the process at once,
            // and no later cleanup or finalizer gets to run.
            DataOperationsManager.Dispose();

            // MobileDocumentService may never have been created, so it is disposed only when set.
            if (RalnoRa.Utils.DataSync.MobileDocumentService != null)
            {
                RalnoRa.Utils.DataSync.MobileDocumentService.Dispose();
            }

            //Force kill this.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// The application starts
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool launchPOSView = false;
            IsBirthday.Register();
            // The notification manager receives ContextWindow as a delegate, so it can later ask
            // which window is currently visible.
            RalnoRa.GC.Utils.NotifyMessage.NotifyMessageManager.ContextWindow = ContextWindow;
            new Branding().LoadBrandings();

            try
            {
                // Every switch is tested against every argument. The loop stops early only for a
                // .lic preview or an exception.
                for (int i = 0; i != e.Args.Length; i++)
                {
                    // A bare path ending in .lic opens the license preview and returns before any
                    // later step, so no main window is built. An argument such as
                    // /LicFile=shop.lic is excluded here and handled further down as a
                    // license-file setting.
                    if (!StringUtils.Contains(e.Args[i], "/LicFile=", StringComparison.InvariantCultureIgnoreCase) && e.Args[i].ToLower().EndsWith(".lic"))
                    {
                        Window lw = new LicenseViewer(SolroMex.LoadToPreview(e.Args[i]));
                        lw.Topmost = true;
                        // The StartUp object is disposed before the preview because the normal
                        // start sequence below is skipped.
                        _startup.Dispose();
                        lw.ShowDialog();
                        return;
                    }

                    if (e.Args[i].Equals("/Update", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The update check runs in the middle of parsing, and startup continues
                        // afterwards whether or not an update was launched.
                        DoUpdate();
                    }

                    if (StringUtils.Contains(e.Args[i], "/IniFile=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // splitted[1] is the text between the first and second '=', so for
                        // /IniFile=shop.ini it is shop.ini.
                        string[] splitted = e.Args[i].Split('=');
                        // The name is resolved as ../../cfg/<name> against the current directory.
                        // If no such file exists, Constant.IniFile keeps its previous value.
                        if (File.Exists(Path.GetFullPath(Path.Combine("..", "..", "cfg") + Path.DirectorySeparatorChar + splitted[1])))
                        {
                            Constant.IniFile = splitted[1];
                        }
                    }

                    if (StringUtils.Contains(e.Args[i], "/LicFile=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string[] splitted = e.Args[i].Split('=');
                        // This is the same lookup as for /IniFile=: the license file must exist
                        // under ../../cfg, or the setting is left unchanged.
                        if (File.Exists(Path.GetFullPath(Path.Combine("..", "..", "cfg") + Path.DirectorySeparatorChar + splitted[1])))
                        {
                            Constant.LicFile = splitted[1];
                        }
                    }

                    if (StringUtils.Contains(e.Args[i], "/UpdatedTo=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string[] splitted = e.Args[i].Split('=');

                        var updateManager = new XDUpdateManager();
                        // Convert.ToInt32 throws on a non-numeric value such as /UpdatedTo=abc.
                        // The catch below then reports it, and the arguments after this one are
                        // not processed.
                        updateManager.SetFileVersion(Convert.ToInt32(splitted[1]));

                        var syncService = new WindowsServiceUtils("XDTaskScheduler");
                        // After the version is recorded, the Windows service named XDTaskScheduler
                        // is started.
                        syncService.Start();
                    }

                    if (e.Args[i].Equals("/pos", StringComparison.InvariantCultureIgnoreCase))
                    {
                        launchPOSView = true;
                    }

                    if (e.Args[i].Equals("/FromLauncher", StringComparison.InvariantCultureIgnoreCase))
                    {
                        _startup.SetFromLauncher();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while parsing is shown and written to log.txt in the current
                // directory. Startup then carries on with whatever settings were already applied.
                MessageBox.Show(ex.ToString());
                File.WriteAllText("log.txt", $"{ex}");
            }

            LanguageSetup.LoadPackage();

            InitializeBetaSettings();

            // Start runs after the argument loop, so the ini and license file names and the
            // launcher flag set above are already in place when it runs.
            _startup.Start();

            _shortcutKeyManager = new ShortcutKeyManager();

            // The same instance is exposed both through GlobalVars and through
            // App.ShortcutKeyManager.
            GlobalVars.DictionaryShortcutKeys = _shortcutKeyManager;

            // Without an ini file, the default Languages constructor is used instead of the ini's
            // language.
            if (IniFile.Exists())
            {
                IniFile.Load();
                Localization.Language = new Languages(IniFile.Lang);
            }
            else
            {
                Localization.Language = new Languages();
            }

            if (launchPOSView)
            {
                // This is set before MainWindow is constructed, so the window's constructor
                // already sees POS mode requested. It may be reset to false further down.
                GlobalVars.POSModeActive = true;
            }

            ApplicationThemeHelper.ApplicationThemeName = ConfigurationManager.AppSettings.Get("ApplicationThemeName");

            MainWindow mainWindow = new MainWindow();

            if (launchPOSView)
            {
                // /pos is honoured only when the retail (XD Retail) module is licensed and protection has
                // not expired.
                launchPOSView = SolroMex.IsModuleActive(LicenseModules.GC_Retail) && !SolroMex.IsActiveProtectionExpired;
            }

            // The terminal's UsePOSMode setting opens the POS view even without /pos and without
            // the license check above. For example, /pos with the retail module unlicensed and
            // UsePOSMode false resets POSModeActive to false and shows MainWindow.
            if (launchPOSView || IniFile.TerminalConfiguration.TerminalMisc.UsePOSMode)
            {
                TorveVoModuleLogger.Write(TorveVoModuleLogger.Module.XDRetail);
                GlobalVars.PosInForeground = true;
                GlobalVars.POSModeActive = true;
                // In POS mode MainWindow is built but not shown; only its PosView is, which is why
                // ContextWindow falls back to PosView.
                mainWindow.PosView = new PointOfSaleView(mainWindow);
                mainWindow.PosView.Show();
            }
            else
            {
                GlobalVars.POSModeActive = false;
                mainWindow.Show();
            }
            ApplicationThemeHelper.UpdateApplicationThemeName();
        }

        /// <summary>
        /// With a debugger attached, every special setting is switched on. Otherwise each
        /// appSettings key is read separately. A missing or empty key leaves its flag as it was,
        /// "true" in any letter case sets it, and any other text, such as "yes", clears it.
        /// </summary>
        private void InitializeBetaSettings()
        {
            if (Debugger.IsAttached)
            {
                GlobalVars.SpecialSettings.IsBetaTester = true;
                GlobalVars.SpecialSettings.TPADebugMode = true;
                GlobalVars.SpecialSettings.EditSaleLayouts = true;
                GlobalVars.SpecialSettings.ShowReportSQL = true;
                GlobalVars.SpecialSettings.ShowSignatureValidation = true;
                GlobalVars.SpecialSettings.CommunicationSeriesTestMode = true;
                GlobalVars.SpecialSettings.IncludeCurrentDateAccumulatedTotalsUpdate = true;

            } else
            {
                string settingValue = ConfigurationManager.AppSettings.Get("IsBetaTester");
                if (!String.IsNullOrEmpty(settingValue))
                {
                    GlobalVars.SpecialSettings.IsBetaTester = settingValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }

                // The key is TPADebug, while the flag it sets is TPADebugMode.
                settingValue = ConfigurationManager.AppSettings.Get("TPADebug");
                if (!String.IsNullOrEmpty(settingValue))
                {
                    GlobalVars.SpecialSettings.TPADebugMode = settingValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }

                settingValue = ConfigurationManager.AppSettings.Get("EditSaleLayouts");
                if ( !String.IsNullOrEmpty(settingValue))
                {
                    GlobalVars.SpecialSettings.EditSaleLayouts = settingValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }

                settingValue = ConfigurationManager.AppSettings.Get("ShowReportSQL");
                if (!String.IsNullOrEmpty(settingValue))
                {
                    GlobalVars.SpecialSettings.ShowReportSQL = settingValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }

                settingValue = ConfigurationManager.AppSettings.Get("ShowSignatureValidation");
                if (!String.IsNullOrEmpty(settingValue))
                {
                    GlobalVars.SpecialSettings.ShowSignatureValidation = settingValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }

                settingValue = ConfigurationManager.AppSettings.Get("CommunicationSeriesTestMode");
                if (!String.IsNullOrEmpty(settingValue))
                {
                    GlobalVars.SpecialSettings.CommunicationSeriesTestMode = settingValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }

                settingValue = ConfigurationManager.AppSettings.Get("IncludeCurrentDateAccumulatedTotalsUpdate");
                if (!String.IsNullOrEmpty(settingValue))
                {
                    GlobalVars.SpecialSettings.IncludeCurrentDateAccumulatedTotalsUpdate = settingValue.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                }
            }   
        }

        private void DoUpdate()
        {
            XDUpdateManager updateManager = new XDUpdateManager();

            // XDUpdate is launched only when the update manager reports that an update is
            // available.
            if (updateManager.IsUpdateAvailable())
            {
                updateManager.LaunchXDUpdate();
            }
        }

        /// <summary>
        /// Returns MainWindow when it is visible, then its PosView when that is visible, and null
        /// when neither is shown. The cast requires Application.MainWindow to be this program's
        /// MainWindow type.
        /// </summary>
        public static Window ContextWindow()
        {
            var mainWindow = (MainWindow)Current.MainWindow;

            if (mainWindow.IsVisible)
            {
                return mainWindow;
            }
            
            if (mainWindow.PosView != null)
            {
                if (mainWindow.PosView.IsVisible)
                {
                    return mainWindow.PosView;
                }
            }

            return null;
        }
    }
}
