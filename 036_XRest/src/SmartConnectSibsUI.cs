/*
 * Runs a two-page modal GTK wizard that links the application to SIBS payments. The first page
 * sets three mode flags on the shared SIBSPayment in _sibs: create account, log in, or reset
 * password. The second page is rebuilt by _refreshPage from those flags. Logging in calls
 * SIBSPaymentManager, stores the returned token and row key encrypted through ConfigProvider, and
 * loads any remote settings so the configuration form opens prefilled. Finish dispatches through
 * SaveSibs to account creation, settings add or update, or password reset. A successful settings
 * save creates or toggles the payment type for mechanism "MW", clears credential fields from
 * _sibs, stores the config and restarts the application.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gtk;
using Task = System.Threading.Tasks.Task;
using RalnoRa.Business.SIBS;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SIBS;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Pixbuf = Gdk.Pixbuf;

namespace XRest
{
    /// <summary>
    /// Wizard dialog whose private fields keep typed values across page rebuilds. The constructor
    /// ends by calling Run, so the code that creates it continues only after Run returns.
    /// </summary>
    public class SmartConnectSibsUI : CommonWizardUI
    {
        /// <summary>
        /// Set to true only by the create-account button on the second page, after SaveSibs has
        /// completed. Code holding the instance can read it once the dialog has returned.
        /// </summary>
        public bool Processed { get; private set;}		
		/// <summary>
		/// Set by FillConfigSibs when the service already holds settings for this account.
		/// HandleConfiguration then calls UpdateSettingsAsync instead of AddSettingsAsync, and
		/// HandleResponse picks its message text from it.
		/// </summary>
		bool _updateConfig;
		/// <summary>
		/// This field and the next four are bound to the configuration page entries, not to _sibs.
		/// BuildConfigSibs replaces _sibs with a fresh instance, so typed values must live here.
		/// ValidateSibsConfig copies them into _sibs at Finish.
		/// </summary>
		string _clientId;
		string _terminalId;
		string _tokenSibs;
		string _secret;
		/// <summary>
		/// Keeps the raw webhook user id read from config, because BuildConfigSibs turns
		/// _sibs.WebhookUserId into a full webhook URL for display. ResetSibsData puts the raw id
		/// back before the config is saved.
		/// </summary>
		string _webhook;
		string _entity;
		/// <summary>
		/// Assigned in WizardBuildSecondPage, which the constructor runs before any button can be
		/// pressed. Next, Finish, account creation and password reset call it to rebuild the second
		/// page for the current flags.
		/// </summary>
		private System.Action _refreshPage;
		/// <summary>
		/// Replaced each time a handler opens a waiting dialog. Calling Cancel on it is how each
		/// path ends that dialog, and several paths call Cancel more than once.
		/// </summary>
		private System.Threading.CancellationTokenSource _processDialog;
		/// <summary>
		/// Kept as a field so HandleResetPassword can switch the first page to the log-in option
		/// after a successful reset.
		/// </summary>
		private RadioButton _accountOption1;
		private readonly SIBSPaymentManager _sibsmanager = new SIBSPaymentManager();
		private readonly PaymentTypeProvider _paymentTypeProvider = new PaymentTypeProvider();			
		/// <summary>
		/// Filled and inserted by CreateMethodPayment, but only when no payment type with
		/// _paymentMechanism exists yet.
		/// </summary>
		private readonly PaymentTypeBE _paymentType = new PaymentTypeBE();		
		/// <summary>
		/// Mechanism code used to look up, update and create the payment type. Changing it makes
		/// types created under the old code invisible to VerifyStatusPaymentType and
		/// UpdateMethodPayment.
		/// </summary>
		private readonly string _paymentMechanism = "MW";
		/// <summary>
		/// Not readonly because BuildConfigSibs replaces the instance. Every closure reads the
		/// field rather than a captured copy, so it sees the replacement.
		/// </summary>
		private SIBSPayment _sibs = new SIBSPayment();
		/// <summary>
		/// These two password entries are fields, so ValidateNewPasswordFields and
		/// HandleResetPassword can read them after BuildResetPassword has returned. Each rebuild
		/// detaches them from their previous parent before packing them again.
		/// </summary>
		private readonly Entry _entryPassword = new Entry();
		private readonly Entry _entryConfirmPassword = new Entry();

        public SmartConnectSibsUI(Window parent): base(parent, 600, 550, "SmartConnectSibsUI", Language.Translate(45870))
        {			
			//It needs to be created before the pages, to store that Data
            _sibs.Fill();
			// The first page is built once. The second page's container stays empty until the
			// first Next calls _refreshPage.
			WizardBuildFirstPage();
			WizardBuildSecondPage();
			// Opens on the mode-choice page.
			CurrentPage = 0;
			ShowAll();
			Run();
        }

		/// <summary>
		/// Builds three radio buttons in one group. Each Clicked handler writes the three mode
		/// flags on _sibs, and _refreshPage later reads them.
		/// </summary>
		private void WizardBuildFirstPage()
		{
			var contentVBox = new VBox(false, 0);

			var lblTitleWizard = new Label(Language.Translate(45876))
			{
				Xalign = 0
			} ;
			
			// First button of the group and the group leader; all three flags false selects the
			// create-account form.
			var rbKind1 = new RadioButton(Language.Translate(42940));
			rbKind1.Clicked += (a, b) => {
				_sibs.LoginCard = _sibs.ConfigurationCard = false;
				_sibs.ResetPassword = false;
			};
			// Sets only LoginCard, which _refreshPage maps to BuildAccessAccount.
			_accountOption1 = new RadioButton(rbKind1, Language.Translate(46000));
			_accountOption1.Clicked += (a, b) => {
				_sibs.LoginCard = true;
				_sibs.ConfigurationCard = false;
				_sibs.ResetPassword = false;
			};
			// Sets only ResetPassword, which _refreshPage maps to BuildResetPassword.
			var rbKind2 = new RadioButton(rbKind1, Language.Translate(46988));
			rbKind2.Clicked += (a, b) => {
				_sibs.LoginCard = false;
				_sibs.ConfigurationCard = false;
				_sibs.ResetPassword = true;
			};
			var vbox = new VBox(true, 0);
			vbox.PackStart(rbKind1, false, false, 0);
			vbox.PackStart(_accountOption1, false, false, 0);
			vbox.PackStart(rbKind2, false, false, 0);

			var hbox = new HBox();			
			// Padding goes through ViewUtils.scale so the indent follows the screen scaling like
			// the other layout sizes.
			hbox.PackStart(vbox, false, false, (uint)ViewUtils.scale(20));
			
			var vBoxContent = new VBox();
			// Empty spacer that puts a scaled gap above the title.
			vBoxContent.PackStart(new Dummie(), false, false, (uint)ViewUtils.scaleHeight(2));
			vBoxContent.PackStart(lblTitleWizard, false, false, 0);			
			vBoxContent.PackStart(hbox, false, false, 0);
			
			var hBoxContent = new HBox();
			hBoxContent.PackStart(vBoxContent, false, false, (uint)ViewUtils.scale(20));
			
			var vbox_wrapping = new VBox();
			vbox_wrapping.PackStart(hBoxContent, false, false, 0);
			
			SkinUtilsUI.Font.SetLabelFont(lblTitleWizard, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(lblTitleWizard, "#000");

			contentVBox.PackStart(vbox_wrapping, true, true, 0);
			AddPage(Language.Translate(46014), contentVBox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
		}

		private void WizardBuildSecondPage()
		{			
			// The closure captures this container, so every call to _refreshPage rebuilds content
			// inside the same wizard page.
			var contentVBox = new VBox(false, 0);
			_refreshPage = () =>
			{
				// Each builder first removes all children of contentVBox, so when more than one
				// flag is set the last matching builder wins. For example, LoginCard and
				// ConfigurationCard both true (the state after a successful log-in check) ends
				// with the configuration form.
				if (_sibs.LoginCard)
				{
					BuildAccessAccount(contentVBox);
				}

				if (_sibs.ConfigurationCard)
				{
					BuildConfigSibs(contentVBox);
				}

				// Create-account form only when no mode flag is set, which is the state after
				// choosing the first radio button.
				if (!_sibs.LoginCard && !_sibs.ConfigurationCard && !_sibs.ResetPassword)
				{
					BuildCreateAccount(contentVBox);
				}
				
				if (_sibs.ResetPassword)
				{
					BuildResetPassword(contentVBox);
				}

			};
			AddPage(Language.Translate(46036), contentVBox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
		}
		
		/// <summary>
		/// Name and VAT come from _sibs as loaded by Fill, and their entries are insensitive, so
		/// only the password can be typed. The button sends everything through SaveSibs, which
		/// reaches HandleAccountCreation because no mode flag is set.
		/// </summary>
		private void BuildCreateAccount(VBox contentVBox)
		{
			var labelWidth = ViewUtils.scale(60);
			var contentWidth = ViewUtils.scale(250);
			var viewMargin = ViewUtils.scale(30);
			var buttonHeight = ViewUtils.scaleHeight(50);
			
				// Clears the previous form so rebuilding the page does not stack forms.
				contentVBox.Children.ToList().ForEach(x => contentVBox.Remove(x));

				var lblChoice = new Label(Language.Translate(45876))
				{
					Xalign = 0
				} ;
				
				SkinUtilsUI.Font.SetLabelFont(lblChoice, true, SkinUtilsUI.Font.FontSize.H3);
				SkinUtilsUI.Font.SetLabelFontColor(lblChoice, "#000");
				
				var lblName = new Label(Language.Translate(33003)) {WidthRequest = labelWidth};
				lblName.Xalign = 0;
				var entryName = GetNewEntryText(_sibs.Name, -1, 100, true);
				entryName.WidthRequest = contentWidth;
				entryName.Sensitive = false;
				var hboxName = new HBox(false, ViewUtils.scale(5));
				hboxName.PackStart(lblName, false, false, 0);
				hboxName.PackStart(entryName, false, false, 0);
				
				var lblVat = new Label(Language.Translate(4262) + ":") {WidthRequest = labelWidth};
				lblVat.Xalign = 0;
				var entryVat = GetNewEntryText(_sibs.Vat, -1, 100, true);
				entryVat.WidthRequest = contentWidth;
				entryVat.Sensitive = false;
				entryVat.Changed += (a, b) =>
				{
					_sibs.Vat = entryVat.Text;
				};
				var hboxVat = new HBox(false, ViewUtils.scale(5));
				hboxVat.PackStart(lblVat, false, false, 0);
				hboxVat.PackStart(entryVat, false, false, 0);
				
				// Starts the password as null on every rebuild, so a password from another form
				// cannot pass ValidateCreateSIBSAccountFields while this entry is empty.
				_sibs.Password = null;
				var lblAccountPassword = new Label(Language.Translate(30287)) {WidthRequest = labelWidth};
				lblAccountPassword.Xalign = 0;
				var entryPass = GetNewEntryText("", -1, 100, true);
				entryPass.WidthRequest = contentWidth - viewMargin;
				// Text is masked at first; the eye image below toggles Visibility on each button
				// release.
				entryPass.Visibility = false;
				entryPass.Changed += (a, b) =>
				{
					_sibs.Password = entryPass.Text;
				};
				
				// The EventBox has no visible window, so only the image shows, while it still
				// receives the button events.
				var eventBoxEntryPass = new EventBox {WidthRequest = viewMargin};
				eventBoxEntryPass.VisibleWindow = false;
				eventBoxEntryPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));

				eventBoxEntryPass.ButtonReleaseEvent += (a, b) =>
				{
					entryPass.Visibility = !entryPass.Visibility;
				};
				var hboxPassBox = new HBox(false, ViewUtils.scale(5));
				hboxPassBox.PackStart(entryPass, true, true, 0);
				hboxPassBox.PackStart(eventBoxEntryPass, true, true, 0);
				
				var hboxPass = new HBox(false, ViewUtils.scale(5));
				hboxPass.PackStart(lblAccountPassword, false, false, 0);
				hboxPass.PackStart(hboxPassBox, false, false, 0);
				
				var lblValidateEmpty = new Label {WidthRequest = labelWidth};
				lblValidateEmpty.Xalign = 0;
				var buttonValidateLogin = GetNewButton(Language.Translate(39912), -1, ButtonType.Add);
				buttonValidateLogin.WidthRequest = contentWidth - viewMargin;
				buttonValidateLogin.HeightRequest = buttonHeight;
				var hboxValidate = new HBox(false, ViewUtils.scale(5));
				hboxValidate.PackStart(lblValidateEmpty, false, false, 0);
				hboxValidate.PackStart(buttonValidateLogin, false, false, 0);
				
				var vBoxData = new VBox(false, ViewUtils.scale(15));							
				vBoxData.PackStart(lblChoice, false, false, (uint)ViewUtils.scale(5));
				vBoxData.PackStart(hboxName, false, false, 0);
				vBoxData.PackStart(hboxVat, false, false, 0);
				vBoxData.PackStart(hboxPass, false, false, 0);				
				vBoxData.PackStart(hboxValidate, false, false, 0);
								
				var hBoxData = new HBox();
				hBoxData.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));
				hBoxData.PackStart(vBoxData, false, false, 0);
				hBoxData.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));
				
				contentVBox.PackStart(hBoxData, true, true, 0);

				contentVBox.ShowAll();

				// Field validation runs before the waiting dialog opens. The dialog opens in both
				// cases and is cancelled at the end of the handler.
				buttonValidateLogin.ButtonReleaseEvent += async (a, b) =>
				{
					
					var canSave = ValidateCreateSIBSAccountFields(out var error);
					_processDialog =
						MessageDispatcher.ShowWaitingDialog(Language.Translate(30511),
							true);
					if (canSave)
					{
						// On success HandleAccountCreation may already have switched to
						// configuration mode and rebuilt the page before this returns.
						await SaveSibs();
						Processed = true;
						entryPass.Text = string.Empty;
					}

					if (!canSave)
					{
						ShowWarningMessage(error);
					}

					_processDialog.Cancel();
				};
				
		}
		/// <summary>
		/// Log-in form. The button checks the account with the service, and on success switches to
		/// configuration mode and enables Next. The local flag validating, shared by the closures
		/// below, blocks repeat clicks while a check runs.
		/// </summary>
		private void BuildAccessAccount(VBox contentVBox)
		{
			var labelWidth = ViewUtils.scale(60);
			var contentWidth = ViewUtils.scale(250);
			var viewMargin = ViewUtils.scale(30);
			var buttonHeight = ViewUtils.scaleHeight(35);

			contentVBox.Children.ToList().ForEach(x=> contentVBox.Remove(x));

				// The user entry is insensitive, so SolroMex.Number is what it shows whenever no
				// main name was stored.
				if (string.IsNullOrEmpty(_sibs.MainName))
					_sibs.MainName = SolroMex.Number;

				var lblChoice = new Label(Language.Translate(46035))
				{
					Xalign = 0
				};

				SkinUtilsUI.Font.SetLabelFont(lblChoice, true, SkinUtilsUI.Font.FontSize.H3);
				SkinUtilsUI.Font.SetLabelFontColor(lblChoice, "#000");

				var lblAccountUser = new Label(Language.Translate(33003)) {WidthRequest = labelWidth};
				lblAccountUser.Xalign = 0;
				var entryMainAccount = GetNewEntryText(_sibs.MainName, -1, 100, true);
				entryMainAccount.WidthRequest = contentWidth;
				entryMainAccount.Sensitive = false;
				var hboxAccountUser = new HBox(false, ViewUtils.scale(5));
				hboxAccountUser.PackStart(lblAccountUser, false, false, 0);
				hboxAccountUser.PackStart(entryMainAccount, false, false, 0);
				
				var lblAccountPassword = new Label(Language.Translate(30287)) {WidthRequest = labelWidth};
				lblAccountPassword.Xalign = 0;
				// Two Changed handlers are attached to this entry. The first always writes
				// Password, which validation and log-in read. The later one writes MainPassword
				// only while no check is running.
				var entryPass = GetNewEntryText(_sibs.Password, -1, 100, true);
				entryPass.WidthRequest = contentWidth - viewMargin;
				entryPass.Changed += (a, b) =>
				{
					_sibs.Password = entryPass.Text;
				};
				entryPass.Visibility = false;
				var eventBoxEntryPass = new EventBox {WidthRequest = viewMargin, VisibleWindow = false};
				eventBoxEntryPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
				eventBoxEntryPass.ButtonReleaseEvent += (a, b) =>
				{
					entryPass.Visibility = !entryPass.Visibility;
				};
				var hboxPassBox = new HBox(false, ViewUtils.scale(5));
				hboxPassBox.PackStart(entryPass, true, true, 0);
				hboxPassBox.PackStart(eventBoxEntryPass, true, true, 0);
				var hboxPass = new HBox(false, ViewUtils.scale(5));
				hboxPass.PackStart(lblAccountPassword, false, false, 0);
				hboxPass.PackStart(hboxPassBox, false, false, 0);
				
				var lblValidateEmpty = new Label(Language.Translate(33461) + ":") {WidthRequest = labelWidth};
				lblValidateEmpty.Xalign = 0;
				var buttonValidateLogin = GetNewButton(Language.Translate(4116), -1, ButtonType.Check);
				buttonValidateLogin.WidthRequest = contentWidth - viewMargin;
				buttonValidateLogin.HeightRequest = buttonHeight;
				var lineValidation = new HBox(false, ViewUtils.scale(5));
				lineValidation.PackStart(lblValidateEmpty, false, false, 0);
				lineValidation.PackStart(buttonValidateLogin, false, false, 0);
				
				var imgAccountValidationSpinner = new Image(new Gdk.PixbufAnimation(Constant.PathImageControls + "spinner.gif")){WidthRequest = viewMargin, HeightRequest = buttonHeight};
				var imgAccountValidationOk = new Image(new Pixbuf(Constant.PathImageControls + "button_ok.png", viewMargin, buttonHeight)){WidthRequest = viewMargin, HeightRequest = buttonHeight};
				var imgAccountValidationNotOk = new Image(new Pixbuf(Constant.PathImageControls + "cross.png", viewMargin, buttonHeight)){WidthRequest = viewMargin, HeightRequest = buttonHeight};
				var validationError = new Label {Xalign = 0};
				SkinUtilsUI.Font.SetLabelFontColor(validationError, "#F00");

				// While true, edits do not clear the result icons, and further clicks on the
				// validate button are ignored.
				var validating = false;
				// Any edit outside a check clears the previous result, so a stale tick or cross
				// never sits next to changed input.
				entryMainAccount.Changed += (a, b) =>
				{
					if (!validating)
					{
						validationError.Text = "";
						lineValidation.Remove(imgAccountValidationOk);
						lineValidation.Remove(imgAccountValidationNotOk);
						_sibs.MainName = entryMainAccount.Text;
					}
				};
				entryPass.Changed += (a, b) =>
				{
					if (!validating)
					{
						validationError.Text = "";
						lineValidation.Remove(imgAccountValidationOk);
						lineValidation.Remove(imgAccountValidationNotOk);
						_sibs.MainPassword = entryPass.Text;
					}
				};
			
				buttonValidateLogin.ButtonReleaseEvent += async (a, b) =>
				{
					// Guards against a second click while an earlier check is still awaiting the
					// service.
					if (validating) return;
					validating = true;
					validationError.Text = "";
					lineValidation.Remove(imgAccountValidationOk);
					lineValidation.Remove(imgAccountValidationNotOk);
					// The ok and cross images are removed before the spinner is added, so only one
					// status image is in the row at a time.
					lineValidation.PackStart(imgAccountValidationSpinner, false, false, 0);
					
					imgAccountValidationSpinner.ShowAll();

					// Checks _sibs.Name and _sibs.Password. Name is not edited on this form and
					// keeps the value Fill loaded.
					if (ValidateAccountFields(out var error))
					{
						bool verifyAccount = false;
						// A non-null unsuccessful reply stops here with a warning and a cleared
						// password, leaving verifyAccount false. A null reply or a success goes on
						// to ValidateAccountExists, which logs in and stores the keys.
						Response<AccessAccountResponse> response = await _sibsmanager.CheckUserAccountAsync(_sibs.Name);
						if (response != null && !response.Success)
						{
							entryPass.Text = string.Empty;
							ShowWarningMessage(Language.Translate(46978));
						}
						else
						{
							verifyAccount = await ValidateAccountExists();
						}
						
						// DoWork only turns verifyAccount into error (null for success).
						// RunWorkerCompleted then swaps the spinner for the result image and
						// releases the validating flag.
						var busy = new System.ComponentModel.BackgroundWorker();
						busy.DoWork += (e, g) =>
						{
							if (verifyAccount)
							{
								error = null;
								return;
							}

							error = Language.Translate(43043);
						};

						busy.RunWorkerCompleted += (h, i) =>
						{
							lineValidation.Remove(imgAccountValidationSpinner);

							if (string.IsNullOrEmpty(error))
							{
								lineValidation.PackStart(imgAccountValidationOk, false, false, 0);
								imgAccountValidationOk.ShowAll();
								// LoginCard stays set as well, so the next _refreshPage shows the
								// configuration form (the last builder wins) and Finish still
								// takes its log-in branch.
								_sibs.ConfigurationCard = true;
								FormButtonNext.Sensitive = true;
								_sibs.Password = string.Empty;

							}
							else
							{
								lineValidation.PackStart(imgAccountValidationNotOk, false, false, 0);
								imgAccountValidationNotOk.ShowAll();
								validationError.Text = error;
							}

							validating = false;
						};

						busy.RunWorkerAsync();



					}
					else
					{
						// Local validation failed, so no service call is made and the cross and
						// message are shown right away.
						lineValidation.Remove(imgAccountValidationSpinner);
						lineValidation.PackStart(imgAccountValidationNotOk, false, false, 0);
						imgAccountValidationNotOk.ShowAll();
						validationError.Text = error;
						validating = false;
					}
					
					
				};

				
				var vBoxData = new VBox(false, ViewUtils.scale(15));
				vBoxData.PackStart(lblChoice, false, false, (uint)ViewUtils.scale(5));
				vBoxData.PackStart(hboxAccountUser, false, false, 0);							
				vBoxData.PackStart(hboxPass, false, false, 0);
				vBoxData.PackStart(lineValidation, false, false, 0);
				vBoxData.PackStart(validationError, false, false, 0);

				var hBoxData = new HBox();
				hBoxData.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));
				hBoxData.PackStart(vBoxData, false, false, 0);
				hBoxData.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));
				
				contentVBox.PackStart(hBoxData, true, true, 0);
				
				contentVBox.ShowAll();
		}

		/// <summary>
		/// Configuration form. The entries are bound to the private strings, and _sibs is reloaded
		/// from ConfigProvider before the webhook row and the MB WAY check box read it.
		/// </summary>
		private void BuildConfigSibs(VBox contentVBox)
		{
			var labelWidth = ViewUtils.scale(90);
			var contentWidth = ViewUtils.scale(250);
			var viewMargin = ViewUtils.scale(30);
			contentVBox.Children.ToList().ForEach(x => contentVBox.Remove(x));

			var lblConfig = new Label(Language.Translate(45852)) { Xalign = 0 };
			SkinUtilsUI.Font.SetLabelFont(lblConfig, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(lblConfig, "#000");

			var lblClientId = new Label("Id Cliente:") { WidthRequest = labelWidth, Xalign = 0 };
			var entryClient = GetNewEntryText(_clientId, -1, 100, true);
			entryClient.WidthRequest = contentWidth;
			entryClient.Changed += (a, b) => _clientId = entryClient.Text;

			var hboxClient = new HBox(false, ViewUtils.scale(5));
			hboxClient.PackStart(lblClientId, false, false, 0);
			hboxClient.PackStart(entryClient, false, false, 0);

			var lblTerminalId = new Label("TerminalId:") { WidthRequest = labelWidth, Xalign = 0 };
			var entryTerminalId = GetNewEntryText(_terminalId, -1, 100, true);
			entryTerminalId.WidthRequest = contentWidth;
			entryTerminalId.Changed += (a, b) => _terminalId = entryTerminalId.Text;

			var hboxTerminalId = new HBox(false, ViewUtils.scale(5));
			hboxTerminalId.PackStart(lblTerminalId, false, false, 0);
			hboxTerminalId.PackStart(entryTerminalId, false, false, 0);

			var lblToken = new Label("Token:") { WidthRequest = labelWidth, Xalign = 0 };
			// Uses a plain Entry set from _tokenSibs, while the other rows go through
			// GetNewEntryText.
			var entryToken = new Entry() { Text = _tokenSibs, WidthRequest = contentWidth };
			entryToken.Changed += (a, b) => _tokenSibs = entryToken.Text;

			var hboxToken = new HBox(false, ViewUtils.scale(5));
			hboxToken.PackStart(lblToken, false, false, 0);
			hboxToken.PackStart(entryToken, false, false, 0);
			
			
			var lblEntity = new Label("Entidade:") { WidthRequest = labelWidth, Xalign = 0 };
			var entryEntity = GetNewEntryText(_entity, -1, 100, true);
			entryEntity.WidthRequest = contentWidth;
			entryEntity.Changed += (a, b) => _entity = entryEntity.Text;

			var hboxEntity = new HBox(false, ViewUtils.scale(5));
			hboxEntity.PackStart(lblEntity, false, false, 0);
			hboxEntity.PackStart(entryEntity, false, false, 0);
			
			
			
			// Populate sibs configuration values if exists		    
		     _sibs = new SIBSPayment();
			 
			 // When Get reports a stored config, the flags force configuration mode. The raw
			 // webhook id is kept in _webhook and replaced for display by a URL built from it. The
			 // five strings filled by FillConfigSibs or typed earlier are then copied in.
			 if (new ConfigProvider().Get(_sibs))
			 {
				 _sibs.LoginCard = false;
				 _sibs.ConfigurationCard = true;
				 _webhook = _sibs.WebhookUserId;
				 _sibs.WebhookUserId = $"{"https://payments-webhook.example"}/api/webhook/{_sibs.WebhookUserId}";
				 _sibs.ClientId = _clientId;
				 _sibs.SibsToken = _tokenSibs;
				 _sibs.TerminalId = _terminalId;
				 _sibs.Entity = _entity;
				 _sibs.SecretKey = _secret;
			 }

			 var btnCopy = new XDctrButtonWT(ButtonType.Copy);
			 
			var lblWebhookId = new Label("WebhookId:") { WidthRequest = labelWidth, Xalign = 0 };
			// Insensitive, so the webhook URL can only be copied with the button next to it, not
			// edited.
			var entryWebhookId = GetNewEntryText(_sibs.WebhookUserId, -1, 100, true);
			entryWebhookId.WidthRequest = 200; 
			entryWebhookId.HeightRequest = 40;
			entryWebhookId.Sensitive = false;
			entryWebhookId.Changed += (a, b) => _sibs.WebhookUserId = entryWebhookId.Text;
			
			var eventBoxBtnCopy = new EventBox {WidthRequest = viewMargin};
			eventBoxBtnCopy.VisibleWindow = false;
			eventBoxBtnCopy.Add(btnCopy);

			// Copies the entry's text, so the clipboard gets the full URL built above rather than
			// the raw id.
			eventBoxBtnCopy.ButtonReleaseEvent += (a, b) =>
			{
				Function.ClipboardSetText(entryWebhookId.Text);
			};

			var hboxWebhookId = new HBox(false, ViewUtils.scale(5));
			hboxWebhookId.PackStart(lblWebhookId, false, false, 0);
			hboxWebhookId.PackStart(entryWebhookId, false, false, 0);
			hboxWebhookId.PackStart(eventBoxBtnCopy, true, true, 0);
			
			
			var lblSecretId = new Label("Webhook SecretId:") { WidthRequest = labelWidth, Xalign = 0 };
			var entrySecret = GetNewEntryText(_secret, -1, 100, true);
			entrySecret.WidthRequest = contentWidth;
			entrySecret.Changed += (a, b) => _secret = entrySecret.Text;

			var hboxSecret = new HBox(false, ViewUtils.scale(5));
			hboxSecret.PackStart(lblSecretId, false, false, 0);
			hboxSecret.PackStart(entrySecret, false, false, 0);
		

			
			var lblMbWay = new Label("Mbway:") { WidthRequest = labelWidth, Xalign = 0 };
			var checkMbay = new CheckButton(Language.Translate(46018));
			// Attached before Active is set from _sibs, so the box's starting state is also
			// written back to IsMBWayActive. CreateMethodPayment and UpdateMethodPayment later
			// turn it into the payment type's Inactive flag.
			checkMbay.Toggled += (a, b) => _sibs.IsMBWayActive = checkMbay.Active;

			var hboxMbway = new HBox(false, ViewUtils.scale(5));
			hboxMbway.PackStart(lblMbWay, false, false, 0);

			if (_sibs == null)
				checkMbay.Active = false;
			else if (_sibs.IsMBWayActive)
				checkMbay.Active = true;
			else
				checkMbay.Active = false;
			hboxMbway.PackStart(checkMbay, false, false, 0);
			
			
			var vBoxData = new VBox(false, ViewUtils.scale(15));
			vBoxData.PackStart(lblConfig, false, false, (uint)ViewUtils.scale(5));
			vBoxData.PackStart(hboxClient, false, false, 0);
			vBoxData.PackStart(hboxTerminalId, false, false, 0);
			vBoxData.PackStart(hboxToken, false, false, 0);
			vBoxData.PackStart(hboxEntity, false, false, 0);
			vBoxData.PackStart(hboxWebhookId, false, false, 0);
			vBoxData.PackStart(hboxSecret, false, false, 0);
			vBoxData.PackStart(hboxMbway, false, false, 0);
			var hBoxData = new HBox();
			hBoxData.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));
			hBoxData.PackStart(vBoxData, false, false, 0);
			hBoxData.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));

			contentVBox.PackStart(hBoxData, true, true, 0);

			contentVBox?.ShowAll();
		}
		
		/// <summary>
		/// Two-stage reset. The token and secret are checked with ForgotPasswordAsync first; only a
		/// successful reply reveals the new-password rows and enables Finish, and Finish then calls
		/// HandleResetPassword.
		/// </summary>
		private void BuildResetPassword(VBox contentVBox)
		{
			var labelWidth = ViewUtils.scale(60);
			var contentWidth = ViewUtils.scale(250);
			var buttonHeight = ViewUtils.scaleHeight(50);

			contentVBox.Children.ToList().ForEach(x => contentVBox.Remove(x));

			var lblForgotPassword = new Label(Language.Translate(46988))
			{
				Xalign = 0
			} ;
				
			
			SkinUtilsUI.Font.SetLabelFont(lblForgotPassword, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(lblForgotPassword, "#000");


			var lblToken = new Label("Token:") { WidthRequest = labelWidth, Xalign = 0 };
			var entryToken = new Entry() {WidthRequest = contentWidth};
			var lineToken = new HBox(false, ViewUtils.scale(5));
			lineToken.PackStart(lblToken, false, false, 0);
			lineToken.PackStart(entryToken, false, false, 0);
			
			var lblSecret = new Label("SecretKey:") { WidthRequest = labelWidth, Xalign = 0 };
			var entrySecret = GetNewEntryText("", -1, 100, true);
			entrySecret.WidthRequest = contentWidth;
			var lineSecret = new HBox(false, ViewUtils.scale(5));
			lineSecret.PackStart(lblSecret, false, false, 0);
			lineSecret.PackStart(entrySecret, false, false, 0);
			
			var lblPassword = new Label(Language.Translate(30287)) {WidthRequest = labelWidth};
			lblPassword.Xalign = 0;
			_entryPassword.Visibility = false;
			var eventBoxEntryPass = new EventBox {WidthRequest = labelWidth, VisibleWindow = false};
			eventBoxEntryPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
			eventBoxEntryPass.ButtonReleaseEvent += (a, b) =>
			{
				_entryPassword.Visibility = !_entryPassword.Visibility;
			};
			var hboxPass = new HBox(false, ViewUtils.scale(5));
			hboxPass.PackStart(lblPassword, true, true , 0);
			(_entryPassword.Parent as Container)?.Remove(_entryPassword);
			hboxPass.PackStart(_entryPassword, true, true , 0);
			hboxPass.PackStart(eventBoxEntryPass, true, true, 0);
			
			var lblPasswordConfirmation = new Label(Language.Translate(30854) + ":") {WidthRequest = labelWidth};
			lblPasswordConfirmation.Xalign = 0;
			_entryConfirmPassword.Visibility = false;
			var eventBoxConfirmEntryPass = new EventBox {WidthRequest = labelWidth, VisibleWindow = false};
			eventBoxConfirmEntryPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
			eventBoxConfirmEntryPass.ButtonReleaseEvent += (a, b) =>
			{
				_entryConfirmPassword.Visibility = !_entryConfirmPassword.Visibility;
			};
			var boxPassConfirm = new HBox(false, ViewUtils.scale(5));
			boxPassConfirm.PackStart(lblPasswordConfirmation, true, true, 0);
			(_entryConfirmPassword.Parent as Container)?.Remove(_entryConfirmPassword);
			boxPassConfirm.PackStart(_entryConfirmPassword, true, true , 0);
			boxPassConfirm.PackStart(eventBoxConfirmEntryPass, true, true, 0);
			
			var lblValidateEmpty = new Label(Language.Translate(33461) + ":") { WidthRequest = labelWidth, Xalign = 0 };
			var buttonValidateLogin = GetNewButton(Language.Translate(4116), -1, ButtonType.Update);
			buttonValidateLogin.WidthRequest = (contentWidth - labelWidth);
			buttonValidateLogin.HeightRequest = buttonHeight;
			var lineValidation = new HBox(false, ViewUtils.scale(5));
			lineValidation.PackStart(lblValidateEmpty, false, false, 0);
			lineValidation.PackStart(buttonValidateLogin, false, false, 0);
			var vBoxData = new VBox(false, ViewUtils.scale(15));
			vBoxData.PackStart(lblForgotPassword, false, false, (uint)ViewUtils.scale(5));
			vBoxData.PackStart(lineToken, false, false, 0);
			vBoxData.PackStart(lineSecret, false, false, 0);
			vBoxData.PackStart(lineValidation, false, false, 0);
			vBoxData.PackStart(hboxPass, false, false, 0);
			vBoxData.PackStart(boxPassConfirm, false, false, 0);
			
			var hBoxData = new HBox();
			hBoxData.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));
			hBoxData.PackStart(vBoxData, false, false, 0);
			hBoxData.PackStart(new Dummie(), true, true, (uint)ViewUtils.scale(10));
			
			contentVBox.PackStart(hBoxData, true, true, 0);

			// ShowAll would also reveal the password rows, so they are hidden on the next lines,
			// after it.
			contentVBox.ShowAll();
			
			boxPassConfirm.Visible = false;
			hboxPass.Visible = false;
			
			buttonValidateLogin.ButtonReleaseEvent += async (a, b) =>
			{
				// Reads the entry texts directly, because token and secret reach _sibs only after
				// the service accepts them.
				bool canReset = ValidateForgotPasswordFields(entryToken.Text, entrySecret.Text, out var error );
				_processDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(32838),true);
				if (canReset)
				{
					var response = await _sibsmanager.ForgotPasswordAsync(entryToken.Text, entrySecret.Text);
					
					// A missing reply or status code 0 is treated as no answer from the service
					// and gets the generic warning.
					if (response == null || response.StatusCode.Equals(0))
					{    
						ShowWarningMessage(Language.Translate(42172)) ;
					}
					
					else if (response.Success)
					{
						// Saved for HandleResetPassword. The token and validation rows are then
						// hidden and the password rows shown in their place.
						_sibs.Token = entryToken.Text;
						_sibs.SecretKey = entrySecret.Text;
						 lineToken.Hide();
                         lineSecret.Hide()    ;
                         lineValidation.Hide();
                         hboxPass.Visible = true;
						 boxPassConfirm.Visible = true;
						 FormButtonFinish.Sensitive = true;
                         MessageDispatcher.Show(Language.Translate(46989),Language.Translate(32275),MessageButton.Ok, MessageImage.Info);
						 _processDialog.Cancel();
					}
					else
					{
						// On a rejected reply both inputs are cleared so the user retypes them.
						entrySecret.Text = string.Empty;
						entryToken.Text = string.Empty;
						ShowWarningMessage(Language.Translate(30523));
					}
				}
				if (!canReset)
				{
					ShowWarningMessage(error);
				}
				_processDialog.Cancel();
			};
		}
		
		
		/// <summary>
		/// Decrypts the RowKey that ValidateAccountExists stored encrypted under SolroMex.Number
		/// and requests this account's settings. On success it sets _updateConfig and the five
		/// field strings the configuration form binds to. On failure or a null reply it changes
		/// nothing, so _updateConfig stays false and HandleConfiguration later adds settings
		/// instead of updating them.
		/// </summary>
		public async Task FillConfigSibs()
		{
			Response<SIBSSettings> response = await _sibsmanager.GetSettingsAsync(SimpleCrypt.Decrypt(_sibs.RowKey , SolroMex.Number));
		    if (response != null && response.Success)
			{
				_updateConfig = true;
				_entity = response.Data.Entity;
				_tokenSibs = response.Data.Token;
				_clientId = response.Data.ClientId.ToString();
				_terminalId = response.Data.TerminalId;
				_secret = response.Data.SecretKey.ToString();
			}
		}

		/// <summary>
		/// Going back from configuration mode restores log-in mode, so the next Next rebuilds the
		/// log-in form rather than the configuration form.
		/// </summary>
		public override void FormButtonBack_Clicked(XDctrButtonWT button)
		{
			CurrentPage = 0;			
			if (_sibs.ConfigurationCard) _sibs.LoginCard = true;
			_sibs.ConfigurationCard = false;
			base.FormButtonBack_Clicked(button);

		}
		/// <summary>
		/// Rebuilds the second page before the base class moves to it. Next is then disabled until
		/// a successful log-in check enables it again. Finish is enabled only in configuration
		/// mode; for example, in create-account mode Finish stays disabled and the form's own
		/// button does the work.
		/// </summary>
		public override void FormButtonNext_Clicked(XDctrButtonWT button)
		{
			_refreshPage();
			base.FormButtonNext_Clicked(button);
			button.Sensitive = false;
			FormButtonFinish.Sensitive = _sibs.ConfigurationCard;
		}
		
		/// <summary>
		/// async void because it overrides a button handler, so every exception must be caught
		/// here. The branches are tried in the order LoginCard, ConfigurationCard, ResetPassword,
		/// which matches the order SaveSibs uses.
		/// </summary>
		public override async void FormButtonFinish_Clicked(XDctrButtonWT button)
        {

			var error = "";
			var canSave =  false;
			_processDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(30511), true);
			
			try
			{
				if (_sibs.LoginCard)
				{
					// canSave records the field check, but the log-in call below runs whether or
					// not that check passed.
					canSave = ValidateAccountFields(out error);
					var accountExist = await ValidateAccountExistsFinish();
					// On success the flags switch to configuration mode, and the rebuild shows the
					// configuration form without saving anything yet.
					if (accountExist)
					{
						_processDialog.Cancel();
						_sibs.ConfigurationCard = true;
						_sibs.LoginCard = false;
						// Rebuilds page 1 for the configuration step.
						_refreshPage();
						ShowAll();
					}
					else
					{
						ShowWarningMessage(43043);
					}
				}
				else if (_sibs.ConfigurationCard)
				{
					// ValidateSibsConfig also copies the form's strings into _sibs, and SaveSibs
					// then reaches HandleConfiguration.
					canSave = ValidateSibsConfig(out error);
					if (canSave) await SaveSibs();
				}else if (_sibs.ResetPassword)
				{
					canSave = ValidateNewPasswordFields(out error);
					if (canSave) await SaveSibs();
				}

				if (canSave == false) ShowWarningMessage(error);
				_processDialog.Cancel();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				_processDialog.Cancel();
			}
        }
		
		/// <summary>
		/// Overload for text that is already built; the one below takes a translation id.
		/// </summary>
		private void ShowWarningMessage(string message)
		{
			MessageDispatcher.Show(message, Language.Translate(32275), MessageButton.Ok, MessageImage.Warning);
		}
		
		private void ShowWarningMessage(int messageId)
		{
			MessageDispatcher.Show(Language.Translate(messageId), Language.Translate(32275), MessageButton.Ok, MessageImage.Warning);
		}
		
		/// <summary>
		/// The checks run in order and the first failure sets error; a null error means the fields
		/// pass. For example, name "x", VAT "123" and password "abc" pass the empty checks and fail
		/// the length check, 3 &lt; 8, and "8" is passed into the message.
		/// </summary>
		private bool ValidateCreateSIBSAccountFields(out string error)
		{
			error = null;
			
			if (string.IsNullOrEmpty(_sibs.Name))
				error = Language.Translate(42707);
			else if (string.IsNullOrEmpty(_sibs.Vat))
				error = Language.Translate(20147);
			else if (string.IsNullOrEmpty(_sibs.Password))
				error = Language.Translate(42701);
					else if (_sibs.Password.Length < 8)
						error =  Language.Translate(43039, "8");
			
			return string.IsNullOrEmpty(error);
		}
		
		/// <summary>
		/// Same rules as account creation without the VAT check.
		/// </summary>
		private bool ValidateAccountFields(out string error)
		{
			error = null;
			
			if (string.IsNullOrEmpty(_sibs.Name))
				error = Language.Translate(42707);
			else if (string.IsNullOrEmpty(_sibs.Password))
				error = Language.Translate(42701);
					else if (_sibs.Password.Length < 8)
						error = Language.Translate(43039,"8");
			
			return string.IsNullOrEmpty(error);
		}
		
		/// <summary>
		/// Takes the texts as arguments, because at this stage _sibs does not hold them yet.
		/// </summary>
		private bool ValidateForgotPasswordFields(string token,string secret, out string error)
		{
			error = null;
			
			if (string.IsNullOrEmpty(token))
				error = "Token " + Language.Translate(43044);
			else if (string.IsNullOrEmpty(secret))
				error = "SecretKey " + Language.Translate(43044);
			return string.IsNullOrEmpty(error);
		}
		
		/// <summary>
		/// Reads the shared entries. Ordinal comparison means "Abc12345" and "abc12345" do not
		/// match.
		/// </summary>
		private bool ValidateNewPasswordFields(out string error)
		{
			error = null;
			
			if (string.IsNullOrEmpty(_entryPassword.Text))
				error = Language.Translate(42701);
			else if (_entryPassword.Text.Length < 8)
				error = Language.Translate(43039, "8");
			else if (!string.Equals(_entryPassword.Text, _entryConfirmPassword.Text, StringComparison.Ordinal))
				error = Language.Translate(43772);
			
			return string.IsNullOrEmpty(error);
		}
		
		
		/// <summary>
		/// Log-in check used by Finish. Unlike ValidateAccountExists, it stores nothing and reads
		/// response.Success directly.
		/// </summary>
		private async Task<bool> ValidateAccountExistsFinish()
		{
			var response = await _sibsmanager.AccessAccountAsync(_sibs.Name, _sibs.Password);
			return response.Success;
		}
		
		
		/// <summary>
		/// Logs in with _sibs.Name and _sibs.Password and copies the returned identity onto _sibs,
		/// with the token and row key encrypted under SolroMex.Number. It clears the credential
		/// fields and saves the config. Returns true after any successful log-in, even when the
		/// save fails, and false on a failed reply or an exception.
		/// </summary>
		private async Task<bool> ValidateAccountExists()
		{
			try
			{
				var response = await _sibsmanager.AccessAccountAsync( _sibs.Name, _sibs.Password);
				
				if (response == null || !response.Success) return false;

				// Stored encrypted; FillConfigSibs and HandleConfiguration decrypt RowKey with the
				// same SolroMex.Number key, so the two sides must keep using the same key.
				_sibs.Token = SimpleCrypt.Encrypt(response.Data.Token, SolroMex.Number);
				_sibs.Name = response.Data.UserName;
				_sibs.Nif = response.Data.Vat;
				_sibs.WebhookUserId = response.Data.WebhookUserId;
				_sibs.RowKey = SimpleCrypt.Encrypt(response.Data.RowKey, SolroMex.Number);

				//By default when the account is created the SIBS Payment method should be inactive
				_sibs.Active = false;
				
				//To avoid sending user and password again to the webservice in the next update method
				var originalPassword = _sibs.Password;
				
				_sibs.Password = null;
				_sibs.MainPassword = null ;
				_sibs.MainName = null;
				
				//Before storing the keys, make the sure the other settings are also proper configured
				//If not this caboot is displayed a second time after restarting
				bool storeKeys = new ConfigProvider().Save(_sibs);

				if (storeKeys)
				{
					// Runs only after a successful save, and uses the RowKey just stored to
					// prefill the configuration form. The password is put back afterwards for the
					// callers that still use it.
					await FillConfigSibs();
					_sibs.Password = originalPassword;
				}
				
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return false;
			}
			
		}
		

		/// <summary>
		/// Copies the form strings into _sibs before checking, because HandleConfiguration reads
		/// _sibs, not the fields. ClientId must be at least 32 characters and must also parse as a
		/// Guid later. For example, a hyphenated 36-character Guid passes both checks, and a
		/// 31-character value fails here.
		/// </summary>
		private bool ValidateSibsConfig(out string error)
		{	
			_sibs.ClientId = _clientId;
			_sibs.SibsToken = _tokenSibs;
			_sibs.TerminalId = _terminalId;
			_sibs.Entity = _entity;
			_sibs.SecretKey = _secret;
			error = null;
			if (string.IsNullOrEmpty(_sibs.ClientId))
				error = "ClientId " + Language.Translate(43044);
			else if (_sibs.ClientId.Length < 32)
				error = "ClientId " + "no mínimo 32 caracteres";
			else if (string.IsNullOrEmpty(_sibs.TerminalId))
				error = "TerminalId " + Language.Translate(43044);
			else if (string.IsNullOrEmpty(_sibs.SibsToken))
				error = "Token " + Language.Translate(43044);
			else if (string.IsNullOrEmpty(_sibs.SecretKey))
				error = "SecretKey " + Language.Translate(43044);
			
			return string.IsNullOrEmpty(error);
		}
		
		/// <summary>
		/// LoginCard is checked first, so while it is set nothing is saved even if
		/// ConfigurationCard is also set. With no flag set, the account is created.
		/// </summary>
		private async Task SaveSibs()
		{
			if (_sibs.LoginCard) return;

			if (_sibs.ConfigurationCard)
			{
				await HandleConfiguration();
			}
			else if (_sibs.ResetPassword)
			{
				await HandleResetPassword();
			}
			else
			{
				await HandleAccountCreation();
			}
				
		}
		
      
          
        /// <summary>
        /// Builds SIBSSettings from _sibs and sends it as an update or an add, depending on
        /// _updateConfig. A ClientId that is not a valid Guid ends the call with a warning before
        /// any request is sent. Exceptions are logged and the wizard stays open.
        /// </summary>
        private async Task HandleConfiguration()
        {
	        try
	        {
		        
		        var CreateSettings = new SIBSSettings();
		        if (!TryParseClientId(_sibs.ClientId, out Guid clientId))
		        {
			        _processDialog.Cancel();
			        ShowWarningMessage($"ClientId Inválido");
			        return;
		        }
		        CreateSettings.ClientId = clientId;
		        CreateSettings.TerminalId = _sibs.TerminalId;
		        CreateSettings.Token = _sibs.SibsToken;
		        CreateSettings.Entity = _sibs.Entity;
		        CreateSettings.SecretKey = _sibs.SecretKey;
		        
		        Response<SIBSSettings> settingsResponse;
		        
		        if (_updateConfig)
		        {
			        // Updating needs the plain row key, so the stored encrypted value is decrypted
			        // first.
			        settingsResponse = await _sibsmanager.UpdateSettingsAsync(SimpleCrypt.Decrypt(_sibs.RowKey, SolroMex.Number), CreateSettings );
		        }
		        else
		        {
			        settingsResponse = await _sibsmanager.AddSettingsAsync(CreateSettings);
		        }
		        
				HandleResponse(settingsResponse);
	        }
	        catch (Exception ex)
	        {
		        Log.Write(ex);
	        }

        }
        
        /// <summary>
        /// Guid.TryParse accepts the usual Guid text formats and sets parsedClientId to Guid.Empty
        /// when it fails.
        /// </summary>
        private bool TryParseClientId(string clientId, out Guid parsedClientId)
        {
	        return Guid.TryParse(clientId, out parsedClientId);
        }

        /// <summary>
        /// A missing reply or status code 0 gets the generic warning. A success logs in right away
        /// with the same credentials, then switches to configuration mode and rebuilds the page.
        /// Any other reply shows its first report entry.
        /// </summary>
        private async Task HandleAccountCreation()
        {
	        
			Response<CreateAccountResponse> response = await _sibsmanager.CreateAccountAsync(_sibs.Name, _sibs.Vat, _sibs.Password);
			if (response == null || response.StatusCode.Equals(0))
			{    
				ShowWarningMessage(Language.Translate(42172)) ;
				_processDialog.Cancel();
			}
			else if (response.Success)
			{
				var accountCreated = await ValidateAccountExists();
				if (accountCreated)
				{
					_processDialog.Cancel();
					MessageDispatcher.Show(Language.Translate(46085), Language.Translate(32275), MessageButton.Ok, MessageImage.Info);
					_sibs.ConfigurationCard = true;
					FormButtonFinish.Sensitive = true;
					// Cleared after ValidateAccountExists has restored it, so the password is not
					// left on _sibs once configuration starts.
					_sibs.Password = string.Empty;
                    _refreshPage();
					ShowAll();
				}
				else
				{
					_processDialog.Cancel();
				}
			}
			else
			{
				_processDialog.Cancel();
				ShowWarningMessage(response.Report[0].ToString());
			}
        }

        /// <summary>
        /// Sends the token and secret stored at the first reset stage with the new password. On
        /// success it selects the log-in option, restores log-in mode, clears token and secret,
        /// rebuilds the page and calls Run again. The finally block ends the waiting dialog on
        /// every path.
        /// </summary>
        private async Task HandleResetPassword()
        {
	        try
	        {
				Response<bool> response = await _sibsmanager.ResetPasswordAsync(_sibs.Token, _sibs.SecretKey, _entryPassword.Text);
				if (response == null )
				{    
					ShowWarningMessage(Language.Translate(44739)) ;
					return;
				}
				

				if (response.Success)
				{
					MessageDispatcher.Show(Language.Translate(46990), Language.Translate(32275), MessageButton.Ok, MessageImage.Info);
					_accountOption1.Active = true;
					_processDialog.Cancel();
					_sibs.LoginCard = true;
					_sibs.ConfigurationCard = false;
					_sibs.ResetPassword = false;
					_sibs.Token = null;
					_sibs.SecretKey = null;
					_refreshPage();
					FormButtonFinish.Sensitive = false;
					Run();
				}
				else
				{
					ShowWarningMessage(response.Report[0].ToString());
				}

	        }
	        catch (Exception ex)
	        {
		        Log.Write(ex);
	        }
	        finally
	        {
				_processDialog.Cancel();
	        }
        }
        
        /// <summary>
        /// On success it creates or updates the payment type, strips credentials and settings from
        /// _sibs, stores the config, shows the result and restarts the application before
        /// destroying the dialog. On failure it shows the first report entry. Exceptions, including
        /// those from reading the reply, are logged.
        /// </summary>
        private void HandleResponse(Response<SIBSSettings> response)
        {
	        try
	        {
		        _processDialog.Cancel();
		        if (response.Success)
		        {
			        // Runs before ResetSibsData, because it still needs IsMBWayActive from _sibs.
			        CreateMethodPayment();
			        // Runs before the save, so the stored config keeps the raw webhook id and none
			        // of the credentials or SIBS settings.
			        ResetSibsData();
			        new ConfigProvider().Save(_sibs);
			        MessageDispatcher.Show(_updateConfig ? Language.Translate(46078) + Language.Translate(46084) : Language.Translate(14311) + Language.Translate(46084), Language.Translate(64));
			        Shutdown.RestartXD();
			        Destroy();
		        }
		        else
		        {
			        ShowWarningMessage(response.Report[0].ToString());
		        }
	        }
	        catch (Exception ex)
	        {
		        Log.Write(ex);
	        }
        }
        
        /// <summary>
        /// Puts the raw webhook id back in place of the displayed URL, and marks the payment method
        /// active now that settings are accepted.
        /// </summary>
        private void ResetSibsData()
        {
	        _sibs.WebhookUserId = _webhook;
	        _sibs.Active = true;
	        _sibs.Password = null;
	        _sibs.MainPassword = null;
	        _sibs.MainName = null;
	        _sibs.Entity = null;
	        _sibs.ClientId = null;
	        _sibs.TerminalId = null;
	        _sibs.SibsToken = null;
	        _sibs.SecretKey = null;
        }
		
		/// <summary>
		/// True when a payment type with mechanism _paymentMechanism already exists.
		/// </summary>
		private bool VerifyStatusPaymentType()
		{
			var paymentType = _paymentTypeProvider.GetByPaymentMechanism(_paymentMechanism);
			return paymentType != null;
		}

		/// <summary>
		/// Keeps Inactive as the inverse of the MB WAY check box and saves only on a change. For
		/// example, MB WAY ticked with a stored Inactive of true gives newStatus false, so the type
		/// is saved as active.
		/// </summary>
		private void UpdateMethodPayment()
		{
			var paymentType = _paymentTypeProvider.GetByPaymentMechanism(_paymentMechanism);
			if (paymentType == null)
				return;

			var newStatus = !_sibs.IsMBWayActive;
	
			if (paymentType.Inactive != newStatus)
			{
				paymentType.Inactive = newStatus;
				_paymentTypeProvider.Save(paymentType, false);
			}
		}

		/// <summary>
		/// If the payment type already exists, only its Inactive flag is synced. Otherwise a new
		/// type is inserted with defaults.
		/// </summary>
		private void CreateMethodPayment()
		{
			//In the first configuration an insert for Update and insert. 
			//However for the update function the insert method is called again, not the update one.
			//if it is for update just change the state
			if (VerifyStatusPaymentType())
			{
				UpdateMethodPayment();
				return;
			}	
			
			// The suggested id is used both as Id and as SortOrder of the new type.
			int newIdPaymentMethod = _paymentTypeProvider.GetNextSugestedId();
				
			// Setting up default values when it is Insert 
			_paymentType.Id = newIdPaymentMethod;
			_paymentType.Description = Language.Translate(46068); 
			_paymentType.RequiresExchange = false;
			_paymentType.SendToCheckingAccount = false;
			_paymentType.Inactive = !_sibs.IsMBWayActive;
			_paymentType.VisibleDelivery = true;
			_paymentType.Group = 2; 
			_paymentType.CurrencyId = 1;
			_paymentType.SortOrder = newIdPaymentMethod;
			_paymentType.PaymentMechanism = _paymentMechanism;
			
			_paymentTypeProvider.Save(_paymentType, true);
		}
			
       


    }
}
