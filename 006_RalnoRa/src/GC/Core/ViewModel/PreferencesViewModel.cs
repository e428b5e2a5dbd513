using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>What the start page shows: the program's page, nothing, or a page of the user's.</summary>
    public enum WelcomeChoice
    {
        Visible,
        Hide,
        CustomFile
    }

    /// <summary>Where the user's start page is: a file on this computer or a web address.</summary>
    public enum WelcomeHtmlType
    {
        LocalPath,
        WebPath
    }

    /// <summary>
    /// The user's preferences screen: the preferences being edited, the dashboard chosen (the name
    /// of a DashboardOption, or the Guid of the user's dynamic dashboard) and the start page
    /// (WelcomeChoice, and for a page of the user's its type and path; WelcomeHtmlUrlPath is the
    /// address being typed in the web address window). The screen loads and saves them.
    /// </summary>
    public class PreferencesViewModel : BindableBase
    {
        private Preferences _preferences;
        private string _dashboardOption;
        private int _welcomeChoice = (int)ViewModel.WelcomeChoice.Visible;
        private int _welcomeHtmlType = (int)ViewModel.WelcomeHtmlType.LocalPath;
        private string _welcomeHtmlPath;
        private string _welcomeHtmlUrlPath;

        /// <summary>
        /// Setting the preferences also sets the dashboard chosen from them.
        /// </summary>
        public Preferences Preferences
        {
            get { return _preferences; }
            set
            {
                _preferences = value;
                RaisePropertyChanged("Preferences");
                if (value != null)
                    DashboardOption = value.DashboardOption == RalnoRa.Utils.DashboardOption.DynamicDashboard
                        ? value.DefaultDynamicDashboard.ToString()
                        : value.DashboardOption.ToString();
            }
        }

        public string DashboardOption
        {
            get { return _dashboardOption; }
            set { SetProperty(ref _dashboardOption, value, "DashboardOption"); }
        }

        public int WelcomeChoice
        {
            get { return _welcomeChoice; }
            set { SetProperty(ref _welcomeChoice, value, "WelcomeChoice"); }
        }

        public int WelcomeHtmlType
        {
            get { return _welcomeHtmlType; }
            set { SetProperty(ref _welcomeHtmlType, value, "WelcomeHtmlType"); }
        }

        /// <summary>Setting the path also sets the address being typed to it.</summary>
        public string WelcomeHtmlPath
        {
            get { return _welcomeHtmlPath; }
            set
            {
                SetProperty(ref _welcomeHtmlPath, value, "WelcomeHtmlPath");
                WelcomeHtmlUrlPath = value;
            }
        }

        public string WelcomeHtmlUrlPath
        {
            get { return _welcomeHtmlUrlPath; }
            set { SetProperty(ref _welcomeHtmlUrlPath, value, "WelcomeHtmlUrlPath"); }
        }
    }
}
