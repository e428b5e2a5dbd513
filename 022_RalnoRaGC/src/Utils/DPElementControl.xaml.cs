/*
 * Exposes the ButtonEdit named MyButtonControl in this control's XAML through a dependency
 * property, so bindings can reach that inner editor.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Utils
{
    public partial class DPElementControl : UserControl
    {
        public static DependencyProperty MyButtonControlProperty =
            DependencyProperty.Register("MyButtonControl", typeof(DevExpress.Xpf.Editors.ButtonEdit), typeof(DPElementControl));

        public DPElementControl()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because the named element is only created
            // there.
            this.SetValue(MyButtonControlProperty, MyButtonControl);
        }
    }
}
