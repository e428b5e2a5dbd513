/*
 * Dialog for adding or editing a printer entry, which changes the passed DokPrinter in place. The
 * constructor picks a title for a new or an existing entry, applies the tool window style, builds
 * the XAML and fills the port list once. Apply closes with a true result only when the description
 * and port are both filled in. Exit closes with false.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.License;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.CustomControls
{
	public partial class EditDokPrinterView : DXWindow
	{
		private DokPrinter _printer;
		private bool _isDefault;
		private DokPrinterProvider _dokPrinterProvider = new DokPrinterProvider(null);
		private ObservableCollection<string> _printerPortsList = new ObservableCollection<string>();

		/// <summary>
		/// The provider is queried again on every read of this property.
		/// </summary>
		public Dictionary<int, string> PrinterDriversList { get { return _dokPrinterProvider.GetPrinterDrivers(); } }
		public ObservableCollection<string> PrinterPortsList { get { return _printerPortsList; } }

		public DokPrinter Printer { get => _printer; }
		public bool IsDefault { get => _isDefault; set => _isDefault = value; }

		public EditDokPrinterView(DokPrinter printer, bool isDefault, bool isNew)
		{
			_printer = printer;
			_isDefault = isDefault;
			Title = isNew ? Language.Translate(43563) : Language.Translate(43564);
			new DXToolWindow(this, new DXToolWindowStyle
			{
				IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/print.png",
				IconPathType = UriKind.Absolute
			});
			InitializeComponent();
			PrinterDriverChanged(null, null);
		}


		/// <summary>
		/// The constructor calls this with null arguments, so it ignores its parameters and reads
		/// the driver from the printer. It then reloads the ports for that driver.
		/// </summary>
		private void PrinterDriverChanged(object sender, EditValueChangedEventArgs e)
		{
			_printerPortsList.Clear();
		foreach (var printerPort in _dokPrinterProvider.GetPrinterPorts(_printer.DriverId))
			_printerPortsList.Add(printerPort);
		}

		private void btApply_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(_printer.Description) || string.IsNullOrEmpty(_printer.Port))
				return;

			DialogResult = true;
		}

		private void btExit_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
