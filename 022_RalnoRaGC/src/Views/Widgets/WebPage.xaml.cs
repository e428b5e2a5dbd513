/*
 * Hosts a web page widget. The constructor copies the configured URL, routes the browser's
 * NavigationStarting through WelcomeWebBrowser's handler and raises a URL change for listeners.
 * The URL property keeps the local copy and the config's URL in step.
 */
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System.Windows.Controls;
using RalnoRa.Entities;
using System;
using static RalnoRa.Utils.Localization;
using System.Windows;
using System.ComponentModel;
using RalnoRa.GC.Views.CustomControls;

namespace RalnoRa.GC.Views.Widgets
{
    /// <summary>
    /// Interaction logic for WebPage.xaml
    /// </summary>
    public partial class WebPage : UserControl, INotifyPropertyChanged
    {

        private string _url;

        private WebPageWidgetConfig _webPageConfig;
        public WebPage(WebPageWidgetConfig config)
        {
            InitializeComponent();

            this._webPageConfig = config;
            _url = config.URL;
            MainBrowser.NavigationStarting += WelcomeWebBrowser.Custom_WebBrowser_Navigating;
            OnPropertyChanged("URL");
        }

        #region Properties

        public string URL
        {
            get { return _url; }
            // Writes the new address through to the config so it is saved with the widget, then
            // notifies bindings.
            set { _url = value; _webPageConfig.URL = value; OnPropertyChanged("URL"); }
        }

        public WebPageWidgetConfig WebPageConfig
        {
            get { return _webPageConfig; }
            // Replacing the config does not update _url; URL keeps the old address until it is set
            // again.
            set { _webPageConfig = value; }
        }


        #endregion

        #region Changed

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this,
                new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
