/*
 * A rich-text preview control that, on each load, hides both rulers and shows pages at 0.4 zoom.
 */
using System;
using System.Windows;

namespace RalnoRa.GC.Utils.PreviewFile.Controls
{
    public partial class RichControl
    {
        public RichControl()
        {
            InitializeComponent();
            this.Loaded += RichControl_Loaded;
        }

        private void RichControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on every Loaded event, so the rulers and zoom are set again each time the
            // control is shown.
            this.ApplyTemplate();
            this.Options.HorizontalRuler.Visibility = DevExpress.XtraRichEdit.RichEditRulerVisibility.Hidden;
            this.Options.VerticalRuler.Visibility = DevExpress.XtraRichEdit.RichEditRulerVisibility.Hidden;

            this.ActiveView.ZoomFactor = 0.40f;
        }
    }
}
