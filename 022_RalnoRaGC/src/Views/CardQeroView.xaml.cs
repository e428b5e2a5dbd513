/*
 * Opens the Qero backoffice address from a button by passing it to Process.Start, and unchecks
 * toggle buttons when a property changes. When the button's Tag carries a QeroCompany, a login
 * token is requested from QeroManager and placed in the URL fragment of that company's backoffice
 * address. Without a Tag or a token, the default backoffice URL is used instead.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Loyalty_Processor;

namespace RalnoRa.GC.Views
{
    public partial class CardQeroView : ContentControl
    {
        public CardQeroView()
        {
            InitializeComponent();
        }

        private void ResetToggleValue(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is ToggleButton)
            {
                ((ToggleButton)sender).IsChecked = false;
            }
        }
        
        private void SiteQero_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Button)
            {
                Button button = (Button)sender;

                string url;

                if (button.Tag == null)
                {
                    url = QeroCompany.DefaultQeroBackofficeURL;
                }
                else
                {
                    QeroCompany qeroCompany = (QeroCompany)button.Tag;
                    QeroManager qeroManager = new QeroManager();

                    string token = "";
                    try
                    {
                        // Any exception while getting the token is swallowed and leaves the token
                        // empty, which leads to the default URL below.
                        token = qeroManager.GetTokenGoSite();
                    }
                    catch { }

                    if (!string.IsNullOrEmpty(token))
                    {
                        var ub = new UriBuilder(qeroCompany.BackofficeUrl ?? QeroCompany.DefaultQeroBackofficeURL);
                        if (string.IsNullOrWhiteSpace(ub.Scheme)) ub.Scheme = Uri.UriSchemeHttps;
                        // UriBuilder adds the leading '#', so a token abc gives an address ending
                        // in #/login/token:abc, and the host and path of the backoffice address
                        // are kept.
                        ub.Fragment = "/login/token:" + token;
                        url = ub.Uri.ToString();
                    }
                    else
                    {
                        url = QeroCompany.DefaultQeroBackofficeURL;
                    }
                }

                Process.Start(url);
            }
        }
    }
}
