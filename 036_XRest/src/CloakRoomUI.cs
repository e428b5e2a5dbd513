/*
 * A GTK pop-up window that lists the cloak room entries stored for one card number and lets the
 * operator add, deliver, cancel and transfer them. The constructor clones the current database and
 * builds both the manager and the provider on that clone, then builds the widgets, then calls
 * CleanUp. CleanUp reloads the list into the grid and sets which buttons are enabled. Each action
 * handler writes through the manager or provider and then calls CleanUp again, except transfer and
 * back, which close the window. Function keys, Delete and Escape run the same handlers, and most
 * of them only run when the matching button is sensitive.
 */
using System;
using Gtk;
using System.Collections.Generic;
using Gdk;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;
using RalnoRa.Utils.Printing;




namespace XRest
{
	public class CloakRoomUI :Gtk.Window
	{
		private Gtk.Window parent;
		private Gtk.Fixed fix;		
		/// <summary>
		/// buttonCancel is the Back button that closes the window, while buttonCancelPosition
		/// cancels the selected entry.
		/// </summary>
		private XDctrButtonWT buttonCancel, buttonFreePosition, buttonPosition, buttonTransfer, buttonCancelPosition, buttonDeliver, buttonDeliverAll;

		
		/// <summary>
		/// Both sizes are scaled once and reused for the window, the Fixed container, its
		/// background and the main VBox, so all four keep the same footprint.
		/// </summary>
		private int _winHeigth = ViewUtils.scaleHeight(400);
		private int _winWidth = ViewUtils.scale(1000);
		
		// LR
		private List<CloakRoomBE> _listCloakRoom;
		private LR_Business.CloakRoomManager _cloakRoomManager;
		private CloakRoomProvider _cloakRoomProvider;
		/// <summary>
		/// A value of zero or below is treated by CleanUp and OnButtonPositionClicked as having no
		/// table card, which disables or blocks the card-bound actions.
		/// </summary>
		private int _currentCardNumber;

		//List
		private DataGridList<CloakRoomBE> dataGrid;

		public CloakRoomUI(Gtk.Window parentWindow, int cardNumber) : base(Gtk.WindowType.Toplevel)
		{
			parent = parentWindow;

			// The clone gives this window its own database object, and the manager and provider
			// share it.
			RalnoRa.Data.DbUniversal db = Db.CurrentDatabase.Clone();
			_currentCardNumber = cardNumber;
			_cloakRoomManager = new LR_Business.CloakRoomManager(db);
			_cloakRoomProvider = new CloakRoomProvider(db);

			// The field has no initializer, so it is null here; CleanUp replaces it anyway, and
			// this only keeps it non-null until then.
			if (_listCloakRoom == null)
			{
				_listCloakRoom = new List<CloakRoomBE>();
			}

			// MyBuild has to run before CleanUp, because CleanUp writes to dataGrid and to the
			// button fields that MyBuild creates.
			MyBuild();
			
			CleanUp();
		}

		#region Build
		
		private void MyBuild()
		{
			// The window is undecorated, kept centred and set transient for the caller's window,
			// so the caller's window cannot be used to move or close it.
			this.TransientFor = parent;
			this.TypeHint = WindowTypeHint.Utility;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.Decorated = false;

			this.HeightRequest = _winHeigth;
			this.WidthRequest = _winWidth;

			this.DeleteEvent += OnDeleteEvent;
			this.KeyPressEvent += OnKeyPress;
											
			fix = new Fixed();
			fix.SetSizeRequest(_winWidth, _winHeigth);
			this.Add(fix);
            
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, _winWidth, _winHeigth);

			VBox vBox = new VBox(false, 6);
			vBox.BorderWidth = (uint) ViewUtils.scaleHeight(10);
			vBox.SetSizeRequest(_winWidth, _winHeigth);			
			fix.Put(vBox, 0, 0);


			// desenhar as abas
			NotebookXD notebook = new NotebookXD();
			notebook.BackgroundColor = notebook.SelectedTabColor;
			vBox.PackStart( notebook, true, true, 0);

