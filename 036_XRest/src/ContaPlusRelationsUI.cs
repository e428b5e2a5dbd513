/*
 * Shows a modal, undecorated dialog for editing the stored pairs of XD key and export key for each
 * entity type and account type. The constructor loads every row through EntityExportationProvider,
 * swaps each stored type name for its display label, and lists the rows in a grid. Adding and
 * removing only change the grid and stage rows in addedList or removedList. Nothing reaches the
 * provider until SaveClicked, which deletes the staged removals, then saves the staged additions,
 * turning labels back into stored type names.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using RalnoRa;

namespace XRest
{
	public class ContaPlusRelationsUI : Gtk.Window
	{
		private VBox vbMain;
		private VBox vbFields;
		private HBox hbFieldsSpacer;
		private Fixed fxFieldsSpacer;
		private HBox hbMainButtons;
		private Fixed fxButtonsSpacer;

		private HBox hbType;
		private HBox hbXDKey;
		private HBox hbExportKey;

		/// <summary>
		/// Every loaded row, handed to the grid; after the constructor its Type holds the display
		/// label, not the stored name.
		/// </summary>
		private List<EntityExportation> entityList = new List<EntityExportation>();
		/// <summary>
		/// Rows already stored that the user removed, kept until the next save deletes them.
		/// </summary>
		private List<EntityExportation> removedList = new List<EntityExportation>();
		/// <summary>
		/// Rows added in this session and not yet saved; RemoveClicked checks this list to tell an
		/// unsaved row from a stored one.
		/// </summary>
		private List<EntityExportation> addedList = new List<EntityExportation>();

		/// <summary>
		/// Maps a display label to the stored type name, which is the entity class name. The
		/// constructor reads it from value to key, and SaveClicked reads it from key to value.
		/// </summary>
		private Dictionary<string, string> dicEntityTranslation;

		private DataGridList<EntityExportation> grEntityList;

		private Gtk.Label lbType;
		private ComboBoxXD cbEntityType;

		private Gtk.Label lbXDKey;
		private Gtk.Label lbExportKey;

		private EntryXD txXDKey;
		private EntryXD txExportKey;

		private XDctrButtonWT btAddEntity;
		private XDctrButtonWT btRemoveEntity;

		private XDctrButtonWT btSave;
		private XDctrButtonWT btExit;

		public ContaPlusRelationsUI(Gtk.Window parent) : 
				base(global::Gtk.WindowType.Toplevel)
		{
			// These labels fill the combo box and must match the dictionary keys, because
			// AddClicked stores the chosen label as Type and SaveClicked looks it up.
			string[] entityTypes = { "Cliente","Articulo","Tipo de Pago", "Impuesto" };

			dicEntityTranslation = new Dictionary<string, string>();
			dicEntityTranslation.Add("Cliente", typeof(Entity).Name);
			dicEntityTranslation.Add("Articulo", typeof(ItemBE).Name);
			dicEntityTranslation.Add("Tipo de Pago", typeof(PaymentTypeBE).Name);
			dicEntityTranslation.Add("Impuesto", typeof(XConfigTaxesBE).Name);
			
			RalnoRa.Data.EntityExportationProvider entityExportationProvider = new RalnoRa.Data.EntityExportationProvider();
			entityList = entityExportationProvider.GetAll();
			// Reverse lookup by value. A row whose stored type matches no entry keeps its stored
			// name, and the try/catch stops an error on one row from ending the load.
			for(int iterator = 0; iterator < entityList.Count; iterator ++) 
			{
				try 
				{
					foreach (KeyValuePair<string, string> entry in dicEntityTranslation) 
					{
						if (entry.Value == entityList[iterator].Type) 
						{
							entityList[iterator].Type = entry.Key;
							break;
						}
					}
				} catch (Exception)
				{
				}
			}

			this.Decorated = false;
			this.WindowPosition = global::Gtk.WindowPosition.CenterAlways;
			this.TransientFor = parent;
			this.Modal = true;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;

			Fixed fxMain = new Fixed();
			fxMain.HeightRequest = ViewUtils.scaleHeight(600);
			fxMain.WidthRequest = ViewUtils.scale(800);

			SkinUtilsUI.Background.SetFixedBackgroundColor(fxMain,ViewUtils.scale(800),ViewUtils.scaleHeight(600));
			this.Add(fxMain);

			vbMain = new VBox();
			vbMain.WidthRequest = ViewUtils.scale(800);
			vbMain.HeightRequest = ViewUtils.scaleHeight(600);
			vbMain.BorderWidth = (uint)ViewUtils.scale(15);
			fxMain.Put(vbMain,0,0);

			// Each spec string pairs a column header with the EntityExportation property shown
			// under it.
			grEntityList = new DataGridList<EntityExportation>(entityList,
				(string[])(new string[] { "Tipo,Type,left,120",
					"Cuenta,AccountType,left,150",
					"XD,XDKey,left,100",
					"Exportación,ExportKey,left" }));
			grEntityList.HeightRequest = ViewUtils.scaleHeight(400);
			vbMain.PackStart(grEntityList);

			hbFieldsSpacer = new HBox();
			vbFields = new VBox();
			vbFields.WidthRequest = ViewUtils.scale(400);

			hbType = new HBox();
			lbType = new Gtk.Label("Tipo:");
			lbType.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbType);

			cbEntityType = new ComboBoxXD(entityTypes);
			cbEntityType.WidthRequest = ViewUtils.scale(200);

			hbType.PackStart(lbType, false, false, 5);
			hbType.PackEnd(cbEntityType, false, false, 5);

			vbFields.PackStart(hbType, false, false, 5);

			hbXDKey = new HBox();
			lbXDKey = new Gtk.Label("Clave XD:");
			lbXDKey.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbXDKey);
			txXDKey = new EntryXD();
			txXDKey.WidthRequest = ViewUtils.scale(200);
			hbXDKey.PackStart(lbXDKey, false, false, 5);
			hbXDKey.PackEnd(txXDKey,false,false,5);

			vbFields.PackStart(hbXDKey);

			hbExportKey = new HBox();
			lbExportKey = new Gtk.Label("Clave Exportación:");
			lbExportKey.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbExportKey);
			txExportKey = new EntryXD();
			txExportKey.WidthRequest = ViewUtils.scale(200);
			hbExportKey.PackStart(lbExportKey, false, false, 5);
			hbExportKey.PackEnd(txExportKey, false, false, 5);

			vbFields.PackStart(hbExportKey,false,false,5);

			hbFieldsSpacer.PackStart(vbFields, false, false, 0);
			fxFieldsSpacer = new Fixed();
			hbFieldsSpacer.PackStart(fxFieldsSpacer, true, true, 5);
			vbMain.PackStart(hbFieldsSpacer,false,false,5);

			btAddEntity = new XDctrButtonWT(ButtonType.ADD);
			btAddEntity.Clicked += AddClicked;
			btRemoveEntity = new XDctrButtonWT(ButtonType.REMOVE);
			btRemoveEntity.Clicked += RemoveClicked;

			fxButtonsSpacer = new Fixed();
			btExit = new XDctrButtonWT(ButtonType.EXIT);
			btExit.Clicked += ExitClicked;
			btSave = new XDctrButtonWT(ButtonType.SAVE);
			btSave.Clicked += SaveClicked;
			hbMainButtons = new HBox();
			hbMainButtons.PackStart(btAddEntity, false, false, 0);
			hbMainButtons.PackStart(btRemoveEntity, false, false, 5);
			hbMainButtons.PackStart(fxButtonsSpacer, true, true, 0);
			hbMainButtons.PackStart(btExit, false, false, 5);
			hbMainButtons.PackStart(btSave, false, false, 0);

			vbMain.PackEnd(hbMainButtons, false, false, 0);

			this.ShowAll();
		}

		private void SaveClicked(XDctrButtonWT button)
		{
			try
			{
				RalnoRa.Data.EntityExportationProvider entityExportationProvider = new RalnoRa.Data.EntityExportationProvider();
				// Deletions run before additions. A stored row that is removed and then re-added
				// with the same values in one session is therefore deleted before its replacement
				// is saved.
				if(removedList.Count > 0)
				{
					foreach(var item in removedList)
					{
						// Delete gets a fresh object with the stored type name, not the grid row,
						// whose Type holds the display label.
						EntityExportation entityExportation = new EntityExportation();
						entityExportation.AccountType = item.AccountType;
						entityExportation.ExportKey = item.ExportKey;
						entityExportation.XDKey = item.XDKey;
						// Save converts the display label back to the stored type name. A row
						// whose label is not in the dictionary still holds its stored name and
						// is sent as it is.
						string temp = "";
						if(dicEntityTranslation.TryGetValue(item.Type, out temp))
						{
							entityExportation.Type = temp;
						}
						else
						{
							entityExportation.Type = item.Type;
						}
						entityExportationProvider.Delete(entityExportation);
					}
				}
				// An exception from the provider jumps to the catch and skips both Clear calls, so
				// both lists stay staged as they were.
				removedList.Clear();
				if(addedList.Count > 0)
				{
					foreach(var item in addedList)
					{
						EntityExportation entityExportation = new EntityExportation();
						entityExportation.AccountType = item.AccountType;
						entityExportation.ExportKey = item.ExportKey;
						entityExportation.XDKey = item.XDKey;
						string temp = "";
						if(dicEntityTranslation.TryGetValue(item.Type, out temp))
						{
							entityExportation.Type = temp;
						}
						else
						{
							// An added row whose label has no dictionary entry ends the save here.
							// This happens before addedList is cleared and before the success
							// message.
							return;
						}
						entityExportationProvider.Save(entityExportation, true);
					}
				}
				addedList.Clear();
				MessageDG.ShowSuccess(this,Constant.ApplicationName,Language.Translate(14311));
			}
			catch(Exception e)
			{
				// Any failure in deleting or saving shows a warning and logs the exception; the
				// grid keeps its current rows.
				MessageDG.ShowExclamation(this,Constant.ApplicationName,Language.Translate(14312));
				Log.Write(e);
			}
		}

		private void ExitClicked(XDctrButtonWT button)
		{
			// Closes the window without saving, so any staged additions or removals are dropped.
			Destroy();
		}

		private void RemoveClicked(XDctrButtonWT button)
		{
			try
			{
				// With no row selected, the click does nothing.
				if(grEntityList.GetSelectedDocument() != null )
				{
					// A row added in this session and never saved is only taken out of
					// addedList; any other row is staged for deletion.
					if(!addedList.Remove(grEntityList.GetSelectedDocument()))
						removedList.Add(grEntityList.GetSelectedDocument());
					grEntityList.RemoveDocument();
				}
			}
			catch (Exception)
			{
			}
		}

		private void AddClicked(XDctrButtonWT button)
		{
			// All three inputs are required; if any is empty the click does nothing and shows no
			// message.
			if (!string.IsNullOrEmpty(txXDKey.Text) && !string.IsNullOrEmpty(txExportKey.Text) && !string.IsNullOrEmpty(cbEntityType.ActiveText))
			{
				// An article produces two rows, one per sales account type, and each gets its own
				// duplicate check. If only the SalesAccount row already exists, only the
				// SalesReturnAccount row is added.
				if (cbEntityType.ActiveText == "Articulo")
				{
					EntityExportation tempSRA = new EntityExportation();
					tempSRA.XDKey = txXDKey.Text;
					tempSRA.ExportKey = txExportKey.Text;
					tempSRA.Type = cbEntityType.ActiveText;
					tempSRA.AccountType = "SalesReturnAccount";

					// A duplicate is a row with the same Type and AccountType that also shares
					// either key. Example: a stored row with XDKey "A1" and ExportKey "700" blocks
					// a new one with "A1" and "705", and also one with "B2" and "700". A duplicate
					// is skipped silently.
					EntityExportation temp = grEntityList.DocumentList.Find(o => o.Type == tempSRA.Type && o.AccountType == tempSRA.AccountType && (o.XDKey == tempSRA.XDKey || o.ExportKey == tempSRA.ExportKey));
					if (temp == null)
					{
						grEntityList.AddDocument(tempSRA);
						addedList.Add(tempSRA);
					}

					EntityExportation tempSA = new EntityExportation();
					tempSA.XDKey = txXDKey.Text;
					tempSA.ExportKey = txExportKey.Text;
					tempSA.Type = cbEntityType.ActiveText;
					tempSA.AccountType = "SalesAccount";

					temp = grEntityList.DocumentList.Find(o => o.Type == tempSA.Type && o.AccountType == tempSA.AccountType && (o.XDKey == tempSA.XDKey || o.ExportKey == tempSA.ExportKey));
					if (temp == null)
					{
						grEntityList.AddDocument(tempSA);
						addedList.Add(tempSA);
					}
				}
				else if (cbEntityType.ActiveText == "Impuesto")
				{
					// A tax produces one row, tied to the VAT paid account type.
					EntityExportation tempVat = new EntityExportation();
					tempVat.XDKey = txXDKey.Text;
					tempVat.ExportKey = txExportKey.Text;
					tempVat.Type = cbEntityType.ActiveText;
					tempVat.AccountType = "PayedTaxAccountVAT";

					EntityExportation temp = grEntityList.DocumentList.Find(o => o.Type == tempVat.Type && o.AccountType == tempVat.AccountType && (o.XDKey == tempVat.XDKey || o.ExportKey == tempVat.ExportKey));
					if (temp == null)
					{
						grEntityList.AddDocument(tempVat);
						addedList.Add(tempVat);
					}
				}
				else
				{
					// The other labels get an empty AccountType. Their duplicate check therefore
					// compares only against rows of the same label that also have no account type.
					EntityExportation temp = new EntityExportation();
					temp.XDKey = txXDKey.Text;
					temp.ExportKey = txExportKey.Text;
					temp.Type = cbEntityType.ActiveText;
					temp.AccountType = "";
					if (grEntityList.DocumentList.Find(o => o.Type==temp.Type && o.AccountType == temp.AccountType && (o.XDKey == temp.XDKey || o.ExportKey==temp.ExportKey)) == null)
					{
						grEntityList.AddDocument(temp);
						addedList.Add(temp);
					}
				}
			}
		}

	}
}
