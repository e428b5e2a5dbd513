/*
 * Runs a modal GTK dialog in which an operator builds one composed item (for a pizza-type item or
 * for any other item type) from up to four flavour lists, a border list, an extra list and a
 * comment list, and prices it live. The constructor fixes the call order: it snapshots printer
 * flags, loads or synthesizes the configuration and creates the grids, builds the widgets,
 * computes the first total, then disables the flavour slots the configuration does not allow. The
 * add, remove and observation buttons change the seven DataGridList instances, and each change
 * that affects price calls CalculateTotal again, which stores the per-unit price in Total. On
 * confirmation the selection leaves by one of two paths. On the table path, SendToTable posts a
 * header line and child lines through ItemsSelectionWT, setting GlobalVars.GlobalQuantity before
 * each line and resetting it to 1 afterwards. On the delivery path, ReturnToDelivery fills the
 * public PizzaProducts list and answers the dialog with Accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;

namespace XRest
{
	public partial class PizzaSelectionUI : Gtk.Dialog
	{
		/// <summary>
		/// Kept so that the validation messages in ValidateSendToTable can be parented to the
		/// calling window; the constructor also makes the dialog transient for it.
		/// </summary>
		Gtk.Window parentWindow;
		Gtk.VBox _MainVBox;
		Gtk.Fixed _MainFixed;
		
		/// <summary>
		/// Both images are loaded from files and scaled at load time. The free image is packed into
		/// the bottom row only when the configuration marks the item as free.
		/// </summary>
		Gdk.Pixbuf pixPizza, pixFree;

        Gtk.Label labelHeader;

		Gtk.Image imgPizza;
		
		Gtk.Label labelItem;
		Gtk.Image imgFree;
		
		/// <summary>
		/// Each notebook holds a single tab. The Sensitive flag on the four flavour notebooks is
		/// the shared record of which slots are allowed: BlockWidgets sets it, and both
		/// ValidateSendToTable and GetItemDescription read it.
		/// </summary>
		NotebookXD notebookFlavor1;
		NotebookXD notebookFlavor2;
		NotebookXD notebookFlavor3;
		NotebookXD notebookFlavor4;
		NotebookXD notebookBorder;
		NotebookXD notebookExtra;
        NotebookXD notebookComment;
		
		Gtk.Label labelQuantity;
		Gtk.Label labelEqual;
		Gtk.Label labelSpace;
		XDctrButtonWT buttonUpQuantity;
		XDctrButtonWT buttonDownQuantity;
		Gtk.Label labelQuantityValue;
		Gtk.Label labelSubTotal;
		Gtk.Label labelTotal;
		
		XDctrButtonWT buttonCancel;
		XDctrButtonWT buttonSend;
		
		/// <summary>
		/// The number of composed items ordered. It starts at 1, and the minus button never takes
		/// it below 1. CalculateTotal multiplies by it only for the displayed total, while the send
		/// paths split it across flavour lines.
		/// </summary>
		int Quantity = 1;

        int winWidth = ViewUtils.scale(1024);
        int winHeight = ViewUtils.scaleHeight(768);
        int sizeNotebook = ViewUtils.scale(250);
		
		/// <summary>
		/// Passed to the flavour picker. The constructor sets it to the item description on the
		/// GlobalIsBrazil path, and every manual flavour Add button clears it first.
		/// </summary>
		string PizzaName = "";

		/// <summary>
		/// Printer flags 1 to 20 copied from the item the dialog was opened with, before LoadData
		/// can replace Item. SetPrinterNumber writes them onto every catalogue item this dialog
		/// creates or updates.
		/// </summary>
		Dictionary<int, bool> PrinterKitchen;
		
		/// <summary>
		/// Either loaded from the database for pizza-type items or built in LoadData with fixed
		/// defaults for other types. Nearly every method reads it, so it must be set before MyBuild
		/// runs.
		/// </summary>
		PizzaConfigBE PizzaConfig;
		/// <summary>
		/// For non-pizza items LoadData may swap Item for a shared catalogue entry, while ItemBase
		/// always keeps the item passed in. Use ItemBase where the original key is needed.
		/// </summary>
		ItemBE Item;
        ItemBE ItemBase;

		/// <summary>
		/// The per-unit price from the last CalculateTotal run, with the minimum price and the free
		/// flag already applied but not multiplied by Quantity.
		/// </summary>
		decimal Total = 0;
		/// <summary>
		/// Assigned once per SendToTable. It is used both as the ItemOrder and, as text, as the
		/// MenuId of every child line and subtitle, so children are linked to the header by this
		/// number.
		/// </summary>
		int OrderNumber;
	    private readonly int _tableNumber;
	    readonly string[] _itemsColumns = new string[] {Language.Translate(12323)+",Description,left,190", Language.Translate(61)+",Price,right"};
	    /// <summary>
	    /// The comment grid shows only the description column, so comment rows display no price.
	    /// </summary>
	    readonly string[] _commentColumns = new string[] {Language.Translate(12323)+",Description,left"};
	    
	    #region gridlist
		/// <summary>
		/// One row in any of the seven grids. Type records the slot the row belongs to: 1 to 4 are
		/// the flavour slots, 5 is border, 6 is extra and 7 is a comment. DuploClickGrid also puts
		/// Type 7 rows into flavour grids, and the send paths use this to tell flavours from
		/// comments. Price is only the display text ("---" for comments), while PriceValue is the
		/// figure that CalculateTotal sums.
		/// </summary>
		public struct ItemStruct
    	{
			public int Id{get; set;}
			public string ItemKeyId{get; set;}
        	public string Description{get; set;}
        	public string Price{get;set;}
			public decimal PriceValue{get; set;}
            public int Type{get;set;}
    	}

		/// <summary>
		/// Each grid wraps the matching list below. The code reads and changes selections through
		/// the grid's DocumentList, AddDocument and RemoveDocument, calling ReConnectData after
		/// each change to refresh the view.
		/// </summary>
		DataGridList<ItemStruct> flavor1DataGrid;
		DataGridList<ItemStruct> flavor2DataGrid;
		DataGridList<ItemStruct> flavor3DataGrid;
		DataGridList<ItemStruct> flavor4DataGrid;
	    DataGridList<ItemStruct> borderDataGrid;
	    DataGridList<ItemStruct> extraDataGrid;
        DataGridList<ItemStruct> commentDataGrid;
    	#endregion
	    
	    #region listitems
	    List<ItemStruct> flavor1List;
	    List<ItemStruct> flavor2List;
	    List<ItemStruct> flavor3List;
	    List<ItemStruct> flavor4List;
	    List<ItemStruct> borderList;
	    List<ItemStruct> extraList;
	    List<ItemStruct> commentList;
	    #endregion

		/// <summary>
		/// The price-rule row is always created and always read by CalculateTotal, but DrawWidgets
		/// packs it only when ClientCountryCode is 34. Elsewhere the combo stays hidden at index 0.
		/// </summary>
		Gtk.Label lblPriceRules; 
		Gtk.ComboBox cmbPriceRules; 
		
		/// <summary>
		/// Decided once in the constructor from the item type. It selects where the candidate lists
		/// come from and whether the border slot and the extra flavour checks are active.
		/// </summary>
		bool IsPizzaType = true;
        
	    /// <summary>
	    /// Used for the price-table lookups and for the ENVIA call, so every query this dialog
	    /// makes goes through one context.
	    /// </summary>
	    readonly DbUniversal _dataContext;
        bool IsFromDelivery;
		DeliveryItemBE Product;		
		/// <summary>
		/// Output of the delivery path. ReturnToDelivery appends the header and child rows here,
		/// and the caller reads the list after the dialog answers Accept.
		/// </summary>
		public List<DeliveryItemBE> PizzaProducts = new List<DeliveryItemBE>();

		ItemComplementProvider itemComplementProvider = new ItemComplementProvider();

		/// <summary>
		/// The caller may pass its own database context; otherwise a clone of the current database
		/// is used. product must be given when fromDelivery is true, because ReturnToDelivery
		/// copies its numbering and status fields.
		/// </summary>
		public PizzaSelectionUI(Gtk.Window parent, ItemBE itemBE, bool fromDelivery = false, DeliveryItemBE product = null, int boardNumber = 0, DbUniversal dataContext = null)
		{

            _dataContext = dataContext ?? Db.CurrentDatabase.Clone();
			parentWindow = parent;
			TransientFor = parent;
			TypeHint = WindowTypeHint.Dialog;
            WindowPosition = WindowPosition.CenterAlways;
			TypeHint = WindowTypeHint.Utility;
			Decorated = false;
			Modal = true;

			Item = itemBE;
            ItemBase = itemBE;
			IsFromDelivery = fromDelivery;
			Product = product;
            _tableNumber = boardNumber;

			// The window goes fullscreen when the configured screen mode reads FULLSCREEN,
			// ignoring case and surrounding spaces.
			if(IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
			{
				this.Fullscreen();
			}
			
			if(itemBE.ItemType == Convert.ToInt32(ItemType.Pizza))
			{
				IsPizzaType = true;
			}
			else
			{
				IsPizzaType = false;
			}
			
			// The order matters. GetPrinterNumber must read the original Item before LoadData may
			// swap it, and LoadData calls SetPrinterNumber, which needs that snapshot. MyBuild
			// needs PizzaConfig and the grids from LoadData. CalculateTotal writes labels and
			// reads the combo, so it runs after MyBuild. BlockWidgets then disables the notebooks
			// that now exist.
			GetPrinterNumber();
			LoadData();
			MyBuild();
			CalculateTotal();
			BlockWidgets();
			
			// On this path the flavour picker opens as soon as the dialog is built. labelItem.Name
			// was set to the item description in ModifyWidgets, so the picker receives that
			// description as the pizza name.
			if(GlobalVars.GlobalIsBrazil)
			{
				PizzaName =  this.labelItem.Name;
				OnButtonAddClicked(1);
			}
			
			this.KeyPressEvent += PizzaSelectionUI_KeyPressEvent;
		}

		/// <summary>
		/// ConnectBefore makes this handler run before the default key handling. Pressing Return
		/// confirms exactly as the Send button does, choosing the delivery or table path.
		/// </summary>
		[GLib.ConnectBeforeAttribute]
		void PizzaSelectionUI_KeyPressEvent (object o, KeyPressEventArgs args)
		{
			if(args.Event.Key == Gdk.Key.Return)
			{
				if(IsFromDelivery)
				{
					this.ReturnToDelivery();
				}
				else
				{
					this.SendToTable();
				}
			}
		}
		
		/// <summary>
		/// Lays the whole content out in a fixed container at the scaled window size, places the
		/// vertical box at its origin and adds the result to the dialog's own content area before
		/// showing everything.
		/// </summary>
		void MyBuild()
		{
			_MainFixed = new Fixed();							
			SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, winWidth, winHeight);
			_MainFixed.WidthRequest = winWidth;
			_MainFixed.HeightRequest = winHeight;
			
			_MainVBox = new VBox();
			_MainVBox.Spacing = 10;
			_MainVBox.BorderWidth = 15;
			_MainVBox.WidthRequest = winWidth;
 		    _MainVBox.HeightRequest = winHeight;
			_MainFixed.Put(_MainVBox, 0, 0);
			
			DrawWidgets();
			
			WidthRequest = winWidth;
			HeightRequest = winHeight;
			
			this.VBox.Add(_MainFixed);
			this.ShowAll();
		}
		
		/// <summary>
		/// Creates the widgets, fills the tabs, packs the rows top to bottom and then styles the
		/// widgets. SetPropertyWidgets must come last, because it wraps the label texts set in
		/// ModifyWidgets in bold markup and attaches the button handlers.
		/// </summary>
		public void DrawWidgets()
		{
			InicializeWidgets();
			ModifyWidgets();
			
			Gtk.HBox hboxHeader = new HBox();
			hboxHeader.PackStart(labelHeader, true, true, 3);
			hboxHeader.PackStart(labelItem, true, true, 3);
					
			Gtk.HBox hboxResult = new HBox();
			hboxResult.PackStart(lblPriceRules, false, false, 3);
			hboxResult.PackStart(cmbPriceRules, false, false, 3);
			
			Gtk.HBox hboxFlavors = new HBox();
			hboxFlavors.PackStart(notebookFlavor1, true, true, 3);
			hboxFlavors.PackStart(notebookFlavor2, true, true, 3);
			hboxFlavors.PackStart(notebookFlavor3, true, true, 3);
			hboxFlavors.PackStart(notebookFlavor4, true, true, 3);
						
			Gtk.HBox hboxOptions = new HBox();
			hboxOptions.PackStart(imgPizza, true, true, 3);
			hboxOptions.PackStart(notebookBorder, true, true, 3);
			hboxOptions.PackStart(notebookExtra, true, true, 3);
		    hboxOptions.PackStart(notebookComment, true, true, 3);
			
			Gtk.HBox hboxButtons = new HBox();
			hboxButtons.PackStart(labelQuantity, false, false, 3);
			hboxButtons.PackStart(buttonDownQuantity, false, false, 3);
			hboxButtons.PackStart(labelQuantityValue, false, false, 3);
			hboxButtons.PackStart(buttonUpQuantity, false, false, 3);
			hboxButtons.PackStart(labelSubTotal, false, false, 3);
			hboxButtons.PackStart(labelEqual, false, false, 3);
			hboxButtons.PackStart(labelTotal, false, false, 3);
			// The free image sits between the total and the spacer only when the configuration is
			// free. In that case CalculateTotal also forces the price to zero.
			if(PizzaConfig.Free)
			{
				hboxButtons.PackStart(imgFree, false, false, 3);
			}
			// The spacer is the only child packed with expand and fill, so it takes the spare
			// width and pushes Cancel and Send to the right edge.
			hboxButtons.PackStart(labelSpace, true, true, 3);
			hboxButtons.PackStart(buttonCancel, false, false, 3);
			hboxButtons.PackStart(buttonSend, false, false, 3);
			
			_MainVBox.PackStart(hboxHeader, true, true, 0);
			// Without this row the combo cannot be changed. For selling rule 3 it then stays at
			// index 0, which makes CalculateTotal add all four flavour sums.
			if (SolroMex.ClientCountryCode == 34)
			{
				_MainVBox.PackStart(hboxResult, true, true, 3);
			}
			_MainVBox.PackStart(hboxFlavors, true, true, 3);
			_MainVBox.PackStart(hboxOptions, true, true, 3);
			_MainVBox.PackStart(hboxButtons, false, false, 3);
			
			
			SetPropertyWidgets();
		}
		
		void InicializeWidgets()
		{
			labelHeader = new Label(Language.Translate(14051));
	
			// Pixbuf is called with preserve-aspect-ratio set to false, so the image is stretched
			// to exactly the notebook size in both directions.
			pixPizza = new Gdk.Pixbuf(Constant.PathImageControls + "pizza.png", sizeNotebook, sizeNotebook, false);
			imgPizza = new Gtk.Image(pixPizza);
			imgPizza.SetAlignment(0,0);
			
			pixFree = new Gdk.Pixbuf(Constant.PathImageControls + "free.png", ViewUtils.scale(100), ViewUtils.scaleHeight(40), false);
			imgFree = new Gtk.Image(pixFree);
			imgFree.SetAlignment(0,0);
			
			labelItem = new Label();
			
			lblPriceRules = new Label(Language.Translate(20319));
			// Index 0 is a general option and index n is flavour n. CalculateTotal relies on this
			// match under selling rule 3. A NumberItems outside 1 to 4 leaves a single empty
			// entry.
			string[] priceRules = {""};
			if(PizzaConfig.NumberItems == 1)
			{
				priceRules = new string[]{Language.Translate(20317), Language.Translate(20318) + "1"}; 
			}
			else if(PizzaConfig.NumberItems == 2)
			{
				priceRules = new string[]{Language.Translate(20317), Language.Translate(20318) + "1", Language.Translate(20318) + "2"}; 
			}
			else if(PizzaConfig.NumberItems == 3)
			{
				priceRules = new string[]{Language.Translate(20317), Language.Translate(20318) + "1", Language.Translate(20318) + "2", Language.Translate(20318) + "3"}; 
			}
			else if(PizzaConfig.NumberItems == 4)
			{
				priceRules = new string[]{Language.Translate(20317), Language.Translate(20318) + "1", Language.Translate(20318) + "2", Language.Translate(20318) + "3", Language.Translate(20318) + "4"}; 
			}			
			cmbPriceRules = new ComboBox(priceRules); 
			// Active is set before the Changed handler is attached, so building the dialog does
			// not trigger a recalculation before the labels exist.
			cmbPriceRules.Active = 0;
			cmbPriceRules.Changed += OnCmbPriceRulesChanged;
			
			notebookFlavor1 = new NotebookXD();
			notebookFlavor2 = new NotebookXD();
			notebookFlavor3 = new NotebookXD();
			notebookFlavor4 = new NotebookXD();
			notebookBorder = new NotebookXD();
			notebookExtra = new NotebookXD();
			notebookComment = new NotebookXD();
			
			labelQuantity = new Label(Language.Translate(10302) + ": ");
			labelEqual = new Label(" = ");
			labelSpace = new Label("");
			buttonUpQuantity = new XDctrButtonWT();
			buttonDownQuantity = new XDctrButtonWT();
			labelQuantityValue = new Label();
			labelSubTotal = new Label();
			labelTotal = new Label();
			
			buttonSend = new XDctrButtonWT(RalnoRa.Utils.ButtonType.MtGreenSmall2);
            buttonSend.Text = "Concluir"; 
		    buttonCancel = new XDctrButtonWT(RalnoRa.Utils.ButtonType.MtGreyDarkPredefined);
		}


        /// <summary>
        /// Applies fonts, colours, alignment and sizes, then wires the four bottom buttons.
        /// Wrapping Text in bold markup only affects the text present at this moment, so later Text
        /// assignments, such as the totals in CalculateTotal, show without the bold.
        /// </summary>
        void SetPropertyWidgets()
		{
			labelHeader.ModifyFont(Pango.FontDescription.FromString("Cambria 20"));
			labelHeader.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			labelHeader.HeightRequest = ViewUtils.scaleHeight(40);
			labelHeader.Xalign = 0;
			labelHeader.Markup = "<b>" + labelHeader.Text + "</b>";

            labelItem.ModifyFont(Pango.FontDescription.FromString("Cambria 15"));
			labelItem.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			labelItem.Markup = "<b>" + labelItem.Text + "</b>";
			
			labelQuantity.ModifyFont(Pango.FontDescription.FromString("Cambria 12"));
			labelQuantity.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			labelQuantity.Xalign = 0;
			labelQuantity.Markup = "<b>" + labelQuantity.Text + "</b>";
			
			labelEqual.ModifyFont(Pango.FontDescription.FromString("Cambria 15"));
			labelEqual.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			labelEqual.Xalign = 0;
			labelEqual.Markup = "<b>" + labelEqual.Text + "</b>";
			
			labelQuantityValue.ModifyFont(Pango.FontDescription.FromString("Cambria 20"));
			labelQuantityValue.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			labelQuantityValue.Xalign = 0.5f;
			labelQuantityValue.Markup = "<b>" + labelQuantityValue.Text + "</b>";

			labelSubTotal.ModifyFont(Pango.FontDescription.FromString("Cambria 20"));
			labelSubTotal.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			labelSubTotal.Xalign = 0.5f;
			labelSubTotal.Markup = "<b>" + labelSubTotal.Text + "</b>";
			
			labelTotal.ModifyFont(Pango.FontDescription.FromString("Cambria 25"));
			labelTotal.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(255, 255, 255));
			labelTotal.Xalign = 0.5f;
			labelTotal.Markup = "<b>" + labelTotal.Text + "</b>";
			
			lblPriceRules.ModifyFont(Pango.FontDescription.FromString("Cambria 12"));
			lblPriceRules.ModifyFg(Gtk.StateType.Normal, new Gdk.Color(0, 0, 0));
			lblPriceRules.Xalign = 0;
			lblPriceRules.Markup = "<b>" + lblPriceRules.Text + "</b>";
			
			imgPizza.SetAlignment(0,0);
			labelItem.HeightRequest = ViewUtils.scaleHeight(40);
			labelItem.SetAlignment(1, 0.5f);

			notebookFlavor1.SetSizeRequest(sizeNotebook, sizeNotebook);
			notebookFlavor2.SetSizeRequest(sizeNotebook, sizeNotebook);
			notebookFlavor3.SetSizeRequest(sizeNotebook, sizeNotebook);
			notebookFlavor4.SetSizeRequest(sizeNotebook, sizeNotebook);
			notebookBorder.SetSizeRequest(sizeNotebook, sizeNotebook);
			notebookExtra.SetSizeRequest(sizeNotebook, sizeNotebook);
			notebookComment.SetSizeRequest(sizeNotebook, sizeNotebook);
			
			buttonUpQuantity.SetSizeRequest(ViewUtils.scale(40), ViewUtils.scaleHeight(40));
			buttonDownQuantity.SetSizeRequest(ViewUtils.scale(40), ViewUtils.scaleHeight(40));
			buttonCancel.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(40));
			buttonSend.SetSizeRequest(ViewUtils.scale(150), ViewUtils.scaleHeight(40));
			
			labelQuantityValue.SetSizeRequest(ViewUtils.scale(60), ViewUtils.scaleHeight(40));
			labelSubTotal.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(40));
			labelTotal.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(40));

			// These handlers are attached here, and DrawWidgets runs only once per dialog, so each
			// click reaches its handler once.
			buttonUpQuantity.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonUpQuantityClicked);
		    buttonDownQuantity.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonDownQuantityClicked);
		    buttonCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCancelClicked);
		    buttonSend.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonSendClicked);
			
			buttonUpQuantity.Text = "+";
			buttonUpQuantity.ModifyFont(Pango.FontDescription.FromString("Cambria 15"));
			buttonDownQuantity.Text = "-";
			buttonDownQuantity.ModifyFont(Pango.FontDescription.FromString("Cambria 15"));
		}
		
        /// <summary>
        /// Builds one tab per notebook, each holding a grid and a row of buttons that pass a slot
        /// code. The codes are 1 to 4 for flavours, 5 for border, 6 for extra and 7 for comments,
        /// and the OBS buttons pass 11 to 14, which OnButtonObsClicked maps back to flavour grids 1
        /// to 4. These same codes appear in ItemStruct.Type and InsertSubTitle.
        /// </summary>
        void ModifyWidgets()
		{
            VBox vboxFlavor1 = new VBox();
	        HBox hbox1Flavor1 = new HBox();
	        XDctrButtonWT buttonAdd1Flavor1 = new XDctrButtonWT();
	        buttonAdd1Flavor1.Text = Language.Translate(2015);
	        buttonAdd1Flavor1.HeightRequest = ViewUtils.scaleHeight(35);
	        // Clearing PizzaName means a manual add does not hand the picker the name used for the
	        // automatic first selection.
	        buttonAdd1Flavor1.Clicked += delegate { PizzaName = ""; OnButtonAddClicked(1); };
            hbox1Flavor1.PackStart(buttonAdd1Flavor1, true, true, 1);

            XDctrButtonWT buttonRemove1Flavor1 = new XDctrButtonWT();
	        buttonRemove1Flavor1.Text = Language.Translate(2016);
	        buttonRemove1Flavor1.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonRemove1Flavor1.Clicked += delegate { OnButtonRemoveClicked(1); };
            hbox1Flavor1.PackStart(buttonRemove1Flavor1, true, true, 1);

            XDctrButtonWT buttonObs1Flavor1 = new XDctrButtonWT();
            buttonObs1Flavor1.Text = "OBS";
    	    buttonObs1Flavor1.HeightRequest = ViewUtils.scaleHeight(35);
    	    // Code 11 stands for flavour grid 1 plus the observation offset of 10. Flavours 2 to 4
    	    // use 12 to 14.
    	    buttonObs1Flavor1.Clicked += delegate { OnButtonObsClicked(11); };
            hbox1Flavor1.PackStart(buttonObs1Flavor1, true, true, 1);

            // The grid comes from LoadData, which is why LoadData must run before MyBuild.
            vboxFlavor1.PackStart(flavor1DataGrid, true, true, 3);
		    vboxFlavor1.PackStart(hbox1Flavor1, false, false, 3);
		    notebookFlavor1.AddNewTab(Language.Translate(14029) + " 1", null, vboxFlavor1);

            VBox vboxFlavor2 = new VBox();
	        HBox hbox1Flavor2 = new HBox();
	        XDctrButtonWT buttonAdd1Flavor2 = new XDctrButtonWT();
	        buttonAdd1Flavor2.Text = Language.Translate(2015);
	        buttonAdd1Flavor2.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonAdd1Flavor2.Clicked += delegate { PizzaName = ""; OnButtonAddClicked(2); };
            hbox1Flavor2.PackStart(buttonAdd1Flavor2, true, true, 1);

	        XDctrButtonWT buttonRemove1Flavor2 = new XDctrButtonWT();
	        buttonRemove1Flavor2.Text = Language.Translate(2016);
	        buttonRemove1Flavor2.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonRemove1Flavor2.Clicked += delegate { OnButtonRemoveClicked(2); };
            hbox1Flavor2.PackStart(buttonRemove1Flavor2, true, true, 1);

            XDctrButtonWT buttonObs1Flavor2 = new XDctrButtonWT();
            buttonObs1Flavor2.Text = "OBS";
    	    buttonObs1Flavor2.HeightRequest = ViewUtils.scaleHeight(35);
    	    buttonObs1Flavor2.Clicked += delegate { OnButtonObsClicked(12); };
            hbox1Flavor2.PackStart(buttonObs1Flavor2, true, true, 1);

            vboxFlavor2.PackStart(flavor2DataGrid, true, true, 3);
            vboxFlavor2.PackStart(hbox1Flavor2, false, false, 3);
			notebookFlavor2.AddNewTab(Language.Translate(14029) + " 2", null, vboxFlavor2);
			
			VBox vboxFlavor3 = new VBox();
	        HBox hbox1Flavor3 = new HBox();
			XDctrButtonWT buttonAdd1Flavor3 = new XDctrButtonWT();
	        buttonAdd1Flavor3.Text = Language.Translate(2015);
	        buttonAdd1Flavor3.HeightRequest = ViewUtils.scaleHeight(35);
            buttonAdd1Flavor3.Clicked += delegate { PizzaName = ""; OnButtonAddClicked(3); };
            hbox1Flavor3.PackStart(buttonAdd1Flavor3, true, true, 1);

	        XDctrButtonWT buttonRemove1Flavor3 = new XDctrButtonWT();
	        buttonRemove1Flavor3.Text = Language.Translate(2016);
	        buttonRemove1Flavor3.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonRemove1Flavor3.Clicked += delegate { OnButtonRemoveClicked(3); };
            hbox1Flavor3.PackStart(buttonRemove1Flavor3, true, true, 1);

            XDctrButtonWT buttonObs1Flavor3 = new XDctrButtonWT();
            buttonObs1Flavor3.Text = "OBS";
    	    buttonObs1Flavor3.HeightRequest = ViewUtils.scaleHeight(35);
    	    buttonObs1Flavor3.Clicked += delegate { OnButtonObsClicked(13); };
            hbox1Flavor3.PackStart(buttonObs1Flavor3, true, true, 1);

            vboxFlavor3.PackStart(flavor3DataGrid, true, true, 3);
            vboxFlavor3.PackStart(hbox1Flavor3, false, false, 3);
			notebookFlavor3.AddNewTab(Language.Translate(14029) + " 3", null, vboxFlavor3);

			VBox vboxFlavor4 = new VBox();
	        HBox hbox1Flavor4 = new HBox();
			XDctrButtonWT buttonAdd1Flavor4 = new XDctrButtonWT();
	        buttonAdd1Flavor4.Text = Language.Translate(2015);
	        buttonAdd1Flavor4.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonAdd1Flavor4.Clicked += delegate { PizzaName = ""; OnButtonAddClicked(4); };
            hbox1Flavor4.PackStart(buttonAdd1Flavor4, true, true, 1);

	        XDctrButtonWT buttonRemove1Flavor4 = new XDctrButtonWT();
	        buttonRemove1Flavor4.Text = Language.Translate(2016);
	        buttonRemove1Flavor4.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonRemove1Flavor4.Clicked += delegate { OnButtonRemoveClicked(4); };
            hbox1Flavor4.PackStart(buttonRemove1Flavor4, true, true, 1);

            XDctrButtonWT buttonObs1Flavor4 = new XDctrButtonWT();
            buttonObs1Flavor4.Text = "OBS";
    	    buttonObs1Flavor4.HeightRequest = ViewUtils.scaleHeight(35);
    	    buttonObs1Flavor4.Clicked += delegate { OnButtonObsClicked(14); };
            hbox1Flavor4.PackStart(buttonObs1Flavor4, true, true, 1);

            vboxFlavor4.PackStart(flavor4DataGrid, true, true, 3);
            vboxFlavor4.PackStart(hbox1Flavor4, false, false, 3);
			notebookFlavor4.AddNewTab(Language.Translate(14029) + " 4", null, vboxFlavor4);
			
			VBox vboxBorder = new VBox();
	        HBox hboxBorder = new HBox();
			XDctrButtonWT buttonAddBorder = new XDctrButtonWT();
	        buttonAddBorder.Text = Language.Translate(2015);
	        buttonAddBorder.HeightRequest = ViewUtils.scaleHeight(35);
	        // The border and extra tabs have no OBS button, and their Add buttons leave PizzaName
	        // unchanged.
	        buttonAddBorder.Clicked += delegate { OnButtonAddClicked(5); };
            hboxBorder.PackStart(buttonAddBorder, true, true, 3);

	        XDctrButtonWT buttonRemoveBorder = new XDctrButtonWT();
	        buttonRemoveBorder.Text = Language.Translate(2016);
	        buttonRemoveBorder.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonRemoveBorder.Clicked += delegate { OnButtonRemoveClicked(5); };
            hboxBorder.PackStart(buttonRemoveBorder, true, true, 3);

            vboxBorder.PackStart(borderDataGrid, true, true, 3);
            vboxBorder.PackStart(hboxBorder, false, false, 3);
			notebookBorder.AddNewTab(Language.Translate(14030), null, vboxBorder);
			
			VBox vboxExtra = new VBox();
	        HBox hboxExtra = new HBox();
			XDctrButtonWT buttonAddExtra = new XDctrButtonWT();
	        buttonAddExtra.Text = Language.Translate(2015);
	        buttonAddExtra.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonAddExtra.Clicked += delegate { OnButtonAddClicked(6); };
            hboxExtra.PackStart(buttonAddExtra, true, true, 3);

	        XDctrButtonWT buttonRemoveExtra = new XDctrButtonWT();
	        buttonRemoveExtra.Text = Language.Translate(2016);
	        buttonRemoveExtra.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonRemoveExtra.Clicked += delegate { OnButtonRemoveClicked(6); };
            hboxExtra.PackStart(buttonRemoveExtra, true, true, 3);

            vboxExtra.PackStart(extraDataGrid, true, true, 3);
            vboxExtra.PackStart(hboxExtra, false, false, 3);
			notebookExtra.AddNewTab(Language.Translate(14031), null, vboxExtra);
			
			VBox vboxComment = new VBox();
	        HBox hboxComment = new HBox();
			XDctrButtonWT buttonAddComment = new XDctrButtonWT();
	        buttonAddComment.Text = Language.Translate(2015);
	        buttonAddComment.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonAddComment.Clicked += delegate { OnButtonAddClicked(7); };
            hboxComment.PackStart(buttonAddComment, true, true, 3);

	        XDctrButtonWT buttonRemoveComment = new XDctrButtonWT();
	        buttonRemoveComment.Text = Language.Translate(2016);
	        buttonRemoveComment.HeightRequest = ViewUtils.scaleHeight(35);
	        buttonRemoveComment.Clicked += delegate { OnButtonRemoveClicked(7); };
            hboxComment.PackStart(buttonRemoveComment, true, true, 3);

            vboxComment.PackStart(commentDataGrid, true, true, 3);
            vboxComment.PackStart(hboxComment, false, false, 3);
			notebookComment.AddNewTab(Language.Translate(14032), null, vboxComment);
			
			// The visible label shows the description followed by the key in brackets. Name holds
			// only the description, and the constructor later reads it as the pizza name.
			labelItem.Text = Item.Description + " [" + Item.KeyId.ToString() + "]";
			labelItem.Name = Item.Description;
			labelQuantityValue.Text = "1";
			labelSubTotal.Text = "0.00";
			labelTotal.Text = "0.00";
		}
		
		/// <summary>
		/// Sets PizzaConfig and, for non-pizza items, prepares the shared catalogue entry under key
		/// 9018. It then creates the seven empty lists and their grids.
		/// </summary>
		void LoadData()
		{
			ItemProvider item = new ItemProvider();
			
			if(IsPizzaType)
			{
				PizzaConfigProvider pizzaConfig = new PizzaConfigProvider();
				PizzaConfig = pizzaConfig.DbSelect(Item.KeyId, true);
			}
			else
			{
				// Non-pizza items get a default configuration: one item per flavour slot, selling
				// rule 1 (the dearest flavour), a paid border, no free counts, and a slot count
				// equal to MaxQuantityFractionated cast to an int.
				PizzaConfig = new PizzaConfigBE();
				PizzaConfig.CloseAfterFlavor = false;
				PizzaConfig.Free = false;
				PizzaConfig.Id = 0;
				PizzaConfig.IsTablet = false;
				PizzaConfig.ItemKeyId = Item.KeyId;
				PizzaConfig.ListConfigItems = new List<PizzaConfigItemBE>();
				PizzaConfig.MaximumItems = 1;
				PizzaConfig.MinimumPrice = 0.00m;
				PizzaConfig.NumberFreeIngredients = 0;
				PizzaConfig.NumberFreeItems = 0;
				// The cast to Int32 drops any fraction. For example, 2.5 becomes 2 flavour slots.
				PizzaConfig.NumberItems = (Int32)Item.MaxQuantityFractionated;
				PizzaConfig.PayBorder = true;
				PizzaConfig.SellingRules = 1;
				PizzaConfig.TabletTerminals = "";
                PizzaConfig.ChangeDescription = false;
			}
			
			if(!IsPizzaType)
			{
				// The tax with the configured service-tax id is used. If none matches, the first
				// tax in the global list takes its place.
				var mostExpensiveTax = GlobalVars.GlobalListTaxes.Find(t => t.Id == GlobalVars.GlobalServiceTaxesId);

				if (mostExpensiveTax == null)
				{
					mostExpensiveTax = GlobalVars.GlobalListTaxes[0];
				}

				// The entry under key 9018 is later left out of the flavour lists by
				// GetPizzasFlavours.
				ItemBE itemGeneric = GlobalVars.GlobalListItemBE.FirstOrDefault(i => i.KeyId == "9018");

                // Group and type are saved before Item may be swapped, so the swapped entry can
                // take on the original values and GetPizzasFlavours still filters by the original
                // group and type.
                int GroupId = Item.GroupId;
                int ItemTypeId = Item.ItemType;
				
				
				// In this branch the new entry is saved as a new record and added to the global
				// list, and Item is left as the original item.
				if(itemGeneric == null)
				{
					itemGeneric = new ItemBE();
			
					itemGeneric.KeyId = "9018";
					itemGeneric.GroupId = GlobalVars.GlobalListItemGroups[0].Id;
					itemGeneric.Description = "PIZZA";
					itemGeneric.UnitOfSale = 1;
					itemGeneric.ReplacementItem = "1";
					itemGeneric.RetailPrice1 = 0.00m;
					itemGeneric.RetailPrice2 = 0.00m;
					itemGeneric.RetailPrice3 = 0.00m;
					itemGeneric.RetailPrice4 = 0.00m;
					itemGeneric.RetailPrice5 = 0.00m;
					itemGeneric.Tax1 = mostExpensiveTax.Id;
					this.SetPrinterNumber(ref itemGeneric);
					item.Save(itemGeneric, true);
					
					GlobalVars.GlobalListItemBE.Add(itemGeneric);
				}
				else
				{
					// The existing entry has its tax reset, all five prices zeroed and the
					// snapshot printer flags applied, and is then saved as an update.
					itemGeneric.Tax1 = mostExpensiveTax.Id;
					itemGeneric.RetailPrice1 = 0.00m;
					itemGeneric.RetailPrice2 = 0.00m;
					itemGeneric.RetailPrice3 = 0.00m;
					itemGeneric.RetailPrice4 = 0.00m;
					itemGeneric.RetailPrice5 = 0.00m;
					this.SetPrinterNumber(ref itemGeneric);
					item.Save(itemGeneric, false);
					
					ItemBE itemGeneric2 = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == "9018");
					itemGeneric2.Tax1 = mostExpensiveTax.Id;
					itemGeneric2.RetailPrice1 = 0.00m;
					itemGeneric2.RetailPrice2 = 0.00m;
					itemGeneric2.RetailPrice3 = 0.00m;
					itemGeneric2.RetailPrice4 = 0.00m;
					itemGeneric2.RetailPrice5 = 0.00m;
					this.SetPrinterNumber(ref itemGeneric2);

					// Item becomes the shared entry. Since that object is the one held in
					// GlobalListItemBE, setting its GroupId and ItemType changes the global entry
					// too. Its zeroed RetailPrice1 makes GetPercentageDefinedInPriceTable return 0
					// for this item.
					Item = itemGeneric;
					Item.GroupId = GroupId;
					Item.ItemType = ItemTypeId;
				}
			}
			
			
			if(IsPizzaType)
			{
				// The validation only shows an error message. Loading goes on after it returns.
				ValidatePizzaConfig();
			}



	        flavor1List = new List<ItemStruct>();
		    flavor1DataGrid = new DataGridList<ItemStruct>(this.flavor1List, this._itemsColumns);
		    flavor1DataGrid.ReConnectData();
	        // A double click or Enter on a row opens the comment dialog for that flavour slot.
	        flavor1DataGrid.TreeView.RowActivated += delegate { this.DuploClickGrid(1); };
	        // Only flavour grid 1 also reacts to the asterisk keys, through KeyReleaseGrid.
	        flavor1DataGrid.KeyReleaseEvent += delegate(object o, KeyReleaseEventArgs args) { this.KeyReleaseGrid(1, args); };

	        flavor2List = new List<ItemStruct>();
	        flavor2DataGrid = new DataGridList<ItemStruct>(this.flavor2List, this._itemsColumns);
	        flavor2DataGrid.ReConnectData();
	        flavor2DataGrid.TreeView.RowActivated += delegate { this.DuploClickGrid(2); };

	        flavor3List = new List<ItemStruct>();
	        flavor3DataGrid = new DataGridList<ItemStruct>(this.flavor3List, this._itemsColumns);
	        flavor3DataGrid.ReConnectData();
	        flavor3DataGrid.TreeView.RowActivated += delegate { this.DuploClickGrid(3); };

	        flavor4List = new List<ItemStruct>();
	        flavor4DataGrid = new DataGridList<ItemStruct>(this.flavor4List, this._itemsColumns);
	        flavor4DataGrid.ReConnectData();
	        flavor4DataGrid.TreeView.RowActivated += delegate { this.DuploClickGrid(4); };

	        borderList = new List<ItemStruct>();
	        borderDataGrid = new DataGridList<ItemStruct>(this.borderList, this._itemsColumns);
	        borderDataGrid.ReConnectData();

	        extraList = new List<ItemStruct>();
	        extraDataGrid = new DataGridList<ItemStruct>(this.extraList, this._itemsColumns);
	        extraDataGrid.ReConnectData();

	        commentList = new List<ItemStruct>();
	        commentDataGrid = new DataGridList<ItemStruct>(this.commentList, this._commentColumns);
            commentDataGrid.ReConnectData();
		}
		
		/// <summary>
		/// Reports the first problem it finds: a missing configuration, a missing item list, or an
		/// empty item list. The last two show the same message.
		/// </summary>
		void ValidatePizzaConfig()
		{
			if(PizzaConfig == null)
			{
				MessageDG.ShowError(Language.Translate(65), Language.Translate(14027));
				return;
			}
			
			if(PizzaConfig.ListConfigItems == null)
			{
				MessageDG.ShowError(Language.Translate(65), Language.Translate(14028));
				return;
			}
			
			if(PizzaConfig.ListConfigItems.Count == 0)
			{
				MessageDG.ShowError(Language.Translate(65), Language.Translate(14028));
				return;
			}
		}
		
		/// <summary>
		/// Builds the per-unit price. Free ingredients are skipped first, then the selling rule
		/// combines the four flavour sums, and border, extra and the base item's own price are
		/// added before the minimum-price and free checks. Example under rule 2: flavour sums of 10
		/// and 14 average to 12, a border of 3 gives 15, and a minimum price of 18 raises it to 18.
		/// With Quantity 2, the labels show 18.00 and 36.00, and Total keeps 18.
		/// </summary>
		void CalculateTotal()
		{
			decimal Flavor1 = 0;
			decimal Flavor2 = 0;
			decimal Flavor3 = 0;
			decimal Flavor4 = 0;
			decimal Border = 0;
			decimal Extra = 0;
			
			// Border and extra are always summed in full. Their free rules were applied when each
			// row was added, by setting that row's price to zero.
			Border = borderDataGrid.DocumentList.Sum(l => l.PriceValue);
			Extra = extraDataGrid.DocumentList.Sum(l => l.PriceValue);
			
			if(PizzaConfig.NumberFreeIngredients > 0)
			{
				// The free rows are skipped by position, not by price. With NumberFreeIngredients
				// 1 and rows priced 5, 2, 3, only 2 + 3 = 5 is counted. A comment row in the first
				// position uses up the free place.
				for(int i = PizzaConfig.NumberFreeIngredients;i < flavor1DataGrid.DocumentList.Count; i++)
				{
					Flavor1 += flavor1DataGrid.DocumentList[i].PriceValue;
				}
				
				for(int i = PizzaConfig.NumberFreeIngredients;i < flavor2DataGrid.DocumentList.Count; i++)
				{
					Flavor2 += flavor2DataGrid.DocumentList[i].PriceValue;
				}
				
				for(int i = PizzaConfig.NumberFreeIngredients;i < flavor3DataGrid.DocumentList.Count; i++)
				{
					Flavor3 += flavor3DataGrid.DocumentList[i].PriceValue;
				}
				
				for(int i = PizzaConfig.NumberFreeIngredients;i < flavor4DataGrid.DocumentList.Count; i++)
				{
					Flavor4 += flavor4DataGrid.DocumentList[i].PriceValue;
				}
			}
			else
			{
				Flavor1 = flavor1DataGrid.DocumentList.Sum(l => l.PriceValue);
				Flavor2 = flavor2DataGrid.DocumentList.Sum(l => l.PriceValue);
				Flavor3 = flavor3DataGrid.DocumentList.Sum(l => l.PriceValue);
				Flavor4 = flavor4DataGrid.DocumentList.Sum(l => l.PriceValue);
			}

			decimal value = 0.00m;
			
			// The three rule checks are separate ifs. A SellingRules value outside 1 to 3 adds
			// nothing for flavours, leaving only border, extra and the base price.
			if(PizzaConfig.SellingRules == 1)
			{
				value += MaximumValue(Flavor1, Flavor2, Flavor3, Flavor4);
			}
			
			if(PizzaConfig.SellingRules == 2)
			{
				value += MediumValue(Flavor1, Flavor2, Flavor3, Flavor4);
			}
			
			if(PizzaConfig.SellingRules == 3)
			{
				// The combo index matches the flavour number (see InicializeWidgets), so index 2
				// charges only flavour 2's sum. Index 0 charges the sum of all four.
				if(cmbPriceRules.Active > 0)
				{
					if(cmbPriceRules.Active == 1)
					{
						value += Flavor1;
					}
					if(cmbPriceRules.Active == 2)
					{
						value += Flavor2;
					}
					if(cmbPriceRules.Active == 3)
					{
						value += Flavor3;
					}
					if(cmbPriceRules.Active == 4)
					{
						value += Flavor4;
					}
				}
				else
				{
					value += SumValue(Flavor1, Flavor2, Flavor3, Flavor4);
				}
			}
			
			value += Border + Extra;
			
			// The base item is looked up by the configuration's item key, which is the original
			// key even when Item was swapped. Its RetailPrice1 is added unless it is zero or the
			// item is of the Fractionated type.
			ItemBE item = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == PizzaConfig.ItemKeyId);
			if(item.RetailPrice1 > 0 && item.ItemType != (int)ItemType.Fractionated)
			{
				value += item.RetailPrice1;
			}
			
			// The minimum is applied after border, extras and the base price are added, so it is
			// the floor for the whole unit price.
			if(value < PizzaConfig.MinimumPrice)
			{
				value = PizzaConfig.MinimumPrice;
			}
			
			// Free overrides everything, including the minimum price.
			if(PizzaConfig.Free)
			{
				value = 0;
			}
			
			// Only the displayed total includes Quantity. Total stays per unit because the send
			// paths pass Quantity separately.
			decimal total = value * Quantity;
			
			labelSubTotal.Text = value.ToString("0.00");
			labelTotal.Text = total.ToString("0.00");
			
			Total = value;
		}
		
		decimal MaximumValue(decimal value1, decimal value2, decimal value3, decimal value4)
		{
			List<decimal> values = new List<decimal>{value1, value2, value3, value4};
			return values.Max();
		}
		
		/// <summary>
		/// Averages only the flavours that cost more than zero. For example, 10, 0, 14, 0 gives 24
		/// / 2 = 12, and all zeros divide by 1 and give 0. A flavour whose rows are all free or
		/// priced at zero therefore does not lower the average.
		/// </summary>
		decimal MediumValue(decimal value1, decimal value2, decimal value3, decimal value4)
		{
			decimal total = value1 + value2 + value3 + value4;
			decimal number = ((value1 > 0 ? 1 : 0) + (value2 > 0 ? 1 : 0) + (value3 > 0 ? 1 : 0) + (value4 > 0 ? 1 : 0));
			return total / ( number != 0 ? number : 1);
		}
		
		decimal SumValue(decimal value1, decimal value2, decimal value3, decimal value4)
		{
			List<decimal> values = new List<decimal>{value1, value2, value3, value4};
			return values.Sum();
		}
		
		/// <summary>
		/// NumberItems decides how many flavour notebooks stay enabled. For example, 2 disables
		/// flavours 3 and 4, and 4 or more disables none. The border tab is enabled only for pizza
		/// types, and AddClickedAction refuses border adds for other types as well.
		/// </summary>
		void BlockWidgets()
		{
			if(PizzaConfig.NumberItems < 2)
			{
				notebookFlavor2.Sensitive = false;
				notebookFlavor3.Sensitive = false;
				notebookFlavor4.Sensitive = false;
			}
			else if(PizzaConfig.NumberItems < 3)
			{
				notebookFlavor3.Sensitive = false;
				notebookFlavor4.Sensitive = false;
			}
			else if(PizzaConfig.NumberItems < 4)
			{
				notebookFlavor4.Sensitive = false;
			}
			
			if(IsPizzaType)
			{
				notebookBorder.Sensitive = true;
			}
			else
			{
				notebookBorder.Sensitive = false;
			}
		}
		
		/// <summary>
		/// Posts one header line carrying the full adjusted price and Quantity. Then, for each grid
		/// in slot order, it posts an optional subtitle and zero-priced child lines linked by
		/// OrderNumber. At the end it may call ENVIA and closes the dialog.
		/// </summary>
		void SendToTable()
		{
			MenuCompositionBE menuBE = new MenuCompositionBE();
			// The order number is taken before the header is built, because every following line
			// refers to it.
			OrderNumber = new SaleZoneAreaObjectProvider().EnsureUniqueSortLevelInTempTables(true);			menuBE.ItemDescription = GetItemDescription();
			menuBE.MenuId = Item.KeyId;
			menuBE.ItemOrder = OrderNumber;
			menuBE.ItemId = Item.KeyId;
			// The per-unit Total is adjusted by the price-table percentage of Item, so the posted
			// price can differ from the displayed subtotal.
			menuBE.ItemPrice = ApplyPercentageToFinalPrice(Total);
			// The header is posted with the full Quantity. The global is reset to 1 right after,
			// as it is around every InsertItem below.
			GlobalVars.GlobalQuantity = Quantity;
			InsertItem(menuBE, -1);
			GlobalVars.GlobalQuantity = 1;



			
			// Counts the flavour grids that hold any row, comment rows included, so the ordered
			// quantity can be split between them. For example, Quantity 2 over 3 filled grids
			// gives each flavour line a quantity of about 0.667.
			int numberList = (flavor1DataGrid.DocumentList.Count > 0 ? 1 : 0) +  (flavor2DataGrid.DocumentList.Count > 0 ? 1 : 0) +
								 (flavor3DataGrid.DocumentList.Count > 0 ? 1 : 0) + (flavor4DataGrid.DocumentList.Count > 0 ? 1 : 0);
			
			// A heading line is posted only when the slot holds more than one real flavour. A
			// single flavour gets a " [S1] " prefix on its own line instead.
			if(flavor1DataGrid.DocumentList.FindAll(l => l.Type == 1).Count > 1)
			{
				InsertSubTitle(1, Quantity);
			}
			
			foreach(var item in flavor1DataGrid.DocumentList)
			{
				if(item.Type == 1)
				{
					menuBE = new MenuCompositionBE();
					menuBE.MenuId = OrderNumber.ToString();
					menuBE.ItemOrder = OrderNumber;
					menuBE.ItemDescription = item.Description;
					menuBE.ItemId = item.ItemKeyId;
					menuBE.ItemPrice = 0.00m;
					
					if(flavor1DataGrid.DocumentList.FindAll(l => l.Type == 1).Count == 1)
					{
						menuBE.ItemDescription = " [S1] " + item.Description;
					}

					// Flavour 1 posts the whole Quantity when it is the only filled grid. Flavours
					// 2 to 4 always divide, which gives the same result when numberList is 1.
					if(numberList == 1)
					{
						GlobalVars.GlobalQuantity = Quantity;
					}
					else
					{
						GlobalVars.GlobalQuantity = (double)Quantity / (double)numberList;
					}
					
				    InsertItem(menuBE, 1);
					GlobalVars.GlobalQuantity = 1;
				}
				else
				{
					// Rows of another type, namely comments added by DuploClickGrid, are posted as
					// "* " lines under the key 9012 with the full Quantity. InsertItem rewrites
					// that catalogue entry's description for each such line.
					menuBE = new MenuCompositionBE();
					menuBE.MenuId = OrderNumber.ToString();
					menuBE.ItemOrder = OrderNumber;
					menuBE.ItemDescription = "* " + item.Description;
					menuBE.ItemId = "9012";
					menuBE.ItemPrice = 0.00m;
					
					GlobalVars.GlobalQuantity = Quantity;
				    InsertItem(menuBE, 7);
					GlobalVars.GlobalQuantity = 1;
				}
			}
			if(flavor2DataGrid.DocumentList.FindAll(l => l.Type == 2).Count > 1)
			{
				InsertSubTitle(2, Quantity);
			}
			
			foreach(var item in flavor2DataGrid.DocumentList)
			{
                if (item.Type == 2)
			    {
			        menuBE = new MenuCompositionBE();
					menuBE.MenuId = OrderNumber.ToString();
					menuBE.ItemOrder = OrderNumber;
					menuBE.ItemDescription = item.Description;
					menuBE.ItemId = item.ItemKeyId;
					menuBE.ItemPrice = 0.00m;
					
					if(flavor2DataGrid.DocumentList.FindAll(l => l.Type == 2).Count == 1)
					{
						menuBE.ItemDescription = " [S2] " + item.Description;
					}
					
					GlobalVars.GlobalQuantity = (double)Quantity / (double)numberList;
				    InsertItem(menuBE, 2);
					GlobalVars.GlobalQuantity = 1;
			    }
			    else
			    {
			        menuBE = new MenuCompositionBE();
					menuBE.MenuId = OrderNumber.ToString();
					menuBE.ItemOrder = OrderNumber;
					menuBE.ItemDescription = "* " + item.Description;
					menuBE.ItemId = "9012";
					menuBE.ItemPrice = 0.00m;
					
					GlobalVars.GlobalQuantity = Quantity;
				    InsertItem(menuBE, 7);
					GlobalVars.GlobalQuantity = 1;
			    }
			}
			if(flavor3DataGrid.DocumentList.FindAll(l => l.Type == 3).Count > 1)
			{
				InsertSubTitle(3, Quantity);
			}
			
			foreach(var item in flavor3DataGrid.DocumentList)
			{
                if (item.Type == 3)
			    {
			        menuBE = new MenuCompositionBE();
					menuBE.MenuId = OrderNumber.ToString();
					menuBE.ItemOrder = OrderNumber;
					menuBE.ItemDescription = item.Description;
					menuBE.ItemId = item.ItemKeyId;
					menuBE.ItemPrice = 0.00m;
					
					if(flavor3DataGrid.DocumentList.FindAll(l => l.Type == 3).Count == 1)
					{
						menuBE.ItemDescription = " [S3] " + item.Description;
					}
					
					GlobalVars.GlobalQuantity = (double)Quantity / (double)numberList;
				    InsertItem(menuBE, 3);
					GlobalVars.GlobalQuantity = 1;
			    }
			    else
			    {
			        menuBE = new MenuCompositionBE();
					menuBE.MenuId = OrderNumber.ToString();
					menuBE.ItemOrder = OrderNumber;
					menuBE.ItemDescription = "* " + item.Description;
					menuBE.ItemId = "9012";
					menuBE.ItemPrice = 0.00m;
					
					GlobalVars.GlobalQuantity = Quantity;
				    InsertItem(menuBE, 7);
					GlobalVars.GlobalQuantity = 1;
			    }
			}
			if(flavor4DataGrid.DocumentList.FindAll(l => l.Type == 4).Count > 1)
			{
				InsertSubTitle(4, Quantity);
			}
			
			foreach(var item in flavor4DataGrid.DocumentList)
			{
                if (item.Type == 4)
			    {
			        menuBE = new MenuCompositionBE();
					menuBE.MenuId = OrderNumber.ToString();
					menuBE.ItemOrder = OrderNumber;
					menuBE.ItemDescription = item.Description;
					menuBE.ItemId = item.ItemKeyId;
					menuBE.ItemPrice = 0.00m;
					
					if(flavor4DataGrid.DocumentList.FindAll(l => l.Type == 4).Count == 1)
					{
						menuBE.ItemDescription = " [S4] " + item.Description;
					}
					
					GlobalVars.GlobalQuantity = (double)Quantity / (double)numberList;
				    InsertItem(menuBE, 4);
					GlobalVars.GlobalQuantity = 1;
			    }
			    else
			    {
			        menuBE = new MenuCompositionBE();
					menuBE.MenuId = OrderNumber.ToString();
					menuBE.ItemOrder = OrderNumber;
					menuBE.ItemDescription = "* " + item.Description;
					menuBE.ItemId = "9012";
					menuBE.ItemPrice = 0.00m;
					
					GlobalVars.GlobalQuantity = Quantity;
				    InsertItem(menuBE, 7);
					GlobalVars.GlobalQuantity = 1;
			    }
			}
			// Border, extra and comment headings appear only when the slot has more than one row
			// and GlobalIsBrazil is false.
			if(borderDataGrid.DocumentList.Count > 1 && !GlobalVars.GlobalIsBrazil)
			{
				InsertSubTitle(5, Quantity);
			}
			
			foreach(var item in borderDataGrid.DocumentList)
			{
				menuBE = new MenuCompositionBE();
				menuBE.MenuId = OrderNumber.ToString();
				menuBE.ItemOrder = OrderNumber;
				// Border and extra lines keep their own item keys and carry a "+ " prefix, with
				// the full Quantity and zero price, since their price is already in the header.
				menuBE.ItemDescription = "+ " + item.Description;
				menuBE.ItemId = item.ItemKeyId;
				menuBE.ItemPrice = 0.00m;
				
				GlobalVars.GlobalQuantity = Quantity;
				InsertItem(menuBE, 5);
				GlobalVars.GlobalQuantity = 1;
			}
			
			if(extraDataGrid.DocumentList.Count > 1 && !GlobalVars.GlobalIsBrazil)
			{
				InsertSubTitle(6, Quantity);
			}
			
			foreach(var item in extraDataGrid.DocumentList)
			{
				menuBE = new MenuCompositionBE();
				menuBE.MenuId = OrderNumber.ToString();
				menuBE.ItemOrder = OrderNumber;
				menuBE.ItemDescription = "+ " + item.Description;
				menuBE.ItemId = item.ItemKeyId;
				menuBE.ItemPrice = 0.00m;
				
				GlobalVars.GlobalQuantity = Quantity;
				InsertItem(menuBE, 6);
				GlobalVars.GlobalQuantity = 1;
			}
			
			if(commentDataGrid.DocumentList.Count > 1 && !GlobalVars.GlobalIsBrazil)
			{
				InsertSubTitle(7, Quantity);
			}
			
			foreach (var item in commentDataGrid.DocumentList)
			{
			    menuBE = new MenuCompositionBE();
				menuBE.MenuId = OrderNumber.ToString();
				menuBE.ItemOrder = OrderNumber;
				// Comments are posted as "** " lines under the key 9012, so InsertItem rewrites
				// that entry's description to each comment in turn.
				menuBE.ItemDescription = "** " + item.Description;
				menuBE.ItemId = "9012";
				menuBE.ItemPrice = 0.00m;
				
				GlobalVars.GlobalQuantity = Quantity;
				InsertItem(menuBE, 7);
				GlobalVars.GlobalQuantity = 1;	            
			}

			// With the card system enabled, ENVIA is called for this table, employee and terminal
			// after all lines are posted.
			if(GlobalVars.GlobalCardSystem)
			{
                ItemsSelectionWT.GetInstance().ENVIA(_dataContext, this._tableNumber, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal, null);
			}
			
			// OnDeleteEvent destroys the dialog. This path does not set a response.
			OnDeleteEvent(this, null);
		}
		
		/// <summary>
		/// Posts one line through ITEM_N. For lines keyed 9011 or 9012, it first makes sure a
		/// catalogue entry exists whose description equals this line's text, creating the entry or
		/// updating it each time. Lines with any other key go straight to ITEM_N.
		/// </summary>
		void InsertItem(MenuCompositionBE menuBE, int type)
		{
			ItemProvider item = new ItemProvider();
			
			if(menuBE.ItemId == "9011" || menuBE.ItemId == "9012")
			{
				ItemBE itemBE = GlobalVars.GlobalListItemBE.FirstOrDefault(i => i.KeyId == menuBE.ItemId);
				
				if(itemBE == null)
				{
					item.Get(menuBE.ItemId);
				}

				int itemType = 0;
				// Key 9011 (subtitle lines) gets the Delivery2 item type, and key 9012 (comment
				// lines) gets type 0.
				if (menuBE.ItemId == "9011")
				{
					itemType = Convert.ToInt32(ItemType.Delivery2);
				}
				if (menuBE.ItemId == "9012")
				{
					itemType = 0;
				}
		
				// When the global list has no entry, one is built with zero prices, tax 1 and the
				// snapshot printer flags. It is saved as new, passed to
				// DataOperationsManager.OnCreate and added to the global list, so later calls take
				// the update branch.
				if(itemBE == null)
				{
					itemBE = new ItemBE();
			
					itemBE.KeyId = menuBE.ItemId;
					itemBE.ItemType = itemType;
					itemBE.GroupId = 0;
					itemBE.Description = menuBE.ItemDescription;
					itemBE.UnitOfSale = 1;
					itemBE.ReplacementItem = "1";
					itemBE.RetailPrice1 = 0.00m;
					itemBE.RetailPrice2 = 0.00m;
					itemBE.RetailPrice3 = 0.00m;
					itemBE.RetailPrice4 = 0.00m;
					itemBE.RetailPrice5 = 0.00m;
					itemBE.Tax1 = 1;
					itemBE.Printer1 = true;
					
					SetPrinterNumber(ref itemBE);
					
					item.Save(itemBE, true);
					
					DataOperationsManager.OnCreate(itemBE);
					
					GlobalVars.GlobalListItemBE.Add(itemBE);
				}
				else
				{
					// The existing entry is renamed to this line's description, has its prices
					// zeroed, and is saved and passed to OnUpdate. Each line therefore leaves the
					// shared entry holding the most recent text.
					itemBE.ItemType = itemType;
					itemBE.Description = menuBE.ItemDescription;
					itemBE.Tax1 = 1;
					itemBE.RetailPrice1 = 0.00m;
					itemBE.RetailPrice2 = 0.00m;
					itemBE.RetailPrice3 = 0.00m;
					itemBE.RetailPrice4 = 0.00m;
					itemBE.RetailPrice5 = 0.00m;
					SetPrinterNumber(ref itemBE);
					item.Save(itemBE, false);
					DataOperationsManager.OnUpdate(itemBE);
					
					ItemBE itemBE2 = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == menuBE.ItemId);
					itemBE2.ItemType = itemType;
					itemBE2.Description = menuBE.ItemDescription;
					itemBE2.RetailPrice1 = 0.00m;
					itemBE2.RetailPrice2 = 0.00m;
					itemBE2.RetailPrice3 = 0.00m;
					itemBE2.RetailPrice4 = 0.00m;
					itemBE2.RetailPrice5 = 0.00m;
					SetPrinterNumber(ref itemBE2);
				}
			}
													
            // The line's ItemId, together with the table, the employee and the main window,
            // selects what ITEM_N posts. menuBE carries the description, price and order link.
            ItemsSelectionWT.GetInstance().ITEM_N(_tableNumber, GlobalVars.GlobalEmployeeNumber, menuBE.ItemId, ItemsSelectionWT.GetInstance().mainWindow, "", menuBE);
		}
		
		/// <summary>
		/// Builds the delivery rows instead of posting lines. First comes a "[PZ]" header with
		/// Total and the whole Quantity, then "[PP]" rows for flavours, borders and extras and
		/// "[PC]" rows for comments. Every row takes the next Product.OrderNumber. For example, a
		/// counter at 5 with one flavour and one border numbers the rows 5, 6 and 7, and leaves the
		/// caller's Product at 8.
		/// </summary>
		void ReturnToDelivery()
		{
			
			DeliveryItemBE productBE = new DeliveryItemBE();
			productBE.Description = GetItemDescription();
			productBE.ItemKeyId = Item.KeyId;
			// This price is Total as shown in the dialog. The table path, by contrast, applies the
			// price-table percentage.
			productBE.Price = Total.ToString("0.00");
			// The header quantity is formatted as a whole number, while child rows use two
			// decimals.
			productBE.Quantity = Quantity.ToString("0");
			productBE.Type = "[PZ]";
			productBE.OrderNumber = Product.OrderNumber;
			productBE.GroupNumber = Product.GroupNumber;
			productBE.Status = Product.Status;
			productBE.StatusDh = Product.StatusDh;
			PizzaProducts.Add(productBE);
			Product.OrderNumber += 1; 
			
			int numberList = (flavor1DataGrid.DocumentList.Count > 0 ? 1 : 0) + (flavor2DataGrid.DocumentList.Count > 0 ? 1 : 0) +
							(flavor3DataGrid.DocumentList.Count > 0 ? 1 : 0) + (flavor4DataGrid.DocumentList.Count > 0 ? 1 : 0);
			
			// Unlike the table path, this path adds no subtitle rows, and every real flavour gets
			// the slot prefix whatever the count.
			if(flavor1DataGrid.DocumentList.FindAll(l => l.Type == 1).Count > 0)
			{
				foreach(var item in flavor1DataGrid.DocumentList)
				{
					if(item.Type == 1)
					{
						productBE = new DeliveryItemBE();
						productBE.ItemKeyId = item.ItemKeyId;
						productBE.Description = "  [S1] " + item.Description;
						productBE.Price = "";
						productBE.Type = "[PP]";
						productBE.OrderNumber = Product.OrderNumber;
						productBE.GroupNumber = Product.GroupNumber;
						productBE.Status = Product.Status;
						productBE.StatusDh = Product.StatusDh;
						if(numberList == 1)
						{
							productBE.Quantity = Quantity.ToString("0.00");
						}
						else
						{
							productBE.Quantity = ((double)Quantity / (double)numberList).ToString("0.00");
						}
						PizzaProducts.Add(productBE);
						Product.OrderNumber += 1;
					}
					else
					{
						productBE = new DeliveryItemBE();
						// Comment rows have an empty item key, which together with the "[PC]" type
						// sets them apart from priced rows.
						productBE.ItemKeyId = "";
						productBE.Description = "  * " + item.Description;
						productBE.Price = "";
						productBE.Type = "[PC]";
						productBE.OrderNumber = Product.OrderNumber;
						productBE.GroupNumber = Product.GroupNumber;
						productBE.Status = Product.Status;
						productBE.Quantity = Quantity.ToString("0.00");
						productBE.StatusDh = Product.StatusDh;
						PizzaProducts.Add(productBE);
						Product.OrderNumber += 1;
					}
				}
			}
			if(flavor2DataGrid.DocumentList.FindAll(l => l.Type == 2).Count > 0)
			{
				foreach(var item in flavor2DataGrid.DocumentList)
				{
					if(item.Type == 2)
					{
						productBE = new DeliveryItemBE();
						productBE.ItemKeyId = item.ItemKeyId;
						productBE.Description = "  [S2] " + item.Description;
						productBE.Price = "";
						productBE.Type = "[PP]";
						productBE.OrderNumber = Product.OrderNumber;
						productBE.GroupNumber = Product.GroupNumber;
						productBE.Status = Product.Status;
						productBE.Quantity = ((double)Quantity / (double)numberList).ToString("0.00");
						productBE.StatusDh = Product.StatusDh;
						PizzaProducts.Add(productBE);
						Product.OrderNumber += 1;
					}
					else
					{
						productBE = new DeliveryItemBE();
						productBE.ItemKeyId = "";
						productBE.Description = "  * " + item.Description;
						productBE.Price = "";
						productBE.Type = "[PC]";
						productBE.OrderNumber = Product.OrderNumber;
						productBE.GroupNumber = Product.GroupNumber;
						productBE.Status = Product.Status;
						productBE.Quantity = Quantity.ToString("0.00");
						productBE.StatusDh = Product.StatusDh;
						PizzaProducts.Add(productBE);
						Product.OrderNumber += 1;
					}
				}
			}
			if(flavor3DataGrid.DocumentList.FindAll(l => l.Type == 3).Count > 0)
			{
				foreach(var item in flavor3DataGrid.DocumentList)
				{
					if(item.Type == 3)
					{
						productBE = new DeliveryItemBE();
						productBE.ItemKeyId = item.ItemKeyId;
						productBE.Description = "  [S3] " + item.Description;
						productBE.Price = "";
						productBE.Type = "[PP]";
						productBE.OrderNumber = Product.OrderNumber;
						productBE.GroupNumber = Product.GroupNumber;
						productBE.Status = Product.Status;
						productBE.Quantity = ((double)Quantity / (double)numberList).ToString("0.00");
						productBE.StatusDh = Product.StatusDh;
						PizzaProducts.Add(productBE);
						Product.OrderNumber += 1;
					}
					else
					{
						productBE = new DeliveryItemBE();
						productBE.ItemKeyId = "";
						productBE.Description = "  * " + item.Description;
						productBE.Price = "";
						productBE.Type = "[PC]";
						productBE.OrderNumber = Product.OrderNumber;
						productBE.GroupNumber = Product.GroupNumber;
						productBE.Status = Product.Status;
						productBE.Quantity = Quantity.ToString("0.00");
						productBE.StatusDh = Product.StatusDh;
						PizzaProducts.Add(productBE);
						Product.OrderNumber += 1;
					}
				}
			}
			if(flavor4DataGrid.DocumentList.FindAll(l => l.Type == 4).Count > 0)
			{
				foreach(var item in flavor4DataGrid.DocumentList)
				{
					if(item.Type == 4)
					{
						productBE = new DeliveryItemBE();
						productBE.ItemKeyId = item.ItemKeyId;
						productBE.Description = "  [S4] " + item.Description;
						productBE.Price = "";
						productBE.Type = "[PP]";
						productBE.OrderNumber = Product.OrderNumber;
						productBE.GroupNumber = Product.GroupNumber;
						productBE.Status = Product.Status;
						productBE.Quantity = ((double)Quantity / (double)numberList).ToString("0.00");
						productBE.StatusDh = Product.StatusDh;
						PizzaProducts.Add(productBE);
						Product.OrderNumber += 1;
					}
					else
					{
						productBE = new DeliveryItemBE();
						productBE.ItemKeyId = "";
						productBE.Description = "  * " + item.Description;
						productBE.Price = "";
						productBE.Type = "[PC]";
						productBE.OrderNumber = Product.OrderNumber;
						productBE.GroupNumber = Product.GroupNumber;
						productBE.Status = Product.Status;
						productBE.Quantity = Quantity.ToString("0.00");
						productBE.StatusDh = Product.StatusDh;
						PizzaProducts.Add(productBE);
						Product.OrderNumber += 1;
					}
				}
			}
			if(borderDataGrid.DocumentList.Count > 0)
			{
				foreach(var item in borderDataGrid.DocumentList)
				{
					productBE = new DeliveryItemBE();
					productBE.ItemKeyId = item.ItemKeyId;
					productBE.Description = "  + " + item.Description;
					productBE.Price = "";
					productBE.Type = "[PP]";
					productBE.OrderNumber = Product.OrderNumber;
					productBE.GroupNumber = Product.GroupNumber;
					productBE.Status = Product.Status;
					productBE.Quantity = Quantity.ToString("0.00");
					productBE.StatusDh = Product.StatusDh;
					PizzaProducts.Add(productBE);
					Product.OrderNumber += 1;
				}
			}
			if(extraDataGrid.DocumentList.Count > 0)
			{
				foreach(var item in extraDataGrid.DocumentList)
				{
					productBE = new DeliveryItemBE();
					productBE.ItemKeyId = item.ItemKeyId;
					productBE.Description = "  + " + item.Description;
					productBE.Price = "";
					productBE.Type = "[PP]";
					productBE.OrderNumber = Product.OrderNumber;
					productBE.GroupNumber = Product.GroupNumber;
					productBE.Status = Product.Status;
					productBE.Quantity = Quantity.ToString("0.00");
					productBE.StatusDh = Product.StatusDh;
					PizzaProducts.Add(productBE);
					Product.OrderNumber += 1;
				}
			}
			if(commentDataGrid.DocumentList.Count > 0)
			{
				foreach(var item in commentDataGrid.DocumentList)
				{
					productBE = new DeliveryItemBE();
					productBE.ItemKeyId = "";
					productBE.Description = "  ** " + item.Description;
					productBE.Price = "";
					productBE.Type = "[PC]";
					productBE.OrderNumber = Product.OrderNumber;
					productBE.GroupNumber = Product.GroupNumber;
					productBE.Status = Product.Status;
					productBE.Quantity = Quantity.ToString("0.00");
					productBE.StatusDh = Product.StatusDh;
					PizzaProducts.Add(productBE);
					Product.OrderNumber += 1;
				}
			}

			// The caller sees Accept and can then read PizzaProducts. Destroy follows immediately,
			// so the caller must take what it needs from this object rather than from its widgets.
			base.Respond(ResponseType.Accept);
			
			this.Destroy();
		}
		
		/// <summary>
		/// Maps a slot code to its heading: flavour n for 1 to 4, then the border, extra and
		/// comment headings for 5 to 7. Any other code leaves the text empty. The heading is posted
		/// as a zero-priced line under the key 9011, linked by OrderNumber and carrying the given
		/// quantity.
		/// </summary>
		void InsertSubTitle(int type, int quantity)
		{
			string description = "";
			
			if(type == 1)
			{
				description = Language.Translate(14029) + " 1";
			}
			else if(type == 2)
			{
				description = Language.Translate(14029) + " 2";
			}
			else if(type == 3)
			{
				description = Language.Translate(14029) + " 3";
			}
			else if(type == 4)
			{
				description = Language.Translate(14029) + " 4";
			}
			else if(type == 5)
			{
				description = Language.Translate(14030);
			}
			else if(type == 6)
			{
				description = Language.Translate(14031);
			}
			
			else if(type == 7)
			{
				description = Language.Translate(14032);
			}
			
			MenuCompositionBE menuBE = new MenuCompositionBE();
			menuBE.MenuId = OrderNumber.ToString();
			menuBE.ItemOrder = OrderNumber;
			menuBE.ItemDescription = description;
			menuBE.ItemId = "9011";
			menuBE.ItemPrice = 0.00m;
			GlobalVars.GlobalQuantity = quantity;
			
			InsertItem(menuBE, type);
			
			GlobalVars.GlobalQuantity = 1;
		}
		
		/// <summary>
		/// Returns false at the first enabled flavour notebook whose grid is empty and shows that
		/// slot number. Flavour 1 is always checked, while slots 2 to 4 are checked only for pizza
		/// types.
		/// </summary>
		bool ValidateSendToTable()
		{
			if(notebookFlavor1.Sensitive && flavor1DataGrid.DocumentList.Count == 0)
			{
				MessageDG.ShowExclamation(parentWindow, Language.Translate(14033), Language.Translate(14034) + " 1");
				return false;
			}
			else if(notebookFlavor2.Sensitive && flavor2DataGrid.DocumentList.Count == 0 && IsPizzaType)
			{
				MessageDG.ShowExclamation(parentWindow, Language.Translate(14033), Language.Translate(14034) + " 2");
				return false;
			}
			else if(notebookFlavor3.Sensitive && flavor3DataGrid.DocumentList.Count == 0 && IsPizzaType)
			{
				MessageDG.ShowExclamation(parentWindow, Language.Translate(14033), Language.Translate(14034) + " 3");
				return false;
			}
			else if(notebookFlavor4.Sensitive && flavor4DataGrid.DocumentList.Count == 0 && IsPizzaType)
			{
				MessageDG.ShowExclamation(parentWindow, Language.Translate(14033), Language.Translate(14034) + " 4");
				return false;
			}

			return true;
		}

        #region events
		/// <summary>
		/// There is no upper limit. Each step updates the label and recalculates so the total
		/// follows the quantity.
		/// </summary>
		void OnButtonUpQuantityClicked(XDctrButtonWT button)
		{
			Quantity++;
			labelQuantityValue.Text = Quantity.ToString();
			CalculateTotal();
		}
		
		/// <summary>
		/// At 1 the click does nothing, which keeps Quantity at 1 or above.
		/// </summary>
		void OnButtonDownQuantityClicked(XDctrButtonWT button)
		{
			if(Quantity > 1)
			{
				Quantity--;
				labelQuantityValue.Text = Quantity.ToString();
				CalculateTotal();
			}
		}
		
		/// <summary>
		/// On the delivery path, Cancel is reported before the dialog is destroyed so the caller
		/// can tell it apart from Accept. The table path simply closes the dialog.
		/// </summary>
		void OnButtonCancelClicked(XDctrButtonWT button)
		{
			if(IsFromDelivery)
			{
				Respond(ResponseType.Cancel);
		
				this.Destroy();
			}
			else
			{
				this.Destroy();
			}
		}
		
		void OnButtonSendClicked(XDctrButtonWT button)
		{
			if(IsFromDelivery)
			{
				this.ReturnToDelivery();
			}
			else
			{
				this.SendToTable();
			}
		}

		/// <summary>
		/// For slot 1 under selling rules 1 or 2, one click opens a picker for every enabled slot
		/// in turn. For example, NumberItems 2 opens the slot 1 picker and then the slot 2 picker.
		/// Under rule 3 only slot 1 opens, with multi-select. Other slot codes go straight to
		/// AddClickedAction.
		/// </summary>
		void OnButtonAddClicked(int number)
		{
			if(number == 1)
			{
				if(PizzaConfig.SellingRules < 3)
				{
					for(int i = 1; i <= PizzaConfig.NumberItems; i++)
					{
                        string itemFilter = "";
                        if(i == 1 && !IsPizzaType)
                        {
                            // For non-pizza items the first slot is limited to the original item's
                            // key. ItemBase is used because Item may by now be the shared entry.
                            itemFilter = ItemBase.KeyId;
                        }
						AddClickedAction(i, itemFilter);
					}
				}
				else
				{
					AddClickedAction(number);
				}

				// With CloseAfterFlavor set, choosing the flavours through slot 1 sends the order
				// to the table at once. The delivery path is excluded, so it still needs the Send
				// button.
				if(PizzaConfig.CloseAfterFlavor && !IsFromDelivery)
				{
					SendToTable();
				}
			}
			else
			{
				AddClickedAction(number);
			}
		}
		
		/// <summary>
		/// Opens a picker for one slot and turns the chosen configuration items into grid rows. The
		/// candidates come from the pizza configuration by Type (1 flavour, 2 border, 3 extra, 4
		/// observation) or, for other item types, from the catalogue and complements. Flavour slots
		/// stop early at the MaximumItems limit, and any slot stops early when its candidate list
		/// is empty or the picker returns nothing.
		/// </summary>
		void AddClickedAction(int number, string filter = "")
		{
			if(!VerifyLimitAddItem(number))
			{
				return;
			}
			
			PizzaConfigItemBE pizzaConfigItem = new PizzaConfigItemBE();
			List<PizzaConfigItemBE> items = new List<PizzaConfigItemBE>();
			
			if(number == 1 || number == 2 || number == 3 || number == 4)
			{
				List<PizzaConfigItemBE> listFlavors = null;
				
				if(IsPizzaType)
				{
					listFlavors = PizzaConfig.ListConfigItems.FindAll(l => l.Type == 1);
				}
				else
				{
					listFlavors = GetPizzasFlavours(Item, filter);
				}
				
				if(listFlavors.Count == 0)
				{
					return;
				}
				
				// Only the flavour picker receives the pizza name and the configuration.
				PizzaSelectItemUI psiu = new PizzaSelectItemUI(this, listFlavors, Function.IsTablet(PizzaConfig, IniFile.Terminal), number, PizzaName, PizzaConfig);
				// Under selling rule 3 the picker returns a list of items. Otherwise it returns a
				// single item, and a null result means nothing was chosen.
				if(number <= 4 && PizzaConfig.SellingRules == 3)
				{
					items = psiu.SelectListItems();
				}
				else
				{
					pizzaConfigItem = psiu.SelectItem();
				}
				
				// The dialog is shown again after the picker returns, before the result is
				// checked.
				this.ShowAll();
				
				if(number <= 4 && PizzaConfig.SellingRules != 3)
				{
					if(pizzaConfigItem == null)
					{
						return;
					}
					else
					{
						items.Add(pizzaConfigItem);
					}
				}
			}
			else if(number == 5)
			{
				// Border rows are refused for non-pizza items, in line with the disabled border
				// tab.
				if(!IsPizzaType)
				{
					return;
				}
				var listBorders = PizzaConfig.ListConfigItems.FindAll(l => l.Type == 2);
				
				if(listBorders.Count == 0)
				{
					return;
				}
				
				PizzaSelectItemUI psiu = new PizzaSelectItemUI(this, listBorders, Function.IsTablet(PizzaConfig, IniFile.Terminal), number);
				pizzaConfigItem = psiu.SelectItem();
				
				this.ShowAll();
				
				if(pizzaConfigItem == null)
				{
					return;
				}
				else
				{
					items.Add(pizzaConfigItem);
				}
			}
			else if(number == 6)
			{
				List<PizzaConfigItemBE> listComplements = null;
			
				if(IsPizzaType)
				{
					listComplements = PizzaConfig.ListConfigItems.FindAll(l => l.Type == 3);
				}
				else
				{
					listComplements = GetPizzasExtras(Item);
				}
				
				if(listComplements.Count == 0)
				{
					return;
				}
				
				PizzaSelectItemUI psiu = new PizzaSelectItemUI(this, listComplements, Function.IsTablet(PizzaConfig, IniFile.Terminal), number);
				pizzaConfigItem = psiu.SelectItem();
				
				this.ShowAll();
				
				if(pizzaConfigItem == null)
				{
					return;
				}
				else
				{
					items.Add(pizzaConfigItem);
				}
			}
			else
			{
				List<PizzaConfigItemBE> listObservations = null;
			
				if(IsPizzaType)
				{
					listObservations = PizzaConfig.ListConfigItems.FindAll(l => l.Type == 4);
				}
				else
				{
					listObservations = GetPizzasObservations(Item);
				}
				
				if(listObservations.Count == 0)
				{
					return;
				}
				
				PizzaSelectItemUI psiu = new PizzaSelectItemUI(this, listObservations, Function.IsTablet(PizzaConfig, IniFile.Terminal), number);
				pizzaConfigItem = psiu.SelectItem();
				
				this.ShowAll();
				
				if(pizzaConfigItem == null)
				{
					return;
				}
				else
				{
					items.Add(pizzaConfigItem);
				}
			}
			
			foreach(var item in items)
			{
				// An item counts as chosen only when it has a key or a non-zero id. Anything else
				// is skipped silently.
				if(!string.IsNullOrEmpty(item.ItemKeyId) || item.Id != 0)
				{
					ItemStruct l;
					// Slots 1 to 6 take the text from ItemDescription. Slot 7 takes it from
					// Description, which is the field GetPizzasObservations fills.
					if(number == 1 || number == 2 || number == 3 || number == 4 || number == 5 || number == 6)
					{
						l = new ItemStruct();
						l.Id = item.Id;
						l.ItemKeyId = item.ItemKeyId;
						l.Description = item.ItemDescription;
						l.Price = item.Price.ToString("0.00");
						l.Type = number;
						l.PriceValue = item.Price;
						
						// When PayBorder is off, every border row is added at zero, so the border
						// never affects the price.
						if(!PizzaConfig.PayBorder && number == 5)
						{
							l.Price = "0.00";
							l.PriceValue = 0.00m;
						}
						// The count is taken before this row is added. With NumberFreeItems 2, the
						// first two extras go in at zero and the third is charged.
						if(PizzaConfig.NumberFreeItems > extraDataGrid.DocumentList.Count && number == 6)
						{
							l.Price = "0.00";
							l.PriceValue = 0.00m;
						}
					}
					else
					{
						l = new ItemStruct();
						l.Id = item.Id;
						l.ItemKeyId = item.ItemKeyId;
						l.Description = item.Description;
						l.Price = item.Price.ToString("0.00");
						l.Type = number;
						l.PriceValue = item.Price;
					}
					
					if(number == 1)
					{
						flavor1DataGrid.AddDocument(l);
						flavor1DataGrid.ReConnectData();
					}
					else if(number == 2)
					{
						flavor2DataGrid.AddDocument(l);
						flavor2DataGrid.ReConnectData();
					}
					else if(number == 3)
					{
						flavor3DataGrid.AddDocument(l);
						flavor3DataGrid.ReConnectData();
					}
					else if(number == 4)
					{
						flavor4DataGrid.AddDocument(l);
						flavor4DataGrid.ReConnectData();
					}
					else if(number == 5)
					{
						borderDataGrid.AddDocument(l);
						borderDataGrid.ReConnectData();
					}
					else if(number == 6)
					{
						extraDataGrid.AddDocument(l);
						extraDataGrid.ReConnectData();
					}
					else if(number == 7)
					{
						commentDataGrid.AddDocument(l);
						commentDataGrid.ReConnectData();
					}
					
					// The total is recalculated after each row, so the labels stay current under
					// multi-select as well.
					CalculateTotal();
				}
			}
		}
		
		/// <summary>
		/// Removes the selected row of the chosen grid and recalculates, except for comments, which
		/// carry no price. Nothing happens when the grid is empty.
		/// </summary>
		void OnButtonRemoveClicked(int number)
		{
			if(number == 1)
			{
				if(flavor1DataGrid.DocumentList.Count > 0)
				{
					flavor1DataGrid.RemoveDocument(flavor1DataGrid.GetSelectedDocument());
					flavor1DataGrid.ReConnectData();
					CalculateTotal();
				}
			}
			else if(number == 2)
			{
				if(flavor2DataGrid.DocumentList.Count > 0)
				{
					flavor2DataGrid.RemoveDocument(flavor2DataGrid.GetSelectedDocument());
					flavor2DataGrid.ReConnectData();
					CalculateTotal();
				}
			}
			else if(number == 3)
			{
				if(flavor3DataGrid.DocumentList.Count > 0)
				{
					flavor3DataGrid.RemoveDocument(flavor3DataGrid.GetSelectedDocument());
					flavor3DataGrid.ReConnectData();
					CalculateTotal();
				}
			}
			else if(number == 4)
			{
				if(flavor4DataGrid.DocumentList.Count > 0)
				{
					flavor4DataGrid.RemoveDocument(flavor4DataGrid.GetSelectedDocument());
					flavor4DataGrid.ReConnectData();
					CalculateTotal();
				}
			}
			else if(number == 5)
			{
				if(borderDataGrid.DocumentList.Count > 0)
				{
					borderDataGrid.RemoveDocument(borderDataGrid.GetSelectedDocument());
					borderDataGrid.ReConnectData();
					CalculateTotal();
				}
			}
			else if(number == 6)
			{
				if(extraDataGrid.DocumentList.Count > 0)
				{
					extraDataGrid.RemoveDocument(extraDataGrid.GetSelectedDocument());
					extraDataGrid.ReConnectData();
					CalculateTotal();
				}
			}
			else if(number == 7)
			{
				if(commentDataGrid.DocumentList.Count > 0)
				{
					commentDataGrid.RemoveDocument(commentDataGrid.GetSelectedDocument());
					commentDataGrid.ReConnectData();
				}
			}
		}
                
		/// <summary>
		/// Offers the items of the configured observation group, priced from the chosen price
		/// column, for flavour grid 1 to 4 (codes 11 to 14). A group id of 0 shows a message and
		/// stops. The chosen row gets the flavour's own Type, so it is priced like a flavour, it
		/// counts towards the free-ingredient positions, and it is posted as a flavour line. This
		/// path does not go through the MaximumItems check.
		/// </summary>
		void OnButtonObsClicked(int number)
		{
			PizzaConfigItemBE pizzaConfigItem = new PizzaConfigItemBE();
			List<PizzaConfigItemBE> items = new List<PizzaConfigItemBE>();
			int groupId = PizzaConfig.GroupIdForObservations;
			
			if(groupId == 0)
			{
				MessageDG.ShowExclamation(this, Language.Translate(4109), Language.Translate(44126));
				return;
			}
			
            foreach(var item in GlobalVars.GlobalListItemBE.FindAll(l => l.GroupId == groupId))
            {
            	pizzaConfigItem = new PizzaConfigItemBE();
            	pizzaConfigItem.Id = 0;
            	pizzaConfigItem.PizzaConfigId = PizzaConfig.Id;
            	pizzaConfigItem.ItemKeyId = item.KeyId;
            	pizzaConfigItem.ItemDescription = item.Description;
            	pizzaConfigItem.Price = GetRetailPriceObs(PizzaConfig, item);
            	items.Add(pizzaConfigItem);
            }
			
			// The observation picker also receives the current pizza name, which is empty after a
			// manual flavour add.
			PizzaSelectItemUI psiu = new PizzaSelectItemUI(this, items, Function.IsTablet(PizzaConfig, IniFile.Terminal), number, PizzaName);
			pizzaConfigItem = new PizzaConfigItemBE();
			pizzaConfigItem = psiu.SelectItem();
			this.ShowAll();
			
			if(pizzaConfigItem == null)
			{
				return;
			}
			
			if(!string.IsNullOrEmpty(pizzaConfigItem.ItemKeyId) || pizzaConfigItem.Id != 0)
			{
				ItemStruct l = new ItemStruct();
				l.Id = pizzaConfigItem.Id;
				l.ItemKeyId = pizzaConfigItem.ItemKeyId;
				l.Description = pizzaConfigItem.ItemDescription;
				l.Price = pizzaConfigItem.Price.ToString("0.00");
				l.PriceValue = pizzaConfigItem.Price;

				if(number == 11)
				{
				    l.Type = 1;
					flavor1DataGrid.AddDocument(l);
					flavor1DataGrid.ReConnectData();
				}
				if(number == 12)
				{
				    l.Type = 2;
					flavor2DataGrid.AddDocument(l);
					flavor2DataGrid.ReConnectData();
				}
				if(number == 13)
				{
				    l.Type = 3;
					flavor3DataGrid.AddDocument(l);
					flavor3DataGrid.ReConnectData();
				}
				if(number == 14)
				{
				    l.Type = 4;
					flavor4DataGrid.AddDocument(l);
					flavor4DataGrid.ReConnectData();
				}

				CalculateTotal();
			}
		}
		#endregion
		
		/// <summary>
		/// PvpForObservations chooses which of the five retail prices applies, from 1 to 4. Any
		/// other value, including 0, uses RetailPrice5.
		/// </summary>
		decimal GetRetailPriceObs(PizzaConfigBE pizzaConfig, ItemBE item)
		{
			int tableType = pizzaConfig.PvpForObservations;
			
			if(tableType == 1)
			{
				return item.RetailPrice1;
			}
			else if(tableType == 2)
			{
				return item.RetailPrice2;
			}
			else if(tableType == 3)
			{
				return item.RetailPrice3;
			}
			else if(tableType == 4)
			{
				return item.RetailPrice4;
			}
			else
			{
				return item.RetailPrice5;
			}
		}
		
		/// <summary>
		/// A flavour slot is full once its grid holds MaximumItems rows, and comment rows count
		/// towards that. For example, MaximumItems 2 with two rows refuses a third. Codes 5 to 7
		/// have no limit.
		/// </summary>
		bool VerifyLimitAddItem(int number)
		{
			if(number == 1)
			{
				if(flavor1DataGrid.DocumentList.Count >= PizzaConfig.MaximumItems)
				{
					return false;
				}
			}
			else if(number == 2)
			{
				if(flavor2DataGrid.DocumentList.Count >= PizzaConfig.MaximumItems)
				{
					return false;
				}
			}
			else if(number == 3)
			{
				if(flavor3DataGrid.DocumentList.Count >= PizzaConfig.MaximumItems)
				{
					return false;
				}
			}
			else if(number == 4)
			{
				if(flavor4DataGrid.DocumentList.Count >= PizzaConfig.MaximumItems)
				{
					return false;
				}
			}
			
			return true;
		}

		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			this.Destroy();
		}
		
		/// <summary>
		/// Records the twenty printer flags of the item the dialog opened with. The later
		/// SetPrinterNumber calls depend on this snapshot, so it has to run before LoadData changes
		/// Item.
		/// </summary>
		void GetPrinterNumber()
		{
			PrinterKitchen = new Dictionary<int, bool>();
			PrinterKitchen[1] = false;
			PrinterKitchen[2] = false;
			PrinterKitchen[3] = false;
			PrinterKitchen[4] = false;
			PrinterKitchen[5] = false;
			PrinterKitchen[6] = false;
			PrinterKitchen[7] = false;
			PrinterKitchen[8] = false;
			PrinterKitchen[9] = false;
			PrinterKitchen[10] = false;
			PrinterKitchen[11] = false;
			PrinterKitchen[12] = false;
			PrinterKitchen[13] = false;
			PrinterKitchen[14] = false;
			PrinterKitchen[15] = false;
			PrinterKitchen[16] = false;
			PrinterKitchen[17] = false;
			PrinterKitchen[18] = false;
			PrinterKitchen[19] = false;
			PrinterKitchen[20] = false;
			
			if(Item.Printer1)
			{
				PrinterKitchen[1] = true;
			}
			if(Item.Printer2)
			{
				PrinterKitchen[2] = true;
			}
			if(Item.Printer3)
			{
				PrinterKitchen[3] = true;
			}			
			if(Item.Printer4)
			{
				PrinterKitchen[4] = true;
			}
			if(Item.Printer5)
			{
				PrinterKitchen[5] = true;
			}
			if(Item.Printer6)
			{
				PrinterKitchen[6] = true;
			}
			if(Item.Printer7)
			{
				PrinterKitchen[7] = true;
			}
			if(Item.Printer8)
			{
				PrinterKitchen[8] = true;
			}
			if(Item.Printer9)
			{
				PrinterKitchen[9] = true;
			}
			if(Item.Printer10)
			{
				PrinterKitchen[10] = true;
			}
			if(Item.Printer11)
			{
				PrinterKitchen[11] = true;
			}
			if(Item.Printer12)
			{
				PrinterKitchen[12] = true;
			}
			if(Item.Printer13)
			{
				PrinterKitchen[13] = true;
			}
			if(Item.Printer14)
			{
				PrinterKitchen[14] = true;
			}
			if(Item.Printer15)
			{
				PrinterKitchen[15] = true;
			}
			if(Item.Printer16)
			{
				PrinterKitchen[16] = true;
			}
			if(Item.Printer17)
			{
				PrinterKitchen[17] = true;
			}
			if(Item.Printer18)
			{
				PrinterKitchen[18] = true;
			}
			if(Item.Printer19)
			{
				PrinterKitchen[19] = true;
			}
			if(Item.Printer20)
			{
				PrinterKitchen[20] = true;
			}
		}

		/// <summary>
		/// Copies the snapshot onto the given catalogue item, so generated or updated entries go to
		/// the same kitchen printers as the original item. Keys 1 to 20 must already exist, which
		/// GetPrinterNumber ensures.
		/// </summary>
		void SetPrinterNumber(ref ItemBE item)
		{
			item.Printer1 = PrinterKitchen[1];
			item.Printer2 = PrinterKitchen[2];
			item.Printer3 = PrinterKitchen[3];
			item.Printer4 = PrinterKitchen[4];
			item.Printer5 = PrinterKitchen[5];
			item.Printer6 = PrinterKitchen[6];
			item.Printer7 = PrinterKitchen[7];
			item.Printer8 = PrinterKitchen[8];
			item.Printer9 = PrinterKitchen[9];
			item.Printer10 = PrinterKitchen[10];
			item.Printer11 = PrinterKitchen[11];
			item.Printer12 = PrinterKitchen[12];
			item.Printer13 = PrinterKitchen[13];
			item.Printer14 = PrinterKitchen[14];
			item.Printer15 = PrinterKitchen[15];
			item.Printer16 = PrinterKitchen[16];
			item.Printer17 = PrinterKitchen[17];
			item.Printer18 = PrinterKitchen[18];
			item.Printer19 = PrinterKitchen[19];
			item.Printer20 = PrinterKitchen[20];
		}

		/// <summary>
		/// Asks for free text about the selected flavour row. Non-empty text becomes a Type 7 row
		/// with "---" as its price and no value. It keeps the selected row's id and key but is
		/// appended at the end of that grid, not after the row it refers to.
		/// </summary>
		void DuploClickGrid(int number)
		{
			string comment = "";
			if(number == 1)
			{
				PizzaCommentUI psiu = new PizzaCommentUI(this, flavor1DataGrid.GetSelectedDocument().Description);
				comment = psiu.SelectItem();
			}
			if(number == 2)
			{
				PizzaCommentUI psiu = new PizzaCommentUI(this, flavor2DataGrid.GetSelectedDocument().Description);
				comment = psiu.SelectItem();
			}
			if(number == 3)
			{
				PizzaCommentUI psiu = new PizzaCommentUI(this, flavor3DataGrid.GetSelectedDocument().Description);
				comment = psiu.SelectItem();
			}
			if(number == 4)
			{
				PizzaCommentUI psiu = new PizzaCommentUI(this, flavor4DataGrid.GetSelectedDocument().Description);
				comment = psiu.SelectItem();
			}
			
			if(!string.IsNullOrEmpty(comment))
			{
				ItemStruct l;
				if(number == 1)
				{
					l = new ItemStruct();
					l.Id = flavor1DataGrid.GetSelectedDocument().Id;
					l.ItemKeyId = flavor1DataGrid.GetSelectedDocument().ItemKeyId;
					l.Description = comment;
					l.Price = "---";
					l.Type = 7;
					l.PriceValue = 0.00m;
					
					flavor1DataGrid.AddDocument(l);
					flavor1DataGrid.ReConnectData();
				}
				if(number == 2)
				{
					l = new ItemStruct();
					l.Id = flavor2DataGrid.GetSelectedDocument().Id;
					l.ItemKeyId = flavor2DataGrid.GetSelectedDocument().ItemKeyId;
					l.Description = comment;
					l.Price = "---";
					l.Type = 7;
					l.PriceValue = 0.00m;
					
					flavor2DataGrid.AddDocument(l);
					flavor2DataGrid.ReConnectData();
				}
				if(number == 3)
				{
					l = new ItemStruct();
					l.Id = flavor3DataGrid.GetSelectedDocument().Id;
					l.ItemKeyId = flavor3DataGrid.GetSelectedDocument().ItemKeyId;
					l.Description = comment;
					l.Price = "---";
					l.Type = 7;
					l.PriceValue = 0.00m;
					
					flavor3DataGrid.AddDocument(l);
					flavor3DataGrid.ReConnectData();
				}
				if(number == 4)
				{
					l = new ItemStruct();
					l.Id = flavor4DataGrid.GetSelectedDocument().Id;
					l.ItemKeyId = flavor4DataGrid.GetSelectedDocument().ItemKeyId;
					l.Description = comment;
					l.Price = "---";
					l.Type = 7;
					l.PriceValue = 0.00m;
					
					flavor4DataGrid.AddDocument(l);
					flavor4DataGrid.ReConnectData();
				}
			}
		}
		
		/// <summary>
		/// The asterisk key on the main keyboard or the keypad opens the same comment dialog as a
		/// double click. Only flavour grid 1 has this handler.
		/// </summary>
		void KeyReleaseGrid(int i, KeyReleaseEventArgs args)
		{
			if(args.Event.Key == Gdk.Key.asterisk || args.Event.Key == Gdk.Key.KP_Multiply)
			{
				DuploClickGrid(i);
			}
		}
		
		/// <summary>
		/// Builds flavour candidates for non-pizza items, priced at RetailPrice1. With no filter it
		/// takes every catalogue item in the same group and of the same type as the given item,
		/// except the key 9018. With a filter it takes only the item with that exact key.
		/// </summary>
		List<PizzaConfigItemBE> GetPizzasFlavours(ItemBE item, string filter)
		{
			List<PizzaConfigItemBE> items = new List<PizzaConfigItemBE>();
			
			PizzaConfigItemBE pizzaConfigItem = new PizzaConfigItemBE();
			List<ItemBE> flavours;
			
			if(string.IsNullOrEmpty(filter))
			{
				flavours = GlobalVars.GlobalListItemBE.FindAll(l => l.GroupId == item.GroupId && l.ItemType == item.ItemType && l.KeyId != "9018");
			}
			else
			{
				flavours = GlobalVars.GlobalListItemBE.FindAll(l => l.KeyId == filter);
			}
			
			foreach(var item1 in flavours)
			{
				pizzaConfigItem = new PizzaConfigItemBE();
				pizzaConfigItem.Id = 0;
            	pizzaConfigItem.PizzaConfigId = 0;
            	pizzaConfigItem.ItemKeyId = item1.KeyId;
            	pizzaConfigItem.ItemDescription = item1.Description;
            	pizzaConfigItem.Description = "";
            	pizzaConfigItem.Price = item1.RetailPrice1;
            	pizzaConfigItem.Type = 1;
            	
            	items.Add(pizzaConfigItem);
			}
			
			
			
			return items;
		}
		
		/// <summary>
		/// Extras are the item's complements that have a positive RetailPrice1, offered at that
		/// price as Type 3.
		/// </summary>
		List<PizzaConfigItemBE> GetPizzasExtras(ItemBE item)
		{
			List<PizzaConfigItemBE> items = new List<PizzaConfigItemBE>();
			
			PizzaConfigItemBE pizzaConfigItem = new PizzaConfigItemBE();
			List<ItemBE> flavours = itemComplementProvider.GetAllComplements(item).FindAll(l => l.RetailPrice1 > 0);
			
			foreach(var item1 in flavours)
			{
				pizzaConfigItem = new PizzaConfigItemBE();
				pizzaConfigItem.Id = 0;
            	pizzaConfigItem.PizzaConfigId = 0;
            	pizzaConfigItem.ItemKeyId = item1.KeyId;
            	pizzaConfigItem.ItemDescription = item1.Description;
            	pizzaConfigItem.Description = "";
            	pizzaConfigItem.Price = item1.RetailPrice1;
            	pizzaConfigItem.Type = 3; 
            	items.Add(pizzaConfigItem);
			}
			
			return items;
		}
		
		/// <summary>
		/// Observations are the complements priced at zero, offered as Type 4 with the text in
		/// Description. That is why AddClickedAction reads Description for slot 7.
		/// </summary>
		List<PizzaConfigItemBE> GetPizzasObservations(ItemBE item)
		{
			List<PizzaConfigItemBE> items = new List<PizzaConfigItemBE>();
			
			PizzaConfigItemBE pizzaConfigItem = new PizzaConfigItemBE();
			List<ItemBE> flavours = itemComplementProvider.GetAllComplements(item).FindAll(l => l.RetailPrice1 == 0);
			
			foreach(var item1 in flavours)
			{
				pizzaConfigItem = new PizzaConfigItemBE();
				pizzaConfigItem.Id = 0;
            	pizzaConfigItem.PizzaConfigId = 0;
            	pizzaConfigItem.ItemKeyId = item1.KeyId;
            	pizzaConfigItem.ItemDescription = "";
            	pizzaConfigItem.Description = item1.Description;
            	pizzaConfigItem.Price = 0.00m;
            	pizzaConfigItem.Type = 4; 
            	
            	items.Add(pizzaConfigItem);
			}
			
			return items;
		}

		/// <summary>
		/// Changing the price rule only changes how CalculateTotal combines the flavour sums, so a
		/// recalculation is all it needs.
		/// </summary>
		void OnCmbPriceRulesChanged(object sender, EventArgs e)
		{
			this.CalculateTotal();
		}

		/// <summary>
		/// With ChangeDescription set, every occurrence of the configured slot count in the
		/// description is replaced by the number of slots actually used, where an enabled but empty
		/// slot counts as unused. For example, NumberItems 3 with flavour 3 empty turns "Pizza 3"
		/// into "Pizza 2". String.Replace changes every occurrence of that digit text, including
		/// any inside other numbers.
		/// </summary>
		string GetItemDescription()
		{
			string description = "";
			
			if(PizzaConfig.ChangeDescription)
			{
				int numberFlavor1 = notebookFlavor1.Sensitive && flavor1DataGrid.DocumentList.Count == 0 ? 1 : 0;
				int numberFlavor2 = notebookFlavor2.Sensitive && flavor2DataGrid.DocumentList.Count == 0 ? 1 : 0;
				int numberFlavor3 = notebookFlavor3.Sensitive && flavor3DataGrid.DocumentList.Count == 0 ? 1 : 0;
				int numberFlavor4 = notebookFlavor4.Sensitive && flavor4DataGrid.DocumentList.Count == 0 ? 1 : 0;
				
				int tFlavor = (numberFlavor1 + numberFlavor2 + numberFlavor3 + numberFlavor4);
				
				int numberItems = PizzaConfig.NumberItems - tFlavor;
				
				string originalNumberItems = Convert.ToString(PizzaConfig.NumberItems);
				string newNumberItems = Convert.ToString(numberItems);
				
				description = Item.Description.Replace(originalNumberItems, newNumberItems);
			}
			else
			{
				description = Item.Description;
			}
			
			return description;
		}

		/// <summary>
		/// Returns, as a percentage of RetailPrice1, how far the tax-included price on the active
		/// price line differs from the item's base price. For example, a base of 10 and a table
		/// price of 12 give (12 - 10) / 10 * 100 = 20. A base of 0 returns 0 before the division.
		/// </summary>
		private decimal GetPercentageDefinedInPriceTable(ItemBE itemBE)
		{
			if (itemBE.RetailPrice1 == 0)
			{
				return 0;
			}

			PriceTableManager priceTableManager = new PriceTableManager(_dataContext);
			int activePriceLineId = DocumentControllerBO.GetInstance().GetActivePriceLineId(GlobalVars.GlobalCustomer, _tableNumber, TableManager.GetInstance().GetSeriesDiscountForTable(GlobalVars.GlobalBoardNumber), ItemsSelectionWT.GetInstance().mainWindow.GetBar(), itemBE, _dataContext);
			decimal taxIncludedPrice = priceTableManager.GetPriceAndDiscounts(activePriceLineId, itemBE.KeyId).Prices.TaxIncludedPrice;

			return (taxIncludedPrice - itemBE.RetailPrice1) / itemBE.RetailPrice1 * 100;
		}

		/// <summary>
		/// Adds the percentage from the price table to the per-unit total. For example, 15 with 20
		/// percent gives 18. For a swapped non-pizza Item, whose RetailPrice1 was zeroed, the total
		/// is unchanged.
		/// </summary>
		private decimal ApplyPercentageToFinalPrice(decimal total)
		{
			return total + total * (GetPercentageDefinedInPriceTable(Item) / 100);
		}
	}
}
