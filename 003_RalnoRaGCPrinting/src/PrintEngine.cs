/*
 * Prints, previews, exports and designs report layouts through the ListLabel engine, and sends
 * Document-type layouts to CupponPrinter or to an HTML engine loaded by reflection. Each entry
 * point gets a fresh engine from GetNewListLabelInstance and reshapes the caller's object with
 * GetCorrectLayoutData into a root table the engine can bind. It then adds variables and data
 * providers with InjectVariables, runs the engine and disposes it. Calls share static state: the
 * temp file names, the watermark text, the last bound object in _layoutData that designer
 * functions read, the user-data cache, and the save flags that Design reads after the designer's
 * save event.
 */
using evrilix.ListLabel25;
using evrilix.ListLabel25.DataProviders;
using evrilix.ListLabel25.DesignerExtensions;
using evrilix.ListLabel25.Dom;
using MySqlConnector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Media.Imaging;
using RalnoRa.Business;
using RalnoRa.CupponPrinting;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.License;
using RalnoRa.Plugins;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using System.Data.Common;
using RalnoRa.GC.Printing.Utils;
using static RalnoRa.Utils.Localization;
using System.Globalization;
using Layout = RalnoRa.Utils.Printing.Layout;
using Region = evrilix.ListLabel25.Dom.Region;

namespace RalnoRa.GC.Printing
{
	public class PrintEngine
	{
		/// <summary>
		/// Path templates in the temp folder. The &lt;hash&gt; token is replaced at use with a
		/// layout name or a content hash. GetNewListLabelInstance strips and rewrites the extension
		/// on every call to match the layout's content type, so these hold the names for the last
		/// instance created.
		/// </summary>
		private static string _localProjectFileName = Path.GetTempPath() + @"TalteTor\<hash>.lst";
		private static string _localThumbnailFileName = Path.GetTempPath() + @"TalteTor\<hash>.lsv";
		private static string _localPrinterSettingsFileName = Path.GetTempPath() + @"TalteTor\<hash>.lsp";

		/// <summary>
		/// Cache of query results loaded by the LoadUserData designer function, keyed by the
		/// designer's key. GetDesignerFunctions resets it to null whenever it builds a new function
		/// set, so each new engine instance starts with an empty cache.
		/// </summary>
		private static Dictionary<string, DataView> _userData = null;
		/// <summary>
		/// The object last handed to the engine by PrintLL, Export or Design. The item-attribute
		/// designer functions read it, so they only see a document when the bound data is the
		/// document itself. For label or card layouts the bound data is its Details collection
		/// instead.
		/// </summary>
		private static object _layoutData = null;

		/// <summary>
		/// Serialises GetNewListLabelInstance only; other code reads the static fields it rewrites
		/// without taking the lock.
		/// </summary>
		private static readonly object printLock = new object();
		/// <summary>
		/// Text that LL_DrawPage paints across each page; null or empty means no watermark.
		/// GetNewListLabelInstance sets it per instance, and SetWatermarkText may replace it later,
		/// called from InjectVariables.
		/// </summary>
		private static string _watermarkText = null;

		/// <summary>
		/// These are translated once when the type is initialised, so they keep the language that
		/// was active at that moment.
		/// </summary>
		private static string DEMO_TEXT = Language.Translate(38926);
		private static string DRAFT_TEXT = Language.Translate(38927);
		private static string CONSULTATION_TEXT = Language.Translate(40323);
		
		/// <summary>
		/// Extenders added by RegisterExtender. On every print, export and design, InjectVariables
		/// asks each of them, in registration order, for extra data tables.
		/// </summary>
		private static List<IPrintingExtender> _extenders = new List<IPrintingExtender>();

		#region LL

		/// <summary>
		/// Design-session state. OnDesignSaveFilename sets these when the designer saves, and
		/// Design reads them after the designer closes. Both are reset at the start of each Design
		/// call.
		/// </summary>
		private static bool _wasSaved;
		private static string _fileName;

		/// <summary>
		/// Builds a configured engine instance for one print, export or design run. Under printLock
		/// it resets the watermark, makes sure the temp folder exists (logging but not failing if
		/// it cannot), picks the engine language from the thread culture and retargets the static
		/// temp file names to the layout's content type. It then sets the currency symbol,
		/// registers the designer functions and hooks DrawPage and Disposed. The returned instance
		/// belongs to the caller.
		/// </summary>
		private static ListLabel GetNewListLabelInstance(Layout currentLayout)
		{
			lock (printLock)
			{
				// When SolroMex.IsDemo is set, the demo text is the watermark from the start, and
				// SetWatermarkText later refuses to replace it.
				if (SolroMex.IsDemo)
				{
					_watermarkText = DEMO_TEXT;
				}
				else
				{
					_watermarkText = null;
				}

				string tempPath = Path.GetTempPath();
				string devPath = Path.Combine(tempPath, "TalteTor");
				if (!Directory.Exists(devPath))
				{
					try
					{
						Directory.CreateDirectory(devPath);
					}
					catch (Exception e)
					{
						Log.Write("Could not create TalteTor folder in " + tempPath);
						Log.Write(e);
					}
				}

				LlLanguage language = LlLanguage.English;
				ListLabel LL = null;

				// Only the fallback constructor below uses this: pt-PT and pt-AO map to
				// Portuguese, es-ES to Spanish, and any other culture to English.
				if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "pt-PT") language = LlLanguage.Portuguese;
				else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "pt-AO") language = LlLanguage.Portuguese;
				else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "es-ES") language = LlLanguage.Spanish;


				int culture = 0;
				// The culture-based constructor is tried first. If it throws, the instance is
				// built again from the enum language above and the error message is logged.
				try
				{
					LL = new ListLabel(System.Threading.Thread.CurrentThread.CurrentCulture)
					{
						LicensingInfo = "YOUR_LICENSING_INFO",
					
						CompressStorage = true,
						AutoFileAlsoNew = false,
						AutoShowSelectFile = false,
						MaximumDataDefinitionRecursionDepth = 4
					};
					culture = System.Threading.Thread.CurrentThread.CurrentCulture.LCID;
				}
				catch (Exception e) {
					LL = new ListLabel(language)
					{
						LicensingInfo = "YOUR_LICENSING_INFO",
						
						CompressStorage = true,
						AutoFileAlsoNew = false,
						AutoShowSelectFile = false,
						MaximumDataDefinitionRecursionDepth = 4
					};
					culture = new CultureInfo(Language.CurrentLanguage).LCID;
					Log.Write(e.Message);
				}

				// Each name loses the four characters starting at its last dot, which is a
				// three-letter extension with its dot, and then gets the extension for this
				// layout. For example, ...\<hash>.lst becomes ...\<hash> and then ...\<hash>.lbl
				// for a label. List layouts also switch AutoMasterMode to AsFields, and any type
				// other than List or Label gets the card extensions.
				_localThumbnailFileName = _localThumbnailFileName.Remove(_localThumbnailFileName.LastIndexOf('.'), 4);
				_localProjectFileName = _localProjectFileName.Remove(_localProjectFileName.LastIndexOf('.'), 4);
				_localPrinterSettingsFileName = _localPrinterSettingsFileName.Remove(_localPrinterSettingsFileName.LastIndexOf('.'), 4);

				if (currentLayout.ContentType == LayoutProjectType.List) {
					LL.AutoMasterMode = LlAutoMasterMode.AsFields;
					_localProjectFileName += ".lst";
					_localThumbnailFileName += ".lsv";
					_localPrinterSettingsFileName += ".lsp";
				} else if (currentLayout.ContentType == LayoutProjectType.Label)
				{
					_localProjectFileName += ".lbl";
					_localThumbnailFileName += ".lbv";
					_localPrinterSettingsFileName += ".lbp";
				}
				else
				{
					_localProjectFileName += ".crd";
					_localThumbnailFileName += ".crv";
					_localPrinterSettingsFileName += ".crp";
				}

				// The engine's currency option follows the global currency symbol as it is when
				// the instance is made.
				string symbol = GlobalVars.GlobalCurrency.Symbol;
				LL.Core.LlSetOptionString(LlOptionString.Currency, symbol);

				// GetDesignerFunctions creates new function objects on each call and also clears
				// the user-data cache.
				LL.DesignerFunctions.AddRange(GetDesignerFunctions());

				LL.DrawPage += LL_DrawPage;
				LL.Disposed += LL_Disposed;

				FillStaticTextDictionary(LL);

