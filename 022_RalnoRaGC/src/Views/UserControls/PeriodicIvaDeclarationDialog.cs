/*
 * Opens a PeriodicIvaDeclaration editor in a GenericDialogView whose OK action exports it as XML,
 * with relabelled OK and Cancel buttons that are each 150 wide.
 */
using System;
using RalnoRa.GC.Views.CustomControls;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.UserControls
{
    public class PeriodicIvaDeclarationDialog : RalnoRa.Utils.IStandAloneControl
    {
        public bool? ShowDialog(object info, out object result)
        {
            // result is never assigned again, so callers always receive null.
            result = null;

            PeriodicIvaDeclaration upd = new PeriodicIvaDeclaration();

            GenericDialogView diag = new GenericDialogView(upd, Language.Translate(43635),
                           new Action<DevExpress.Xpf.Core.DXWindow>((a) => { upd.ExportXML(); }));

            diag.OK_Button.Content = Language.Translate(43636);
            diag.Cancel_Button.Content = Language.Translate(25);
            diag.OK_Button.Width = 150;
            diag.Cancel_Button.Width = 150;

            // The return value is whatever GenericDialogView.Show returns.
            return diag.Show();          
        }
    }
}
