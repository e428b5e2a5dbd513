/*
 * Modal GTK dialog that imports a fixed-width text file of purchase lines. It creates or reprices
 * the items listed and records them as one buy-order document for a chosen entity, document type
 * and series. The constructor first makes sure a matching document type and item group 1000 exist
 * and picks a default series, then builds the widgets. On import, LoadFile parses lines into
 * _itemList, ItemValidation flags each line for creation or repricing, and
 * ShowUserConfirmationWindow lets the user review both sets. A BackgroundWorker then runs
 * ApplyChanges, SaveDocument and a stock refresh, posting progress text through
 * Gtk.Application.Invoke, and the completion handler reports the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using Gtk;
using Gdk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Business;
using ICSharpCode.SharpZipLib.Core;

namespace XRest
{
	public class EurFileImportUI : Dialog
	{
		int _windowWidth = 500;
		int _windowHeight = 260;
		int _labelWidth = 80;
		Label lbTitle;
		Label labelProgress;
		EntryXD txtEntity;
		EntryXD txtFilePath;
		XDctrButtonWT btImport;
		XDctrButtonWT btExit;
		ComboBoxXD cmbDocumentType;
		ComboBoxXD cmbDocumentSerie;
		/// <summary>
		/// Initial combo selections filled by GetDefaultDocumentTypeAndSerie; the type index is
		/// always 0, so the first filtered document type is preselected.
		/// </summary>
		int docTypeIndex;
		int docSerieIndex;
		Entity _currentEntity;
		UserBE _currentUser;
		ItemProvider itemProvider;
		/// <summary>
		/// Lines parsed from the chosen file; LoadFile fills it, ItemValidation sets its flags and
		/// KeyIds, and ApplyChanges and SaveDocument both read it afterwards.
		/// </summary>
		List<ImportItem> _itemList;
		/// <summary>
		/// Document types that pass the filter in ValidateDocumentType; SaveDocument indexes it
		/// with the type combo's Active value, so it must stay in the same order as _documentTypes.
		/// </summary>
		List<XConfigDocumentsTypesBE> _allDocumentTypes;
		string[] _documentTypes;
		/// <summary>
		/// Built from the global series list in its original order, so the series combo index also
		/// indexes GlobalListXConfigDocumentsSeries directly in SaveDocument.
		/// </summary>
		string[] _documentSeries;

		public EurFileImportUI(Gtk.Window parent)
			 : base()
		{
			this.itemProvider = new ItemProvider();
			this._currentEntity = GlobalVars.GlobalDictionaryEntities["0"];
			_documentSeries = GlobalVars.GlobalListXConfigDocumentsSeries.Select(x => x.Id + " - " + x.Description).ToArray();

			// _currentUser must be set before GetDefaultDocumentTypeAndSerie runs, because that
			// method reads its DefaultSerieId.
			this._currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
			this.GetDefaultDocumentTypeAndSerie(out docTypeIndex, out docSerieIndex);
			// Must run before MyBuild because it fills _documentTypes for the type combo; if the
			// user refuses to adapt the existing "EUR" type, the exception it throws escapes this
			// constructor.
			this.ValidateDocumentType();

			// Items created during import are given GroupId 1000, so that group is ensured here up
			// front.
			this.VerifyItemGroup();

			// The default dialog VBox is removed so that MyBuild can add its own Fixed container
			// as the window's only child.
			this.Remove(this.VBox);
			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.Modal = true;
			this.TransientFor = parent;
			this.TypeHint = WindowTypeHint.Dialog;

			this.MyBuild();

			this.UpdateEntityInfo();

			this.ShowAll();
			if (this.txtFilePath.CanFocus)
			{
				this.txtFilePath.GrabFocus();
				this.Focus = this.txtFilePath;
			}
		}

		void MyBuild()
		{
			// The Fixed container paints the background, and the VBox placed at 0,0 is given the
			// same size, so all layout lives inside the VBox.
			this.SetSizeRequest(_windowWidth, _windowHeight);

			Fixed fixedMain = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedMain, _windowWidth, _windowHeight);
			this.Add(fixedMain);

			VBox mainVBox = new VBox(false, 10);
			mainVBox.BorderWidth = 15;
			mainVBox.SetSizeRequest(_windowWidth, _windowHeight);
			fixedMain.Put(mainVBox, 0, 0);

			this.lbTitle = new Label(RalnoRa.Utils.Localization.Language.Translate(20352));
			SkinUtilsUI.Font.SetLabelFont(this.lbTitle, true, SkinUtilsUI.Font.FontSize.H1);
			mainVBox.PackStart(this.lbTitle, false, false, 0);

			//caixa entidade
			HBox hboxEntidade = new HBox(false, 0);
			Label lblEntidade = new Label(RalnoRa.Utils.Localization.Language.Translate(30785));
			lblEntidade.WidthRequest = this._labelWidth;
			lblEntidade.Xalign = 0.0f;
			SkinUtilsUI.Font.SetLabelFontColor(lblEntidade);
			hboxEntidade.PackStart(lblEntidade, false, false, 0);
			this.txtEntity = new EntryXD();
			// Typing an entity number and pressing Enter selects that entity; the search button
			// beside the entry opens a list picker instead.
			this.txtEntity.KeyReleaseEvent += this.TxtEntityKeyReleasEvent;
			this.txtEntity.HeightRequest = 32;
			hboxEntidade.PackStart(txtEntity, true, true, 0);
			XDctrButtonWT btSearchEntity = new XDctrButtonWT(ButtonType.Find);
			btSearchEntity.Clicked += this.SearchEntityButtonClicked;
			btSearchEntity.HeightRequest = 32;
			btSearchEntity.ebImage.WidthRequest = 32;
			hboxEntidade.PackStart(btSearchEntity, false, false, 0);
			mainVBox.PackStart(hboxEntidade, false, false, 0);


			HBox hboxDocType = new HBox(false, 0);

			Label l2 = new Label(RalnoRa.Utils.Localization.Language.Translate(10412) + ":");
			SkinUtilsUI.Font.SetLabelFontColor(l2);
			l2.WidthRequest = this._labelWidth;
			l2.Xalign = 0.0f;
			hboxDocType.PackStart(l2, false, false, 0);

			cmbDocumentType = new ComboBoxXD(_documentTypes);
			cmbDocumentType.HasEntry = false;
			// docTypeIndex and docSerieIndex were computed in the constructor before this method
			// was called.
			cmbDocumentType.Active = docTypeIndex;
			hboxDocType.PackStart(cmbDocumentType, true, true, 0);

			Label l3 = new Label(RalnoRa.Utils.Localization.Language.Translate(20029) + ":");
			SkinUtilsUI.Font.SetLabelFontColor(l3); ;
			l3.Xalign = 1;
			hboxDocType.PackStart(l3, false, false, 10);

			this.cmbDocumentSerie = new ComboBoxXD(this._documentSeries);
			this.cmbDocumentSerie.HasEntry = false;
			this.cmbDocumentSerie.Active = this.docSerieIndex;
			hboxDocType.PackStart(this.cmbDocumentSerie, true, true, 0);
			mainVBox.PackStart(hboxDocType, false, false, 0);


			HBox hboxFilePath = new HBox(false, 0);
			Label lblFilePath = new Label(RalnoRa.Utils.Localization.Language.Translate(325) + ":");
			SkinUtilsUI.Font.SetLabelFontColor(lblFilePath); ;
			lblFilePath.WidthRequest = this._labelWidth;
			lblFilePath.Xalign = 0.0f;
			hboxFilePath.PackStart(lblFilePath, false, false, 0);

			this.txtFilePath = new EntryXD();
			this.txtFilePath.HeightRequest = 32;
			hboxFilePath.PackStart(this.txtFilePath, true, true, 0);
			XDctrButtonWT btSearchFile = new XDctrButtonWT(ButtonType.Find);
			btSearchFile.HeightRequest = 32;
			btSearchFile.ebImage.WidthRequest = 32;
			btSearchFile.Clicked += this.SearchFileButtonClicked;
			hboxFilePath.PackStart(btSearchFile, false, false, 0);
			mainVBox.PackStart(hboxFilePath, false, false, 0);

			HBox hboxActionButtons = new HBox(false, 5);
			hboxActionButtons.HeightRequest = 45;
			hboxActionButtons.PackStart(new Fixed(), true, true, 0);
			this.btExit = new XDctrButtonWT(ButtonType.Exit);
			this.btExit.Clicked += this.ButtonExitClicked;
			hboxActionButtons.PackStart(this.btExit, false, false, 0);
			this.btImport = new XDctrButtonWT(ButtonType.Ok);
			this.btImport.Text = RalnoRa.Utils.Localization.Language.Translate(14044);
			this.btImport.Clicked += this.ButtonImportClicked;
			hboxActionButtons.PackStart(this.btImport, false, false, 0);

			// Packed from the bottom; labelProgress is packed at the end after it, so the progress
			// text sits just above the buttons.
			mainVBox.PackEnd(hboxActionButtons, false, false, 0);


			this.labelProgress = new Label();
			this.labelProgress.Xalign = 0.5f;
			this.labelProgress.Yalign = 0.5f;
			this.labelProgress.HeightRequest = 15;
			SkinUtilsUI.Font.SetLabelFontColor(this.labelProgress);
			mainVBox.PackEnd(this.labelProgress, false, false, 0);
		}

		void ValidateDocumentType()
		{
			// A document type qualifies only when it is a "DI" ingoing, valued, tax-exclusive type
			// with no cashier flow and all three limits at least 2000.
			this._allDocumentTypes = GlobalVars.GlobalListXConfigDocumentsTypes
				.Where(x => x.InvoiceType == "DI" && x.StockFlow == (int)StockFlow.ingoing && x.FullInfoLimit >= Convert.ToDecimal(2000)
					&& x.LimitValue >= Convert.ToDecimal(2000) && x.NifLimit >= Convert.ToDecimal(2000)
					&& x.IsValued == true && x.IsTaxIncluded == false && x.CashierFlow == 0).ToList();

			if (this._allDocumentTypes.Count <= 0)
			{
				// SingleOrDefault throws if more than one document type has the KeyId "EUR".
				var euroCurrencyValue = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(x => x.KeyId == "EUR");
				if (euroCurrencyValue != null)
				{
					// An existing "EUR" type is overwritten only with the user's consent; the
					// limits of 999999999 clear the 2000 thresholds of the filter above.
					if (MessageDG.ShowQuestionYesNo(this.TransientFor, RalnoRa.Utils.Localization.Language.Translate(30977), RalnoRa.Utils.Localization.Language.Translate(20344)) == MessageDG.MessageResponse.Yes)
					{
						euroCurrencyValue.Description = RalnoRa.Utils.Localization.Language.Translate(20343);
						euroCurrencyValue.DocumentType = 0;
						euroCurrencyValue.InvoiceType = "DI";
						euroCurrencyValue.StockFlow = 1;
						euroCurrencyValue.IsTaxIncluded = false;
						euroCurrencyValue.CashierFlow = 0;
						euroCurrencyValue.CertificationPT = false;
						euroCurrencyValue.IsValued = true;
						euroCurrencyValue.FullInfoLimit = Convert.ToDecimal(999999999);
						euroCurrencyValue.LimitValue = Convert.ToDecimal(999999999);
						euroCurrencyValue.NifLimit = Convert.ToDecimal(999999999);
						euroCurrencyValue.StockBehaviour = 0;

						var prod = new DocumentTypeProvider();
						prod.Save(euroCurrencyValue, false);
						new TerminalProvider().NotifyTerminals_Configuration();
					}
					else
					{
						// Declining leaves no usable document type, so the dialog cannot open.
						throw new Exception(RalnoRa.Utils.Localization.Language.Translate(14241));
					}
				}
				else
				{
					MessageDG.ShowInfo(this.TransientFor, RalnoRa.Utils.Localization.Language.Translate(30977), RalnoRa.Utils.Localization.Language.Translate(20345));

					XConfigDocumentsTypesBE euroCurrency = new XConfigDocumentsTypesBE();
					euroCurrency.KeyId = "EUR";
					euroCurrency.Description = RalnoRa.Utils.Localization.Language.Translate(20343);
					euroCurrency.DocumentType = 0;
					euroCurrency.InvoiceType = "DI";
					euroCurrency.StockFlow = 1;
					euroCurrency.IsTaxIncluded = false;
					euroCurrency.CashierFlow = 0;
					euroCurrency.CertificationPT = false;
					euroCurrency.IsValued = true;
					euroCurrency.FullInfoLimit = Convert.ToDecimal(999999999);
					euroCurrency.LimitValue = Convert.ToDecimal(999999999);
					euroCurrency.NifLimit = Convert.ToDecimal(999999999);
					euroCurrency.StockBehaviour = 0;

					var prod = new DocumentTypeProvider();
					// The new record is also appended to the global list, because the filter below
					// reads only that in-memory list.
					prod.Save(euroCurrency, true);
					GlobalVars.GlobalListXConfigDocumentsTypes.Add(euroCurrency);

					new TerminalProvider().NotifyTerminals_Configuration();
				}


				// The filter is run again so _allDocumentTypes picks up the record adapted or
				// created above.
				this._allDocumentTypes = GlobalVars.GlobalListXConfigDocumentsTypes
					.Where(x => x.InvoiceType == "DI" && x.StockFlow == (int)StockFlow.ingoing && x.FullInfoLimit >= Convert.ToDecimal(2000)
						&& x.LimitValue >= Convert.ToDecimal(2000) && x.NifLimit >= Convert.ToDecimal(2000)
						&& x.IsValued == true && x.IsTaxIncluded == false && x.CashierFlow == 0).ToList();

			}

			_documentTypes = _allDocumentTypes.Select(x => x.KeyId + " - " + x.Description).ToArray();
		}

		void VerifyItemGroup()
		{
			// Any failure here is only logged, so the dialog still opens without the group.
			try
			{
				if (!GlobalVars.GlobalListItemGroups.Any(x => x.Id == 1000))
				{
					ItemGroupBE euroCurrency = new ItemGroupBE();
					euroCurrency.Id = 1000;
					euroCurrency.Description = RalnoRa.Utils.Localization.Language.Translate(4064);
					euroCurrency.IdParent = 0;
					euroCurrency.ParentOrder = 0;
					euroCurrency.ItemType = 0;
					euroCurrency.UnitOfSale = 0;
					euroCurrency.ProductionWarehouse = 0;
					euroCurrency.SaleComission = 0;
					euroCurrency.MaxDiscount = 0;
					euroCurrency.OrdersPrintingOrder = 0;
					euroCurrency.DocumentsPrintingOrder = 0;

					var prod = new ItemGroupProvider();
					prod.Save(euroCurrency, true);
					GlobalVars.GlobalListItemGroups.Add(euroCurrency);

					new TerminalProvider().NotifyTerminals_Configuration();
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Series priority is the terminal default, then the user's default, then the globally
		/// selected series, and finally 1 when none of them is positive.
		/// </summary>
		void GetDefaultDocumentTypeAndSerie(out int docTypeIndex, out int docSerieIndex)
		{
			docTypeIndex = 0;

			try
			{
				int serie = 1;

				if (IniFile.TerminalConfiguration.DefaultSerieId > 0)
				{
					serie = IniFile.TerminalConfiguration.DefaultSerieId;
				}
				else if (this._currentUser.DefaultSerieId > 0)
				{
					serie = this._currentUser.DefaultSerieId;
				}
				else if (GlobalVars.GlobalSelectedSerieId > 0)
				{
					serie = GlobalVars.GlobalSelectedSerieId;
				}

				// FindLastIndex returns the index of the last series with that Id, or -1 when none
				// matches.
				docSerieIndex = GlobalVars.GlobalListXConfigDocumentsSeries.FindLastIndex(x => x.Id == serie);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				// Reached, for example, when _currentUser is null and reading its DefaultSerieId
				// throws.
				docSerieIndex = 0;
			}
		}

		void ButtonImportClicked(XDctrButtonWT button)
		{
			try
			{
				// These guards run before any file access, so nothing is parsed or saved without
				// an entity, a user and both lists.
				if (this._currentEntity == null)
				{
					MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(8653), RalnoRa.Utils.Localization.Language.Translate(14142) + "\n" + RalnoRa.Utils.Localization.Language.Translate(14143));
					return;
				}
				if (this._currentUser == null)
				{
					MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(8653), RalnoRa.Utils.Localization.Language.Translate(10170));
					return;
				}

				if (this._documentSeries == null)
				{
					MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(8653), RalnoRa.Utils.Localization.Language.Translate(10439));
					return;
				}

				if (this._documentTypes == null)
				{
					MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(8653), RalnoRa.Utils.Localization.Language.Translate(10440));
					return;
				}


				// LoadFile throws for a missing file and ItemValidation throws for an empty item
				// list; both land in the catch below as a message box.
				this._itemList = this.LoadFile(this.txtFilePath.Text);
				this.ItemValidation();

				// A false result means the user cancelled the review, and nothing is written.
				if (this.ShowUserConfirmationWindow())
				{
					BackgroundWorker worker = new BackgroundWorker();
					// Runs on a worker thread; any exception thrown here, including the one raised
					// when ApplyChanges fails, reaches RunWorkerCompleted as e.Error.
					worker.DoWork += delegate (object sender, DoWorkEventArgs e)
					{
						if (this.ApplyChanges())
						{
							// SaveDocument runs only after ApplyChanges, so items created from the
							// file already exist in GlobalDictionaryItems when the document lines
							// are built.
							this.SaveDocument();
							var itemStockManager = new ItemStockProvider();
							itemStockManager.ItemStockProgress += this.HandleItemStockProgress;
							itemStockManager.UpdateItemStockFromStockOrders();
						}
						else
						{
							throw new Exception(RalnoRa.Utils.Localization.Language.Translate(20346));
						}
					};

					worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
					{
						// The result is marshalled to the GTK main thread before the dialog is
						// touched.
						Gtk.Application.Invoke(delegate
						{
							if (e.Error == null)
							{
								MessageDG.ShowSuccess(this, RalnoRa.Utils.Localization.Language.Translate(20343), RalnoRa.Utils.Localization.Language.Translate(33854));
								this.Destroy();
								this.Dispose();
							}
							else
							{
								MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(20343), RalnoRa.Utils.Localization.Language.Translate(34113) + ":\n\t" + e.Error.Message);
							}
						});
					};

					worker.RunWorkerAsync();
				}
			}
			catch (Exception ex)
			{
				MessageDG.ShowExclamation(this, RalnoRa.Utils.Localization.Language.Translate(8653), ex.Message);
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Raised from the worker thread during the stock update, so the label is changed through
		/// Application.Invoke.
		/// </summary>
		void HandleItemStockProgress(object sender, ItemStockProvider.ProgressInfoEvent e)
		{
			Gtk.Application.Invoke(delegate
			{
				this.labelProgress.Text = RalnoRa.Utils.Localization.Language.Translate(14323) + " ... (" + e.CurrentValue.ToString() + "/" + e.MaxValue.ToString() + ")";
			});
		}

		void ButtonExitClicked(XDctrButtonWT button)
		{
			this.Destroy();
			this.Dispose();
		}

		void SearchFileButtonClicked(XDctrButtonWT button)
		{
			// Run blocks until the user picks or cancels; only files matching *.eur are listed.
			FileChooserDialog fcd = new FileChooserDialog(RalnoRa.Utils.Localization.Language.Translate(14494), this, FileChooserAction.Open);
			fcd.Modal = true;
			fcd.TypeHint = Gdk.WindowTypeHint.Dialog;
			fcd.AddButton(Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);
			fcd.AddButton(Gtk.Stock.Open, Gtk.ResponseType.Accept);
			fcd.Filter = new FileFilter();
			fcd.Filter.AddPattern("*.eur");
			fcd.SelectMultiple = false;

			if (fcd.Run() == (int)Gtk.ResponseType.Accept)
			{

				this.txtFilePath.Text = fcd.Filename;
			}

			fcd.Destroy();
			fcd.Dispose();
		}

		void TxtEntityKeyReleasEvent(object o, KeyReleaseEventArgs args)
		{
			// Only Enter or keypad Enter triggers the lookup; other keys leave the current entity
			// alone.
			if ((args.Event.Key == Gdk.Key.Return) || (args.Event.Key == Gdk.Key.KP_Enter))
			{
				int entityId;
				// The text goes through int.TryParse and back to a string, so "007" looks up key
				// "7"; non-numeric or unknown input clears the entity and empties the entry.
				if (int.TryParse(txtEntity.Text.Trim(), out entityId) && GlobalVars.GlobalDictionaryEntities.ContainsKey(entityId.ToString()))
				{
					this._currentEntity = GlobalVars.GlobalDictionaryEntities[entityId.ToString()];
					this.UpdateEntityInfo();
				}
				else
				{
					this._currentEntity = null;
					this.UpdateEntityInfo();
				}
			}
		}

		void SearchEntityButtonClicked(XDctrButtonWT button)
		{
			QuickListSearchUI<Entity> entityQuickSearch = new QuickListSearchUI<Entity>(ItemsSelectionWT.GetInstance().mainWindow, GlobalVars.GlobalListEntity, QuickSearchTypes.Customers, 800, 600);
			// Whatever the picker returns is taken as is, so a null result clears the current
			// entity.
			this._currentEntity = entityQuickSearch.GetSelectedItem();
			this.UpdateEntityInfo();
		}

		void UpdateEntityInfo()
		{
			if (this._currentEntity != null)
			{
				this.txtEntity.Text = this._currentEntity.KeyId + " - " + this._currentEntity.Name;
			}
			else
			{
				this.txtEntity.Text = "";
			}
		}

		/// <summary>
		/// Reads UTF-8 lines and keeps only those longer than 100 characters after trimming. Fields
		/// are cut from the untrimmed line at fixed offsets: KeyId 24–30, Description 31–65,
		/// Barcode 66–80, Quantity 81–89, purchase price 90–98, net price 99–107 and tax 108–109. A
		/// line of 101 to 109 characters therefore makes Substring throw.
		/// </summary>
		List<ImportItem> LoadFile(string filePath)
		{
			var toReturn = new List<ImportItem>();

			if (File.Exists(filePath))
			{
				var line = File.ReadAllLines(filePath, System.Text.Encoding.UTF8);

				for (int i = 0; i < line.Length; i++)
				{
					if (!string.IsNullOrEmpty(line[i].Trim()) && line[i].Trim().Length > 100)
					{
						ImportItem lineItem = new ImportItem();

						lineItem.KeyId = line[i].Substring(24, 7).Trim();
						lineItem.Description = line[i].Substring(31, 35).Trim();
						lineItem.Barcode = line[i].Substring(66, 15).Trim();
						lineItem.Quantity = StringUtils.StringToDecimal(line[i].Substring(81, 9).Trim());
						lineItem.PurchasePrice = StringUtils.StringToDecimal(line[i].Substring(90, 9).Trim());
						lineItem.PurchaseNetPrice = StringUtils.StringToDecimal(line[i].Substring(99, 9).Trim());

						// Convert.ToInt32 throws on a blank tax field. Codes 1 and 3 are swapped
						// and any other code is kept, so 1 becomes 3, 3 becomes 1 and 2 stays 2.
						var taxType = System.Convert.ToInt32(line[i].Substring(108, 2).Trim());
						if (taxType == 1)
						{
							lineItem.TaxTypeId = 3;
						}
						else if (taxType == 3)
						{
							lineItem.TaxTypeId = 1;
						}
						else
						{
							lineItem.TaxTypeId = taxType;
						}
						toReturn.Add(lineItem);
					}
				}
			}
			else
			{
				throw new FileNotFoundException(Language.Translate(20347), filePath);
			}

			return toReturn;
		}

		/// <summary>
		/// Each line is matched first by KeyId, then by barcode, and marked for creation when
		/// neither matches. Only a positive file price that differs from the stored price after
		/// rounding to two decimals marks a price change. For example, 1.234 against a stored 1.23
		/// compares as 1.23 = 1.23, so no change is made.
		/// </summary>
		void ItemValidation()
		{
			if (this._itemList != null && this._itemList.Count > 0)
			{
				for (int i = 0; i < this._itemList.Count; i++)
				{
					if (GlobalVars.GlobalDictionaryItems.ContainsKey(this._itemList[i].KeyId))
					{
						// Produto existe no sistema
						// Verificar se tem o preço alterado

						decimal newPrice = Math.Round(this._itemList[i].PurchaseNetPrice, 2);
						decimal oldPrice = Math.Round(GlobalVars.GlobalDictionaryItems[this._itemList[i].KeyId].PurchaseNetPrice, 2);

						if (newPrice > 0)
						{
							if (oldPrice != newPrice)
							{
								this._itemList[i].NewPurchaseNetPrice = newPrice;
								this._itemList[i].ChangePrice = true;
							}
						}
					}
					else if (GlobalVars.GlobalListItemBE.Any(x => !string.IsNullOrEmpty(x.Barcode.Trim()) && String.Equals(x.Barcode.Trim(), this._itemList[i].Barcode.Trim(), StringComparison.InvariantCultureIgnoreCase)))
					{
						// The barcode match ignores items with blank barcodes and compares trimmed
						// values case-insensitively; the line then takes the existing item's
						// KeyId, so later steps address that item.
						ItemBE currentItem = GlobalVars.GlobalListItemBE.FirstOrDefault(x => !string.IsNullOrEmpty(x.Barcode.Trim()) && String.Equals(x.Barcode.Trim(), this._itemList[i].Barcode.Trim(), StringComparison.InvariantCultureIgnoreCase));
						if (currentItem != null)
						{
							this._itemList[i].KeyId = currentItem.KeyId;
							decimal newPrice = Math.Round(this._itemList[i].PurchaseNetPrice, 2);
							decimal oldPrice = Math.Round(GlobalVars.GlobalDictionaryItems[this._itemList[i].KeyId].PurchaseNetPrice, 2);

							if (newPrice > 0)
							{
								if (oldPrice != newPrice)
								{
									this._itemList[i].NewPurchaseNetPrice = newPrice;
									this._itemList[i].ChangePrice = true;
								}
							}
						}
					}
					else
					{
						// ApplyChanges later writes the file's unrounded PurchaseNetPrice, not
						// NewPurchaseNetPrice.
						this._itemList[i].CreateItem = true;
					}
				}
			}
			else
			{
				throw new Exception(Language.Translate(43627));
			}
		}

		bool ShowUserConfirmationWindow()
		{
			// Starts true, so having nothing to review counts as confirmed; only the Cancel button
			// sets it to false.
			bool resultValue = true;

			var _createItems = new List<ImportItem>(this._itemList.Where(x => x.CreateItem));
			var _updatItems = new List<ImportItem>(this._itemList.Where(x => x.ChangePrice));

			int step = 0;

			if (_createItems.Count <= 0 && _updatItems.Count <= 0)
			{
				return resultValue;
			}

			Dialog userConfirmationWindow = new Dialog("Check Item Changes", this, DialogFlags.DestroyWithParent);
			userConfirmationWindow.Decorated = false;
			userConfirmationWindow.WindowPosition = WindowPosition.CenterAlways;
			userConfirmationWindow.Modal = true;
			userConfirmationWindow.TransientFor = this;
			userConfirmationWindow.TypeHint = WindowTypeHint.Dialog;
			userConfirmationWindow.Remove(userConfirmationWindow.VBox);

			var w = ViewUtils.scale(768);
			var h = ViewUtils.scaleHeight(400);
			userConfirmationWindow.SetSizeRequest(w, h);

			// Fixed para colocar a imagem de fundo
			Fixed fixedMain = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedMain, w, h);
			userConfirmationWindow.Add(fixedMain);

			VBox mainVBox = new VBox(false, 10);
			mainVBox.BorderWidth = 15;
			mainVBox.SetSizeRequest(w, h);
			fixedMain.Put(mainVBox, 0, 0);

			Label title = new Label();
			SkinUtilsUI.Font.SetLabelFont(title, true, SkinUtilsUI.Font.FontSize.H1);
			mainVBox.PackStart(title, false, false, 0);

			// Each column string joins a header text and an ImportItem property name with a comma;
			// the two arrays differ only in the flag shown in the first column.
			string[] columns = new string[] { "  ,CreateItem", Language.Translate(14043) + ",KeyId", Language.Translate(20057) + ",Description", Language.Translate(6018) + ",PurchaseNetPrice" };
			string[] columns2 = new string[] { "  ,ChangePrice", Language.Translate(14043) + ",KeyId", Language.Translate(20057) + ",Description", Language.Translate(6018) + ",PurchaseNetPrice" };

			XDctrListView<ImportItem> itemGridList = null;

			// Step 1 lists items to create and step 2 lists price changes; when there are no
			// creations, the window starts directly at step 2.
			if (_createItems.Count > 0)
			{
				title.LabelProp = Language.Translate(32330);
				itemGridList = new XDctrListView<ImportItem>(_createItems, columns);
				step = 1;
			}
			else
			{
				title.LabelProp = Language.Translate(20348);
				itemGridList = new XDctrListView<ImportItem>(_updatItems, columns2);
				step = 2;
			}
			itemGridList.Sortable = true;
			itemGridList.ShowLineColor = true;
			itemGridList.GrideLines = TreeViewGridLines.None;
			itemGridList.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
			mainVBox.PackStart(itemGridList, true, true, 0);

			HBox hbox = new HBox(false, 5);
			hbox.PackStart(new Fixed(), true, true, 0);
			mainVBox.PackEnd(hbox, false, false, 0);

			XDctrButtonWT exitButton = new XDctrButtonWT(ButtonType.Cancel);
			exitButton.Clicked += (XDctrButtonWT xDctrButton) =>
			{
				resultValue = false;
				userConfirmationWindow.Destroy();
				userConfirmationWindow.Dispose();
			};
			exitButton.HeightRequest = 32;
			hbox.PackStart(exitButton, false, false, 0);

			XDctrButtonWT nextButton = new XDctrButtonWT(ButtonType.Ok);

			// The next button's label depends on whether a price-change step still follows.
			if (step == 1)
			{
				if (_updatItems.Count <= 0)
				{
					nextButton.Text = Language.Translate(20225);
				}
				else
				{
					nextButton.Text = Language.Translate(30292);
				}
			}
			else
			{
				nextButton.Text = Language.Translate(20225);
			}
			nextButton.Clicked += (XDctrButtonWT xDctrButton) =>
			{
				if (step == 1)
				{
					if (_updatItems.Count > 0)
					{
						title.LabelProp = Language.Translate(20348);
						nextButton.Text = Language.Translate(20225);

						// The grid is replaced by a new list view over the price changes, and
						// ShowAll makes it visible.
						mainVBox.Remove(itemGridList);

						itemGridList = new XDctrListView<ImportItem>(_updatItems, columns2);
						itemGridList.Sortable = true;
						itemGridList.ShowLineColor = true;
						itemGridList.GrideLines = TreeViewGridLines.None;
						itemGridList.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
						mainVBox.PackStart(itemGridList, true, true, 0);

						step = 2;

						userConfirmationWindow.ShowAll();
					}
					else
					{
						resultValue = true;
						userConfirmationWindow.Destroy();
						userConfirmationWindow.Dispose();
					}
				}
				else if (step == 2)
				{
					resultValue = true;
					userConfirmationWindow.Destroy();
					userConfirmationWindow.Dispose();
				}
			};
			nextButton.HeightRequest = 32;
			hbox.PackStart(nextButton, false, false, 0);

			userConfirmationWindow.ShowAll();

			// Run blocks until one of the button handlers destroys the window, so resultValue
			// holds the user's choice when it returns.
			userConfirmationWindow.Run();

			return resultValue;
		}

		/// <summary>
		/// Saves every flagged item, updates the in-memory caches and notifies terminals once at
		/// the end. It returns false on the first exception, and items saved before that point stay
		/// saved.
		/// </summary>
		bool ApplyChanges()
		{
			List<ImportItem> toChangeItem = new List<ImportItem>();
			ItemBE currentItem = null;

			try
			{
				if (this._itemList != null && this._itemList.Count > 0)
				{
					toChangeItem = this._itemList.Where(x => x.ChangePrice || x.CreateItem).ToList();
				}

				bool shouldReloadItems = false;

				string translation = RalnoRa.Utils.Localization.Language.Translate(20348);

				for (int i = 0; i < toChangeItem.Count; i++)
				{
					Gtk.Application.Invoke(delegate
					{
						this.labelProgress.Text = translation + " ... ( " + (i + 1).ToString() + " de " + toChangeItem.Count.ToString() + " )";
					});

					if (toChangeItem[i].CreateItem)
					{
						// The dictionary is checked again because an earlier line of the same file
						// may have created this KeyId. With a code listed twice, the first line
						// creates it, the second only updates its prices, and the Add below is
						// never reached with a duplicate key.
						if (GlobalVars.GlobalDictionaryItems.ContainsKey(toChangeItem[i].KeyId))
						{
							currentItem = GlobalVars.GlobalDictionaryItems[toChangeItem[i].KeyId];
							currentItem.PurchasePrice = toChangeItem[i].PurchasePrice;
							currentItem.PurchaseNetPrice = toChangeItem[i].PurchaseNetPrice;
							this.itemProvider.Save(currentItem, false);
							shouldReloadItems = true;
						}
						else
						{
							currentItem = new ItemBE();
							currentItem.KeyId = toChangeItem[i].KeyId;
							currentItem.Description = toChangeItem[i].Description;
							currentItem.Barcode = toChangeItem[i].Barcode;
							currentItem.PurchaseNetPrice = toChangeItem[i].PurchaseNetPrice;
							currentItem.PurchasePrice = toChangeItem[i].PurchasePrice;
							// New items take the tax code already remapped in LoadFile, stock
							// control on, stock type 0 and the group ensured by VerifyItemGroup.
							currentItem.Tax1 = toChangeItem[i].TaxTypeId;
							currentItem.StockControl = true;
							currentItem.StockType = 0;
							currentItem.GroupId = 1000;
							this.itemProvider.Save(currentItem, true);
							GlobalVars.GlobalListItemBE.Add(currentItem);
							GlobalVars.GlobalDictionaryItems.Add(currentItem.KeyId, currentItem);
							shouldReloadItems = true;
						}
					}
					else if (toChangeItem[i].ChangePrice)
					{
						currentItem = GlobalVars.GlobalDictionaryItems[toChangeItem[i].KeyId];
						currentItem.PurchasePrice = toChangeItem[i].PurchasePrice;
						currentItem.PurchaseNetPrice = toChangeItem[i].PurchaseNetPrice;
						this.itemProvider.Save(currentItem, false);
						shouldReloadItems = true;
					}
				}

				if (shouldReloadItems)
				{
					new TerminalProvider().NotifyTerminals_Configuration();
				}

				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);

				if (currentItem != null)
				{
					Log.Write(currentItem.KeyId);
				}
				Console.WriteLine(ex);

				if (currentItem != null)
				{
					Console.WriteLine(currentItem.KeyId);
				}

				return false;
			}
		}

		void SaveDocument()
		{
			// Both combo indexes map into lists built in the same order as the combo entries.
			XConfigDocumentsTypesBE currentDocumentType = this._allDocumentTypes[this.cmbDocumentType.Active];
			XConfigDocumentsSeriesBE currentDocumentSerie = GlobalVars.GlobalListXConfigDocumentsSeries[this.cmbDocumentSerie.Active];

			// The buy-order manager works on a clone of the current database, and its details
			// manager is bound to it.
			SalesDocumentManager mgr = new SalesDocumentManager(Db.CurrentDatabase.Clone(), RalnoRa.Entities.EDocumentType.BuyOrder);
			SalesDocumentDetailManager mgrDetails = new SalesDocumentDetailManager(mgr);

			mgr.Init(currentDocumentType.Id, currentDocumentSerie.Id);
			mgr.DefaultWarehouseId = IniFile.TerminalConfiguration.DefaultWarehouseId;
			mgr.CurrentDocument.CreateDate = GlobalVars.SessionDate;
			mgr.SetSalesmanId(GlobalVars.GlobalEmployeeNumber);

			if (this._currentEntity == null)
			{
				// The entity is checked again here because it can change between the guard in
				// ButtonImportClicked and this worker call.
				throw new Exception(Language.Translate(43629));
			}

			Account account = new Account();
			account.KeyId = _currentEntity.KeyId;
			account.Name = this._currentEntity.Name;
			mgr.SetAccount(account);

			ItemBE currentItem = null;

			string translation = RalnoRa.Utils.Localization.Language.Translate(14381);
			for (int i = 0; i < this._itemList.Count; i++)
			{
				Gtk.Application.Invoke(delegate
				{
					this.labelProgress.Text = translation + " ...(" + (i + 1).ToString() + "/" + this._itemList.Count.ToString() + ")";
				});
				try
				{
					currentItem = null;
					// Lines whose KeyId is not in the item cache are skipped without a document
					// line, and a failure on one line is logged so that the loop continues.
					if (GlobalVars.GlobalDictionaryItems.ContainsKey(this._itemList[i].KeyId))
					{
						currentItem = GlobalVars.GlobalDictionaryItems[this._itemList[i].KeyId];
					}
					if (currentItem != null)
					{
						// Each line is initialised, given its item, quantity and the file's net
						// price, and then committed into the document.
						mgrDetails.Init(false, true);
						mgrDetails.SetItem(currentItem);
						mgrDetails.SetQuantity(this._itemList[i].Quantity, true, true);
						mgrDetails.SetPrice(this._itemList[i].PurchaseNetPrice);
						mgrDetails.Commit(false, true, true);
					}
				}
				catch (Exception ex)
				{
					Log.Write(currentItem.KeyId);
					Log.Write(ex);
				}
			}

			Gtk.Application.Invoke(delegate
			{
				this.labelProgress.Text = RalnoRa.Utils.Localization.Language.Translate(20349) + " ...";
			});
			// Calculate must run before Validate so that totals exist. A validation or save
			// failure is logged here and rethrown to the worker's completion handler.
			try
			{
				mgr.Calculate();

				if (mgr.Validate())
				{
					if (!mgr.Save())
					{
						throw new Exception(Language.Translate(20350));
					}
				}
				else
				{
					throw new Exception(Language.Translate(20351));
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				Console.WriteLine(ex.Message);
				throw;
			}
		}
	}
}
