/*
 * Builds the Brazilian fiscal sections of the item window (ISS, NCM, CEST and ICMS frames) and
 * packs each into a tab container held elsewhere in the partial class, storing the widgets in
 * fields so other code can read them. Typing an NCM code looks up its description in the global
 * NCM list and then calls RefreshCestFields, which rebuilds the CEST combo for that code.
 * GetCestCodeFromCombo and SetCestCodeOnCombo translate between combo positions and that list,
 * offset by one for the placeholder row. The ICMS helpers pick the frames that apply to a numeric
 * ICMS code, enable them and reset the entries of the rest to "0.00".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Business.Brazil;

using Gdk;
using Gtk;
using RalnoRa.Utils;

namespace XRest
{
    public partial class ItemUI : Gtk.Window
    {
        /// <summary>
        /// Builds the ISS frame, whose service-code combo fills the rate entry, and enables the
        /// frame only while the item type combo shows one particular translated text.
        /// </summary>
        private void AddISSFields()
        {
            try
            {
                HBox hboxISS = new HBox();

                Frame frameISS = new Frame("ISS");
                Label issCodeLbl = new Label("Código do Serviço:");
                issCodeLbl.WidthRequest = 110;
                issCodeLbl.Xalign = 0;

                Label issTaxLbl = new Label("Alíquota (%):");
                // The placeholder is inserted at index 0 of the fetched list itself, so a combo
                // index and a list index always point at the same service code.
                List<BrazilServiceTaxCodeBE> issCodeValueLbl = NFSeManager.GetServiceTaxes();
                var issCodeDefualtEmpty = new BrazilServiceTaxCodeBE();
                issCodeDefualtEmpty.Code = -1;
                issCodeDefualtEmpty.Description = BrazilFiscalDefaultComboBoxText;
                issCodeValueLbl.Insert(0, issCodeDefualtEmpty);

                var comboBoxItems = issCodeValueLbl.Select(o => o.LawItem + " - " + o.Description).ToArray();
                cmbISSCode = new ComboBox(comboBoxItems);
                cmbISSCode.WidthRequest = BrazilFiscalComboBoxWidth;

                entryISSTax = new Entry();
                entryISSTax.WidthRequest = 40;
                // The rate cannot be typed; it is only filled from the selected service code.
                entryISSTax.Sensitive = false;

                holdISS = new CheckButton("Retido na fonte");

                Label issTaxationTypeLbl = new Label("Tipo de Tributação: T");

                HBox issHbox = new HBox();
                issHbox.PackStart(issCodeLbl, false, false, 3);
                issHbox.PackStart(cmbISSCode, false, false, 3);
                issHbox.PackStart(issTaxLbl, false, false, 3);
                issHbox.PackStart(entryISSTax, false, false, 3);
                issHbox.PackStart(holdISS, false, false, 3);
                issHbox.PackStart(issTaxationTypeLbl, false, false, 3);

                cmbISSCode.Changed += (sender, e) => 
                {
                    // Index 0 is the placeholder, so choosing it leaves whatever rate was shown
                    // before; index -1 (no selection) is skipped too.
                    if (cmbISSCode.Active > 0)
                    {
                        // For example, Active = 3 reads issCodeValueLbl[3], the third real code
                        // after the placeholder, and shows its Value.
                        entryISSTax.Text = issCodeValueLbl[cmbISSCode.Active].Value.ToString();
                    }
                };

                VBox issVbox = new VBox();
                issVbox.PackStart(issHbox, false, false, 5);

                frameISS.Add(issVbox);

                    frameISS.WidthRequest = BrazilFiscalFrameWidth;
                    hboxISS.PackStart(frameISS, false, false, 0);

                _vboxFiscalBrazilIssTab.PackStart(hboxISS, false, false, 0);
                // Initial state is taken from the item type text at build time, so cmbItemType
                // must already exist and have an active entry here.
                if (cmbItemType.ActiveText.Equals(Language.Translate(13564)))
                {
                    frameISS.Sensitive = true;
                }
                else
                {
                    frameISS.Sensitive = false;
                }
                // Keeps the ISS frame in step with later item type changes; the sender is cast to
                // ComboBoxXD, so the handler assumes that combo type.
                cmbItemType.Changed += delegate(object sender, EventArgs e)
                {
                    if (((ComboBoxXD)sender).ActiveText.Equals(Language.Translate(13564)))
                    {
                        frameISS.Sensitive = true;
                    }
                    else
                    {
                        frameISS.Sensitive = false;
                    }
                };
            }
            catch (Exception exc)
            {
                // Any failure while building is logged, and the widgets created up to that point
                // stay as they are.
                Log.Write(@"[BR]: Erro ao carregar campos do ICMS. ERRO: " + exc);
            }
        }

		/// <summary>
		/// Builds the NCM frame with code entry, read-only description, origin radio buttons,
		/// search button and a label showing the NCM table's validity.
		/// </summary>
		private void AddNcmFields()
		{
			try 
			{
                HBox hboxNCM = new HBox();

				frameNCM = new Frame ("NCM");
				Label ncmCodeLbl = new Label ("Código NCM:");

				entryNcmCode = new Entry ();
				
				Entry entryNcmDescription = new Entry ();
				entryNcmDescription.Sensitive = false;
				
				// The first radio button starts a new group and the other three join it, so
				// exactly one origin is active at a time.
				radioNcmNational = new RadioButton ((RadioButton)null, "Nacional");
				radioNcmImported = new RadioButton (radioNcmNational, "Importado");
                radioNcmState= new RadioButton (radioNcmNational, "Estadual");
                radioNcmMunicipal = new RadioButton (radioNcmNational, "Municipal");

				radioNcmNational.Active = true;

				labelNcmTableExpiration = new Label();
				labelNcmTableExpiration.Xalign = 0;
				labelNcmTableExpiration.SetPadding(3,0);
				
				ncmCodeLbl.WidthRequest = ViewUtils.scale(88);
				ncmCodeLbl.Xalign = 0;
				
				entryNcmCode.WidthRequest = ViewUtils.scale(80);
				entryNcmDescription.WidthRequest = ViewUtils.scale(300);	
				
				radioNcmNational.WidthRequest = ViewUtils.scale(80);
				radioNcmImported.WidthRequest = ViewUtils.scale(80);
                radioNcmState.WidthRequest = ViewUtils.scale(80);
                radioNcmMunicipal.WidthRequest = ViewUtils.scale(80);
                labelNcmTableExpiration.WidthRequest = ViewUtils.scale(80);

                Button ncmBtnSearch = new Button("Procurar");
				
				HBox ncmHbox = new HBox();
				ncmHbox.PackStart(ncmCodeLbl, false, false, 3);
				ncmHbox.PackStart(entryNcmCode, false, false, 3);
				ncmHbox.PackStart(entryNcmDescription, false, false, 3);

				ncmHbox.PackStart(radioNcmNational, false, false, 3);
				ncmHbox.PackStart(radioNcmImported, false, false, 3);
                ncmHbox.PackStart(radioNcmState, false, false, 3);
                ncmHbox.PackStart(radioNcmMunicipal, false, false, 3);

                ncmHbox.PackStart(ncmBtnSearch, false, false, 3);

                
				/// atualizar o estado que aparece no ecran ///
				if (SolroMex.ClientCountryCode == 55) /// [BRASIL]
				{
					// The label text and both handlers are set only when the client country code
					// is 55; otherwise the label stays empty and the entry and button have no
					// behaviour.
					String expNCMMSG = "Tabela NCM não foi detectada";
					// An expiration date equal to DateTime.MinValue is read as "no table loaded",
					// so the default message is kept; any later date is shown with the short date
					// pattern.
					if ( RalnoRa.Business.Brazil.FiscalTables.NcmManager.NcmFileExpirationDate.Date > DateTime.MinValue.Date ) 
					{
						expNCMMSG = String.Format(string.Format("Tabela NCM válida até {0:d}", RalnoRa.Business.Brazil.FiscalTables.NcmManager.NcmFileExpirationDate));
					}
					
					labelNcmTableExpiration.Text = expNCMMSG;
					// Red when the table expired before today, which includes the MinValue case,
					// and green otherwise.
					if (RalnoRa.Business.Brazil.FiscalTables.NcmManager.NcmFileExpirationDate.Date < DateTime.Now.Date)
					{
						
						labelNcmTableExpiration.ModifyFg(StateType.Normal, new Gdk.Color(255, 000, 000));
					}
					else
					{
						labelNcmTableExpiration.ModifyFg(StateType.Normal,new Gdk.Color(000, 100, 000));
					}
					entryNcmCode.Changed += delegate {
						
						if (!string.IsNullOrEmpty(entryNcmCode.Text))
						{
							// For example, a 9-digit code shows the warning and sets the text to
							// "", which fires this handler again and takes the empty branch that
							// clears the description.
							if (entryNcmCode.Text.Length > 8)
							{
								MessageDG.ShowInfo(this, "NCM inválido", "O código NCM deve possuir no máximo 8 digitos");
								entryNcmCode.Text = "";
							}
							else
							{
								// atualiza a descrição do NCM								
								int codevalue = 0;
								// Text that is not a valid integer leaves the description as it
								// was.
								if (int.TryParse(entryNcmCode.Text, out codevalue))
								{
                                    // With a null global list the ?. yields null, so the
                                    // description is cleared rather than throwing.
                                    NcmBE filterNcm = GlobalVars.GlobalListNcmBE?.Find(l => l.Code == codevalue);
									
									if (filterNcm != null)
									{
										entryNcmDescription.Text = filterNcm.Description;
									}
									else
									{
										entryNcmDescription.Text = "";
									}
								}
							}
						}
						else
						{
							entryNcmDescription.Text = "";
						}

						// Runs after every change, including rejected and non-numeric input, so
						// the CEST options always follow the current entry text; comboCest and
						// frameCest must already exist by then.
						RefreshCestFields();
					};
					
					ncmBtnSearch.Clicked += delegate {
						// Without a loaded NCM list the search dialog is not opened and the user
						// is told to check the NCM.csv file.
						if (GlobalVars.GlobalListNcmBE == null || GlobalVars.GlobalListNcmBE.Count <= 0)
						{
							MessageDG.ShowExclamation (this, Constant.ApplicationName, "Não foi possível ler a informação relativa a NCM.\nVerifique se tem o ficheiro NCM.csv na pasta BIN da aplicação e se o ficheiro\ntem um formato válido.\nPara mais informações, contate o seu agente distribuidor.");
							return;
						}
						
						var quickListSearchNcmUI = new QuickListSearchUI<NcmBE>(this, GlobalVars.GlobalListNcmBE, QuickSearchTypes.NcmBR, 800 ,600, null);
						NcmBE ncmSelecionado = quickListSearchNcmUI.GetSelectedItem();
						
						if ( ncmSelecionado != null )
						{
							// Setting the code text fires the Changed handler above, which also
							// refreshes the CEST combo; the description is then set directly from
							// the selected item.
							entryNcmCode.Text = ncmSelecionado.Code.ToString();
							entryNcmDescription.Text = ncmSelecionado.Description.ToString();
						}
					};
				
				}
				
				VBox vboxNcm = new VBox();
				vboxNcm.PackStart(ncmHbox, false, false, 5);
				vboxNcm.PackStart(labelNcmTableExpiration, false, false, 5);
					
				frameNCM.Add(vboxNcm);
				
				frameNCM.WidthRequest = BrazilFiscalFrameWidth;
				hboxNCM.PackStart(frameNCM, false, false, 0);


                _vboxFiscalBrazilIdentificationTab.PackStart(hboxNCM, false, false, 0);
            } 
			catch (Exception exc) {
				Log.Write(@"[BR]: Erro ao carregar campos do NCM. ERRO: " + exc);
			}
        }

        /// <summary>
        /// Builds the CEST frame with an empty text combo whose entries are later filled by
        /// RefreshCestFields.
        /// </summary>
        private void AddCestFields()
        {
			try 
			{
                HBox hboxCEST = new HBox();

				frameCest = new Frame ("CEST");
				Label cestCodeLbl = new Label ("Código CEST:");
				cestCodeLbl.Xalign = 0;
				
				cestCodeLbl.WidthRequest = 80;
				
				comboCest = Gtk.ComboBox.NewText();
				comboCest.WidthRequest = BrazilFiscalComboBoxWidth;
				
				HBox cestHbox = new HBox();
				cestHbox.PackStart(cestCodeLbl, false, false, 3);
				cestHbox.PackStart(comboCest, true, true, 3);
				// The empty Fixed takes up the remaining width so the label and combo stay at the
				// left.
				cestHbox.PackStart(new Fixed(), true, true, 3);

				VBox vboxCest = new VBox();
				vboxCest.PackStart(cestHbox, false, false, 5);

				frameCest.Add(vboxCest);
				
				frameCest.WidthRequest = BrazilFiscalFrameWidth;
				hboxCEST.PackStart(frameCest, false, false, 0);
                
                _vboxFiscalBrazilIdentificationTab.PackStart(hboxCEST, false, false, 0);
            }
            catch (Exception exc)
            {
                // Only the exception message is logged here, not the full exception.
                Log.Write(@"[BR]: Erro ao carregar campos do CEST. ERRO: " + "\n" + exc.Message);
            }
		}

        /// <summary>
        /// Reloads the CEST options for the NCM code currently typed, and hides the CEST frame when
        /// there are none.
        /// </summary>
        private void RefreshCestFields() {

            if (_currentCestList == null) {
                _currentCestList = new List<CestBE>();
            }
            else {
                _currentCestList.Clear();
            }

            // An empty or non-numeric entry leaves ncmCode at 0, so no CEST list is fetched and
            // the frame ends up hidden.
            Int32 ncmCode = 0;
            Int32.TryParse(entryNcmCode.Text, out ncmCode);
            // Clear removes the combo's cell renderers, so one renderer and a fresh single-column
            // store are attached on each call and rows from the previous code are dropped.
            comboCest.Clear();
            var cell = new CellRendererText ();
			comboCest.PackStart(cell, false);
            comboCest.AddAttribute (cell, "text", 0);
            var store = new ListStore (typeof (string));
            comboCest.Model = store;

            if (ncmCode > 0) {
                _currentCestList = RalnoRa.Business.Brazil.FiscalTables.CestManager.GetCestListFromNcmCode(ncmCode);
                if (_currentCestList.Count > 0) {
                    // The placeholder row sits at combo index 0, so CEST item i appears at combo
                    // index i + 1.
                    comboCest.AppendText("-- Não Selecionado --");
                    for (int i = 0; i < _currentCestList.Count; i++) {
                        comboCest.AppendText(string.Format("{0} - {1}", _currentCestList[i].Code, _currentCestList[i].Description));
                    }
                    comboCest.Active = 0;
                }
            }

            // For example, an NCM code with three CEST entries gives four rows with the
            // placeholder active and the frame visible; a code with none hides the frame.
            frameCest.Visible = _currentCestList.Count > 0;
        }

        /// <summary>
        /// Maps the combo position back to a CEST code: Active = 2 returns
        /// _currentCestList[1].Code. The placeholder (0) and no selection (-1) return 0, and Count
        /// &gt;= Active keeps Active - 1 inside the list.
        /// </summary>
        private Int32 GetCestCodeFromCombo() {
            if ( _currentCestList != null 
              && _currentCestList.Count >= comboCest.Active
              && comboCest.Active > 0 ) {
                return _currentCestList[comboCest.Active - 1].Code;
            }
            return 0;
        }

        /// <summary>
        /// Selects the row whose CEST code matches, using the same one-row offset as
        /// GetCestCodeFromCombo; the list must already be filled by RefreshCestFields for the
        /// current NCM.
        /// </summary>
        private void SetCestCodeOnCombo(Int32 code) {
            if ( _currentCestList != null ) {
                for (int i = 0; i < _currentCestList.Count; i++) {
                    if (_currentCestList[i].Code == code) {
                        comboCest.Active = i + 1; // o indice 0 é desactivado exatamente porque corresponde ao valor "-- Não Selecionado --" e nb isse caso devemos eliminar a seleção
                        return;
                    }
                }
            }
            // No match, or no list yet, selects the placeholder row.
            comboCest.Active = 0;
        }

        ///  ------- ICMS --------- ///

        private void AddIcmsFields()
        {
            try
            {
                // Builds the ICMS frame with a CST/CSOSN combo and a rate entry; combo changes are
                // handled by CmbICMS_Changed.
                HBox hboxIcms = new HBox();

                frameIcms = new Frame("ICMS");
                Label cstLbl = new Label("CST/CSOSN:");
                cstLbl.WidthRequest = 80;
                cstLbl.Xalign = 0;

                Label aliqLbl = new Label("Alíquota (%):");

                // Only non-null CST and CSOSN entries are kept, and the placeholder with Code -1
                // is put at index 0 so a combo index also indexes _icmsList.
                _icmsList = _fiscalTaxesBrazilList.FindAll(f => f != null && (f.Type == FiscalTaxType.CST || f.Type == FiscalTaxType.CSOSN));
                FiscalTaxesBrazilBE defualtEmpty = new FiscalTaxesBrazilBE();
                defualtEmpty.Code = -1;
                defualtEmpty.FullDescription = BrazilFiscalDefaultComboBoxText;
                _icmsList.Insert(0, defualtEmpty);

                var comboBoxItems = _icmsList.Select(o =>  o.FullDescription).ToArray();
                cmbICMS = new ComboBox(comboBoxItems);
                cmbICMS.WidthRequest = BrazilFiscalComboBoxWidth;
                cmbICMS.Changed += CmbICMS_Changed;

                txtICMS = new Entry();

                HBox icmsHbox = new HBox();
                icmsHbox.PackStart(cstLbl, false, false, 3);
                icmsHbox.PackStart(cmbICMS, false, false, 3);
                icmsHbox.PackStart(aliqLbl, false, false, 3);
                icmsHbox.PackStart(txtICMS, false, false, 3);

                VBox icmsVbox = new VBox();
                icmsVbox.PackStart(icmsHbox, false, false, 5);

                this.frameIcms.Add(icmsVbox);

                frameIcms.WidthRequest = BrazilFiscalFrameWidth;
                hboxIcms.PackStart(this.frameIcms, false, false, 0);

                _vboxFiscalBrazilIcmsTab.PackStart(hboxIcms, false, false, 0);
            }
            catch (Exception exc)
            {
                Log.Write(@"[BR]: Erro ao carregar campos do ICMS. ERRO: " + exc);
            }
        }

        /// <summary>
        /// Disables all nine ICMS-related frames; SetupRelatedICMSWidgets only enables frames, so
        /// this is what turns the others off.
        /// </summary>
        private void CleanRelatedICMSFields() {
            frameICMSST.Sensitive = false;
            frameRedBC.Sensitive = false;
            frameFCP.Sensitive = false;
            frameFCPST.Sensitive = false;
            frameMVAST.Sensitive = false;
            frameRedBCST.Sensitive = false;
            frameDif.Sensitive = false;
            frameCredSN.Sensitive = false;
            frameST.Sensitive = false;
        }

        /// <summary>
        /// Pairs each related frame with its entry; a new dictionary is built on every call from
        /// the current field values.
        /// </summary>
        private Dictionary<Frame, Entry> GetRelatedICMSWidgets() {
            return new Dictionary<Frame, Entry> {
            { frameICMSST, txtICMSST }, { frameRedBC, txtRedBC }, { frameFCP, txtFCP }, 
            { frameFCPST, txtFCPST }, { frameMVAST, txtMVASTT }, { frameRedBCST, txtRedBCST },
            { frameDif, txtDif }, { frameCredSN, txtCredSN }, { frameST, txtST }
            };
        }

        /// <summary>
        /// Returns the frames that apply to a numeric ICMS code: for example 20 gives FCP and
        /// RedBC, 101 gives only CredSN, and any code not listed, such as 40, gives an empty list.
        /// </summary>
        private List<Frame> GetRelatedFramesByICMSRealCode(int icmsRealCode)
        {
            switch (icmsRealCode)
            {
                case 0: return new List<Frame> { frameFCP };
                case 10: return new List<Frame> { frameFCP, frameFCPST, frameMVAST, frameICMSST, frameRedBCST };
                case 20: return new List<Frame> { frameFCP, frameRedBC };
                case 30: return new List<Frame> { frameFCPST, frameRedBCST, frameMVAST, frameICMSST };
                case 51: return new List<Frame> { frameDif, frameFCP, frameRedBC };
                case 60: return new List<Frame> { frameRedBC, frameFCPST, frameICMSST, frameST };
                case 70: return new List<Frame> { frameICMSST, frameRedBC, frameFCP, frameFCPST, frameMVAST, frameRedBCST };
                case 90: return new List<Frame> { frameICMSST, frameFCP, frameMVAST, frameRedBCST, frameST };
                case 101: return new List<Frame> { frameCredSN };
                case 201: return new List<Frame> { frameMVAST, frameRedBCST, frameICMSST, frameFCPST, frameCredSN };
                case 202: return new List<Frame> { frameMVAST, frameRedBCST, frameICMSST, frameFCPST };
                case 500: return new List<Frame> { frameRedBC, frameFCPST, frameICMSST, frameST };
                case 900: return new List<Frame> { frameRedBC };
                default: return new List<Frame>();
            }
        }

        /// <summary>
        /// Enables the given frames and writes "0.00" into the entries of every frame not in the
        /// list; for code 101 the CredSN entry keeps its value and the other eight are reset, and
        /// an empty list resets all nine.
        /// </summary>
        private void SetupRelatedICMSWidgets(List<Frame> relatedFrames)
        {
            relatedFrames.ForEach(f => f.Sensitive = true);
            GetRelatedICMSWidgets()
                .Where(x => !relatedFrames.Contains(x.Key))
                .Select(x => x.Value)
                .ToList()
                .ForEach(x => x.Text = "0.00");
        }
    }
}
