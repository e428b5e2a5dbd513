/*
 * A modal dialog for editing seven general accounting keys, each stored as an EntityExportation
 * record. The constructor loads the general records from EntityExportationProvider.GetGeneral. It
 * copies each record's ExportKey into the entry whose AccountType string matches. Save accepts the
 * form only when all seven entries are non-empty. It then deletes the general records and writes
 * seven new ones, one per entry. Each new record uses the same name for XDKey and AccountType and
 * has Type "ContaPlusAccountsEnum". The config button opens ContaPlusRelationsUI over this window,
 * and exit destroys it.
 */
using System;
using System.Collections.Generic;
using Gtk;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace XRest
{
	public class ContaPlusGeneralConfigUI : Window
	{
		#region Attributes
		/// <summary>
		/// Each hb row pairs one lb label with one tx entry. Each entry holds the ExportKey of the
		/// record with the matching AccountType.
		/// </summary>
		VBox vbMain;
		HBox hbGeneralCustomer;
		HBox hbSalesAccount;
		HBox hbSalesReturnAccount;
		HBox hbServiceSaleAccount;
		HBox hbFreightSaleAccount;
		HBox hbTenderAccount;
		HBox hbSaleRetention;
		HBox hbMainButtons;
		Label lbGeneralCustomer;
		EntryXD txGeneralCustomer;
		Label lbSalesAccount;
		EntryXD txSalesAccount;
		Label lbSalesReturnAccount;
		EntryXD txSalesReturnAccount;
		Label lbServiceSaleAccount;
		EntryXD txServiceSaleAccount;
		Label lbFreightSaleAccount;
		EntryXD txFreightSaleAccount;
		Label lbTenderAccount;
		EntryXD txTenderAccount;
		Label lbSaleRetention;
		EntryXD txSaleRetention;
		XDctrButtonWT btSave;
        XDctrButtonWT btEntityConfig;
		XDctrButtonWT btExit;
		#endregion
		
		#region Constructor
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ContaPlusGeneralConfigUI"/> class.
		/// </summary>
		public ContaPlusGeneralConfigUI (Window parent) : base (WindowType.Toplevel)
		{
			List<EntityExportation> lstEntitesExportation;
			EntityExportationProvider clsEntitesProvider = new EntityExportationProvider();

			// If loading throws, the exception is swallowed and an empty list is used. The dialog
			// then opens with every entry blank and shows no message, and saving still works.
			try{
				lstEntitesExportation = clsEntitesProvider.GetGeneral();
			}
			catch(Exception)
			{
				lstEntitesExportation = new List<EntityExportation>();
			}


			Decorated = false;
			WindowPosition = WindowPosition.CenterAlways;
			TransientFor = parent;
			Modal = true;
			TypeHint = Gdk.WindowTypeHint.Dialog;

			Fixed fixedMain = new Fixed ();
			fixedMain.HeightRequest = ViewUtils.scaleHeight (350);
			fixedMain.WidthRequest = ViewUtils.scale (475);
            // The Fixed, its background and the main VBox all use the same scaled 475 by 350 size,
            // so they must be changed together.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedMain, ViewUtils.scale (475), ViewUtils.scaleHeight (350));
			Add (fixedMain);

			vbMain = new VBox ();
			vbMain.WidthRequest = ViewUtils.scale (475);
			vbMain.HeightRequest = ViewUtils.scaleHeight (350);
			// The border uses the width scale even though it pads all four sides.
			vbMain.BorderWidth = (uint)ViewUtils.scale (15);
			fixedMain.Put (this.vbMain, 0, 0);

			hbGeneralCustomer = new HBox ();

			lbGeneralCustomer = new Label ();
			lbGeneralCustomer.Xalign = 0;
			lbGeneralCustomer.Text = "Cliente General:";
			SkinUtilsUI.Font.SetLabelFont (lbGeneralCustomer);

			txGeneralCustomer = new EntryXD ();
			txGeneralCustomer.WidthRequest = ViewUtils.scale (200);

			hbGeneralCustomer.PackStart (lbGeneralCustomer, false, false, 0);
			// The label is packed at the start and the entry at the end, so every 200-unit entry
			// lines up along the right edge whatever the label's length.
			hbGeneralCustomer.PackEnd (txGeneralCustomer, false, false, 0);

			hbSalesAccount = new HBox ();

			lbSalesAccount = new Label ();
			lbSalesAccount.Xalign = 0;
			lbSalesAccount.Text = "Ventas Mercaderías:";
			SkinUtilsUI.Font.SetLabelFont (lbSalesAccount);

			txSalesAccount = new EntryXD ();
			txSalesAccount.WidthRequest = ViewUtils.scale (200);

			hbSalesAccount.PackStart (lbSalesAccount,false,false,0);
			hbSalesAccount.PackEnd (txSalesAccount,false,false,0);

			hbSalesReturnAccount = new HBox ();

			lbSalesReturnAccount = new Label ();
			lbSalesReturnAccount.Xalign = 0;
			lbSalesReturnAccount.Text = "Ventas (Devoluciones):";
			SkinUtilsUI.Font.SetLabelFont (lbSalesReturnAccount);

			txSalesReturnAccount = new EntryXD ();
			txSalesReturnAccount.WidthRequest = ViewUtils.scale (200);

			hbSalesReturnAccount.PackStart (lbSalesReturnAccount,false,false,0);
			hbSalesReturnAccount.PackEnd (txSalesReturnAccount,false,false,0);

			hbServiceSaleAccount = new HBox ();

			lbServiceSaleAccount = new Label ();
			lbServiceSaleAccount.Xalign = 0;
			lbServiceSaleAccount.Text = "Ventas Servicios:";
			SkinUtilsUI.Font.SetLabelFont (lbServiceSaleAccount);

			txServiceSaleAccount = new EntryXD ();
			txServiceSaleAccount.WidthRequest = ViewUtils.scale (200);

			hbServiceSaleAccount.PackStart (lbServiceSaleAccount,false,false,0);
			hbServiceSaleAccount.PackEnd (txServiceSaleAccount,false,false,0);

			hbFreightSaleAccount = new HBox ();

			lbFreightSaleAccount = new Label ();
			lbFreightSaleAccount.Xalign = 0;
			lbFreightSaleAccount.Text = "Portes (Ventas):";
			SkinUtilsUI.Font.SetLabelFont (lbFreightSaleAccount);

			txFreightSaleAccount = new EntryXD ();
			txFreightSaleAccount.WidthRequest = ViewUtils.scale (200);

			hbFreightSaleAccount.PackStart (lbFreightSaleAccount,false,false,0);
			hbFreightSaleAccount.PackEnd (txFreightSaleAccount,false,false,0);

			hbTenderAccount = new HBox ();

			lbTenderAccount = new Label ();
			lbTenderAccount.Xalign = 0;
			lbTenderAccount.Text = "Caja:";
			SkinUtilsUI.Font.SetLabelFont (lbTenderAccount);

			txTenderAccount = new EntryXD ();
			txTenderAccount.WidthRequest = ViewUtils.scale (200);

			hbTenderAccount.PackStart (lbTenderAccount,false,false,0);
			hbTenderAccount.PackEnd (txTenderAccount,false,false,0);

			hbSaleRetention = new HBox ();

			lbSaleRetention = new Label ();
			lbSaleRetention.Xalign = 0;
			lbSaleRetention.Text = "I.R.P.F. (Ventas):";
			SkinUtilsUI.Font.SetLabelFont (lbSaleRetention);

			txSaleRetention = new EntryXD ();
			txSaleRetention.WidthRequest = ViewUtils.scale (200);

			hbSaleRetention.PackStart (lbSaleRetention,false,false,0);
			hbSaleRetention.PackEnd (txSaleRetention,false,false,0);

			hbMainButtons = new HBox ();

            btEntityConfig = new XDctrButtonWT(ButtonType.Config);
            btEntityConfig.Text = "Configurar otras cuentas";
			btExit = new XDctrButtonWT (ButtonType.Exit);
			btSave = new XDctrButtonWT (ButtonType.Accept);

			var fixedButtons = new Fixed ();

            hbMainButtons.PackStart(btEntityConfig, false, false, 0);
            // This empty, expanding Fixed keeps the config button on the left and pushes exit and
            // save to the right.
            hbMainButtons.PackStart(fixedButtons, true, true, 0);
			// The 5 pixels of padding separate exit from save.
			hbMainButtons.PackStart (this.btExit, false, false, 5);
			hbMainButtons.PackStart (this.btSave, false, false, 0);

			// Rows packed with the default PackStart expand and share the spare height. The button
			// row is packed without expanding, so it keeps its natural height.
			vbMain.PackStart(hbGeneralCustomer);
			vbMain.PackStart(hbSalesAccount);
			vbMain.PackStart(hbSalesReturnAccount);
			vbMain.PackStart(hbServiceSaleAccount);
			vbMain.PackStart(hbFreightSaleAccount);
			vbMain.PackStart(hbTenderAccount);
			vbMain.PackStart(hbSaleRetention);
			vbMain.PackStart(hbMainButtons, false, false, 0);

            btEntityConfig.Clicked += ConfigClicked;
			btExit.Clicked += ExitClicked;
			btSave.Clicked += SaveClicked;

			// Record order matters only for duplicates. If two records share an AccountType, the
			// later one overwrites the earlier text. Records with any other AccountType are
			// ignored, and a missing type leaves its entry empty.
			for(int i = 0; i< lstEntitesExportation.Count;i++)
			{
				if(lstEntitesExportation[i].AccountType == "GeneralCustomer") {
					this.txGeneralCustomer.Text = lstEntitesExportation[i].ExportKey;
				}
				else if(lstEntitesExportation[i].AccountType == "GeneralSalesAccount") {
					this.txSalesAccount.Text = lstEntitesExportation[i].ExportKey;
				}
				else if(lstEntitesExportation[i].AccountType == "GeneralSalesReturnAccount") {
					this.txSalesReturnAccount.Text = lstEntitesExportation[i].ExportKey;
				}
				else if(lstEntitesExportation[i].AccountType == "ServiceSaleAccount") {
					this.txServiceSaleAccount.Text = lstEntitesExportation[i].ExportKey;
				}
				else if(lstEntitesExportation[i].AccountType == "FreightSaleAccount") {
					this.txFreightSaleAccount.Text = lstEntitesExportation[i].ExportKey;
				}
				else if(lstEntitesExportation[i].AccountType == "TenderAccount") {
					this.txTenderAccount.Text = lstEntitesExportation[i].ExportKey;
				}
				else if(lstEntitesExportation[i].AccountType == "SaleRetention") {
					this.txSaleRetention.Text = lstEntitesExportation[i].ExportKey;
				}
			}

			ShowAll ();
		}
		#endregion

		#region Buttons Events
		
		/// <summary>
		/// Saves the clicked.
		/// </summary>
		void SaveClicked (XDctrButtonWT button)
		{
			// The check uses IsNullOrEmpty, so an entry holding only spaces passes and is saved as
			// typed.
			if(!String.IsNullOrEmpty(this.txGeneralCustomer.Text) && 
				!String.IsNullOrEmpty(this.txSalesAccount.Text) &&
				!String.IsNullOrEmpty(this.txSalesReturnAccount.Text) &&
				!String.IsNullOrEmpty(this.txServiceSaleAccount.Text) &&
				!String.IsNullOrEmpty(this.txFreightSaleAccount.Text) &&
				!String.IsNullOrEmpty(this.txTenderAccount.Text) &&
				!String.IsNullOrEmpty(this.txSaleRetention.Text))
			{
				try
				{

					EntityExportationProvider clsEntityExportationProvider = new EntityExportationProvider();
					// Every general record is deleted first and the seven are then written again.
					// If a Save throws, the catch runs at once and the records after it are not
					// written.
					clsEntityExportationProvider.DeleteGeneral();	

					EntityExportation clsEntityExportation = new EntityExportation();
					clsEntityExportation.XDKey = "GeneralCustomer";
					clsEntityExportation.ExportKey = this.txGeneralCustomer.Text;
					clsEntityExportation.Type = "ContaPlusAccountsEnum";
					// These AccountType strings must match the ones tested in the constructor's
					// loop, or a saved value will not reappear the next time the dialog opens.
					clsEntityExportation.AccountType = "GeneralCustomer";
					clsEntityExportationProvider.Save(clsEntityExportation , true);

					EntityExportation clsEntityExportation2 = new EntityExportation();
					clsEntityExportation2.XDKey = "GeneralSalesAccount";
					clsEntityExportation2.ExportKey = this.txSalesAccount.Text;
					clsEntityExportation2.Type = "ContaPlusAccountsEnum";
					clsEntityExportation2.AccountType = "GeneralSalesAccount";
					clsEntityExportationProvider.Save(clsEntityExportation2 , true);

					EntityExportation clsEntityExportation3 = new EntityExportation();
					clsEntityExportation3.XDKey = "GeneralSalesReturnAccount";
					clsEntityExportation3.ExportKey = this.txSalesReturnAccount.Text;
					clsEntityExportation3.Type = "ContaPlusAccountsEnum";
					clsEntityExportation3.AccountType = "GeneralSalesReturnAccount";
					clsEntityExportationProvider.Save(clsEntityExportation3 , true);

					EntityExportation clsEntityExportation4 = new EntityExportation();
					clsEntityExportation4.XDKey = "ServiceSaleAccount";
					clsEntityExportation4.ExportKey = this.txServiceSaleAccount.Text;
					clsEntityExportation4.Type = "ContaPlusAccountsEnum";
					clsEntityExportation4.AccountType = "ServiceSaleAccount";
					clsEntityExportationProvider.Save(clsEntityExportation4 , true);

					EntityExportation clsEntityExportation5 = new EntityExportation();
					clsEntityExportation5.XDKey = "FreightSaleAccount";
					clsEntityExportation5.ExportKey = this.txFreightSaleAccount.Text;
					clsEntityExportation5.Type = "ContaPlusAccountsEnum";
					clsEntityExportation5.AccountType = "FreightSaleAccount";
					clsEntityExportationProvider.Save(clsEntityExportation5 , true);

					EntityExportation clsEntityExportation6 = new EntityExportation();
					clsEntityExportation6.XDKey = "TenderAccount";
					clsEntityExportation6.ExportKey = this.txTenderAccount.Text;
					clsEntityExportation6.Type = "ContaPlusAccountsEnum";
					clsEntityExportation6.AccountType = "TenderAccount";
					clsEntityExportationProvider.Save(clsEntityExportation6 , true);

					EntityExportation clsEntityExportation7 = new EntityExportation();
					clsEntityExportation7.XDKey = "SaleRetention";
					clsEntityExportation7.ExportKey = this.txSaleRetention.Text;
					clsEntityExportation7.Type = "ContaPlusAccountsEnum";
					clsEntityExportation7.AccountType = "SaleRetention";
					clsEntityExportationProvider.Save(clsEntityExportation7 , true);

					// Reached only after all seven Save calls have returned.
					MessageDG.ShowSuccess( this , RalnoRa.Utils.Constant.ApplicationName, Language.Translate(14311));
				}
				catch(Exception ex)
				{
					// The failure message is shown before the exception is logged. The window
					// stays open with the user's input intact.
					MessageDG.ShowExclamation(this , RalnoRa.Utils.Constant.ApplicationName, Language.Translate(14312));
					Log.Write(ex);
				}
			}
			else
			{
				// Shown when any entry is empty. In that case nothing is deleted or saved.
				MessageDG.ShowExclamation(this , RalnoRa.Utils.Constant.ApplicationName, Language.Translate(14050));
			}
		}
		
		/// <summary>
		/// Exits the clicked.
		/// </summary>
		void ExitClicked (XDctrButtonWT button)
		{
			// Closes the dialog and discards any edits that were not saved.
			Destroy ();
		}
        
        /// <summary>
        /// Configs the clicked.
        /// </summary>
        void ConfigClicked (XDctrButtonWT button)
        {
            // The new window gets this dialog as its parent. No reference to it is kept, so this
            // class does not interact with it afterwards.
            new ContaPlusRelationsUI(this);
        }
		#endregion
	}
}
