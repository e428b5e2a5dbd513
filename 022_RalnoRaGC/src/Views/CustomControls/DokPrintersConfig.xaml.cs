/*
 * Code-behind for a content control that only loads its XAML layout.
 */
using DevExpress.Xpf.Grid;
using System.Windows.Controls;


namespace RalnoRa.GC.Views.CustomControls
{
	public partial class DokPrintersConfig : ContentControl
    {
		
		public DokPrintersConfig()
        {
			InitializeComponent();
        }
	}
}
