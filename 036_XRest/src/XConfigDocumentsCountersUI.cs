/*
 * Shows the document counters, loaded once from DocumentCounterProvider, in a grid form with
 * buttons to choose and save the printable columns and to export the grid.
 * SolroMex.ClientCountryCode decides which extra actions on the selected counter are added. For
 * 351 it adds registering, cancelling and finishing the series through
 * SeriesCommunicationWebService, plus typing a validation code. For CountryCode.Brasil it adds
 * overriding the next document number. Each action reads the grid selection, checks it, asks for
 * confirmation, calls the provider or web service and then rebinds the same in-memory list with
 * RefreshGrid.
 */
using Gdk;
using System;
using Gtk;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using RalnoRa.Entities;
using System.Linq;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Framework;
using XRest.UI_Dialog;

namespace XRest
{
	/// <summary>
	/// Implements IConfig so that ConfigProvider.Get and Save can be handed this form, which turns
	/// its printable-column layout into JSON and back through Serialize and Deserialize.
	/// </summary>
	public class XConfigDocumentsCountersUI : CommonFormUI, IConfig
	{
		#region Class Fields

		private XDctrGridView<XConfigDocumentsCountersBE> _grid;
		private List<XDctrGridViewColumn.Settings> _gridDefaultViewColumns;
		private List<XDctrGridViewColumn.Settings> _gridDefaultPrintColumns;
		/// <summary>
		/// Current printable-column layout; the columns dialog replaces it, Serialize stores it and
		/// export uses its visible entries.
		/// </summary>
		private List<XDctrGridViewColumn.Settings> _gridPrintColumns;

		/// <summary>
		/// Loaded once in the constructor and never re-queried; RefreshGrid rebinds this same list.
		/// </summary>
		private List<XConfigDocumentsCountersBE> _listDocumentsCounters;
		private DocumentCounterProvider _documentsCountersProvider;

		/// <summary>
		/// Working counter for the Cancel and Finish actions; SelectedItemChanged sets it to a
		/// clone of the selection, while the Communicate action sets it to the grid item itself.
		/// </summary>
		private XConfigDocumentsCountersBE _counter;
		private ConfigProvider _configProvider;
		#endregion

		#region Constructor

		public XConfigDocumentsCountersUI(Gtk.Window parent)
			: base(parent, 800, 600, "XRest.XConfigDocumentsCounters", Language.Translate(4003))
		{
			Initialize(CommonFormUI.FormType.ExitOnlyForm);

			// The provider and counter list must exist before MyBuild, which binds the grid to the
			// list and uses _configProvider.
			_documentsCountersProvider = new DocumentCounterProvider();
			_listDocumentsCounters = _documentsCountersProvider.GetAll();
			_configProvider = new ConfigProvider();

			MyBuild();
		}

		#endregion

		#region Class Methods

