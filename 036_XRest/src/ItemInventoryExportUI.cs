/*
 * Builds a modal, undecorated dialog that exports an inventory check list for one date to an .xls
 * file. The constructor picks a default date and a Desktop file path. MyBuild then lays out the
 * date picker, three stock-control options, the path entry and the buttons. On Accept,
 * OnButtonOKClicked may first activate stock control for the chosen items. It then loads the
 * inventory rows for the calendar date and the terminal's default warehouse, converts and relabels
 * them, and passes them to Function.SaveInventoryXls. A shared spinner from ItemsSelectionWT opens
 * at the start of that handler and is closed on every exit path.
 */
using System;
using Gtk;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Data;
namespace XRest
{
	public class ItemInventoryExportUI:Window
	{
		private Window _parent;
		/// <summary>
		/// Unscaled design size; MyBuild passes it through ViewUtils.scale and scaleHeight, and
		/// makes the inner box 20 scaled units smaller on each axis.
		/// </summary>
		private int _formWidth = 750;
		private int _formHeight = 450;

		/// <summary>
		/// File name only, with no folder; it is set once in the constructor and reused by
		/// OnButtonFindClicked when the user picks another folder.
		/// </summary>
		private string _xlsFile = "";
		/// <summary>
		/// Default date, used to seed the calendar and to build _xlsFile; the export itself reads
		/// calendar.Value instead.
		/// </summary>
		private DateTime _inventoryDate;

		private VBox mainVbox;
		private EntryXD entryFile;
		private XDctrButtonWT buttonFind;
		private XDctrButtonWT buttonOk;
		private XDctrButtonWT buttonCancel;
		private XDctrDateCalendarWT calendar;
		/// <summary>
		/// OnButtonOKClicked reads these options in the order all items, without movement, with
		/// movement, and acts on the first one that is checked.
		/// </summary>
		private CheckButton checkButtonAllItems;
		private CheckButton checkButtonItemsWithMov;
		private CheckButton checkButtonItemsWithoutMov;
		/// <summary>
		/// The all-items toggle greys out rows 2 and 3 through their Sensitive flag rather than
		/// through the check buttons themselves.
		/// </summary>
		private HBox hboxInventoryOptions1;
		private HBox hboxInventoryOptions2;
		private HBox hboxInventoryOptions3;

		public ItemInventoryExportUI (Window parentWindow) : base (WindowType.Toplevel)
		{
			_parent = parentWindow;
			TransientFor = _parent;
			Modal = true;
			TypeHint = Gdk.WindowTypeHint.Dialog;

			// Going back one month and then taking DaysInMonth gives the last day of the previous
			// month: run on any day in March, it yields the last day of February, the 28th or
			// 29th. The DateTime constructor also drops the time of day.
			_inventoryDate = DateTime.Now.AddMonths(-1);
			_inventoryDate = new DateTime(_inventoryDate.Year, _inventoryDate.Month, DateTime.DaysInMonth(_inventoryDate.Year, _inventoryDate.Month));

			// The name carries the default date as yyyy-MM-dd between the XDInv prefix and the
			// .xls extension.
			_xlsFile = "XDInv" + _inventoryDate.ToString ("yyyy-MM-dd") + ".xls";

			MyBuild ();
			// This must follow MyBuild, which creates entryFile; the default target is the user's
			// Desktop folder joined with _xlsFile.
			entryFile.Text = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Desktop) + System.IO.Path.DirectorySeparatorChar + _xlsFile;
		}

