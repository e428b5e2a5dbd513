/*
 * Runs a modal delivery window that builds a delivery order in four steps (customer, fee item,
 * products, courier) and shows open deliveries split by status into two notebook pages. Progress
 * is held in the StepButton.IsFunctionReady flags, which paint each step green or red. The
 * DeliveryCustomer and DeliveryDocumentBodys setters reset or set those flags and labels together.
 * Order lines go onto the shared ItemsSelectionWT board named by DeliveryBoardNumber, and
 * deleteDeliveryTableData clears it. The constructor runs DataInitialize, UIInitialize and
 * UIBehavoir in that order: the grids created in the first are laid out in the second and wired in
 * the third. Closing a delivery records its payment, possibly through a cash machine, while the
 * minimized send popup subscribes to CloseAccountForDelivery so the delivery row is saved once the
 * account is closed.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

using Gtk;
using static XRest.SkinUtilsUI;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Button = Gtk.Button;




namespace XRest
{
    /// <summary>
    /// Delivery screen as a top-level window. The constructor registers the instance on
    /// ItemsSelectionWT.GetInstance().DeliveryModuleDG so the item selection side can reach it.
    /// CloseDeliveryModule and the minimized popup's send and cancel handlers set that reference
    /// back to null before destroying the window.
    /// </summary>
    public class DeliveryModuleDG : Gtk.Window
    {
        /// <summary>
        /// Static copy of the item selection board number, read once at type initialization.
        /// MESA_N, ITEM_N, DELMESA, the temporary body table lookup and every cloned order line all
        /// use this board, so the delivery lines stay apart from normal table sales.
        /// </summary>
        public static int DeliveryBoardNumber = ItemsSelectionWT.DeliveryBoardNumber;
        
        private Fixed fxdMainLayer;
        /// <summary>
        /// Kept so the customer dialog and the minimized product popup can be parented to, and
        /// positioned against, the main window while this window is hidden.
        /// </summary>
        private Window mainWindow = null;

        #region Deliver Creation Properties
        
        private Entity deliveryCustomer = null;
        /// <summary>
        /// Setting a customer drives the whole step display. Null resets the form to the first
        /// step: the customer prompt shows, the other labels are blanked and every step button
        /// turns red. A non-null value shows its KeyId (the ClientSelected handler overwrites this
        /// with the name right after), marks the customer step green and puts the later steps back
        /// to red with their prompt texts.
        /// </summary>
        public Entity DeliveryCustomer
        {
            get 
            {
                return deliveryCustomer;
            }
            set
            {
                if (value == null)
                {
                    lblCustomer.Text = Language.Translate(13503);
                    btnCustomer.IsFunctionReady = false;
                    lblDeliverEmployee.Text = "";
                    btnServiceDeliveryEmployee.IsFunctionReady = false;
                    lblProductList.Text = "";
                    btnServiceProducts.IsFunctionReady = false;
                    lblTaxValue.Text = "";
                    btnServiceTax.IsFunctionReady = false;
                }
                else
                {
                    lblCustomer.Text = value.KeyId;
                    btnCustomer.IsFunctionReady = true;
                    lblDeliverEmployee.Text = Language.Translate(13518);
                    btnServiceDeliveryEmployee.IsFunctionReady = false;
                    lblProductList.Text = Language.Translate(13509);
                    btnServiceProducts.IsFunctionReady = false;
                    lblTaxValue.Text = Language.Translate(13508);
                    btnServiceTax.IsFunctionReady = false;
                }
                deliveryCustomer = value;
            }
        }
        private UserBE deliveryEmployee = null;
        /// <summary>
        /// Plain wrapper over deliveryEmployee. HandleEmployeesRowActivated writes the field
        /// directly and BtnSendRequest reads its Id when dispatching.
        /// </summary>
        public UserBE DeliveryEmployee
        {
            get
            {
                return deliveryEmployee;
            }
            set
            {
                deliveryEmployee = value;
            }
        }
        /// <summary>
        /// Number of the employee logged in on the main window, read in DataInitialize and stored
        /// as EmployeeId on each delivery built by the send popup.
        /// </summary>
        private int employeeId;
        private DocumentHeaderBE deliveryDocumentHeader;
        public DocumentHeaderBE DeliveryDocumentHeader
        {
            get
            {
                return deliveryDocumentHeader;
            }
            set
            {
                deliveryDocumentHeader = value;
            }
        }
        private List<DocumentBodyBE> deliveryDocumentBodys = null;
        /// <summary>
        /// Setting the order lines refreshes the products, fee and courier steps. A null or empty
        /// list turns products, fee, courier and send red and restores the prompt texts. A
        /// non-empty list shows the line count and total sum, and marks products green. If a line
        /// belongs to DeliveryTaxesGroupId, the fee is shown and marked green too. A list with no
        /// fee line leaves the fee step as it was.
        /// </summary>
        public List<DocumentBodyBE> DeliveryDocumentBodys
        {
            get
            {
                return deliveryDocumentBodys;
            }
            set
            {
                if (value == null || value.Count == 0)
                {
                    lblProductList.Text = Language.Translate(13509);
                    btnServiceProducts.IsFunctionReady = false;
                    lblTaxValue.Text = Language.Translate(13508);
                    btnServiceTax.IsFunctionReady = false;
                    lblDeliverEmployee.Text = Language.Translate(13518);
                    btnServiceDeliveryEmployee.IsFunctionReady = false;
                    btnSend.IsFunctionReady = false;
                }
                else
                {
                    // Example: three lines with totals 5, 4.5 and 3 fill the format with 3 and
                    // "12.50".
                    lblProductList.Text = string.Format(Language.Translate(13528), value.Count, value.Sum(o => o.Total).ToString("0.00"));
                    btnServiceProducts.IsFunctionReady = true;
                    // Only the last fee-group line in list order is shown, so when a fee was
                    // replaced the newest line wins.
                    var tax = value.Where(o => o.ItemGroupId == DeliveryTaxesGroupId).LastOrDefault();
                    if (tax != null)
                    {
                        decimal total = tax.Total;
                        lblTaxValue.Text = string.Format(Language.Translate(13519) + " {0}", total.ToString("N2"));
                        btnServiceTax.IsFunctionReady = true;
                    }
                }
                deliveryDocumentBodys = value;
            }
        }
        
        private Label lblCustomer = new Label();
        private Label lblTaxValue = new Label();
        private Label lblProductList = new Label();
        private Label lblDeliverEmployee = new Label();
		
        /// <summary>
        /// Open deliveries with status 0, shown on notebook page 0.
        /// </summary>
        private DataGridList<DeliveryBE> deliveryExpeditionsDGL;
		/// <summary>
		/// Open deliveries with status 1, shown on notebook page 1.
		/// </summary>
		private DataGridList<DeliveryBE> deliveryDeliverysDGL;
		/// <summary>
		/// Fee items from the configured fee group. This grid sits at the same spot as the notebook
		/// and replaces it while a fee is being picked.
		/// </summary>
		private DataGridList<ItemBE> handlingItemsDGL;
		/// <summary>
		/// Users flagged as couriers. This grid shares the notebook's spot and is shown only while
		/// a courier is being chosen.
		/// </summary>
		private DataGridList<UserBE> deliveryEmployeesDGL;
		
        /// <summary>
        /// Its current page decides which queue grid GetSelectedDeliveryStatusDGL returns.
        /// </summary>
        private Notebook deliveryStatusSeparator;
        
        #endregion
        
        #region Styleable Widgets

        /// <summary>
        /// Step buttons whose IsFunctionReady flag paints them green when the step is done and red
        /// when it is not. Later steps check the earlier flags before they open.
        /// </summary>
        private StepButton btnCustomer;
        private StepButton btnServiceTax;
        private StepButton btnServiceProducts;
        private StepButton btnServiceDeliveryEmployee;
        private StepButton btnSend;

        private Label lblDeliveryStatus = new Label();
        private Label lblCreateDelivery = new Label();
        
        /// <summary>
        /// Bottom-row buttons for closing, viewing, refreshing and printing the delivery selected
        /// on the current notebook page.
        /// </summary>
        private XDctrButtonWT btnClose;
        private XDctrButtonWT btnView;
        private XDctrButtonWT btnRefresh;
        private XDctrButtonWT btnPrintDelivery;

        #endregion


        /// <summary>
        /// Builds the window, ties it to the item selection singleton, loads data, builds widgets,
        /// wires handlers and shows the main view. The parameter only matters after a paid close,
        /// where "1" closes the whole module.
        /// </summary>
        public DeliveryModuleDG(Window mainWindow ,string parameter) : base (WindowType.Toplevel)
        {
            // Parented, transient and modal over the main window so it stays on top and blocks it
            // while open.
            this.Parent = mainWindow;
            this.TransientFor = mainWindow;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            WindowPosition = WindowPosition.CenterAlways;
            this.Title = "Delivery";
            this._parameter = parameter;
            this.DefaultWidth = 626;
            this.DefaultHeight = 253;
            fxdMainLayer = new Fixed();
			fxdMainLayer.Name = "fxdMainLayer";
            fxdMainLayer.HasWindow = false;
            Add(fxdMainLayer);
            

            // The terminal's ini screen mode decides fullscreen. The comparison is trimmed and
            // case-insensitive, so " fullscreen" also matches.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                this.Fullscreen();
            }
            
            this.mainWindow = mainWindow;
            
            // Registers this instance and switches the item selection board to the delivery board
            // before any lines are added, so items picked later land on the delivery board.
            ItemsSelectionWT.GetInstance().DeliveryModuleDG = this;
            ItemsSelectionWT.GetInstance().MESA_N(DeliveryBoardNumber.ToString());
            
            // Order matters: DataInitialize creates the four grids, UIInitialize sizes and places
            // them, and UIBehavoir attaches handlers to them. Swapping the order would touch null
            // grids.
            DataInitialize();
            UIInitialize();
            UIBehavoir();
            
            ShowDeliveryWindow();

			// Window hints are set again after the widgets are built and shown.
			Parent = mainWindow;
            TransientFor = mainWindow;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;

        }
        
        #region Instance Methods
        
        /// <summary>
        /// Returns to the main view. ShowAll reveals every child, including the fee and courier
        /// grids stacked on the notebook's spot, so those two are hidden again at once and the
        /// headings are reset. Sub-steps call this to come back.
        /// </summary>
        private void ShowDeliveryWindow()
        {


			ShowAll();
			handlingItemsDGL.HideAll();
			deliveryEmployeesDGL.HideAll();
            lblDeliveryStatus.Text = Language.Translate(13504);
            lblCreateDelivery.Text = Language.Translate(13502);
            
		}


        /// <summary>
        /// Attaches the click handlers. Both queue grids share one row-activation handler. Any
        /// cursor change on the fee grid, not only a click, runs HandleTaxSelectedRow and adds a
        /// fee line to the board.
        /// </summary>
        private void UIBehavoir()
        {
            btnCustomer.Clicked += ButtonSelectClient;
            btnServiceTax.Clicked += ButtonSelectTax;
            btnServiceProducts.Clicked += ButtonSelectProducts;
            btnServiceDeliveryEmployee.Clicked += ButtonSelectEmployee;
            btnSend.Clicked += BtnSendRequest;

			btnRefresh.Clicked += RefreshDeliveryQueue;
			btnPrintDelivery.Clicked += HandleButtonPrintDeliveryClicked;
			btnClose.Clicked += ClosedDeliveryRequest;
			btnView.Clicked += ViewDelivery;

			deliveryExpeditionsDGL.RowActivated += PreviousDeliverySelected;
			deliveryDeliverysDGL.RowActivated += PreviousDeliverySelected;
            
            handlingItemsDGL.TreeView.CursorChanged += HandleTaxSelectedRow;
        }
        
        /// <summary>
        /// Prints the delivery selected on the current page. It loads the document header,
        /// returning quietly if the header is missing. It then attaches the payment type and the
        /// stored payment details, looks up the series and document type, and passes the creating
        /// employee, the customer entity and the courier to the print routine.
        /// </summary>
        private void HandleButtonPrintDeliveryClicked (XDctrButtonWT button)
        {
            var delivery = GetSelectedDeliveryStatusDGL().GetSelectedDocument();
            UserBE deliveryEmployee = null;
            
            UserProvider userProvider = new UserProvider();
            DocumentHeaderProvider headerProvider = new DocumentHeaderProvider();
            
            
            
            
            if (delivery != null)
            {
                
                // Courier looked up from the delivery's DeliveryEmployeeId. When no user is found,
                // a placeholder user with a fixed name is printed instead.
                deliveryEmployee = userProvider.Get(delivery.DeliveryEmployeeId);
                
                // A missing header means nothing is printed.
                DocumentHeaderBE header = headerProvider.Get(delivery.DocumentNumber,
                                                             delivery.SerieId,
                                                             delivery.DocumentTypeId,
                                                             "DocumentsHeaders");
                if (header == null)
                {
                    return;
                }
                
                header.PaymentTypeEntity = new PaymentTypeProvider().Get(header.PaymentType);
                
                // add invoice payment details
                header.InvoicePaymentDetailsList = DocumentHeaderBO.GetInstance().SelectInvoicePaymentDetailsHeaderList(header.Number, header.SerieId, header.DocumentTypeId);
                
                XConfigDocumentsSeriesBE documentSeries = new DocumentSeriesProvider().Get(header.SerieId);
                XConfigDocumentsTypesBE documentType    = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == header.DocumentTypeId);
                
                if (header != null)
                {
                    UserBE employee  = userProvider.Get(delivery.EmployeeId);

                    // SEGVIA_FLAG is raised only around the print call and lowered right after it.
                    MainWindow.SEGVIA_FLAG = true;
                    if (deliveryEmployee == null)
                    {
                        deliveryEmployee = new UserBE();
                        
                        deliveryEmployee.Name = "SEM MOTOBOY";
                    }
			        XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal, header, null, header.Total + header.Change, header.Change, "DocumentsBodys", Language.Translate(10551), false, "DocumentsHeaders", documentSeries, documentType, SaleZoneAreaObjectBO.GetInstance().DbSelect(header.SaleZoneAreaObjectId), employee, GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == header.EntityKeyId), deliveryEmployee);
                    MainWindow.SEGVIA_FLAG = false;
                }
            }
		}
        
        
        /// <summary>
        /// Loads an existing NEW delivery back into the form so a courier can be assigned. Its body
        /// lines go through the DeliveryDocumentBodys setter, which updates the product and fee
        /// steps. The customer and fee steps are then forced green and courier and send red,
        /// leaving the courier as the next step. Deliveries with any other status are ignored; null
        /// shows an error.
        /// </summary>
        private void finishDelivery(DeliveryBE delivery) {
			if (delivery != null) 
            {
				if (delivery.Status == (int)DeliveryStates.NEW)
                {
                    
					btnServiceDeliveryEmployee.IsFunctionReady = false;
					btnSend.IsFunctionReady = false;

					// The setter runs first and would itself reset the courier text; the explicit
					// courier label assignment below restores the same prompt.
					DeliveryDocumentBodys = new SalesDocumentProvider().GetAllDocumentBodyOf(delivery.DocumentTypeId, delivery.SerieId, delivery.DocumentNumber, "DocumentsBodys");
					lblCustomer.Text = new EntityProvider().Get(delivery.CustomerId).Name;
					btnCustomer.IsFunctionReady = true;
					btnServiceTax.IsFunctionReady = true;
					lblDeliverEmployee.Text = Language.Translate(13518);

				}
			} else {
				
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(13524));
			}
		}
        
        
        
        /// <summary>
        /// Page 0 returns the expeditions grid. Any other page returns the deliveries-out grid.
        /// Print, view, close and the row handlers all read the selection through here.
        /// </summary>
        private DataGridList<DeliveryBE> GetSelectedDeliveryStatusDGL()
        {
            DataGridList<DeliveryBE> delivery;
            
            if (deliveryStatusSeparator.Page == 0)
            {
                delivery = deliveryExpeditionsDGL;
            }
            else
            {
                delivery = deliveryDeliverysDGL;
            }
            
            return delivery;
        }
        
		#region Clicked Events
		/// <summary>
		/// Activating a row on either queue grid treats it as a request to reopen that delivery for
		/// dispatch.
		/// </summary>
		private void PreviousDeliverySelected(object o,RowActivatedArgs args)
        {
            
            finishDelivery(GetSelectedDeliveryStatusDGL().GetSelectedDocument());
                
        }
		
		private void ViewDelivery(object sender ) 
        {
			
            DeliveryDetail(GetSelectedDeliveryStatusDGL().GetSelectedDocument());
		}
		
		/// <summary>
		/// Shows a read-only detail of one delivery in two undecorated modal windows placed
		/// relative to this window. The right window lists its body lines with a total, and the
		/// left window shows its id, customer contact and courier. The button on the left window
		/// destroys both and restores the main view. Null shows an error.
		/// </summary>
		private void DeliveryDetail(DeliveryBE delivery) {
			if (delivery != null) {

				lblDeliveryStatus.Text = Language.Translate(13529);
				lblCreateDelivery.Text = Language.Translate(13530);

				var viewItemsDetailDeliveryWindow = new Window(Language.Translate(13520) + delivery.Id.ToString());
				viewItemsDetailDeliveryWindow.Decorated = false;
				viewItemsDetailDeliveryWindow.Parent = this;
				viewItemsDetailDeliveryWindow.TransientFor = this;
				viewItemsDetailDeliveryWindow.TypeHint = Gdk.WindowTypeHint.Dialog;
				viewItemsDetailDeliveryWindow.Modal = true;
				int xa, ya;

				this.GetPosition(out xa, out ya);
				// Offsets 651 by 178 (scaled) place the item list roughly over the queue notebook,
				// which sits at 650 by 175.
				viewItemsDetailDeliveryWindow.Move(xa + ViewUtils.scale(651), ya + ViewUtils.scaleHeight(178));

				Widget widget = new VBox();
				viewItemsDetailDeliveryWindow.WidthRequest = ViewUtils.scale(350);
				widget.WidthRequest = ViewUtils.scale(224);
				viewItemsDetailDeliveryWindow.HeightRequest = ViewUtils.scaleHeight(380);
				widget.HeightRequest = ViewUtils.scaleHeight(224);
			

                Fixed fixd = new Fixed();
                fixd.WidthRequest = ViewUtils.scale(281);
                fixd.HeightRequest = ViewUtils.scaleHeight(224);
                Background.SetFixedBackgroundColor(fixd, ViewUtils.scale(350), ViewUtils.scaleHeight(380));

				List<DocumentBodyBE> items = new SalesDocumentProvider().GetAllDocumentBodyOf(delivery.DocumentTypeId, delivery.SerieId, delivery.DocumentNumber, "DocumentsBodys");
				// Each column spec is "header,property,alignment,width"; widths are scaled so the
				// three columns fit the 350-wide window.
				DataGridList<DocumentBodyBE> deliveryItems = new DataGridList<DocumentBodyBE>(items, Language.Translate(4291) + ",ItemDescription,left," + ViewUtils.scale(230).ToString(), Language.Translate(4289) + ",QuantityString,right," + ViewUtils.scale(40).ToString(), Language.Translate(4290) + ",StringTotal,right," + ViewUtils.scale(39).ToString());
				deliveryItems.SetTextFixedHeight(3);
                deliveryItems.SetTextFont("Bold 10");
                deliveryItems.WidthRequest = ViewUtils.scale(350);
				deliveryItems.HeightRequest = ViewUtils.scaleHeight(344);
				deliveryItems.SetBackgroundColor(new Gdk.Color(255, 255, 255));
				deliveryItems.BorderWidth = 10;
                 Label total = new Label();
                SkinUtilsUI.Font.SetLabelsFont(new[]{total}, true, SkinUtilsUI.Font.FontSize.H3, false);
                total.WidthRequest = ViewUtils.scale(350);
                total.SetPadding(15, 0);
                total.Xalign = 1f;
            
                 // The total label stays empty when the delivery has no body lines.
                 if(deliveryItems.DocumentList.Count > 0)
                    {
                            total.Text = Language.Translate(10202) + ": " + deliveryItems.DocumentList.Sum(o => o.Total).ToString("N2");
                    }

                fixd.Put(deliveryItems,0,0);
                fixd.Put(total,0,345);
                viewItemsDetailDeliveryWindow.Add(fixd);


				viewItemsDetailDeliveryWindow.ShowAll();


				var windowView = new Window("Detalhe de encomenda NR º" + delivery.Id.ToString());
				windowView.Decorated = false;
				windowView.Parent = this;
				windowView.TransientFor = this;
				windowView.Modal = true;
				windowView.TypeHint = Gdk.WindowTypeHint.Dialog;
				windowView.WidthRequest = ViewUtils.scale(613);
				windowView.HeightRequest = ViewUtils.scaleHeight(380);

                Fixed fixedWindowView = new Fixed();
				fixedWindowView.WidthRequest = ViewUtils.scale(606);
				fixedWindowView.HeightRequest = ViewUtils.scaleHeight(224);
				VBox vbox2 = new VBox();
                Background.SetFixedBackgroundColor(fixedWindowView, ViewUtils.scale(613), ViewUtils.scaleHeight(380));
                vbox2.BorderWidth = (uint)ViewUtils.scaleHeight(20);

				this.GetPosition(out xa, out ya);
				// Placed on the left side of this window, beside the item list window.
				windowView.Move(xa + ViewUtils.scale(15), ya + ViewUtils.scaleHeight(180));

				XDctrButtonWT btn = new XDctrButtonWT(ButtonType.Quaternary);
				btnRefresh.Text = Language.Translate(27);
				btn.HeightRequest = 37;
				btn.WidthRequest = 45;
				// Closing the info window also closes the item list window, so both open and close
				// together.
				btn.Clicked += delegate(XDctrButtonWT sender) {
					windowView.Destroy();
					viewItemsDetailDeliveryWindow.Destroy();
					ShowDeliveryWindow();
				};
                
                Label customerModal = new Label();
                var customer = new EntityProvider().Get(delivery.CustomerId);
                customerModal.LabelProp = "Nome: " + customer.Name + "\nMorada: " + customer.Address + "\nTelefone: " + customer.Phone1 + " " + customer.MobilePhone1 + "\n";
                
                Label tmp = new Label(Language.Translate(13531) + "\n");
                tmp.Xalign = 0;

                Label deliveryId = new Label();
                deliveryId.Xalign = 0;
                
                SkinUtilsUI.Font.SetLabelsFont(new[]{ tmp,  deliveryId }, true, SkinUtilsUI.Font.FontSize.H3, false);
                
                deliveryId.Text = delivery.Id.ToString() + "\n";
                vbox2.PackStart(tmp);
                vbox2.PackStart(deliveryId);
                
                tmp = new Label(Language.Translate(13521) + "\n");
                tmp.ModifyFont(Pango.FontDescription.FromString("Bold "));
                
                tmp.Xalign = 0;

                customerModal.Xalign = 0;
                
                SkinUtilsUI.Font.SetLabelsFont(new[]{ tmp }, true, SkinUtilsUI.Font.FontSize.H3, false);
                
                vbox2.PackStart(tmp);
                
                vbox2.PackStart(customerModal);
                
                // The courier section is added only when DeliveryEmployeeId resolves to a user, so
                // NEW deliveries without a courier show customer data only.
                var deliveryEmployee = new UserProvider().Get(delivery.DeliveryEmployeeId);
                if(deliveryEmployee !=null)
                {
                    tmp = new Label(Language.Translate(13532) + "\n");
                    tmp.ModifyFont(Pango.FontDescription.FromString("Bold"));
                               
                    tmp.Xalign = 0;
                    
                    vbox2.PackStart(tmp);
                    
                    Label deliveryEmployeeLabel = new Label();
                    deliveryEmployeeLabel.Xalign = 0;
                    
                    deliveryEmployeeLabel.LabelProp = "Nome: " + deliveryEmployee.Name + "\nTelefone: " + deliveryEmployee.MobilePhone + " " + deliveryEmployee.Phone;
                    
                    vbox2.PackStart(deliveryEmployeeLabel);
                    
                    SkinUtilsUI.Font.SetLabelsFont(new[]{ deliveryEmployeeLabel }, true, SkinUtilsUI.Font.FontSize.Paragraph1, false);
                   
                }
                
                // tmp here is the courier heading when a courier was found, otherwise the customer
                // heading.
                SkinUtilsUI.Font.SetLabelsFont(new[]{ tmp }, true, SkinUtilsUI.Font.FontSize.H3, false);
                SkinUtilsUI.Font.SetLabelsFont(new[]{ customerModal,deliveryId }, true, SkinUtilsUI.Font.FontSize.Paragraph1, false);

                
				fixedWindowView.Put(btn, ViewUtils.scale(540), ViewUtils.scaleHeight(320));
				fixedWindowView.Add(vbox2);
				windowView.Add(fixedWindowView);
				windowView.ShowAll();

			} else {
				
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(13522));
			}
		}
		
		/// <summary>
		/// Opens the closing window for a non-NEW delivery. It lists payment types that are active
		/// and visible for delivery, ordered by SortOrder, and offers three buttons: paid (green),
		/// free or promotional (red) and X to cancel. The delivery's Total is shown at the bottom.
		/// </summary>
		private void closeDelivery(DeliveryBE delivery) {
			
            lblDeliveryStatus.LabelProp = Language.Translate(13516);
			var windowCloseDelivery = new Window(Language.Translate(13533));
			windowCloseDelivery.WidthRequest = ViewUtils.scale(350);
			windowCloseDelivery.HeightRequest = ViewUtils.scaleHeight(380);
			windowCloseDelivery.Decorated = false;
			int xa, ya;

			this.GetPosition(out xa, out ya);
			windowCloseDelivery.Move(xa + ViewUtils.scale(651), ya + ViewUtils.scaleHeight(178));

			windowCloseDelivery.BorderWidth = (uint)ViewUtils.scaleHeight(10);
			Fixed fixedWindowCloseDelivery = new Fixed();

			fixedWindowCloseDelivery.WidthRequest = ViewUtils.scale(350);
			fixedWindowCloseDelivery.HeightRequest = ViewUtils.scaleHeight(380);
			Background.SetFixedBackgroundColor(fixedWindowCloseDelivery, ViewUtils.scaleHeight(350), ViewUtils.scale(380));
            
            // Inactive types and types not visible for delivery are left out; SortOrder fixes the
            // order shown.
            List<PaymentTypeBE> paymentTypesFilter = GlobalVars.GlobalListPaymentType.Where(o => { return o.Inactive == false && o.VisibleDelivery;}).OrderBy(x => x.SortOrder).ToList();
			DataGridList<PaymentTypeBE> paymentTypesDGL = new DataGridList<PaymentTypeBE>(paymentTypesFilter, "Id,Id,left,50", Language.Translate(70) + ",Description, left,100");
			paymentTypesDGL.SetTextFixedHeight(3);
            paymentTypesDGL.SetTextFont("Bold 10");
			paymentTypesDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));
			paymentTypesDGL.WidthRequest = ViewUtils.scale(330);
			paymentTypesDGL.HeightRequest = ViewUtils.scaleHeight(280);
			VBox vboxCloaseDelivery = new VBox();
			vboxCloaseDelivery.PackStart(paymentTypesDGL);

			EventBox evtPaid = new EventBox();
			evtPaid.ModifyBg(StateType.Normal , new Gdk.Color(0, 255, 0));
			evtPaid.Add(new Label(Language.Translate(13514)));
			Button btnMoneyUp = new Button(evtPaid);
			btnMoneyUp.BorderWidth = 5;
			btnMoneyUp.HeightRequest = ViewUtils.scaleHeight(50);

			EventBox evtFreePromotional = new EventBox();
			evtFreePromotional.ModifyBg(StateType.Normal , new Gdk.Color(255, 0, 0));
            Label freeEventLabel = new Label(Language.Translate(13515));
            freeEventLabel.ModifyFg(StateType.Normal , new Gdk.Color(255, 255, 255));
			evtFreePromotional.Add(freeEventLabel);
			
            Button btnFreePromotionalUp = new Button(evtFreePromotional);
			btnFreePromotionalUp.BorderWidth = 5;
			btnFreePromotionalUp.HeightRequest = ViewUtils.scaleHeight(50);


			Button btnCancelDelivery = new Button("X");
			btnCancelDelivery.BorderWidth = 5;
			btnCancelDelivery.WidthRequest = ViewUtils.scale(40);
			btnCancelDelivery.HeightRequest = ViewUtils.scaleHeight(50);
			// Cancel only closes this window and returns to the main view; nothing is saved.
			btnCancelDelivery.Clicked += delegate(object sender, EventArgs e) {
				windowCloseDelivery.Destroy();
				ShowDeliveryWindow();
			};

			btnFreePromotionalUp.BorderWidth = 5;
			btnFreePromotionalUp.HeightRequest = ViewUtils.scaleHeight(50);
			HBox btns = new HBox();
			btns.PackStart(btnMoneyUp);
			btns.PackStart(btnFreePromotionalUp);
			btns.PackStart(btnCancelDelivery);
			vboxCloaseDelivery.PackStart(btns);

			Label totalLabel = new Label();
            SkinUtilsUI.Font.SetLabelsFont(new[]{ totalLabel }, true, SkinUtilsUI.Font.FontSize.H3, false);
			totalLabel.HeightRequest = 30;
			totalLabel.SetPadding(10, 0);
			totalLabel.Xalign = 1f;
			totalLabel.Text = Language.Translate(10202) + ": " + delivery.Total.ToString("N2");
			vboxCloaseDelivery.PackStart(totalLabel);

			fixedWindowCloseDelivery.Put(vboxCloaseDelivery, 0, 0);
			windowCloseDelivery.Add(fixedWindowCloseDelivery);
			
            // The free or promotional path goes through the document cancel form. Nothing is saved
            // until that form raises OperationFinished. Then the delivery gets status 3 and a
            // close date, is saved, is removed from the current grid, and all windows close. The
            // return keeps the closing window open while the cancel form runs.
            btnFreePromotionalUp.Clicked += delegate(object sender, EventArgs e) {

                CancelDocumentsUI cancelForm;
                // The promotional path, the cancel form and the row removed from the list all use
                // the delivery passed in. If there is none, the window just closes.
                DeliveryBE selectedDelivery = delivery;

                if (selectedDelivery != null)
                {
                    cancelForm = new CancelDocumentsUI(windowCloseDelivery, delivery.DocumentNumber, delivery.SerieId, delivery.DocumentTypeId, delivery.CreationDate);
                    cancelForm.ShowAll();
                    cancelForm.OperationFinished += delegate {
                        selectedDelivery.Status = 3;
                        selectedDelivery.CloseDate = Function.GetSessionDateTime();

                        new OldDeliveryProvider().Update(selectedDelivery);

                        GetSelectedDeliveryStatusDGL().RemoveDocument(delivery);
                        GetSelectedDeliveryStatusDGL().ReConnectData();

                        cancelForm.Destroy();
                        windowCloseDelivery.Destroy();
                        ShowDeliveryWindow();
                    };
                    return;
                }

                windowCloseDelivery.Destroy();
                ShowDeliveryWindow();
			};
				

            // Marks the delivery as paid with the selected payment type, writes the payment detail
            // lines to the document header and removes the delivery from the queue. Any exception
            // is logged and shown, and the closing window stays open.
            btnMoneyUp.Clicked += delegate(object aa, EventArgs bb)
            {
    						
						try {
							
							DocumentHeaderProvider headerProvider = new DocumentHeaderProvider();
							DocumentHeaderBE header = headerProvider.Get(delivery.DocumentNumber, delivery.SerieId, delivery.DocumentTypeId, "DocumentsHeaders");
							
                            if (header != null) {

                                List<InvoicePaymentDetailsBE> invoicePaymentDetails = new List<InvoicePaymentDetailsBE>();
                                
                                PaymentTypeBE paymentType = paymentTypesDGL.GetSelectedDocument();
                                // The selected type replaces the header's payment type before
                                // payment lines are built, so both the header and the lines carry
                                // the same type.
                                header.PaymentType = paymentType.Id;
                                header.PaymentTypeEntity = paymentType;
                                

                                // The cash machine is used only when one is configured and the
                                // chosen type's mechanism is NU. Every other case records a single
                                // line for the header's PaidAmount under the type's own mechanism.
                                if (CashMachine.HasConfiguredMachine) 
                                {
                                    if (paymentType.PaymentMechanism == PaymentMechanism.NU.ToString()) 
                                    {
                                        CashMachineOutput output = new CashMachineOutput();

                                        var documentConfByDocType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == header.DocumentTypeId);

                                        bool paymentError = false;
                                        
                                        CashMachineTransactionManager machineManager = new CashMachineTransactionManager();

                                        machineManager.TransactionSuccess += output.OnTransactionSuccess;
                                        // The document type's cashier flow is used, or Normal when
                                        // the type is not found. The machine is asked to collect
                                        // the header total.
                                        machineManager.Transact(documentConfByDocType?.CashierFlow ?? (int)CashierFlow.Normal, header.Total);

                                        // A failed or unfinished wait marks an error, but the
                                        // amounts already reported are still turned into lines
                                        // below before returning.
                                        if (!machineManager.WaitForCompletion())
                                        {
                                            paymentError = true;
                                        }

                                        // Detached once the wait ends so the manager no longer
                                        // calls into this output object.
                                        machineManager.TransactionSuccess -= output.OnTransactionSuccess;
                                        
                                        WidgetUtil.EnsureActiveWindowIsNotWaitingDialog();
                                        
                                        
                                        // Money taken in becomes a positive line and change paid
                                        // out a negative line flagged true. Example: total 17.50
                                        // paid with 20 gives lines of 20 and -2.50.
                                        if(output.delivered > 0)
                                        {
                                            invoicePaymentDetails.Add(new InvoicePaymentDetailsBE(0, 0, 0, header.CurrencyId, header.CurrencyRate, paymentType.Id, output.delivered, "NU", false, paymentType.SendToCheckingAccount, 0));
                                        }
                                        
                                        if(output.exchange > 0)
                                        {
                                            invoicePaymentDetails.Add(new InvoicePaymentDetailsBE(0, 0, 0, header.CurrencyId, header.CurrencyRate, paymentType.Id, -1 * output.exchange, "NU", true , paymentType.SendToCheckingAccount, 0));
                                        }
										
										// On a machine error the method stops here: the delivery
										// stays open, nothing is saved and the closing window
										// remains.
										if (paymentError)
										{
											return;
										}
                                    }
                                    else
                                    {
                                        invoicePaymentDetails.Add(new InvoicePaymentDetailsBE(header.Number, header.SerieId, header.DocumentTypeId, header.CurrencyId, header.CurrencyRate, paymentType.Id, header.PaidAmount, paymentType.PaymentMechanism, false, paymentType.SendToCheckingAccount, 0));

                                    }
                                }
                                else
                                {
                                    invoicePaymentDetails.Add(new InvoicePaymentDetailsBE(header.Number, header.SerieId, header.DocumentTypeId, header.CurrencyId, header.CurrencyRate, paymentType.Id, header.PaidAmount, paymentType.PaymentMechanism, false, paymentType.SendToCheckingAccount, 0));
                                }
                                
                                
                                // Closed status and close date are saved before the payment
                                // details are written.
                                delivery.Status = (int)DeliveryStates.CLOSED;
                                delivery.CloseDate = Function.GetSessionDateTime();
                                
                                new OldDeliveryProvider().Update(delivery);

                                header.InvoicePaymentDetailsList = invoicePaymentDetails;
                                DocumentHeaderBO.GetInstance().UpdateInvoicePaymentDetails(header, "DocumentsHeaders", invoicePaymentDetails);
                            }

							// Runs whether or not the header was found, so a delivery without a
							// header leaves the grid without any status change being saved.
							GetSelectedDeliveryStatusDGL().RemoveDocument(delivery);

							GetSelectedDeliveryStatusDGL().ReConnectData();

							windowCloseDelivery.Destroy();
							ShowDeliveryWindow();
                            
                            
							// With "1" as the constructor parameter, a paid close also closes the
							// whole module.
							if(_parameter == "1"){
                                CloseDeliveryModule();
							}

						} catch (Exception ex) {
                            Log.Write(ex);
                            MessageDG.ShowError(this, "Delivery", ex.Message);
						}
			};

			windowCloseDelivery.TransientFor = this;
			windowCloseDelivery.Parent = this;
			windowCloseDelivery.TypeHint = Gdk.WindowTypeHint.Dialog;
			windowCloseDelivery.Modal = true;
			windowCloseDelivery.ShowAll();
		}
        
		/// <summary>
		/// Only deliveries past NEW may be closed. A NEW delivery shows an error and is loaded into
		/// the form by finishDelivery so a courier can be assigned first. No selection shows an
		/// error.
		/// </summary>
		private void ClosedDeliveryRequest(object sender) {

			var delivery = GetSelectedDeliveryStatusDGL().GetSelectedDocument();
			if (delivery != null) {
					
				if (delivery.Status != (int)DeliveryStates.NEW) {

					closeDelivery(delivery);
		
					
				} else {
					MessageDG.ShowError(Constant.ApplicationName, Language.Translate(13523));
					finishDelivery(delivery);
				}
			} else {
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(13524));
			}
		}
		
		/// <summary>
		/// Re-reads open deliveries and splits them by status: 0 fills the expeditions grid and 1
		/// the deliveries grid. Other statuses appear in neither grid. A null result leaves both
		/// grids unchanged.
		/// </summary>
		private void RefreshDeliveryQueue(object sender){
			List<DeliveryBE> deliverys = new List<DeliveryBE>();
			deliverys = new OldDeliveryProvider().GetAllOpenDeliverys();
			
			if(deliverys == null){
				return;
			}
            
			var expeditions = deliverys.Where(o => o.Status == 0).ToList();
            var deliveries  = deliverys.Where(o => o.Status == 1).ToList();
            
			deliveryExpeditionsDGL.ModifyList(expeditions);
			deliveryDeliverysDGL.ModifyList(deliveries);
		}

		private void BtnSendRequest(object sender, EventArgs e) 
        {
			// Sending needs all four steps done: customer, courier, products and fee. It then
			// reads deliveryEmployee and the selected expedition, and shows an error if no
			// expedition row is selected.
			if (btnCustomer.IsFunctionReady && btnServiceDeliveryEmployee.IsFunctionReady && btnServiceProducts.IsFunctionReady && btnServiceTax.IsFunctionReady) {
				// The send step turns green as soon as all four checks pass, before the expedition
				// is read.
				btnSend.IsFunctionReady = true;
				var expedition = deliveryExpeditionsDGL.GetSelectedDocument();
				if (expedition == null) {
					MessageDG.ShowError(Constant.ApplicationName, Language.Translate(13524));
					return;
				}
				// Uses the courier chosen through the courier grid. Status 1 moves the delivery to
				// the deliveries-out page on the refresh below.
				expedition.DeliveryEmployeeId = deliveryEmployee.Id;
				expedition.Status = 1;
				new OldDeliveryProvider().Update(expedition);
				deliveryExpeditionsDGL.ModifySelectedDocument(expedition);
				// An empty list resets products, fee, courier and send, and a null customer resets
				// every step, so the form is ready for the next order.
				DeliveryDocumentBodys = new List<DocumentBodyBE>();
				DeliveryCustomer = null;
				RefreshDeliveryQueue(null);
			} else {

				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(13526));
			}
		}

		/// <summary>
		/// Opens courier selection only after customer, products and fee are done. The notebook is
		/// swapped for the courier grid, and the grid's cursor changes call
		/// HandleEmployeesRowActivated.
		/// </summary>
		private void ButtonSelectEmployee(object sender, EventArgs e) 
        {
			if (btnCustomer.IsFunctionReady && btnServiceProducts.IsFunctionReady && btnServiceTax.IsFunctionReady) 
            {
                deliveryStatusSeparator.HideAll();
			    deliveryEmployeesDGL.ShowAll();
			    lblDeliveryStatus.Text = Language.Translate(13525);
			    deliveryEmployeesDGL.TreeView.CursorChanged += HandleEmployeesRowActivated;
			} else {
				
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(13526));
			}
		}
        
		/// <summary>
		/// Takes the courier under the grid cursor, shows its name and marks the courier step
		/// green. It also stores the courier as the global current employee, a value that reaches
		/// beyond this window. ShowDeliveryWindow brings the notebook back and hides the courier
		/// grid.
		/// </summary>
		private void HandleEmployeesRowActivated(object o, EventArgs args)
        {
            deliveryEmployee = deliveryEmployeesDGL.GetSelectedDocument();
            lblDeliverEmployee.Text = deliveryEmployee.Name;

            GlobalVars.GlobalCurrentEmployee = deliveryEmployee;
            
            ShowDeliveryWindow();
            
            btnServiceDeliveryEmployee.IsFunctionReady = true;
		}
        
		/// <summary>
		/// Product selection needs the fee step done. The first press marks products green and
		/// hands over to the minimized popup so items can be picked on the main window. A press
		/// while products are already green does nothing.
		/// </summary>
		private void ButtonSelectProducts(object sender, EventArgs e) 
        {	
			if (btnServiceTax.IsFunctionReady) 
            {
				if (!btnServiceProducts.IsFunctionReady) {
					btnServiceProducts.IsFunctionReady = true;
					minimizeWindowForProductSelection();
				}
			} else {
				
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(13527));
			}
		}
        
		/// <summary>
		/// Shows the fee grid and moves its selection to the customer's default fee item, matched
		/// by comparing KeyId with DeliveryTaxItemId as text. FindIndex gives -1 when the item is
		/// not in the grid.
		/// </summary>
		private void autoTaxSelectForCustomer(Entity customer){
			
            deliveryStatusSeparator.HideAll();
            deliveryEmployeesDGL.HideAll();
            handlingItemsDGL.ShowAll();

			handlingItemsDGL.SelectedRow = handlingItemsDGL.DocumentList.FindIndex(o => o.KeyId.Equals(customer.DeliveryTaxItemId.ToString()));
		}
        
		/// <summary>
		/// Fee selection needs a customer. The fee grid is shown while the fee or products step is
		/// still red; once both are green a press does nothing.
		/// </summary>
		private void ButtonSelectTax(object sender, EventArgs e)
        {
			if (btnCustomer.IsFunctionReady) 
            {
				if (!btnServiceTax.IsFunctionReady || !btnServiceProducts.IsFunctionReady) 
                {
                    
                    deliveryStatusSeparator.HideAll();
                    deliveryEmployeesDGL.HideAll();
                    handlingItemsDGL.ShowAll();

					lblDeliveryStatus.Text = Language.Translate(13517);
				}
			} 
            else 
            {
				MessageDG.ShowError(Constant.ApplicationName, Language.Translate(13503));
			}
		}
        
		private void HandleTaxSelectedRow(object o, EventArgs args)
        {
            // The old fee line is taken out of this list before the new item goes onto the board.
            // If DeliveryDocumentBodys is null, there is no old fee line to take out.
            List<DocumentBodyBE> deliveryBodys = DeliveryDocumentBodys;
            
            var tax = deliveryBodys?.Where(k => k.ItemGroupId == DeliveryTaxesGroupId).LastOrDefault();
            
            if (tax != null) {
                
                deliveryBodys.Remove(tax);
                tax = null;
            }

            try 
            {
                // Adds the selected fee item to the delivery board for the global employee number.
                // No selection makes this throw, and the catch below reports it.
                ItemsSelectionWT.GetInstance().ITEM_N(DeliveryBoardNumber, GlobalVars.GlobalEmployeeNumber, handlingItemsDGL.GetSelectedDocument().KeyId, this);
                // The new fee line is read back as the last body row of this terminal's temporary
                // table for the delivery board. Its description and retail price are shown, e.g.
                // an item priced 2.5 shows as "name : 2.50".
                DocumentBodyBE  taxDocument = new SalesDocumentProvider().GetAllDocumentBody("TmpDocumentsBodys" + IniFile.Terminal, DeliveryBoardNumber).Last();
                lblTaxValue.Text = taxDocument.ItemDescription + " : " + taxDocument.RetailPrice.ToString("N2");

				handlingItemsDGL.HideAll();
				ShowDeliveryWindow();
				btnServiceTax.IsFunctionReady = true;

			} catch (Exception ex) {
				Log.Write(ex);
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(4121));
			}
		}
        #endregion
        
        #region Creation Of Delivery Methods
        
        /// <summary>
        /// Selects the client.
        /// </summary>
        /// <param name='sender'>
        /// Sender.
        /// </param>
        /// <param name='e'>
        /// E.
        /// </param>
		private void ButtonSelectClient(object sender, EventArgs e) 
        {
			
            // The customer step is marked green before the dialog opens. The delivery window hides
            // while the customer dialog is on screen.
            btnCustomer.IsFunctionReady = true;
			DeliveryDG dialog = new DeliveryDG(mainWindow);
			dialog.ShowAll();
			HideAll();

			// On a chosen customer the delivery board is cleared first, so lines from an earlier
			// order do not mix with the new one. The DeliveryCustomer setter then resets the later
			// steps.
			dialog.ClientSelected += delegate(DeliveryDG.CustomerDeliveryData deliveryData) 
            {


                // Delete data from before
                deleteDeliveryTableData();
                
                
                DeliveryCustomer = deliveryData.Customer;
                
                lblCustomer.Text = DeliveryCustomer.Name;
                
                // A customer without a previous document starts an empty order. When the customer
                // has a default fee item, meaning any id other than -1, the fee grid opens with
                // that item selected.
                if(deliveryData.DocumentHeader == null)
                {
                    DeliveryDocumentBodys = new List<DocumentBodyBE>();
                    DeliveryDocumentHeader = new DocumentHeaderBE();
                    

                    if(deliveryData.Customer.DeliveryTaxItemId != -1)
                    {
                        autoTaxSelectForCustomer(deliveryData.Customer);
                    }
                    
                    ShowDeliveryWindow();

                }
                else
                {
                    // With a previous document, its lines are mounted into a full list and each
                    // one is cloned onto the delivery board with the current session time, the
                    // current employee and the delivery board number. Menu lines also copy their
                    // children, and nested menus keep their own children.
                    var deliveryHadersList = deliveryData.DocumentBodysList;
                    

                    dialog.HideAll();
					List<DocumentBodyBE> returnList = DocumentBodyBO.GetInstance().GetDocumentsBodyMountList(deliveryHadersList);
                    
					for (int k = 0; k < returnList.Count; k++) 
                    {
						DocumentBodyBE document = returnList[k].Clone(true);
						document.CreationDate = Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE);
						document.CreationUserId = GlobalVars.GlobalEmployeeNumber;
						document.SaleZoneAreaObjectId = DeliveryBoardNumber;
						ItemsSelectionWT.GetInstance().documentController.AddDocumentBody(document, null);
						
						// Only top-level menus with at least one child get their children added.
						// Each child is cloned so the board lines are separate objects from the
						// previous document.
						if (returnList[k].ItemType == (int)ItemType.Menu && returnList[k].ChildrenMenu.Count > 0) {
							
							foreach (DocumentBodyBE newBody in returnList[k].ChildrenMenu)
                            {
								DocumentBodyBE menuDocument = newBody.Clone(true);
								
								if (menuDocument.ItemType == (int)ItemType.Menu)
                                {
									menuDocument.ChildrenMenu = newBody.CloneChildrenMenu();
								}
								
								menuDocument.CreationDate = Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE);
								menuDocument.CreationUserId = GlobalVars.GlobalEmployeeNumber;
                                
								menuDocument.SaleZoneAreaObjectId = DeliveryBoardNumber;
                                
                                ItemsSelectionWT.GetInstance().documentController.AddDocumentBody(menuDocument, null);
							}
						}
                        
                        // Tax
                        if(document.ItemGroupId == DeliveryTaxesGroupId)
                        {
                            lblTaxValue.Text = document.ItemDescription + " : " + document.Total.ToString();
                            btnServiceTax.IsFunctionReady = true;
                        }



					}

					// After reloading, control passes to product selection on the main window. Its
					// list and total are then refreshed from the document controller's lines.
					minimizeWindowForProductSelection();

                    ItemsSelectionWT.GetInstance().mainWindow.SetStartRequest(true);
					ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(ItemsSelectionWT.GetInstance().documentController.GetList());
					// calcular o total
					ItemsSelectionWT.GetInstance().SetTotalValue(ItemsSelectionWT.GetInstance().documentController.VirtualTotal);
                }
            };
		}

		/// <summary>
		/// Hides the delivery window and shows a small popup over the main window with a green send
		/// tile and a red cancel tile. The popup is parented to the main window, so it stays
		/// visible while products are picked there.
		/// </summary>
		private void minimizeWindowForProductSelection()
		{
			HideAll();
			
			Window minimizedWindow = new Window(WindowType.Popup);
			minimizedWindow.Parent = mainWindow;
			minimizedWindow.TransientFor = mainWindow;
			int x = 0; int y = 0;
			mainWindow.GetPosition(out x, out y);
			// Offset 800 by 600 (scaled) from the main window's origin, near its lower right area.
			minimizedWindow.Move(x + ViewUtils.scale(800), y + ViewUtils.scaleHeight(600));
			minimizedWindow.SetSizeRequest(ViewUtils.scale(190), ViewUtils.scaleHeight(100));
			minimizedWindow.BorderWidth = 5;
			
			EventBox sendEventBox = new EventBox();
			sendEventBox.ModifyBg(StateType.Normal, new Gdk.Color(0, 255, 0));
			sendEventBox.ModifyFg(StateType.Normal, new Gdk.Color(0, 255, 0));
            sendEventBox.WidthRequest = ViewUtils.scale(90);
            sendEventBox.HeightRequest = ViewUtils.scaleHeight(90);
			
			EventBox cancelEventBox = new EventBox();
			cancelEventBox.ModifyBg(StateType.Normal, new Gdk.Color(255, 0, 0));
			cancelEventBox.ModifyFg(StateType.Normal, new Gdk.Color(255, 0, 0));
            cancelEventBox.WidthRequest = ViewUtils.scale(90);
            cancelEventBox.HeightRequest = ViewUtils.scaleHeight(90);
			
            Fixed fixdd = new Fixed();
            fixdd.WidthRequest = ViewUtils.scale(190);
            fixdd.HeightRequest = ViewUtils.scaleHeight(100);
			sendEventBox.Add(GTKViewUtils.GenerateImage(Constant.PathImageDelivery + "man.png", ViewUtils.scale(70), ViewUtils.scaleHeight(70)));
			cancelEventBox.Add(GTKViewUtils.GenerateImage(Constant.PathImageDelivery + "cancel.png", ViewUtils.scale(70), ViewUtils.scaleHeight(70)));
			fixdd.Put(sendEventBox, 0, 0);
			fixdd.Put(cancelEventBox, sendEventBox.WidthRequest, 0);
			
			Label sendLabel = new Label("Enviar");
			sendLabel.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
			sendLabel.ModifyFont(Pango.FontDescription.FromString("Bold"));

			fixdd.Put(sendLabel, 28, 70);
			
			Label cancelLabel = new Label("Cancelar");
			cancelLabel.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			cancelLabel.ModifyFont(Pango.FontDescription.FromString("Bold"));
			fixdd.Put(cancelLabel, sendEventBox.WidthRequest, 70);
			
			// Send switches the item selection to payment page 1002 and prepares a NEW delivery
			// for this terminal. Nothing is written yet. A handler is added to
			// CloseAccountForDelivery, and the delivery is saved only when that delegate is
			// invoked with the closed account's document data.
			sendEventBox.ButtonReleaseEvent += delegate(object o, ButtonReleaseEventArgs args) {
                
                try
                {

						ItemsSelectionWT.GetInstance().PAG_N("1002");

						DeliveryBE deliveryBE = new DeliveryBE();
						
						string costumerId = "";
						// With no customer on the form, the customer and Id come from the selected
						// expedition, so a reopened delivery is updated instead of inserted. No
						// selection throws and goes to the catch below.
						if (deliveryCustomer == null) {
							costumerId = deliveryExpeditionsDGL.GetSelectedDocument().CustomerId;
							deliveryBE.Id = deliveryExpeditionsDGL.GetSelectedDocument().Id;
						} else {
							costumerId = deliveryCustomer.KeyId;
						}
						deliveryBE.CustomerId = costumerId;

						deliveryBE.TerminalId = IniFile.Terminal;
						deliveryBE.CreationDate = Function.GetSessionDateTime();
						deliveryBE.CloseDate = null;
						deliveryBE.Status = (int)DeliveryStates.NEW;
                        deliveryBE.EmployeeId = employeeId;
                        
                     
                        // Called with the closed document's number, type, series and total. The
                        // row is written through the same database context passed in, as an update
                        // when an Id came from an existing expedition and an insert otherwise. The
                        // module then unregisters itself and destroys both windows.
                        CloseAccountForDelivery += delegate(DbUniversal dbContext, int documentNumber, int documentTypeId, int serieId, decimal total){
                           
                            deliveryBE.DocumentNumber = documentNumber;
                            deliveryBE.DocumentTypeId = documentTypeId;
                            deliveryBE.SerieId = serieId;
                            deliveryBE.Total = total;


                            OldDeliveryProvider deliveryProvider = new OldDeliveryProvider(dbContext);
                            
						    if (deliveryBE.Id > 0)
                            {
							
							    deliveryProvider.Update(deliveryBE);
                            }
                            else
                            {
						
							    deliveryProvider.Insert(deliveryBE);
						    }
   

							
							ItemsSelectionWT.GetInstance().DeliveryModuleDG = null;
							minimizedWindow.Destroy();
							Destroy();
                        };
						

				}
				catch (Exception ex) 
                {
					// On failure the error is shown over the main window and the module is torn
					// down without saving a delivery.
					MessageDG.ShowError(mainWindow, Constant.ApplicationName, ex.Message);
					ItemsSelectionWT.GetInstance().DeliveryModuleDG = null;
					minimizedWindow.Destroy();
					Destroy();
				}
				// The popup is only hidden here; it is destroyed by the account-close callback or
				// the failure path.
				minimizedWindow.HideAll();
			};
			// Cancel clears the delivery board, sends the item selection back to page 1 and board
			// 1, unregisters the module, and destroys both the delivery window and the popup. The
			// popup is reached as the event box's parent's parent: the box sits in a Fixed inside
			// that window.
			cancelEventBox.ButtonPressEvent += delegate(object o, ButtonPressEventArgs args) {
				
				deleteDeliveryTableData();

				ItemsSelectionWT.GetInstance().PAG_N("1");
				ItemsSelectionWT.GetInstance().MESA_N("1");
				ItemsSelectionWT.GetInstance().DeliveryModuleDG = null;
				
                Destroy();
                ((o as EventBox).Parent.Parent as Window).Destroy();
			};
			minimizedWindow.Add(fixdd);
			sendLabel.ShowAll();
			minimizedWindow.ShowAll();
		}
        
		// Graphic Related
        private void UIInitialize()
        {
            // Designed at 1024 by 768. Every size and position passes through ViewUtils.scale or
            // scaleHeight, so the layout follows the screen.
            int width  = 1024;
            int height = 768;

            WidthRequest = ViewUtils.scale(width);
            HeightRequest = ViewUtils.scaleHeight(height);
            Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;

            // Initialize each screen component of the delivery module
			fxdMainLayer.WidthRequest = ViewUtils.scale(width);
			fxdMainLayer.HeightRequest = ViewUtils.scaleHeight(height);
            
			deliveryExpeditionsDGL.WidthRequest = ViewUtils.scale(350);
			deliveryExpeditionsDGL.HeightRequest = ViewUtils.scaleHeight(380);
			deliveryExpeditionsDGL.SetTextFixedHeight(3);
            deliveryExpeditionsDGL.SetTextFont("Bold 10");
            deliveryExpeditionsDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));

			deliveryDeliverysDGL.WidthRequest = ViewUtils.scale(350);
			deliveryDeliverysDGL.HeightRequest = ViewUtils.scaleHeight(380);
			deliveryDeliverysDGL.SetTextFixedHeight(3);
            deliveryDeliverysDGL.SetTextFont("Bold 10");
            deliveryDeliverysDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));
			
            // The notebook holds the two queue grids created in DataInitialize, so this must run
            // after that method.
            deliveryStatusSeparator = new Notebook();
            deliveryStatusSeparator.CanFocus = true;
            deliveryStatusSeparator.Name = "notebook2";
            deliveryStatusSeparator.CurrentPage = 0;
            deliveryStatusSeparator.BorderWidth = 3;
            deliveryStatusSeparator.WidthRequest = ViewUtils.scale(350);
            deliveryStatusSeparator.HeightRequest = ViewUtils.scaleHeight(380);
            deliveryStatusSeparator.Add(deliveryExpeditionsDGL);
            deliveryStatusSeparator.SetTabLabel(deliveryExpeditionsDGL, new Label(Language.Translate(13510)){HeightRequest = ViewUtils.scaleHeight(30),WidthRequest = ViewUtils.scale(157)});
			
            deliveryStatusSeparator.Add(deliveryDeliverysDGL);
            deliveryStatusSeparator.SetTabLabel(deliveryDeliverysDGL, new Label(Language.Translate(13511)){HeightRequest = ViewUtils.scaleHeight(30),WidthRequest = ViewUtils.scale(159)});

			handlingItemsDGL.WidthRequest = ViewUtils.scale(350);
			handlingItemsDGL.HeightRequest = ViewUtils.scaleHeight(380);
			handlingItemsDGL.SetTextFixedHeight(3);
            handlingItemsDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));

			deliveryEmployeesDGL.WidthRequest = ViewUtils.scale(350);
			deliveryEmployeesDGL.HeightRequest = ViewUtils.scaleHeight(380);
			deliveryEmployeesDGL.SetTextFixedHeight(3);
            deliveryEmployeesDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));
            
            // Assemble the delivery screen components inside its main layer - fxdMainLayer
            SkinUtilsUI.Background.SetFixedBackgroundColor(fxdMainLayer, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            fxdMainLayer.Put(GTKViewUtils.GenerateImage(Constant.PathImageDelivery + "background.png", ViewUtils.scale(1024), ViewUtils.scaleHeight(768)), 0, 0);
            // The notebook, the fee grid and the courier grid share one position, and
            // ShowDeliveryWindow keeps only the notebook visible between steps.
            fxdMainLayer.Put(deliveryStatusSeparator, ViewUtils.scale(650), ViewUtils.scaleHeight(175));
			fxdMainLayer.Put(handlingItemsDGL, ViewUtils.scale(650), ViewUtils.scaleHeight(175));
            fxdMainLayer.Put(deliveryEmployeesDGL, ViewUtils.scale(650), ViewUtils.scaleHeight(175));
			
			// Create Delivery labels
			lblCustomer.ModifyFont(Pango.FontDescription.FromString("Bold"));
			lblTaxValue.ModifyFont(Pango.FontDescription.FromString("Bold"));
			lblProductList.ModifyFont(Pango.FontDescription.FromString("Bold"));
			lblDeliverEmployee.ModifyFont(Pango.FontDescription.FromString("Bold"));

			
			lblCustomer.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
			lblTaxValue.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
			lblProductList.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));
			lblDeliverEmployee.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));

			// Initial state matches a null customer: a customer prompt and blank labels for the
			// later steps.
			lblCustomer.Text = Language.Translate(13503);
			lblTaxValue.Text = "";
			lblProductList.Text = "";
			lblDeliverEmployee.Text = "";

			fxdMainLayer.Put(lblCustomer, ViewUtils.scale(85) , ViewUtils.scaleHeight(205));
			fxdMainLayer.Put(lblTaxValue, ViewUtils.scale(85) , ViewUtils.scaleHeight(305));
			fxdMainLayer.Put(lblProductList, ViewUtils.scale(85) , ViewUtils.scaleHeight(415));
			fxdMainLayer.Put(lblDeliverEmployee, ViewUtils.scale(85) , ViewUtils.scaleHeight(520));

			CreateStaticWidgets();
        }

        private void CreateStaticWidgets()
        {
			// Replaces the label created by the field initializer, so only this new label is
			// placed and later retitled.
			lblCreateDelivery = new Label();
			Label lblCreateEmployee = new Label();
			lblCreateDelivery.ModifyFont(Pango.FontDescription.FromString("Bold"));
			lblDeliveryStatus.ModifyFont(Pango.FontDescription.FromString("Bold"));
			lblCreateEmployee.ModifyFont(Pango.FontDescription.FromString("Bold"));
			
			lblCreateDelivery.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			lblDeliveryStatus.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			lblCreateEmployee.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));

			lblDeliveryStatus.Text = Language.Translate(13504);
			lblCreateDelivery.Text = Language.Translate(13502);
			lblCreateEmployee.Text = "";
			
            lblCreateDelivery.ModifyFont(Pango.FontDescription.FromString("Bold 30"));
			fxdMainLayer.Put(lblCreateDelivery, ViewUtils.scale(46), ViewUtils.scaleHeight(140));
            fxdMainLayer.Put(lblDeliveryStatus, ViewUtils.scale(654), ViewUtils.scaleHeight(140));
            fxdMainLayer.Put(lblCreateEmployee, ViewUtils.scale(28), ViewUtils.scaleHeight(350));
			
			// Delivery Selection buttons
			
			btnCustomer = GenerateButtonForStep(GTKViewUtils.GenerateImage(Constant.PathImageDelivery + "customer.png", 26, 26));
			
			btnCustomer.WidthRequest = ViewUtils.scale(65);
			btnCustomer.HeightRequest = ViewUtils.scaleHeight(60);
			fxdMainLayer.Put(btnCustomer, ViewUtils.scale(550) , ViewUtils.scaleHeight(180));
			
			btnServiceTax = GenerateButtonForStep(GTKViewUtils.GenerateImage(Constant.PathImageDelivery + "car.png", 26, 26));

			
			btnServiceTax.WidthRequest = ViewUtils.scale(65);
			btnServiceTax.HeightRequest = ViewUtils.scaleHeight(60);
			fxdMainLayer.Put(btnServiceTax, ViewUtils.scale(550) , ViewUtils.scaleHeight(282));
			
			btnServiceProducts = GenerateButtonForStep(GTKViewUtils.GenerateImage(Constant.PathImageDelivery + "items.png", 26,26));

			
			btnServiceProducts.WidthRequest = ViewUtils.scale(65);
			btnServiceProducts.HeightRequest = ViewUtils.scaleHeight(60);
			fxdMainLayer.Put(btnServiceProducts, ViewUtils.scale(550) , ViewUtils.scaleHeight(391));
			
			btnServiceDeliveryEmployee = GenerateButtonForStep(GTKViewUtils.GenerateImage(Constant.PathImageDelivery + "bike.png", 26, 26));

			
			btnServiceDeliveryEmployee.WidthRequest = ViewUtils.scale(65);
			btnServiceDeliveryEmployee.HeightRequest = ViewUtils.scaleHeight(60);
			fxdMainLayer.Put(btnServiceDeliveryEmployee, ViewUtils.scale(388) , ViewUtils.scaleHeight(500));
			
			btnSend = GenerateButtonForStep(GTKViewUtils.GenerateImage(Constant.PathImageDelivery + "send.png", 43, 26));
			
			btnSend.WidthRequest = ViewUtils.scale(130);
			btnSend.HeightRequest = ViewUtils.scaleHeight(60);
			fxdMainLayer.Put(btnSend, ViewUtils.scale(487) , ViewUtils.scaleHeight(500));
			
			// Static Buttons
            btnClose = new XDctrButtonWT();
            btnClose.Text = Language.Translate(13506);
			

			btnClose.WidthRequest = ViewUtils.scale(85);
			btnClose.HeightRequest = ViewUtils.scaleHeight(67);
			fxdMainLayer.Put(btnClose, ViewUtils.scale(645) , ViewUtils.scaleHeight(595));
			
            btnView = new XDctrButtonWT();
            btnView.Text = Language.Translate(13507);

			btnView.WidthRequest = ViewUtils.scale(85);
			btnView.HeightRequest = ViewUtils.scaleHeight(67);
			fxdMainLayer.Put(btnView, ViewUtils.scale(730) , ViewUtils.scaleHeight(595));
			
            btnRefresh = new XDctrButtonWT();
            btnRefresh.Text = Language.Translate(27);

			
			btnRefresh.WidthRequest = ViewUtils.scale(85);
			btnRefresh.HeightRequest = ViewUtils.scaleHeight(67);
			fxdMainLayer.Put(btnRefresh, ViewUtils.scale(835) , ViewUtils.scaleHeight(595));
			
            btnPrintDelivery = new XDctrButtonWT();
            btnPrintDelivery.Text = Language.Translate(36);
		
			btnPrintDelivery.WidthRequest = ViewUtils.scale(82);
			btnPrintDelivery.HeightRequest = ViewUtils.scaleHeight(67);
			
			fxdMainLayer.Put(btnPrintDelivery, ViewUtils.scale(920) , ViewUtils.scaleHeight(595));
			
			// Invisible hotspot at the bottom right that closes the module when released.
			EventBox backEventBox = new EventBox();
			
			backEventBox.VisibleWindow = false;
			backEventBox.WidthRequest = ViewUtils.scale(64);
			backEventBox.HeightRequest = ViewUtils.scaleHeight(68);
			backEventBox.ButtonReleaseEvent += delegate(object o, ButtonReleaseEventArgs args) {
				
				CloseDeliveryModule();
			};
			fxdMainLayer.Put(backEventBox, ViewUtils.scale(960) , ViewUtils.scaleHeight(700));
			
			// Invisible hotspot at the bottom left that opens the fee-group configuration window.
			EventBox configurationPaneButton = new EventBox();
			configurationPaneButton.VisibleWindow = false;
			configurationPaneButton.WidthRequest = ViewUtils.scale(100);
			configurationPaneButton.HeightRequest = ViewUtils.scaleHeight(75);
			
			configurationPaneButton.ButtonPressEvent += delegate(object o, ButtonPressEventArgs args) {
				
				openDeliveryConfigurationWindow();
			};
			fxdMainLayer.Put(configurationPaneButton, ViewUtils.scale(14), ViewUtils.scaleHeight(695));
			
            Button historyButton = new Button("Historico");
            historyButton.HeightRequest = ViewUtils.scaleHeight(37);
           
            SkinUtilsUI.Font.SetLabelsFont(new []{ lblDeliveryStatus, lblCreateDelivery }, true, SkinUtilsUI.Font.FontSize.H3, false);
            SkinUtilsUI.Font.SetLabelsFont(new []{ lblCustomer, lblDeliverEmployee, lblProductList, lblCreateEmployee, lblTaxValue }, true, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            // Lists closed deliveries in a centered window with a close button. When the provider
            // returns null, an error is shown and the window is destroyed unshown.
            historyButton.Clicked += delegate(object sender, EventArgs e) {
				var windowCloaseDelivery = new Window("Historico");
				windowCloaseDelivery.BorderWidth = 10;
				windowCloaseDelivery.WidthRequest = ViewUtils.scale(400);
				windowCloaseDelivery.HeightRequest = ViewUtils.scaleHeight(400);
				windowCloaseDelivery.Decorated = false;
				windowCloaseDelivery.Parent = this;
				windowCloaseDelivery.TransientFor = this;
				windowCloaseDelivery.SetPosition(Gtk.WindowPosition.CenterAlways);
				windowCloaseDelivery.SetPosition(Gtk.WindowPosition.CenterAlways);
				
				VBox vboxCloaseDelivery = new VBox();
				var deliverysHistory = new OldDeliveryProvider().GetAllClosedDeliverys();
				
				if (deliverysHistory != null) {
					
					DataGridList<DeliveryBE> DeliveryHistoryDGL = new DataGridList<DeliveryBE>(deliverysHistory, Language.Translate(13505) + ",StatusDescription,left,100", "Min.,ElapsedTime,left,40", Language.Translate(13505) + ",CustomerName,left,70", "Motoboy,DeliveryEmployeeName,left,60");
					DeliveryHistoryDGL.WidthRequest = ViewUtils.scale(300);
					DeliveryHistoryDGL.HeightRequest = ViewUtils.scaleHeight(300);
					HBox deliveryHboxStatus = new HBox();
					deliveryHboxStatus.PackStart(DeliveryHistoryDGL);

					VBox buttonsDeliveryHBox2 = new VBox();
					buttonsDeliveryHBox2.BorderWidth = 10;
				    buttonsDeliveryHBox2.Homogeneous = false;
					Button detailSelectedButton = new Button("Detalhe");
					detailSelectedButton.HeightRequest = ViewUtils.scaleHeight(37);
					buttonsDeliveryHBox2.PackStart(detailSelectedButton);
					buttonsDeliveryHBox2.PackStart(new Fixed());
					deliveryHboxStatus.PackStart(buttonsDeliveryHBox2);

					vboxCloaseDelivery.PackStart(deliveryHboxStatus);

					Button closeButton = new Button(Language.Translate(25));
					closeButton.Clicked += delegate(object sender2, EventArgs e2) {
						
						windowCloaseDelivery.Destroy();
					};
					vboxCloaseDelivery.PackStart(closeButton);
					windowCloaseDelivery.Add(vboxCloaseDelivery);
					windowCloaseDelivery.ShowAll();
				} else {
					
					MessageDG.ShowError(Constant.ApplicationName, "Nao existem deliverys");
					windowCloaseDelivery.Destroy();
				}
			};

        }
        
        // Utility Methods
        public void CloseDeliveryModule()
        {
            
            // Clears the delivery board, unregisters from the item selection singleton and returns
            // it to the initial page and fixed board, using board 1 when the fixed board is 0.
            // Then destroys this window.
            deleteDeliveryTableData();
                        
            ItemsSelectionWT.GetInstance().DeliveryModuleDG = null;
            ItemsSelectionWT.GetInstance().PAG_N(GlobalVars.GlobalInitialPageNumber.ToString());
            ItemsSelectionWT.GetInstance().MESA_N(GlobalVars.GlobalFixedBoardNumber == 0 ? "1" : GlobalVars.GlobalFixedBoardNumber.ToString());
			
            this.Destroy();
        }
		
		#region Configuration Methods
		
		/// <summary>
		/// Lets the user pick the item group that holds delivery fees. Entries read
		/// "Id-Description". The saved group is inserted once more at the top and made active, so
		/// it appears twice in the list.
		/// </summary>
		private void openDeliveryConfigurationWindow()
        {
            Window windowConfiguration = new Window("Configuraçao do delivery");
            windowConfiguration.TypeHint = Gdk.WindowTypeHint.Utility;
            windowConfiguration.Decorated = false;
            windowConfiguration.Modal = true;
            windowConfiguration.BorderWidth = 5;
            windowConfiguration.SetPosition(WindowPosition.CenterAlways);
            windowConfiguration.TransientFor = this;
            windowConfiguration.Parent = this;
            windowConfiguration.WidthRequest = ViewUtils.scale(250);
            windowConfiguration.HeightRequest = ViewUtils.scaleHeight(170);
            
            VBox vbox = new VBox(false,5);
            Label taxFamilie = new Label("Familía de taxas de transporte:");
            taxFamilie.Xalign = 0;
            
            
            List<ItemGroupBE> groups = GlobalVars.GlobalListItemGroups;
            ComboBox cmbBox = new ComboBox(groups.Select(o => o.Id.ToString() + "-" + o.Description).ToArray());
            
            var savedGroup = groups.Where(o => o.Id == GlobalVars.GlobalXConfigBE.DeliveryTaxesGroupId).LastOrDefault();
            if(savedGroup != null)
            {
                cmbBox.InsertText(0,savedGroup.Id.ToString() + "-" + savedGroup.Description);
                cmbBox.Active = 0;
            }

            vbox.PackStart(taxFamilie);
            vbox.PackStart(cmbBox);
   
            XDctrButtonWT cancelButton = new XDctrButtonWT(ButtonType.Quaternary);
            cancelButton.BorderWidth = 5;
            cancelButton.Clicked += delegate(XDctrButtonWT sender) {
                
                windowConfiguration.Destroy();
            };
            
            XDctrButtonWT saveButton = new XDctrButtonWT(ButtonType.Secondary);
            saveButton.BorderWidth = 5;
            saveButton.Clicked += delegate(XDctrButtonWT sender) {
                // save new config
                var confHelper = new XConfigMemoryHelper();
                var conf = confHelper.Get(IniFile.ConfigID);
                // The id is the text before the first '-', e.g. "12-Taxas" gives 12. The config is
                // saved and the field updated.
                int selectedGroup = Int32.Parse(cmbBox.ActiveText.Split('-')[0]);
                conf.DeliveryTaxesGroupId = selectedGroup;
                confHelper.Save(conf,false);
                
                DeliveryTaxesGroupId = selectedGroup;
                
                windowConfiguration.Destroy();
                // The module is closed after saving, so the fee grid is rebuilt from the new group
                // the next time it opens.
                CloseDeliveryModule();
            };
            
            HBox hbox1 = new HBox(false,5);
            hbox1.PackStart(saveButton);
            hbox1.PackStart(cancelButton);
            
            Fixed fix = new Fixed();
            fix.WidthRequest = ViewUtils.scale(250);
            fix.HeightRequest = ViewUtils.scaleHeight(170);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, 250 , 170);
            
            vbox.BorderWidth = 10;
            
            vbox.HeightRequest = ViewUtils.scaleHeight(150);
            vbox.WidthRequest = ViewUtils.scale(235);
            vbox.PackStart(hbox1);
            fix.Put(vbox,0,0);
            
            windowConfiguration.Add(fix);
            
            cmbBox.HideAll();
            cmbBox.ShowAll();
            windowConfiguration.ShowAll();

        }
		#endregion

        /// <summary>
        /// Wraps an icon in a StepButton, which starts red (not ready).
        /// </summary>
        public StepButton GenerateButtonForStep(Gtk.Image icon)
        {
			return new StepButton(icon);
		}

		/// <summary>
		/// Button whose inner event box is painted green when its step is ready and red when it is
		/// not. The setter also stores the flag that step checks read.
		/// </summary>
		public class StepButton : Button
		{
            
                       
            private EventBox evtState;
			private bool isFunctionReady;

			public bool IsFunctionReady {
				get {
					return isFunctionReady;
				}

				set {
					if (value) {
						ModifyEventBoxColor(evtState, new Gdk.Color(0, 255, 0));
						isFunctionReady = true;
					} else {
						ModifyEventBoxColor(evtState, new Gdk.Color(255, 0, 0));
						isFunctionReady = false;
					}
					// Re-shows the box so the new color is drawn at once.
					evtState.ShowAll();
				}
			}


            /// <summary>
            /// Paints every widget state the same color, so hover, press or insensitivity never
            /// hide the ready or not-ready color.
            /// </summary>
            private void ModifyEventBoxColor(EventBox evt, Gdk.Color color)
            {
				evt.ModifyBg(StateType.Normal, color);
				evt.ModifyBg(StateType.Prelight, color);
				evt.ModifyBg(StateType.Selected, color);
				evt.ModifyBg(StateType.Insensitive, color);
				evt.ModifyBg(StateType.Active, color);

			}


			public StepButton (Gtk.Image icon) : base ()
            {
                base.WidthRequest = ViewUtils.scale(54);
                base.HeightRequest = ViewUtils.scaleHeight(33);

				evtState = new EventBox();
				// The colored box sits over the button, so a press on it is forwarded to Click and
				// Clicked handlers still fire.
				evtState.ButtonPressEvent += delegate(object a, ButtonPressEventArgs b) {
						Click();
				};
				ModifyEventBoxColor(evtState, new Gdk.Color(255, 0, 0));
				evtState.Add(icon);
				base.Add(evtState);	
				base.ShowAll();
			}
		}

		/// <summary>
		/// Collects the amounts reported by a successful cash machine transaction. Both stay zero
		/// if no success event arrives.
		/// </summary>
		private sealed class CashMachineOutput
		{
			public decimal delivered;
			public decimal exchange;

			internal void OnTransactionSuccess(object sender, CashMachineResponse response)
			{
				delivered = response.MoneyIn;
				exchange = response.MoneyOut;
			}
		}

        /// <summary>
        /// Loads everything the grids need. The fee group id is read from the global config first,
        /// because the fee item filter below depends on it. Open deliveries are split by status 0
        /// and 1, fee items are those in the group except Wine-type items, and couriers are
        /// employees flagged DeliveryMan.
        /// </summary>
        private void DataInitialize()
        {
            DeliveryTaxesGroupId = GlobalVars.GlobalXConfigBE.DeliveryTaxesGroupId;

            List<DeliveryBE> deliverys      = new OldDeliveryProvider().GetAllOpenDeliverys();
            deliveryExpeditionsDGL = new DataGridList<DeliveryBE>(deliverys.Where(o => o.Status == 0).ToList(),"Id,Id,left", "Estado,StatusDescription,left", "Min.,ElapsedTime,left", "Cliente,CustomerName,left");
            deliveryExpeditionsDGL.SetScrollBarPolicy(PolicyType.Automatic,PolicyType.Automatic);
            
            deliveryDeliverysDGL = new DataGridList<DeliveryBE>((deliverys.Where(o => o.Status == 1)).ToList(),"Id,Id,left", "Estado,StatusDescription,left", "Min.,ElapsedTime,right", "Cliente,CustomerName,left");
            deliveryDeliverysDGL.SetScrollBarPolicy(PolicyType.Automatic,PolicyType.Automatic);

            List<ItemBE> taxItems           = GlobalVars.GlobalListItemBE.Where(o => o.GroupId == DeliveryTaxesGroupId && o.ItemType != (int)ItemType.Wine).ToList();
            handlingItemsDGL                = new DataGridList<ItemBE>(taxItems, "Nome,Description", "Taxa,RetailPrice1Holder");

            List<UserBE> employees          = GlobalVars.GlobalListEmployee.Where(o => o.DeliveryMan).ToList();
            deliveryEmployeesDGL            = new DataGridList<UserBE>(employees,"Nome,Name");

            // Captured once when the window opens, so later employee changes on the main window do
            // not affect deliveries sent from this instance.
            employeeId = ItemsSelectionWT.GetInstance().mainWindow.GetCurrentEmployeeNumber();
        }
        #endregion
        #endregion
        
        
        #region Instance Fields

        /// <summary>
        /// Item group whose items count as delivery fees. It is read from global config in
        /// DataInitialize, changed by the configuration save, and used to recognise fee lines in
        /// the body lists.
        /// </summary>
        public int DeliveryTaxesGroupId;
        
        #endregion

        /// <summary>
        /// Deletes the delivery table data.
        /// </summary>
        private void deleteDeliveryTableData()
        {
            // Removes every line from the delivery board through the item selection singleton.
            ItemsSelectionWT.GetInstance().DELMESA(DeliveryBoardNumber);   
        }
        
        /// <summary>
        /// Constructor argument; "1" makes a paid close also close the module.
        /// </summary>
        private string _parameter;
        /// <summary>
        /// Signature for the account-close callback. It passes the database context and the closed
        /// document's number, type id, series id and total, so the delivery row can be written in
        /// that same context.
        /// </summary>
        public delegate void HandleCloseAccountForDelivery(RalnoRa.Data.DbUniversal dbContext, int documentNumber, int documentTypeId, int serieId, decimal total);
        /// <summary>
        /// Public delegate field that the send tile adds handlers to. The delivery is saved only
        /// when the code closing the account invokes it.
        /// </summary>
        public HandleCloseAccountForDelivery CloseAccountForDelivery;
        
    }
}
