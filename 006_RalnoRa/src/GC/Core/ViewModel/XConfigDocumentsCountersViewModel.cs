/*
 * Edits one document counter entity. Saving passes through several checks in order: the action
 * permission, the presenter's CanEdit, a state check and an optional confirmation prompt. Only
 * then does the presenter store the counter. When IsPT holds, menu buttons send register, finish
 * or cancel requests for the counter's series through SeriesCommunicationWebService, after
 * checking the owning series found in a global list. All members read the counter held in
 * _counter, which the Counter setter replaces with a clone. Both menus are built on first access
 * and cached through fields.
 */
using System;
using System.Linq;
using System.Threading;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.GC.Core.ViewModel
{
    using Utils = RalnoRa.Utils;

	/// <summary>
	/// View model for XConfigDocumentsCountersBE, in which creating is disabled and deleting only
	/// shows an error, so only existing counters are edited.
	/// </summary>
	public class XConfigDocumentsCountersViewModel : EntityViewModel<XConfigDocumentsCountersBE>
	{
		public override string ColumnGenerator { get { return "columnGeneratorStyleWithWidth"; } }

		public XConfigDocumentsCountersViewModel() : base()
		{
		}

		/// <summary>
		/// The view binds to Model rather than to this property, which is why the setter raises
		/// "Model".
		/// </summary>
		public XConfigDocumentsCountersBE Counter
		{
			get { return _counter; }
			set
			{
				// Clears the edit flag before the permission-dependent CheckModelEdition call runs
				// for the incoming id.
				IsBeingEdited = false;
				if (Permission.Any)
				{
					CheckModelEdition(value.Id);
				}
				// Stores the result of value.Clone() instead of the passed instance, so later
				// edits act on _counter.
				_counter = value.Clone();

				RaisePropertyChanged("Model");
				RaisePropertyChanged("CounterSeriesCommunicationState");
			}
		}

		/// <summary>
		/// Runs its gates in this order: the ".new" or ".edit" action permission, then the
		/// presenter's CanEdit, then CanSaveCounter, then the confirmation prompt, then Validate,
		/// and finally persists the counter. Each failing gate except the prompt shows an error and
		/// stops.
		/// </summary>
		public override void SaveEntity(CommandParameter param)
		{
			Boolean _useraccess = true;
			if(_isnew)
			{
				// The permission key is the class name plus a suffix, e.g.
				// "XConfigDocumentsCountersViewModel.new".
				_useraccess = SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigDocumentsCountersViewModel).Name + ".new");
			}
			else
			{
				_useraccess = SystemSettings.CurrentUser.CheckActionPermission(typeof(XConfigDocumentsCountersViewModel).Name + ".edit");
			}

			if(_useraccess)
			{
				if( _presenter.CanEdit(_counter))
				{
					string strerrors = CanSaveCounter();

					// An empty string from CanSaveCounter means no blocking errors were found.
					if(string.IsNullOrEmpty(strerrors))				
					{
						try
						{
							MessageResult result = MessageResult.NoResponse;
							string extradata = string.Empty;

							// Any exception while reading ExtraData is swallowed and leaves
							// extradata empty, so the save goes on as a normal, non-closing save.
							try
							{
								if(param != null && param.ExtraData != null)
								{
									extradata = param.ExtraData.ToString();
								}
							}
							catch{}

							// The prompt appears only for existing counters, only when the user
							// preference asks for it, and never on a save triggered by closing the
							// view.
							if (!_isnew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && extradata != "onClose")
							{
								result = MessageDispatcher.Show(Utils.Localization.Language.Translate(35816), Utils.Localization.Language.Translate(35817), MessageButton.YesNo, MessageImage.Question);
							}

							// Saving on close counts as a confirmed answer, so closing the view
							// saves without a prompt.
							if(extradata == "onClose")
							{
								result = MessageResult.Yes;
							}

							// Example: an existing counter, the preference switched on, and the
							// user answers No. None of the three conditions holds, so nothing is
							// saved and no message is shown.
							if ((_isnew) || (result == MessageResult.Yes) || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
							{
								FunctionResponse fr = Validate(param);
	
								if (fr.Success)
								{
									// When IsPT holds, only the document series id is updated
									// through the presenter instead of the full Save.
									if(IsPT)
									{
										fr.Success = _presenter.UpdateDocumentSeriesId(_counter);
									}
									else
									{
										fr.Success = _presenter.Save(_counter, false);
									}

									if (fr.Success)
									{
										OnResponseSuccess();
										// The counter stops counting as new before the
										// notifications fire, so bound properties such as
										// HaveATCommunication read the saved state.
										_isnew = false;

										RaisePropertyChanged("Counter");
										RaisePropertyChanged("CounterSeriesCommunicationState");
										RaiseRefreshData();

										OnEntitySaved(_counter);
									}
									else
									{
										MessageDispatcher.ViewMessage(ViewMessageImage.Error, Utils.Localization.Language.Translate(35818),  "");
									}
								}
								else
								{
									// A failed Validate is passed to OnResponseUnsuccess with its
									// response, instead of the generic save error.
									OnResponseUnsuccess(fr);
								}
							}
						}
						catch(Exception ex)
						{
							throw(ex);
						}
					}
					else
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Error, Utils.Localization.Language.Translate(35818),  strerrors);

						return;
					}
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Utils.Localization.Language.Translate(35818),  "");		
					return;
				}
			}
			else
			{
				if(_isnew)
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Utils.Localization.Language.Translate(35819),  Utils.Localization.Language.Translate(35820));		
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Utils.Localization.Language.Translate(35819),  Utils.Localization.Language.Translate(35821));		
				}
				return;
			}
		}

		/// <summary>
		/// Intentionally empty; CanExecute also returns false for the "new" action.
		/// </summary>
		public override void NewEntity(CommandParameter param)
		{
		}

		public override void DeleteEntity(CommandParameter param)
		{
			// Deleting always ends here with an error message, and no data is removed.
			MessageDispatcher.ViewMessage(ViewMessageImage.Error, Utils.Localization.Language.Translate(35823),  "");						
		}

		public override XConfigDocumentsCountersBE Model
		{
			get { return _counter; }
		}

		public override PresenterBase<XConfigDocumentsCountersBE> Presenter
		{
			get { return _presenter; }
		}

		public override Type ModelType
		{
			get 
			{ 
				return typeof(XConfigDocumentsCountersBE);
			}
		}

		public override string Title
		{
			get { return Utils.Localization.Language.Translate(31128); }
		}

		protected override bool CanExecute(CommandParameter param)
		{		
			// A null parameter or any unlisted action is allowed; "save" and "delete" are allowed
			// only while their checks return an empty string.
			if(param != null)
			{
				switch(param.Action)
				{
					case "new":
						return false;
					case "save":
						return string.IsNullOrEmpty(CanSaveCounter());
					case "delete":
						return string.IsNullOrEmpty(CanDeleteCounter());
					default:
						return true;
				}
			}
			
			return true;
		}

		public override PresenterBase BasePresenter
		{
			get { return _presenter; }
		}

		public override object BaseModel
		{
			get { return _counter; }
		}

		/// <summary>
		/// Matches when the string form of the counter id equals KeyId, the counter is not new and
		/// the user holds some permission. A KeyId that is not a string throws on the cast and
		/// yields false.
		/// </summary>
		public override bool EntityIsBeingEdited(object KeyId)
		{
			try
			{
				string ki = (string)KeyId;
				string cur = _counter.Id.ToString();;

				return ((_counter != null) && (_isnew == false) && (cur == ki) && Permission.Any);
			}
			catch(Exception)
			{
				return false;
			}
		}

        private string CanDeleteCounter()
        {
			return Utils.Localization.Language.Translate(35823);
		}

		/// <summary>
		/// When IsPT holds, cancelled or finished counters cannot be saved and a fixed message is
		/// returned. Otherwise the result is empty.
		/// </summary>
		private string CanSaveCounter()
		{
			string strerrors = string.Empty;

			if(IsPT)
			{
				if (_counter.ATSeriesState == Utils.SeriesCommunicationState.Cancelled || _counter.ATSeriesState == Utils.SeriesCommunicationState.Finished)
				{
					return "Não é possível gravar numerações canceladas ou finalizadas.";
				}
			}

			return strerrors;
		}

		private void CloseView(CommandParameter param)
		{
			RaiseViewClosureRequest(false);
		}

		/// <summary>
		/// Always returns one key. It is the model id as text, or an empty string when there is no
		/// model.
		/// </summary>
		public override string[] BindingEntityKeysValues
		{
			get
			{
				if (Model != null)
				{
					return new String[1] { Model.Id.ToString() };
				}
				else
				{
					return new String[1] { "" };
				}
			}
		}

		public override Type ModelKeyType
		{
			// Uses the runtime type of the Id value, so it needs a non-null Model.
			get { return (Model.Id).GetType(); }
		}

		public override string ModelKeyString
		{
			get { return  Model.Id.ToString();  }
		}

		public override bool IsNew
		{
			get { return _isnew; }
			protected set
			{
				_isnew = value;
			}
		}

        public bool IsPT
        {
            get { return SolroMex.ClientCountryCode == 351; }
        }

		/// <summary>
		/// Counts as in use when the utility check on updating the series id fails, or when the
		/// presenter refuses to fill the series id.
		/// </summary>
		public bool IsInUse
		{
			get { 

				var res = Utils.Utils.ValidateDocumentSerieIdUpdate(_counter);
				
				if (!res.Success)
				{
					return true;
				}

				if(!_presenter.CanFillDocumentSeriesID(_counter))
				{
					return true;
				}

				return false;
			
			}
		}

		public override MenuGroups Menu
		{
			get
			{
				// The menu is built only on first access and reused afterwards.
				if(_menu == null)
				{
					CreateMenu();
				}
				
				return _menu;
			}
		}

		/// <summary>
		/// Starts from the base menu and, under the same country-code check as IsPT, nests a new
		/// group inside the first existing group. Its three buttons share
		/// CanExecuteATCommunication, and test mode appends a suffix to the caption.
		/// </summary>
		private void CreateMenu()
		{
			_menu = base.Menu;

			if(SolroMex.ClientCountryCode == 351)
			{
				MenuGroup OptionsGroup = _menu.Items[0];

				var finish_caption = "Comunicação AT";

				if (GlobalVars.SpecialSettings.CommunicationSeriesTestMode)
				{
					finish_caption = finish_caption + " - Modo de teste";
				}

				var CountersATCommunicationGroup = new MenuGroup("CountersATCommunicationGroup", finish_caption);
				
				CountersATCommunicationGroup.Items.Add(CreateMenuButton("counterCommunication",  "Comunicar",new CommandParameter("counterCommunication"), Resources.ResourceManager.GetImage("16x16/arrow_up.png"), Resources.ResourceManager.GetImage("32x32/arrow_up.png"), CommunicationSeries, CanExecuteATCommunication));
				CountersATCommunicationGroup.Items.Add(CreateMenuButton("counterFinish",  "Finalizar",new CommandParameter("counterFinish"), Resources.ResourceManager.GetImage("16x16/ok.png"), Resources.ResourceManager.GetImage("32x32/ok.png"), FinishSeries, CanExecuteATCommunication));
				CountersATCommunicationGroup.Items.Add(CreateMenuButton("counterCancel",  "Anular",new CommandParameter("counterCancel"), Resources.ResourceManager.GetImage("16x16/remove.png"), Resources.ResourceManager.GetImage("32x32/remove.png"), CancelSeries, CanExecuteATCommunication));

				OptionsGroup.Items.Add(CountersATCommunicationGroup);
            }
        }

		/// <summary>
		/// Turns ATSeriesState values into display names for CounterSeriesCommunicationState.
		/// </summary>
		private EnumTypeConverter _enumGetDescription = new EnumTypeConverter(typeof(SeriesCommunicationState));

		public string CounterSeriesCommunicationState
		{
			get
			{
				return _enumGetDescription.GetDisplayName(_counter.ATSeriesState);
			}
		}

		public bool HaveATCommunication
		{
			get
			{
				// A new counter has nothing to communicate yet, so every communication button is
				// disabled.
				if (_isnew){ return false; }
				return _counter.IsRequiredCommunicate;
			}
		}

		/// <summary>
		/// Registering is allowed only in the Undefined state, and finishing or cancelling only in
		/// the Active state. Other actions, and counters without required communication, return
		/// false.
		/// </summary>
		private bool CanExecuteATCommunication(CommandParameter arg)
		{
			if (arg != null && !string.IsNullOrEmpty(arg.Action))
			{
				if (arg.Action == "counterCommunication")
				{
					return (HaveATCommunication && _counter.ATSeriesState == SeriesCommunicationState.Undefined);
				}
				else if (arg.Action == "counterFinish" || arg.Action == "counterCancel")
				{
					return (HaveATCommunication && _counter.ATSeriesState == SeriesCommunicationState.Active);
				} 
			}

			return false;
		}

		/// <summary>
		/// Looks up the counter's series and checks it, shows a waiting dialog and registers the
		/// counter through the web service. On success it stores the series id through the
		/// presenter, then refreshes and reports.
		/// </summary>
		private void CommunicationSeries(CommandParameter obj)
		{
			var _counterserie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == _counter.SerieId);
			
			if (!CanExecuteOpCommunicationSerie(_counterserie))
			{
				return;
			}

			CancellationTokenSource cm = MessageDispatcher.ShowWaitingDialog("A comunicar série...", true);
			
			FunctionResponse fr = new FunctionResponse();

			try
			{
				// An exception from the web service becomes a failed response, so the waiting
				// dialog below is still closed.
				fr = new SeriesCommunicationWebService().RegisterCounter(_counter);
			}

			catch(Exception ex)
			{
				fr.Success = false;
				fr.AppendError(ex.Message);
			}

			if (fr.Success)
			{
				fr.Success = _presenter.UpdateDocumentSeriesId(_counter);
			}

			// The waiting dialog is cancelled and disposed on both outcomes, before any error or
			// success message appears.
			cm.Cancel();
			cm.Dispose();

			if (!fr.Success)
			{
				fr.ShowErrorMessage();
				return;
			}

			RaisePropertyChanged("Model");
			RaisePropertyChanged("CounterSeriesCommunicationState");

			RaiseRefreshData();

            // Offline series get an extra message, since the offline database at the workstation
            // must be refreshed as well.
            if (_counterserie.Offline)
            {
				 MessageDispatcher.ViewMessage("Comunicar Séries", "A 'Séries AT' foi comunicada com sucesso.\nA série é offline, atualize a base de dados offline para o posto.");
			}
            else
            {
				MessageDispatcher.ViewMessage("Comunicar Séries", "A 'Séries AT' foi comunicada com sucesso.");
			}
		}

		/// <summary>
		/// Follows the same flow as registering. On success it sets the Finished state locally and
		/// passes the counter to DataOperationsManager.OnUpdate instead of the presenter.
		/// </summary>
		private void FinishSeries(CommandParameter obj)
		{
			var _counterserie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == _counter.SerieId);
			if (!CanExecuteOpCommunicationSerie(_counterserie))
			{
				return;
			}

			CancellationTokenSource cm = MessageDispatcher.ShowWaitingDialog("A finalizar série...", true);
			
			FunctionResponse fr = new FunctionResponse();
			
			try
			{
				fr = new SeriesCommunicationWebService().FinishSeriesOption(_counter);
			}
			
			catch(Exception ex)
			{
				fr.Success = false;
				fr.AppendError(ex.Message);
			}

			cm.Cancel();
			cm.Dispose();

			if (!fr.Success)
			{
				fr.ShowErrorMessage();
				return;
			}

			// The state is changed only after the service reports success, so a failure leaves the
			// counter Active.
			_counter.ATSeriesState = SeriesCommunicationState.Finished;

			RaisePropertyChanged("CounterSeriesCommunicationState");

            DataOperationsManager.OnUpdate(_counter);
            
			RaiseRefreshData();
			
            if (_counterserie.Offline)
            {
				MessageDispatcher.ViewMessage("Finalizar Séries", "A 'Séries AT' foi finalizada com sucesso.\nA série é offline, atualize a base de dados offline para o posto.");
            }
            else
            {
				MessageDispatcher.ViewMessage("Finalizar Séries", "A 'Séries AT' foi finalizada com sucesso.");
			}
		}

		/// <summary>
		/// Adds a confirmation step before the web call: the user must type a freshly generated
		/// six-character password. A wrong entry or an abort leaves the counter untouched.
		/// </summary>
		private void CancelSeries(CommandParameter obj)
		{ 
			var _counterserie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == _counter.SerieId);
			if (!CanExecuteOpCommunicationSerie(_counterserie))
			{
				return;
			}

			string pass = Utils.Utils.CreatePassword(6);

			if(!MessageDispatcher.ValidateFunctionPassword("Atenção", "Não deve anular a comunicação de séries se já utilizou documentos emitidos com a informação da mesma.\nAo digitar a senha para continuar, está a indicar que teve conhecimento da condição apresentada.\n\nDigite: " + pass, pass))
			{
				return;
			}

			CancellationTokenSource cm = MessageDispatcher.ShowWaitingDialog("A anular série...", true);
			
			FunctionResponse fr = new FunctionResponse();
			
			try
			{
				fr = new SeriesCommunicationWebService().CancelSeriesOption(_counter);
			}
			
			catch(Exception ex)
			{
				fr.Success = false;
				fr.AppendError(ex.Message);
			}


			cm.Cancel();
			cm.Dispose();

			if (!fr.Success)
			{
				fr.ShowErrorMessage();
				return;
			}

			// Cancelled blocks any further saving through CanSaveCounter and disables all three
			// communication buttons.
			_counter.ATSeriesState = SeriesCommunicationState.Cancelled;

			RaisePropertyChanged("CounterSeriesCommunicationState");

            DataOperationsManager.OnUpdate(_counter);

   			RaiseRefreshData();
            
			if (_counterserie.Offline)
            {
				MessageDispatcher.ViewMessage("Anular Série", "A 'Série AT' foi anulada com sucesso.\nA série é offline, atualize a base de dados offline para o posto.");
            }
            else
            {
				MessageDispatcher.ViewMessage("Anular Série", "A 'Série AT' foi anulada com sucesso.");
			}
		}

		/// <summary>
		/// Checks run in order, each showing its own message. The null check comes first so the
		/// later property reads never see a null series.
		/// </summary>
		private bool CanExecuteOpCommunicationSerie(XConfigDocumentsSeriesBE serie)
		{
			if (serie == null)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Atenção", "A série referente ao contador não existe.");
				return false;
			}

			if (serie.SourceBilling == (int)SourceBilling.Z) // documentos externos p/ efeitos de consulta
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Atenção", "Não pode realizar a operação para séries criadas para documentos externos para efeitos de consulta.");
				return false;
			}

			if (serie.Inactive)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Atenção", "Não pode realizar a operação para séries inativas.");
				return false;
			}

			return true;
		}

		// AT Communication Wizzard

		public override MenuGroups EntityListExtraMenu
		{
			// The base menu is read again on every call. The flag adds the extra group only once,
			// under the same country-code check as IsPT, and test mode puts a suffix on a second
			// caption line.
			get
			{
				_baseentityListExtraMenu = base.EntityListExtraMenu;

				if (_baseentityListExtraMenu == null)
				{
					_baseentityListExtraMenu = new MenuGroups();
				}

				if (SolroMex.ClientCountryCode == 351 && !_entityListExtraMenuSet)
				{
					_entityListExtraMenuSet = true;

					var OthersGroup = new MenuGroup("OthersGroup", Utils.Localization.Language.Translate(32371));

					var finish_caption = "Comunicar Séries";

					if (GlobalVars.SpecialSettings.CommunicationSeriesTestMode)
					{
						finish_caption = finish_caption + "\n(Modo de teste)";
					}

					OthersGroup.Items.Add(CreateMenuButton("SeriesCommunicationWizzardButton", finish_caption, "", "16x16/document_stack.png", "32x32/document_stack.png", SeriesCommunicationWizzardOption));

					_baseentityListExtraMenu.Items.Add(OthersGroup);
				}

				return _baseentityListExtraMenu;
			}
		}

		/// <summary>
		/// Blocked for non-subscription licenses, consultation mode and the EssentialSubscription
		/// program line. Otherwise it raises the main window's static request, and only when a
		/// handler is attached.
		/// </summary>
		private void SeriesCommunicationWizzardOption(CommandParameter obj)
		{
			if (!SolroMex.IsSubscription || GlobalVars.ConsultationMode || SolroMex.XDProgramLine == RalnoRa.License.XDProgLine.EssentialSubscription)
            {
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Atenção", "Esta funcionalidade só está disponivel para licenças em modelo de subscrição.");
				return;
			}

			if (MainWindowViewModel.ShowSeriesCommunicationWizzardRequest != null)
			{
				MainWindowViewModel.ShowSeriesCommunicationWizzardRequest(this, null);
			}
		}

		/// <summary>
		/// Starts as an empty entity, so Model and the bound properties have a counter before the
		/// Counter setter is first used.
		/// </summary>
		private XConfigDocumentsCountersBE _counter = new XConfigDocumentsCountersBE();
		private XConfigDocumentsCountersPresenter _presenter = new XConfigDocumentsCountersPresenter();
		private bool _isnew = false;
		private string _viewModelId = "XConfigDocumentsCountersViewModel";
		private MenuGroups _menu = null;
		/// <summary>
		/// Set once the extra group has been added, so repeated reads of EntityListExtraMenu skip
		/// adding it again.
		/// </summary>
		private bool _entityListExtraMenuSet = false;
		private MenuGroups _baseentityListExtraMenu = null;
    }
}
