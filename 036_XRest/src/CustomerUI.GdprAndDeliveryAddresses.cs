/*
 * Manages three parts of the customer window: the digital-archive folder for an entity, the GDPR
 * consent panel, and the grid and form for the customer's addresses. LoadGDPRPanel rebuilds the
 * consent panel from the customer's consent state and active license module, and gives each link
 * button an action key in its Uri. Hyperlink_Clicked reads that key to choose the action. The
 * address form shares CurrentEntityAddress: null means the next save inserts a new address, and a
 * row picked in the grid means it updates that row. A successful save or delete also saves the
 * customer and refreshes the grid.
 */
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public partial class CustomerUI : Gtk.Window
	{
		/// <summary>
		/// Returns the archive path of the entity folder for KeyId, creating it if needed. It first
		/// fetches the Entity-type directories visible to the current user and group. With none, it
		/// creates a root "Entidades" folder and then a child named KeyId. With exactly one, it
		/// uses that one as the parent and creates the child under it. With more, it picks the one
		/// whose Name matches KeyId, ignoring case. Each branch sets the path, and a blank caption
		/// falls back to KeyId.
		/// </summary>
		private string GetEntityFolder(string KeyId, string caption = null)
		{
			string entityFolderPath = "";

			Type entityTipe = typeof(Entity);
			RalnoRa.Data.DigitalArchiveDirectoryProvider directoryProvider = new RalnoRa.Data.DigitalArchiveDirectoryProvider();
			List<DigitalArchiveDirectory> entityDirectories = directoryProvider.GetEntityList(entityTipe, KeyId, SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId);

			if (entityDirectories.Count == 0)
			{
				DigitalArchiveDirectory systemDir = new DigitalArchiveDirectory();
				systemDir.Id = directoryProvider.GetNextSugestedId();
				systemDir.FolderIdentifier = Guid.NewGuid();
				systemDir.Name = "Entidades";
				systemDir.Caption = "Entidades";
				systemDir.IdParent = 0;
				// The root path is a fixed prefix plus the folder's new GUID, and each child
				// appends its own GUID, giving "prefix/rootGuid/childGuid".
				systemDir.Path = "XD - Gestão Comercial/Pasta de Sistema/" + systemDir.FolderIdentifier.ToString();
				systemDir.Type = entityTipe;
				systemDir.CreationUserId = -1;
				directoryProvider.Save(systemDir, true);

				DigitalArchiveDirectory childSystemDir = new DigitalArchiveDirectory();
				// The child takes the id right after the root's, so both ids come from one
				// GetNextSugestedId call.
				childSystemDir.Id = systemDir.Id + 1;
				childSystemDir.FolderIdentifier = Guid.NewGuid();
				childSystemDir.Name = KeyId;
				if (String.IsNullOrEmpty(caption))
				{
					childSystemDir.Caption = KeyId;
				}
				else
				{
					childSystemDir.Caption = caption;
				}
				childSystemDir.IdParent = systemDir.Id;
				childSystemDir.Path = systemDir.Path + "/" + childSystemDir.FolderIdentifier.ToString();
				childSystemDir.Type = entityTipe;
				childSystemDir.CreationUserId = -1;
				directoryProvider.Save(childSystemDir, true);

				entityFolderPath = childSystemDir.Path;
			}
			else if (entityDirectories.Count == 1)
			{
				DigitalArchiveDirectory childSystemDir = new DigitalArchiveDirectory();
				childSystemDir.Id = directoryProvider.GetNextSugestedId();
				childSystemDir.FolderIdentifier = Guid.NewGuid();
				childSystemDir.Name = KeyId;
				if (String.IsNullOrEmpty(caption))
				{
					childSystemDir.Caption = KeyId;
				}
				else
				{
					childSystemDir.Caption = caption;
				}
				// Here the single directory found is the parent, so the new child's path and
				// IdParent come from it.
				childSystemDir.IdParent = entityDirectories[0].Id;
				childSystemDir.Path = entityDirectories[0].Path + "/" + childSystemDir.FolderIdentifier.ToString();
				childSystemDir.Type = entityTipe;
				childSystemDir.CreationUserId = -1;
				directoryProvider.Save(childSystemDir, true);

				entityFolderPath = childSystemDir.Path;
			}
			else
			{
				entityFolderPath = entityDirectories.Find(x => x.Name.Equals(KeyId, StringComparison.InvariantCultureIgnoreCase)).Path;
			}

			return entityFolderPath;
		}

		/// <summary>
		/// Rebuilds the GDPR panel for the current customer, and does nothing when no customer is
		/// loaded. Each call clears the old widgets first, so it can be called again after the
		/// consent state changes.
		/// </summary>
		private void LoadGDPRPanel()
		{
			if (customer == null) return;

			LinkButton lbAddLogs = null;
			LinkButton lbAddFileLogs = null;
			LinkButton lbDigitalSignature = null;


			EntityConsentmentState state = customer.EntityConsentmentStatus;

			_gdprNotebook.Remove(_gdprVBox);

			// Removes and destroys every existing child so repeated rebuilds don't stack old
			// labels and links in the box.
			foreach (Gtk.Widget child in _gdprVBox.AllChildren)
			{
				_gdprVBox.Remove(child);
				child.Destroy();
			}

			HBox hbox = new HBox();
			// NotSend and Sended offer actions to get consent. ConsentmentRefused shows only text.
			// Granted and Removed offer a "moreInfo" link. A state with no case leaves the box
			// empty.
			switch (state)
			{
				case EntityConsentmentState.NotSend:
					hbox.PackStart(new Gtk.Label("Não foi enviado pedido de consentimento para tratamento de dados desta entidade..."), false, false, 0);
					_gdprVBox.PackStart(hbox, false, false, 0);

					hbox = new HBox();
					hbox.PackStart(new Gtk.Label("Poderá "), false, false, 0);

					// With the NET_GEST_ND module active, the user gets a "print" link for the
					// form and an "addFile" link. Without it, only an "addFile" link is shown.
					if (RalnoRa.Utils.SolroMex.IsModuleActive(LicenseModules.NET_GEST_ND))
					{
						// The first LinkButton argument is the Uri that Hyperlink_Clicked
						// compares, so these strings must match the ones tested there.
						lbAddLogs = new Gtk.LinkButton("print", "clicar aqui para imprimir");
						lbAddLogs.Clicked += Hyperlink_Clicked;
						hbox.PackStart(lbAddLogs, false, false, 0);
						_gdprVBox.PackStart(hbox, false, false, 0);

						hbox.PackStart(new Gtk.Label(" o formulário de consentimento e de seguida adicioná-lo ao "), false, false, 0);
						lbAddFileLogs = new Gtk.LinkButton("addFile", "arquivo digital");
						lbAddFileLogs.Clicked += Hyperlink_Clicked;
						hbox.PackStart(lbAddFileLogs, false, false, 0);
						_gdprVBox.PackStart(hbox, false, false, 0);

						//mostar opção para PT para usar a assinatura digital
						if (RalnoRa.Utils.SolroMex.ClientCountryCode == 351)
						{
							hbox = new HBox();
							hbox.PackStart(new Gtk.Label("Em alternativa poderá também, caso exista um leitor de Cartão de Cidadão, "), false, false, 0);
							lbDigitalSignature = new Gtk.LinkButton("digitalSignature", "clicar aqui");
							lbDigitalSignature.Clicked += Hyperlink_Clicked;
							hbox.PackStart(lbDigitalSignature, false, false, 0);
							hbox.PackStart(new Gtk.Label(" para adicionar a Assinatura Digital da Entidade."), false, false, 0);
							_gdprVBox.PackStart(hbox, false, false, 0);
						}
					}
					else
					{
						hbox.PackStart(new Gtk.Label("adicionar ao arquivo digital ao formulário de concentimento  "), false, false, 0);
						_gdprVBox.PackStart(hbox, false, false, 0);

						lbAddLogs = new Gtk.LinkButton("addFile", "clicando aqui");
						lbAddLogs.Clicked += Hyperlink_Clicked;
						hbox.PackStart(lbAddLogs, false, false, 0);
						_gdprVBox.PackStart(hbox, false, false, 0);
					}

					break;

				case EntityConsentmentState.Sended:
					hbox.PackStart(new Gtk.Label("Esta entidade ainda não respondeu ao pedido de consentimento para tratamento de dados..."), false, false, 0);
					_gdprVBox.PackStart(hbox, false, false, 0);

					hbox = new HBox();
					hbox.PackStart(new Gtk.Label("Poderá "), false, false, 0);

					if (RalnoRa.Utils.SolroMex.IsModuleActive(LicenseModules.NET_GEST_ND))
					{
						lbAddLogs = new Gtk.LinkButton("print", "clicar aqui para imprimir");
						lbAddLogs.Clicked += Hyperlink_Clicked;
						hbox.PackStart(lbAddLogs, false, false, 0);

						hbox.PackStart(new Gtk.Label(" o formulário de consentimento e de seguida adicioná-lo ao "), false, false, 0);
						lbAddFileLogs = new Gtk.LinkButton("addFile", "arquivo digital");
						lbAddFileLogs.Clicked += Hyperlink_Clicked;
						hbox.PackStart(lbAddFileLogs, false, false, 0);
						_gdprVBox.PackStart(hbox, false, false, 0);

						//mostar opção para PT para usar a assinatura digital
						if (RalnoRa.Utils.SolroMex.ClientCountryCode == 351)
						{
							hbox = new HBox();
							hbox.PackStart(new Gtk.Label("Em alternativa poderá também, caso exista um leitor de Cartão de Cidadão, "), false, false, 0);
							lbDigitalSignature = new Gtk.LinkButton("digitalSignature", "clicar aqui");
							lbDigitalSignature.Clicked += Hyperlink_Clicked;
							hbox.PackStart(lbDigitalSignature, false, false, 0);
							_gdprVBox.PackStart(hbox, false, false, 0);

							hbox = new HBox();
							hbox.PackStart(new Gtk.Label(" para adicionar a Assinatura Digital da Entidade."), false, false, 0);
							_gdprVBox.PackStart(hbox, false, false, 0);
						}
					}
					else
					{
						hbox.PackStart(new Gtk.Label("adicionar ao arquivo digital o formulário de consentimento "), false, false, 0);
						lbAddLogs = new Gtk.LinkButton("addFile", "clicando aqui");
						lbAddLogs.Clicked += Hyperlink_Clicked;
						hbox.PackStart(lbAddLogs, false, false, 0);
						_gdprVBox.PackStart(hbox, false, false, 0);
					}

					break;

				case EntityConsentmentState.ConsentmentRefused:
					hbox.PackStart(new Gtk.Label("Esta entidade NÃO consentiu o tratamento de dados..."), false, false, 0);
					_gdprVBox.PackStart(hbox, false, false, 0);
					break;

				case EntityConsentmentState.ConsentmentGranted:
					hbox.PackStart(new Gtk.Label("Esta entidade consentiu o tratamento de dados."), false, false, 0);
					_gdprVBox.PackStart(hbox, false, false, 0);

					hbox = new HBox();
					hbox.PackStart(new Gtk.Label("Para mais informações "), false, false, 0);
					_gdprVBox.PackStart(hbox, false, false, 0);

					lbAddLogs = new Gtk.LinkButton("moreInfo", "clique aqui");
					lbAddLogs.Clicked += Hyperlink_Clicked;
					hbox.PackStart(lbAddLogs, false, false, 0);
					_gdprVBox.PackStart(hbox, false, false, 0);
					break;

				case EntityConsentmentState.ConsentmentRemoved:
					hbox.PackStart(new Gtk.Label("Esta entidade pediu o NÃO tratamento de dados (Esquecimento de dados). "), false, false, 0);
					_gdprVBox.PackStart(hbox, false, false, 0);

					lbAddLogs = new Gtk.LinkButton("moreInfo", "clique aqui");
					lbAddLogs.Clicked += Hyperlink_Clicked;
					hbox.PackStart(lbAddLogs, false, false, 0);
					_gdprVBox.PackStart(hbox, false, false, 0);
					break;
			}

			// ShowAll is needed because the new labels and link buttons are created hidden.
			_gdprVBox.ShowAll();
		}

		/// <summary>
		/// Runs an action based on the Uri of the clicked LinkButton, compared case-insensitively.
		/// "addFile" opens the archive upload. "moreInfo" shows the customer's GDPR response.
		/// "print" builds the consent form report. "digitalSignature" only shows a message. Any
		/// other Uri does nothing.
		/// </summary>
		private void Hyperlink_Clicked(object sender, EventArgs e)
		{
			if ((sender as LinkButton).Uri.Equals("addFile", StringComparison.InvariantCultureIgnoreCase))
			{
				AddToDigitalAchive();
			}
			else if ((sender as LinkButton).Uri.Equals("moreInfo", StringComparison.InvariantCultureIgnoreCase))
			{
				if (customer != null)
				{
					GDPRShowResponse gdprShowResponse = new GDPRShowResponse(this, customer);
				}
			}
			else if ((sender as LinkButton).Uri.Equals("print", StringComparison.InvariantCultureIgnoreCase))
			{
				if (customer != null)
				{
					// Printing needs at least one configured GDPR question. Otherwise a translated
					// info message is shown and no report is built.
					if (GlobalVars.GDPR.Questions == null || GlobalVars.GDPR.Questions.Count <= 0)
					{
						MessageDG.ShowInfo(this, "", Language.Translate(40730));

						return;
					}

					// Builds one report row per GDPR question, with the question text in
					// "Question" and a mark in "Value".
					DataTable dt = new DataTable();
					DataColumn dc = new DataColumn("Question", typeof(string));
					DataColumn dc2 = new DataColumn("Value", typeof(string));

					dt.Columns.Add(dc);
					dt.Columns.Add(dc2);
					foreach (KeyValuePair<int, string> q in GlobalVars.GDPR.Questions)
					{
						DataRow dr = dt.NewRow();
						dr["Question"] = q.Value;
						// With NET_GEST_ND active, "Value" is left blank. Otherwise it is preset
						// to "X". For example, two questions without the module give two rows,
						// each with Value "X".
						if (RalnoRa.Utils.SolroMex.IsModuleActive(LicenseModules.NET_GEST_ND))
						{
							dr["Value"] = "";
						}
						else
						{
							dr["Value"] = "X";
						}
						dt.Rows.Add(dr);
					}

					// The report uses the GDPR A4 layout, and the same table is used as both
					// DataTable and DataTable2. Customer fields are passed as named variables for
					// the consent template.
					ReportPrintUI.DinamicReport dr2 = new ReportPrintUI.DinamicReport
					{
						A4Rep = ReportInfoBO.GetReportA4Entity(ReportType.GDPR),
						DataTable = dt
					};
					dr2.A4Rep.Name = "Consentimento";
					dr2.DokFileName = "gdpr_consentment.dok";
					dr2.DataTable2 = dr2.DataTable;
					dr2.DokName = "Consentimento";
					dr2.ActionDate = "";
					dr2.ReportVars = new Dictionary<string, string>();
					dr2.ReportVars.Add("CUSTOMERKEYID", customer.KeyId);
					dr2.ReportVars.Add("CUSTOMERVAT", customer.Vat);
					dr2.ReportVars.Add("CUSTOMERNAME", customer.Name);
					dr2.ReportVars.Add("CUSTOMERPOSTALCODE", customer.PostalCode);
					dr2.ReportVars.Add("CUSTOMERADDRESS", customer.Address);
					dr2.ReportVars.Add("CUSTOMERCOUNTRY", customer.Country);
					dr2.ReportVars.Add("CUSTOMERCITY", customer.City);

					var reportPrintUi = new ReportPrintUI(this, dr2, true, true, true);
					// IsInThread is set to false before the print window is shown.
					reportPrintUi.IsInThread = false;
					reportPrintUi.ShowAll();
				}
			}
			else if ((sender as LinkButton).Uri.Equals("digitalSignature", StringComparison.InvariantCultureIgnoreCase))
			{
				//este feature não esta ligado, faltando muita coisa.
				MessageDG.ShowInfo(this, "", "Não foi possivel detectar leitor de Cartão de Cidadão.");
			}
		}

		/// <summary>
		/// Builds the address grid from a copy of the customer's AddressList, or from an empty list
		/// when there is no customer and no earlier list. Any exception is only logged, so the grid
		/// may be missing without an error shown to the user.
		/// </summary>
		void CreateEntityAddressGrid()
		{
			try
			{
				if (customer != null)
				{
					listOfEntityAddress = new List<EntityAddress>(customer.AddressList.ToArray());
				}

				if (listOfEntityAddress == null)
				{
					listOfEntityAddress = new List<EntityAddress>();
				}

				// Each column spec is "caption,property,alignment,width". The grid starts empty,
				// and ModifyList fills it after setup.
				dataGridEntityAddress = new DataGridList<EntityAddress>(new List<EntityAddress>(), new string[]
				{
					Language.Translate(104) + ",PostalCode,left,120",
					Language.Translate(33265) + ",AddressLine1,left,200",
					Language.Translate(40091) + ",PortNumber,left,120",
					Language.Translate(46058) + ",Neighborhood,left,120",
					Language.Translate(30451) + ",City,left,120",
					Language.Translate(31889) + ",Country,left,120"
				});

				dataGridEntityAddress.WidthRequest = 750;
				dataGridEntityAddress.HeightRequest = 200;
				dataGridEntityAddress.HeadersClickable = true;
				dataGridEntityAddress.SetSortableAndReordenable(true, true);
				dataGridEntityAddress.SetColumnsResizable(true);
				dataGridEntityAddress.SetTextMargin(30);
				dataGridEntityAddress.SetTextFont("Bold 10");
				dataGridEntityAddress.ModifyList(listOfEntityAddress);
				// Row activation fires two handlers. The grid's RowActivated loads the address
				// into the form, and the TreeView's RowActivated calls CleanContactEntrys.
				dataGridEntityAddress.RowActivated += OnDataGridEntityAddressClick;
				dataGridEntityAddress.TreeView.RowActivated += delegate(object a, RowActivatedArgs b)
				{
					CleanContactEntrys();
				};
				this.hboxGridEntityAddress.Add(dataGridEntityAddress);
				hboxGridEntityAddress.ShowAll();
			}
			catch (Exception ex)
			{
				Log.Write(ex.ToString());
			}
		}

		#region Endereços

		/// <summary>
		/// Deletes the selected address after the user confirms. Only when the provider's Delete
		/// returns true is the address removed from the local list and the customer, and the
		/// customer saved. After confirmation, the grid row, form and CurrentEntityAddress are
		/// cleared either way.
		/// </summary>
		protected void OnBtRemoveEntityAddressClicked(XDctrButtonWT sender)
		{
			try
			{
				EntityAddress selectedDocument = dataGridEntityAddress.GetSelectedDocument();
				if (selectedDocument != null && MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(6001) + "?") == MessageDG.MessageResponse.Yes)
				{
					if (_entityAddressProvider.Delete(selectedDocument))
					{
						listOfEntityAddress.Remove(selectedDocument);
						this.customer.AddressList.Remove(selectedDocument);
						DataOperationsManager.Save(_entityProvider, this.customer, false);
					}
					dataGridEntityAddress.RemoveDocument();
					CleanEntityAddressEntrys();
					CurrentEntityAddress = null;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex.ToString());
				MessageDG.ShowError(this, "", ex.Message);
			}
		}

		/// <summary>
		/// Prepares the form for a new address. Setting CurrentEntityAddress to null makes the next
		/// save an insert.
		/// </summary>
		protected void OnBtAddEntityAddressClicked(XDctrButtonWT sender)
		{
			if (customer != null)
			{
				EnableEntityAddressEntrys(true);
				CleanEntityAddressEntrys();
				CurrentEntityAddress = null;
			}
		}

		/// <summary>
		/// Copies the form into CurrentEntityAddress, or a new address, and saves it through the
		/// address provider. On success it updates the global and local lists, replaces the
		/// customer's AddressList, saves the customer and resets the form. Errors are logged and
		/// shown.
		/// </summary>
		protected void OnBtSaveEntityAddressClicked(XDctrButtonWT sender)
		{
			try
			{
				// Nothing is saved without a customer or when an entry is invalid.
				if (customer == null || HasInvalidEntrysAddress())
				{
					return;
				}

				// isNew is captured before an address is created below, because it tells the
				// provider whether to insert or update.
				bool isNew = (CurrentEntityAddress == null);
				if (CurrentEntityAddress == null)
				{
					CurrentEntityAddress = new EntityAddress();
				}

				CurrentEntityAddress.EntityKeyId = entryNumber.Text;
				CurrentEntityAddress.AddressLine1 = entryEntityAddress1.Text;
				CurrentEntityAddress.AddressLine2 = entryEntityAddress2.Text;
				CurrentEntityAddress.PostalCode = entryEntityAddressPostalCode.Text;

				// The state combo is used only when it is the widget packed in its hbox and has a
				// selection. Otherwise the free-text state entry is stored.
				if (WidgetIsInsideHbox(cbEntityAddressState, hboxEntityAddressState) && cbEntityAddressState.Active != -1)
				{
					var selectedState = this.GetSelectedStateInCbEntityAddressState();
					if (selectedState != null)
						CurrentEntityAddress.State = selectedState.Item2;
				}
				else
				{
					CurrentEntityAddress.State = entryEntityAddressState.Text;
				}

				// City and MunicipalCode come from the combo only when it is packed and both state
				// and city are selected. For free-text cities, MunicipalCode is set to 0.
				if (WidgetIsInsideHbox(cbEntityAddressCity, hboxEntityAddressCity) && cbEntityAddressState.Active != -1 && cbEntityAddressCity.Active != -1)
				{
					var selectedCity = this.GetSelectedCityInCbEntityAddressCity();
					if (selectedCity != null)
					{
						CurrentEntityAddress.MunicipalCode = selectedCity.Item1;
						CurrentEntityAddress.City = selectedCity.Item2;
					}
				}
				else
				{
					CurrentEntityAddress.City = entryEntityAddressCity.Text;
					CurrentEntityAddress.MunicipalCode = 0;
				}

				string countryValueActivated = cbEntityAddressCountry.ActiveText;
				// Finds the selected country text's position among countryList values and takes
				// the key at that position. For example, values ["Portugal","Spain"] with "Spain"
				// active gives index 1, so the second key. If nothing matches, the index is -1 and
				// ElementAtOrDefault returns the key type's default.
				CurrentEntityAddress.Country = countryList.Keys.ElementAtOrDefault(countryList.Values.ToList().FindIndex(x => x.Equals(countryValueActivated)));

				CurrentEntityAddress.Latitude = entryEntityAddressLatitude.Text;
				CurrentEntityAddress.Longitude = entryEntityAddressLongitude.Text;
				CurrentEntityAddress.DefaultShipmentAddress = checkButtonEntityAddressDefaultShipmentAddress.Active;
				// With no type selected, Active is -1, ElementAtOrDefault returns null, and
				// AddressType is stored as -1.
				AddressType addressType = addressesTypesFromEntityAddress.ElementAtOrDefault(cbEntityAddressType.Active);
				CurrentEntityAddress.AddressType = (addressType != null) ? addressType.Id : -1;
				CurrentEntityAddress.Neighborhood = entryEntityAddressNeighborhood.Text;
				CurrentEntityAddress.PortNumber = entryEntityAddressPortNumber.Text;
				CurrentEntityAddress.Complement = entryEntityAddressComplement.Text;
				CurrentEntityAddress.Reference = entryEntityAddressReference.Text;
				CurrentEntityAddress.DeliveryRegionId = _comboRegions.ElementAtOrDefault(cbEntityAddressDeliveryRegion.Active).Id;

				if (_entityAddressProvider.Save(CurrentEntityAddress, isNew))
				{
					
					// Removing before adding keeps one entry per address in each list. An edited
					// address that is found moves to the end of the list.
					GlobalVars.GlobalListAllEntityAddresses.Remove(CurrentEntityAddress);
					GlobalVars.GlobalListAllEntityAddresses.Add(CurrentEntityAddress);
					listOfEntityAddress.Remove(CurrentEntityAddress);
					listOfEntityAddress.Add(CurrentEntityAddress);
					// The customer gets a copy of the updated list, so later changes to
					// listOfEntityAddress don't change the customer's list directly.
					customer.AddressList = new List<EntityAddress>(listOfEntityAddress);

					DataOperationsManager.Save(_entityProvider, this.customer, false);
					RefreshEntityAddressDataGrid();
					CleanEntityAddressEntrys();
					CurrentEntityAddress = null;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex.ToString());
				MessageDG.ShowError(this, "", ex.Message);
			}
		}

		/// <summary>
		/// Opens the delivery-region dialog. Only when it returns -7, the value of
		/// Gtk.ResponseType.Close, does the region combo reload.
		/// </summary>
		protected void OnbtAddEntityAddressDeliveryRegionClicked(XDctrButtonWT button)
		{
			DeliveryRegionUI deliveryRegionUI = new DeliveryRegionUI("", this, DialogFlags.DestroyWithParent, new object[]
			{
			});
			if (deliveryRegionUI.Run() == -7)
			{
				// Removes index 0 once per region in the old list, which empties the combo before
				// the list is reloaded.
				_comboRegions.ForEach(x => cbEntityAddressDeliveryRegion.RemoveText(0));
				LoadComboRegions();
				// Each entry is "Description - value". Type 0 uses the currency mask, and other
				// types show a whole-number percentage, for example "Centro - 5%".
				_comboRegions.ForEach(x => cbEntityAddressDeliveryRegion.AppendText(x.Description + " - " + ((x.Type == 0) ? x.Value.ToString(GlobalVars.GlobalActualCurrency.MaskCurrency(false, true)) : x.Value.ToString("0") + "%")));
				cbEntityAddressDeliveryRegion.ShowAll();
				if (GlobalVars.GlobalListDeliveryRegion.Any())
				{
					// Selects the combo position of the region with the highest Id in the global
					// list.
					cbEntityAddressDeliveryRegion.Active = GetComboRegionPosition(GlobalVars.GlobalListDeliveryRegion.Max(l => l.Id));
				}
			}
		}

		/// <summary>
		/// Opens the address-type configuration. On -7 it clears the combo using the old list's
		/// count, reloads all types, and selects the one with the highest Id, or clears the
		/// selection when there are none.
		/// </summary>
		protected void OnbtAddEntityAddressTypeClicked(XDctrButtonWT button)
		{
			AddressTypeConfigUI addressTypeConfigUI = new AddressTypeConfigUI(this);
			if (addressTypeConfigUI.Run() == -7)
			{
				addressesTypesFromEntityAddress.ForEach(x => cbEntityAddressType.RemoveText(0));
				addressesTypesFromEntityAddress = new AddressTypeProvider().GetAll();
				addressesTypesFromEntityAddress.ForEach(x => cbEntityAddressType.AppendText(x.Description));
				if (addressesTypesFromEntityAddress.Any())
				{
					cbEntityAddressType.Active = addressesTypesFromEntityAddress.FindIndex(x => x.Id == addressesTypesFromEntityAddress.Max(l => l.Id));
				}
				else
				{
					cbEntityAddressType.Active = -1;
				}
				cbEntityAddressType.ShowAll();
			}
		}

		void EnableEntityAddressEntrys(bool enable)
		{
			this.hboxEntityAddresses.Sensitive = enable;
		}

		void EnableEntityAddressButtons(bool enable)
		{
			this.hEntityAddressButtonbox2.Sensitive = enable;
		}

		/// <summary>
		/// Resets every address field to its empty state. Country goes to the localization default,
		/// the state and city combos are re-packed at width 300, and the city combo is disabled.
		/// </summary>
		void CleanEntityAddressEntrys()
		{
			entryEntityAddress1.Text = "";
			entryEntityAddress2.Text = "";
			entryEntityAddressPostalCode.Text = "";
			cbEntityAddressCountry.Active = Localization.GetCountryPosition();
			cbEntityAddressState.Active = -1;
			PackStartEntityAddressCityWidget(cbEntityAddressCity, 300);
			cbEntityAddressCity.Active = -1;
			cbEntityAddressCity.Sensitive = false;
			cbEntityAddressType.Active = -1;
			// Selects the default delivery region. If its Id isn't in _comboRegions,
			// FirstOrDefault gives null and IndexOf returns -1, so nothing is selected.
			cbEntityAddressDeliveryRegion.Active = _comboRegions.IndexOf(_comboRegions.FirstOrDefault(x => x.Id == _defaultDeliveryRegionID));
			entryEntityAddressLatitude.Text = "";
			entryEntityAddressLongitude.Text = "";
			entryEntityAddressNeighborhood.Text = "";
			entryEntityAddressPortNumber.Text = "";
			entryEntityAddressComplement.Text = "";
			entryEntityAddressReference.Text = "";
			entryEntityAddressCity.Text = "";
			PackStartEntityAddressStateWidget(cbEntityAddressState, 300);
			entryEntityAddressState.Text = "";
			
			this.checkButtonEntityAddressDefaultShipmentAddress.Active = false;
		}

		/// <summary>
		/// Loads the selected grid row into the form and makes it CurrentEntityAddress, so the next
		/// save updates it instead of inserting.
		/// </summary>
		protected void OnDataGridEntityAddressClick(object sender, EventArgs e)
		{
			if (dataGridEntityAddress.GetSelectedDocument() != null)
			{
				EnableEntityAddressEntrys(true);
				CurrentEntityAddress = dataGridEntityAddress.GetSelectedDocument();
				entryEntityAddress1.Text = CurrentEntityAddress.AddressLine1;
				entryEntityAddress2.Text = CurrentEntityAddress.AddressLine2;
				entryEntityAddressPostalCode.Text = CurrentEntityAddress.PostalCode;
				// Looks up the country by key. An unknown country falls back to the localization
				// default position instead of leaving the combo empty.
				int country = countryList.Keys.ToList().FindIndex(x => x.Equals(CurrentEntityAddress.Country));
				if (country != -1)
				{
					cbEntityAddressCountry.Active = country;
				}
				else
				{
					cbEntityAddressCountry.Active = Localization.GetCountryPosition();
				}
				// An address type or delivery region no longer in the combo lists gives index -1,
				// which clears that selection.
				cbEntityAddressType.Active = addressesTypesFromEntityAddress.FindIndex(x => x.Id == CurrentEntityAddress.AddressType);
				entryEntityAddressLatitude.Text = CurrentEntityAddress.Latitude;
				entryEntityAddressLongitude.Text = CurrentEntityAddress.Longitude;
				checkButtonEntityAddressDefaultShipmentAddress.Active = CurrentEntityAddress.DefaultShipmentAddress;
				entryEntityAddressNeighborhood.Text = CurrentEntityAddress.Neighborhood;
				entryEntityAddressPortNumber.Text = CurrentEntityAddress.PortNumber;
				entryEntityAddressComplement.Text = CurrentEntityAddress.Complement;
				entryEntityAddressReference.Text = CurrentEntityAddress.Reference;
				cbEntityAddressDeliveryRegion.Active = _comboRegions.FindIndex(x => x.Id == CurrentEntityAddress.DeliveryRegionId);

				// State and city widgets are set up last, after the other fields are filled.
				SetupEntityAddressStateWidgets();
				SetupEntityAddressCityWidgets();
			}
		}

		/// <summary>
		/// Rebuilds listOfEntityAddress from the customer's current AddressList and hands it to the
		/// grid. ReConnectData runs even when no customer is loaded.
		/// </summary>
		protected void RefreshEntityAddressDataGrid()
		{
			if (customer != null)
			{
				listOfEntityAddress = new List<EntityAddress>(customer.AddressList.ToArray());
				dataGridEntityAddress.ModifyList(listOfEntityAddress);
			}
			dataGridEntityAddress.ReConnectData();
		}
		#endregion
	}
}
