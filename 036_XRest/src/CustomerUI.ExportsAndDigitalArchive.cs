/*
 * Handlers for the customer window. They export all named customers with their account balance to
 * a report, switch widget sensitivity as notebook pages change, renumber a customer, and fill form
 * fields from a CNPJ or Portuguese VAT lookup. They also attach a chosen file as a digital archive
 * entry and record GDPR consent for it. Most handlers read the loaded customer field, which is
 * null when no customer is open. LoadPhoto sets _photo, _photoStream and _photoPath, and SavePhoto
 * later reads them. The two price table helpers share the same offset of one between combo index
 * and _priceTableList position.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using Gdk;
using Gtk;

using RalnoRa;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities.Brazil;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Widgets;
using RalnoRa.License;

using SysEncoding = System.Text.Encoding;
using Encoding = System.Text.Encoding;
using View = System.Collections.IList;


using ReportStructure = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<RalnoRa.Framework.BasicColumn>>;

namespace XRest
{
	public partial class CustomerUI : Gtk.Window
	{		
		//------------------------------------------------
		//			Handlers
		//------------------------------------------------
		
		
		#region [ Handlers ]

		protected void HandlerExports(XDctrButtonWT button)
	    {
	   		// Any failure while building the query, reading the table or opening the exporter is
	   		// only logged; the user sees no message.
	   		try
            {
            	// The <<...>> tokens are placeholders that are replaced below with translated
            	// aliases. The balance subquery adds each 'C' movement and subtracts each 'D'
            	// movement, rounded to two decimals: credits 50.00 and 20.00 with a debit of 30.00
            	// give 40.00. A customer with no movements has no matching row, so the left join
            	// leaves its balance null.
            	string sql = @"SELECT KeyId AS <<NUMERO>>,
										       <<CUSTOMERS>>.Name AS <<NOME>>,
										       <<CUSTOMERS>>.Address AS <<MORADA>>,
                                               <<CUSTOMERS>>.Neighborhood AS <<BAIRRO>>,
										       <<CUSTOMERS>>.PostalCode AS <<CODPOSTAL>>,
										       <<CUSTOMERS>>.City AS <<CIDADE>>,
										       <<CUSTOMERS>>.State AS <<LOCALIDADE>>,
										       <<CUSTOMERS>>.Country AS <<PAIS>>,
										       <<CUSTOMERS>>.Vat AS <<NIF>>,
										       <<CUSTOMERS>>.BankName,
										       <<CUSTOMERS>>.BankIdentifierCode,
										       <<CUSTOMERS>>.BankIBAN,
										       <<CUSTOMERS>>.BankCardNumber,
										       <<CUSTOMERS>>.Phone1,
										       <<CUSTOMERS>>.Phone2,
										       <<CUSTOMERS>>.MobilePhone1,
										       <<CUSTOMERS>>.MobilePhone2,
										       <<CUSTOMERS>>.Fax1,
										       <<CUSTOMERS>>.Fax2,
										       <<CUSTOMERS>>.Email1,
										       <<CUSTOMERS>>.Email2,
										       <<CUSTOMERS>>.ContactName,
										       <<CUSTOMERS>>.ContactPhone,
										       <<CUSTOMERS>>.ContactEmail,
                                               <<CUSTOMERS>>.WebSite,
                                               <<CUSTOMERS>>.FaceBook,
                                               <<CUSTOMERS>>.LinkedIn,
                                               <<CUSTOMERS>>.Skype,
										       <<CUSTOMERS>>.Obs,
										       <<CUSTOMERS>>.DefaultRetailPrice,
										       <<CUSTOMERS>>.DefaultPaymentType,
										       <<CUSTOMERS>>.LimitCredit,
										       <<CUSTOMERS>>.LastPurchase,
										       ccbalance AS <<SALDO>>,
										       <<CUSTOMERS>>.Discount,
										       <<CUSTOMERS>>.DateOfBirth,
										       <<CUSTOMERS>>.Password,
										       <<CUSTOMERS>>.Latitude,
										       <<CUSTOMERS>>.Longitude,
										       <<CUSTOMERS>>.AlertCredit,
										       <<CUSTOMERS>>.DeliveryTaxItemId,
										       <<CUSTOMERS>>.HoldingTax,
										       <<CUSTOMERS>>.HoldingTaxAmount,
										       <<CUSTOMERS>>.HoldingTaxType,
										       <<CUSTOMERS>>.PicturePath,
										       <<CUSTOMERS>>.AlertMessage,
										       <<CUSTOMERS>>.ForbiddenDocuments,
										       <<CUSTOMERS>>.DefaultPaymentMode,       
										       users.Name AS <<VENDEDOR>>
										  FROM Entities AS <<CUSTOMERS>>
										  left join users on users.Id = <<CUSTOMERS>>.salesman
										   left join
										    (SELECT 
										        ifnull(sum(CASE
										                WHEN Type = 'C' THEN ((Round((Total + 0.000000), 2)))
										                WHEN Type = 'D' THEN ((- 1) * (Round((Total + 0.000000), 2)))
										                ELSE 0.000000
										            END), 0) AS ccBalance,
										            CustomerKeyId
										    FROM
										        CheckingAccountCustomers
										    group by CustomerKeyId) as cac ON <<CUSTOMERS>>.KeyId = cac.CustomerKeyId
										 WHERE keyid > 0 
										       AND
										       <<CUSTOMERS>>.Name != ''
										 <<ORDER>>;";

                // KeyId is compared as text elsewhere, so the cast gives numeric order; without it
                // "10" would sort before "9". Each database type needs its own cast keyword.
                if (IniFile.DbType == DbTypes.SQLITE)
                {
                    sql = sql.Replace("<<ORDER>>", "ORDER BY cast(KeyId as integer)");
                }
                else if (IniFile.DbType == DbTypes.MYSQL)
                {
                    sql = sql.Replace("<<ORDER>>", "ORDER BY cast(KeyId as signed)");
                }			    

			    // Aliases are stripped of spaces so each translated word stays a single identifier
			    // in the SQL. <<CUSTOMERS>> is used as a table alias throughout, so it must be
			    // replaced like the column aliases.
			    sql = sql.Replace("<<CUSTOMERS>>", Language.Translate(100).Replace(" ", ""));
	            sql = sql.Replace("<<VENDEDOR>>", Language.Translate(14080).Replace(" ", ""));
			    sql = sql.Replace("<<SALDO>>", Language.Translate(4271).Replace(" ", ""));
				sql = sql.Replace("<<NIF>>", Language.Translate(4262).Replace(" ", ""));
				sql = sql.Replace("<<PAIS>>", Language.Translate(4261).Replace(" ", ""));
				sql = sql.Replace("<<LOCALIDADE>>", Language.Translate(4259).Replace(" ", ""));
				sql = sql.Replace("<<CIDADE>>", Language.Translate(2506).Replace(" ", ""));
				sql = sql.Replace("<<CODPOSTAL>>", Language.Translate(2505).Replace(" ", ""));
				sql = sql.Replace("<<MORADA>>", Language.Translate(4302).Replace(" ", ""));
                sql = sql.Replace("<<BAIRRO>>", Language.Translate(46866).Replace(" ", ""));
				sql = sql.Replace("<<NOME>>", Language.Translate(4256).Replace(" ", ""));
				// The number caption also loses its periods, since an abbreviation ending in "."
				// would not be a valid alias.
				sql = sql.Replace("<<NUMERO>>", Language.Translate(102).Replace(".", "").Replace(" ", ""));

                // Rows come back in the order set by the <<ORDER>> clause chosen above.
                DataTable vendorTable = Db.CurrentDatabase.GetDataTable(sql);
				vendorTable.TableName = Language.Translate(33192);

			    // Column layout for the report. Width values are relative. FieldCaption gives a
			    // shorter or different header where the field name alone is not the wanted
			    // caption.
			    List<BasicColumn> fields = new List<BasicColumn>
			    {
			    	new BasicColumn { FieldName = "Número", Width = 0.5 },
			        new BasicColumn { FieldName = "Nome", Width = 2.0 },
			        new BasicColumn { FieldName = "Morada", Width = 3.0 },
                    new BasicColumn { FieldName = "Bairro", Width = 2.0 },
			        new BasicColumn { FieldName = "CódigoPostal", FieldCaption = "Cód. Postal", Width = 0.6 },
			        new BasicColumn { FieldName = "Cidade", Width = 1.0 },
			        new BasicColumn { FieldName = "Localidade" },
			        new BasicColumn { FieldName = "País", Width = 0.5 },
			        new BasicColumn { FieldName = "NIF", Width = 0.8, HorizontalAlignment = ColumnHorizontalContentAlignment.Center },
			        new BasicColumn { FieldName = "ContactPhone", FieldCaption = "Tel. Contato", Width = 0.8, HorizontalAlignment = ColumnHorizontalContentAlignment.Center }
			    };
			    
			    // The exporter gets the window as parent, the table and the layout; the instance
			    // is not kept.
			    new ReportExporterDG(this, vendorTable, fields);
			  }
            catch(Exception error)
            {
                Log.Write(error);
            }
	    }
        
        /// <summary>
        /// Runs on every tab change, so the widget state is rebuilt from the current customer each
        /// time and not kept from the previous page.
        /// </summary>
        protected void OnNotebook1SwitchPage(object o, int page)
        {
			// Contact entries are turned off on any page other than 1 when no customer is loaded.
			if (page != 1 && customer == null)
			{
				EnableContactEntrys(false);
			}

			// The city and state widgets are set up again before the address grid is enabled or
			// cleared.
			SetupEntityAddressCityWidgets();
			SetupEntityAddressStateWidgets();

			// Without a customer the address grid is emptied so it shows no rows from an earlier
			// customer.
			if (customer == null)
			{
				EnableEntityAddressButtons(false);
				EnableEntityAddressEntrys(false);
				dataGridEntityAddress.ModifyList(new List<EntityAddress>());
			}
			else
			{
				RefreshEntityAddressDataGrid();
				EnableEntityAddressButtons(true);
			}

			// Task history is reloaded only when page 3 is shown.
			if (page == 3)
			{
				this.RefreshTaskHistory();
			}

			// Page 0 keeps the buttons usable even without a customer, for example to save a new
			// one.
			if (page == 0 || customer != null)
			{
			    EnableDisableButtons(true);
			}
			else
			{
			    EnableDisableButtons(false);
			}

			// Called last so the sensitive-data settings apply after the enable and disable calls
			// above.
			RaiseSensitiveDataConfig();
        }
        
	    private void EnableDisableButtons(bool enable)
	    {
	        // Offline mode overrides the caller, so every button listed stays insensitive whatever
	        // enable was passed.
	        if (GlobalVars.IsOffline)
	        {
                enable = false;
	        }
	        btSave.Sensitive = enable;
		    btDelete.Sensitive = enable;
		    btExtract.Sensitive = enable;
		    btAddContact.Sensitive = enable;
		    btAddHistory.Sensitive = enable;
		    btSaveContact.Sensitive = enable;
		    btSaveHistory.Sensitive = enable;
		    btRemoveContact.Sensitive = enable;
		    btRemoveHistory.Sensitive = enable;
	    }
        
		/// <summary>
		/// Renumbering order: check that the new number is free, load the current record, move
		/// related rows, then save the record under the new key and reload the form.
		/// </summary>
		private void OnChangeNumberClicked(XDctrButtonWT sender)
		{
			try
			{
			    var dialog = new ChangeCustomerNumberUI(this);

			    var response = dialog.Run();

			    if (response == (int)Gtk.ResponseType.Accept)
			    {
			        // An existing entity with the requested number stops the change before
			        // anything is written.
			        var alreadyExist = _entityProvider.Get(dialog.Number);
			        if (alreadyExist != null)
			        {
			            MessageDG.ShowInfo(this, "", Language.Translate(14065));
			            return;
			        }

			        // The current record is looked up by the number shown in the form, not through
			        // the customer field.
			        var client = _entityProvider.Get(entryNumber.Text);

			        if (client != null)
			        {
			            // Related rows are moved to the new key first; if that fails, the record
			            // keeps its old KeyId and is not saved.
			            if (!UpdateCustomersKeyId(client.KeyId, dialog.Number))
			            {
			                MessageDG.ShowError(this, Constant.ApplicationName, "Não foi possível alterar o número");
			                return;
			            }

			            client.KeyId = dialog.Number;

				        _entityProvider.Save(client, false);

				        entryNumber.Text = dialog.Number;

				        // Passing nulls reuses the number-entry handler to reload the form for the
				        // new number.
				        this.OnKeyIDTextInsert(null, null);
			        }
			        else
			        {
			            MessageDG.ShowInfo(this, "", Language.Translate(10423));
			        }
			    }

			} catch (Exception error) {
				
				Log.Write(error);
			}
		}
        
		/// <summary>
		/// Requires customer to be non-null. Three cases: a stored thumbnail and a new image update
		/// the stored pictures; no thumbnail and a new image store new ones; a thumbnail but no
		/// image deletes both. In every other case nothing changes.
		/// </summary>
		private void SavePhoto()
		{
		    PictureResourceManager resourceManager = new PictureResourceManager();

            // _photoStream is only set by LoadPhoto, so an image shown without a fresh load skips
            // the first two branches.
            if (!object.Equals(customer.ThumbId ,Guid.Empty) && _photo.Pixbuf != null && this._photoStream != null)
            {
				try
				{
				    var stream = new System.Drawing.Bitmap(this._photoStream);
				    // PicturePath is assigned after the update, so a failed update leaves the
				    // customer's path unchanged.
				    resourceManager.UpdatePicture(this.customer.PictureId, this.customer.ThumbId, stream);
				    this.customer.PicturePath = this._photoPath;
				}
				catch (Exception e)
				{
					MessageDG.ShowInfo(this, Language.Translate(32290), e.Message);
				}
            }
            else if (object.Equals(customer.ThumbId, Guid.Empty) && _photo.Pixbuf != null && this._photoStream != null)
            {
				try
				{
				    var stream = new System.Drawing.Bitmap(this._photoStream);
				    // SavePicture returns two ids: index 0 is kept as the picture id and index 1
				    // as the thumbnail id.
				    var ids = resourceManager.SavePicture(stream, false);
				    customer.PictureId = ids[0];
				    customer.ThumbId = ids[1];
				    this.customer.PicturePath = this._photoPath;
				}
				catch (Exception e)
				{
					MessageDG.ShowInfo(this, Language.Translate(32290), e.Message);
				}
            }
            else if (!object.Equals(customer.ThumbId, Guid.Empty) && _photo.Pixbuf == null)
            {
                // Both stored images are removed and all three fields cleared, so a later save
                // stores the customer without a picture.
                resourceManager.Delete(this.customer.ThumbId);
                resourceManager.Delete(this.customer.PictureId);
                this.customer.ThumbId = Guid.Empty;
                this.customer.PictureId = Guid.Empty;
                this.customer.PicturePath = string.Empty; 
            }
		}
        
		
		/// <summary>
		/// The chosen file is loaded at 100 by 100 pixels without keeping its aspect ratio. The
		/// stream holds a PNG of that scaled image, not the original file bytes, while _photoPath
		/// keeps the original file path.
		/// </summary>
		protected void LoadPhoto(XDctrButtonWT sender)
		{
		    try
            {
            	string markImage = new ImageSelectorDG(this)
				{
					DefaultFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
				}.GetImagePath();

                // An empty path means the user picked nothing, so the current photo and stream are
                // left as they were.
                if (!string.IsNullOrEmpty(markImage))
                {
                    _photo.Pixbuf = new Gdk.Pixbuf(markImage, 100, 100, false);
                    this._photoStream = new MemoryStream(_photo.Pixbuf.SaveToBuffer("png"));
                    this._photoPath = markImage;
                }
                else
                {
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(10492));
                }
              }
              catch (Exception error)
              {
                  Log.Write(error.Message);
                  MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(14132));
              }
		}
		
		
		/// <summary>
		/// The wrapper takes the old key first but the provider call takes the new key first;
		/// returning false lets the caller stop before saving.
		/// </summary>
		private bool UpdateCustomersKeyId(string oldCustomerKeyId, string newCustomerKeyId)
		{
		    try
		    {
		        _entityProvider.UpdateCustomersKeyId(newCustomerKeyId, oldCustomerKeyId);
		        return true;
		    }
		    catch (Exception err)
		    {
		        Log.Write(err.ToString());
		        return false;
		    }
		}

		/// <summary>
		/// Shows the descriptions of every type except the customer's main EntityType, comma
		/// separated. With no types the entry text is left untouched.
		/// </summary>
		private void RaiseAlternativeEntityTypes()
		{
			if (customer.Types != null && customer.Types.Count > 0)
			{
				var allothertypes = customer.Types.Where(t => t.Key != customer.EntityType).Select(t => t.Value.Description).ToArray();
				entryEntityTypes.Text = String.Join(",", allothertypes);
			}
		}

		/// <summary>
		/// The dialog is opened even without a loaded customer. The selection is always kept in
		/// _selectedEntityTypes for later use.
		/// </summary>
		private void AddEntityTypes_Clicked(XDctrButtonWT button)
		{
			EntityTypesSelectionUI dialog = new EntityTypesSelectionUI(this, customer);
			dialog.Run();
			if (dialog.Response == MessageDG.MessageResponse.Ok)
			{
				_selectedEntityTypes = dialog.SelectedEntityTypes;
				string[] alltypes = new string[0];
				if (customer != null)
				{
					// With a customer the selection is written to it, and the main type is left
					// out of the text.
					customer.Types = _selectedEntityTypes;
					alltypes = customer.Types.Where(t => t.Key != customer.EntityType).Select(t => t.Value.Description).ToArray();
				}
				else
				{
					// Without a customer there is no main type, so key 0 is left out instead: {0:
					// A, 2: B} shows "B".
					alltypes = _selectedEntityTypes.Where(t => t.Key != 0).Select(t => t.Value.Description).ToArray();
				}
				entryEntityTypes.Text = string.Join(",", alltypes);
			}			
		}

		private void LoadBrazilData_Clicked(XDctrButtonWT button)
		{
			// A CPF is rejected before the CNPJ check, so only a valid CNPJ reaches the lookup.
			if (FunctionValidation.ValidateCPF(entryNif.Text)) { MessageDG.ShowExclamation(this, "Aviso", "Funcionalidade disponível apenas para CNPJ"); return; }
			if (!FunctionValidation.ValidateCNPJ(entryNif.Text)) { MessageDG.ShowExclamation(this, "Aviso", "O CNPJ que inseriu não é válido"); return; }
			try
			{
				// A null result ends the handler without any message.
				var companyInfo = BrazilianCompanyInfo.Get(entryNif.Text);

				if (companyInfo != null)
				{
					// Each field is filled only when it is still empty, so values the user typed
					// are never overwritten.
					if (string.IsNullOrWhiteSpace(entryName.Text) && companyInfo.nome != null) { entryName.Text = companyInfo.nome; }
					if (string.IsNullOrWhiteSpace(entryEmail1.Text) && companyInfo.email != null) { entryEmail1.Text = companyInfo.email; }
					// Separators are removed from the postal code: "01.310-100" becomes
					// "01310100".
					if (string.IsNullOrWhiteSpace(entryPostalCode.Text) && companyInfo.cep != null) { entryPostalCode.Text = companyInfo.cep.Replace("-", "").Replace(".", ""); }
					if (string.IsNullOrWhiteSpace(entryAddress.Text) && companyInfo.logradouro != null) { entryAddress.Text = companyInfo.logradouro; }
					if (string.IsNullOrWhiteSpace(entryPortNumber.Text) && companyInfo.numero != null) { entryPortNumber.Text = companyInfo.numero; }
					if (string.IsNullOrWhiteSpace(entryComplement.Text) && companyInfo.complemento != null) { entryComplement.Text = companyInfo.complemento; }
					if (string.IsNullOrWhiteSpace(entryNeighborhood.Text) && companyInfo.bairro != null) { entryNeighborhood.Text = companyInfo.bairro; }
					// The state index is the position in UFCodes whose second item matches the
					// state from GetState; no match gives -1, which leaves the combo unselected.
					if (cbState.Active == -1 && companyInfo.uf != null) { cbState.Active = BrazilFiscalConfigBE.UFCodes.Keys.ToList().FindIndex(x => x.Item2 == BrazilFiscalConfigBE.GetState(companyInfo.uf)); }
					// The municipality is searched only inside the list of the selected state.
					// Names are upper-cased before comparing with the returned municipio, which is
					// used as it comes.
					if (cbMunicipalCode.Active == -1 && companyInfo.municipio != null) { var selectedUF = BrazilFiscalConfigBE.UFCodes.ElementAtOrDefault(cbState.Active); if (selectedUF.Value != null) { cbMunicipalCode.Active = selectedUF.Value.FindIndex(x => x.Item2.ToUpper() == companyInfo.municipio); } }

					MessageDG.ShowInfo(this, Constant.ApplicationName, "Dados do CNPJ carregados com sucesso!");
				}
			}
			catch
			{
				// Any exception from the lookup or the field filling ends in this one generic
				// error.
				MessageDG.ShowError(this, Constant.ApplicationName, "Não foi possível carregar os dados");
			}
		}

		/// <summary>
		/// Runs only when the name entry is blank; a filled name, or online VAT checking turned off
		/// in the terminal settings, both end with the same message.
		/// </summary>
		private void LoadPortugalData_Clicked(XDctrButtonWT button)
		{
			if (entryName.Text.Trim() != "")
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, "Não foi possivel obter dados sobre este NIF");
				return;
			}
			if (IniFile.TerminalConfiguration.OnlineVat)
			{
				try
				{
					// The VAT number is always checked with the "PT" country code.
					var webCheck = VatCheckExtension.GetEntityByVat(new VATCheck("PT", entryNif.Text));
					if (webCheck != null && !webCheck.Success)
					{
						webCheck.ShowErrorMessage(true);
						return;
					}					
					// Unlike the Brazil lookup, these four fields are overwritten with the
					// response values.
					entryName.Text = webCheck.ResponseData.Name;
					entryState.Text = webCheck.ResponseData.State;
					entryAddress.Text = webCheck.ResponseData.Address;
					entryPostalCode.Text = webCheck.ResponseData.PostalCode;
				}
				catch(Exception ex)
				{
					// Errors are logged only; the form is left as far as it got.
					Log.Write(ex);
					return;
				}
			}
			else
			{
				MessageDG.ShowInfo(this, Constant.ApplicationName, "Não foi possivel obter dados sobre este NIF");
				return;
			}
		}

		/// <summary>
		/// Combo index 0 stands for no price table and returns 0; index n maps to _priceTableList[n
		/// - 1], so Active 2 gives the Id at position 1.
		/// </summary>
		private int GetPriceTableIdFromComboBox(Gtk.ComboBox combo)
		{
			int priceTableId = 0;

			if (combo != null && combo.Active > 0)
			{
				priceTableId = _priceTableList[combo.Active - 1].Id;
			}

			return priceTableId;
		}

		/// <summary>
		/// The inverse of the previous helper: an id at list position i gives combo index i + 1,
		/// and an unknown id gives 0, the no-table entry.
		/// </summary>
		private int GetListIndexByPriceTableId(int id)
		{
			for (int i = 0; i < _priceTableList.Count; i++)
			{
				if (_priceTableList[i].Id == id) { return i + 1; } 
			}
			return 0;
		}
		#endregion

		/// <summary>
		/// Lets the user pick one file and attach it to the loaded customer as a "#RGPD" archive.
		/// It then records a manually scanned GDPR consent and marks the customer as approved.
		/// Requires customer to be non-null once a file is chosen.
		/// </summary>
		private void AddToDigitalAchive()
		{
			try
			{				
				string fileName = "";

				FileChooserDialog fileChooserDialog = new FileChooserDialog(
					Language.Translate(14494), 
					this, 
					FileChooserAction.Open);

				// The dialog starts in the user's desktop folder and accepts any file.
				fileChooserDialog.SetCurrentFolderUri(System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
				fileChooserDialog.Modal = true;
				fileChooserDialog.TypeHint = Gdk.WindowTypeHint.Dialog;
				fileChooserDialog.AddButton(Stock.Cancel, ResponseType.Cancel);
				fileChooserDialog.AddButton(Stock.Open, ResponseType.Accept);
				fileChooserDialog.Filter = new FileFilter();
				fileChooserDialog.Filter.AddPattern("*.*");
				fileChooserDialog.SelectMultiple = false;

				if (fileChooserDialog.Run() == (int)ResponseType.Accept)
				{
					fileName = fileChooserDialog.Filename;
				}

				// The dialog is closed before any work on the file, so later errors do not leave
				// it open.
				fileChooserDialog.Destroy();
				fileChooserDialog.Dispose();

				if (!string.IsNullOrWhiteSpace(fileName))
				{
					bool createDigitalArchive = true;
					// -1 means no answers came from the consent dialog; it is replaced further
					// down by the sum of all question keys.
					int gdprQuestions = -1;

					// Create new GDPR Consentment Request item (Batch)
					if (SolroMex.IsModuleActive(LicenseModules.GDPRConsentmentBase))
					{
						// When the GDPR module is licensed, the user must confirm the consent
						// questions; cancelling drops the whole attachment.
						GDPRConsentmentImport dialog = new GDPRConsentmentImport(this);
						dialog.Run();
						if (dialog.Response == MessageDG.MessageResponse.Ok)
						{
							gdprQuestions = dialog.ConsentmentQuestions;
							createDigitalArchive = true;
						}
						else
						{
							createDigitalArchive = false;
						}
					}

					if (createDigitalArchive)
					{
						FileInfo newFile = new FileInfo(fileName);
						// The customer's KeyId is passed as both arguments to build the storage
						// folder.
						string entityFolder = GetEntityFolder(customer.KeyId, customer.KeyId);

						// Save new Digital Archive
						var digitalArchive = new DigitalArchive()
						{
							Name = System.IO.Path.GetFileNameWithoutExtension(newFile.Name),
							Description = newFile.Name,
							CreationDate = DateTime.Now,
							CreationUserId = GlobalVars.GlobalEmployeeNumber,
							Extension = newFile.Extension,
							Guid = Guid.NewGuid(),
							HashTag = "#RGPD",
							InMemory = false,
							LastChange = DateTime.Now,
							LastUserChange = DateTime.Now,
							Path = entityFolder,
							Content = File.ReadAllBytes(newFile.FullName)
						};

						// Create new GDPR Consentment Batch Identifier
						var consentmentBatchIdentifier = SensitiveDataManager.CreateNewConsentmentBatchId(GlobalVars.GDPR.Questions, "");
						// Without a batch id no consent response can be recorded, so the
						// attachment stops here and nothing is stored.
						if (consentmentBatchIdentifier == null)
						{
							MessageDG.ShowExclamation(this, Language.Translate(63), "Erro ao gerar/obter novo lote de comunicação.");
							return;
						}

						// Save Digital Archive
						DigitalArchiveProvider daprovider = new DigitalArchiveProvider(Db.CurrentDatabase.Clone());
						// The archive is written through a cloned database connection and only on
						// MySQL; on other database types savedArchive stays true and only the
						// consent is recorded.
						bool savedArchive = true;
						if (IniFile.DbType == DbTypes.MYSQL)
						{
							savedArchive = daprovider.Save(digitalArchive, true);
						}

						// Create GDPR Consentment Response
						if (savedArchive)
						{
							// With no dialog answers, Answers is the sum of the question keys:
							// keys 1, 2 and 4 give 7.
							var response = new GDPREntityConsentmentResponse()
							{
								BatchId = consentmentBatchIdentifier,
								EntityId = customer.Guid.ToString(),
								ResponseDate = DateTime.Now,
								Type = GDPRConsentPaths.ManualScanned,
								Answers = gdprQuestions == -1 ? GlobalVars.GDPR.Questions.Sum(x=>x.Key) : gdprQuestions
							};

							var gdprProvider = new GDPREntityConsentmentResponseProvider();
							if (gdprProvider.Save(response))
							{
								// The status is set on the object first and then stored; the GDPR
								// panel is reloaded only when storing succeeds.
								customer.EntityConsentmentStatus = EntityConsentmentState.Approved;
								if (SensitiveDataManager.UpdateEntityConsentmentStatus(customer))
								{
									LoadGDPRPanel();
									Console.WriteLine("Update EntityConsentmentStatus OK");
								}
								else
								{
									Console.WriteLine("Update EntityConsentmentStatus NOT OK");
								}
							}
						}
					}
				}

				fileChooserDialog.Destroy();
			}
			catch (Exception ex)
			{
				// Any exception, including a failed file read, is only written to the console.
				Console.WriteLine(ex);
			}
		}
	}
}