			// aba - Chapelaria
			VBox vboxStatus = new VBox(false, 6);
			vboxStatus.BorderWidth = (uint) ViewUtils.scaleHeight(10);
			
			HBox hboxStatus = new HBox(false, 6);						
			// Each column string is split by commas into a header, a CloakRoomBE property name, an
			// alignment and, for the first three columns, a width.
			dataGrid = new DataGridList<CloakRoomBE> (new List<CloakRoomBE>(), new string[] {
				Language.Translate(102)+",Id,right,100",
			   	GlobalVars.GlobalTranslateConfigLangBE.Translate()+",CardNumber,center,100",
			   	Language.Translate(10152)+",TimeHolder,center,150", 
				Language.Translate(10325)+",EmployeeDescriptionHolder,left"
				}
            );
			dataGrid.SetSortableAndReordenable(true, true);
			// Activating a row turns on cancel and transfer even when CleanUp had disabled them,
			// for example for a card number of zero or below with an empty list.
			dataGrid.RowActivated += OnDataGridListRowActivated;
			hboxStatus.PackStart(dataGrid, true, true, 0);
			
			vboxStatus.PackStart(hboxStatus, true, true, 0);

			notebook.AddNewTab(Language.Translate(14087), null, vboxStatus); // Chapelaria

			// Finaliza montagem das abas
			
			HBox hbox = new HBox(false, 6);
			vBox.PackStart(hbox, false, false, 0);					
							
			buttonFreePosition = new XDctrButtonWT (ButtonType.Cozinha);
			buttonFreePosition.Text = Language.Translate(14089);
			buttonFreePosition.Clicked += OnButtonFreePositionClicked;
			buttonFreePosition.HeightRequest = ViewUtils.scale(45);
			hbox.PackStart(buttonFreePosition, false, false, 0);

			buttonPosition = new XDctrButtonWT (ButtonType.Cozinha);
			buttonPosition.Text = Language.Translate(14090);
			buttonPosition.Clicked += OnButtonPositionClicked;
			buttonPosition.HeightRequest = ViewUtils.scale(45);
			hbox.PackStart(buttonPosition, false, false, 0);

			buttonDeliverAll = new XDctrButtonWT (ButtonType.ImprimirProximo);
			buttonDeliverAll.Text = Language.Translate(14092);
			buttonDeliverAll.Clicked += OnButtonDeliverAllClicked;
			buttonDeliverAll.HeightRequest = ViewUtils.scale(45);
			hbox.PackStart(buttonDeliverAll, false, false, 0);

			buttonDeliver = new XDctrButtonWT (ButtonType.ImprimirProximo);
			buttonDeliver.Text = Language.Translate(14091);
			buttonDeliver.Clicked += OnButtonDeliverClicked;
			buttonDeliver.HeightRequest = ViewUtils.scale(45);
			hbox.PackStart(buttonDeliver, false, false, 0);
			
			buttonTransfer = new XDctrButtonWT (ButtonType.ChangeTable);
			buttonTransfer.Text = "[F9]" + Language.Translate(10005);
			buttonTransfer.Clicked += OnButtonTransferClicked;
			buttonTransfer.HeightRequest = ViewUtils.scale(45);
			hbox.PackStart(buttonTransfer, false, false, 0);

			buttonCancelPosition = new XDctrButtonWT (ButtonType.Cancel);
			buttonCancelPosition.Text = Language.Translate(21);
			buttonCancelPosition.Clicked += OnButtonCancelDeliverClicked;
			buttonCancelPosition.HeightRequest = ViewUtils.scale(45);
			hbox.PackStart(buttonCancelPosition, false, false, 0);
			
			// This empty Fixed expands to fill the free space, which pushes the Back button to the
			// far right.
			hbox.PackStart(new Fixed(), true, true, 0);
			
			buttonCancel = new XDctrButtonWT (ButtonType.Back);
			buttonCancel.Clicked += OnButtonCancelClicked;
			buttonCancel.HeightRequest = ViewUtils.scale(45);
			hbox.PackStart(buttonCancel, false, false, 0);
		}

