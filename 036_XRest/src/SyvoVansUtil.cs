/*
 * Prints or exports billing documents and SQL-driven reports from MonoReports templates, running
 * the work on the calling thread when IniFile.MonoSafePrint is set and on a new background thread
 * otherwise. PrintRecipe and Print first check that the template file exists and that the first
 * comma-separated item of report.Parameters names a supported kind (FCONTA, or also SQL for
 * Print). FCONTA printing is then gated on license checks before being handed to PrintFRecipe or
 * PrintFCONTA. Print stores its background thread in mainThread, so a later Print can wait briefly
 * for it and ExportToPDF can join it before returning the PDF path. SQL reports go through
 * PrintSQLReport, which asks for placeholder values, turns each result row into a dynamically
 * built object, pads the rows to a full page and exports a PDF. Background threads in Print and
 * PrintSQLReport show their dialogs through Application.Invoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Threading;

using Gtk;
using MonoReports;
using MonoReports.Model;
using MonoReports.Model.Data;
using RalnoRa.Business.Brazil;

using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using static RalnoRa.Entities.Enums;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public partial class SyvoVansUtil
	{

		public static bool FContaEnable = false;
		public static bool SegViaEnable = false;

		/// <summary>
		/// Most recent background thread started by Print; it is replaced on each threaded Print,
		/// and threads started by PrintRecipe are not stored here, so nothing waits for those.
		/// </summary>
		public static Thread mainThread = null;

		/// <summary>
		/// Prints a receipt only when its template exists, it is tagged FCONTA and the document
		/// type's InvoiceType is "RE"; otherwise it shows one of two error messages.
		/// </summary>
		public static void PrintRecipe(ReportBE report, ReceiptHeaderBE receiptHeader, List<ReceiptBodyBE> receiptBodys, List<ReceiptPaymentDetailBE> receiptPaymentDetails, XConfigDocumentsTypesBE docTypeObject, XConfigDocumentsSeriesBE xconfigSerie)
		{
			if (File.Exists(report.ReportURI))
			{
				// The first comma-separated item of Parameters tags the report kind; an empty
				// Parameters yields an empty first item and falls to the error branch.
				string reportTypeIdentifier = report.Parameters.Split(',')[0];
				if (reportTypeIdentifier.Equals("FCONTA") && docTypeObject.InvoiceType.Equals("RE"))
				{
					if (IniFile.MonoSafePrint)
					{
						Function.LoadCultureFormat();

                        // License gate: printing needs a program line other than Basic or an
                        // active NFeManager.
                        if (SolroMex.XDProgramLine != XDProgLine.Basic || NFeManager.IsActive)
                        {
                            PrintFRecipe(report, receiptHeader, receiptBodys, receiptPaymentDetails, docTypeObject, xconfigSerie);
                        }
                        else
                        {
                            MessageDG.ShowError(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(14101) + " (" + Language.Translate(14102) + ")");
                        }
					}
					else
					{
						// This thread is started but not kept in mainThread, so callers cannot
						// join it.
						Thread t = new Thread(() =>
						{
							Function.LoadCultureFormat();

                            if (SolroMex.XDProgramLine != XDProgLine.Basic || NFeManager.IsActive)
                            {
                                PrintFRecipe(report, receiptHeader, receiptBodys, receiptPaymentDetails, docTypeObject, xconfigSerie);
                            }
                            else
                            {
                                MessageDG.ShowError(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(14101) + " (" + Language.Translate(14102) + ")");
                            }
                        });
						t.Start();
					}

				}
				else
				{
					MessageDG.ShowError(Constant.ApplicationName, Language.Translate(12014));
				}
			}
			else
			{
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(12012));
			}
		}

		/// <summary>
		/// Exports a document to PDF through Print and returns the path where that PDF is expected,
		/// under the application's documents folder.
		/// </summary>
		public static string ExportToPDF(DbUniversal dbContext, DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentsBodys, XConfigDocumentsTypesBE docTypeObject, XConfigDocumentsSeriesBE xconfigDocumentSeries, List<InvoicePaymentDetailsBE> invoicePaymentDetailsList = null, bool useContinuousPage = false)
		{
			var reportName = "FCONTA," + docTypeObject.KeyId;

			ReportProvider reportProvider = new ReportProvider(dbContext);

			// Takes the last matching record GetAll returns for this terminal: for continuous
			// pages any record whose template file name is FACTURA_BASE_80MM.xdr
			// (case-insensitive), otherwise only visible records.
			var report = reportProvider.GetAll(IniFile.Terminal).LastOrDefault(o => o.Name.Equals(reportName) && (useContinuousPage ? o.ReportURIFileName.Equals("FACTURA_BASE_80MM.xdr", StringComparison.InvariantCultureIgnoreCase) : o.Visible));
			// Create report documents base template if it doesn't exist -----------------------------------
			if (report == null)
			{
				var useDetailCostCenter = false;
				var useCenterCost = true;
				var hasMultipleFiscalValues = false;
				var numberDecimalPlaces = 1;

				// reportName already holds a comma, so for KeyId "FT" Parameters becomes
				// "FCONTA,FT,False,1,True,False"; its first item FCONTA is what Print checks for.
				report = new ReportBE()
				{
					Name = reportName,
					Visible = false,
					Parameters = string.Format("{0},{1},{2},{3},{4}", new object[]
				{
					reportName,
					hasMultipleFiscalValues,
					numberDecimalPlaces,
					useCenterCost,
					useDetailCostCenter
				}),
					TerminalId = IniFile.Terminal
				};

				if (useContinuousPage)
				{
					// The file name is appended to the value PathDocumentsA4 returns; the
					// continuous-page record is never inserted, so it is rebuilt on every call
					// that finds no match.
					report.ReportURI = Constant.PathDocumentsA4("FACTURA_BASE.xdr") + "FACTURA_BASE_80MM.xdr";
				}
				else
				{
					report.ReportURI = Constant.PathDocumentsA4("FACTURA_BASE.xdr") + "FACTURA_BASE.xdr";

					// Only the A4 template record is saved, hidden, so later calls find it instead
					// of creating another.
					reportProvider.Insert(report);
				}
			}

			// open is false, so Print suppresses error dialogs and viewing, and forceExportPDF
			// asks PrintFCONTA to write the file.
			Print(report, documentHeader, documentsBodys, docTypeObject, xconfigDocumentSeries, false, invoicePaymentDetailsList, false, null, true, useContinuousPage);

			// With MonoSafePrint off, Print works on a thread; wait for it to write the file.
			if (!IniFile.MonoSafePrint && mainThread != null)
				mainThread.Join();

			// For KeyId "FT", series Id 2 and document number 15 this gives
			// "FT-2-15-original.pdf".
			var reportFileName = string.Format("{0}-{1}-{2}-original.pdf", docTypeObject.KeyId, xconfigDocumentSeries.Id, documentHeader.Number);

			return Path.Combine(Constant.GlobalApplicationBinaryFolder, "documents", reportFileName);
		}

		/// <summary>
		/// Prints an FCONTA document or an SQL report. Before starting, it spins for at most 50000
		/// loop passes while the previous mainThread is alive; this bounds the wait but does not
		/// guarantee the previous print has finished.
		/// </summary>
		public static void Print(ReportBE report,
								 DocumentHeaderBE documentHeader = null,
								 List<DocumentBodyBE> documentsBodys = null,
							 	 XConfigDocumentsTypesBE docTypeObject = null,
								 XConfigDocumentsSeriesBE xconfigDocumentSerie = null,
								 bool open = true,
							 	 List<InvoicePaymentDetailsBE> invoicePaymentDetailsList = null,
							 	 bool eInvoicingReprint = false,
							 	 BRFiscalDocumentInfo brFiscalDocumentInfo = null,
								 bool forceExportPDF = false,
							 	 bool forceExportPDFAsOneContinuousPage = false)
		{
			if (File.Exists(report.ReportURI))
			{
				string reportTypeIdentifier = report.Parameters.Split(',')[0];
				// FCONTA needs both a header and a body list; SQL needs neither, so those
				// arguments may stay null.
				if ((reportTypeIdentifier.Equals("FCONTA") && (documentHeader != null && documentsBodys != null)) || reportTypeIdentifier.Equals("SQL"))
				{
					/// Waiting for printer things to get done ///
					if (mainThread != null)
						for (int i = 0; (mainThread.IsAlive && i < 50000); i++) ;

					if (IniFile.MonoSafePrint)
					{
						Function.LoadCultureFormat();

						try
						{
							switch (reportTypeIdentifier)
							{
								case "SQL":
									PrintSQLReport(report, open);
									break;
								case "FCONTA":
									// FCONTA printing is allowed with the Restaurants or
									// eInvoicing module, a non-Basic program line, or an active
									// NFeManager.
									if (SolroMex.IsModuleActive(LicenseModules.Restaurants) || SolroMex.XDProgramLine != XDProgLine.Basic || SolroMex.IsModuleActive(LicenseModules.eInvoicing) || NFeManager.IsActive)
									{
										// For eInvoicing series with SourceBilling 5, first prints
										// of fiscal sale documents run with open forced off, so
										// they are neither shown nor reported through dialogs.
										if (SolroMex.IsModuleActive(LicenseModules.eInvoicing) &&
											 xconfigDocumentSerie.SourceBilling == 5 &&
											 !eInvoicingReprint &&
											 docTypeObject.IsFiscalSaleDocument(allowSettlement: true))
										{
											open = false;
										}

										// Checks run in a fixed order: a deleted header is always
										// CANCELADA, even when it is manual or was printed before.
										// Series with SourceBilling M or D are SEGVIA. Otherwise
										// any earlier copy makes it DUPLICADO. Without a header or
										// series it stays NORMAL.
										FacDocumentType docType = FacDocumentType.NORMAL;

										if (documentHeader != null && xconfigDocumentSerie != null)
										{
											if (documentHeader.Deleted)
											{
												docType = FacDocumentType.CANCELADA;
											}
											else if (xconfigDocumentSerie.SourceBilling == (int)SourceBilling.M || xconfigDocumentSerie.SourceBilling == (int)SourceBilling.D)
											{
												docType = FacDocumentType.SEGVIA;
											}
											else if (documentHeader.NumberCopies > 0)
											{
												docType = FacDocumentType.DUPLICADO;
											}
											else
											{
												docType = FacDocumentType.NORMAL;
											}
										}

										// Only a successful print counts as a copy. The
										// incremented NumberCopies is written to the table
										// matching the same order used for docType.
										if (PrintFCONTA(report, documentHeader, documentsBodys, docType, docTypeObject, xconfigDocumentSerie, open, invoicePaymentDetailsList, eInvoicingReprint, brFiscalDocumentInfo, forceExportPDF, forceExportPDFAsOneContinuousPage))
										{
											if (documentHeader != null && xconfigDocumentSerie != null)
											{
												DocumentHeaderProvider headerProvider = new DocumentHeaderProvider(DbContexts.PrinterOrder);
												documentHeader.NumberCopies++;
												if (documentHeader.Deleted)
												{
													headerProvider.UpdateNumberCopies(documentHeader, "DocHeadersCanceled");
												}
												else if (xconfigDocumentSerie.SourceBilling == (int)SourceBilling.M || xconfigDocumentSerie.SourceBilling == (int)SourceBilling.D)
												{
													// Manual-series headers are updated in
													// DocHeaderManual first; when that changes zero rows
													// the update goes to DocumentsHeaders instead.
													if (headerProvider.UpdateNumberCopies(documentHeader, "DocHeaderManual") == 0)
													{
														headerProvider.UpdateNumberCopies(documentHeader, "DocumentsHeaders");
													}
												}
												else
												{
													headerProvider.UpdateNumberCopies(documentHeader, "DocumentsHeaders");
												}
											}
										}
									}
									else
									{
										MessageDG.ShowError(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(14101) + " (" + Language.Translate(14102) + ")");
									}
									break;
							}
						}
						catch (Mono.Data.Sqlite.SqliteException dbException)
						{
							// Errors are shown only when open is true, so silent exports such as
							// ExportToPDF fail without a dialog.
							if (open)
								MessageDG.ShowError(Constant.ApplicationName, Language.Translate(12013) + "\n" + dbException.Message);
						}
						catch (Exception exp)
						{
							if (open)
							{
								string strmessage = exp.Message;
								// Messages mentioning csc.exe get an extra translated hint
								// appended.
								if (strmessage.Contains("csc.exe"))
								{
									strmessage = exp.Message + " \n" + Language.Translate(40103);
								}
								MessageDG.ShowError(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(40102) + " \n" + strmessage);
								// Logging sits inside the open check, so exceptions during silent
								// runs are not logged either.
								Log.Write(exp);
							}
						}
						finally
						{
							// Clears only this method's own reference; the caller's ReportBE
							// object is untouched.
							report = null;

						}

					}
					else
					{
						// Same flow as the synchronous branch, but every dialog is marshalled to
						// the GTK main loop with Application.Invoke because it runs off that
						// thread.
						Thread t = new Thread(() =>
						{
							Function.LoadCultureFormat();

							try
							{
								switch (reportTypeIdentifier)
								{
									case "SQL":
										PrintSQLReport(report, open);
										break;

									case "FCONTA":
										if (SolroMex.IsModuleActive(LicenseModules.Restaurants) || SolroMex.XDProgramLine != XDProgLine.Basic || SolroMex.IsModuleActive(LicenseModules.eInvoicing) || NFeManager.IsActive)
										{
											if (SolroMex.IsModuleActive(LicenseModules.eInvoicing) &&
												 xconfigDocumentSerie.SourceBilling == 5 &&
												 !eInvoicingReprint &&
												 docTypeObject.IsFiscalSaleDocument(allowSettlement: true))
											{
												open = false;
											}

											FacDocumentType docType = FacDocumentType.NORMAL;

											if (documentHeader != null && xconfigDocumentSerie != null)
											{
												if (documentHeader.Deleted)
												{
													docType = FacDocumentType.CANCELADA;
												}
												else if (xconfigDocumentSerie.SourceBilling == (int)SourceBilling.M || xconfigDocumentSerie.SourceBilling == (int)SourceBilling.D)
												{
													docType = FacDocumentType.SEGVIA;
												}
												else if (documentHeader.NumberCopies > 0)
												{
													docType = FacDocumentType.DUPLICADO;
												}
												else
												{
													docType = FacDocumentType.NORMAL;
												}
											}

											if (PrintFCONTA(report, documentHeader, documentsBodys, docType, docTypeObject, xconfigDocumentSerie, open, invoicePaymentDetailsList, eInvoicingReprint, brFiscalDocumentInfo, forceExportPDF, forceExportPDFAsOneContinuousPage))
											{
												if (documentHeader != null && xconfigDocumentSerie != null)
												{
													DocumentHeaderProvider headerProvider = new DocumentHeaderProvider(DbContexts.PrinterOrder);
													documentHeader.NumberCopies++;
													if (documentHeader.Deleted)
													{
														headerProvider.UpdateNumberCopies(documentHeader, "DocHeadersCanceled");
													}
													else if (xconfigDocumentSerie.SourceBilling == (int)SourceBilling.M || xconfigDocumentSerie.SourceBilling == (int)SourceBilling.D)
													{
														if (headerProvider.UpdateNumberCopies(documentHeader, "DocHeaderManual") == 0)
														{
															headerProvider.UpdateNumberCopies(documentHeader, "DocumentsHeaders");
														}
													}
													else
													{
														headerProvider.UpdateNumberCopies(documentHeader, "DocumentsHeaders");
													}
												}
											}
										}
										else
										{
											Application.Invoke(delegate
											{
												MessageDG.ShowError(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(14101) + " (" + Language.Translate(14102) + ")");
											});
										}

										break;
								}
							}
							catch (Mono.Data.Sqlite.SqliteException dbException)
							{
								if (open)
									Application.Invoke(delegate
									{
										MessageDG.ShowError(Constant.ApplicationName, Language.Translate(12013) + "\n" + dbException.Message);
									});
							}
							catch (Exception exp)
							{
								if (open)
								{
									Application.Invoke(delegate
									{
										string strmessage = exp.Message;

										if (strmessage.Contains("csc.exe"))
										{
											strmessage = exp.Message + " \n" + Language.Translate(40103);
										}

										MessageDG.ShowError(ItemsSelectionWT.GetInstance().mainWindow, Constant.ApplicationName, Language.Translate(40102) + " \n" + strmessage);
										Log.Write(exp);
									});
								}
							}
							finally
							{
								report = null;
							}
						});
						t.Start();
						// The thread is stored after Start, so ExportToPDF can Join it once Print
						// returns.
						mainThread = t;
					}
				}
				else
				{
					MessageDG.ShowError(Constant.ApplicationName, Language.Translate(12014));
				}
			}
			else
			{
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(12012));
			}
		}

		#region Dynamic auxiliary methods

		#region  Counting

		/// <summary>
		/// Counts non-overlapping occurrences from the length lost on removal: needle "AB" in
		/// "xABxAB" gives (6 - 2) / 2 = 2.
		/// </summary>
		private static int CountOccurences(String needle, String haystack)
		{
			return (haystack.Length - haystack.Replace(needle, "").Length) / needle.Length;
		}

		/// <summary>
		/// Replaces date and text placeholders in sqlQuery with values the user enters in a dialog;
		/// returns "" when the dialog is cancelled, which PrintSQLReport treats as a signal to
		/// stop.
		/// </summary>
		private static String VerifyAndInsertDynamicParameters(String sqlQuery, GTKViewUtils.SpinDialog _spinDialog)
		{
			bool parametersSelectionFinished;
			bool canceled;
			int numberOccurrencesSpecialCharacters;

			List<ReportsDynamicParametersUI.DynamicParameter> dynamicParameters = new List<ReportsDynamicParametersUI.DynamicParameter>();
			// Counts the bare enum name, so "DATE_PARAMETER0" and "DATE_PARAMETER1" count as two;
			// one dialog entry is created per occurrence, numbered from 0.
			numberOccurrencesSpecialCharacters = CountOccurences(ReportsDynamicParametersUI.DynamicParameterEnum.DATE_PARAMETER.ToString(), sqlQuery);
			for (int i = 0; i < numberOccurrencesSpecialCharacters; i++)
			{
				dynamicParameters.Add(new ReportsDynamicParametersUI.DynamicParameter("Data " + i, ReportsDynamicParametersUI.DynamicParameterEnum.DATE_PARAMETER));
			}

			numberOccurrencesSpecialCharacters = CountOccurences(ReportsDynamicParametersUI.DynamicParameterEnum.TEXT_PARAMETER.ToString(), sqlQuery);
			for (int i = 0; i < numberOccurrencesSpecialCharacters; i++)
			{
				dynamicParameters.Add(new ReportsDynamicParametersUI.DynamicParameter("Texto " + i, ReportsDynamicParametersUI.DynamicParameterEnum.TEXT_PARAMETER));
			}

			// Verifica se foi encontrado parametros dinamicos ---------------
			if (numberOccurrencesSpecialCharacters > 0 || dynamicParameters.Count > 0)
			{
				canceled = false;
				parametersSelectionFinished = false;
				// The dialog runs on the GTK main loop; the two captured flags report its outcome
				// back to this thread.
				Application.Invoke(delegate
				{
					ReportsDynamicParametersUI reportsDynamicParameters = new ReportsDynamicParametersUI(ItemsSelectionWT.GetInstance().mainWindow, dynamicParameters);

					if (reportsDynamicParameters.Run() != (int)ResponseType.Cancel)
					{
						parametersSelectionFinished = true;
					}
					else
					{
						canceled = true;
					}
				});

				// Spins until the dialog delegate sets one of the flags; returning "" on cancel
				// leaves the query unused.
				while (!parametersSelectionFinished)
				{
					if (parametersSelectionFinished)
					{
						break;
					}
					else if (canceled)
					{
						return "";
					}

				}



				List<ReportsDynamicParametersUI.DynamicParameter> dtParameters = dynamicParameters.Where(o => o.Type == ReportsDynamicParametersUI.DynamicParameterEnum.DATE_PARAMETER).ToList();
				if (dtParameters != null)
				{
					for (int i = 0; i < dtParameters.Count; i++)
					{
						// Doubling single quotes keeps the entered value inside an SQL string
						// literal, e.g. O'Neil becomes O''Neil.
						string dateValue = dtParameters[i].Value == null ? null : dtParameters[i].Value.Replace("'", "''");
						// Placeholders are the enum name plus the index among parameters of the
						// same type, e.g. "DATE_PARAMETER0" gets the first date entered.
						sqlQuery = sqlQuery.Replace(ReportsDynamicParametersUI.DynamicParameterEnum.DATE_PARAMETER.ToString() + i, dateValue);
					}
				}

				List<ReportsDynamicParametersUI.DynamicParameter> txtParameters = dynamicParameters.Where(o => o.Type == ReportsDynamicParametersUI.DynamicParameterEnum.TEXT_PARAMETER).ToList();
				if (txtParameters != null)
				{
					for (int i = 0; i < txtParameters.Count; i++)
					{
						string textValue = txtParameters[i].Value == null ? null : txtParameters[i].Value.Replace("'", "''");
						sqlQuery = sqlQuery.Replace(ReportsDynamicParametersUI.DynamicParameterEnum.TEXT_PARAMETER.ToString() + i, textValue);
					}
				}
			}

			// With no placeholders the query comes back unchanged and no dialog is shown.
			return sqlQuery;
		}

		#endregion
		/// <summary>
		/// Runs a template's stored SQL and exports the rows to PDF, then prints or shows that file
		/// through PrintOrViewPdf.
		/// </summary>
		private static void PrintSQLReport(ReportBE report, bool open)
		{

			Report BugAccountReport = new Report();
			MonoReports.Model.ReportExtensions.Load(BugAccountReport, report.ReportURI);

			// An empty or whitespace result means the parameter dialog was cancelled, so nothing
			// is queried or printed.
			string vSQL = VerifyAndInsertDynamicParameters(BugAccountReport.DataSql, _spinDialog);

			if (string.IsNullOrWhiteSpace(vSQL))
			{
				return;
			}

			DataTable dt = null;

			dt = DbContexts.PrinterOrder.GetDataTable(vSQL);

			// With no rows a "no data" exclamation is shown on the GTK main loop and no PDF is
			// produced.
			if (dt.Rows.Count > 0)
			{

				Type type = null;
				List<System.Reflection.PropertyInfo> tableProperties = new List<System.Reflection.PropertyInfo>();
				List<dynamic> datasource = new List<dynamic>();

				// Create dynamic generic object
				Dynamics.DynamicObjectTypeBuilder ObjectBuilder = new Dynamics.DynamicObjectTypeBuilder(dt.Columns);

				// Load the data onto the generic list
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					try
					{
						// Each row becomes a new instance of the type built from the result
						// columns; property lookups are cached from the first row for all rows.
						dynamic dynamicObject = ObjectBuilder.NewInstance();
						// Get the type of the dynamic
						if (i == 0)
						{
							type = dynamicObject.GetType();

							for (int k = 0; k < dt.Columns.Count; k++)
							{
								// get the properties of the type
								tableProperties.Add(type.GetProperty(dt.Columns[k].ColumnName));
							}
						}

						// Get the values from row cell values to Property
						for (int j = 0; j < dt.Columns.Count; j++)
						{
							// Load the data
							try
							{
								dynamic value = "";
								// DBNull is not null, so empty cells go through the type checks
								// below, and their ToString gives "".
								if (dt.Rows[i][j] != null)
								{
									double tmpDouble;
									decimal tmpDecimal;
									// Numbers are rounded to two places with midpoint away from
									// zero and formatted with "N2", e.g. decimal 2.345 becomes
									// "2.35".
									if (dt.Columns[j].DataType.Equals(typeof(double)) && StringUtils.TryGetDouble(dt.Rows[i][j].ToString(), out tmpDouble))
									{
										value = Math.Round(tmpDouble, 2, MidpointRounding.AwayFromZero).ToString("N2");
									}
									else if (dt.Columns[j].DataType.Equals(typeof(decimal)) && StringUtils.TryGetDecimal(dt.Rows[i][j].ToString(), out tmpDecimal))
									{
										value = Math.Round(tmpDecimal, 2, MidpointRounding.AwayFromZero).ToString("N2");
									}
									else if (dt.Columns[j].DataType.Equals(typeof(DateTime)))
									{
										// Dates are re-parsed from their string form; a cell that
										// fails to convert throws, and the catch below leaves that
										// property unset.
										value = Convert.ToDateTime(dt.Rows[i][j].ToString()).ToString("yyy-MM-dd");
									}
									else
									{
										value = dt.Rows[i][j].ToString();
									}
								}
								else
								{
									value = "";
								}

								// Failures for a single cell are swallowed, and failures for a
								// whole row drop that row from the list.
								tableProperties[j].SetValue(dynamicObject, value, null);
							}
							catch (Exception)
							{
							}

						}

						datasource.Add(dynamicObject);

					}
					catch (Exception)
					{

					}
				}

				// The last real row, taken before padding, supplies the column values passed as
				// report parameters.
				dynamic lastObject = datasource[datasource.Count - 1];

				// Rows per page = space left after headers and footers divided by detail height,
				// truncated: (800 - 200) / 20 = 30.
				var tamanhoPag = (int)((BugAccountReport.Height - BugAccountReport.PageFooterSection.Height - BugAccountReport.PageHeaderSection.Height - BugAccountReport.ReportFooterSection.Height - BugAccountReport.ReportHeaderSection.Height) / BugAccountReport.DetailSection.Height);

				// Short result sets are padded with blank rows up to one full page; longer ones
				// are not padded.
				if (tamanhoPag > datasource.Count)
				{
					int count = tamanhoPag - datasource.Count;

					// Blank rows get "" in every column when the property list was built for all
					// columns; otherwise bare instances are added.
					if (tableProperties.Count == dt.Columns.Count)
					{
						for (int i = 0; i < count; i++)
						{
							dynamic obj = ObjectBuilder.NewInstance();

							for (int j = 0; j < dt.Columns.Count; j++)
								tableProperties[j].SetValue(obj, (object)(string.Empty), null);

							datasource.Add(obj);
						}
					}
					else
					{
						for (int i = 0; i < count; i++)
						{
							datasource.Add(ObjectBuilder.NewInstance());
						}
					}
				}


				// Fields are added by column name, and each reads the matching property of a row
				// by reflection and converts it to a string.
				ObjectDataSource<object> dataSource = new ObjectDataSource<object>(datasource);
				Dictionary<string, object> parameters = getLicenseDetails();

				for (int k = 0; k < dt.Columns.Count; k++)
				{
					try
					{
						string column = dt.Columns[k].ColumnName.ToString();
						dataSource.AddField(column, obj => obj.GetType().GetProperty(column + "").GetValue(obj, null).ToString());
						// Dictionary.Add throws when a column name equals a key already returned
						// by getLicenseDetails; that field is then skipped and the error is
						// written to the console.
						parameters.Add(column, lastObject.GetType().GetProperty(column + "").GetValue(lastObject, null).ToString());
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex);
					}
				}

				// DataScript is cleared so the report uses the data source set here instead of its
				// own script.
				BugAccountReport.DataScript = null;
				BugAccountReport.DataSource = dataSource;


				// Reports named with a "Reports" prefix are written to a file named after the
				// report; all others overwrite the shared _tempdoc.pdf.
				string tempPDF = Path.Combine(Constant.GlobalApplicationBinaryFolder, "_tempdoc.pdf");
				if (report.Name.StartsWith("Reports"))
				{
					tempPDF = Path.Combine(Constant.GlobalApplicationBinaryFolder, report.Name);
				}
				try
				{
					MonoReports.Model.ReportExtensions.ExportToPdf(BugAccountReport, tempPDF, parameters);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex);
					// The exception is rethrown so Print's handlers can report it.
					throw;
				}

				if (report.Name.StartsWith("Reports"))
				{
					PrintOrViewPdf(false, Path.Combine(Constant.GlobalApplicationBinaryFolder, report.Name), open);

					// An empty file named after the report minus its extension is created; Close
					// releases the handle File.Create returns.
					File.Create(Path.Combine(Constant.GlobalApplicationBinaryFolder, Path.ChangeExtension(report.Name, null))).Close();
				}
				else
				{
					PrintOrViewPdf(false, Path.Combine(Constant.GlobalApplicationBinaryFolder, "_tempdoc.pdf"), open);
				}
			}
			else
			{
				Application.Invoke(delegate
				{
					MessageDG.ShowExclamation(ItemsSelectionWT.GetInstance().mainWindow, "", Language.Translate(44503));
				});
			}
		}

		#endregion

	}
}
