/*
 * Shows a restaurant's tables as a grid of buttons, at most 70 at a time in 7 rows of 10, with a
 * side column of zone buttons, paging arrows, three filters and a close button. A zone click or
 * filter sets an id range in Controll, which draws the first page through InsertButtons and stores
 * the next and previous ranges in four int fields that the arrow handlers consume. InsertButtons
 * reloads table records on each call and colours each button by status. A table click hands the
 * board number to the main window and switches to item selection; UpdateBoard repaints one visible
 * button in place.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Gdk;
using FontDescription = Pango.FontDescription;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace XRest
{
	/// <summary>
	/// Main table-selection screen; content is built only when the constructor gets a non-null zone
	/// list.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class TableSelectionWT : BinContainer
	{
		private MainWindow mainWindow;

		/// <summary>
		/// Zone whose bounds the arrow handlers page within; it is not changed by the filter
		/// handlers.
		/// </summary>
		BoardZoneBE currentZone=new BoardZoneBE();

		private List<BoardZoneBE> list;
		/// <summary>
		/// Previous-page and next-page id ranges, where zero in either bound means that direction
		/// is unavailable and its arrow does nothing.
		/// </summary>
		private int minUp;
		private int maxUp;
		private int minDown;
		private int maxDown;

		VBox vbox=new VBox(true,1);
		HBox hbox=new HBox();
		/// <summary>
		/// Homogeneous 7-row, 10-column grid, giving the 70 cells that set the page size used
		/// throughout.
		/// </summary>
		Table table = new Table(7, 10, true);

		/// <summary>
		/// Filter flags; every handler that sets one clears the other two, so at most one is on.
		/// </summary>
		bool flagFilterFree;
		bool flagFilterOpen;
		bool flagFilterEmployee;
		/// <summary>
		/// Replaced from the business layer on every InsertButtons call, so each redraw reflects
		/// current statuses.
		/// </summary>
		List<SaleZoneAreaObjectBE> listBoardDB = new List<SaleZoneAreaObjectBE>();
		/// <summary>
		/// Null or empty parameter gives 0, "0" leaves the default 0, any other value gives 1 and
		/// opens on the employee filter.
		/// </summary>
		int typeInitialization;

		public TableSelectionWT(string parameter, MainWindow mainWindow, List<BoardZoneBE> listBoardZoneBE)
		{
			this.mainWindow = mainWindow;

			if(String.IsNullOrEmpty(parameter))
				typeInitialization=0;
			else if(!parameter.Equals("0"))
				typeInitialization=1;

			// With a null list nothing is built and the widget stays empty.
			if(listBoardZoneBE!=null)
			{
				list = listBoardZoneBE;
				Inicialize(list);
			}

			ShowAll();
		}

		/// <summary>
		/// Builds the side column top to bottom (up arrow, one button per zone, open, free and
		/// employee filters, down arrow, close), then draws the first view.
		/// </summary>
		void Inicialize(List<BoardZoneBE> list)
		{
			if(list!=null && list.Count>0)
			{
				CustomButtonCC buttonUp=new CustomButtonCC(false);
				CustomButtonCC.ItemImageBE itemImageBEUp=new CustomButtonCC.ItemImageBE(Constant.PathImage+"arrowUp.png",90,46,CustomButtonCC.Position.CenterCenter);
				buttonUp.AddItemImageBE(itemImageBEUp);
				buttonUp.Clicked+=new EventHandler(OnButtonUpClick);
				buttonUp.SetSizeRequest(90,46);
				vbox.Add(buttonUp);

				foreach(BoardZoneBE item in list)
				{
					// Zone buttons carry the zone Description as label; OnClick finds the zone by
					// that label.
					Button button=new Button(item.Description);
					button.Clicked+=new EventHandler(OnClick);
					vbox.Add(button);
				}

				Button buttonOpenTables=new Button(Language.Translate(10500).ToString());
				buttonOpenTables.Clicked+=new EventHandler(OnButtonOpenTablesClicked);
				vbox.Add(buttonOpenTables);

				Button buttonFreeTables=new Button(Language.Translate(10501).ToString());
				buttonFreeTables.Clicked+=new EventHandler(OnButtonFreeTablesClicked);
				vbox.Add(buttonFreeTables);

				Button buttonEmployeeTables=new Button(Language.Translate(10502).ToString());
				buttonEmployeeTables.Clicked+=new EventHandler(OnButtonEmployeeTablesClicked);
				vbox.Add(buttonEmployeeTables);

				CustomButtonCC buttonDown=new CustomButtonCC(false);
				CustomButtonCC.ItemImageBE itemImageBEDown=new CustomButtonCC.ItemImageBE(Constant.PathImage+"arrowDown.png",90,46,CustomButtonCC.Position.CenterCenter);
				buttonDown.AddItemImageBE(itemImageBEDown);
				buttonDown.Clicked+=new EventHandler(OnButtonDownClick);
				buttonDown.SetSizeRequest(90,46);
				vbox.Add(buttonDown);

				Pixbuf pixbufCancel=new Pixbuf(Constant.PathImage+"cross-icon.png",64,64);
				Gtk.Button buttonCancelAddRequest=new Button(new Gtk.Image(){Pixbuf=pixbufCancel});
				buttonCancelAddRequest.Clicked+=new EventHandler(OnButtonCloseClick);
				vbox.Add(buttonCancelAddRequest);

				// Mode 0 starts on the first zone in the list; mode 1 starts on the employee
				// filter, which draws nothing if no employee is set.
				if(typeInitialization==0)
				{
					Controll(list[0]);
					currentZone=list[0];
				}
				else
				{
					ActionEmployeeTables();
				}

				vbox.WidthRequest=100;
				table.WidthRequest=924;
				hbox.PackStart(table);
				hbox.PackEnd(vbox);
				Add(hbox);
			}
		}

		/// <summary>
		/// Redraws the grid for ids min through max, clearing all children first. Button size comes
		/// from the main window: at 1024x768, width is (1024-100)/10-2 = 90 and height is 768/7-2 =
		/// 107.
		/// </summary>
		void InsertButtons(int min, int max)
		{
			foreach(Widget w in table.Children)
			{
				table.Remove(w);
			} 

			hbox.Remove(table);

			uint x=0;
			uint y=0;

			Pango.FontDescription fontDescriptionItem1 = FontDescription.FromString("Sans 10");
			Pango.FontDescription fontDescriptionItem2 = FontDescription.FromString("Sans 12");
			int width = (mainWindow.Allocation.Width-100)/10-2;
			int height = mainWindow.Allocation.Height/7-2;
			string image=Constant.PathStyleImageColor+"button_status_blue.png";

			//Request the information of the tables
			if(!flagFilterEmployee)
				listBoardDB=SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObjectFaster();
			else{
				listBoardDB=SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObject(GlobalVars.GlobalEmployeeNumber);
				System.Console.WriteLine("aa");
			}
				 
			Gdk.Color colorTotal=new Gdk.Color(0,0,0);
			Gdk.Color colorNumber=new Gdk.Color(0,0,0);

			int countOpen=0;
			
			// Under a filter, max can grow inside the loop, so the condition is checked against
			// the extended bound.
			for(int i=min;i<=max;i++)
			{
				bool countSquare=true;
				string total=string.Empty;

				SaleZoneAreaObjectBE saleZoneAreaObjectBE=new SaleZoneAreaObjectBE();
				try
				{
					// Single throws when no record or more than one record has this id; both cases
					// are treated as no record.
					saleZoneAreaObjectBE=listBoardDB.Single(a => a.Id==i);
				}
				catch(Exception exception)
				{
					saleZoneAreaObjectBE=null;
				}

				image=Constant.PathStyleImageColor+"button_status_blue.png";
				// Without a filter, ids with no record keep the blue image and an empty total.
				if (saleZoneAreaObjectBE!=null && !flagFilterFree && !flagFilterOpen && !flagFilterEmployee)
				{
					total=saleZoneAreaObjectBE.Total.ToString("0.00");
					if(saleZoneAreaObjectBE.Status==Convert.ToInt32(BoardStatus.Free))
						image=Constant.PathStyleImageColor+"button_status_blue.png";
					else if(saleZoneAreaObjectBE.Status==Convert.ToInt32(BoardStatus.Open))
						image=Constant.PathStyleImageColor+"button_status_red.png";
					else if(saleZoneAreaObjectBE.Status==Convert.ToInt32(BoardStatus.Paid))
					{
						// Paid tables show no total.
						image=Constant.PathStyleImageColor+"button_status_green.png";
						total="";
					}
					else if(saleZoneAreaObjectBE.Status==Convert.ToInt32(BoardStatus.Partial))
						image=Constant.PathStyleImageColor+"button_status_yellow.png";
				}
				else if (flagFilterFree)
				{
					SaleZoneAreaObjectBE saleZoneAreaObjectBE1=null;
					try
					{
						saleZoneAreaObjectBE1=listBoardDB.Single(t => t.Id==i);
					}
					catch(Exception exception)
					{
					}

					// The free filter shows only ids that have no record. Each hidden id raises
					// max by one, so the page still fills with later ids. This extension stops at
					// the last zone's FinalValue.
					if(saleZoneAreaObjectBE1!=null)
					{
						countSquare=false;
						if(max<list.Last().FinalValue)
							max++;
					}
					else
					{
						image=Constant.PathStyleImageColor+"button_status_blue.png";
						total=" ";
					}
				}
				else if (flagFilterOpen)
				{
					SaleZoneAreaObjectBE saleZoneAreaObjectBE1=null;
					try
					{
						saleZoneAreaObjectBE1=listBoardDB.Single(t => t.Id==i && (t.Status==Convert.ToInt32(BoardStatus.Open) || t.Status==Convert.ToInt32(BoardStatus.Partial)));
					}
					catch(Exception exception)
					{
					}

					// In the open filter, a table with no Open or Partial record is hidden. Each
					// hidden id extends max, up to the last zone's FinalValue, so the visible page
					// can reach past the requested range.
					if(saleZoneAreaObjectBE1==null)
					{
						countSquare=false;
						// countOpen only counts hidden ids here; nothing in this method reads it.
						countOpen++;

						if(max<list.Last().FinalValue)
						{
							max++;
						}
					}
					else
					{
						if (saleZoneAreaObjectBE1.Status==Convert.ToInt32(BoardStatus.Open)){
							image=Constant.PathStyleImageColor+"button_status_red.png";}
						else{
							image=Constant.PathStyleImageColor+"button_status_yellow.png";}
						
						total=saleZoneAreaObjectBE1.Total.ToString("0.00");
					}
				}
				else if (flagFilterEmployee)
				{
					SaleZoneAreaObjectBE saleZoneAreaObjectBE1=null;
					try
					{
						saleZoneAreaObjectBE1=listBoardDB.Single(t => t.Id==i);
					}
					catch(Exception exception)
					{
					}

					// Employee filter: only ids with a record in the employee's list are shown,
					// and hidden ids extend max the same way as the other filters.
					if(saleZoneAreaObjectBE1==null)
					{
						countSquare=false;
						countOpen++;

						if(max<list.Last().FinalValue)
						{
							max++;
						}
					}
					else
					{
						total=saleZoneAreaObjectBE1.Total.ToString("0.00");

						if(saleZoneAreaObjectBE1.Status==Convert.ToInt32(BoardStatus.Free))
							image=Constant.PathStyleImageColor+"button_status_blue.png";
						else if(saleZoneAreaObjectBE1.Status==Convert.ToInt32(BoardStatus.Open))
							image=Constant.PathStyleImageColor+"button_status_red.png";
						else if (saleZoneAreaObjectBE1.Status==Convert.ToInt32(BoardStatus.Paid))
						{
							image=Constant.PathStyleImageColor+"button_status_green.png";
							total="";
						}
						else if(saleZoneAreaObjectBE1.Status==Convert.ToInt32(BoardStatus.Partial))
							image=Constant.PathStyleImageColor+"button_status_yellow.png";
					}
				}

				if(countSquare)
				{
					CustomButtonCC button=new CustomButtonCC(image,width,height);
					CustomButtonCC.ItemTextBE itemTextBE1=new CustomButtonCC.ItemTextBE(i.ToString(),CustomButtonCC.Position.TopCenter,true,fontDescriptionItem2,colorNumber);
					button.AddItemTextBE(itemTextBE1);
					CustomButtonCC.ItemTextBE itemTextBE2=new CustomButtonCC.ItemTextBE(total,CustomButtonCC.Position.BottomCenter,false,fontDescriptionItem1,colorTotal);
					button.AddItemTextBE(itemTextBE2);
					button.Id=i.ToString();
					button.Clicked+=new EventHandler(OnButtonBoardClick);

					// Buttons fill row by row; x wraps to 0 after column 9 and y moves down a row.
					table.Attach(button, x, x+1, y, y+1);

					x++;
		
					if(x>=10){
						x=0;
						y++;
					}
				}
			}
			
			table.ShowAll();

			hbox.PackStart(table);
		}
		
		/// <summary>
		/// Draws the first page of a zone and sets the paging ranges. For zone 1..200, it shows
		/// 1..70, disables up, and sets down to 71..140. A zone whose span is at most 70 is drawn
		/// whole with paging off.
		/// </summary>
		void Controll(BoardZoneBE zoneBE)
		{	
			if(zoneBE.FinalValue-zoneBE.InitialValue>70)
			{
				InsertButtons(zoneBE.InitialValue,zoneBE.InitialValue+69);
				minUp=0;
				maxUp=0;
				minDown=zoneBE.InitialValue+70;
				// The next page is capped at FinalValue; with FinalValue 120 and InitialValue 1,
				// down becomes 71..120.
				maxDown=(zoneBE.InitialValue+139)>zoneBE.FinalValue?zoneBE.FinalValue:zoneBE.InitialValue+139;	
			}
			else
			{
				InsertButtons(zoneBE.InitialValue,zoneBE.FinalValue);
				minUp=0;
				maxUp=0;
				minDown=0;
				maxDown=0;
			}	
		}
		
		/// <summary>
		/// Selecting a zone clears every filter before drawing.
		/// </summary>
		protected void OnClick (object sender, EventArgs e)
		{
			flagFilterFree=false;
			flagFilterOpen=false;
			flagFilterEmployee=false;

			Button button=(Button)sender;

			// Single requires zone descriptions to be unique and throws if the label matches none
			// or several.
			BoardZoneBE boardZoneBE=list.Single(l => l.Description==button.Label);

			currentZone=boardZoneBE;
			Controll(boardZoneBE);
		}
		
		/// <summary>
		/// For zone 1..200 with up at 71..140: draws 71..140, sets down to 141..200 and up to
		/// 1..70. A second click draws 1..70, sets down to 71..140 and, since minUp equals
		/// InitialValue, disables up.
		/// </summary>
		protected void OnButtonUpClick (object sender, EventArgs e)
		{
			if(minUp!=0 && maxUp!=0)
			{
				InsertButtons(minUp,maxUp);
				minDown=maxUp+1;
				maxDown=(minDown+69)>currentZone.FinalValue?currentZone.FinalValue:minDown+69;
				
				if(minUp==currentZone.InitialValue)
				{
					minUp=0;
					maxUp=0;
				}
				else
				{
					minUp-=70;
					maxUp-=70;
				}
			}
		}
		
		/// <summary>
		/// For zone 1..200 with down at 71..140: draws 71..140, sets up to 1..70 and down to
		/// 141..200. A second click draws 141..200, sets up to 71..140 and, since maxDown equals
		/// FinalValue, disables down.
		/// </summary>
		protected void OnButtonDownClick (object sender, EventArgs e)
		{
			if(minDown!=0 && maxDown!=0)
			{
				InsertButtons(minDown,maxDown);
				minUp=minDown-70;
				maxUp=minDown-1;
				
				if(maxDown==currentZone.FinalValue)
				{
					minDown=0;
					maxDown=0;
				}
				else
				{
					minDown=maxDown+1;
					maxDown=(minDown+69)>currentZone.FinalValue?currentZone.FinalValue:minDown+69;
				}
			}
		}

		/// <summary>
		/// Returns to item selection without choosing a table, and reloads the current board's
		/// requests only when a board is set (nonzero).
		/// </summary>
		protected void OnButtonCloseClick (object sender, EventArgs e)
		{
			mainWindow.ShowItemsSelectionWT(mainWindow.GetPageNumber());
			
			mainWindow.itemsSelectionWT.Load();

			if(mainWindow.GetCurrentBoardNumber()!=0)
			{
				mainWindow.itemsSelectionWT.GetBoardRequests(mainWindow.GetCurrentBoardNumber(),false,null);
			}	
		}

		/// <summary>
		/// The button Id holds the table number as text; it is parsed for each call.
		/// </summary>
		protected void OnButtonBoardClick (object sender, EventArgs e)
		{
			CustomButtonCC button1 =(CustomButtonCC)sender;
			mainWindow.SetBoardNumber(Convert.ToInt32(button1.Id),false,true,null);
			mainWindow.ShowItemsSelectionWT(mainWindow.GetPageNumber());
			
			mainWindow.itemsSelectionWT.Load();
			mainWindow.itemsSelectionWT.GetBoardRequests(Convert.ToInt32(button1.Id),false,null);

			// After loading the board, the employee becomes the table's creation user when one is
			// found.
			UserBE userBE = new UserProvider().GetCreationUserByTable(Convert.ToInt32(button1.Id));
			if(userBE!=null)
			{
				mainWindow.SetEmployeeNumber(userBE.Id,true,null);
			}
		}

		/// <summary>
		/// Free filter over all ids from 1 to the last zone's FinalValue; the paging ranges
		/// Controll sets are kept.
		/// </summary>
		protected void OnButtonFreeTablesClicked (object sender, EventArgs e)
		{
			flagFilterOpen=false;
			flagFilterFree=true;
			flagFilterEmployee=false;

			BoardZoneBE boardZoneBE=new BoardZoneBE();
			boardZoneBE.InitialValue=1;
			boardZoneBE.FinalValue=list.Last().FinalValue;
			
			Controll(boardZoneBE);
		}

		protected void OnButtonOpenTablesClicked (object sender, EventArgs e)
		{
			flagFilterOpen=true;
			flagFilterFree=false;
			flagFilterEmployee=false;

			BoardZoneBE boardZoneBE=new BoardZoneBE();
			boardZoneBE.InitialValue=1;
			boardZoneBE.FinalValue=list.Last().FinalValue;
			
			// After drawing the first page, paging is turned off for this filter.
			Controll(boardZoneBE);
			
			minUp=0;
			maxUp=0;
			minDown=0;
			maxDown=0;
		}

		protected void OnButtonEmployeeTablesClicked (object sender, EventArgs e)
		{
			ActionEmployeeTables();
		}

		void ActionEmployeeTables()
		{
			// Without a current employee it shows a message and returns before touching filters or
			// the grid.
			if(GlobalVars.GlobalEmployeeNumber==0)
			{
				MessageDG.ShowExclamation(null,Constant.ApplicationName,Language.Translate(2004).ToString());
				return;
			}

			flagFilterOpen=false;
			flagFilterFree=false;
			flagFilterEmployee=true;

			BoardZoneBE boardZoneBE=new BoardZoneBE();
			boardZoneBE.InitialValue=1;
			boardZoneBE.FinalValue=list.Last().FinalValue;
			
			Controll(boardZoneBE);
			
			minUp=0;
			maxUp=0;
			minDown=0;
			maxDown=0;
		}

		/// <summary>
		/// Repaints the visible button whose Id matches boardNumber; if none is visible nothing
		/// changes. Every grid child comes from InsertButtons as a CustomButtonCC. A total of
		/// decimal.MinValue means no total text; a status outside the four cases leaves the image
		/// path empty.
		/// </summary>
		public void UpdateBoard(int boardNumber, decimal total, BoardStatus boardStatus)
		{
			foreach (var item in table.AllChildren)
			{
				if((item as CustomButtonCC).Id==boardNumber.ToString())
				{
					int width=0;
					int height=0;
					width=(item as CustomButtonCC).ButtonWidth;
					height=(item as CustomButtonCC).ButtonHeight;

					Gdk.Color colorTotal=new Gdk.Color(0,0,0);
					Gdk.Color colorNumber=new Gdk.Color(0,0,0);

					Pango.FontDescription fontDescriptionItem1 = FontDescription.FromString("Sans 10");
					Pango.FontDescription fontDescriptionItem2 = FontDescription.FromString("Sans 12");
					string image="";

					if(boardStatus==BoardStatus.Free)
						image=Constant.PathStyleImageColor+"button_status_blue.png";
					else if(boardStatus==BoardStatus.Open)
						image=Constant.PathStyleImageColor+"button_status_red.png";
					else if (boardStatus==BoardStatus.Paid)
						image=Constant.PathStyleImageColor+"button_status_green.png";
					else if(boardStatus==BoardStatus.Partial)
						image=Constant.PathStyleImageColor+"button_status_yellow.png";

					string totalString=string.Empty;
					if(total!=decimal.MinValue)
					{
						totalString=total.ToString("0.00");
					}

					CustomButtonCC.ItemTextBE itemTextBE1=new CustomButtonCC.ItemTextBE(boardNumber.ToString(),CustomButtonCC.Position.TopCenter,true,fontDescriptionItem2,colorNumber);
					CustomButtonCC.ItemTextBE itemTextBE2=new CustomButtonCC.ItemTextBE(totalString,CustomButtonCC.Position.BottomCenter,false,fontDescriptionItem1,colorTotal);

					(item as CustomButtonCC).AddImageBackground(image,width,height);
					(item as CustomButtonCC).AddItemTextBE(itemTextBE1);
					(item as CustomButtonCC).AddItemTextBE(itemTextBE2);
					(item as CustomButtonCC).Id=boardNumber.ToString();
					(item as CustomButtonCC).Clicked-=new EventHandler(OnButtonBoardClick);
					(item as CustomButtonCC).Clicked+=new EventHandler(OnButtonBoardClick);

					table.ShowAll();

					// Ids are unique in the grid, so the search stops at the first match.
					break;
				}
			}
		}
	}
}
