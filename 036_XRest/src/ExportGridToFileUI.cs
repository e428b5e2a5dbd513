/*
 * Lets the user pick an export format for tabular data from a small borderless modal chooser, then
 * writes the data out and reports success or failure. Each constructor stores either a grid or a
 * DataTable with optional columns and settings, and opens the chooser at once if there is at least
 * one row; otherwise it shows a warning. The chooser's buttons set _exportFormat and destroy the
 * dialog, and the Destroyed handler then calls Export. Export asks for a target path where needed
 * and passes the actual write to Exporting. Exporting runs it on a worker thread behind a waiting
 * overlay when the parent's child is a Fixed, and inline otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{

	/// <summary>
	/// Turns a typed list into a DataTable, using each column's Field as the field list, and then
	/// uses the DataTable path. _grid stays null on this path, so the Cuppon choice exports
	/// nothing.
	/// </summary>
	public class ExportGridToFileUI<T> : ExportGridToFileUI
	{
		/// <summary>
		/// Takes the grid's visible rows, columns, settings and parent window. The grid object
		/// itself is not kept.
		/// </summary>
		public ExportGridToFileUI(XDctrGridView<T> grid, List<XDctrGridViewColumn.Settings> cupponColumns = null) : this(grid.GetParentWindow(), (IList<T>)grid.VisibleRows, grid.Columns, grid.Settings, cupponColumns)
		{
		}

		public ExportGridToFileUI(Gtk.Widget element, IList<T> list, List<XDctrGridViewColumn> columns, XDctrGridView.settings gridSettings = null, List<XDctrGridViewColumn.Settings> cupponColumns = null) : base(element, Collections.ToDataTable<T>(list, columns.Select(x => x.Field).ToArray()), columns, gridSettings, cupponColumns)
		{
		}
	}

	public class ExportGridToFileUI : ExportGridToFile
	{
		/// <summary>
		/// Owner of the chooser and message dialogs, and the host for the waiting overlay in
		/// Exporting.
		/// </summary>
		private Gtk.Window _parent;

		/// <summary>
		/// Set only by the grid constructor. When it is non-null, Export uses the grid overloads
		/// instead of _dataTable.
		/// </summary>
		private XDctrGridView _grid;
		private DataTable _dataTable;
		private XDctrGridView.settings _gridSettings;
		private List<XDctrGridViewColumn> _gridColumns;
		private List<XDctrGridViewColumn.Settings> _cupponColumns;
		/// <summary>
		/// Starts as None and is changed only by a chooser button before the dialog is destroyed.
		/// </summary>
		private FileFormatToExport _exportFormat;

		public ExportGridToFileUI(XDctrGridView grid, Gtk.Window parent, List<XDctrGridViewColumn.Settings> cupponColumns = null)
		{
			_grid = grid;
			_cupponColumns = cupponColumns;
			_parent = parent != null ? parent : grid.GetParentWindow();

			// A null grid or one with no visible rows gets the warning, and the chooser never
			// opens.
			if (null != _grid && _grid.HasVisibleRows)
			{
				ShowExportChoice();
			}
			else
			{
				MessageDG.ShowExclamation(parent, Constant.ApplicationName, Language.Translate(14388));
			}
		}

		public ExportGridToFileUI(Gtk.Widget element, DataTable dataTable, List<XDctrGridViewColumn> columns = null, XDctrGridView.settings gridSettings = null, List<XDctrGridViewColumn.Settings> cupponColumns = null) : this(element.GetParentWindow(), dataTable, columns, gridSettings, cupponColumns)
		{
		}

		public ExportGridToFileUI(Gtk.Window parent, DataTable dataTable, List<XDctrGridViewColumn> columns = null, XDctrGridView.settings gridSettings = null, List<XDctrGridViewColumn.Settings> cupponColumns = null)
		{
			_parent = parent;
			_dataTable = dataTable;
			_gridColumns = columns;
			_gridSettings = gridSettings;
			_cupponColumns = cupponColumns;

			// A null or empty table gets the same warning and no chooser.
			if (dataTable != null && dataTable.Rows.Count > 0)
			{
				ShowExportChoice();
			}
			else
			{
				MessageDG.ShowExclamation(parent, Constant.ApplicationName, Language.Translate(14388));
			}
		}

		private void ShowExportChoice()
		{
			Gtk.Window dialog = new Gtk.Window(WindowType.Toplevel) { TransientFor = _parent, TypeHint = Gdk.WindowTypeHint.Dialog, WindowPosition = Gtk.WindowPosition.Center, Modal = true, Decorated = false };
			// Losing focus closes the chooser. _exportFormat is still None then, so the Export
			// that follows does nothing.
			dialog.FocusOutEvent += ((a, b) =>
			{
				dialog.Destroy();
			});
			// Export runs only after the dialog is gone, whichever button or event closed it.
			dialog.Destroyed += ((a, b) =>
			{
				Export();
			});

			Gtk.Label labelExcel = new Gtk.Label("Excel");
			labelExcel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(18)));
			Gtk.Button excel = new Gtk.Button(labelExcel) { WidthRequest = ViewUtils.scale(80), HeightRequest = ViewUtils.scaleHeight(80) };
			excel.Clicked += ((a, b) =>
			{
				_exportFormat = FileFormatToExport.Excel;
				dialog.Destroy();
			});

			Gtk.Label labelPdf = new Gtk.Label("PDF");
			labelPdf.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(18)));
			Gtk.Button pdf = new Gtk.Button(labelPdf) { WidthRequest = ViewUtils.scale(80), HeightRequest = ViewUtils.scaleHeight(80) };
			pdf.Clicked += ((a, b) =>
			{
				_exportFormat = FileFormatToExport.PDF;
				dialog.Destroy();
			});

			Gtk.Label labelCuppon = new Gtk.Label(Language.Translate(392));
			labelCuppon.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(18)));
			Gtk.Button cuppon = new Gtk.Button(labelCuppon) { WidthRequest = ViewUtils.scale(80), HeightRequest = ViewUtils.scaleHeight(80) };
			cuppon.Clicked += ((a, b) =>
			{
				_exportFormat = FileFormatToExport.Cuppon;
				dialog.Destroy();
			});

			XDctrButtonWT btnCancel = new XDctrButtonWT(ButtonType.Cancel);
			btnCancel.Clicked += delegate (XDctrButtonWT a)
			{
				// Cancel sets None explicitly so that Export finds no matching case.
				_exportFormat = FileFormatToExport.None;
				dialog.Destroy();
			};

			HBox boxExportType = new HBox(false, 0);
			boxExportType.PackStart(excel, true, true, (uint)ViewUtils.scale(10));
			boxExportType.PackStart(pdf, true, true, (uint)ViewUtils.scale(10));
			boxExportType.PackStart(cuppon, true, true, (uint)ViewUtils.scale(10));

			HBox boxBtnCancel = new HBox(false, 0);
			boxBtnCancel.PackEnd(btnCancel, false, false, (uint)ViewUtils.scale(10));

			VBox box = new VBox(false, 0);
			box.PackStart(boxExportType, true, true, (uint)ViewUtils.scaleHeight(10));
			box.PackStart(boxBtnCancel, true, true, (uint)ViewUtils.scaleHeight(10));

			dialog.Add(box);
			dialog.ShowWithBackground();
		}

		private void Export()
		{
			try
			{
				string filePath = null;

				// None has no case, so a cancelled or dismissed chooser simply ends here.
				switch (_exportFormat)
				{

					case FileFormatToExport.PDF:
						if (_grid != null)
						{
							filePath = PathDialog.SaveFile(_parent, null, _grid.Settings.Title, "pdf");

							// A null or empty path means the save dialog was cancelled, so nothing
							// is written.
							if (string.IsNullOrEmpty(filePath))
							{
								return;
							}

							Exporting(delegate ()
							{
								ExportGridToFile.ToPDF(_grid, filePath);
							});
						}
						else
						{
							// In the DataTable path only _gridSettings supplies the title; without
							// it no title is suggested.
							filePath = PathDialog.SaveFile(_parent, null, _gridSettings != null ? _gridSettings.Title : null, "pdf");

							if (string.IsNullOrEmpty(filePath))
							{
								return;
							}

							Exporting(delegate ()
							{
								ExportGridToFile.ToPDF(_dataTable, filePath, _gridColumns, _gridSettings);
							});
						}
						break;

					case FileFormatToExport.Excel:
						if (_grid != null)
						{
							// The Excel branches ask for the "xls" extension and otherwise follow
							// the same steps as PDF.
							filePath = PathDialog.SaveFile(_parent, null, _grid.Settings.Title, "xls");

							if (string.IsNullOrEmpty(filePath))
							{
								return;
							}

							Exporting(delegate ()
							{
								ExportGridToFile.ToExcel(_grid, filePath);
							});
						}
						else
						{
							filePath = PathDialog.SaveFile(_parent, null, _gridSettings != null ? _gridSettings.Title : null, "xls");

							if (string.IsNullOrEmpty(filePath))
							{
								return;
							}

							
							Exporting(delegate ()
							{
								ExportGridToFile.ToExcel(_dataTable, filePath, _gridColumns, _gridSettings);
							});
						}
						break;

					// Cuppon needs no file path and only runs with a grid. In the DataTable path
					// this case does nothing.
					case FileFormatToExport.Cuppon:
						if (_grid != null)
						{
							Exporting(delegate ()
							{
								ExportGridToFile.ToCuppon(_grid, _cupponColumns);
							});
						}
						break;
				}
			}
			catch (Exception e)
			{
				// Catches errors raised before Exporting takes over, such as from the save dialog.
				// Export failures themselves are handled inside Exporting.
				Log.Write(e);
			}
		}

		private void Exporting(System.Action export)
		{
			WaitingWT w;

			// The overlay is only used when the parent's child is a Fixed. It covers that
			// container's full allocated width and height.
			if (_parent != null && _parent.Child is Fixed)
			{
				Fixed mainContent = (Fixed)_parent.Child;
				w = new WaitingWT(mainContent.Allocation.Width, mainContent.Allocation.Height);
				mainContent.Add(w);
				w.Start();

				// The export runs on a worker thread so the GTK loop stays free to animate the
				// overlay. The delegate must therefore not touch widgets directly.
				new System.Threading.Thread(() =>
				{
					bool exported = false;
					try
					{
						export();
						// This is only reached if export returned without throwing, so it alone
						// decides which message is shown.
						exported = true;
					}
					catch (Exception e)
					{
						Log.Write(e);
					}

					// Overlay removal and the result message are marshalled back onto the GTK main
					// thread through Application.Invoke.
					Gtk.Application.Invoke(delegate
					{
						w.Stop();
						mainContent.Remove(w);
						w.Dispose();

						if (exported)
						{
							MessageDG.ShowSuccess(_parent, Language.Translate(14391), Language.Translate(14390));
						}
						else
						{
							MessageDG.ShowError(_parent, Language.Translate(14391), Language.Translate(14392));
						}
					});
				}).Start();
			}
			else
			{
				// Without a Fixed host the export blocks the calling thread. The result message
				// appears as soon as it finishes or fails.
				try
				{
					export();
					MessageDG.ShowSuccess(_parent, Language.Translate(14391), Language.Translate(14390));
				}
				catch (Exception e)
				{
					MessageDG.ShowError(_parent, Language.Translate(14391), Language.Translate(14392));
					Log.Write(e);
				}
			}
		}

		/// <summary>
		/// None means no export. Cuppon produces no file here and is handled by ToCuppon.
		/// </summary>
		public enum FileFormatToExport
		{
			None,
			PDF,
			Excel,
			Cuppon
		}
	}

}
