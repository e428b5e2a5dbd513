using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.UserControls
{
    /// <summary>
    /// An entity's GDPR consent answers (the consent panel's "see answers"): each answer's date, path and answers, the
    /// latest first; shown only.
    /// </summary>
    public partial class EntityConsentmentResponseView : DXWindow
    {
        public EntityConsentmentResponseView(List<GDPREntityConsentmentResponse> responses)
        {
            InitializeComponent();
            uiResponses.ItemsSource = (responses ?? new List<GDPREntityConsentmentResponse>()).OrderByDescending(x => x.ResponseDate).ToList();
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