				return LL;
			}
		}

		/// <summary>
		/// Acts only when the sender is a ListLabel. It detaches the DrawPage and Disposed handlers
		/// from that instance and the evaluate handlers of eight of the shared static designer
		/// function objects.
		/// </summary>
		private static void LL_Disposed(object sender, EventArgs e)
		{
			if (sender != null && sender is ListLabel LL)
			{
				LL.Disposed -= LL_Disposed;
				LL.DrawPage -= LL_DrawPage;
				aiw.EvaluateFunction -= aiw_EvaluateFunction;
				imageConverter.EvaluateFunction -= ImageConverter_EvaluateFunction;
				dbexecute.EvaluateFunction -= Dbexecute_EvaluateFunction;
				issueNumberText.EvaluateFunction -= issueNumberText_EvaluateFunction;
				generateMBReferenceCheckDigit.EvaluateFunction -= generateMBReferenceCheckDigit_EvaluateFunction;
				clearString.EvaluateFunction -= clearString_EvaluateFunction;
				getUserData.EvaluateFunction -= GetUserData_EvaluateFunction;
				loadUserData.EvaluateFunction -= LoadUserData_EvaluateFunction;
			}
		}

		/// <summary>
		/// Extenders are appended without a duplicate check, so registering one twice makes
		/// InjectVariables add its data tables twice.
		/// </summary>
		public static void RegisterExtender(IPrintingExtender extender)
		{
			_extenders.Add(extender);
		}

		public static bool Print<T>(T printingObject, Layout layout, PrintingSetting settings)
		{
			return Print<T>(printingObject, layout, settings, null);
		}

		/// <summary>
		/// Only ListAndLabel layouts are accepted. Document content goes to PrintDok and every
		/// other content type to PrintLL. A null layout throws on the first check.
		/// </summary>
		public static bool Print<T>(T printingObject, Layout layout, PrintingSetting settings, List<ReportPrintParameter> injectableData)
		{
			if (layout.LayoutType != LayoutTypes.ListAndLabel) throw new Exception("Invalid LayoutType");

			if (layout.ContentType == LayoutProjectType.Document) return PrintDok(printingObject, layout, settings, injectableData);
			else return PrintLL(printingObject, layout, settings, injectableData);
		}

		/// <summary>
		/// Prints or previews Document-type layouts without the ListLabel engine. Returns false
		/// when settings is null, when a preview fails (the error is logged) or when printing
		/// throws (silently). Sales documents are first checked against the layout text, and a
		/// missing required field throws LayoutFieldValidationException to the caller.
		/// </summary>
		private static bool PrintDok<T>(T printingObject, Layout layout, PrintingSetting settings, List<ReportPrintParameter> injectableData)
		{
			if (settings != null)
			{
				SalesDocument saleDoc = null;
				if (printingObject is SalesDocument)
				{
					saleDoc = printingObject as SalesDocument;
					ValidateDocumentVariables(layout.ToString(), saleDoc);
				}

				switch (settings.PrintMode)
				{
					case PrintingMode.Preview:
						try
						{
							// The HTML engine assembly and its Engine type are loaded by name on
							// the first preview and cached in static fields for later calls.
							// Preview is invoked by reflection with the layout, the object and the
							// extra parameters.
							if (_dokDesign == null) _dokDesign = Assembly.Load("RalnoRa.GC.HtmlEngine");
							if (_dokEngine == null) _dokEngine = _dokDesign.GetType("RalnoRa.GC.HtmlEngine.Engine");

							_dokEngine.InvokeMember("Preview", BindingFlags.InvokeMethod, Type.DefaultBinder, "", new object[] { layout, printingObject, injectableData });
							return true;
						}
						catch (Exception e)
						{
							Log.Write(e);
						}

						break;

					case PrintingMode.Print:
					default:
						try
						{
							// GetCorrectDockLayoutData clones and reshapes transaction documents
							// before printing.
							var layoutData = GetCorrectDockLayoutData(layout, printingObject);
							var checkedGuidInstances = settings.ChekedInstancesList;

							// For layouts without MultipleJobPrinting, the checked-instance list
							// is hidden from the CupponPrinter constructor and restored right
							// after, so the caller's settings end unchanged.
							if (!layout.MultipleJobPrinting) settings.ChekedInstancesList = null;

							CupponPrinter printer = new CupponPrinter(settings);
							settings.ChekedInstancesList = checkedGuidInstances;
							printer.Add(injectableData);
							printer.Print(layout.ToString(), layoutData);
							return true;
						}
						catch
						{
							break;
						}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Runs one print or preview through the engine. It creates the instance, unwraps a
		/// ReportBase to its generic report when it has one, reshapes the data and injects
		/// variables and providers. It then sets viewer permissions and printer options and prints
		/// once or once per issue. A user abort returns true. Other exceptions are rethrown after
		/// the instance is disposed; all except validation errors are logged first.
		/// </summary>
		private static bool PrintLL<T>(T printingObject, Layout layout, PrintingSetting settings, List<ReportPrintParameter> injectableData)
		{
			Exception exception = null;

			ListLabel LL = null;

			try
			{
				LL = GetNewListLabelInstance(layout);

				object layoutData = printingObject;

				// A report that has a generic report is replaced by it before reshaping; otherwise
				// the object itself is passed on.
				if (printingObject.GetType().InheritsFrom(typeof(ReportBase))) {
					ReportBase report = (ReportBase)layoutData;
					if (report.HasGenericReport) layoutData = report.GetGenericReport();
				}

				DataProviderCollection providers = new DataProviderCollection();
				// layoutDataType is the type of the object before reshaping, and it decides
				// multiple-issue printing below. rootMember names the table that the provider
				// exposes.
				layoutData = GetCorrectLayoutData(ref LL, layout, ref layoutData, out string rootMember, out Type layoutDataType);
				
				// Providers from extenders go into the collection before the main object provider.
				InjectVariables(ref LL, layout, ref layoutData, injectableData, settings, providers, false, rootMember);

				ObjectDataProvider dataProvider = new ObjectDataProvider(layoutData);
				dataProvider.FlattenStructure = true;
				dataProvider.RootTableName = rootMember;
				providers.Add(dataProvider);

				// Stored for the item-attribute designer functions, which are evaluated while the
				// engine runs.
				_layoutData = layoutData;

				LL.DataMember = rootMember;

				LL.AutoDestination = (LlPrintMode)settings.PrintMode;

				ItemTransactionDocument transactionDocument = printingObject as ItemTransactionDocument;

				// Preview always blocks export, design mode and two further viewer actions given
				// as raw codes. The export dialog is blocked as well unless settings.AllowExport
				// is set.
				if(settings.PrintMode == PrintingMode.Preview)
				{
					LL.AutoShowPrintOptions = false;
					LL.Core.LlViewerProhibitAction((int)LlViewerAction.Export);
					LL.Core.LlViewerProhibitAction((int)LlViewerAction.DesignMode);
					LL.Core.LlViewerProhibitAction(-1);
					LL.Core.LlViewerProhibitAction(-2);

					if (!settings.AllowExport) LL.Core.LlViewerProhibitAction((int)LlViewerAction.ExportDialog);

					// && binds tighter than ||, so the flag is true for a transaction document
					// that is both certified and new, or whose series SourceBilling is Z. Any
					// other object gives false. When the flag is true, or AllowPrint is off, every
					// print, mail and export route in the viewer is prohibited.
					bool printable = transactionDocument != null && (transactionDocument.IsCertified && transactionDocument.IsNew || transactionDocument.SeriesEntity.SourceBilling == (int)SourceBilling.Z);

					if (!settings.AllowPrint || printable)
					{
						LL.Core.LlViewerProhibitAction((int) LlViewerAction.Print);
						LL.Core.LlViewerProhibitAction((int) LlViewerAction.PrintDialog);
						LL.Core.LlViewerProhibitAction((int) LlViewerAction.OfflineMode);
						LL.Core.LlViewerProhibitAction((int) LlViewerAction.SendMailDialog);
						LL.Core.LlViewerProhibitAction((int) LlViewerAction.ExportDialog);
					}
					else
					{
						LL.Core.LlSetPreviewOption((int) LlViewerAction.Print, -1);
						LL.Core.LlSetPreviewOption((int) LlViewerAction.PrintDialog, -1);
						LL.Core.LlSetPreviewOption((int) LlViewerAction.ExportDialog, -1);
						LL.Core.LlSetPreviewOption((int) LlViewerAction.OfflineMode, -1);
						LL.Core.LlSetPreviewOption((int) LlViewerAction.SendMailDialog, -1);
					}
				}
				else
				{
					// For real printing, the print dialog appears only when
					// settings.ShowPrintDialog is set.
					LL.AutoShowPrintOptions = settings.ShowPrintDialog;
				}

				LL.DataSource = providers;
				// Viewer button actions are logged to the console only under an attached debugger.
				if (System.Diagnostics.Debugger.IsAttached)
				{
					LL.ViewerButtonClicked += OnViewerButtonClicked;
				}

				// Runs when the engine sets up print options. It loads the project DOM that
				// matches the content type and points the first region at settings.PrinterName, in
				// quotes, when one is given. It also adjusts copies, checks required
				// sales-document fields against the DOM, forces the paper format and applies the
				// label offset, then closes and disposes the DOM.
				LL.DefinePrintOptions += (c,e) =>
				{
					ProjectBase proj = null;
					if (layout.ContentType == LayoutProjectType.Card) proj = new ProjectCard(LL);
					else if(layout.ContentType == LayoutProjectType.Label)proj = new ProjectLabel(LL);
					else proj = new ProjectList(LL);

					proj.GetFromParent();
					
					Region projRegion = proj.Regions[0];

					// The copy count is read before the device change and written back after it,
					// so it ends as it was before the printer switch.
					string copies = projRegion.Copies;
					
					if (!string.IsNullOrWhiteSpace(settings.PrinterName))
					{
						projRegion.Device.Name = "\"" +settings.PrinterName +"\"";
					}

					projRegion.Copies = copies;

					// set labels and cards copies to the document number of copies
					if (layout.ContentType == LayoutProjectType.Label || (layout.EntityType.IsGenericType && layout.EntityType.GetGenericTypeDefinition() == typeof(List<>)))
					{
						// Label layouts and list-of-entities layouts take the document copy count
						// only when the project still says "1" and CopyNumber is positive.
						// CopyNumber 3 turns "1" into "3", while a project already set to "2" is
						// left alone.
						if (projRegion.Copies == "1" && settings != null && settings.CopyNumber > 0) projRegion.Copies = settings.CopyNumber.ToString();
					}

					// A failed check throws LayoutFieldValidationException from this handler. If
					// it reaches PrintLL, it is rethrown there without logging.
					if (layout.EntityType == typeof(SalesDocument))ValidateDocumentVariables(proj,layout.Content,layoutData);

					projRegion.ForcePaperFormat = "true";

					if (settings != null && settings.LabelOffset != 0) LL.Core.LlPrintSetOption(LlPrintOption.Offset, settings.LabelOffset);

					proj.Close();
					proj.Dispose();
				};

				// Per-issue printing applies when the data type is Document or derives directly
				// from Document or ItemTransactionDocument. Deeper subclasses do not qualify.
				bool multipleIssuePrint = layoutDataType != null && (layoutDataType == typeof(Document) || layoutDataType.BaseType == typeof(Document) || layoutDataType.BaseType == typeof(ItemTransactionDocument));

				Stream printerSettingsContent = null;
				if (layout.PrinterSetting != null)printerSettingsContent = layout.PrinterSetting.Content;

				// With MultipleJobPrinting, each issue becomes its own job. Settings are changed
				// in place: CopyNumber is left at 1 and IssueNumber at the last value used, and
				// the caller sees both after return.
				if (layout.MultipleJobPrinting && multipleIssuePrint)
				{
					if (settings.ChekedInstancesList != null && settings.ChekedInstancesList.Count > 0)
					{
						// With checked instances there is one job per entry, IssueNumber comes
						// from the list, and each job is followed by a 1.5-second pause.
						settings.CopyNumber = 1;
						
						for (int i = 0; i < settings.ChekedInstancesList.Count; i++)
						{
							settings.IssueNumber = settings.ChekedInstancesList[i];
							InjectNumberOfIssues(ref LL, layoutDataType, settings);
							LL.Print((LlProject)layout.ContentType, layout.Content, printerSettingsContent);

							System.Threading.Thread.Sleep(1500);
						}
					}
					else
					{
						// Without checked instances, CopyNumber 3 becomes three single-copy jobs
						// with IssueNumber 1, 2 and 3. InjectNumberOfIssues then sets
						// NumberOfIssues to 1 for each.
						int tmp = settings.CopyNumber;
						settings.CopyNumber = 1;

						for (int i = 0; i < tmp; i++)
						{
							settings.IssueNumber = i + 1;
							InjectNumberOfIssues(ref LL, layoutDataType, settings);
							LL.Print((LlProject)layout.ContentType, layout.Content, printerSettingsContent);
						}
					}
				}
				else
				{
					// For a single job, the copy and issue variables are refreshed from settings
					// before printing.
					InjectNumberOfIssues(ref LL, layoutDataType, settings);
					LL.Print((LlProject)layout.ContentType, layout.Content, printerSettingsContent);
				}
			}
			catch (LL_User_Aborted_Exception)
			{

			}
			catch (LayoutFieldValidationException e)
			{
				exception = e;
			}
			catch (Exception e)
			{
				Log.Write(e);
				exception = e;
			}
			finally
			{
				// Runs on every path, including the exception paths, before any rethrow below.
				LL.Dispose();
			}

			if (exception != null) throw exception;

			return true;
		}

		/// <summary>
		/// Sets the watermark unless SolroMex.IsDemo is set, so the demo watermark chosen in
		/// GetNewListLabelInstance always wins.
		/// </summary>
		private static void SetWatermarkText(string text)
		{
			if (!SolroMex.IsDemo) // always skip this if in demo mode
			{
				_watermarkText = text;
			}
		}

		/// <summary>
		/// Paints the watermark after each page is drawn. It skips designer previews and runs with
		/// no watermark text. The text is drawn once, rotated along the diagonal of a cell one
		/// tenth the size of the page, with its size scaled to the cell and to the text length.
		/// </summary>
		private static void LL_DrawPage(object sender, DrawPageEventArgs e)
		{
			if (sender != null && sender is ListLabel LL)
			{
				if (e.IsBeforePaint) return;

				if (e.IsDesignerPreview) // we don't want to show watermarks on the designer
				{
					return;
				}

				if (string.IsNullOrEmpty(_watermarkText)) return;

				var proj = new ProjectList(LL);
				proj.GetFromParent();

				Graphics graphics = e.Graphics;
				string text = _watermarkText;

				// The page size comes from the first region of the project, loaded as a list DOM.
				Size paperSize = proj.Regions[0].Paper.Extent.Get();

				float paperHeigth = paperSize.Height;
				Color colorToPrintOn = Color.LightGray;

				// Pages taller than 297012 use a height of 148506 for the cell calculation, and
				// black instead of light grey.
				if (paperHeigth > 297012)
				{
					paperHeigth = 148506;
					colorToPrintOn = Color.Black;
				}

				// Worked case, a 210000 x 297000 page with five-letter text. The cell is 21000 x
				// 29700 and the angle is -atan(29700/21000) ≈ -0.955 rad. That is below -π/4, so
				// diag = cos(angle) ≈ 0.577. Multiplying by 21000 × 29700 and dividing by 5 ×
				// 10000 gives a font size of about 7200, and the angle becomes about -54.7
				// degrees. The origin is moved to half a cell before rotating.
				SizeF cellSize = new SizeF(paperSize.Width / 10, paperHeigth / 10);
				GraphicsPath graphicsPath = new GraphicsPath();

				graphics.TranslateTransform(cellSize.Width / 2, cellSize.Height / 2);
				double angle = -Math.Atan((double)(cellSize.Height / cellSize.Width));

				double diag = 0;

				if (angle < -Math.PI/4)
				{
					diag = Math.Cos(angle);
				}
				else
				{
					diag = -Math.Sin(angle);
				}

				diag *= cellSize.Width * cellSize.Height;
				diag /= text.Length * 10000;  //This operation is need to converto to points

				Font font = new Font(new FontFamily("Arial"), (float)diag, FontStyle.Bold);
				angle *= 180 / Math.PI;

				graphics.RotateTransform((float) angle);
				// The text is first laid out at the origin only to measure its bounds. It is then
				// laid out again, shifted by half of those bounds, so the string is centred on the
				// rotated origin.
				GraphicsPath temporaryGraphicsPath  = new GraphicsPath();
				temporaryGraphicsPath.AddString(text, font.FontFamily, (int)font.Style, font.Size,
					new PointF(0, 0), StringFormat.GenericDefault);

				RectangleF bounds = temporaryGraphicsPath.GetBounds();
				temporaryGraphicsPath.Dispose();

				graphicsPath.AddString(text, font.FontFamily, (int)font.Style, font.Size, new PointF(-(bounds.Width+bounds.X) / 2, -(bounds.Height+bounds.Y) / 2), StringFormat.GenericDefault);

				// The fill uses the chosen colour at alpha 25 and the outline a pen 25 wide. The
				// transform is reset after drawing.
				graphics.FillPath(new SolidBrush(Color.FromArgb(25, colorToPrintOn)), graphicsPath);
				graphics.DrawPath(new Pen(colorToPrintOn, 25), graphicsPath);
				graphics.ResetTransform();

				graphicsPath.Dispose();
				graphics.Dispose();
			}
		}

		#endregion
		#region Design

		/// <summary>
		/// Design without extra parameters; see the overload below.
		/// </summary>
		public static bool Design(Layout layout, object ExampleData = null)
		{
			return Design(layout, null, ExampleData);
		}

		/// <summary>
		/// Opens the engine designer for a layout and stores the result back into it. Sample data
		/// is built from layout.MetaData unless ExampleData is given. MySqlConnection data is bound
		/// as a database provider and anything else as an object provider. After a save, the layout
		/// gets new content, printer settings, a SHA-256 HashCode, a thumbnail and a printer name.
		/// Returns whether a save happened; exceptions are logged and rethrown after the instance
		/// is disposed.
		/// </summary>
		public static bool Design(Layout layout, List<ReportPrintParameter> injectableData, object ExampleData = null)
		{
			if (layout.LayoutType != LayoutTypes.ListAndLabel) throw new Exception(Language.Translate(42876));

			_wasSaved = false;
			_fileName = "";

			ListLabel LL = GetNewListLabelInstance(layout);

			try
			{
				object layoutData;

				if (ExampleData == null)
				{
					Type entityType = layout.EntityType;

					// For reports, the instance is created only to learn the generic report type
					// and to supply default parameters. These are an empty Report.Filter and
					// Report.ViewDescription plus the report's own parameters, used only when the
					// caller passed none.
					if (layout.EntityType.InheritsFrom(typeof(ReportBase)))
					{
						var report = (ReportBase) Activator.CreateInstance(layout.EntityType);
						if (report.HasGenericReport) entityType = report.GetGenericReport().GetType();

						if (injectableData == null || injectableData.Count == 0)
						{
							// we also need to inject the filter 
							injectableData = new List<ReportPrintParameter>();
							injectableData.Add(new ReportPrintParameter("Report.Filter", string.Empty));
							injectableData.Add(new ReportPrintParameter("Report.ViewDescription", string.Empty));
							injectableData.AddRange(report.GetReportParameters());
						}
					}

					EntityFiller ef = new EntityFiller(entityType);
					layoutData = ef.FillObject(layout.MetaData);
				}
				else layoutData = ExampleData;

				layoutData = GetCorrectLayoutData(ref LL, layout, ref layoutData, out string rootMember, out Type layoutDataType);
				DataProviderCollection providers = new DataProviderCollection();
				InjectVariables(ref LL, layout, ref layoutData, injectableData, providers, true, rootMember);

				if (layoutDataType == typeof(MySqlConnection))
				{
					var cnn = layoutData as MySqlConnection;
					// The connection is opened if needed and switched to the configured database
					// before the designer binds to it.
					if (!(cnn.State == ConnectionState.Open)) cnn.Open();

					cnn.ChangeDatabase(IniFile.DbName);
					MySqlConnectionDataProvider dataProvider = new MySqlConnectionDataProvider(cnn);
					providers.Add(dataProvider);
				}
				else
				{
					ObjectDataProvider dataProvider = new ObjectDataProvider(layoutData);
					dataProvider.FlattenStructure = true;
					dataProvider.RootTableName = rootMember;

					providers.Add(dataProvider);
					LL.DataMember = rootMember;
				}

				// Preview is combined here with a raw flag value. AutoProjectFile puts the layout
				// name in place of the <hash> token.
				LL.AutoDestination = LlPrintMode.Preview | (LlPrintMode)1;
				LL.AutoProjectFile = _localProjectFileName.Replace("<hash>", layout.Name);

				LL.DataSource = providers;

				_layoutData = layoutData;

				LL.SaveFilename += OnDesignSaveFilename;

				// A null printer-settings stream, or a null content stream further down, is
				// replaced by an empty stream, so the designer always has streams to write into.
				if (layout.PrinterSetting.Content == null) layout.PrinterSetting.Content = new MemoryStream();

				if (layout.Content != null)
				{
					// Under an attached debugger, internal layouts that were not loaded from the
					// database are edited directly from their resource file instead of the stream.
					if (System.Diagnostics.Debugger.IsAttached)
					{
						if (layout.Internal && !layout.LoadedFromDb)
						{
							LL.AutoProjectFile = layout.ResourceFilePath;
							LL.Design((LlProject)layout.ContentType);
						}
						else
						{
							LL.Design((LlProject)layout.ContentType, layout.Content, layout.PrinterSetting.Content);
						}
					}
					else
					{
						LL.Design((LlProject)layout.ContentType, layout.Content, layout.PrinterSetting.Content);
					}
				}
				else
				{
					// For a new layout the designer writes into an empty stream. If Design throws
					// here, a warning shows the exception message and the method returns false.
					if (layout.Content == null) layout.Content = new MemoryStream();

					//whill return an exception if license lockes subreports
					try
					{
						LL.Design((LlProject)layout.ContentType, layout.Content, layout.PrinterSetting.Content);
					}
					catch (Exception ex)
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), ex.Message);
						return false;
					}
	 
					// The save flag from OnDesignSaveFilename counts only if the project file
					// named after the layout exists. The content is then reloaded from the saved
					// file, and the printer settings from their temp file when it is present.
					if (_wasSaved) _wasSaved = File.Exists(_localProjectFileName.Replace("<hash>", layout.Name));

					if (_wasSaved)
					{
						layout.Content.FromFile(_fileName);

						if (File.Exists(_localPrinterSettingsFileName.Replace("<hash>", layout.Name)))
						{
							using (var file = File.OpenRead(_localPrinterSettingsFileName.Replace("<hash>", layout.Name)))
							{
								MemoryStream ms = new MemoryStream();
								ms.SetLength(file.Length);

								file.Read(ms.GetBuffer(), 0, (int) file.Length);
								layout.PrinterSetting.Content = ms;
							}
						}
					}
				}

				// Hashing, file renaming and thumbnail creation apply only to saved layouts that
				// are external or were loaded from the database.
				if ((!layout.Internal || layout.LoadedFromDb) && _wasSaved)
				{
					layout.HashCode = "";
					
					// ComputeHash reads the stream to its end, which is why the position is reset.
					// The 32-byte digest becomes 64 lowercase hex characters; a first byte of 0x0A
					// adds "0a".
					byte[] bytes = new SHA256Managed().ComputeHash(layout.Content);

					foreach (byte b in bytes) layout.HashCode += b.ToString("x2");
					layout.Content.Position = 0;

					// The project file moves to a temp file named by the hash, replacing any file
					// already there.
					if (File.Exists(LL.AutoProjectFile))
					{
						if (File.Exists(_localProjectFileName.Replace("<hash>", layout.HashCode))) File.Delete(_localProjectFileName.Replace("<hash>", layout.HashCode));
						File.Move(LL.AutoProjectFile, _localProjectFileName.Replace("<hash>", layout.HashCode));

						if (File.Exists(_localPrinterSettingsFileName.Replace("<hash>", layout.HashCode)))
							layout.PrinterSetting.Content.ToFile(_localPrinterSettingsFileName.Replace("<hash>", layout.HashCode));

						// A sketch of the project is created and its thumbnail file is loaded,
						// saved as a JPEG stream into layout.Thumbnail, and deleted. Any failure
						// here is swallowed and the previous thumbnail is kept.
						try
						{
							//Make Pagethumnails; 
							LL.Core.LlCreateSketch((LlProject)layout.ContentType, _localProjectFileName.Replace("<hash>", layout.HashCode));
							using (Image thumbnailImage = Image.FromFile(_localThumbnailFileName.Replace("<hash>", layout.HashCode)))
							{
								MemoryStream ms = new MemoryStream();
								thumbnailImage.Save(ms, ImageFormat.Jpeg);
								ms.Seek(0, SeekOrigin.Begin);
								layout.Thumbnail = ms;
							}

							File.Delete(_localThumbnailFileName.Replace("<hash>", layout.HashCode));
						}
						catch (Exception)
						{
						}
					}

					// The printer name is read from the settings text between DeviceName=" and the
					// next quote, then the stream is rewound for later readers.
					if (layout.PrinterSetting.Content != null && layout.PrinterSetting.Content.CanRead)
					{
						string printerSettings = layout.PrinterSetting.Content.StreamToString();
						layout.PrinterSetting.PrinterName = printerSettings.TextBetween("DeviceName=\"", "\"");
						layout.PrinterSetting.Content.Position = 0;
					}
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
			finally
			{
				LL.Dispose();
			}

			return _wasSaved;
		}



		#endregion  
		#region Export
		/// <summary>
		/// Export without extra parameters; see the overload below.
		/// </summary>
		public static bool Export<T>(T exportObject, Layout layout, PrintingSetting settings)
		{
			return Export(exportObject, layout, settings, null);
		}

		/// <summary>
		/// The file chosen in the save dialog for an export given only a file name; null when
		/// cancelled. A method of its own, so an export to a full path (the task service, under
		/// Mono) never loads the dialog's WPF assembly.
		/// </summary>
		private static string AskExportFileName(string fileName, string fileExtencion)
		{
			var saveFileDialog = new Microsoft.Win32.SaveFileDialog();

			saveFileDialog.FileName = fileName;
			saveFileDialog.DefaultExt = fileExtencion;
			saveFileDialog.Filter = $@"Documents ({fileExtencion})|*{fileExtencion}";

			var dialogResult = saveFileDialog.ShowDialog();

			return dialogResult == false ? null : saveFileDialog.FileName;
		}

		/// <summary>
		/// Exports a layout to a PDF, HTML or RTF file. Document layouts go to CupponPrinter as
		/// PDF, with settings.LayoutName as the target. Other layouts run through the engine much
		/// as in PrintLL: the file name comes from settings.LayoutName, a location is asked for
		/// when the name has no directory, and PDF signing follows the export. Returns false only
		/// when the save dialog is cancelled. A user abort returns true; other errors are logged
		/// and rethrown.
		/// </summary>
		public static bool Export<T>(T exportObject, Layout layout, PrintingSetting settings, List<ReportPrintParameter> injectableData)
		{
			if (layout.LayoutType != LayoutTypes.ListAndLabel) throw new Exception(Language.Translate(42876));

			if (layout != null && layout.ContentType == LayoutProjectType.Document)
			{
				var printer = new CupponPrinter(exportObject);
				printer.Add(injectableData);

				return printer.ExportPdf(layout.ToString(), settings.LayoutName);
			}

			ListLabel LL = null;

			string fileName = "";
			string dirName = "";

			try
			{
				LL = GetNewListLabelInstance(layout);

				object layoutData = exportObject;

				layoutData = GetCorrectLayoutData(ref LL, layout, ref layoutData, out string rootMember, out Type layoutDataType);
				DataProviderCollection providers = new DataProviderCollection();

				InjectVariables(ref LL, layout, ref layoutData, injectableData, settings, providers, false, rootMember);

				ObjectDataProvider dataProvider = new ObjectDataProvider(layoutData);
				dataProvider.FlattenStructure = true;
				dataProvider.RootTableName = rootMember;
				providers.Add(dataProvider);

				_layoutData = layoutData;

				LL.DataMember = rootMember;

				LL.AutoDestination = (LlPrintMode)settings.PrintMode;

				if (settings.PrintMode == PrintingMode.Preview) LL.AutoShowPrintOptions = false;

				LL.DataSource = providers;

				// An empty LayoutName defaults to the layout name with slashes and backslashes
				// turned into underscores, so "Sales/Invoice" becomes "Sales_Invoice".
				if (string.IsNullOrEmpty(settings.LayoutName)) settings.LayoutName = layout.Name.Replace("/", "_").Replace(@"\", "_");

				// PDF is the target for any format other than HTML and RTF.
				LlExportTarget exportTarget = LlExportTarget.Pdf;
				string fileExtencion = ".pdf";

				if (settings.ExportFormat == ExportFormats.HTML)
				{
					exportTarget = LlExportTarget.Html;
					fileExtencion = ".htm";
				}
				else if (settings.ExportFormat == ExportFormats.RTF)
				{
					exportTarget = LlExportTarget.Rtf;
					fileExtencion = ".rtf";
				}

				// Same print-options setup as in PrintLL, except that only label layouts take
				// CopyNumber, with no positive-count check and no sales-document validation.
				LL.DefinePrintOptions += (c, e) =>
				{
					ProjectBase proj = null;
					if (layout.ContentType == LayoutProjectType.Card) proj = new ProjectCard(LL);
					else if (layout.ContentType == LayoutProjectType.Label) proj = new ProjectLabel(LL);
					else proj = new ProjectList(LL);

					proj.GetFromParent();

					Region projRegion = proj.Regions[0];

					string copies = projRegion.Copies;

					if (!string.IsNullOrWhiteSpace(settings.PrinterName))
					{
						projRegion.Device.Name = "\"" + settings.PrinterName + "\"";
					}

					projRegion.Copies = copies;

					// set labels copies to the document number of copies
					if (layout.ContentType == LayoutProjectType.Label)
					{
						if (projRegion.Copies == "1") projRegion.Copies = settings.CopyNumber.ToString();
					}

					projRegion.ForcePaperFormat = "true";

					if (settings != null && settings.LabelOffset != 0) LL.Core.LlPrintSetOption(LlPrintOption.Offset, settings.LabelOffset);

					proj.Close();
					proj.Dispose();
				};

				// The extension is appended unless the name already ends with it, ignoring case:
				// "Invoice" becomes "Invoice.pdf" and "Report.PDF" is kept. A relative name
				// resolves against the current directory for the access check, which throws a
				// translated error when CheckDirectoryAccess fails.
				fileName = settings.LayoutName.ToLower().EndsWith(fileExtencion) ? settings.LayoutName : settings.LayoutName + fileExtencion;
				dirName = Path.GetDirectoryName(Path.GetFullPath(fileName));

				if (!RalnoRa.Utils.Utils.CheckDirectoryAccess(dirName, true))
					throw new Exception(Language.Translate(42877));

				// A bare file name with no directory part opens the save dialog; a full path is
				// used as given.
				if (fileName.Equals(Path.GetFileName(fileName)))
				{
					fileName = AskExportFileName(fileName, fileExtencion);

					if (fileName == null)
					{
						return false;
					}
				}

				ExportConfiguration expConfig = new ExportConfiguration(exportTarget, fileName, layout.Content, layout.PrinterSetting.Content);
				expConfig.ShowResult = false;
				expConfig.ProjectType = (LlProject)layout.ContentType;
				// The PDF title metadata is set before the export, and HandlePdfSign then signs
				// the written file according to the signing configuration.
				LL.Core.LlXSetParameter(LlExtensionType.Export, "PDF", "PDF.Title", "XD Software PDF");
				LL.Export(expConfig);

				HandlePdfSign(expConfig, layoutData);
			}
			catch (LL_User_Aborted_Exception)
			{

			}
			catch (Exception e)
			{
				Log.Write($@"Error trying to export file: ""{fileName}"" to: ""{dirName}""");

				Log.Write(e);
				LL.Dispose();
				throw;
			}

			LL.Dispose();
			return true;
		}

		/// <summary>
		/// Shows the engine's offset and print-options dialogs for a layout. The chosen printer
		/// name and label offset come back in a new PrintingSetting with CopyNumber 0. A null
		/// layout or content skips the dialogs and returns empty values. A user abort or any error
		/// returns null.
		/// </summary>
		public static PrintingSetting ShowPrintConfigurationWindow(IntPtr parentWindowId, Layout layout)
		{
			try
			{
				string printerName = "";
				string printerPort = "";
				int offset = 0;

				if (layout != null && layout.Content != null)
				{
					ListLabel LL = GetNewListLabelInstance(layout);

					EntityFiller ef = new EntityFiller(layout.EntityType);
					object layoutData = ef.FillObject(layout.MetaData);

					layoutData = GetCorrectLayoutData(ref LL, layout, ref layoutData, out string rootMember, out Type layoutDataType);

					if (layoutDataType == typeof(MySqlConnection))
					{
						var cnn = layoutData as MySqlConnection;
						if (!(cnn.State == ConnectionState.Open)) cnn.Open();

						cnn.ChangeDatabase(IniFile.DbName);
						MySqlConnectionDataProvider dataProvider = new MySqlConnectionDataProvider(cnn);
						LL.DataSource = dataProvider;
					}
					else
					{
						ObjectDataProvider dataProvider = new ObjectDataProvider(layoutData);
						dataProvider.FlattenStructure = true;
						dataProvider.RootTableName = rootMember;

						DataProviderCollection providers = new DataProviderCollection();
						providers.Add(dataProvider);

						InjectVariables(ref LL, layout, ref layoutData, null, null, providers, false, rootMember);

						LL.DataSource = providers;
						LL.DataMember = rootMember;
					}

					if (layout.PrinterSetting.Content == null) layout.PrinterSetting.Content = new MemoryStream();

					// The project is opened as a label DOM, whatever the layout's content type.
					ProjectBase proj = new ProjectLabel(LL);
					proj.Open(layout.Content);

					LL.Core.LlPrintSelectOffsetEx(parentWindowId);
					LL.Core.LlPrintOptionsDialog(parentWindowId, Language.Translate(42878));
					LL.Core.LlPrintGetPrinterInfo(ref printerName, ref printerPort);
					offset = LL.Core.LlPrintGetOption(LlPrintOption.Offset);

					proj.Dispose();
				}

				return new PrintingSetting
				{
					LabelOffset = offset,
					PrinterName = printerName,
					CopyNumber = 0,
					ShowPrintDialog = false
				};
			}
			catch (LL_User_Aborted_Exception)
			{
				return null;
			}
			catch (Exception e)
			{
				Log.Write(e);
				return null;
			}
		}

		/// <summary>
		/// Lets the user pick a label offset, starting from currentOffset, writes the choice back
		/// into it and saves the project. Nothing happens for a null layout or content. A user
		/// abort leaves the offset unchanged; other errors are logged and rethrown.
		/// </summary>
		public static void RequestLableOffset(IntPtr parentWindowId, Layout layout, ref int currentOffset)
		{
			try
			{
				if (layout != null && layout.Content != null)
				{
					ListLabel LL = GetNewListLabelInstance(layout);

					// Data and variables are bound only when the fresh instance has no data source
					// yet, and one copy is assumed for the issue variables.
					if (LL.DataSource == null)
					{
						EntityFiller ef = new EntityFiller(layout.EntityType);
						object layoutData = ef.FillObject(layout.MetaData);

						layoutData = GetCorrectLayoutData(ref LL, layout, ref layoutData, out string rootMember, out Type layoutDataType);

						if (layoutDataType == typeof(MySqlConnection))
						{
							var cnn = layoutData as MySqlConnection;
							if (!(cnn.State == ConnectionState.Open)) cnn.Open();

							cnn.ChangeDatabase(IniFile.DbName);
							MySqlConnectionDataProvider dataProvider = new MySqlConnectionDataProvider(cnn);
							LL.DataSource = dataProvider;
						}
						else
						{
							ObjectDataProvider dataProvider = new ObjectDataProvider(layoutData);
							dataProvider.FlattenStructure = true;
							dataProvider.RootTableName = rootMember;

							DataProviderCollection providers = new DataProviderCollection();
							providers.Add(dataProvider);

							InjectVariables(ref LL, layout, ref layoutData, null, null, providers, false, rootMember);

							LL.DataSource = providers;
							LL.DataMember = rootMember;
						}

						InjectNumberOfIssues(ref LL, layoutDataType, new PrintingSetting { CopyNumber = 1 });
					}

					ProjectBase proj = new ProjectLabel(LL);
					proj.Open(layout.Content);

					LL.Core.LlPrintSetOption(LlPrintOption.Offset, currentOffset);
					LL.Core.LlPrintSelectOffsetEx(parentWindowId);
					currentOffset = LL.Core.LlPrintGetOption(LlPrintOption.Offset);

					proj.Save();
					proj.Dispose();
				}
			}
			catch (LL_User_Aborted_Exception)
			{
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
		}

		/// <summary>
		/// Signs the exported file when a signature configuration exists. Document data is signed
		/// under All, or under FiscalOnly when its type is a fiscal sale document. Any other data
		/// is signed only when SignListings is set. layoutData is the reshaped object, so label or
		/// card exports of a transaction document, which are bound to its Details, follow the
		/// listing rule.
		/// </summary>
		private static void HandlePdfSign(ExportConfiguration expConfig, object layoutData)
		{
			PDFSigningManager mag = new PDFSigningManager();
			PDFSignatureConfig signatureConfig = mag.GetPDFSignatureConfig();
			if(signatureConfig == null) return;

			Document document = layoutData as Document;

			if (document != null)
			{
				if (signatureConfig.PDFSigningOption == PDFSigningOption.All)
				{
					mag.Sign(Path.GetFullPath(expConfig.Path));
				}
				else if (signatureConfig.PDFSigningOption == PDFSigningOption.FiscalOnly)
				{
					if (document.TypeEntity.IsFiscalSaleDocument(true))
					{
						mag.Sign(Path.GetFullPath(expConfig.Path));
					}
				}
			}
			else if(signatureConfig.SignListings)
			{
				mag.Sign(Path.GetFullPath(expConfig.Path));
			}
		}
		#endregion
		#region FillTables

		/// <summary>
		/// Turns the caller's object into what the engine binds, returns it and names its root
		/// table in rootMember; layoutDataType is the incoming object's type. Generic reports,
		/// ReportBase reports, foreign-typed lists, DataViews and dashboards are wrapped in
		/// generated types whose properties hold the header values and the list. Transaction
		/// documents are cloned and prepared for printing, and other objects pass through. Label
		/// and card layouts get the bare list instead of a wrapper.
		/// </summary>
		private static object GetCorrectLayoutData(ref ListLabel LL, Layout layout, ref object layoutData, out string rootMember, out Type layoutDataType)
		{
			try
			{
				object returnObject = null;
				rootMember = layout.EntityType.Name; // This is just a precaution and might not be correct... in fact, at least for the ReceiptDetails it is not correct
				layoutDataType = layoutData.GetType();

				string genericCaption = "";
				if (layoutDataType.InheritsFrom(typeof(GenericReport)))
				{
					if (layoutDataType.BaseType == typeof(GenericReport))
					{
						GenericReport report = layoutData as GenericReport;
						object headerObject = null;
						// Type names become property names by dropping every "BE" anywhere in the
						// name (and, for lists, the closing bracket), then keeping the text after
						// the last dot. "RalnoRa.Entities.CustomerBE" gives "Customer", and a
						// List`1[...CustomerBE] also gives "Customer". The Substring length equals
						// the number of characters after that dot.
						rootMember = report.Header.GetType().ToString().Replace("BE", "");
						rootMember = rootMember.Substring(rootMember.LastIndexOf('.') + 1, Math.Abs((rootMember.LastIndexOf('.')) - rootMember.Length) - 1);

						string detailsCaption = report.Details.GetType().ToString().Replace("]", "").Replace("BE", "");
						detailsCaption = detailsCaption.Substring(detailsCaption.LastIndexOf('.') + 1, Math.Abs((detailsCaption.LastIndexOf('.')) - detailsCaption.Length) - 1);

						// The generated type copies every header property and adds one more, named
						// by the details caption, that holds Details. Values are copied property
						// by property, skipping that one.
						List<KeyValuePair<string, Type>> headerProperties = report.Header.GetType().GetProperties().Select(x => new KeyValuePair<string, Type>(x.Name, x.PropertyType)).ToList();
						headerProperties.Add(new KeyValuePair<string, Type>(detailsCaption, report.Details.GetType()));
						var dynTypeBuilder = new DynamicObjectBuilder(headerProperties, rootMember);

						headerObject = dynTypeBuilder.GetNewInstance();
						for (int i = 0; i < headerProperties.Count; i++)
						{
							if (headerProperties[i].Key == detailsCaption) continue;

							var prop = dynTypeBuilder.GeneratedType.GetProperty(headerProperties[i].Key);

							PropertyInfo propSource = report.Header.GetType().GetProperty(headerProperties[i].Key);

							// Indexed properties are read using their parameter names as the index
							// values.
							ParameterInfo[] indexers = propSource.GetIndexParameters();

							object value;
							if (indexers.Length != 0)
							{
								string[] keys = indexers.Select(x => x.Name).ToArray();
								value = propSource.GetValue(report.Header, keys);
							}
							else
							{
								value = propSource.GetValue(report.Header, null);
							}

							prop.SetValue(headerObject, value, null);
						}

						var prop1 = dynTypeBuilder.GeneratedType.GetProperty(detailsCaption);
						prop1.SetValue(headerObject, report.Details, null);

						returnObject = headerObject;

						// Header variables are added directly to the engine's variables.
						if (report.HeaderVars != null)
						{
							foreach (KeyValuePair<string, object> keyValuePair in report.HeaderVars)
							{
								LL.Variables.Add(keyValuePair.Key, (object)keyValuePair.Value);
							}
						}
					}
					else
					{
						// Types deeper than a direct GenericReport subclass are bound as they are,
						// under their own type name.
						returnObject = layoutData;
						rootMember = layoutData.GetType().Name;
					}
				}
				else if (layoutDataType.InheritsFrom(typeof(ReportBase)))
				{
					ReportBase reportBase = (ReportBase) layoutData;

					try
					{
						// The caption comes from the item type of Values; if that lookup throws,
						// it comes from ValuesType.
						genericCaption = EntityFiller.ListOfWhat(reportBase.Values).ToString().Replace("]", "").Replace("BE", "");
					}
					catch (Exception)
					{
						genericCaption = reportBase.ValuesType.ToString().Replace("]", "").Replace("BE", "");
					}
					
					genericCaption = genericCaption.Substring(genericCaption.LastIndexOf('.') + 1, Math.Abs((genericCaption.LastIndexOf('.')) - genericCaption.Length) - 1);

					if (layout.ContentType == LayoutProjectType.Label || layout.ContentType == LayoutProjectType.Card)
					{
						// we cannot add the lists as a property of an object so we will have to take another approach
						rootMember = genericCaption;

						// A null or empty Values is replaced by a new empty List of ValuesType, so
						// the engine still sees a typed list.
						if (reportBase.Values != null && reportBase.Values.Count > 0)
						{
							returnObject = reportBase.Values;
						}
						else
						{
							returnObject = Activator.CreateInstance(typeof(List<>).MakeGenericType(reportBase.ValuesType));
						}
					}
					else
					{
						returnObject = GetReportLayoutData(reportBase);
					}
				}
				else if (layoutDataType.IsGenericType && layout.EntityType != layoutDataType.GetGenericArguments()[0])
				{
					// This branch handles lists whose item type differs from the layout's entity
					// type. The root name starts as "License" and keeps that value for the list
					// wrapper.
					rootMember = "License";

					string caption = "";
					// A non-empty List<XDfreeBE> is recast to a list of the concrete type of its
					// first element, and the caption is that type's name. A first element of
					// another type leaves the caption empty, and an empty list takes the general
					// path below.
					if (layoutData.GetType() == typeof(List<XDfreeBE>) && (layoutData as List<XDfreeBE>).Count > 0)
					{
						object listItemType = (layoutData as List<XDfreeBE>)[0];
						var animals = (List<XDfreeBE>) layoutData;
						
						if (listItemType is XDfree01)
						{
							layoutData = animals.Select(x=>(XDfree01)x).ToList();
							caption = "XDfree01";
						}

						else if (listItemType is XDfree02)
						{
							layoutData = animals.Select(x=>(XDfree02)x).ToList();
							caption = "XDfree02";
						}
						
						else if (listItemType is XDfree03)
						{
							layoutData = animals.Select(x=>(XDfree03)x).ToList();
							caption = "XDfree03";
						}

					}
					else
					{
						caption = EntityFiller.ListOfWhat(layoutData).ToString().Replace("]", "").Replace("BE", "");
						caption = caption.Substring(caption.LastIndexOf('.') + 1, Math.Abs((caption.LastIndexOf('.')) - caption.Length) - 1);
					}

					if (layout.ContentType == LayoutProjectType.Label || layout.ContentType == LayoutProjectType.Card)
					{
						rootMember = caption;
						returnObject = layoutData;
					}
					else
					{
						// List layouts get a generated wrapper with a ReportName property holding
						// the layout name and a property named by the caption holding the list.
						List<KeyValuePair<string, Type>> genericProperties = new List<KeyValuePair<string, Type>>();
						genericProperties.Add(new KeyValuePair<string, Type>("ReportName", typeof(string)));
						genericProperties.Add(new KeyValuePair<string, Type>(caption, layoutDataType));
						var dynTypeBuilder = new DynamicObjectBuilder(genericProperties, rootMember);

						object headerObject = dynTypeBuilder.GetNewInstance();

						PropertyInfo prop = dynTypeBuilder.GeneratedType.GetProperty("ReportName");
						prop.SetValue(headerObject, layout.Name, null);
						
						prop = dynTypeBuilder.GeneratedType.GetProperty(caption);
						prop.SetValue(headerObject, layoutData, null);

						returnObject = headerObject;
					}
				}
				else if (layoutDataType == typeof(DataView))
				{
					rootMember = "License";
					string caption = "ReportData";

					Type itemType = null;
					// The table is converted to a typed list, and itemType receives the generated
					// item type.
					IList genericList = Collections.ToList(((DataView)layoutData).Table, out itemType);

					if (layout.ContentType == LayoutProjectType.Label || layout.ContentType == LayoutProjectType.Card)
					{
						rootMember = caption;
						returnObject = genericList;
					}
					else
					{
						List<KeyValuePair<string, Type>> genericProperties = new List<KeyValuePair<string, Type>>();
						genericProperties.Add(new KeyValuePair<string, Type>("ReportName", typeof(string)));
						genericProperties.Add(new KeyValuePair<string, Type>(caption, itemType));
						var dynTypeBuilder = new DynamicObjectBuilder(genericProperties, rootMember);

						object headerObject = dynTypeBuilder.GetNewInstance();
						
						PropertyInfo prop = dynTypeBuilder.GeneratedType.GetProperty("ReportName");
						prop.SetValue(headerObject, layout.Name, null);

						prop = dynTypeBuilder.GeneratedType.GetProperty(caption);
						prop.SetValue(headerObject, genericList, null);

						returnObject = headerObject;
					}
				}
				else if (layoutDataType == typeof(DashboardData))
				{
					// A dashboard becomes one generated object holding the DashboardData itself
					// plus one property per widget; GetReportLayoutData reshapes each widget.
					List<KeyValuePair<string, Type>> widgetProperties = new List<KeyValuePair<string, Type>>();
					List<KeyValuePair<string, object>> widgets = new List<KeyValuePair<string, object>>();
					widgetProperties.Add(new KeyValuePair<string, Type>("DashboardData", layoutDataType));

					Dictionary<string, int> countWidgetName = new Dictionary<string, int>();
					var reportWidgets = ((DashboardData) layoutData).ReportWidgets;

					// Without ReportWidgets, widgets are created from the metadata entries after
					// the first one, each from its ContentType. Entries that fail to instantiate
					// are logged and skipped.
					if (reportWidgets == null && layout.MetaData != null && layout.MetaData.Count > 1)
					{
						reportWidgets = new List<ReportBase>();
						for (int i = 1; i < layout.MetaData.Count; i++)
						{
							var metaData = layout.MetaData[i];
							try
							{
								ReportBase report = (ReportBase)Activator.CreateInstance(metaData.ContentType);
								if (report != null) reportWidgets.Add(report);
							}
							catch (Exception e)
							{
								Log.Write(e);
							}
						}
					}

					string sufix = null;
					foreach (ReportBase reportWidget in reportWidgets)
					{
						string widgetCaption = reportWidget.GetType().Name;
						// Repeated widget types get numbered suffixes: the first SalesReport keeps
						// its name, the second becomes SalesReport_1 and the third SalesReport_2.
						if (countWidgetName.ContainsKey(widgetCaption))
						{
							sufix = "_" + (++countWidgetName[widgetCaption]).ToString();
						}
						else
						{
							countWidgetName.Add(widgetCaption, 0);
							sufix = string.Empty;
						}

						object widget = GetReportLayoutData(reportWidget);

						widgetProperties.Add(new KeyValuePair<string, Type>(widgetCaption + sufix, widget.GetType()));
						widgets.Add(new KeyValuePair<string, object>(widgetCaption + sufix, widget));
					}

					var dynTypeBuilder = new DynamicObjectBuilder(widgetProperties, rootMember);
					object widgetObject = dynTypeBuilder.GetNewInstance();

					var prop = dynTypeBuilder.GeneratedType.GetProperty("DashboardData");
					prop.SetValue(widgetObject, layoutData, null);
						
					foreach (KeyValuePair<string, object> widget in widgets)
					{
						prop = dynTypeBuilder.GeneratedType.GetProperty(widget.Key);
						prop.SetValue(widgetObject, widget.Value, null);
					}

					returnObject = widgetObject;
				}
				else
				{
					returnObject = layoutData;

					// For transaction documents, a type that is not valued is cloned and its
					// values cleared, so the caller's object is untouched. Sales documents are
					// cloned again and get fresh deduction, addition and fuel-tax lists. These
					// lists are filled only when SolroMex.ClientCountryCode is 351, and the
					// details may be grouped for printing.
					if (layout.EntityType.InheritsFrom(typeof(ItemTransactionDocument)))
					{
						ItemTransactionDocument itemTransactionDocument = layoutData as ItemTransactionDocument;
						if (!itemTransactionDocument.TypeEntity.IsValued)
						{
							//Itransaction documents defined as not valued need to be valued when printing, if this is gonna be saved again, that value needs to be cleared
							itemTransactionDocument = (ItemTransactionDocument) itemTransactionDocument.Clone(true, false, true);
							returnObject = itemTransactionDocument;
							itemTransactionDocument.ClearValues();
						}
						
						var saleDoc = itemTransactionDocument as SalesDocument;
						if (saleDoc != null)
						{
							saleDoc = (SalesDocument)((ItemTransactionDocument) saleDoc).Clone(true, false, true);
							
							saleDoc.InvoiceDeductions = new List<InvoiceDeduction>();
							saleDoc.InvoiceAdditions = new List<InvoiceDeduction>();
							saleDoc.FuelTaxes = new List<FuelTaxDescriptor>();

							if (SolroMex.ClientCountryCode == 351)
							{
								AppendDeductionAndAdditions(saleDoc);
								// The fuel-tax lines taken here are informative eco taxes that are
								// not undeductable.
								AppendFuelTaxDescriptors(saleDoc, x => x.Item.IsInformativeEcoTax() && !x.Item.IsUndeductableEcoTax());
							}


							if (FlagSettingsManager.HasFlag(AdvancedFlags.GroupSalesOnPrint))
							{
								saleDoc.Details = saleDoc.Details.GroupForPrinting();
							}

							itemTransactionDocument = saleDoc;
							returnObject = saleDoc;
						}
						
						// SortKey records each line's original position, so lines in the same item
						// group keep their order, and lines without an item or group go last. For
						// example, A(g2), B(none), C(g1), D(g2) sort to C, A, D, B.
						if (itemTransactionDocument.TypeEntity.PrintSortByItemgroup)
						{
							var sortedList = itemTransactionDocument.Details.ToList();

							for (int i = 0; i < sortedList.Count; i++)
							{
								sortedList[i].SortKey = i;
							}

							sortedList.Sort((x, x1) =>
							{
								if (x.Item == null || x.Item.BaseGroup == null) return (x1.Item == null || x1.Item.BaseGroup == null) ? x.SortKey.CompareTo(x1.SortKey) : 1;

								if (x1.Item == null || x1.Item.BaseGroup == null) return -1;

								if (x.Item.BaseGroup.Id.CompareTo(x1.Item.BaseGroup.Id) == 0)
								{
									return x.SortKey.CompareTo(x1.SortKey);
								}

								return x.Item.BaseGroup.Id.CompareTo(x1.Item.BaseGroup.Id);
							});

							ObservableCollection<SalesDocumentDetail> saleDetails = new ObservableCollection<SalesDocumentDetail>(sortedList);
							itemTransactionDocument.Details = saleDetails;
						}


						// Label and card layouts bind to the detail lines under the root
						// "DetailData". The document and its entity are added as variables
						// instead.
						if (layout.ContentType == LayoutProjectType.Label || layout.ContentType == LayoutProjectType.Card)
						{
							rootMember = "DetailData";

							string prefix = layout.EntityType.Name + ".Entity.";

							LL.Variables.AddFromObject(layout.EntityType.Name, itemTransactionDocument);
							LL.Variables.AddFromObject(layout.EntityType.Name + ".Entity", itemTransactionDocument.Entity);

							//Add extra fields as variables for labels
							if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(Entity).Name))
							{
								var tables = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(Entity).Name];
								foreach (var table in tables.Values)
								{
									// Extra tables of Entity that allow only one registry become
									// the variables <EntityType>.Entity.<table>.Id and
									// <EntityType>.Entity.<table>.<field>. A null Id becomes 0.
									if (!table.AllowMultipleRegistries)
									{
										string id = table.Name + ".Id";
										object fieldValue = itemTransactionDocument.Entity[id];
										if (fieldValue == null) fieldValue = 0;
										LL.Variables.Add(prefix + id, fieldValue);

										if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(table.GetFullTableName()))
										{
											Dictionary<string, EntityExtraField> fields = GlobalVars.GlobalDictionaryExtraFieldsByTable[table.GetFullTableName()];
											foreach (EntityExtraField field in fields.Values)
											{
												string fieldName = table.Name + "." + field.Name;
												fieldValue = itemTransactionDocument.Entity[fieldName];
												//In the case of empty values, we have to set them to the respective default value
												if (fieldValue == null)
												{
													if (field.FieldType == typeof(string)) fieldValue = "";
													else if (field.FieldType == typeof(bool)) fieldValue = false;
													else if (field.FieldType == typeof(Bitmap)) continue;
													else if (field.FieldType == typeof(decimal)) fieldValue = new decimal(0);
													else if (field.FieldType == typeof(LongText)) fieldValue = "";
													else fieldValue = Activator.CreateInstance(field.FieldType);
												}

												// Null values were replaced above by type defaults,
												// except Bitmap fields, which were skipped, so only
												// non-null values are added.
												if (fieldValue != null) LL.Variables.Add(prefix + fieldName, fieldValue);
											}
										}
									}
								}
							}
							//End of adding of extra fields variables

							returnObject = itemTransactionDocument.Details;
						}
					}
				}

				return returnObject;
			}
			catch (Exception e)
			{
				// Errors are written to the console and rethrown to the caller.
				Console.WriteLine(e);
				throw e;
			}
		}
		
		
		/// <summary>
		/// Moves certain detail lines of a sales document into its InvoiceDeductions and
		/// InvoiceAdditions lists, using absolute amounts: a Total of -12.30 becomes 12.30. With
		/// shouldCloneSalesDoc, the document is replaced by a clone before each change, so the
		/// caller's instance is untouched and the returned one must be used. Both lists must exist
		/// on entry.
		/// </summary>
		private static SalesDocument AppendDeductionAndAdditions(SalesDocument saleDoc, bool shouldCloneSalesDoc = false)
		{
			void Clone()
			{
				if (shouldCloneSalesDoc) saleDoc = (SalesDocument)saleDoc.Clone(true, false, true);
			}

			//Handle the list of deductions
			if (saleDoc.DocumentReferences.Exists(x => x.DestinationDocumentGuid == saleDoc.Guid && x.RelationType == DocumentRelationType.Advancement)
				&& !saleDoc.DocumentReferences.Exists(x => x.DestinationDocumentGuid == saleDoc.Guid && x.RelationType == DocumentRelationType.AdvancementUsed))
			{
				Clone();

				// Advance lines move to deductions only when this document is the destination of
				// an Advancement reference and not of an AdvancementUsed one. Each deduction takes
				// the identifier from the line's first detail reference.
				List<SalesDocumentDetail> details = saleDoc.Details.Where(x => x.Item.ItemType == (int)ItemType.Advance).ToList();
				for (int i = 0; i < details.Count; i++)
				{
					saleDoc.Details.Remove(details[i]);

					var deduction = new InvoiceDeduction()
					{
						Description = details[i].Description,
						Identifier = details[i].DetailReferences[0].OriginDocIdentifier,
						Total = Math.Abs(details[i].Total),
						NetAmount = Math.Abs(details[i].TotalNetAmount),
						TaxAmount = Math.Abs(details[i].TotalTaxAmount),
					};

					saleDoc.InvoiceDeductions.Add(deduction);
				}
			}

			// Eco-tax and returnable-package lines with a negative TotalAmount become deductions.
			if (saleDoc.Details.Any(x => (x.Item.ItemType == (int)ItemType.EcoTax || x.Item.ItemType == (int)ItemType.ReturnablePackage) && x.TotalAmount<0))
			{
				Clone();
				List<SalesDocumentDetail> details = saleDoc.Details.Where(x => (x.Item.ItemType == (int)ItemType.EcoTax || x.Item.ItemType == (int)ItemType.ReturnablePackage) && x.TotalAmount<0).ToList();
				for (int i = 0; i < details.Count; i++)
				{
					saleDoc.Details.Remove(details[i]);

					var deduction = new InvoiceDeduction()
					{
						Description = details[i].Description,
						Total = Math.Abs(details[i].Total),
						NetAmount = Math.Abs(details[i].TotalNetAmount),
						TaxAmount = Math.Abs(details[i].TotalTaxAmount),
					};

					saleDoc.InvoiceDeductions.Add(deduction);
				}
			}
			
			// Only a positive returnable-package line triggers this step. Once triggered, it also
			// moves positive eco-tax lines into additions.
			if (saleDoc.Details.Any(x => x.Item.ItemType == (int)ItemType.ReturnablePackage && x.TotalAmount>0))
			{
				Clone();
				List<SalesDocumentDetail> details = saleDoc.Details.Where(x => (x.Item.ItemType == (int)ItemType.EcoTax || x.Item.ItemType == (int)ItemType.ReturnablePackage) && x.TotalAmount>0).ToList();
				for (int i = 0; i < details.Count; i++)
				{
					saleDoc.Details.Remove(details[i]);

					var deduction = new InvoiceDeduction()
					{
						Description = details[i].Description,
						Total = Math.Abs(details[i].Total),
						NetAmount = Math.Abs(details[i].TotalNetAmount),
						TaxAmount = Math.Abs(details[i].TotalTaxAmount),
					};

					saleDoc.InvoiceAdditions.Add(deduction);
				}
			}
			
			// For cashier lines, CashIn lines become additions and CashOut lines deductions. Every
			// cashier line is removed from Details, including any cashier type that is neither.
			if (saleDoc.Details.Any(x => x.Item.ItemType.IsCashierItem()))
			{
				Clone();
				var details = saleDoc.Details.Where(x => x.Item.ItemType.IsCashierItem()).ToList();

				saleDoc.InvoiceAdditions.AddRange(details.Select(c => (c.Item.ItemType, new InvoiceDeduction()
				{
					Description = c.Description,
					Total = Math.Abs(c.Total),
					NetAmount = Math.Abs(c.TotalNetAmount),
					TaxAmount = Math.Abs(c.TotalTaxAmount)
				}))
				.Where(c => c.Item1 == (int)ItemType.CashIn)
				.Select(c => c.Item2));

				saleDoc.InvoiceDeductions.AddRange(details.Select(c => (c.Item.ItemType, new InvoiceDeduction()
					{
						Description = c.Description,
						Total = Math.Abs(c.Total),
						NetAmount = Math.Abs(c.TotalNetAmount),
						TaxAmount = Math.Abs(c.TotalTaxAmount)
					}))
					.Where(c => c.Item1 == (int)ItemType.CashOut)
					.Select(c => c.Item2));
				
				details.ForEach(c => saleDoc.Details.Remove(c));
			}
			
			// Each list ends with at least one entry; an empty one gets a blank InvoiceDeduction.
			if (saleDoc.InvoiceDeductions.Count == 0) saleDoc.InvoiceDeductions.Add(new InvoiceDeduction());
			if (saleDoc.InvoiceAdditions.Count == 0) saleDoc.InvoiceAdditions.Add(new InvoiceDeduction());
			return saleDoc;
		}

		/// <summary>
		/// Replaces fuel eco-tax lines with one FuelTaxDescriptor per fuel item, when the
		/// FuelTaxDescription module is active and an informative eco-tax line exists. Each line
		/// the predicate accepts is removed, and its parent line, found by ParentGuid, is grouped
		/// by ItemKeyId, ignoring case. Lines whose parent is missing or has no key are dropped
		/// without a descriptor.
		/// </summary>
		private static void AppendFuelTaxDescriptors(SalesDocument saleDoc, Func<SalesDocumentDetail, bool> isValidFuelTaxDetail)
		{
			//Handle the list of fuel taxes
			if (SolroMex.IsModuleActive(LicenseModules.FuelTaxDescription) && saleDoc.Details.Any(x => x.Item.IsInformativeEcoTax()))
			{
				var fuelTaxDetails = saleDoc.Details.Where(isValidFuelTaxDetail).ToList();

				for (int i = 0; i < fuelTaxDetails.Count; i++)
				{
					var fuelTaxDetail = fuelTaxDetails[i];
					saleDoc.Details.Remove(fuelTaxDetail);

					var fuelTaxSaleDoc = saleDoc.Details.FirstOrDefault(x => x.Guid == fuelTaxDetail.ParentGuid);

					if (fuelTaxSaleDoc == null) continue;

					var groupId = fuelTaxSaleDoc.ItemKeyId;

					if (string.IsNullOrWhiteSpace(groupId)) continue;

					var fuelTaxDescriptor = saleDoc.FuelTaxes.FirstOrDefault(x => x.ItemKeyId.Equals(groupId, StringComparison.InvariantCultureIgnoreCase));

					// The first line for a key creates the descriptor from the parent item's
					// ExtraInfo. Numeric fields are parsed in the current culture, with 0 on
					// failure. Later lines only add their net amount, so 0.50 and 0.30 for the
					// same item give 0.80.
					if (fuelTaxDescriptor == null)
					{
						fuelTaxDescriptor = new FuelTaxDescriptor()
						{
							ItemKeyId = groupId,
							FuelTaxAmount = fuelTaxDetail.TotalNetAmount,
							Nomenclature = fuelTaxSaleDoc.Item.ExtraInfo.PropertyValue1,
							Designation = fuelTaxSaleDoc.Item.ExtraInfo.PropertyValue2,
							FossilEnergyPercentage = decimal.TryParse(fuelTaxSaleDoc.Item.ExtraInfo.PropertyValue3, out var fossilEnergyPercentage) ? fossilEnergyPercentage : 0,
							RenewableEnergyPercentage = decimal.TryParse(fuelTaxSaleDoc.Item.ExtraInfo.PropertyValue4, out var renewableEnergyPercentage) ? renewableEnergyPercentage : 0,
							CO2Value = decimal.TryParse(fuelTaxSaleDoc.Item.ExtraInfo.PropertyValue5, out var co2Value) ? co2Value : 0,
							CO2Unit = fuelTaxSaleDoc.Item.ExtraInfo.PropertyValue6,
							BiofuelOvercharge = decimal.TryParse(fuelTaxSaleDoc.Item.ExtraInfo.PropertyValue7, out var biofuelOvercharge) ? biofuelOvercharge : 0
						};
						saleDoc.FuelTaxes.Add(fuelTaxDescriptor);
					}
					else
					{
						fuelTaxDescriptor.FuelTaxAmount += fuelTaxDetail.TotalNetAmount;
					}
				}
			}
		}
		
		/// <summary>
		/// Prepares a transaction document for the Document engine much as GetCorrectLayoutData
		/// does for list layouts, with three differences. Deductions are built on clones, the
		/// fuel-tax filter takes every informative eco tax, and sorting by item group has no
		/// original-order tiebreak. Other objects are returned unchanged.
		/// </summary>
		private static object GetCorrectDockLayoutData(Layout layout, object layoutData)
		{
			object returnObject = layoutData;

			if (layout.EntityType.InheritsFrom(typeof(ItemTransactionDocument)))
			{
				//This is ugly, but is the way to convert all of the documents in a generic way
				ItemTransactionDocument itemTransactionDocument = layoutData as ItemTransactionDocument;
				if (!itemTransactionDocument.TypeEntity.IsValued)
				{
					//Itransaction documents defined as not valued need to be valued when printing, if this is gonna be saved again, that value needs to be cleared
					// we need to pess true in cloned as to return the correct entity
					itemTransactionDocument = (ItemTransactionDocument)itemTransactionDocument.Clone(true, false, true);
					returnObject = itemTransactionDocument;
					itemTransactionDocument.ClearValues();
				}

				SalesDocument saleDoc = itemTransactionDocument as SalesDocument;
				if (saleDoc != null)
				{
					// These lists are replaced on whatever instance saleDoc refers to. That is the
					// caller's object when the type is valued, because no clone was made above.
					saleDoc.InvoiceDeductions = new List<InvoiceDeduction>();
					saleDoc.InvoiceAdditions = new List<InvoiceDeduction>();
					saleDoc.FuelTaxes = new List<FuelTaxDescriptor>();

					//Handle the list of deductions
					if (SolroMex.ClientCountryCode == 351)
					{
						saleDoc = AppendDeductionAndAdditions(saleDoc, true);
						saleDoc = (SalesDocument)saleDoc.Clone(true,false,true);
						
						//Handle the list of fuel taxes
						AppendFuelTaxDescriptors(saleDoc, s => s.Item.IsInformativeEcoTax());
					}
					
					if (FlagSettingsManager.HasFlag(AdvancedFlags.GroupSalesOnPrint))
					{
						saleDoc.Details = saleDoc.Details.GroupForPrinting();
					}

					itemTransactionDocument = saleDoc;
					returnObject = itemTransactionDocument;
				}

				if (itemTransactionDocument.TypeEntity.PrintSortByItemgroup)
				{
					var sortedList = itemTransactionDocument.Details.ToList();

					sortedList.Sort((x, x1) =>
					{
						if (x.Item == null || x.Item.BaseGroup == null) return (x1.Item == null || x1.Item.BaseGroup == null) ? 0 : 1;

						if (x1.Item == null || x1.Item.BaseGroup == null) return -1;

						return x.Item.BaseGroup.Id.CompareTo(x1.Item.BaseGroup.Id);
					});

					ObservableCollection<SalesDocumentDetail> saleDetails = new ObservableCollection<SalesDocumentDetail>(sortedList);
					itemTransactionDocument.Details = saleDetails;
				}
			}
			else returnObject = layoutData;

			return returnObject;
		}

		/// <summary>
		/// Builds a generated object for a report with a ReportName property, a property holding
		/// the values list, and one property for each parameter that has a value. DataView values
		/// are converted to a typed list under "ReportData". Other values are named from their item
		/// type, as in GetCorrectLayoutData.
		/// </summary>
		private static object GetReportLayoutData(ReportBase reportBase)
		{
			string genericCaption;
			string name;
			object valuesList = reportBase.Values;

			var genericProperties = new List<KeyValuePair<string, Type>>();
			genericProperties.Add(new KeyValuePair<string, Type>("ReportName", typeof(string)));

			if (reportBase.Values is DataView)
			{
				genericCaption = "ReportData";
				name = reportBase.Name;
				Type itemType;
				IList genericList = Collections.ToList(((DataView) reportBase.Values).Table, out itemType);
				genericProperties.Add(new KeyValuePair<string, Type>(genericCaption, null));
				valuesList = genericList;
			}
			else
			{
				Type itemType = null;
				try
				{
					genericCaption = EntityFiller.ListOfWhat(reportBase.Values).ToString().Replace("]", "").Replace("BE", "");
					itemType = reportBase.Values.GetType();
				}
				catch
				{
					genericCaption = reportBase.ValuesType.ToString().Replace("]", "").Replace("BE", "");
					itemType = reportBase.ValuesType;
				}

				genericCaption = genericCaption.Substring(genericCaption.LastIndexOf('.') + 1, Math.Abs((genericCaption.LastIndexOf('.')) - genericCaption.Length) - 1);
				name = reportBase.GetType().Name;
				genericProperties.Add(new KeyValuePair<string, Type>(genericCaption, itemType));
			}

			var toImportData = new Dictionary<string, object>();

			// Parameters become properties named from Name, or from ParamHolder when Name is
			// empty. The name is title-cased, underscores and spaces (and '@' for holders) are
			// removed and the first letter is upper-cased, so "start date" gives "StartDate". Date
			// parameters are typed DateTime. Values are converted with Convert.ChangeType, and an
			// empty value is kept only for string parameters.
			foreach (ReportParameterGroup pg in reportBase.ParameterGroups)
			{
				if (pg.Parameters != null)
				{
					foreach (ReportParameter rep in pg.Parameters)
					{
						try
						{
							if (rep.ParameterType == typeof(Type)) // this is source specific search parameters, lookups and custom list stuff, Ignore this for the moment
							{
								continue;
							}

							Type cType = rep.ParameterType == typeof(Date) ? typeof(DateTime) : rep.ParameterType;

							string importName = string.Empty;
							if (!string.IsNullOrEmpty(rep.Name))
							{
								importName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(rep.Name).Replace("_", "").Replace(" ", "");
							}
							else if (!string.IsNullOrEmpty(rep.ParamHolder))
							{
								importName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(rep.ParamHolder).Replace("@", "").Replace("_", "").Replace(" ", "");
							}

							if (!string.IsNullOrEmpty(importName))
							{
								importName = importName.First().ToString().ToUpper() + importName.Substring(1);

								if (!string.IsNullOrEmpty(rep.ParamValue))
								{
									genericProperties.Add(new KeyValuePair<string, Type>(importName, cType));
									toImportData.Add(importName, Convert.ChangeType(rep.ParamValue, cType));
								}
								else if (cType == typeof(string))
								{
									genericProperties.Add(new KeyValuePair<string, Type>(importName, cType));
									toImportData.Add(importName, rep.ParamValue);
								}

								// For a parameter type that is not generic,
								// GetGenericTypeDefinition throws. The empty catch absorbs this
								// after the value has already been recorded, so only the Holder
								// entry is skipped.
								if (rep.GetType().GetGenericTypeDefinition() == typeof(ReportParameterList<>))
								{
									genericProperties.Add(new KeyValuePair<string, Type>(importName + "Holder", typeof(string)));
									toImportData.Add(importName + "Holder", rep.ValueHolder ?? string.Empty);
								}
							}
						}
						catch
						{
						}
					}
				}
			}

			var dynTypeBuilder = new DynamicObjectBuilder(genericProperties, name);

			object headerObject = dynTypeBuilder.GetNewInstance();
			foreach (KeyValuePair<string, object> toImportDataItem in toImportData)
			{
				dynTypeBuilder.GeneratedType.GetProperty(toImportDataItem.Key).SetValue(headerObject, toImportDataItem.Value, null);
			}


			// ReportName holds the report's Name, even in the branch that named the generated type
			// after the report class.
			var prop = dynTypeBuilder.GeneratedType.GetProperty("ReportName");
			prop.SetValue(headerObject, reportBase.Name, null);
			
			prop = dynTypeBuilder.GeneratedType.GetProperty(genericCaption);
			prop.SetValue(headerObject, valuesList, null);

			return headerObject;
		}

		private static void OnViewerButtonClicked(object e, ViewerButtonClickedEventArgs args)
		{
			Console.WriteLine(args.Action);
		}

		/// <summary>
		/// Designer save hook. It records the file the designer wrote, copies it over
		/// AutoProjectFile when the two differ, and marks the session as saved for Design to pick
		/// up.
		/// </summary>
		private static void OnDesignSaveFilename(object sender, SaveFilenameEventArgs args)
		{
			if (sender != null && sender is ListLabel && args.SavedInDesigner)
			{
				_fileName = args.SaveFilename;
				string realPath = ((ListLabel)sender).AutoProjectFile;

				if (_fileName != realPath) File.Copy(_fileName, realPath, true);

				_wasSaved = true;
			}
		}

		#region InjectVariables

		/// <summary>
		/// For callers without settings. CopyNumber 3 becomes the NumberOfIssues variable, and the
		/// copy variable for document types.
		/// </summary>
		private static void InjectVariables(ref ListLabel LL, Layout layout, ref Object layoutData, List<ReportPrintParameter> injectableData, DataProviderCollection providers, bool designMode, string rootMember)
		{
			InjectVariables(ref LL, layout, ref layoutData, injectableData, new PrintingSetting() { CopyNumber = 3 }, providers, designMode, rootMember);
		}

		/// <summary>
		/// Adds the engine variables that every layout may use: license, company info and its extra
		/// fields, caller parameters, fiscal texts per document, tax and payment slots, and draft
		/// or consultation watermarks. It then adds extender data providers and finally the copy
		/// and issue variables. The document branches depend on layout.EntityType, not on the data
		/// type.
		/// </summary>
		private static void InjectVariables(ref ListLabel LL, Layout layout, ref Object layoutData, List<ReportPrintParameter> injectableData, PrintingSetting settings, DataProviderCollection providers, bool designMode, string rootMember)
		{
			Type entityType = layout.EntityType;

			LL.Variables.AddFromObject("License", SolroMex.GetObject());
			// Falls back to a fixed company name when there is no current brand.
			LL.Variables.Add("Copyright", Branding.CurrentBrand?.ShortCompanyName ?? "XD Software");
			LL.Variables.AddFromObject("CompanyInfo", GlobalVars.GlobalXConfigBE.CompanyInformation.Clone());
			LL.Variables.AddFromObject("CompanyInfo.GlobalCurrency", GlobalVars.GlobalCurrency.Clone()); // for all billing documents, we need currency signal
			LL.Variables.Add("CompanyInfo.TaxRegimePrintMessage", GlobalVars.GlobalXConfigBE.OtherConfigurations.TaxRegimePrintMessage);

			if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(CompanyInfo).Name))
			{
				Dictionary<string, ExtraFieldsTable> tables = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(CompanyInfo).Name];
				foreach (ExtraFieldsTable table in tables.Values)
				{
					if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(table.GetFullTableName()))
					{
						Dictionary<string, EntityExtraField> fields = GlobalVars.GlobalDictionaryExtraFieldsByTable[table.GetFullTableName()];
						foreach (EntityExtraField field in fields.Values)
						{
							// Missing company extra-field values are filled with the field's
							// default before reading, and a null value is passed as an empty
							// string.
							if (!GlobalVars.GlobalXConfigBE.CompanyInformation.CustomValues.ContainsKey(table.Name + "." + field.Name))
							{
								ExtendableObjectTypeDescriptionProvider.FillCustomField(GlobalVars.GlobalXConfigBE.CompanyInformation, field);
							}
							LL.Variables.Add("CompanyInfo." + table.Name + "." + field.Name, GlobalVars.GlobalXConfigBE.CompanyInformation[table.Name + "." + field.Name] ?? string.Empty);
						}
					}
				}
			}

			if (injectableData != null)
			{
				// we need to inject the filter 
				foreach (ReportPrintParameter ele in injectableData)
				{
					// Object parameters expand under Parameters.<Caption>. Plain values keep a
					// dotted caption as it is ("Report.Filter") and otherwise get the prefix
					// ("Year" becomes "Parameters.Year"); null becomes "".
					if (ele.IsObject)
					{
						LL.Variables.AddFromObject("Parameters." + ele.Caption, ele.Value);
					}
					else
					{
						if (ele.Caption.Contains(".")) LL.Variables.Add(ele.Caption, ele.Value == null ? "" : ele.Value);
						else LL.Variables.Add("Parameters." + ele.Caption, ele.Value == null ? "" : ele.Value);
					}
				}
			}
			else if (entityType.InheritsFrom(typeof(ReportBase)))
			{
				// Reports with no parameters still get empty filter variables, so layouts that
				// reference them resolve.
				LL.Variables.Add("Report.Filter", "");
				LL.Variables.Add("Report.ViewDescription", ""); 
			}

			// A blank 150×150 bitmap is used when the company has no logo.
			if(GlobalVars.GlobalXConfigBE.CompanyInformation != null && GlobalVars.GlobalXConfigBE.CompanyInformation.Logo == null) LL.Variables.Add("CompanyInfo.Logo", new Bitmap(150, 150));

			if (entityType == typeof(ReceiptDocument) && layoutData != null)
			{
				ReceiptDocument receiptDocument = layoutData as ReceiptDocument;

				// New receipts get the draft watermark; issued ones whose series SourceBilling is
				// Z get the consultation watermark.
				if (receiptDocument.IsNew)
				{
					SetWatermarkText(DRAFT_TEXT);
				}
				else if(receiptDocument.SeriesEntity.SourceBilling == (int)SourceBilling.Z)
				{
					SetWatermarkText(CONSULTATION_TEXT);
				}

				if (SolroMex.ClientCountryCode == 244) LL.Variables.Add("SalesDocument.FiscalData", Language.Translate(42879) + Constant.SoftwareCertificateNumber + "/AGT/2019 | XD Software" + "\n" + GlobalVars.GlobalXConfigBE.TaxRegimePrintMessage());
				else LL.Variables.Add("SalesDocument.FiscalData", Language.Translate(42880) + receiptDocument.SeriesEntity.CertificationNumber.ToString() + "/AT");

				// Ten tax slots, Taxes.<name>1 to Taxes.<name>10, are always defined. With two
				// taxes, slots 1 and 2 hold real values and slots 3 to 10 hold zeros or empty
				// strings, so a layout can reference every slot.
				for (int i = 0; i < 10; i++)
				{
					if (receiptDocument.Taxes != null && receiptDocument.Taxes.Count > i)
					{
						LL.Variables.Add("Taxes.TaxId" + (i + 1).ToString(), receiptDocument.Taxes[i].Id);
						LL.Variables.Add("Taxes.TaxCode" + (i + 1).ToString(), receiptDocument.Taxes[i].TaxCode);
						LL.Variables.Add("Taxes.Description" + (i + 1).ToString(), receiptDocument.Taxes[i].Description);
						LL.Variables.Add("Taxes.Tax" + (i + 1).ToString(), receiptDocument.Taxes[i].Tax);
						LL.Variables.Add("Taxes.TaxIncidenceAmount" + (i + 1).ToString(), receiptDocument.Taxes[i].TaxIncidenceAmount);
						LL.Variables.Add("Taxes.TaxAmount" + (i + 1).ToString(), receiptDocument.Taxes[i].TaxAmount);
						LL.Variables.Add("Taxes.TaxType" + (i + 1).ToString(), receiptDocument.Taxes[i].TaxType);
						LL.Variables.Add("Taxes.ExemptionKeyId" + (i + 1).ToString(), receiptDocument.Taxes[i].ExemptionKeyId);
						LL.Variables.Add("Taxes.DocumentDescription" + (i + 1).ToString(), receiptDocument.Taxes[i].DocumentDescription);
						LL.Variables.Add("Taxes.SecondaryTaxId" + (i + 1).ToString(), receiptDocument.Taxes[i].SecondaryId);
						LL.Variables.Add("Taxes.SecondaryTax" + (i + 1).ToString(), receiptDocument.Taxes[i].SecondaryTax);
						LL.Variables.Add("Taxes.SecondaryTaxAmount" + (i + 1).ToString(), receiptDocument.Taxes[i].SecondaryTaxAmount);
					}
					else
					{
						LL.Variables.Add("Taxes.TaxId" + (i + 1).ToString(), 0);
						LL.Variables.Add("Taxes.TaxCode" + (i + 1).ToString(), "");
						LL.Variables.Add("Taxes.Description" + (i + 1).ToString(), "");
						LL.Variables.Add("Taxes.Tax" + (i + 1).ToString(), 0.00M);
						LL.Variables.Add("Taxes.TaxIncidenceAmount" + (i + 1).ToString(), 0.00M);
						LL.Variables.Add("Taxes.TaxAmount" + (i + 1).ToString(), 0.00M);
						LL.Variables.Add("Taxes.TaxType" + (i + 1).ToString(), "");
						LL.Variables.Add("Taxes.ExemptionKeyId" + (i + 1).ToString(), "");
						LL.Variables.Add("Taxes.DocumentDescription" + (i + 1).ToString(), "");
						LL.Variables.Add("Taxes.SecondaryTaxId" + (i + 1).ToString(), 0);
						LL.Variables.Add("Taxes.SecondaryTax" + (i + 1).ToString(), 0M);
						LL.Variables.Add("Taxes.SecondaryTaxAmount" + (i + 1).ToString(), 0M);	
					}
				}
			}
			else if (entityType == typeof(SalesDocument) && layoutData != null)
			{
				ItemTransactionDocument saleDoc = layoutData as ItemTransactionDocument;
				if (saleDoc != null)
				{
					if (saleDoc.IsNew)
					{
						SetWatermarkText(DRAFT_TEXT);
					}
					else if (saleDoc.SeriesEntity.SourceBilling == (int)SourceBilling.Z)
					{
						SetWatermarkText(CONSULTATION_TEXT);
					}

					string fiscalData = string.Empty;

					// The fiscal text depends on whether the type is signed, a working document
					// with a hash, or neither, and on SolroMex.ClientCountryCode. A
					// SignatureHashPT of "0" or blank counts as having no hash.
					if (saleDoc.TypeEntity.IsSignedDocument())
					{
						if (SolroMex.ClientCountryCode == 244) fiscalData = saleDoc.SignatureStampPT + "-Processado por programa validado N." + RalnoRa.Utils.Constant.SoftwareCertificateNumber + "/AGT/2019 | XD Software";
						else
						{
							if (SolroMex.XDProgram == XDProg.Gestao) fiscalData = saleDoc.SignatureStampPT + "-Processado por programa certificado XD Gestão Comercial N." + saleDoc.SeriesEntity.CertificationNumber.ToString() + "/AT";
							else fiscalData = saleDoc.SignatureStampPT + "-Processado por programa certificado N." + saleDoc.SeriesEntity.CertificationNumber.ToString() + "/AT";
						}
					}

					else if(saleDoc.TypeEntity.IsWorkingDocument() && saleDoc.SignatureHashPT != "0" && !string.IsNullOrWhiteSpace(saleDoc.SignatureHashPT))
					{
						if (SolroMex.ClientCountryCode == 244) fiscalData = saleDoc.SignatureStampPT + "-Processado por programa validado N." + RalnoRa.Utils.Constant.SoftwareCertificateNumber + "/AGT/2019 | XD Software";
						else
						{
							if (SolroMex.XDProgram == XDProg.Gestao) fiscalData = saleDoc.SignatureStampPT + "-Processado por programa certificado XD Gestão Comercial N." + saleDoc.SeriesEntity.CertificationNumber.ToString() + "/AT";
							else fiscalData = saleDoc.SignatureStampPT + "-Processado por programa certificado N." + saleDoc.SeriesEntity.CertificationNumber.ToString() + "/AT";
						}
					}

					else
					{
						if (SolroMex.ClientCountryCode == 244) fiscalData = "Emitido por programa validado N." + Constant.SoftwareCertificateNumber + "/AGT/2019 | XD Software" + GlobalVars.GlobalXConfigBE.TaxRegimePrintMessage();
						else fiscalData = "Emitido por programa certificado N." + saleDoc.SeriesEntity.CertificationNumber.ToString() + "/AT";
					}

					// For country code 351, the FC and GC invoice types get extra lines appended.
					if (SolroMex.ClientCountryCode == 351)
					{
						if (saleDoc.TypeEntity.InvoiceType == "FC") fiscalData += "\nMercadorias à consignação" + "\n" + "IVA - Não confere direito à dedução";
						else if (saleDoc.TypeEntity.InvoiceType == "GC") fiscalData += "\nMercadorias à consignação";
					}

					LL.Variables.Add("SalesDocument.FiscalData", fiscalData);

					// The load and unload flags are passed as text variables holding "True" or
					// "False".
					LL.Variables.Add("SalesDocument.HasLoadPlace", saleDoc.TypeEntity.HasLoadPlace().ToString(), LlFieldType.Text);
					LL.Variables.Add("SalesDocument.HasUnloadPlace", saleDoc.TypeEntity.HasUnloadPlace().ToString(), LlFieldType.Text);

					for (int i = 0; i < 10; i++)
					{
						if (saleDoc.Taxes != null && saleDoc.Taxes.Count > i)
						{
							LL.Variables.Add("Taxes.TaxId" + (i + 1).ToString(), saleDoc.Taxes[i].Id);
							LL.Variables.Add("Taxes.TaxCode" + (i + 1).ToString(), saleDoc.Taxes[i].TaxCode);
							LL.Variables.Add("Taxes.Description" + (i + 1).ToString(), saleDoc.Taxes[i].Description);
							LL.Variables.Add("Taxes.Tax" + (i + 1).ToString(), saleDoc.Taxes[i].Tax);
							LL.Variables.Add("Taxes.TaxIncidenceAmount" + (i + 1).ToString(), saleDoc.Taxes[i].TaxIncidenceAmount);
							LL.Variables.Add("Taxes.TaxAmount" + (i + 1).ToString(), saleDoc.Taxes[i].TaxAmount);
							LL.Variables.Add("Taxes.TaxType" + (i + 1).ToString(), saleDoc.Taxes[i].TaxType);
							LL.Variables.Add("Taxes.ExemptionKeyId" + (i + 1).ToString(), saleDoc.Taxes[i].ExemptionKeyId);
							LL.Variables.Add("Taxes.DocumentDescription" + (i + 1).ToString(), saleDoc.Taxes[i].DocumentDescription);
							LL.Variables.Add("Taxes.SecondaryTaxId" + (i + 1).ToString(), saleDoc.Taxes[i].SecondaryId);
							LL.Variables.Add("Taxes.SecondaryTax" + (i + 1).ToString(), saleDoc.Taxes[i].SecondaryTax);
							LL.Variables.Add("Taxes.SecondaryTaxAmount" + (i + 1).ToString(), saleDoc.Taxes[i].SecondaryTaxAmount);
						}
						else
						{
							LL.Variables.Add("Taxes.TaxId" + (i + 1).ToString(), 0);
							LL.Variables.Add("Taxes.TaxCode" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.Description" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.Tax" + (i + 1).ToString(), 0.00M);
							LL.Variables.Add("Taxes.TaxIncidenceAmount" + (i + 1).ToString(), 0.00M);
							LL.Variables.Add("Taxes.TaxAmount" + (i + 1).ToString(), 0.00M);
							LL.Variables.Add("Taxes.TaxType" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.ExemptionKeyId" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.DocumentDescription" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.SecondaryTaxId" + (i + 1).ToString(), 0);
							LL.Variables.Add("Taxes.SecondaryTax" + (i + 1).ToString(), 0M);
							LL.Variables.Add("Taxes.SecondaryTaxAmount" + (i + 1).ToString(), 0M);	
						}
					}

					// Five payment slots. A payment fills its slot only when its Total is
					// positive, so a zero or negative payment leaves empty values in its position.
					// ExtraInfo carries the check number when there is one.
					for (int i = 0; i < 5; i++)
					{
						if (saleDoc.PaymentDetails.Count > i && saleDoc.PaymentDetails[i].Total > 0)
						{
							LL.Variables.Add("PaymentDetails.Description" + (i + 1).ToString(), saleDoc.PaymentDetails[i].Description);
							LL.Variables.Add("PaymentDetails.Total" + (i + 1).ToString(), saleDoc.PaymentDetails[i].Total);

							if (saleDoc.PaymentDetails[i].PaymentBankDetail != null)
								LL.Variables.Add("PaymentDetails.ExtraInfo" + (i + 1).ToString(), string.IsNullOrEmpty(saleDoc.PaymentDetails[i].PaymentBankDetail.CheckSequenceNumber) ? ("") : ("Cheque Nº:" + saleDoc.PaymentDetails[i].PaymentBankDetail.CheckSequenceNumber));
							else
								LL.Variables.Add("PaymentDetails.ExtraInfo" + (i + 1).ToString(), "");
						}
						else
						{
							LL.Variables.Add("PaymentDetails.Description" + (i + 1).ToString(), "");
							LL.Variables.Add("PaymentDetails.Total" + (i + 1).ToString(), 0);
							LL.Variables.Add("PaymentDetails.ExtraInfo" + (i + 1).ToString(), "");
						}
					}
				}
			}
			else if (entityType == typeof(PurchaseDocument) && layoutData != null)
			{
				ItemTransactionDocument purchaseDoc = layoutData as ItemTransactionDocument;
				if (purchaseDoc != null)
				{
					if (purchaseDoc.IsNew)
					{
						SetWatermarkText(DRAFT_TEXT);
					}

					LL.Variables.Add("PurchaseDocument.IsShipmentDocument", purchaseDoc.TypeEntity.IsShipmentDocument());

					LL.Variables.Add("PurchaseDocument.HasLoadPlace", purchaseDoc.TypeEntity.HasLoadPlace().ToString(), LlFieldType.Text);
					LL.Variables.Add("PurchaseDocument.HasUnloadPlace", purchaseDoc.TypeEntity.HasUnloadPlace().ToString(), LlFieldType.Text);

					if (SolroMex.ClientCountryCode == 244) LL.Variables.Add("PurchaseDocument.FiscalData", Language.Translate(42879) + Constant.SoftwareCertificateNumber + "/AGT/2019 | XD Software");
					else
					{
						if (SolroMex.XDProgram == XDProg.Gestao) LL.Variables.Add("PurchaseDocument.FiscalData", Language.Translate(42881) + purchaseDoc.SeriesEntity.CertificationNumber.ToString() + "/AT");
						else LL.Variables.Add("PurchaseDocument.FiscalData", Language.Translate(42880) + purchaseDoc.SeriesEntity.CertificationNumber.ToString() + "/AT");
					}
				}
			}
			else if (entityType == typeof(StockDocument) && layoutData != null)
			{
				ItemTransactionDocument stockDoc = layoutData as ItemTransactionDocument;
				if (stockDoc != null)
				{
					if (stockDoc.IsNew)
					{
						SetWatermarkText(DRAFT_TEXT);
					}

					if (SolroMex.ClientCountryCode == 244) LL.Variables.Add("StockDocument.FiscalData", Language.Translate(42879) + Constant.SoftwareCertificateNumber + "/AGT/2019 | XD Software");
					else LL.Variables.Add("StockDocument.FiscalData", Language.Translate(42880) + stockDoc.SeriesEntity.CertificationNumber.ToString() + "/AT");


					for (int i = 0; i < 10; i++)
					{
						if (stockDoc.Taxes != null && stockDoc.Taxes.Count > i)
						{
							LL.Variables.Add("Taxes.TaxId" + (i + 1).ToString(), stockDoc.Taxes[i].Id);
							LL.Variables.Add("Taxes.TaxCode" + (i + 1).ToString(), stockDoc.Taxes[i].TaxCode);
							LL.Variables.Add("Taxes.Description" + (i + 1).ToString(), stockDoc.Taxes[i].Description);
							LL.Variables.Add("Taxes.Tax" + (i + 1).ToString(), stockDoc.Taxes[i].Tax);
							LL.Variables.Add("Taxes.TaxIncidenceAmount" + (i + 1).ToString(), stockDoc.Taxes[i].TaxIncidenceAmount);
							LL.Variables.Add("Taxes.TaxAmount" + (i + 1).ToString(), stockDoc.Taxes[i].TaxAmount);
							LL.Variables.Add("Taxes.TaxType" + (i + 1).ToString(), stockDoc.Taxes[i].TaxType);
							LL.Variables.Add("Taxes.ExemptionKeyId" + (i + 1).ToString(), stockDoc.Taxes[i].ExemptionKeyId);
							LL.Variables.Add("Taxes.DocumentDescription" + (i + 1).ToString(), stockDoc.Taxes[i].DocumentDescription);
							LL.Variables.Add("Taxes.SecondaryTaxId" + (i + 1).ToString(), stockDoc.Taxes[i].SecondaryId);
							LL.Variables.Add("Taxes.SecondaryTax" + (i + 1).ToString(), stockDoc.Taxes[i].SecondaryTax);
							LL.Variables.Add("Taxes.SecondaryTaxAmount" + (i + 1).ToString(), stockDoc.Taxes[i].SecondaryTaxAmount);
						}
						else
						{
							LL.Variables.Add("Taxes.TaxId" + (i + 1).ToString(), 0);
							LL.Variables.Add("Taxes.TaxCode" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.Description" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.Tax" + (i + 1).ToString(), 0.00M);
							LL.Variables.Add("Taxes.TaxIncidenceAmount" + (i + 1).ToString(), 0.00M);
							LL.Variables.Add("Taxes.TaxAmount" + (i + 1).ToString(), 0.00M);
							LL.Variables.Add("Taxes.TaxType" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.ExemptionKeyId" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.DocumentDescription" + (i + 1).ToString(), "");
							LL.Variables.Add("Taxes.SecondaryTaxId" + (i + 1).ToString(), 0);
							LL.Variables.Add("Taxes.SecondaryTax" + (i + 1).ToString(), 0M);
							LL.Variables.Add("Taxes.SecondaryTaxAmount" + (i + 1).ToString(), 0M);	
						}
					}
				}
			}

			if (entityType == typeof(OfferTicketDocument) && layoutData != null)
			{
				OfferTicketDocument offerTicketDocument = layoutData as OfferTicketDocument;

				if (offerTicketDocument != null)
				{
					// The certification number comes from the document's series configuration, or
					// the fixed text 9999 when the series is not found.
					var serieOtIdConfigDoc = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == offerTicketDocument.Series);

					if (SolroMex.ClientCountryCode == 244)
						LL.Variables.Add("OfferTicketDocument.FiscalData",
							Language.Translate(42879) + Constant.SoftwareCertificateNumber + "/AGT/2019 | XD Software");
					else
						LL.Variables.Add("OfferTicketDocument.FiscalData",
							Language.Translate(42880) + (serieOtIdConfigDoc != null
								? serieOtIdConfigDoc.CertificationNumber.ToString()
								: "9999") + "/AT");
				}
			}

			if (entityType == typeof(BusinessAccountLedgerBE) && layoutData != null)
			{
				BusinessAccountLedgerBE businessAccountLedger = layoutData as BusinessAccountLedgerBE;

				if (businessAccountLedger != null)
				{
					var serieOtIdConfigDoc = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == businessAccountLedger.DocumentSerieId);

					if (SolroMex.ClientCountryCode == 244)
						LL.Variables.Add("BusinessAccountLedgerBE.FiscalData",
							Language.Translate(42879) + Constant.SoftwareCertificateNumber + "/AGT/2019 | XD Software");
					else
						LL.Variables.Add("BusinessAccountLedgerBE.FiscalData",
							Language.Translate(42882));
				}
			}

			// Each extender may change layoutData through the ref parameter. Every tuple it
			// returns becomes a flattened object provider named by the tuple's first item.
			foreach (IPrintingExtender extender in _extenders)
			{
				List<Tuple<string, object>> injectableVariables = extender.GetExtraPrintingVariables(ref layoutData, layout, designMode);

				if (injectableVariables != null && injectableVariables.Count > 0)
				{
					foreach (Tuple<string, object> tuple in injectableVariables)
					{
						var provider = new ObjectDataProvider(tuple.Item2);
						provider.RootTableName = tuple.Item1;
						provider.FlattenStructure = true;

						providers.Add(provider);
					}
				}
			}

			// Uses the layout's entity type, so the copy variable is named after it, for example
			// SalesDocument.CopyNumber.
			InjectNumberOfIssues(ref LL, entityType, settings);
		}
		

		

		/// <summary>
		/// Adds or overwrites the copy and issue variables. Document types (Document, or direct
		/// subclasses of Document or ItemTransactionDocument) get &lt;Type&gt;.CopyNumber and
		/// PrintSettings.IssueNumber. Every call sets PrintSettings.NumberOfIssues: a CopyNumber of
		/// 0 or null settings gives 1, and CopyNumber 4 gives 4.
		/// </summary>
		private static void InjectNumberOfIssues(ref ListLabel LL, Type entityType, PrintingSetting settings)
		{
			bool multipleIssuePrint = entityType != null && (entityType == typeof(Document) || entityType.BaseType == typeof(Document) || entityType.BaseType == typeof(ItemTransactionDocument));

			if (multipleIssuePrint && settings != null)
			{
				string name = entityType.Name + ".CopyNumber";
				if (!LL.Variables.Contains(name))
				{
					LL.Variables.Add(name, settings.CopyNumber);
				}
				else
				{
					LL.Variables[name] = settings.CopyNumber;
				}

				name = "PrintSettings.IssueNumber";
				if (!LL.Variables.Contains(name))
				{
					LL.Variables.Add(name, settings.IssueNumber);
				}
				else
				{
					LL.Variables[name] = settings.IssueNumber;
				}
			}

			if (settings != null)
			{
				if (!LL.Variables.Contains("PrintSettings.NumberOfIssues"))
				{
					LL.Variables.Add("PrintSettings.NumberOfIssues", ((settings.CopyNumber) == 0) ? 1 : settings.CopyNumber);
				}
				else
				{
					LL.Variables["PrintSettings.NumberOfIssues"] = ((settings.CopyNumber) == 0) ? 1 : settings.CopyNumber;
				}
			}
			else
			{
				LL.Variables["PrintSettings.NumberOfIssues"] = 1;
			}
		}
		
		/// <summary>
		/// Checks the project DOM of a sales-document layout for the fields that
		/// GetValidationVariables requires. Top-level objects with a matching name, ignoring case,
		/// go through their validator, which throws when a rule is broken. A required field not
		/// marked valid is searched for in the detail tables of report containers. If it is still
		/// not found, or there are no containers, LayoutFieldValidationException is thrown.
		/// </summary>
		private static void ValidateDocumentVariables(ProjectBase proj, Stream projectContent, object document)
		{
			
			if (!(document is SalesDocument)) return;

			List<ObjectReportContainer> reportContainers = new List<ObjectReportContainer>();
			SalesDocument doc = (SalesDocument) document;
			
			var variableValidations = GetValidationVariables(doc);

			if(variableValidations.Count == 0) return;
			
			foreach (ObjectBase initialObjectBase in proj.Objects)
			{
				if (initialObjectBase is ObjectReportContainer)
				{
					reportContainers.Add((ObjectReportContainer) initialObjectBase);
				}
				if (variableValidations.ContainsKey(initialObjectBase.Name))
				{
					var validation = variableValidations[initialObjectBase.Name];

					if (validation.Validate != null)
					{
						validation.IsValid = validation.Validate(initialObjectBase, validation);
					}
				}
			}

			foreach (var validation in variableValidations.Values)
			{
				if (!validation.IsValid)
				{
					if (reportContainers.Count > 0)
					{
						if (!ValidateReportContainer(reportContainers, validation))
						{
							throw new LayoutFieldValidationException(Language.Translate(42883, new string[] { validation.Name.ToUpper() }));
						}
					}
					else throw new LayoutFieldValidationException(Language.Translate(42883, new string[] { validation.Name.ToUpper() }));
				}
			}
		}

		/// <summary>
		/// Text-level check used before printing with the Document engine: every required field
		/// name must appear somewhere in the layout text, ignoring case.
		/// </summary>
		private static void ValidateDocumentVariables(string layoutText, SalesDocument doc)
		{
			var variableValidations = GetValidationVariables(doc);

			if (variableValidations.Count == 0) return;
			
			foreach (var variableValidation in variableValidations.Values)
			{
				if(!layoutText.Contains(variableValidation.Name, StringComparison.CurrentCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42883, new string[] { variableValidation.Name.ToUpper() }));
			}
		}

		/// <summary>
		/// Fields are required only when SolroMex.ClientCountryCode is 351 and the document type is
		/// signed. QRCode is required for documents created on or after Constant.QRCODE_DATE, and
		/// ATCUD on or after Constant.ATCUD_DATE. The PrintQRCode setting makes both required
		/// regardless of date. An empty result turns validation off.
		/// </summary>
		private static Dictionary<string, VariableValidation> GetValidationVariables(SalesDocument doc)
		{
			Dictionary<string, VariableValidation> validationVariables = new Dictionary<string, VariableValidation>(StringComparer.InvariantCultureIgnoreCase);

			if (SolroMex.ClientCountryCode == 351 && doc.TypeEntity.IsSignedDocument())
			{
				if(doc.CreateDate >= Constant.QRCODE_DATE || GlobalVars.GlobalXConfigBE.OtherConfigurations.PrintQRCode)
					validationVariables.Add("QRCode",new VariableValidation("QRCode")
					{
						Content = "SalesDocument.QRCode",
						Validate = (value, validation) =>
						{
							return ValidateBarcodeField(value, validation);
						}
					});
				if (doc.CreateDate >= Constant.ATCUD_DATE || GlobalVars.GlobalXConfigBE.OtherConfigurations.PrintQRCode)
					validationVariables.Add("ATCUD",new VariableValidation("ATCUD")
				{
						Content = "SalesDocument.ATCUD",
						Validate = (value, validation) =>
						{
							return ValidateTextField(value, validation);
						}
				});
			}

			return validationVariables;
		}

		/// <summary>
		/// Searches the header, data and footer lines of every table bound by the relation
		/// SalesDocument2Details for a field with the validation's name that passes its validator.
		/// Returns false when no field does.
		/// </summary>
		private static bool ValidateReportContainer(List<ObjectReportContainer> reportContainers, VariableValidation validation)
		{
			foreach (ObjectReportContainer reportContainer in reportContainers)
			{
				foreach (SubItemBase subItemBase in reportContainer.SubItems)
				{
					if (subItemBase is SubItemTable && ((SubItemTable) subItemBase).RelationId == "SalesDocument2Details")
					{
						SubItemTable itemTable = (SubItemTable) subItemBase;

						// We need to loop in all the sections of the report

						foreach (TableLineHeader tableDomItemLineBase in itemTable.Lines.Header)
						{
							foreach (var tableField in tableDomItemLineBase.Fields)
							{
								TableFieldBase field = (TableFieldBase)tableField;
								if (field.Name.Equals(validation.Name, StringComparison.CurrentCultureIgnoreCase) && validation.Validate(field, validation))
									return true;
							}
						}
						foreach (TableLineData tableDomItemLineBase in itemTable.Lines.Data)
						{
							foreach (var tableField in tableDomItemLineBase.Fields)
							{
								TableFieldBase field = (TableFieldBase)tableField;
								if (field.Name.Equals(validation.Name, StringComparison.CurrentCultureIgnoreCase) && validation.Validate(field, validation))
									return true;
							}
						}
						foreach (TableLineFooter tableDomItemLineBase in itemTable.Lines.Footer)
						{
							foreach (var tableField in tableDomItemLineBase.Fields)
							{
								TableFieldBase field = (TableFieldBase)tableField;
								if (field.Name.Equals(validation.Name, StringComparison.CurrentCultureIgnoreCase) && validation.Validate(field, validation))
									return true;	
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A text object or table field must have the condition "true" or "LastPage()", and for
		/// objects the first paragraph's condition must be "true". It also needs filling style "0"
		/// and a font size of at least 5.5 unless "Null()": "5" fails, "6" passes. Its contents
		/// must contain the expected variable. Each breach throws its own translated message, and
		/// other item types pass.
		/// </summary>
		private static bool ValidateTextField(DomItem objectBase, VariableValidation validation)
		{
			if (objectBase is ObjectText)
			{
				ObjectText text = (ObjectText) objectBase;
				if (!text.Condition.Equals("true", StringComparison.InvariantCultureIgnoreCase) && !text.Condition.Equals("LastPage()", StringComparison.InvariantCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42884, new string[] { validation.Name }));
				if (!text.Paragraphs[0].Condition.Equals("true", StringComparison.InvariantCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42884, new string[] { validation.Name }));
				if (text.Filling.Style != "0")
					throw new LayoutFieldValidationException(Language.Translate(42885, new string[] { validation.Name }));
				if (text.Paragraphs[0].Font.Size != "Null()" && text.Paragraphs[0].Font.Size.StringToDecimal() < new decimal(5.5))
					throw new LayoutFieldValidationException(Language.Translate(42887, new string[] { validation.Name }));
				if(!text.Paragraphs[0].Contents.Contains(validation.Content, StringComparison.CurrentCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42888, new string[] { validation.Name }));
			}
			else if(objectBase is TableFieldText)
			{
				TableFieldText textField = (TableFieldText) objectBase;
				if (!textField.Condition.Equals("true", StringComparison.InvariantCultureIgnoreCase) && !textField.Condition.Equals("LastPage()", StringComparison.InvariantCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42884, new string[] { validation.Name }));
				if (textField.Filling.Style != "0")
					throw new LayoutFieldValidationException(Language.Translate(42885, new string[] { validation.Name }));
				if (textField.Font.Size != "Null()" && textField.Font.Size.StringToDecimal() < new decimal(5.5))
					throw new LayoutFieldValidationException(Language.Translate(42887, new string[] { validation.Name }));
				if(!textField.Contents.Contains(validation.Content, StringComparison.CurrentCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42888, new string[] { validation.Name }));
			}
			return true;
		}
		/// <summary>
		/// Barcodes must have the condition exactly "true", with no LastPage() alternative, and a
		/// formula or contents that contains the expected variable. Other item types pass.
		/// </summary>
		private static bool ValidateBarcodeField(DomItem objectBase, VariableValidation validation)
		{
			if (objectBase is ObjectBarcode)
			{
				ObjectBarcode barcode = (ObjectBarcode) objectBase;
				if (!barcode.Condition.Equals("true", StringComparison.InvariantCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42884, new string[] { validation.Name }));
				if(!barcode.Source.Formula.Contains(validation.Content, StringComparison.CurrentCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42888, new string[] { validation.Name }));
			}
			else if(objectBase is TableFieldBarcode)
			{
				TableFieldBarcode barcode = (TableFieldBarcode) objectBase;
				if (!barcode.Condition.Equals("true", StringComparison.InvariantCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42884, new string[] { validation.Name }));
				if(!barcode.Contents.Contains(validation.Content, StringComparison.CurrentCultureIgnoreCase))
					throw new LayoutFieldValidationException(Language.Translate(42888, new string[] { validation.Name }));
			}
			return true;
		}

		#endregion

		#region DesignerFunctions

		/// <summary>
		/// Builds the custom functions offered in the designer and evaluated while printing. Each
		/// function object goes into a static field, replacing the previous instance's, where
		/// LL_Disposed finds it to detach handlers. GenerateMBReference is included only when the
		/// MBReferenceService module is active. Clearing _userData here gives each new engine
		/// instance an empty user-data cache.
		/// </summary>
		private static DesignerFunctionCollection GetDesignerFunctions()
		{
			_userData = null;
			DesignerFunctionCollection DesignerFunctions = new DesignerFunctionCollection();

			aiw = new DesignerFunction();
			aiw.FunctionName = "AmountInWords";
			aiw.Description = Language.Translate(42889);
			aiw.GroupName = Language.Translate(42892);
			aiw.MinimalParameters = 1;
			aiw.MaximumParameters = 2;
			aiw.Parameter1 = new DesignerFunctionParameter("Amount");
			aiw.Parameter1.Type = LlParamType.Double;
			
			aiw.Parameter2 = new DesignerFunctionParameter("CurrencyCode");
			aiw.Parameter2.Type = LlParamType.String;
			aiw.ResultType = LlParamType.String;
			aiw.EvaluateFunction += aiw_EvaluateFunction;
			DesignerFunctions.Add(aiw);

			imageConverter = new DesignerFunction();
			imageConverter.FunctionName = "GetResourceImage";
			imageConverter.Description = Language.Translate(42890);
			imageConverter.GroupName = Language.Translate(42891);
			imageConverter.MinimalParameters = 1;
			imageConverter.MaximumParameters = 1;
			imageConverter.Parameter1 = new DesignerFunctionParameter("Image Guid");
			imageConverter.Parameter1.Type = LlParamType.String;
			imageConverter.ResultType = LlParamType.String;
			imageConverter.EvaluateFunction += ImageConverter_EvaluateFunction;
			DesignerFunctions.Add(imageConverter);

			dbexecute = new DesignerFunction();
			dbexecute.FunctionName = "DBExecute";
			dbexecute.Description = Language.Translate(42893);
			dbexecute.GroupName = Language.Translate(42894);
			dbexecute.MinimalParameters = 1;
			dbexecute.MaximumParameters = 4;
			dbexecute.Parameter1 = new DesignerFunctionParameter("SQL Query") {Type = LlParamType.String};
			dbexecute.Parameter2 = new DesignerFunctionParameter("value for @1 in query") {Type = LlParamType.String};
			dbexecute.Parameter3 = new DesignerFunctionParameter("value for @2 in query") {Type = LlParamType.String};
			dbexecute.Parameter4 = new DesignerFunctionParameter("value for @3 in query") {Type = LlParamType.String};
			
			
			dbexecute.ResultType = LlParamType.String;
			dbexecute.EvaluateFunction += Dbexecute_EvaluateFunction;
			DesignerFunctions.Add(dbexecute);

			issueNumberText = new DesignerFunction();
			issueNumberText.FunctionName = "IssueNumberText";
			issueNumberText.Description = Language.Translate(42895);
			issueNumberText.GroupName = Language.Translate(42891);
			issueNumberText.MinimalParameters = 1;
			issueNumberText.MaximumParameters = 1;
			
			issueNumberText.Parameter1 = new DesignerFunctionParameter("Issue index") {Type = LlParamType.Double};
			
			issueNumberText.ResultType = LlParamType.String;
			issueNumberText.EvaluateFunction += issueNumberText_EvaluateFunction;
			DesignerFunctions.Add(issueNumberText);

			clearString = new DesignerFunction();
			clearString.FunctionName = "ClearString";
			clearString.Description = Language.Translate(42897);
			clearString.GroupName = Language.Translate(42891);
			clearString.MinimalParameters = 1;
			clearString.MaximumParameters = 1;
			clearString.Parameter1 = new DesignerFunctionParameter("text") { Type = LlParamType.String};
			
			clearString.ResultType = LlParamType.String;
			clearString.EvaluateFunction += clearString_EvaluateFunction;
			DesignerFunctions.Add(clearString);

			if (SolroMex.IsModuleActive(LicenseModules.MBReferenceService))
			{
				generateMBReference = new DesignerFunction();
				generateMBReference.FunctionName = "GenerateMBReference";
				generateMBReference.Description = Language.Translate(42898);
				generateMBReference.GroupName = Language.Translate(42891);
				generateMBReference.MinimalParameters = 4;
				generateMBReference.MaximumParameters = 4;
				generateMBReference.Parameter1 = new DesignerFunctionParameter("Document Type") {Type = LlParamType.Double, Description = Language.Translate(42899)};
				generateMBReference.Parameter2 = new DesignerFunctionParameter("Document Serie") {Type = LlParamType.Double, Description = Language.Translate(42901)};
				generateMBReference.Parameter3 = new DesignerFunctionParameter("Document Number") {Type = LlParamType.Double, Description = Language.Translate(42902)};
				generateMBReference.Parameter4 = new DesignerFunctionParameter("Reference Field") {Type = LlParamType.String};
				generateMBReference.ResultType = LlParamType.String;
				generateMBReference.EvaluateFunction += generateMBReference_EvaluateFunction;
				DesignerFunctions.Add(generateMBReference);
			}

			generateMBReferenceCheckDigit = new DesignerFunction();
			generateMBReferenceCheckDigit.FunctionName = "CalculateMBCheckDigit";
			generateMBReferenceCheckDigit.Description = Language.Translate(42903);
			generateMBReferenceCheckDigit.GroupName = Language.Translate(42891);
			generateMBReferenceCheckDigit.MinimalParameters = 3;
			generateMBReferenceCheckDigit.MaximumParameters = 3;
			generateMBReferenceCheckDigit.Parameter1 = new DesignerFunctionParameter("MBEntity") {Type = LlParamType.Double, Description = Language.Translate(42904)};
			generateMBReferenceCheckDigit.Parameter2 = new DesignerFunctionParameter("MBPartialRef") {Type = LlParamType.Double, Description = Language.Translate(42906)};
			generateMBReferenceCheckDigit.Parameter3 = new DesignerFunctionParameter("Value") {Type = LlParamType.Double, Description = Language.Translate(42907)};
			generateMBReferenceCheckDigit.ResultType = LlParamType.String;
			generateMBReferenceCheckDigit.EvaluateFunction += generateMBReferenceCheckDigit_EvaluateFunction;
			DesignerFunctions.Add(generateMBReferenceCheckDigit);

			loadUserData = new DesignerFunction();
			loadUserData.FunctionName = "LoadUserData";
			loadUserData.Description = Language.Translate(42908);
			loadUserData.GroupName = Language.Translate(42894);
			loadUserData.MinimalParameters = 2;
			loadUserData.MaximumParameters = 3;
			loadUserData.Parameter1 = new DesignerFunctionParameter("Key") {Type = LlParamType.String, Description = Language.Translate(42909)};
			loadUserData.Parameter2 = new DesignerFunctionParameter("Query") {Type = LlParamType.String, Description = Language.Translate(42915)};
			loadUserData.Parameter3 = new DesignerFunctionParameter("Reset") {Type = LlParamType.Bool, Description = Language.Translate(42916)};
			loadUserData.ResultType = LlParamType.Double;
			loadUserData.EvaluateFunction += LoadUserData_EvaluateFunction;
			DesignerFunctions.Add(loadUserData);

			getUserData = new DesignerFunction();
			getUserData.FunctionName = "GetUserData";
			getUserData.Description = Language.Translate(42917);
			getUserData.GroupName = Language.Translate(42894);
			getUserData.MinimalParameters = 2;
			getUserData.MaximumParameters = 3;
			getUserData.Parameter1 = new DesignerFunctionParameter("Key") {Type = LlParamType.String, Description = Language.Translate(42918)};
			getUserData.Parameter2 = new DesignerFunctionParameter("Field") {Type = LlParamType.String, Description = Language.Translate(42919)};
			getUserData.Parameter3 = new DesignerFunctionParameter("Filter") {Type = LlParamType.String, Description = Language.Translate(42920)};
			getUserData.ResultType = LlParamType.All;
			getUserData.EvaluateFunction += GetUserData_EvaluateFunction;
			DesignerFunctions.Add(getUserData);
			
			getUserDataCount = new DesignerFunction();
			getUserDataCount.FunctionName = "GetUserDataCount";
			getUserDataCount.Description = Language.Translate(45516);
			getUserDataCount.GroupName = Language.Translate(42894);
			getUserDataCount.MinimalParameters = 1;
			getUserDataCount.MaximumParameters = 1;
			getUserDataCount.Parameter1 = new DesignerFunctionParameter("Key") {Type = LlParamType.String, Description = Language.Translate(42918)};
			getUserDataCount.ResultType = LlParamType.Double;
			getUserDataCount.EvaluateFunction += GetUserDataCount_EvaluateFunction;
			DesignerFunctions.Add(getUserDataCount);
			

			getItemAttributeQuantity = new DesignerFunction();
			getItemAttributeQuantity.FunctionName = "GetItemAttributeQuantity";
			getItemAttributeQuantity.Description = Language.Translate(42921);
			getItemAttributeQuantity.GroupName = Language.Translate(42891);
			getItemAttributeQuantity.MinimalParameters = 3;
			getItemAttributeQuantity.MaximumParameters = 4;
			getItemAttributeQuantity.Parameter1 = new DesignerFunctionParameter("ItemKeyId") {Type = LlParamType.String, Description = Language.Translate(42922)};
			getItemAttributeQuantity.Parameter2 = new DesignerFunctionParameter("AttributeId") {Type = LlParamType.Double, Description = Language.Translate(42923)};
			getItemAttributeQuantity.Parameter3 = new DesignerFunctionParameter("AttributeCode") {Type = LlParamType.String, Description = Language.Translate(42925)};
			getItemAttributeQuantity.ResultType = LlParamType.Double;
			getItemAttributeQuantity.EvaluateFunction += GetItemAttributeQuantity_EvaluateFunction;
			DesignerFunctions.Add(getItemAttributeQuantity);

			getItemAttributeValue = new DesignerFunction();
			getItemAttributeValue.FunctionName = "getItemAttributeValue";
			getItemAttributeValue.Description = Language.Translate(42926);
			getItemAttributeValue.GroupName = Language.Translate(42891);
			getItemAttributeValue.MinimalParameters = 2;
			getItemAttributeValue.MaximumParameters = 2;
			getItemAttributeValue.Parameter1 = new DesignerFunctionParameter("DetailGuid") {Type = LlParamType.String, Description = Language.Translate(42927)};
			getItemAttributeValue.Parameter2 = new DesignerFunctionParameter("AttributeId") {Type = LlParamType.Double, Description = Language.Translate(42928)};
			getItemAttributeValue.ResultType = LlParamType.Double;
			getItemAttributeValue.EvaluateFunction += GetItemAttributeValue_EvaluateFunction;
			DesignerFunctions.Add(getItemAttributeValue);

			return DesignerFunctions;
		}

		/// <summary>
		/// Returns the row count of a loaded user-data view, first clearing any row filter that
		/// GetUserData left on it. Returns null when nothing was loaded or the key is unknown; the
		/// lookup throws and the error is logged.
		/// </summary>
		private static void GetUserDataCount_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			try
			{
				if (string.IsNullOrWhiteSpace((string)e.Parameter1)) e.ResultValue = 0;

				string key = (string)e.Parameter1;

				if (_userData == null) e.ResultValue = null;
				else
				{
					var dataView = _userData[key];
					dataView.RowFilter = string.Empty;
					e.ResultValue = dataView.Count;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				e.ResultValue = null;
			}
		}
		

		/// <summary>
		/// Sums quantities from the bound document's grouped details. It finds the first grouped
		/// line with the given item key and attribute value id. It then adds each attribute-info
		/// quantity whose attribute set contains the element parsed from the attribute code.
		/// Returns 0 when _layoutData is not a transaction document, or on any error.
		/// </summary>
		private static void GetItemAttributeQuantity_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultValue = 0;
			try
			{
				if (_layoutData != null && _layoutData is ItemTransactionDocument doc)
				{
					string itemKeyId = (string)e.Parameter1;
					int attributeValueId = Convert.ToInt32(e.Parameter2);
					string attributeCode = (string)e.Parameter3;

					decimal quantity = default(decimal);

					if (doc.GroupedDetails != null)
					{
						var itemAttributes = ItemAttributeElement.FromKey(attributeCode);
						var groupedDetailLine = doc.GroupedDetails.FirstOrDefault(x => x.ItemKeyId != null && x.ItemKeyId.Equals(itemKeyId) && x.Attribute.ItemAttributeValueId == attributeValueId);
						if (groupedDetailLine != null)
						{
							foreach (var attrInfoQty in groupedDetailLine.AttributeInfos)
							{
								if (attrInfoQty.Item2.Contains(itemAttributes)) quantity += attrInfoQty.Item1;
							}
						}
					}

					e.ResultValue = quantity;
				}
			}
			catch
			{
				e.ResultValue = 0;
			}
		}

		/// <summary>
		/// Returns the ItemAttributeValueId of the given attribute on the detail line with the
		/// given Guid. Returns 0 when the document, line or attribute is missing, or when the Guid
		/// does not parse.
		/// </summary>
		private static void GetItemAttributeValue_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultValue = 0;
			try
			{
				if (_layoutData != null && _layoutData is ItemTransactionDocument doc)
				{
					Guid detailGuid = new Guid((string)e.Parameter1);
					int attributeId = Convert.ToInt32(e.Parameter2);

					var docDetail = doc.Details.FirstOrDefault(x => x.Guid == detailGuid);
					if (docDetail != null && docDetail.ItemAttributes.Any(x => x.ItemAttributeId == attributeId))
					{
						e.ResultValue = docDetail.ItemAttributes.FirstOrDefault(x => x.ItemAttributeId == attributeId).ItemAttributeValueId;
					}
				}
			}
			catch
			{
				e.ResultValue = 0;
			}
		}

		/// <summary>
		/// Reads one field from the first row of a loaded user-data view after applying the
		/// optional filter as RowFilter. The filter stays on the shared view until it changes, so a
		/// later call without a filter resets it to empty. Returns null when nothing is loaded, no
		/// row matches or the lookup fails.
		/// </summary>
		private static void GetUserData_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			try
			{
				if (string.IsNullOrWhiteSpace((string)e.Parameter1) || string.IsNullOrWhiteSpace((string)e.Parameter2)) e.ResultValue = 0;

				string key = (string)e.Parameter1;
				string field = (string)e.Parameter2;

				if (_userData == null) e.ResultValue = null;

				else
				{
					var dataView = _userData[key];

					string filter = string.Empty;
					if (e.Parameter3 != null)
					{
						filter = (string)e.Parameter3;
					}

					if (dataView.RowFilter != filter) dataView.RowFilter = filter;

					e.ResultValue = null;

					if (dataView != null && dataView.Count > 0)
					{
						e.ResultValue = dataView[0][field];
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				e.ResultValue = null;
			}
		}

		/// <summary>
		/// Runs the query against the current database, caches the result as a view under the key
		/// and returns its row count. A cached key is reused unless Reset is true. Errors are
		/// logged and give 0. The cache lasts until the next engine instance is created.
		/// </summary>
		private static void LoadUserData_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			try
			{
				if (string.IsNullOrWhiteSpace((string)e.Parameter1) || string.IsNullOrWhiteSpace((string)e.Parameter2)) e.ResultValue = 0;
				
				string key = (string)e.Parameter1;
				string query = (string)e.Parameter2;

				if (_userData == null) _userData = new Dictionary<string, DataView>();

				bool reset = false;
				if (e.Parameter3 != null) reset = (bool)e.Parameter3;

				DataTable table = null;

				if (reset || !_userData.ContainsKey(key))
				{
					table = Db.CurrentDatabase.GetDataTable(query);
					_userData[key] = table.AsDataView();
					e.ResultValue = table.Rows.Count;
				}
				else
				{
					e.ResultValue = _userData[key].Count;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				e.ResultValue = 0;
			}
		}

		/// <summary>
		/// Null in gives null out. Otherwise returns the text cleaned by
		/// StringUtils.GetClearString, or null if that throws.
		/// </summary>
		private static void clearString_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultValue = null;
			if (e.Parameter1 == null) return;

			try
			{
				e.ResultValue = StringUtils.GetClearString((string) e.Parameter1);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the generator's result for the entity, partial reference and value as text. On
		/// failure, the exception message becomes the result.
		/// </summary>
		private static void generateMBReferenceCheckDigit_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			try
			{
				int entity = Convert.ToInt32(e.Parameter1);
				int partial = Convert.ToInt32(e.Parameter2);
				decimal value = Convert.ToDecimal(e.Parameter3);

				e.ResultValue =  MBReferenceGenerator.GetInstance().Generate(entity, partial, value).ToString();
			}
			catch (Exception exception)
			{
				e.ResultValue = exception.Message;
			}
		}

		/// <summary>
		/// Produces one part of an MB reference for a stored sales document. It needs a valid,
		/// ready service and all four parameters, and the first three must parse as integers: a
		/// designer value of 12 works, 12.5 gives null. The amount is the sum of payments whose
		/// type is sent to the checking account. Nothing happens when that sum is not positive.
		/// </summary>
		private static void generateMBReference_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultValue = null;
			
			IMBReferenceService service = GlobalVars.MBReferenceService;
			
			if (service != null && service.IsValid && GlobalVars.IsMBReferenceReadyToUse && e.Parameter1 != null && e.Parameter2 != null && e.Parameter3 != null && e.Parameter4 != null)
			{
				if (int.TryParse(e.Parameter1.ToString(), out int type) && int.TryParse(e.Parameter2.ToString(), out int serie) && int.TryParse(e.Parameter3.ToString(), out int number) && !string.IsNullOrEmpty(e.Parameter4.ToString()))
				{
					if(_docProvider == null) _docProvider = new SalesDocumentProvider();
					DocumentHeaderProvider documentHeaderProvider = new DocumentHeaderProvider();

					DocumentHeaderBE be = documentHeaderProvider.Get(number, serie, type, "DocumentsHeaders");

					if (be != null)
					{
						SalesDocument saleDoc = _docProvider.BuildFromOldEntities<SalesDocument>(be, null, false, false);

						if (saleDoc != null && saleDoc.PaymentDetails != null && saleDoc.PaymentDetails.Count > 0)
						{
							decimal value = saleDoc.PaymentDetails.Where(x => x.PaymentType().SendToCheckingAccount).Sum(y => y.Total);

							if (value > 0)
							{
								MBReference mbRef;
								// An existing reference on the document is reused. Otherwise a new
								// one is created for the service entity and amount, generated
								// either by the service (with an expiration date from the due and
								// create dates) or locally. It is saved only when it did not
								// already exist and its number is not 0.
								if(saleDoc.MBReference != null) mbRef = saleDoc.MBReference;
								else
								{
									bool referenceExists = false;
									mbRef = new MBReference(int.Parse(service.Entity), 0, value)
									{
										RelationType = MBDocReferenceRelationType.SalesDocument,
										RelatedGuid = saleDoc.Guid
									};
									mbRef.GenerateHashCode();
									if (service.ServiceGeneratesReferences)
									{
										referenceExists = MBReferenceGenerator.GetInstance().Exists(ref mbRef);
										if (!referenceExists)
										{
											service.FillReferenceData(mbRef, CalculateReferenceExpirationDate.GetExpirationDate(saleDoc.DueDate, saleDoc.CreateDate));
											referenceExists = MBReferenceGenerator.GetInstance().Exists(ref mbRef);
										}
									}
									else MBReferenceGenerator.GetInstance().FillGeneratedReference(ref mbRef, service.SubEntity, true, out referenceExists);

									if (!referenceExists && mbRef.Reference != 0)
									{
										if (_mbReferenceProvider == null) _mbReferenceProvider = new MBReferenceProvider();

										_mbReferenceProvider.Save(mbRef, true);
									}
								}

								
								// The selector must be exactly "entity", "reference" or "amount";
								// any other value leaves the result null.
								switch (e.Parameter4.ToString())
								{
									case "entity":
										e.ResultValue = mbRef.Entity;
										break;
									case "reference":
										e.ResultValue = mbRef.Reference;
										break;
									case "amount":
										e.ResultValue = mbRef.Amount;
										break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps an issue index to a translated label. Values 1 to 10 use text ids 38546 to 38555 (3
		/// gives 38548). Values above 10 format text 38556 with the number. Zero, negatives, null
		/// and non-integer text give null.
		/// </summary>
		private static void issueNumberText_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultValue = null; // lets avoid empty strings

			if (e.Parameter1 == null) return;

			int value;
			if (int.TryParse(e.Parameter1.ToString(), out value))
			{
				// We can work with either the issue index or the NumberOfIssues
				if (value >= 1 && value <= 10)
				{
					e.ResultValue = Language.Translate(38545 + value);
				}
				else if (value > 10)
				{
					e.ResultValue = string.Format(Language.Translate(38556), value);
				}
			}
		}

		private static void Dbexecute_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultValue = null; // lets avoid empty strings

			if (e.Parameter1 == null) return;

			string query = e.Parameter1.ToString();
			
			if (!query.Trim().StartsWith("SELECT", StringComparison.InvariantCultureIgnoreCase))
			{
				e.ResultValue = "#ERROR - Query must start with SELECT #";
				return;
			}

			if (query.Contains(';'))
			{
				e.ResultValue = "#ERROR - Multiple queries not allowed #";
				return;
			}

			query = BindQueryValues(query, e.Parameter2, e.Parameter3, e.Parameter4);

			object result = null;
			try
			{
				result =  Db.CurrentDatabase.ExecuteScalarCommand(query);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				e.ResultValue = "#ERROR IN QUERY#";
				return;
			}
		
			if (result is DBNull || result == null) e.ResultValue = "";
			else if (result is DateTime) e.ResultValue = ((DateTime)result).ToString("dd-MM-yyyy HH:mm", CultureInfo.CurrentCulture);
			else e.ResultValue = result.ToString();
		}

		private static string BindQueryValues(string query, params object[] values)
		{
			var sb = new System.Text.StringBuilder(query.Length);
			char quote = '\0';
			for (int i = 0; i < query.Length; i++)
			{
				char c = query[i];
				if (quote != '\0')
				{
					if (c == '\\' && i + 1 < query.Length) { sb.Append(c).Append(query[++i]); continue; }
					if (c == quote) quote = '\0';
				}
				else if (c == '\'' || c == '"') quote = c;

				// @ followed by 1, 2 or 3 gives index 0 to 2. @ followed by any other character,
				// or a null value, is copied literally, and the next character is handled on the
				// following pass.
				int index = (c == '@' && i + 1 < query.Length) ? query[i + 1] - '1' : -1;
				if (index >= 0 && index < values.Length && values[index] != null)
				{
					string raw = values[index].ToString();
					char q = quote != '\0' ? quote : '\'';
					string escaped = raw.Replace("\\", "\\\\").Replace(q.ToString(), new string(q, 2));
					bool isNumber = decimal.TryParse(raw, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _);
					if (quote != '\0') sb.Append(escaped);
					else if (isNumber) sb.Append(raw);
					else sb.Append('\'').Append(escaped).Append('\'');
					i++;
					continue;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Loads an image resource by Guid and decodes it fully (OnLoad), so the source stream can
		/// be closed. It re-encodes the image as BMP and copies it into a GDI+ bitmap that no
		/// longer depends on the memory stream. It saves that bitmap as &lt;guid&gt;.bmp in the
		/// temp folder and returns the path, or null on any failure.
		/// </summary>
		private static void ImageConverter_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultValue = null; // lets avoid empty strings
			
			if (e.Parameter1 == null) return;
		
			try
			{
				Guid id = new Guid(e.Parameter1.ToString());

				BitmapImage bmpImage = new BitmapImage();

				using (Stream st = new PictureResourceManager().GetImageStream(id))
				{
					bmpImage.BeginInit();
					bmpImage.StreamSource = st;
					bmpImage.CacheOption = BitmapCacheOption.OnLoad;
					bmpImage.EndInit();
					bmpImage.Freeze();
				}

				Bitmap bitmap = null;
				using (MemoryStream outStream = new MemoryStream())
				{
					BitmapEncoder enc = new BmpBitmapEncoder();
					enc.Frames.Add(BitmapFrame.Create(bmpImage));
					enc.Save(outStream);

					System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(outStream);

					bitmap = new System.Drawing.Bitmap(bmp);
				}

				string path = Path.GetTempPath() + id.ToString() + ".bmp";

				bitmap.Save(path);
				
				e.ResultValue = path;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes an amount out in words, in the currency whose KeyId matches the second parameter,
		/// ignoring case. The global currency is used when no code is given or none matches. Errors
		/// leave an empty string.
		/// </summary>
		private static void aiw_EvaluateFunction(object sender, EvaluateFunctionEventArgs e)
		{
			e.ResultValue = ""; // lets avoid empty strings
			try
			{
				DocumentCurrencyBE currency = null;
				if (e.Parameter2 != null)
				{
					string ccode = e.Parameter2.ToString();
					currency = GlobalVars.GlobalCurrencyList.FirstOrDefault(x => x.KeyId.Equals(ccode, StringComparison.InvariantCultureIgnoreCase));
				}

				if (currency == null)
				{
					currency = GlobalVars.GlobalCurrency;
				}

				decimal amount = Convert.ToDecimal(e.Parameter1);
				e.ResultValue = amount.ToText(currency);
			}
			catch
			{
			}
		}
		/// <summary>
		/// Replaces the engine's dictionary with every entry of the current language table, keyed
		/// by its numeric id as text, and clears the designer's language list.
		/// </summary>
		private static void FillStaticTextDictionary(ListLabel LL)
		{
			LL.Dictionary.Clear();
			LL.DesignerWorkspace.DesignerLanguages.Clear();

			foreach (DictionaryEntry item in Language.CurrentLangTable)
			{
				LL.Dictionary.StaticTexts.Add(item.Key.ToString(), Language.Translate(Convert.ToInt32(item.Key)));
			}
		}

		#endregion

		#region DesignerFunctionMethod Declaration
		/// <summary>
		/// Shared by all instances. Each GetDesignerFunctions call reassigns them, and LL_Disposed
		/// reads them to detach handlers.
		/// </summary>
		private static DesignerFunction aiw;
		private static DesignerFunction imageConverter;
		private static DesignerFunction dbexecute;
		private static DesignerFunction issueNumberText;
		private static DesignerFunction clearString;
		private static DesignerFunction generateMBReference;
		private static DesignerFunction generateMBReferenceCheckDigit;
		private static DesignerFunction loadUserData;
		private static DesignerFunction getUserData;
		private static DesignerFunction getUserDataCount;
		private static DesignerFunction getItemAttributeQuantity;
		private static DesignerFunction getItemAttributeValue;
		#endregion

		/// <summary>
		/// Created lazily on first use by generateMBReference_EvaluateFunction and kept for later
		/// calls.
		/// </summary>
		private static SalesDocumentProvider _docProvider;
		private static MBReferenceProvider _mbReferenceProvider;
		#endregion

		/// <summary>
		/// Cached by PrintDok on the first preview.
		/// </summary>
		private static Assembly _dokDesign;
		private static Type _dokEngine;
	}
}