		/// <summary>
		/// Each key passes a null button to its handler, and none of the handlers read that
		/// argument.
		/// </summary>
		protected void OnKeyPress(object o, Gtk.KeyPressEventArgs args)
		{
			switch (args.Event.Key)
			{
				case Gdk.Key.F5:
					if (buttonFreePosition.Sensitive)
					{
						OnButtonFreePositionClicked (null);
					}
					break;

				case Gdk.Key.F6:					
					if (buttonPosition.Sensitive)
					{
						OnButtonPositionClicked (null);
					}
					break;

				case Gdk.Key.F7:
					if (buttonDeliverAll.Sensitive)
					{
						OnButtonDeliverAllClicked (null);
					}					
					break;

				case Gdk.Key.F8:
					if (buttonDeliver.Sensitive)
					{
						OnButtonDeliverClicked (null);
					}
					break;

				case Gdk.Key.F9:
					if (buttonTransfer.Sensitive)
					{
						OnButtonTransferClicked (null);
					}
					break;

				// Both Delete keys run the cancel-entry handler.
				case Gdk.Key.KP_Delete:
				case Gdk.Key.Delete:
					if (buttonCancel.Sensitive)
					{
						OnButtonCancelDeliverClicked (null);
					}										
					break;
					
				// Escape has no sensitivity check, so it always closes the window.
				case Gdk.Key.Escape:
					OnButtonCancelClicked (null);								
					break;				
			}
		}

		private void OnDataGridListRowActivated(object o, Gtk.RowActivatedArgs args)
		{
			buttonCancelPosition.Sensitive = true;
			buttonTransfer.Sensitive = true;
		}

		#endregion

		#region CleanUp

		private void CleanUp()
		{			
			// A null result becomes an empty list, so the handlers can read Count and index the
			// list without a null check.
			_listCloakRoom = _cloakRoomProvider.GetAllForCard(_currentCardNumber) ?? new List<CloakRoomBE>();
	
			dataGrid.ModifyList(_listCloakRoom);
			
			// For example, card 0 with two stored entries enables only transfer and cancel, while
			// card 12 with no entries enables only the two position buttons.
			if (_currentCardNumber <= 0)  // lugares avulsos tratados aqui
			{
				buttonDeliver.Sensitive = false;
				buttonDeliverAll.Sensitive = false;
				buttonPosition.Sensitive = false;
				buttonFreePosition.Sensitive = false;
				
				if (_listCloakRoom.Count > 0) // em processo de entrega
				{
					buttonTransfer.Sensitive = true;
					buttonCancelPosition.Sensitive = true;
				}
				else // primeira vez
				{
					buttonTransfer.Sensitive = false;
					buttonCancelPosition.Sensitive = false;
				}
			}
			else // lugares de mesa tratados aqui
			{
				if (_listCloakRoom.Count == 0) // primeira vez
				{
					buttonDeliver.Sensitive = false;
					buttonDeliverAll.Sensitive = false;
					buttonPosition.Sensitive = true;
					buttonFreePosition.Sensitive = true;
					buttonTransfer.Sensitive = false;
					buttonCancelPosition.Sensitive = false;
				}
				else
				{
					buttonDeliver.Sensitive = true;
					buttonDeliverAll.Sensitive = true;
					buttonPosition.Sensitive = true;
					buttonFreePosition.Sensitive = true;
					buttonTransfer.Sensitive = true;
					buttonCancelPosition.Sensitive = true;
				}
			 }
		}
				

		#endregion
		 
		#region Eventos do UI

