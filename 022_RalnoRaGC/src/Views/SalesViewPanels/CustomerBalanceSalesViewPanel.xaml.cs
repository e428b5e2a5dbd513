using System;
using System.Windows.Controls;
using RalnoRa.GC.Core.DAL;
using RalnoRa.GC.Core.DataBase;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Db.Localization;
using RalnoRa.GC.Db.Managers;
using RalnoRa.GC.Enums;
using RalnoRa.GC.Reports.Forms;
using RalnoRa.GC.Reports.Forms.ReportFormWindows;
using RalnoRa.GC.Views.Windows.InvoiceCreatePaymentWindows;
using RalnoRa.Utils;
using RalnoRa.Widgets.WPF;

namespace RalnoRa.GC.Views.SalesViewPanels
{
	/// <summary>
	/// Interaction logic for CustomerBalanceSalesViewPanel.xaml
	/// </summary>
	public partial class CustomerBalanceSalesViewPanel : UserControl
	{
		#region c'tor

		/// <summary>
		/// This panel holds no state and handles no events; its content comes from the XAML and its
		/// DataContext.
		/// </summary>
		public CustomerBalanceSalesViewPanel()
		{
			this.InitializeComponent();
		}

		#endregion
	}
}
