/*
 * Fills the kitchen printer settings window for printer slots 11 through 20, with one public
 * method per slot. Each method reads the XConfigPrinters row with that slot's fixed Id, joins the
 * XConfig row with Id 1 to get the slot's display name, and copies the description, terminal,
 * driver index, port and layout into the GTK widgets numbered for that slot. The methods share no
 * state except the database and the widgets, so they can be called in any order. Each method logs
 * and swallows any exception, which leaves the widgets it had not yet reached unchanged.
 */
using System;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;

namespace XRest
{
	public partial class KitchenPrintersUI : Gtk.Window
	{
		/// <summary>
		/// Loads slot 11. The other nine methods repeat these steps and differ only in the Id, the
		/// XConfig column and the widgets numbered for their slot, so a change here has to be made
		/// in all ten.
		/// </summary>
		public void LoadPrinter11()
		{
			try
			{
				// Description comes from XConfig.Printer11. When that column is null, or no
				// XConfig row with Id 1 exists and the left join yields nulls, it falls back to
				// the translated text with 11 appended. Single quotes in the translation are
				// doubled so the text stays inside the SQL string literal, so it's becomes it''s.
				// A null translation is treated as empty.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer11,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "11') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 11; ";
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				// A null row means no printer with Id 11 exists. In that case every widget keeps
				// whatever it already held.
				if (row != null)
				{
					// The widgets are filled in this order. An exception on one row stops the
					// rest, so a failure on the driver leaves the port and layout from an earlier
					// load or their defaults.
					txtDescr11.Text = row["Description"].ToString();
					txtTerm11.Text = row["TerminalId"].ToString();
					// The ifnull in the query turns a null DriverId into 0, so the combo gets its
					// first index instead of a conversion error on an empty value. The number is
					// used directly as the combo's row index. Text that does not parse as an
					// integer throws a FormatException, which the catch below logs.
					combobox11.Active = Convert.ToInt32(row["DriverId"].ToString());
					// The port combo has an editable entry. Writing to Entry.Text shows the stored
					// port even when it matches none of the listed items.
					cmbPort11.Entry.Text = row["Port"].ToString();
					// Every occurrence of Constant.PathDocLayout is removed from the stored
					// layout. For example, a value made of that prefix followed by kitchen.xml is
					// shown as kitchen.xml.
					txtLayout11.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown. The caller cannot tell a failed load
				// from a successful one, and the window stays open with whatever was filled.
				Log.Write(ex);
			}
		}

		public void LoadPrinter12()
		{
			try
			{
				// Reads XConfig.Printer12 and the row with Id 12. The fallback label therefore
				// ends in 12.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer12,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "12') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 12; ";
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				// When printer 12 has no row, its widgets keep their earlier contents instead of
				// being cleared.
				if (row != null)
				{
					txtDescr12.Text = row["Description"].ToString();
					txtTerm12.Text = row["TerminalId"].ToString();
					// DriverId arrives as text through ToString and is parsed back into the combo
					// index.
					combobox12.Active = Convert.ToInt32(row["DriverId"].ToString());
					cmbPort12.Entry.Text = row["Port"].ToString();
					txtLayout12.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void LoadPrinter13()
		{
			try
			{
				// Reads XConfig.Printer13 and Id 13. The where clause is the only place that ties
				// this query to slot 13.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer13,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "13') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 13; ";
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				if (row != null)
				{
					txtDescr13.Text = row["Description"].ToString();
					txtTerm13.Text = row["TerminalId"].ToString();
					// A driver index outside the combo's rows is passed to GTK unchecked.
					combobox13.Active = Convert.ToInt32(row["DriverId"].ToString());
					cmbPort13.Entry.Text = row["Port"].ToString();
					txtLayout13.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void LoadPrinter14()
		{
			try
			{
				// Reads XConfig.Printer14 and Id 14, with the fallback label ending in 14.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer14,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "14') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 14; ";
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				if (row != null)
				{
					txtDescr14.Text = row["Description"].ToString();
					txtTerm14.Text = row["TerminalId"].ToString();
					// Unlike the other slots, the raw DriverId value goes to Convert.ToInt32
					// without first being turned into text, so the conversion starts from the
					// column's own type. A string value is still parsed as in the other slots.
					combobox14.Active = Convert.ToInt32(row["DriverId"]);
					cmbPort14.Entry.Text = row["Port"].ToString();
					txtLayout14.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void LoadPrinter15()
		{
			try
			{
				// Reads XConfig.Printer15 and Id 15. The left join to XConfig keeps the printer
				// row even when the configuration row is absent.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer15,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "15') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 15; ";
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				if (row != null)
				{
					txtDescr15.Text = row["Description"].ToString();
					txtTerm15.Text = row["TerminalId"].ToString();
					combobox15.Active = Convert.ToInt32(row["DriverId"].ToString());
					cmbPort15.Entry.Text = row["Port"].ToString();
					// The prefix is removed from anywhere in the string, not only from its start.
					txtLayout15.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void LoadPrinter16()
		{
			try
			{
				// Reads XConfig.Printer16 and Id 16, with the fallback label ending in 16.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer16,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "16') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 16; ";
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				if (row != null)
				{
					txtDescr16.Text = row["Description"].ToString();
					txtTerm16.Text = row["TerminalId"].ToString();
					// Because of the ifnull, a printer without a driver shows the combo's first
					// entry rather than no selection.
					combobox16.Active = Convert.ToInt32(row["DriverId"].ToString());
					cmbPort16.Entry.Text = row["Port"].ToString();
					txtLayout16.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void LoadPrinter17()
		{
			try
			{
				// Reads XConfig.Printer17 and Id 17. A changed translation is picked up on each
				// call because the fallback text is built when the query is built.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer17,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "17') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 17; ";
				// The query text is complete at this point and contains no parameters, since both
				// the slot Id and the fallback label are embedded in it.
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				if (row != null)
				{
					txtDescr17.Text = row["Description"].ToString();
					txtTerm17.Text = row["TerminalId"].ToString();
					combobox17.Active = Convert.ToInt32(row["DriverId"].ToString());
					cmbPort17.Entry.Text = row["Port"].ToString();
					txtLayout17.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void LoadPrinter18()
		{
			try
			{
				// Reads XConfig.Printer18 and Id 18, with the fallback label ending in 18.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer18,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "18') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 18; ";
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				if (row != null)
				{
					// The stored name, or the fallback label from the query, replaces whatever the
					// description field held.
					txtDescr18.Text = row["Description"].ToString();
					txtTerm18.Text = row["TerminalId"].ToString();
					combobox18.Active = Convert.ToInt32(row["DriverId"].ToString());
					cmbPort18.Entry.Text = row["Port"].ToString();
					txtLayout18.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void LoadPrinter19()
		{
			try
			{
				// Reads XConfig.Printer19 and Id 19. This is the only slot-specific part of the
				// query.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer19,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "19') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 19; ";
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				if (row != null)
				{
					txtDescr19.Text = row["Description"].ToString();
					txtTerm19.Text = row["TerminalId"].ToString();
					combobox19.Active = Convert.ToInt32(row["DriverId"].ToString());
					cmbPort19.Entry.Text = row["Port"].ToString();
					// An empty layout stays empty after the replacement.
					txtLayout19.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void LoadPrinter20()
		{
			try
			{
				// Reads XConfig.Printer20 and Id 20, the last slot loaded here.
				string sql = "Select " +
				    "    XConfigPrinters.Id as PrinterId, " +
				    "    ifnull(XConfig.Printer20,'" + (Language.Translate (4025) ?? "").Replace("'", "''") + "20') as Description, " +
				    "    XConfigPrinters.ConfigId as ConfigId, " +
				    "    XConfigPrinters.Driver as Driver, " +
				    "    ifnull(XConfigPrinters.DriverId,0) as DriverId, " +
				    "    XConfigPrinters.Port as Port, " +
				    "    XConfigPrinters.ReportConfiguration as Layout, " +
				    "    XConfigPrinters.Terminal as TerminalId " +
				    "from XConfigPrinters " +
				    "left join XConfigDocumentsPrinters on " +
				    "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and " +
				    "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' " +
				    "left join XConfig on " +
				    "    XConfig.Id = 1 " +
				    "where  " +
				    "    XConfigPrinters.Id = 20; ";
				DataRow row = Db.CurrentDatabase.GetDataRow(sql);

				if (row != null)
				{
					txtDescr20.Text = row["Description"].ToString();
					txtTerm20.Text = row["TerminalId"].ToString();
					combobox20.Active = Convert.ToInt32(row["DriverId"].ToString());
					cmbPort20.Entry.Text = row["Port"].ToString();
					// As in every slot, the field shows the layout without the shared path prefix.
					txtLayout20.Text = row["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
			}
			catch (Exception ex)
			{
				// The error is only logged, so slot 20 can stay partly filled while the other
				// slots load normally.
				Log.Write(ex);
			}
		}
	}
}