		/// <summary>
		/// If no row is selected, the first row is used; the user confirms with a Yes/No dialog
		/// that shows the entry Id, and CloakCancel then runs before the reload.
		/// </summary>
		protected void OnButtonCancelDeliverClicked (XDctrButtonWT button)
		{			
			if (_listCloakRoom.Count == 0) 
			{
				return;				
			}
			
			if (dataGrid.SelectedRow < 0) 
			{
				dataGrid.SelectedRow = 0;
			}
			
			CloakRoomBE cloakRoomBE = dataGrid.GetSelectedDocument();
			
			if (cloakRoomBE == null) 
			{
				return;
			}
			
			MessageDG.MessageResponse response = MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14095) + cloakRoomBE.Id + "?");
			if (response == MessageDG.MessageResponse.Yes)
			{
				_cloakRoomManager.CloakCancel (cloakRoomBE);
				CleanUp();
			}			
		}


		/// <summary>
		/// The selected entry, or the first row if none is selected, is deleted straight through
		/// the provider, with no confirmation.
		/// </summary>
		protected void OnButtonDeliverClicked (XDctrButtonWT button)
		{
			if (_listCloakRoom.Count == 0) 
			{
				return;
			}
			
			if (dataGrid.SelectedRow < 0) 
			{
				dataGrid.SelectedRow = 0;
			}
			
			CloakRoomBE cloakRoomBE = dataGrid.GetSelectedDocument();
			_cloakRoomProvider.Delete(cloakRoomBE);

			CleanUp();
		}


		protected void OnButtonDeliverAllClicked (XDctrButtonWT button)
		{
			if (_listCloakRoom.Count == 0) 	{
				return;				
			}
			
			MessageDG.MessageResponse response = MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(14166));
			// Only a No answer stops the operation; any other response goes on to delete.
			if (response == MessageDG.MessageResponse.No)
			{
				return;
			}		
			
			// The list comes from GetAllForCard(_currentCardNumber), so the first entry's
			// CardNumber is the card whose entries are shown, and every entry of that card is
			// deleted.
			_cloakRoomProvider.DeleteAll(_listCloakRoom[0].CardNumber);

			CleanUp();
		}


		protected void OnButtonPositionClicked (XDctrButtonWT button)
		{
			XDctrNumericKeyboardWT dialog = new XDctrNumericKeyboardWT(this, "", false, "");
            // The number typed on the keypad dialog becomes the requested position id.
            int id = (int) dialog.Run();

			// base de dados
			int returnValidate = _cloakRoomProvider.ValidatePosition(id);
			
			// The checks run in order: a non-positive id, then a positive validation result, then
			// a negative one. If ValidatePosition returns 7, the message ends with " 7.".
			if (id <= 0)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14129));
					
				return;
				
			}
			else if (returnValidate > 0)
			{
				string codigoMesa = RalnoRa.Utils.GlobalVars.GlobalTranslateConfigLangBE.Translate();
				MessageDG.ShowExclamation(this, Constant.ApplicationName,  Language.Translate(14096,new string[]{codigoMesa}) + " " + returnValidate + ".");
				
				return;
			}
			else if (returnValidate < 0)
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14088));
				
				return;
			}
			
			// A position can only be recorded for a real card number, and this check comes before
			// the balance check.
			if (_currentCardNumber <= 0)
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(43274));

				return;
			}

			if (!CheckBalance ()) {
				return;
			}
		
			// The new entry takes the current card, the logged-in employee, the current local time
			// and the chosen id.
			CloakRoomBE cloakRoomBE = new CloakRoomBE();
			cloakRoomBE.CardNumber = _currentCardNumber;
			cloakRoomBE.EmployeeId = GlobalVars.GlobalEmployeeNumber;
			cloakRoomBE.SyncStamp = DateTime.Now;
			cloakRoomBE.Id = id;

			// If CloakIn throws, the exception is logged and an error is shown, and CleanUp still
			// runs so the grid matches what was stored.
			try
			{
				_cloakRoomManager.CloakIn (cloakRoomBE);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(14131));
			}
			
			
			
			CleanUp();		
		}


		protected void OnButtonFreePositionClicked (XDctrButtonWT button)
		{

			CloakRoomBE cloakRoomBE = new CloakRoomBE();
			// The card here comes from GlobalVars.GlobalBoardNumber, not from the constructor's
			// cardNumber, while CheckBalance below uses _currentCardNumber.
			cloakRoomBE.CardNumber = GlobalVars.GlobalBoardNumber;
			cloakRoomBE.EmployeeId = GlobalVars.GlobalEmployeeNumber;
			cloakRoomBE.SyncStamp = DateTime.Now;
			cloakRoomBE.Id = _cloakRoomProvider.GetFreePosition();

			// When GetFreePosition returns 0, no entry is created and no balance check runs.
			if (cloakRoomBE.Id == 0)
			{
				MessageDG.ShowExclamation (this, Constant.ApplicationName, Language.Translate(14093));
				return;
			}			
			
			if (!CheckBalance()) return;
			
			_cloakRoomManager.CloakIn (cloakRoomBE);

			CleanUp();
		}
		
		
		/// <summary>
		/// A transfer needs a selected entry and a target card typed on the keypad. The target must
		/// exist, must not have Status 2 and must differ from the entry's current card, and
		/// CloakTransfer must return true.
		/// </summary>
		protected void OnButtonTransferClicked (XDctrButtonWT button)
		{
			
			CloakRoomBE cloakRoomBE = dataGrid.GetSelectedDocument();
           
            if (cloakRoomBE == null)
            {
                return;
            }
			XDctrNumericKeyboardWT dialog = new XDctrNumericKeyboardWT(this, GlobalVars.GlobalTranslateConfigLangBE.Translate(), false, "");
            int cardNumber = (int) dialog.Run();

            if (cardNumber <= 0) 
            {
                return;
            }
            
            SaleZoneAreaObjectBE saleZoneAreaObjectBE = SaleZoneAreaObjectBO.GetInstance().DbSelect(cardNumber);
            // For example, with the selected entry on card 5, typing 5 is rejected even though
            // card 5 exists.
            if (saleZoneAreaObjectBE == null || (saleZoneAreaObjectBE != null && saleZoneAreaObjectBE.Status == 2) || cardNumber == cloakRoomBE.CardNumber)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14313));
                return;
            }

            if (!_cloakRoomManager.CloakTransfer(cloakRoomBE, saleZoneAreaObjectBE))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14313));
                return;
            }
            
            // A successful transfer closes the window without reloading the grid.
            OnDeleteEvent(this, null);
		}
		
		
		protected void OnButtonCancelClicked (XDctrButtonWT button)
		{
            if(GlobalVars.GlobalBoardNumber > 0)
            {
                // While a board number is set, ENVIA is called on a fresh database clone before
                // the window closes.
                ItemsSelectionWT.GetInstance().ENVIA(Db.CurrentDatabase.Clone(), GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal);
            }
			OnDeleteEvent(this, null);
		}
		
		
		/// <summary>
		/// This handles both the window-manager close and internal calls; the args are never read,
		/// so callers pass null.
		/// </summary>
		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			Destroy ();		
		}
		
		/// <summary>
		/// Returns true without any check when the card has no series discount or is not prepaid.
		/// Otherwise the balance has to be positive and must still cover the cloak item's
		/// tax-included price.
		/// </summary>
		private bool CheckBalance() {
			SeriesDiscountBE _seriesDiscountBE = TableManager.GetInstance().GetSeriesDiscountForTable(_currentCardNumber);
			
			//Verificar se a mesa é pré-paga
			if(_seriesDiscountBE == null || !_seriesDiscountBE.PrepaidCards) return true;		
			
			decimal balance = CheckingAccountCardsBO.GetInstance().GetBalance(_currentCardNumber);
			
			ItemBE cloakItem = this._cloakRoomManager.GetCloakItem();
			RalnoRa.Business.PriceTableManager _priceTable = new RalnoRa.Business.PriceTableManager();
			// The price is looked up from the series' price table for the cloak item's KeyId.
			RalnoRa.Entities.CommonStructures.PriceAndDiscounts _priceDiscount = _priceTable.GetPriceAndDiscounts(_seriesDiscountBE.Price, cloakItem.KeyId);
				
			//Validar se tem saldo
			if(balance > 0m) {
				if((balance - _priceDiscount.Prices.TaxIncludedPrice) < 0m) {
					MessageDG.ShowExclamation(this, Constant.ApplicationName,Language.Translate(14140));
					return false;
				}
			}
			else {
				MessageDG.ShowExclamation(this, Constant.ApplicationName,Language.Translate(14140));
				return false;
			}
						
			return true;		
		}
		#endregion		
		
	}
}
