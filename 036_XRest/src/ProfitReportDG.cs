/*
 * Builds a profit report for a date range in a modal window. A background thread writes two
 * temporary SQL tables: one holds per-line profit for sales within the dates, and the other holds
 * per-item margin at current prices. The thread then reads both tables back into DataTables and
 * typed lists, and creates the grids and buttons without packing them. A 10 ms timer polls the
 * BuildingEnd flag and, once it is set, swaps the spinner for the finished layout on the GTK
 * thread. The radio buttons swap which grid is shown and set groupBy, which the print handler uses
 * to pick a stored DataTable. Exit drops both temp tables before destroying the window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Timers;
using System.Linq;
using System.Threading;
using Gtk;
using Gdk;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class ProfitReportDG : Gtk.Window
	{
		/*Animation*/ 
			private Gtk.Image loadImg;
			private Label loadLabel;
		/*END Animation*/

		//Forms
			private Fixed _MainFixed;
			private RadioButton rbItemsProfit;
			private RadioButton rbSalesProfit;
			private VBox _mainVBox;
			private Label _lbTitel;
			private XDctrListFilter<SalesProfit>  DataGridSalesProfit;
			private XDctrListFilter<ItemsProfit>  DataGridItemsProfit;
			private HBox              _buttonHBox;
			private XDctrButtonWT     printButton;
			private XDctrButtonWT     exitButton;
		//End Forms
		
		//Modal Clouser Vars
			private string _ProfitbySalesName;
			private string _PrifitbyItemsName;
			/// <summary>
			/// The sales query compares these bounds by calendar day only, and both ends are
			/// inclusive.
			/// </summary>
			private DateTime _Stardate;
			private DateTime _Enddate;
			/// <summary>
			/// LoadList fills these on the build thread and hands them to the grids. Their values
			/// are rounded to 2 decimals for display, while the DataTables below keep the stored
			/// precision for printing.
			/// </summary>
			private List<SalesProfit>   _SalesProfitDocs = new List<SalesProfit>();
			private List<ItemsProfit>   _ItemsProfitDocs = new List<ItemsProfit>();
		//END Modal Clouser Vars
		
		private string groupBy = "Sales";
		
		/// <summary>
		/// Raw results of the two temp-table reads. Print copies these rather than the lists, so
		/// the display rounding never reaches the printout.
		/// </summary>
		private DataTable tmpToPrintItemsProfit = new DataTable();
		private DataTable tmpToPrintSalesProfit = new DataTable();
		
		//Threads	
			private Thread Building;
			/// <summary>
			/// The build thread sets this only after every widget exists. The timer handler reads
			/// it, performs the layout and clears it.
			/// </summary>
			private bool BuildingEnd = false;
		//END Threads
		
		//Structs
			private struct SalesProfit{
				/// <summary>
				/// DocumentType holds the description looked up from the document type id, not the
				/// id itself.
				/// </summary>
				public string DocumentType { get; set; }
				public int SerieId { get; set; }
				public int Number { get; set; }
				public string ItemKeyId { get; set; }
				public string ItemDescription { get; set; }
				public int Quantity { get; set; }
				public decimal TotalDiscounts { get; set; }
				public decimal Total { get; set; }
				public decimal Cost { get; set; }
				public decimal Profit { get; set; }
				public decimal TotalIncoming { get; set; }
			}
			
			/// <summary>
			/// Holds one row per item in the Items table; these rows are not limited by the report
			/// dates.
			/// </summary>
			private struct ItemsProfit{
				public string KeyId { get; set; }
				public string Description { get; set; }
				public decimal TotalIncoming { get; set; }
				public decimal TotalTax { get; set; }
				public decimal Total { get; set; }
				public decimal Cost { get; set; }
				public decimal Profit { get; set; }
			}
		//END Structs
		
		private int _winWidth    = ViewUtils.scale(1024);
		private int _winHeight   = ViewUtils.scaleHeight(768);
		/// <summary>
		/// Ticks every 10 ms on a timer thread rather than the GTK thread, so its handler must
		/// marshal UI work through Application.Invoke.
		/// </summary>
		private System.Timers.Timer TestingEnd = new System.Timers.Timer(10);
		
		/// <summary>
		/// Sets up the window and the loading view, then starts the timer and the build thread.
		/// ShowAll runs first so the spinner is visible while the database work runs.
		/// </summary>
		public ProfitReportDG (Gtk.Window parent, DateTime StartDate, DateTime EndDate): 
				base (Gtk.WindowType.Toplevel)
		{
			//Set Parent Window
				Decorated        = false;
				WidthRequest     = _winWidth;
				HeightRequest    = _winHeight;
				WindowPosition   = WindowPosition.CenterAlways;
				TransientFor     = parent;
				TypeHint         = Gdk.WindowTypeHint.Dnd;
				Modal            = true;

			// The ScreenMode setting chooses fullscreen; it is compared ignoring case and
			// surrounding spaces.
			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
				this.Fullscreen();
			
            //Background color
                _MainFixed = new Gtk.Fixed();
                Add(_MainFixed);
                SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
			
			//Main Box
				_mainVBox = new VBox(false, 6);
				_mainVBox.BorderWidth	 = (uint)ViewUtils.scaleHeight(15);
				_mainVBox.HeightRequest	 = _winHeight;
				_mainVBox.WidthRequest	 = _winWidth;
				_MainFixed.Put(_mainVBox, 0, 0);
				
			/*Animation*/ 
				loadImg         = new Gtk.Image();
				loadImg.WidthRequest = _winWidth;
				loadImg.HeightRequest    = _winHeight;
					// The spinner and its label sit on the Fixed at the same origin as the main
					// box, and stay there until the timer handler removes them.
					loadImg.PixbufAnimation = new PixbufAnimation(Constant.PathImageControls + "spinner.gif");
				_MainFixed.Put(loadImg, 0, 0);

				loadLabel            = new Label();
				loadLabel.Xalign     = 0.5f;
				loadLabel.WidthRequest = _winWidth;
				loadLabel.Text = Language.Translate(3); //Loading
				SkinUtilsUI.Font.SetLabelFont(loadLabel);
				_MainFixed.Put(loadLabel, 0, ViewUtils.scaleHeight(420));
			/*END Animation*/
			_Stardate = StartDate;
			_Enddate  = EndDate;
			
			// The names include the terminal id and the current time, so terminals sharing the
			// database, or reports opened at different seconds, get separate tables. For example,
			// terminal 3 at 10:15:09 gives TempProfitSales3101509.
			_ProfitbySalesName = "TempProfitSales" + IniFile.TerminalConfiguration.Id.ToString() + DateTime.Now.ToString("hhmmss");
			_PrifitbyItemsName = "TempProfitItems" + IniFile.TerminalConfiguration.Id.ToString() + DateTime.Now.ToString("hhmmss");
			
			ShowAll();
			
			TestingEnd.Elapsed += new System.Timers.ElapsedEventHandler(HandleTestingEndElapsed);
			TestingEnd.Start();
			
			// The build runs off the GTK thread so the spinner keeps animating while the queries
			// run.
			Building = new Thread(delegate(object a){
				MyBuild();
			});
			Building.Start();
		}
			
		#region Building
			/// <summary>
			/// Runs on the build thread. It creates and fills both temp tables, loads them, and
			/// then builds the title, grids and button row without packing them. Only label text
			/// changes go through Application.Invoke. If any step throws, the exception is logged
			/// and BuildingEnd stays false, so the loading view is never replaced.
			/// </summary>
			private void MyBuild()
			{
				try{
				    /* Lets Create a Temp DataTable with the final information*/
				    Application.Invoke(delegate{
				        loadLabel.Text = Language.Translate(342);//preparing data
				    });
                    // The first table gets one row per document line created within the dates.
                    // TotalIncoming strips tax from the line total: Total 121 with TaxValue 21
                    // gives 121 / 1.21 = 100. Profit takes the DiscountValue percentage off the
                    // total, strips tax, then subtracts PurchasePrice times Quantity. For example,
                    // 121 with 10% off gives 108.9, divided by 1.21 gives 90, and minus 30 × 2 =
                    // 60 leaves a profit of 30. A line whose item has no match in Items, or no
                    // purchase price, counts its cost as 0.
                    var query  = "CREATE TABLE IF NOT EXISTS " + _ProfitbySalesName + " (" +
						         "     DocumentTypeId   INTEGER           NOT NULL, " + 
						         " 	   SerieId          INTEGER           NOT NULL, " + 
						         "     Number           INTEGER           NOT NULL, " + 
						         "     ItemKeyId        VARCHAR( 100 )    NOT NULL, " + 
						         "     ItemDescription  VARCHAR( 255 )    NOT NULL, " + 
						         "     Quantity         INTEGER           NOT NULL, " + 
						         "     TotalDiscounts   DECIMAL( 12, 6 )  NOT NULL, " + 
						         "     TotalIncoming    DECIMAL( 12, 6 )  NOT NULL, " + 
						         "     Total            DECIMAL( 12, 6 )  NOT NULL, " + 
						         "     Cost             DECIMAL( 12, 6 )  NOT NULL, " + 
						         "     Profit           DECIMAL( 12, 6 )  NOT NULL  " + 
						         "  ); " +
						         " Insert into " + _ProfitbySalesName + " (DocumentTypeId,SerieId,Number,ItemKeyId,ItemDescription,Quantity,TotalDiscounts,TotalIncoming,Total,Cost,Profit)" +
						         "SELECT DocumentTypeId," +
						         "       SerieId," +
						         "        Number," +
						         "       ItemKeyId," +
						         "        ItemDescription," +
						         "        Quantity," +
						         "        TotalDiscounts," +
						         "        ( Total / (" +
						         "  ( TaxValue / 100.00 ) + 1 ) ) AS TotalIncoming," +
						         "        Total," +
						         "        ( IFNULL(Items.PurchasePrice,0.00) * Quantity ) AS Cost," +
						         "        (" +
						         "  (" +
						         "  ( Total - ( Total * ( IFNULL(DiscountValue,0.00) / 100.00 ) ) ) / (" +
						         "  ( TaxValue / 100.00 ) + 1 ) - ( IFNULL(Items.PurchasePrice,0.00) * Quantity ) ) ) AS Profit" +
						         "   FROM DocumentsBodys" +
						         "        LEFT JOIN Items" +
						         "               ON DocumentsBodys.ItemKeyId = Items.KeyId" +
						         "  WHERE date( DocumentsBodys.CreationDate ) >= '" + _Stardate.ToString("yyyy-MM-dd") + "'" +
						         "        AND" +
						         "        date( DocumentsBodys.CreationDate ) <= '" + _Enddate.ToString("yyyy-MM-dd") + "';" +
						         "CREATE TABLE IF NOT EXISTS " + _PrifitbyItemsName + " (" +
						         "     KeyId           VARCHAR( 25 )     NOT NULL," +
						         "     Description     VARCHAR( 255 )    NOT NULL," +
						         "     TotalIncoming   DECIMAL( 30, 6 )  NOT NULL," +
						         "     TotalTax        DECIMAL( 30, 6 )  NOT NULL," +
						         "     Total           DECIMAL( 30, 6 )  NOT NULL," +
						         "     Cost            DECIMAL( 30, 6 )  NOT NULL, " +
						         "     Profit          DECIMAL( 30, 6 )  NOT NULL  " +
						         "  ); " +
						         " Insert into " + _PrifitbyItemsName + " (KeyId,Description,TotalIncoming,TotalTax,Total,Cost,Profit)" +
						         "SELECT Items.KeyId," +
						         "       Items.Description," +
						         "       ROUND((Items.RetailPrice1 / (" +
						         "  (  XConfigTaxes.Tax / 100.00 ) + 1 ) ),6) AS TotalIncoming," +
						         "       ( Items.RetailPrice1 - ( Items.RetailPrice1 / (" +
						         "  ( XConfigTaxes.Tax / 100.00 ) + 1 ) ) ) AS TotalTax," +
						         "       Items.RetailPrice1 AS Total," +
						         "       Items.PurchasePrice AS Cost," +
						         "       ( ( Items.RetailPrice1 / (" +
						         "  ( XConfigTaxes.Tax / 100.00 ) + 1 ) ) - IFNULL(Items.PurchasePrice,0.00) ) AS Profit" +
						         "  FROM Items" +
						         "       LEFT JOIN XConfigTaxes" +
						         "              ON Items.Tax1 = XConfigTaxes.Id; ";

					// One command runs all four statements. The second table gets one row per item
					// at its current RetailPrice1, with the tax rate joined through Tax1. For
					// example, a retail price of 12.10 at 21% gives TotalIncoming 10 and TotalTax
					// 2.10, and with PurchasePrice 4 the Profit is 6.
					Db.CurrentDatabase.ExecuteCommand(query);
				    
					// The title label is created here, but the timer handler packs it later.
					_lbTitel = new Label(Language.Translate(20090)); //Profit
					SkinUtilsUI.Font.SetLabelFont(_lbTitel);
					_lbTitel.Xalign = 0F;

					Application.Invoke(delegate{
				        loadLabel.Text = Language.Translate(39004); //getting data
				    });
				    // LoadList must run after the tables exist and before the grids are built,
				    // since the grids receive the lists it fills.
				    LoadList();

				    // Each entry joins a translated header, the struct property to show and an
				    // alignment word, separated by commas.
				    string[] SalesColumnsList        = {
				        Language.Translate(40092) + ",DocumentType,left"    ,    //Document Type
				        Language.Translate(10449) + ",SerieId,left"         ,    //Serie
				        Language.Translate(102)   + ",Number,left"          ,    //Number
				        "PLU"                     + ",ItemKeyId,left"       ,    //PLU
				        Language.Translate(70)    + ",ItemDescription,left" ,    //Description
				        Language.Translate(10302) + ",Quantity,right"       ,    //Quantity
				        Language.Translate(34668) + ",TotalDiscounts,right" ,    //Dicounts
				        Language.Translate(42434) + ",TotalIncoming"        ,    //Incoming
				        Language.Translate(10202) + ",Total,right"          ,    //Total
				        Language.Translate(20091) + ",Cost,right"           ,    //Cost
				        Language.Translate(20090) + ",Profit,right"              //Profit
					};

				    DataGridSalesProfit = new XDctrListFilter<SalesProfit>(this, _SalesProfitDocs, SalesColumnsList);
				    DataGridSalesProfit.CanFocus = true;
					DataGridSalesProfit.DataGridList.SetTextFont("Arial 15");

				    string[] ItemsColumnsList        = {
				        "PLU"                     + ",KeyId,left"           ,    //PLU
				        Language.Translate(70)    + ",Description,left"     ,    //Description
				        Language.Translate(42434) + ",TotalIncoming,right"  ,    //Incoming
				        Language.Translate(4296)  + ",TotalTax,right"       ,
				        Language.Translate(10202) + ",Total,right"          ,    //Total
				        Language.Translate(20091) + ",Cost,right"           ,    //Cost
				        Language.Translate(20090) + ",Profit,right"              //Profit
					};

				    DataGridItemsProfit = new XDctrListFilter<ItemsProfit>(this, _ItemsProfitDocs, ItemsColumnsList);
				    DataGridItemsProfit.CanFocus = true;
					DataGridItemsProfit.DataGridList.SetTextFont("Arial 15");
					
					Application.Invoke(delegate{
				        loadLabel.Text = Language.Translate(343); //making choise buttons
				    });

					_buttonHBox = new HBox(false, 6);
						
					// The null group starts a new radio group and rbSalesProfit joins it, so one
					// of the two is active at a time. Because rbSalesProfit toggles on every
					// switch, it alone needs a Toggled handler.
					rbItemsProfit = new RadioButton((RadioButton)null, Language.Translate(344)); //Profit by Items
					rbItemsProfit.Active = false;
					rbItemsProfit.HeightRequest = ViewUtils.scale(40);
					SkinUtilsUI.Font.SetLabelFont(rbItemsProfit.Children[0] as Label);
					_buttonHBox.PackStart(rbItemsProfit, false, false, 0);
						
					rbSalesProfit = new RadioButton(rbItemsProfit, Language.Translate(345)); //Profit by Sales
					rbSalesProfit.Active = false;
					SkinUtilsUI.Font.SetLabelFont(rbSalesProfit.Children[0] as Label);
					rbSalesProfit.Toggled += OnrbSalesProfitToggled;
					_buttonHBox.PackStart(rbSalesProfit, false, false, 0);
					
					// An expanding empty Fixed pushes the print and exit buttons to the right end
					// of the row.
					_buttonHBox.PackStart(new Gtk.Fixed(), true, true, 0);    
					
					printButton = new XDctrButtonWT(ButtonType.Print);
					printButton.Clicked += HandlePrintButtonClicked;
					_buttonHBox.PackStart(printButton, false, false, 0);      
					
					exitButton = new XDctrButtonWT(ButtonType.Cancel);
					exitButton.Clicked += HandleExitButtonClicked;
					_buttonHBox.PackStart(exitButton, false, false, 0);       
					
					// This flag is set last, so the timer lays out only once every widget exists.
					BuildingEnd = true;
				}catch (Exception ex){
						Log.Write(ex);
						Console.WriteLine(ex);
				}
			}
		#endregion
		
		/// <summary>
		/// Fires both when rbSalesProfit turns on and when it turns off. Turning it on while the
		/// items grid is shown swaps in the sales grid. Otherwise, if the sales grid is shown, the
		/// items grid replaces it. ReorderChild moves the grid to index 1, between the title and
		/// the button row, because PackStart alone would append it after the buttons. groupBy
		/// follows the shown grid so printing matches it.
		/// </summary>
		protected void OnrbSalesProfitToggled (object sender, EventArgs e)
        {
        	try
        	{
        		if (rbSalesProfit.Active && _mainVBox.Children.Contains(DataGridItemsProfit))
        		{
        			_mainVBox.Remove(DataGridItemsProfit);
        			_mainVBox.PackStart(DataGridSalesProfit, true, true, 0);
					_mainVBox.ReorderChild(DataGridSalesProfit, 1);

					groupBy = "Sales";
        		}
        		else if (_mainVBox.Children.Contains(DataGridSalesProfit))
        		{
        			_mainVBox.Remove(DataGridSalesProfit);
        			_mainVBox.PackStart(DataGridItemsProfit, true, true, 0);
					_mainVBox.ReorderChild(DataGridItemsProfit, 1);

					groupBy = "Items";
        		}
        		ShowAll();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
        }
			

		#region Click Buttons
			/// <summary>
			/// Empties and drops both temp tables, stops the build thread and drains pending GTK
			/// events before closing. Destroy and Dispose sit outside the try, so the window still
			/// closes when the cleanup throws, for instance if the tables were never created.
			/// </summary>
			protected void HandleExitButtonClicked(XDctrButtonWT button){
				try{
					//temporal table Drop
                    var query = "DELETE FROM " + _ProfitbySalesName + "; " +
						        "DELETE FROM " + _PrifitbyItemsName + "; " +
						        "DROP Table " + _ProfitbySalesName + "; " +
						        "DROP Table " + _PrifitbyItemsName + "; ";
                    Db.CurrentDatabase.ExecuteCommand(query);
                    
				/*clouse all opened threads and clasees GTK Windows*/
					Building.Abort();
					System.GC.Collect(0);
			        // Processing pending events lets queued Application.Invoke callbacks and
			        // redraws run before the window is destroyed.
			        while (Gtk.Application.EventsPending())
		            {
		                Gtk.Application.RunIteration();
    	            }
				/*END clouse all opened threads and clasees GTK Windows*/
				} catch (Exception ex) {
					Log.Write(ex);
				}
				Destroy();
				Dispose();
			}

			/// <summary>
			/// Sends a copy of the stored DataTable matching groupBy to the printer, leaving the
			/// lists and grids untouched. For sales, rows are already ordered by document type,
			/// series and number. The first row of each document gets the document type
			/// description, and the following rows of that document get -1 in the three id columns.
			/// For example, three lines of document (1, 2, 5) print the description on the first
			/// line and -1s on the other two.
			/// </summary>
			protected void HandlePrintButtonClicked(XDctrButtonWT button)
			{
				try{
					DataTable toPrint;
				    //Add Another Column with the Document Type Description by its Id
				    if (groupBy == "Sales")
					{
						// The previous ids start at 0, so a first row whose three ids are all 0
						// counts as a continuation and gets the -1 markers.
						int  currentDocumenttypeId = 0;
						int oldDocumenttypeId 	   = 0;
				        int serieId                = 0;
				        int oldSerieId             = 0;
				        int number                 = 0;
				        int oldNumber              = 0;
				        
						toPrint = tmpToPrintSalesProfit.Copy();
				        toPrint.Columns.Add("DocumentType" , typeof(string));
						for (int rows = 0; rows < toPrint.Rows.Count; rows ++)
						{
							currentDocumenttypeId = Convert.ToInt32(toPrint.Rows[rows]["DocumentTypeId"]);
				            serieId               = Convert.ToInt32(toPrint.Rows[rows]["SerieId"]);
				            number                = Convert.ToInt32(toPrint.Rows[rows]["Number"]);

							if (currentDocumenttypeId != oldDocumenttypeId
				                ||serieId != oldSerieId
				                ||number != oldNumber)
							{
								// First throws if no document type has this id. The catch then
								// shows the error message and nothing is printed.
								toPrint.Rows[rows]["DocumentType"] = GlobalVars.GlobalListXConfigDocumentsTypes.First(x => x.Id == currentDocumenttypeId).Description;
								oldDocumenttypeId = currentDocumenttypeId;
                                oldSerieId        = serieId;
                                oldNumber         = number;
							}
							else
							{
                                toPrint.Rows[rows]["DocumentTypeId"] = -1;
                                toPrint.Rows[rows]["SerieId"] = -1;
                                toPrint.Rows[rows]["Number"] = -1;
							}
						}
					}
					else
					{
						toPrint = tmpToPrintItemsProfit.Copy(); 
					}
					
					XCPrintSystem.PrintFunctionPROFIT(IniFile.Terminal, toPrint, groupBy);
				}
				catch (Exception ex)
				{
					MessageDG.ShowError(this, Constant.ApplicationName,Language.Translate(2011) + ex.Message.ToString());
				}
			}
		#endregion	
		
		
		#region Thread Ends
			/// <summary>
			/// Runs every 10 ms on a timer thread and does nothing until the build finishes. It
			/// then queues the layout on the GTK thread: it removes the spinner and packs the
			/// title, items grid and buttons in that order. Setting rbSalesProfit active fires its
			/// toggle handler, which swaps the sales grid in at index 1, so the report opens
			/// grouped by sales. The flag is cleared and the timer stopped right after queuing.
			/// </summary>
			protected void HandleTestingEndElapsed(object sender, ElapsedEventArgs e)
            {
                if (BuildingEnd)
                {
                    Application.Invoke(delegate
                    {
	                    _MainFixed.Remove(loadLabel);
	                    _MainFixed.Remove(loadImg);
                        _mainVBox.PackStart(_lbTitel,false,false,0);
					    _mainVBox.PackStart(DataGridItemsProfit, true, true, 0);
					    _mainVBox.PackStart(_buttonHBox,false,false,0);
                        
					    rbSalesProfit.Active                        = true;
                        ShowAll();
                    });

                    /*end of all thread*/
                    BuildingEnd                  = false;
                    TestingEnd.Stop();
                }
            }
		#endregion
		
		/// <summary>
		/// Reads both temp tables into the stored DataTables and the typed lists. The sales read is
		/// ordered by document type, series and number, which the print grouping depends on. Each
		/// list value is rounded to 2 decimals, so a stored profit of 29.996 shows as 30.00. A
		/// document type id with no matching description makes First throw; the exception is logged
		/// and the rows added so far stay in the list.
		/// </summary>
		private void LoadList()
		{
			try{
				//Get all data from our temp table and fill the List
				var query = "SELECT DocumentTypeId," +
				            "       SerieId," +
				            "        Number," +
				            "       ItemKeyId," +
				            "        ItemDescription," +
				            "        Quantity," +
				            "        TotalDiscounts," +
				            "        TotalIncoming," +
				            "        Total," +
				            "        Cost," +
				            "        Profit" +
				            "   FROM " + _ProfitbySalesName + "" +
				            "  ORDER BY DocumentTypeId,SerieId,Number;";
					tmpToPrintSalesProfit                              	= Db.CurrentDatabase.GetDataTable(query);

				for (int rows = 0; rows < tmpToPrintSalesProfit.Rows.Count; rows ++)
					_SalesProfitDocs.Add(new SalesProfit(){
					                     DocumentType       = GlobalVars.GlobalListXConfigDocumentsTypes.First(x => x.Id == Convert.ToInt32(tmpToPrintSalesProfit.Rows[rows]["DocumentTypeId"])).Description
					                     ,SerieId          	= Convert.ToInt32(tmpToPrintSalesProfit.Rows[rows]["SerieId"])
					                     ,Number           	= Convert.ToInt32(tmpToPrintSalesProfit.Rows[rows]["Number"])
					                     ,ItemKeyId       	= Convert.ToString(tmpToPrintSalesProfit.Rows[rows]["ItemKeyId"])
					                     ,ItemDescription  	= Convert.ToString(tmpToPrintSalesProfit.Rows[rows]["ItemDescription"])
					                     ,Quantity       	= Convert.ToInt32(tmpToPrintSalesProfit.Rows[rows]["Quantity"])
					                     ,TotalDiscounts 	= Math.Round(tmpToPrintSalesProfit.Rows[rows]["TotalDiscounts"].StringToDecimal(), 2)
					                     ,Total 			= Math.Round(tmpToPrintSalesProfit.Rows[rows]["Total"].StringToDecimal(), 2)
					                     ,TotalIncoming 	= Math.Round(tmpToPrintSalesProfit.Rows[rows]["TotalIncoming"].StringToDecimal(), 2)
					                     ,Cost 				= Math.Round(tmpToPrintSalesProfit.Rows[rows]["Cost"].StringToDecimal(), 2)
					                     ,Profit 			= Math.Round(tmpToPrintSalesProfit.Rows[rows]["Profit"].StringToDecimal(), 2)
					                     });

				// The items table is read without ORDER BY, so rows come in whatever order the
				// database returns.
				query = "SELECT KeyId," +
				        "       Description," +
				        "       TotalIncoming," +
				        "       TotalTax," +
				        "       Total," +
				        "       Cost," +
				        "       Profit" +
				        "   FROM " + _PrifitbyItemsName + ";";
					tmpToPrintItemsProfit  = Db.CurrentDatabase.GetDataTable(query);  
				
				for (int rows = 0; rows < tmpToPrintItemsProfit.Rows.Count; rows ++)
					_ItemsProfitDocs.Add(new ItemsProfit(){
					                     KeyId 				= Convert.ToString(tmpToPrintItemsProfit.Rows[rows]["KeyId"])
					                     ,Description 		= Convert.ToString(tmpToPrintItemsProfit.Rows[rows]["Description"])
					                     ,TotalIncoming 	= Math.Round(tmpToPrintItemsProfit.Rows[rows]["TotalIncoming"].StringToDecimal(), 2)
					                     ,TotalTax 			= Math.Round(tmpToPrintItemsProfit.Rows[rows]["TotalTax"].StringToDecimal(), 2)
					                     ,Total 			= Math.Round(tmpToPrintItemsProfit.Rows[rows]["Total"].StringToDecimal(), 2)
					                     ,Cost 				= Math.Round(tmpToPrintItemsProfit.Rows[rows]["Cost"].StringToDecimal(), 2)
					                     ,Profit 			= Math.Round(tmpToPrintItemsProfit.Rows[rows]["Profit"].StringToDecimal(), 2)
					                     });

			}catch(Exception ex){
				Console.WriteLine(ex);
				Log.Write(ex);
			}
		}
	}
}
