/*
 * Code-behind for the customer balance panel that only initializes its XAML content and adds no
 * handlers or state of its own.
 */
using System;
using System.Windows.Controls;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.SalesViewPanels
{
	/// <summary>
	/// Interaction logic for CustomerBalanceSalesViewPanel.xaml
	/// </summary>
	public partial class CustomerBalanceSalesViewPanel : UserControl
	{
		#region c'tor

		public CustomerBalanceSalesViewPanel()
		{
			this.InitializeComponent();
		}

		#endregion
	}
}
