/*
 * A modal OK/Cancel form that edits a clone of a QeroCompany in one of three layouts: MainConnect
 * first, then CorporateConnect, otherwise a plain account. The constructor clones the input,
 * builds the widgets and runs the form, and most editable entries copy their text into the clone
 * as it changes. On OK the clone is validated for its mode, and SaveQero matches or registers
 * credentials through the TorveVo service manager. The clone is then persisted and published to
 * GlobalVars and DataOperationsManager, and Processed is set only after all of that succeeds.
 */
using Gtk;
using Newtonsoft.Json.Linq;
using System;

using RalnoRa.Loyalty_Processor;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class SmartConnectQeroEditUI : CommonFormUI
	{
		/// <summary>
		/// Working copy of the caller's company. Every entry and checkbox handler writes here, and
		/// only SaveQero publishes it, so the caller's object is untouched when the form is
		/// cancelled or saving fails.
		/// </summary>
		private QeroCompany _qero;
		private Boolean _validating;
		/// <summary>
		/// One service manager serves both the remote credential check in ValidateMainAccountExists
		/// and the credential lookups and writes in SaveQero.
		/// </summary>
		private TorveVoServiceManager _serviceManager = TorveVoServiceManager.CreateNew();

		public SmartConnectQeroEditUI(Window parentForm, Int32 formWidth, Int32 formHeight, String formName,
			String formTitle, QeroCompany qero) : base(parentForm, formWidth, formHeight, formName, formTitle)
		{
			// The clone is taken before MyBuild so the widgets are seeded from, and write back
			// into, the copy rather than the caller's instance.
			_qero = (QeroCompany) qero.Clone();

			base.Initialize(CommonFormUI.FormType.OkCancelForm, true);

			MyBuild();

			base.ShowAll();
			// Run is the last call, so the content built by MyBuild is already added and shown
			// when it starts.
			base.Run();
		}

		#region View
		private void MyBuild()
		{
			VBox content;

			// MainConnect wins over CorporateConnect when both are set. FormButtonOK_Clicked and
			// SaveQero test the flags in the same order, and all three places must stay in step or
			// a layout will be validated and saved under another mode's rules.
			if (_qero.MainConnect)
				content = BuildMainAccount();
			else if (_qero.CorporateConnect)
				content = BuildCorporateAccount();
			else
				content = BuildQeroAccount();

			// The two account-function checkboxes are appended after the mode-specific rows, so
			// every layout ends with them.
			BuildAccountFunctions(content);

			// insert dummies on the left and right to make contents appear on the center
			HBox internalHbox = new HBox();
			// The two Dummie widgets expand and fill while the content does not, so spare width is
			// split equally on both sides and the form stays centred.
			internalHbox.PackStart(new Dummie(), true, true, (UInt32) ViewUtils.scale(10));
			internalHbox.PackStart(content, false, false, 0);
			internalHbox.PackStart(new Dummie(), true, true, (UInt32) ViewUtils.scale(10));

			VBox mainVBox = new VBox();
			mainVBox.PackStart(internalHbox, true, true, 0);

			Content.Add(mainVBox);
		}

		private VBox BuildQeroAccount()
		{
			Int32 labelWidth = ViewUtils.scale(60);
			Int32 inputWidth = ViewUtils.scale(250);
			Int32 miscWidth = ViewUtils.scale(30);
			Int32 height = ViewUtils.scaleHeight(35);

			Label labelTitle = new Label(Language.Translate(43023)) {Xalign = 0};
			SkinUtilsUI.Font.SetLabelFont(labelTitle, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(labelTitle, "#000");

			// Name, mobile and email are shown disabled and have no Changed handler, so in this
			// layout they keep the values loaded from the clone.
			Label labelUser = new Label(Language.Translate(33003)) {WidthRequest = labelWidth, Xalign = 0};
			Entry entryUser = GetNewEntryText(_qero.Name, -1, 100, true);
			entryUser.WidthRequest = inputWidth;
			entryUser.Sensitive = false;
			HBox userHbox = new HBox(false, ViewUtils.scale(5));
			userHbox.PackStart(labelUser, false, false, 0);
			userHbox.PackStart(entryUser, false, false, 0);

			Label labelPhone = new Label(Language.Translate(38513)) {WidthRequest = labelWidth, Xalign = 0};
			Entry entryPhone = GetNewEntryText(_qero.Mobile, -1, 100, true);
			entryPhone.WidthRequest = inputWidth;
			entryPhone.Sensitive = false;
			HBox phoneHbox = new HBox(false, ViewUtils.scale(5));
			phoneHbox.PackStart(labelPhone, false, false, 0);
			phoneHbox.PackStart(entryPhone, false, false, 0);

			Label labelEmail = new Label(Language.Translate(40189)) {WidthRequest = labelWidth, Xalign = 0};
			Entry entryEmail = GetNewEntryText(_qero.Email, -1, 100, true);
			entryEmail.WidthRequest = inputWidth;
			entryEmail.Sensitive = false;
			HBox emailHbox = new HBox(false, ViewUtils.scale(5));
			emailHbox.PackStart(labelEmail, false, false, 0);
			emailHbox.PackStart(entryEmail, false, false, 0);

			Label labelPass = new Label(Language.Translate(30287)) {WidthRequest = labelWidth, Xalign = 0};
			Entry entryPass = GetNewEntryText(_qero.Password, -1, 100, true);
			// The password entry is narrowed by miscWidth so the entry and the eye icon together
			// match the width of the other inputs.
			entryPass.WidthRequest = inputWidth - miscWidth;
			entryPass.Visibility = false;
			entryPass.Changed += (sender, e) => _qero.Password = entryPass.Text;
			EventBox eventBoxPass = new EventBox {WidthRequest = miscWidth, VisibleWindow = false};
			eventBoxPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
			// Each button release flips Visibility, switching the password between masked and
			// plain text. It starts masked.
			eventBoxPass.ButtonReleaseEvent += (sender, e) => entryPass.Visibility = !entryPass.Visibility;
			HBox passHbox = new HBox(false, ViewUtils.scale(5));
			passHbox.PackStart(entryPass, true, true, 0);
			passHbox.PackStart(eventBoxPass, true, true, 0);
			HBox labelPassHbox = new HBox(false, ViewUtils.scale(5));
			labelPassHbox.PackStart(labelPass, false, false, 0);
			labelPassHbox.PackStart(passHbox, false, false, 0);

			Label labelStore = new Label(Language.Translate(43025) + ":") {WidthRequest = labelWidth, Xalign = 0};
			Entry entryStore = GetNewEntryText(_qero.StoreName, -1, 100, true);
			entryStore.WidthRequest = inputWidth;
			entryStore.Changed += (sender, e) => _qero.StoreName = entryStore.Text;
			HBox storeHbox = new HBox(false, ViewUtils.scale(5));
			storeHbox.PackStart(labelStore, false, false, 0);
			storeHbox.PackStart(entryStore, false, false, 0);

			VBox content = new VBox(false, ViewUtils.scale(15));
			content.PackStart(labelTitle, false, false, (UInt32) ViewUtils.scale(5));
			content.PackStart(userHbox, false, false, 0);
			content.PackStart(phoneHbox, false, false, 0);
			content.PackStart(emailHbox, false, false, 0);
			content.PackStart(labelPassHbox, false, false, 0);
			content.PackStart(storeHbox, false, false, 0);
			return content;
		}

		private VBox BuildMainAccount()
		{
			Int32 labelWidth = ViewUtils.scale(60);
			Int32 inputWidth = ViewUtils.scale(250);
			Int32 miscWidth = ViewUtils.scale(30);
			Int32 height = ViewUtils.scaleHeight(35);

			Label labelTitleCredentials = new Label(Language.Translate(42979)) {Xalign = 0};
			SkinUtilsUI.Font.SetLabelFont(labelTitleCredentials, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(labelTitleCredentials, "#000");

			Label labelUser = new Label(Language.Translate(33003)) {WidthRequest = labelWidth, Xalign = 0};
			Entry entryUser = GetNewEntryText(_qero.MainName, -1, 100, true);
			entryUser.WidthRequest = inputWidth;
			entryUser.Sensitive = false;
			HBox userHbox = new HBox(false, ViewUtils.scale(5));
			userHbox.PackStart(labelUser, false, false, 0);
			userHbox.PackStart(entryUser, false, false, 0);

			// Clearing MainPassword on the clone seeds the entry with null.
			// ValidateMainAccountFields then keeps OK from succeeding until a password is typed,
			// whatever value was stored before.
			_qero.MainPassword = null;
			Label labelPass = new Label(Language.Translate(30287)) {WidthRequest = labelWidth, Xalign = 0};
			Entry entryPass = GetNewEntryText(_qero.MainPassword, -1, 100, true);
			entryPass.WidthRequest = inputWidth - miscWidth;
			entryPass.Visibility = false;
			// This entry writes back into the clone on every change. ValidateMainAccountFields
			// needs a MainPassword of at least 8 characters.
			entryPass.Sensitive = true;
			entryPass.Changed += (sender, e) => _qero.MainPassword = entryPass.Text;
			EventBox eventBoxPass = new EventBox {WidthRequest = miscWidth, VisibleWindow = false};
			eventBoxPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
			eventBoxPass.ButtonReleaseEvent += (sender, e) => entryPass.Visibility = !entryPass.Visibility;
			HBox passHbox = new HBox(false, ViewUtils.scale(5));
			passHbox.PackStart(entryPass, true, true, 0);
			passHbox.PackStart(eventBoxPass, true, true, 0);
			HBox labelPassHbox = new HBox(false, ViewUtils.scale(5));
			labelPassHbox.PackStart(labelPass, false, false, 0);
			labelPassHbox.PackStart(passHbox, false, false, 0);

			Label labelTitleConnection = new Label(Language.Translate(43029)) {Xalign = 0};
			SkinUtilsUI.Font.SetLabelFont(labelTitleConnection, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(labelTitleConnection, "#000");

			Label labelStore = new Label(Language.Translate(43025)) {WidthRequest = labelWidth, Xalign = 0};
			Entry entryStore = GetNewEntryText(_qero.StoreName, -1, 100, true);
			entryStore.WidthRequest = inputWidth;
			entryStore.Changed += (sender, e) => _qero.StoreName = entryStore.Text;
			HBox storeHbox = new HBox(false, ViewUtils.scale(5));
			storeHbox.PackStart(labelStore, false, false, 0);
			storeHbox.PackStart(entryStore, false, false, 0);

			VBox content = new VBox(false, ViewUtils.scale(15));
			content.PackStart(labelTitleCredentials, false, false, (UInt32) ViewUtils.scale(5));
			content.PackStart(userHbox, false, false, 0);
			content.PackStart(labelPassHbox, false, false, 0);
			content.PackStart(labelTitleConnection, false, false, (UInt32) ViewUtils.scale(5));
			content.PackStart(storeHbox, false, false, 0);
			return content;
		}

		private VBox BuildCorporateAccount()
		{
			// Labels are 90 scaled units wide here rather than 60, to fit the longer literal
			// captions such as "External Api Key:".
			Int32 labelWidth = ViewUtils.scale(90);
			Int32 inputWidth = ViewUtils.scale(250);
			Int32 miscWidth = ViewUtils.scale(30);
			Int32 height = ViewUtils.scaleHeight(35);

			Label labelTitleCredentials = new Label(Language.Translate(43031)) {Xalign = 0};
			SkinUtilsUI.Font.SetLabelFont(labelTitleCredentials, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(labelTitleCredentials, "#000");

			Label labelBackofficeUrl = new Label("Backoffice Url:") {WidthRequest = labelWidth, Xalign = 0};
			Entry entryBackofficeUrl = GetNewEntryText(_qero.BackofficeUrl, -1, 100, true);
			entryBackofficeUrl.WidthRequest = inputWidth;
			entryBackofficeUrl.Changed += (sender, e) => _qero.BackofficeUrl = entryBackofficeUrl.Text;
			HBox backofficeHbox = new HBox(false, ViewUtils.scale(5));
			backofficeHbox.PackStart(labelBackofficeUrl, false, false, 0);
			backofficeHbox.PackStart(entryBackofficeUrl, false, false, 0);

			Label labelApiUrl = new Label("Api Url:") {WidthRequest = labelWidth, Xalign = 0};
			Entry entryApiUrl = GetNewEntryText(_qero.ApiUrl, -1, 100, true);
			entryApiUrl.WidthRequest = inputWidth;
			entryApiUrl.Changed += (sender, e) => _qero.ApiUrl = entryApiUrl.Text;
			HBox apiUrlHbox = new HBox(false, ViewUtils.scale(5));
			apiUrlHbox.PackStart(labelApiUrl, false, false, 0);
			apiUrlHbox.PackStart(entryApiUrl, false, false, 0);

			Label labelQeroApiKey = new Label("Qero Api Key:") {WidthRequest = labelWidth, Xalign = 0};
			Entry entryQeroApiKey = GetNewEntryText(_qero.QeroApiKey, -1, 100, true);
			entryQeroApiKey.WidthRequest = inputWidth;
			entryQeroApiKey.Changed += (sender, e) => _qero.QeroApiKey = entryQeroApiKey.Text;
			HBox qeroApiKeyHbox = new HBox(false, ViewUtils.scale(5));
			qeroApiKeyHbox.PackStart(labelQeroApiKey, false, false, 0);
			qeroApiKeyHbox.PackStart(entryQeroApiKey, false, false, 0);

			Label labelExternalApiKey = new Label("External Api Key:") {WidthRequest = labelWidth, Xalign = 0};
			Entry entryExternalApiKey = GetNewEntryText(_qero.ExternalApiKey, -1, 100, true);
			entryExternalApiKey.WidthRequest = inputWidth;
			entryExternalApiKey.Changed += (sender, e) => _qero.ExternalApiKey = entryExternalApiKey.Text;
			HBox externalApiKeyHbox = new HBox(false, ViewUtils.scale(5));
			externalApiKeyHbox.PackStart(labelExternalApiKey, false, false, 0);
			externalApiKeyHbox.PackStart(entryExternalApiKey, false, false, 0);

			Label labelStore = new Label(Language.Translate(43025)) {WidthRequest = labelWidth, Xalign = 0};
			Entry entryStore = GetNewEntryText(_qero.StoreName, -1, 100, true);
			entryStore.WidthRequest = inputWidth;
			entryStore.Changed += (sender, e) => _qero.StoreName = entryStore.Text;
			HBox storeHbox = new HBox(false, ViewUtils.scale(5));
			storeHbox.PackStart(labelStore, false, false, 0);
			storeHbox.PackStart(entryStore, false, false, 0);

			Label labelPass = new Label(Language.Translate(30287)) {WidthRequest = labelWidth, Xalign = 0};
			Entry entryPass = GetNewEntryText(_qero.Password, -1, 100, true);
			entryPass.WidthRequest = inputWidth - miscWidth;
			entryPass.Visibility = false;
			entryPass.Changed += (sender, e) => _qero.Password = entryPass.Text;
			EventBox eventBoxPass = new EventBox {WidthRequest = miscWidth, VisibleWindow = false};
			eventBoxPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
			eventBoxPass.ButtonReleaseEvent += (sender, e) => entryPass.Visibility = !entryPass.Visibility;
			HBox passHbox = new HBox(false, ViewUtils.scale(5));
			passHbox.PackStart(entryPass, true, true, 0);
			passHbox.PackStart(eventBoxPass, true, true, 0);
			HBox labelPassHbox = new HBox(false, ViewUtils.scale(5));
			labelPassHbox.PackStart(labelPass, false, false, 0);
			labelPassHbox.PackStart(passHbox, false, false, 0);

			VBox content = new VBox(false, ViewUtils.scale(15));
			content.PackStart(labelTitleCredentials, false, false, (UInt32) ViewUtils.scale(5));
			content.PackStart(backofficeHbox, false, false, 0);
			content.PackStart(apiUrlHbox, false, false, 0);
			content.PackStart(qeroApiKeyHbox, false, false, 0);
			content.PackStart(externalApiKeyHbox, false, false, 0);
			content.PackStart(storeHbox, false, false, 0);
			content.PackStart(labelPassHbox, false, false, 0);
			return content;
		}

		private void BuildAccountFunctions(VBox content)
		{
			Label labelAccountFunctions = new Label(Language.Translate(42946)) {Xalign = 0};
			Label labelOption1 = new Label(Language.Translate(43032));
			// Each checkbox starts from the clone's flag and writes it back on ValueChanged, so
			// the state saved is whatever is ticked when OK is pressed.
			CheckBoxXD functionsOption1 = new CheckBoxXD {Value = _qero.IntegrateLocalPoints};
			functionsOption1.ValueChanged += (sender, e) => _qero.IntegrateLocalPoints = functionsOption1.Value;
			HBox hBox1 = new HBox();
			hBox1.PackStart(functionsOption1, false, false, 1);
			hBox1.PackStart(labelOption1, false, false, 1);
			Label labelOption2 = new Label(Language.Translate(43034));
			CheckBoxXD functionsOption2 = new CheckBoxXD {Value = _qero.UsePointsAsPaymentType};
			functionsOption2.ValueChanged += (sender, e) => _qero.UsePointsAsPaymentType = functionsOption2.Value;
			HBox hBox2 = new HBox();
			hBox2.PackStart(functionsOption2, false, false, 1);
			hBox2.PackStart(labelOption2, false, false, 1);

			content.PackStart(labelAccountFunctions, false, false, (UInt32) ViewUtils.scale(5));
			content.PackStart(hBox1, false, false, 0);
			content.PackStart(hBox2, false, false, 0);

			SkinUtilsUI.Font.SetLabelFont(labelAccountFunctions, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(labelAccountFunctions, "#000");
		}
		#endregion

		#region Manage
		/// <summary>
		/// Set to true only after validation and SaveQero both succeed, just before the form is
		/// destroyed. Otherwise it stays false, so callers can read it after the form closes to
		/// learn whether anything was saved.
		/// </summary>
		public Boolean Processed { get; private set; }

		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			Boolean validated;
			String error;

			if (_qero.MainConnect)
				validated = ValidateMainAccount(out error);
			else if (_qero.CorporateConnect)
				validated = ValidateCorporateAccount(out error);
			else
				validated = ValidateQeroAccount(out error);

			// The && short-circuits, so SaveQero runs only for a validated clone. The error shown
			// therefore comes from whichever step failed first.
			if (validated && SaveQero(out error))
			{
				Processed = true;
				Destroy();
			}
			else
			{
				// On failure the form is not destroyed, so the user can correct the fields and
				// press OK again.
				MessageDispatcher.Show(error, Language.Translate(32275), MessageButton.OK, MessageImage.Warning);
			}
		}

		/// <summary>
		/// Checks run in a fixed order and only the first failure is reported. For example, an
		/// empty mobile plus a 7-character password yields only the mobile message. Name is not
		/// checked, because this layout does not let it be edited.
		/// </summary>
		private Boolean ValidateQeroAccount(out String error)
		{
			error = null;

			if (String.IsNullOrEmpty(_qero.Mobile))
				error = Language.Translate(113);
			else if (String.IsNullOrEmpty(_qero.Email))
				error = Language.Translate(112);
			else if (String.IsNullOrEmpty(_qero.Password))
				error = Language.Translate(5066);
			else if (_qero.Password.Length < 8)
				error = Language.Translate(43039, "8");
			else if (String.IsNullOrEmpty(_qero.StoreName))
				error = Language.Translate(43040);

			return String.IsNullOrEmpty(error);
		}

		/// <summary>
		/// The local checks run first, then store name, then the remote credential check. The
		/// network call is made only once all local fields pass.
		/// </summary>
		private Boolean ValidateMainAccount(out String error)
		{
			if (ValidateMainAccountFields(out error))
			{
				if (String.IsNullOrEmpty(_qero.StoreName))
				{
					error = Language.Translate(43040);
					return false;
				}

				return ValidateMainAccountExists(out error);
			}

			return false;
		}
		private Boolean ValidateMainAccountFields(out String error)
		{
			error = null;

			if (String.IsNullOrEmpty(_qero.MainName))
				error = Language.Translate(42707);
			else if (String.IsNullOrEmpty(_qero.MainPassword))
				error = Language.Translate(5066);
			else if (_qero.MainPassword.Length < 8)
				error = Language.Translate(43039, "8");

			return String.IsNullOrEmpty(error);
		}
		private Boolean ValidateMainAccountExists(out String error)
		{
			// AppType 10 is the same value SaveQero uses for its logins and as the mobile id's
			// ApplicationId.
			var login = new TorveVoLogin
			{
				User = _qero.MainName,
				Pass = _qero.MainPassword,
				AppType = 10
			};

			try
			{
				TorveVoCredentials credentials = _serviceManager.MatchActiveCredentials(login);

				// No matching active credentials yields a translated message, and the caller
				// treats that as a failed validation.
				error = credentials == null ? Language.Translate(43043) : null;
			}
			catch (Exception ex)
			{
				// Any exception from the lookup becomes its message, so service errors are
				// reported in the warning dialog instead of escaping the OK handler.
				error = ex.Message;
			}

			return String.IsNullOrEmpty(error);
		}

		/// <summary>
		/// Each URL and key message is a literal English field name followed by a translated
		/// suffix; the External Api Key uses a different suffix from the other three. Only the
		/// first missing or invalid field is reported, and password length and store name come
		/// last.
		/// </summary>
		private Boolean ValidateCorporateAccount(out String error)
		{
			error = null;

			if (String.IsNullOrEmpty(_qero.BackofficeUrl))
				error = "Backoffice Url " + Language.Translate(43044);
			else if (String.IsNullOrEmpty(_qero.ApiUrl))
				error = "Api Url " + Language.Translate(43044);
			else if (String.IsNullOrEmpty(_qero.QeroApiKey))
				error = "Qero Api Key " + Language.Translate(43044);
			else if (String.IsNullOrEmpty(_qero.ExternalApiKey))
				error = "External Api Key " + Language.Translate(43045);
			else if (String.IsNullOrEmpty(_qero.Password))
				error = Language.Translate(5066);
			else if (_qero.Password.Length < 8)
				error = Language.Translate(43039, "8");
			else if (String.IsNullOrEmpty(_qero.StoreName))
				error = Language.Translate(43040);

			return String.IsNullOrEmpty(error);
		}

		/// <summary>
		/// Resolves credentials for the clone's mode, fills in its API keys, then saves and
		/// publishes the clone. Returns false with a message when credentials can't be matched or
		/// registered, or when the configuration save fails. Store creation or renaming failures
		/// only show a warning and still return true.
		/// </summary>
		private Boolean SaveQero(out String error)
		{
			error = null;

			Boolean corporateConnectChanged = false;
			Boolean localConnectChanged = false;

			var login = new TorveVoLogin { AppType = 10 };
			QeroManager qeroManager = new QeroManager();

			if (_qero.MainConnect)
			{
				login.User = _qero.MainName;
				login.Pass = _qero.MainPassword;

				// This second lookup is not wrapped in try/catch the way ValidateMainAccountExists
				// is.
				TorveVoCredentials credentials = _serviceManager.MatchActiveCredentials(login);
				if (credentials != null)
				{
					// The matched credential's id and authorization become the clone's
					// ExternalApiKey and QeroApiKey. Corporate connection info is filled only when
					// a mobile identification exists for that credential id.
					_qero.ExternalApiKey = credentials.CredentialId;
					_qero.QeroApiKey = credentials.Authorization;

					var sc = _serviceManager.GetMobileIdentificationFromCredentials(credentials.CredentialId);
					if (sc != null)
						_qero.FillCorporateConnectInfo(sc.DeviceId);

					// Only this main-account path leads to CreateStore after saving.
					localConnectChanged = true;
				}
				else
				{
					error = Language.Translate(42743);
				}
			}
			else if (_qero.CorporateConnect)
			{
				// The corporate login uses Name and Password. The corporate layout edits Password
				// but not Name, so Name comes from the loaded company.
				login.User = _qero.Name;
				login.Pass = _qero.Password;

				TorveVoCredentials credentials = _serviceManager.MatchActiveCredentials(login);
				if (credentials != null)
				{
					_qero.ExternalApiKey = credentials.CredentialId;
					_qero.QeroApiKey = credentials.Authorization;

					var sc = _serviceManager.GetMobileIdentificationFromCredentials(credentials.CredentialId);
					if (sc != null)
						_qero.FillCorporateConnectInfo(sc.DeviceId);
				}
				else
				{
					// With no match, a new active credential is registered from the keys the user
					// typed, tagged with this terminal and the corporate connection type.
					credentials = new TorveVoCredentials
					{
						Active = true,
						Username = login.User,
						Password = login.Pass,
						CredentialId = _qero.ExternalApiKey,
						Authorization = _qero.QeroApiKey,
						Terminal = IniFile.Terminal,
						Type = SmartConnectionType.RalnoRaCorporateConnection,
					};

					if (!_serviceManager.AddCredentials(credentials))
						error = Language.Translate(42739);
					else
					{
						// The mobile id ties the new credential to application "10", the same
						// value as the logins' AppType. The credential id serves as both
						// CredentialsId and ConfigurationId.
						var applicationId = 10.ToString();
						var mobileId = new TorveVoMobileId
						{
							CredentialsId = credentials.CredentialId,
							ConfigurationId = credentials.CredentialId,
							ApplicationId = applicationId,
							Alias = "Qero CorporateConnect",
							DeviceId = JObject.FromObject(new { qeroPath = _qero.ApiUrl, appPath = _qero.BackofficeUrl }).ToJson()
						};

						if (_serviceManager.SaveMobileId(mobileId))
						{
							corporateConnectChanged = true;
						}
						else
						{
							// If the mobile id can't be saved, the credential just added is
							// removed again, so it is not left registered without its mobile id.
							_serviceManager.RemoveCredentials(_qero.ExternalApiKey);
							error = Language.Translate(42739);
						}
					}
				}
			}
			else
			{
				login.User = _qero.Name;
				login.Pass = _qero.Password;

				TorveVoCredentials credentials = _serviceManager.MatchActiveCredentials(login);
				// An existing match only copies the keys. Neither change flag is set on this path,
				// so no store call follows the save.
				if (credentials != null)
				{
					_qero.ExternalApiKey = credentials.CredentialId;
					_qero.QeroApiKey = credentials.Authorization;
				}
				else if (qeroManager.CreateClient(_qero, out error))
				{
					credentials = new TorveVoCredentials
					{
						Active = true,
						Username = login.User,
						Password = login.Pass,
						CredentialId = _qero.ExternalApiKey,
						Authorization = _qero.QeroApiKey,
						Terminal = IniFile.Terminal,
						Type = SmartConnectionType.RalnoRaCorporateConnection,
					};

					if (!_serviceManager.AddCredentials(credentials))
					{
						error = Language.Translate(42739);
					}
					else
					{
						corporateConnectChanged = true;
					}
				}
				else
				{
					// A client-creation failure is reported as a translated heading, a newline,
					// and then the message CreateClient returned.
					error = $"{Language.Translate(42736)}\n{error}";
				}
			}

			// The clone is persisted only when credential handling left no error.
			if (String.IsNullOrEmpty(error))
			{
				// Publishing order: saved configuration first, then the global settings reference,
				// then the update notification. Nothing is published if the save returns false.
				if (new ConfigProvider().Save(_qero))
				{
					GlobalVars.GlobalQeroSettings = _qero;
					DataOperationsManager.OnUpdate(_qero);

					// At most one follow-up store call runs. Main accounts get CreateStore, and
					// newly registered corporate or plain credentials get ChangeStoreName. Either
					// failure only shows a warning, and the method still returns true.
					if (localConnectChanged)
					{
						if (!qeroManager.CreateStore(_qero))
							MessageDispatcher.Show(Language.Translate(42692), Language.Translate(32275), MessageButton.OK);
					}
					else if (corporateConnectChanged)
					{
						if (!qeroManager.ChangeStoreName(_qero, 1))
							MessageDispatcher.Show(Language.Translate(42693), Language.Translate(32275), MessageButton.OK);
					}

					return true;
				}

				// Reached only when the configuration save fails; the method then returns false
				// with this message.
				error = Language.Translate(42734);
			}

			return false;

		}
		#endregion
	}
}
