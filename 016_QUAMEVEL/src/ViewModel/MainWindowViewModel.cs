/*
 * Runs startup loading in a fixed order in its constructor. It loads the ini data, then the
 * language named by IniFile.Lang, then the license. It then sets a current user with empty
 * Preferences and a new SmsConfig seeded with the saved AlfaSender. AlfaSender reads and writes
 * that global config directly.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using RalnoRa.Entities.SMS;

namespace QUAMEVEL.ViewModel
{
    public class MainWindowViewModel
    {
        #region Constructors

        public MainWindowViewModel()
        {
            StartupPresenter startupPresenter = new StartupPresenter();

            // Carregar ficheiro xd.ini para memoria:
            RalnoRa.Utils.IniFile.Load();

            // Carregar ficheiro de linguagem:
            Localization.Language = new Languages(RalnoRa.Utils.IniFile.Lang);

            // Carregar ficheiro xd.lic para memoria:
            startupPresenter.InitializeLicense();

            SystemSettings.CurrentUser = new UserBE() {Preferences = new Preferences()};

            GlobalVars.GlobalSMSConfig = new SmsConfig();
            GlobalVars.GlobalSMSConfig.AlfaSender = QUAMEVEL.Properties.Settings.Default.AlfaSender;
        }

        #endregion

        #region Properties

        public string AlfaSender
        {
            get { return GlobalVars.GlobalSMSConfig.AlfaSender; }
            // Setting this changes the global config, which MainWindow_Closing saves to user
            // settings.
            set { GlobalVars.GlobalSMSConfig.AlfaSender = value; }
        }

        #endregion
    }
}