		/// <summary>
		/// Creates every widget and wires its handlers; the constructor relies on entryFile,
		/// calendar and the option controls existing after this call. Rows are stacked top to
		/// bottom in mainVbox, inside a Fixed container that carries the skinned background.
		/// </summary>
		private void MyBuild()
		{
			Name = "ItemInventoryExportUI";
			Title = RalnoRa.Utils.Localization.Language.Translate (20181);
			TypeHint = Gdk.WindowTypeHint.Dialog;
			WindowPosition = WindowPosition.CenterAlways;
			BorderWidth = 3;
			Decorated = false;
			
			WidthRequest = ViewUtils.scale(_formWidth);
			HeightRequest = ViewUtils.scaleHeight(_formHeight);
			AllowGrow = false;
			
			Fixed fixedMainContainer = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor (fixedMainContainer, ViewUtils.scale(_formWidth), ViewUtils.scaleHeight(_formHeight));
			Add (fixedMainContainer);
			
			mainVbox = new VBox ();
			mainVbox.WidthRequest = ViewUtils.scale(_formWidth) - ViewUtils.scale(20);
			mainVbox.HeightRequest = ViewUtils.scaleHeight(_formHeight) - ViewUtils.scaleHeight(20);
			// The 10-unit offset matches the 20 units subtracted above, which leaves an equal
			// margin on every side.
			fixedMainContainer.Put (mainVbox, ViewUtils.scale(10), ViewUtils.scaleHeight(10));

			HBox hboxTitle = new HBox ();
			Label lblXDTitle = new Label ();
			lblXDTitle.LabelProp = RalnoRa.Utils.Localization.Language.Translate(20181);
			lblXDTitle.Xalign = 0f;
			lblXDTitle.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(14)));
			SkinUtilsUI.Font.SetLabelFontColor (lblXDTitle);
			hboxTitle.PackStart (lblXDTitle, false, false, 6);
			mainVbox.PackStart (hboxTitle, false, true, 6);
			
			HBox hboxSelectDate = new HBox ();
			Label lblSelectDate = new Label ();
			lblSelectDate.LabelProp = RalnoRa.Utils.Localization.Language.Translate(33082);
			lblSelectDate.Xalign = 0.0f;
			lblSelectDate.WidthRequest = ViewUtils.scale(150);
			SkinUtilsUI.Font.SetLabelFont (lblSelectDate);
			SkinUtilsUI.Font.SetLabelFontColor (lblSelectDate);
			hboxSelectDate.PackStart (lblSelectDate, false, false, 6);
			
			calendar = new XDctrDateCalendarWT();
			// This only seeds the picker; the export reads calendar.Value, so any date the user
			// picks is the one queried.
			calendar.Value = _inventoryDate;

			hboxSelectDate.PackStart (calendar, false, false, 6);
			mainVbox.PackStart (hboxSelectDate, false, false, 6);
			
			
			HBox hboxInventoryType = new HBox ();
			Label lblInventoryType = new Label ();
			lblInventoryType.LabelProp = RalnoRa.Utils.Localization.Language.Translate(20368);
			lblInventoryType.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(12)));
			lblInventoryType.Xalign = 0.0f;
			SkinUtilsUI.Font.SetLabelFont (lblInventoryType);
			SkinUtilsUI.Font.SetLabelFontColor (lblInventoryType);
			hboxInventoryType.PackStart (lblInventoryType, false, false, 6);
			mainVbox.PackStart (hboxInventoryType, false, false, 6);

			hboxInventoryOptions1 = new HBox ();
			checkButtonAllItems = new CheckButton (RalnoRa.Utils.Localization.Language.Translate(20369));
			checkButtonAllItems.Toggled += new EventHandler (OnCheckButtonAllItems_Toggled);
			// The check button's first child is its Label, cast so that the skin font and color
			// can be applied to it.
			SkinUtilsUI.Font.SetLabelFont ((Label)checkButtonAllItems.Children [0]);
			SkinUtilsUI.Font.SetLabelFontColor ((Label)checkButtonAllItems.Children [0]);
			hboxInventoryOptions1.PackStart (checkButtonAllItems, false, false, 6);
			mainVbox.PackStart (hboxInventoryOptions1, false, false, 6);

			hboxInventoryOptions2 = new HBox ();
			checkButtonItemsWithoutMov = new CheckButton (RalnoRa.Utils.Localization.Language.Translate(20370));
			checkButtonItemsWithoutMov.Toggled += new EventHandler (OnCheckButtonItemsWithoutMov_Toggled);
			SkinUtilsUI.Font.SetLabelFont ((Label)checkButtonItemsWithoutMov.Children [0]);
			SkinUtilsUI.Font.SetLabelFontColor ((Label)checkButtonItemsWithoutMov.Children [0]);
			hboxInventoryOptions2.PackStart (checkButtonItemsWithoutMov, false, false, 6);
			mainVbox.PackStart (hboxInventoryOptions2, false, false, 6);

			hboxInventoryOptions3 = new HBox ();
			checkButtonItemsWithMov = new CheckButton (RalnoRa.Utils.Localization.Language.Translate(20371));
			checkButtonItemsWithMov.Toggled += new EventHandler (OnCheckButtonItemsWithMov_Toggled);
			SkinUtilsUI.Font.SetLabelFont ((Label)checkButtonItemsWithMov.Children [0]);
			SkinUtilsUI.Font.SetLabelFontColor ((Label)checkButtonItemsWithMov.Children [0]);
			hboxInventoryOptions3.PackStart (checkButtonItemsWithMov, false, false, 6);
			mainVbox.PackStart (hboxInventoryOptions3, false, false, 6);

			HBox hboxInventoryFile = new HBox ();
			Label lblInventoryFile = new Label (RalnoRa.Utils.Localization.Language.Translate(20372));
			SkinUtilsUI.Font.SetLabelFont (lblInventoryFile);
			SkinUtilsUI.Font.SetLabelFontColor (lblInventoryFile);
			hboxInventoryFile.PackStart (lblInventoryFile, false, false, 6);
			mainVbox.PackStart (hboxInventoryFile, false, false, 6);

			HBox hboxFile = new HBox ();
			entryFile = new EntryXD ();
			hboxFile.PackStart (entryFile, true, true, 6);
			
			buttonFind = new XDctrButtonWT(RalnoRa.Utils.ButtonType.MenuBrowse);
			// Uses Clicked, whose handler takes the button, while Cancel and Accept use
			// ButtonClicked with an object/EventArgs signature.
			buttonFind.Clicked += OnButtonFindClicked;
			hboxFile.PackStart (buttonFind, false, false, 10);
			mainVbox.PackStart (hboxFile, false, false, 6);

			// This expanding filler row pushes the button row to the bottom of the dialog.
			HBox hboxFill = new HBox ();
			hboxFill.PackStart (new Fixed (), true, true, 6);
			mainVbox.PackStart (hboxFill, true, true, 6);

			
			HBox hboxButtonSet = new HBox ();
			// The expanding Fixed placed first right-aligns Cancel and Accept.
			hboxButtonSet.PackStart (new Fixed (), true, true, 6);
			
			buttonCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
            buttonCancel.HeightRequest = ViewUtils.scaleHeight(50);
			buttonCancel.ButtonClicked += new XDctrButtonWT.XDctrButtonClickedEventArgs (OnButtonCancelClicked);
			hboxButtonSet.PackStart (buttonCancel, false, false, 6);
			
			buttonOk = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Accept);
            buttonOk.HeightRequest = ViewUtils.scaleHeight(50);
			buttonOk.ButtonClicked += new XDctrButtonWT.XDctrButtonClickedEventArgs (OnButtonOKClicked);
			hboxButtonSet.PackStart (buttonOk, false, false, 6);

			mainVbox.PackStart (hboxButtonSet, false, false, 6);
		}

		private void OnCheckButtonItemsWithMov_Toggled(object sender, EventArgs e)
		{

		}

		private void OnCheckButtonItemsWithoutMov_Toggled(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Checking all items also checks both other options and greys out their rows, so they stay
		/// checked. Unchecking re-enables those rows but leaves both boxes checked.
		/// </summary>
		private void OnCheckButtonAllItems_Toggled(object sender, EventArgs e)
		{
			if (checkButtonAllItems.Active == true)
			{
				checkButtonItemsWithMov.Active = true;
				checkButtonItemsWithoutMov.Active = true;

				hboxInventoryOptions2.Sensitive = false;
				hboxInventoryOptions3.Sensitive = false;
			}
			else
			{
				checkButtonAllItems.Active = false;
				hboxInventoryOptions2.Sensitive = true;
				hboxInventoryOptions3.Sensitive = true;
			}
		}
		
		/// <summary>
		/// Runs the whole export synchronously on the GTK thread and pumps pending events to keep
		/// the window repainting; every early return closes the spinner through DialogDestroy.
		/// </summary>
		private void OnButtonOKClicked(object sender, EventArgs args)
		{

			ItemProvider itemsData = new ItemProvider ();

			ItemsSelectionWT.GetInstance ().ShowSpin ();
			// Drains pending events so the spinner is drawn before the long work starts.
			while (Application.EventsPending())
				Application.RunIteration();


			// Only emptiness is checked here; the folder and file name are first tested by the
			// save itself.
			if (string.IsNullOrEmpty(entryFile.Text))
			{
				MessageDG.ShowError(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(20186));
				ItemsSelectionWT.GetInstance ().DialogDestroy ();
				return;
			}


			// Becomes false when no option is checked; stock control is then left unchanged and
			// the item list is not reloaded.
			bool _actInventory = true;

			// Since checking all items also checks both other boxes, this first branch wins
			// whenever it is set.
			if (checkButtonAllItems.Active == true)
			{
				itemsData.ActivateStockControl (StockActivateOption.AllItems);
			}
			else if (checkButtonItemsWithoutMov.Active == true)
			{
				itemsData.ActivateStockControl (StockActivateOption.ItemsWithoutFactsheet);
			}
			else if (checkButtonItemsWithMov.Active == true)
			{
				itemsData.ActivateStockControl (StockActivateOption.ItemsWithFactsheet);
			}
			else
			{
				_actInventory = false;
			}
			
			if (_actInventory == true)
			{
				// Reloads the shared item list after stock control has changed.
				GlobalVars.LoadListItemBE ();
			}
			
			ItemStockProvider instockItems = new ItemStockProvider ();
			// Rows are fetched for calendar.Value rather than _inventoryDate, and for the
			// warehouse configured as the terminal default.
			DataTable dtInStock = instockItems.GetInventoryCheckList (calendar.Value, RalnoRa.Utils.IniFile.TerminalConfiguration.DefaultWarehouseId);

			// Clone copies the schema without any rows; a column's DataType can only be changed
			// while it holds no data, so the types are changed on this empty copy.
			DataTable dtInStock_conv = dtInStock.Clone();
			//Converting some colunms
			dtInStock_conv.Columns[1].DataType = typeof(System.String);
			dtInStock_conv.Columns[9].DataType = typeof(System.String);
			dtInStock_conv.Columns[10].DataType = typeof(System.DateTime);


			for (int i = 0; i < dtInStock.Rows.Count; i++)
			{
				
				// Pumps events once per row so the window keeps responding during a long list.
				while (Application.EventsPending())
					Application.RunIteration();
				
				// After the copy, the numeric ProductCategory is replaced by the enum's name
				// through ToString("F"); a value with no matching name stays as its number.
				DataRow newRow = dtInStock_conv.NewRow();
				
				// Columns are copied by position: 1 and 9 become text through ToString, 10 is
				// parsed back into a DateTime from its string form, and the rest are copied
				// unchanged.
				for (int j = 0; j < dtInStock.Columns.Count; j ++)
				{
					//Converting some data
					if (j == 1 || j == 9)
					{
						newRow[j] = dtInStock.Rows [i] [j].ToString ();	
					}
					else if (j == 10)
					{
                        newRow[j] = Convert.ToDateTime (dtInStock.Rows[i][j].ToString());
					}
					else
					{
						newRow[j] = dtInStock.Rows[i][j];
					}
				}

				//Translate some rows
				newRow["ProductCategory"] = ((ProductCategory)Convert.ToInt32(dtInStock.Rows[i]["ProductCategory"].ToString())).ToString("F");

				// Discontinued becomes a one-letter flag: "False" or "0", ignoring case, gives N,
				// and anything else, such as "True" or "1", gives S.
				if (newRow["Discontinued"].ToString().Equals("False", StringComparison.CurrentCultureIgnoreCase) || newRow["Discontinued"].ToString().Equals("0", StringComparison.CurrentCultureIgnoreCase))
				{
					newRow["Discontinued"] = "N";	
				}
				else
				{
					newRow["Discontinued"] = "S";
				}
				
				dtInStock_conv.Rows.Add(newRow);
			}

			// Renaming comes after the loop because the loop addresses ProductCategory and
			// Discontinued by their original names; SaveInventoryXls receives the translated
			// names.
			dtInStock_conv.Columns ["GroupId"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(10353);
			dtInStock_conv.Columns ["ProductCategory"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(20191);
			dtInStock_conv.Columns ["Itemkeyid"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(20182);
			dtInStock_conv.Columns["Barcode"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(12325);
			dtInStock_conv.Columns["Description"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(13017);
			dtInStock_conv.Columns["UnitOfMeasure"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(20192);
			dtInStock_conv.Columns["PurchaseNetPrice"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(6018);
			dtInStock_conv.Columns["Quantity"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(20183);
			dtInStock_conv.Columns["Count"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(13567);
			dtInStock_conv.Columns["Discontinued"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(20193);
			dtInStock_conv.Columns["CheckDate"].ColumnName = RalnoRa.Utils.Localization.Language.Translate(20194);


			if (dtInStock_conv == null)
			{
				MessageDG.ShowError(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(20184));
				ItemsSelectionWT.GetInstance ().DialogDestroy ();
				return;	
			}
			else if (dtInStock_conv.Rows.Count == 0)
			{
				// An empty result stops the export with a message before any file is written.
				MessageDG.ShowError(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(20185));
				ItemsSelectionWT.GetInstance ().DialogDestroy ();
				return;	
			}

			// An existing file is replaced only after the user confirms. Answering No cancels, and
			// the question is skipped when no file exists.
			if (System.IO.File.Exists(entryFile.Text) && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(20187)) == MessageDG.MessageResponse.No)
			{
				ItemsSelectionWT.GetInstance ().DialogDestroy ();
				return;
			}
			
			// Both buttons stay disabled while writing and are restored only if the save fails; on
			// success the window is destroyed.
			buttonCancel.Sensitive = false;
			buttonOk.Sensitive = false;

			if (Function.SaveInventoryXls(entryFile.Text, dtInStock_conv) == false)
			{
				buttonCancel.Sensitive = true;
				buttonOk.Sensitive = true;
				
				MessageDG.ShowError(this, Constant.ApplicationName, RalnoRa.Utils.Localization.Language.Translate(65));
				ItemsSelectionWT.GetInstance ().DialogDestroy ();
				return;
			}
				
			// The spinner is closed before the success message is shown, and the dialog then
			// destroys itself.
			ItemsSelectionWT.GetInstance ().DialogDestroy ();
			MessageDG.ShowSuccess (this, RalnoRa.Utils.Localization.Language.Translate(14391), RalnoRa.Utils.Localization.Language.Translate(14390));
			
			Destroy ();
		}
		
		private void OnButtonCancelClicked(object sender, EventArgs args)
		{
			Destroy ();
		}


		/// <summary>
		/// Lets the user pick a folder, not a file. The entry becomes that folder joined with
		/// _xlsFile, so the name keeps the constructor's date even if the calendar changed.
		/// Cancelling leaves the entry as it was, and the chooser is destroyed either way.
		/// </summary>
		private void OnButtonFindClicked (XDctrButtonWT button)
		{
            FileChooserDialog fc = new FileChooserDialog(RalnoRa.Utils.Localization.Language.Translate(20180),
                                                         this, FileChooserAction.SelectFolder);

			fc.Modal = true;
			fc.TransientFor = this;
			fc.TypeHint = Gdk.WindowTypeHint.Dialog;
			
			fc.AddButton(Stock.Cancel, ResponseType.Cancel);
			fc.AddButton(Stock.Open, ResponseType.Ok);
			
			fc.SelectMultiple = false;

			if(fc.Run() == (int)ResponseType.Ok)
			{
				entryFile.Text = fc.Filename + System.IO.Path.DirectorySeparatorChar + _xlsFile;
			}
			fc.Destroy ();
		}
	}
}
