/*
 * Shows SAF-T validation errors from a DataTable in a grid inside an owned, centred tool window,
 * and lets the user save them to a text file. The constructor binds the grid to the table and
 * keeps the table. saveButton_Click later passes that same table to
 * SaftValidationManager.SaveToFile. When the save reports success, it opens the written file.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Markup;
using RalnoRa.Business.SAFT;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Interaction logic for SaftErrorReportView.xaml
	/// </summary>
	public partial class SaftErrorReportView : DevExpress.Xpf.Core.DXWindow
	{
		/// <summary>
		/// Kept from the constructor so saveButton_Click can pass the same rows to SaveToFile.
		/// </summary>
		private DataTable _errorTable;

		public SaftErrorReportView(Window owner, DataTable errorTable)
		{
			this.InitializeComponent();

			string iconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/saft.png";

			new DXToolWindow(this, new DXToolWindowStyle()
			{
				IconPath = iconPath,
				IconPathType = UriKind.Absolute
			});

			this.Owner = owner;

			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			// The grid binds to the table's DefaultView, and Refresh makes it re-read the rows
			// straight away.
			this.grid.ItemsSource = errorTable.DefaultView;
			this.grid.Items.Refresh();

			this._errorTable = errorTable;
		}

		private void closeButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void saveButton_Click(object sender, RoutedEventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			// Cancelling the folder dialog ends the handler without writing anything.
			if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// The name carries only the day, so two saves on the same day into the same folder
				// target the same path.
				string fileName = "SAFT_VALIDATION_" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt";

				string fullPath = Path.Combine(fbd.SelectedPath, fileName);

				SaftValidationManager manager = new SaftValidationManager();

				// The file is opened only when SaveToFile returns true, and Process.Start receives
				// the file path rather than a program.
				if (manager.SaveToFile(this._errorTable, fullPath))
				{
					Process.Start(fullPath);
				}
			}
		}
	}
}
