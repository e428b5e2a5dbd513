/*
 * Builds a window with one tab for a license and one more tab for each of its child licenses, each
 * tab hosting a LicenseViewerTab bound to that license.
 */
using System.Windows;
using System.Windows.Controls;
using RalnoRa.License;

namespace RalnoRa.GC
{
    public partial class LicenseViewer : DevExpress.Xpf.Core.DXWindow
    {
        public LicenseViewer(LicenceData tmpLic, Window parent)
        {

            InitializeComponent();
            var t = new TabItem();
            t.Header = "Licença Principal";
            t.Content = new LicenseViewerTab(tmpLic);
            (t.Content as LicenseViewerTab).Margin = new Thickness(-10, -10, -10, -10);
            TabController.Items.Add(t);
            if (parent != null) this.Owner = parent;
            // With no children only the main-license tab is shown; child tabs follow it in
            // collection order, headed by each child's number.
            if (tmpLic.ChildLicensesHolder != null && tmpLic.ChildLicensesHolder.Count > 0)
            {
                foreach (var subLic in tmpLic.ChildLicensesHolder)
                {
                    t = new TabItem();
                    t.Header = "Licença - " + subLic.Number;
                    t.Content = new LicenseViewerTab(subLic);
                    (t.Content as LicenseViewerTab).Margin = new Thickness(-10, -10, -10, -10);
                    TabController.Items.Add(t);
                }
            }
        }
        /// <summary>
        /// Opens the viewer without an owner window.
        /// </summary>
        public LicenseViewer(LicenceData tmpLic) : this(tmpLic, null) { }

    }
}