		/// <summary>
		/// Builds the default columns first, then calls _configProvider.Get so any stored printable
		/// layout can replace _gridPrintColumns before the grid and buttons are created.
		/// </summary>
		public void MyBuild()
		{

			#region Grids Config

			_gridDefaultViewColumns = new List<XDctrGridViewColumn.Settings>();

			_gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("DocumentShortDescriptionHolder", null, null, true, false) { Caption = Language.Translate(10412) });
			_gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("DocumentDescriptionHolder", null, null, true, false) { Caption = Language.Translate(0070) });
			_gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("DocumentSerieDescriptionHolder", null, null, true, false) { Caption = Language.Translate(10449) });
			_gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("Counter", null, null, true, false) { Caption = Language.Translate(10465) });
			// The series-code and state columns are shown only under the same country-code
			// condition that adds the series communication buttons.
			if (SolroMex.ClientCountryCode == 351)
			{
				_gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("DocumentSeriesId", null, null, true, false) { Caption = Language.Translate(40744) });
				_gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("ATSeriesState", null, null, true, false) { Caption = "Estado" });
			}
			_gridPrintColumns = _gridDefaultPrintColumns = _gridDefaultViewColumns;

			_configProvider.Get(this);

			_grid = new XDctrGridView<XConfigDocumentsCountersBE>(_listDocumentsCounters, null, _gridDefaultViewColumns, IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard, false);
			_grid.Settings.Title = Language.Translate(4003);
			_grid.SelectedItemChanged += SelectedItemChanged;
			Content.PackStart(_grid, true, true, 6);
			#endregion

			XDctrButtonWT columnsConfigButton = new XDctrButtonWT(new Pixbuf(Constant.PathStyleImageIcon + "config.png", ViewUtils.scale(25), ViewUtils.scaleHeight(25), true)) { WidthRequest = 40 };
			columnsConfigButton.Clicked += delegate
			{
				// Only the printable-column result is kept and saved; the view-column list passed
				// back is ignored, and a null print list leaves the current layout and stored
				// config unchanged.
				_grid.ShowColumnsConfig(null, _gridDefaultPrintColumns, _gridPrintColumns, delegate (List<XDctrGridViewColumn.Settings> gridViewColumns, List<XDctrGridViewColumn.Settings> gridPrintColumns)
				{
					if (gridPrintColumns != null)
					{
						_gridPrintColumns = gridPrintColumns;
						_configProvider.Save(this);
					}
				});
			};

			XDctrButtonWT exportButton = new XDctrButtonWT(new Pixbuf(Constant.PathStyleImageIcon + "export.png", ViewUtils.scale(25), ViewUtils.scaleHeight(25), true)) { WidthRequest = 40 };
			exportButton.Clicked += delegate
			{
				// Application.Invoke queues the export form on the GTK main loop, and only the
				// printable columns marked Visible are handed to it.
				Application.Invoke(delegate
				{
					new ExportGridToFileUI(_grid, this, _gridPrintColumns.Where(x => x.Visible).ToList());
				});
			};

			// All three series buttons are created for every country, but they are only wired and
			// packed when ClientCountryCode is 351.
			XDctrButtonWT btATCommunication = new XDctrButtonWT(ButtonType.WHCommunicate)
			{
				HeightRequest = 40,
				CanFocus = true,
				Name = "btATCommunication",
				Text = "Comunicar"
			};

			XDctrButtonWT btATCommunicationCancel = new XDctrButtonWT(ButtonType.WHCancel)
			{
				HeightRequest = 40,
				CanFocus = true,
				Name = "btATCommunicationCancel",
				Text = "Anular"
			};

			XDctrButtonWT btATCommunicationFinish = new XDctrButtonWT(ButtonType.WHFinish)
			{
				HeightRequest = 40,
				CanFocus = true,
				Name = "btATCommunicationFinish",
				Text = "Finalizar"
			};
			

			ContentButtons.PackStart(columnsConfigButton, false, false, 0);
			ContentButtons.PackStart(new Dummie() { WidthRequest = 5 }, false, false, 0);
			ContentButtons.PackStart(exportButton, false, false, 0);
			ContentButtons.PackStart(new Dummie() { WidthRequest = 5 }, false, false, 0);

			if (SolroMex.ClientCountryCode == 351)
			{
				btATCommunication.Clicked += OnButtonATCommunicationClicked;
				btATCommunicationCancel.Clicked += OnButtonATCommunicationCancelClicked;
				btATCommunicationFinish.Clicked += OnButtonATCommunicationFinishClicked;

				ContentButtons.PackStart(btATCommunication, false, false, 5);
				ContentButtons.PackStart(btATCommunicationCancel, false, false, 5);
				ContentButtons.PackStart(btATCommunicationFinish, false, false, 5);
			}
			if (SolroMex.ClientCountryCode == (int)CountryCode.Brasil)
			{
				XDctrButtonWT btAlterNumber = GetNewButton("Alterar Contador", -1, ButtonType.AttHigh);
				btAlterNumber.Clicked += delegate (XDctrButtonWT a)
				{
					XConfigDocumentsCountersBE selectedCounter = _grid.SelectedItem;
					if (selectedCounter == null)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "Indique contador a alterar.");
						return;
					}

					// indicar próximo número:
					int nextDocumentNumber = AskIntValue("Indique o próximo número");
					// Example: the counter shows 41 and the user types 50; the value is neither
					// equal nor below 1, so the database is checked for an existing document
					// numbered 50 in that series and document type.
					if (nextDocumentNumber == selectedCounter.Counter)
					{
						return; // changed nothing...
					}

					if (nextDocumentNumber <= 0)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "O número terá de ser maior do que zero.");
						return;
					}

					// Já existe um documento criado com esta numeração, nesta base de dados.
					var existingDoc = new DocumentHeaderProvider().Get(nextDocumentNumber, selectedCounter.SerieId, selectedCounter.DocumentId, "documentsheaders");
					if (existingDoc != null)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "Já existe um documento com esta numeração, nesta base de dados. Não é possível sobrescrever por cima de existentes.");
						return;
					}


					string confirmMessage = "";
					confirmMessage += "Está a alterar a numeração do tipo de documento {0} na Série {1}.\n\n";
					confirmMessage += "Atual: {2}\n";
					confirmMessage += "Novo : {3}\n";
					// The text to type is the current brand's DefaultPassword, or the fixed
					// fallback when there is no current brand; the same expression is passed as
					// the expected answer below.
					confirmMessage += "\nPara confirmar a operação, digite o texto '" + (Branding.CurrentBrand == null ? "xd" : Branding.CurrentBrand.DefaultPassword) + "'";
					confirmMessage = string.Format(confirmMessage, selectedCounter.DocumentShortDescriptionHolder, selectedCounter.SerieId, selectedCounter.Counter, nextDocumentNumber);
					if (MessageDG.ShowQuestionYesNoWithConfirmation(this, "Atenção", confirmMessage, Branding.CurrentBrand == null ? "xd" : Branding.CurrentBrand.DefaultPassword, false) == MessageDG.MessageResponse.Yes)
					{
						try
						{
							// The stored value is one below the requested next number; in the
							// example, 50 is saved as 49. An exception shows its message, but the
							// grid is still refreshed.
							_documentsCountersProvider.OverrideCounter(selectedCounter, nextDocumentNumber - 1, GlobalVars.GlobalXConfigBE.SessionDate, DateTime.Now);
						}
						catch (Exception exception)
						{
							MessageDG.ShowExclamation(this, Constant.ApplicationName, exception.Message);
						}
						RefreshGrid();
					}
				};
				ContentButtons.PackStart(btAlterNumber, false, false, 0);
			}
			if (SolroMex.ClientCountryCode == 351)
			{
				XDctrButtonWT btIndicateValidationCode = GetNewButton("Indicar código de validação", -1, ButtonType.AttHigh);
				btIndicateValidationCode.Clicked += delegate (XDctrButtonWT a)
				{
					XConfigDocumentsCountersBE selectedCounter = _grid.SelectedItem;
					if (selectedCounter == null)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "Indique o contador a alterar.");
						return;
					}
					// Only counters flagged IsRequiredCommunicate that are not Concluded or
					// Cancelled can take a validation code, matching the guards on the Communicate
					// action.
					if (!selectedCounter.IsRequiredCommunicate)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "O contador seleccionado não é legível para indicar código de validação.");
						return;
					}
					if (selectedCounter.ATSeriesState == SeriesCommunicationState.Concluded || selectedCounter.ATSeriesState == SeriesCommunicationState.Cancelled)
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não é possivel alterar o código de validação para contadores 'Finalizados' ou 'Cancelados'.");
						return;
					}

					KeyboardWT keyboard = new KeyboardWT(this, true, true, Language.Translate(40744));

					keyboard.OnEnterKeyPress += delegate ()
					{
						// Empty or whitespace-only input is ignored, so the keyboard closes with
						// no change.
						string txt = keyboard.ModifyEntry.Text?.Trim();
						if (!string.IsNullOrEmpty(txt))
						{
							if (MessageDG.ShowQuestionYesNo(this, "Atenção", "Deseja alterar o código de validação para \"" + txt + "\"") == MessageDG.MessageResponse.Yes)
							{
								// The response starts as success, so the update goes ahead unless
								// ValidateDocumentSerieIdUpdate returns a failure.
								FunctionResponse response = new FunctionResponse(true);
								response.CanShowErrorMessage = true;
								try
								{
									// The code is written straight onto the listed grid item, not
									// a copy, before validation and persistence.
									selectedCounter.DocumentSeriesId = txt?.Trim();

									if (!string.IsNullOrWhiteSpace(selectedCounter.DocumentSeriesId))
									{
										response = Utils.ValidateDocumentSerieIdUpdate(selectedCounter);

										if (!response.Success)
										{
											MessageDG.ShowExclamation(this, Constant.ApplicationName, response.GetErrorMessage());
										}
									}


									if (response.Success)
									{
										_documentsCountersProvider.UpdateDocumentSeriesId(selectedCounter);

										// A counter at 0 is shown as 1 once its series code is
										// stored; this changes only the in-memory item.
										if (selectedCounter.Counter == 0)
										{
											selectedCounter.Counter = 1;
										}
									}
								}
								catch (Exception exception)
								{
									MessageDG.ShowExclamation(this, Constant.ApplicationName, exception.Message);
								}
								if (response.Success)
								{
									RefreshGrid();

									// The item is reselected only if it is still in the bound
									// list.
									if (_listDocumentsCounters.Contains(selectedCounter))
									{
										_grid.SelectedItem = selectedCounter;
									}
								}
							}
						}
					};
					keyboard.ShowAll();
				};
				ContentButtons.PackStart(btIndicateValidationCode, false, false, 0);
			}

		}

		/// <summary>
		/// Leaves _counter non-null in every case: a clone of the selection, or a new empty counter
		/// when nothing is selected, when Clone returns null or when cloning throws.
		/// </summary>
		private void SelectedItemChanged(object sender, EventArgs e)
		{
			try
			{
				if (_grid.SelectedItem != null)
				{
					_counter = (_grid.SelectedItem).Clone();
				}
				else
				{
					_counter = null;
				}

				if (_counter == null)
				{
					_counter = new XConfigDocumentsCountersBE();
				}
			}
			catch (Exception)
			{
				_counter = new XConfigDocumentsCountersBE();
			}
		}

		private void OnButtonATCommunicationClicked(XDctrButtonWT button)
		{
			// Uses the live grid item rather than the clone, so the Counter change below shows in
			// the grid after RefreshGrid; a null selection is caught by
			// CanExecuteOPCommunicationSeries.
			_counter = _grid.SelectedItem;

			if (!CanExecuteOPCommunicationSeries(_counter))
			{
				return;
			}

			if (!_counter.IsRequiredCommunicate)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, "O contador seleccionado não é legível para comunicação.");
				return;
			}
			if (_counter.ATSeriesState == SeriesCommunicationState.Concluded || _counter.ATSeriesState == SeriesCommunicationState.Cancelled)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, "Não é possivel comunicar contadores 'Finalizados' ou 'Cancelados'.");
				return;
			}

			if (MessageDispatcher.Show("Deseja comunicar a série atual?", "Comunicar Série", MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) != MessageResult.Yes)
			{
				return;
			}

			WaitingNotifier waitingStart = ShowWaitingMessage("A comunicar série...");
			try
			{
				// On success the returned series data is persisted, reported to
				// DataOperationsManager and, if the counter is still 0, set to 1, all before the
				// waiting notice is closed.
				FunctionResponse resp = new SeriesCommunicationWebService().RegisterCounter(_counter);

				if (resp.Success)
				{
					_documentsCountersProvider.UpdateDocumentSeriesId(_counter);
					DataOperationsManager.OnUpdate(_counter);

					if (_counter.Counter == 0)
					{
						_counter.Counter = 1;
					}
				}

				// The waiting notice is closed on both the normal and the exception path before
				// any message is shown, so the notice never stays open behind a dialog.
				waitingStart.EndWaiting();

				if (!resp.Success)
				{
					resp.ShowErrorMessage();
				}
				else
				{
					RefreshGrid();

					MessageDispatcher.ViewMessage("Comunicar Série", "A 'Série AT' foi comunicada com sucesso.");
				}
			}
			catch (Exception ex)
			{
				waitingStart.EndWaiting();
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Comunicar Série", ex.Message);
			}
		}

		private void OnButtonATCommunicationCancelClicked(XDctrButtonWT button)
		{
			// Stops silently on a null counter or one with Id 0, before the checks that show
			// messages.
			if (_counter == null || (_counter != null && _counter.Id == 0))
			{
				return;
			}

			if (!CanExecuteOPCommunicationSeries(_counter))
			{
				return;
			}

			// The user must retype a newly generated six-character code shown in the warning,
			// which confirms they read it; a wrong entry stops the cancel.
			string passwd = Utils.CreatePassword(6);
			if (!MessageDispatcher.ValidateFunctionPassword(
				"Atenção",
				"Não deve anular a comunicação de séries se já utilizou documentos emitidos com a informação da mesma.\nAo digitar a senha para continuar, está a indicar que teve conhecimento da condição apresentada.\n\nDigite: " + passwd, passwd, false))
			{
				MessageDispatcher.ViewMessage("Anular Série", "A senha que inseriu não está correcta.");
				return;
			}

			WaitingNotifier waitingStart = ShowWaitingMessage("A anular série...");

			try
			{
				// Unlike Communicate, nothing is written through the provider here; on success
				// only DataOperationsManager.OnUpdate is called before the grid refresh.
				FunctionResponse resp = new SeriesCommunicationWebService().CancelSeriesOption(_counter);

				waitingStart.EndWaiting();

				if (!resp.Success)
				{
					resp.ShowErrorMessage();
				}
				else
				{
					DataOperationsManager.OnUpdate(_counter);
					RefreshGrid();

					MessageDispatcher.ViewMessage("Anular Série", "A 'Série AT' foi anulada com sucesso.");
				}
			}
			catch (Exception ex)
			{
				waitingStart.EndWaiting();
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Anular Série", ex.Message);
			}
		}

		private void OnButtonATCommunicationFinishClicked(XDctrButtonWT button)
		{
			if (_counter == null || (_counter != null && _counter.Id == 0))
			{
				return;
			}

			if (!CanExecuteOPCommunicationSeries(_counter))
			{
				return;
			}

			if (MessageDispatcher.Show("Deseja finalizar a série atual?", "Finalizar Série", MessageButton.YesNo, MessageImage.Question, MessageResult.Yes) != MessageResult.Yes)
			{
				return;
			}

			WaitingNotifier waitingStart = ShowWaitingMessage("A finalizar série...");

			try
			{
				FunctionResponse resp = new SeriesCommunicationWebService().FinishSeriesOption(_counter);

				waitingStart.EndWaiting();

				if (!resp.Success)
				{
					resp.ShowErrorMessage();
				}
				else
				{
					DataOperationsManager.OnUpdate(_counter);
					RefreshGrid();

					MessageDispatcher.ViewMessage("Finalizar Série", "A 'Série AT' foi finalizada com sucesso.");
				}
			}
			catch (Exception ex)
			{
				waitingStart.EndWaiting();
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Finalizar Série", ex.Message);
			}
		}

		/// <summary>
		/// Rebinds the grid to the list loaded in the constructor without querying the provider
		/// again, so it only reflects changes made to the listed objects.
		/// </summary>
		public void RefreshGrid()
		{
			_grid.SetSource(_listDocumentsCounters);
		}

		/// <summary>
		/// Checks run in this order: no counter, series not found in
		/// GlobalVars.GlobalListXConfigDocumentsSeries, series for SourceBilling.Z, inactive
		/// series. Each failure shows its own message and returns false.
		/// </summary>
		public bool CanExecuteOPCommunicationSeries(XConfigDocumentsCountersBE counter)
		{
			if (counter == null)
			{
				MessageDispatcher.ViewMessage("Informação", "É necessario selecionar um numerador.");
				return false;
			}

			// se série associada ao contador não está na configuração de séries (configuração de séries são sempre carregadas no momento de abrir uma base
			// de dados, mas pode haver configurações de contadores que já não estão associadas a séries... não deve acontecer, mas deve-se contemplar na 
			// mesma);
			XConfigDocumentsSeriesBE foundSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == counter.SerieId);
			// Matches the counter's SerieId against the series loaded in GlobalVars; the first
			// match is used.
			if (foundSerie == null)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Atenção", "A serie asociada a este contador não foi encontrada.");
				return false;
			}

			// se a série é de documentos externos, não interessa comunicar...
			if (foundSerie.SourceBilling == (int)SourceBilling.Z)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Atenção", "Não pode comunicar séries criadas para documentos externos para efeitos de consulta.");
				return false;
			}

			if (foundSerie.Inactive)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Atenção", "Não pode comunicar contadores pertencentes a séries inativas.");
				return false;
			}

			return true;
		}


		/// <summary>
		/// Fixed identifier of this form's stored setting.
		/// </summary>
		public string Id
		{
			get { return "XConfigDocumentsCountersUIConfig"; }
		}

		/// <summary>
		/// Terminal-specific part of the stored setting, taken from IniFile.Terminal, so each
		/// terminal keeps its own column layout.
		/// </summary>
		public string SecondaryId
		{
			get { return IniFile.Terminal.ToString(); }
		}

		public string Serialize()
		{
			// Only the printable columns are written; the view-column slot is null.
			XDGridConfig configObj = new XDGridConfig(null, _gridPrintColumns);
			return Newtonsoft.Json.JsonConvert.SerializeObject(configObj);
		}

		/// <summary>
		/// Fills _gridPrintColumns from the stored JSON. The view columns it produces go to a local
		/// list and are discarded. Any parse or conversion exception is swallowed and reported as
		/// false.
		/// </summary>
		public bool Deserialize(string objectString)
		{
			List<XDctrGridViewColumn.Settings> gridDefaultViewColumns = new List<XDctrGridViewColumn.Settings>();
			try
			{
				XDGridConfig configObj = Newtonsoft.Json.JsonConvert.DeserializeObject<XDGridConfig>(objectString);
				return configObj.GetGridColumns(ref gridDefaultViewColumns, ref _gridPrintColumns);
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Opens the feedback dialog; callers must call EndWaiting on the result on every path.
		/// </summary>
		private WaitingNotifier ShowWaitingMessage(string waitingMessage)
		{
			return FeedbackDialogHandler.Show(waitingMessage);
		}
		#endregion
	}
}
