/*
 * Runs a two-page setup wizard that connects the application to the Qero loyalty service in one of
 * three modes and saves the result. The constructor seeds a shared QeroCompany model from billing
 * data, builds both pages and starts the wizard, and every widget handler writes straight into
 * that model. The first page picks the mode and two option flags. The second page is rebuilt from
 * that choice each time Next is pressed. On Finish, a mode-specific validator checks the model,
 * and then SaveQero resolves or creates credentials through the service manager, stores the
 * configuration and publishes it globally.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Gdk;
using Gtk;
using Newtonsoft.Json.Linq;
using RalnoRa.Loyalty_Processor;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Action = System.Action;

namespace XRest
{
	/// <summary>
	/// Wizard window whose whole state lives in _qero: the page builders create widgets bound to
	/// its properties, and the Finish handler reads it back.
	/// </summary>
	public class SmartConnectQeroUI : CommonWizardUI
	{
		public SmartConnectQeroUI(Gtk.Window parent) : base(parent, 600, 600, "SmartConnectQeroUI", Language.Translate(43056))
		{
			// Billing data is looked up by SolroMex.Number, and a new record is assembled from the
			// client fields when none exists.
			var billingData = _serviceManager.GetBillingData(SolroMex.Number);
			if (billingData == null) {
				// The fallback record takes the client contact fields, and the address joins
				// street, postal code and city, so "Main St 1", "1000" and "Town" give "Main St 1,
				// 1000 Town".
				billingData = new BillingData {
					LicNumber = SolroMex.Number,
					Email = SolroMex.ClientEmail,
					PhoneNumber = SolroMex.ClientPhoneNumber,
					Address = SolroMex.ClientAddress + ", " + SolroMex.ClientPostalCode + " " + SolroMex.ClientCity
				};
			} else {
				// An existing record keeps its stored email and phone, but its address is rebuilt
				// from the current client fields in the same format.
				billingData.Address = SolroMex.ClientAddress + ", " + SolroMex.ClientPostalCode + " " + SolroMex.ClientCity;
			}
			// The model is seeded before any page is built because the page builders read their
			// initial entry text from _qero.
			_qero.Fill(billingData);

			// Pages are added in order, with index 0 for the mode choice and index 1 for the
			// account form. The second call also assigns RefreshPage2, which the Next handler
			// depends on.
			WizardBuildFirstPage();
			WizardBuildSecondPage();

			// Starts on the mode page, shows the window and enters the base wizard's Run, so the
			// constructor returns only when Run does.
			CurrentPage = 0;
			ShowAll();
			Run();
		}
		
		/// <summary>
		/// Single model shared by every handler: it is filled from billing data, edited by the
		/// widgets, and finally saved and published by SaveQero.
		/// </summary>
		private RalnoRa.Entities.QeroCompany _qero = new QeroCompany();
		/// <summary>
		/// Service layer used for the billing lookup, credential matching, adding and removing
		/// credentials, and mobile identification records.
		/// </summary>
		private TorveVoServiceManager _serviceManager = TorveVoServiceManager.CreateNew();
		/// <summary>
		/// Rebuilds the second page for the current mode. It is null until WizardBuildSecondPage
		/// runs and is invoked by FormButtonNext_Clicked.
		/// </summary>
		private Action RefreshPage2;
		/// <summary>
		/// True while a main-account check is running. It blocks a second check and stops the
		/// main-account entries from changing _qero in the meantime.
		/// </summary>
		bool _validating = false;

		/// <summary>
		/// Builds the first page: a radio group choosing the connection mode, and two check boxes
		/// for options, each writing straight into _qero.
		/// </summary>
		private void WizardBuildFirstPage()
		{
			var vBox = new VBox(false, 0);

			var labelChooseOption = new Gtk.Label(Language.Translate(43023)) { Xalign = 0.0f };

			var radioButtonOption0 = new RadioButton(Language.Translate(42940));
			// These radio handlers are the only code that sets the two mode flags. The first
			// option clears both, which later selects the Qero account form and
			// ValidateQeroAccount.
			radioButtonOption0.Clicked += delegate
			{
				_qero.MainConnect = _qero.CorporateConnect = false;
			};

			// Passing radioButtonOption0 puts the button in the same group, so only one mode is
			// selected at a time, and these handlers never set both flags.
			var radioButtonOption1 = new RadioButton(radioButtonOption0, Language.Translate(43047));
			radioButtonOption1.Clicked += delegate
			{
				_qero.MainConnect = true;
				_qero.CorporateConnect = false;
			};

			var radioButtonOption2 = new RadioButton(radioButtonOption0, Language.Translate(43061));
			radioButtonOption2.Clicked += delegate
			{
				_qero.MainConnect = false;
				_qero.CorporateConnect = true;
			};
			
			// A homogeneous box gives the three options equal heights, and the outer HBox padding
			// indents them under the heading.
			var vBoxRadioButtons = new VBox(true, 0);
			vBoxRadioButtons.PackStart(radioButtonOption0, false, false, 0);
			vBoxRadioButtons.PackStart(radioButtonOption1, false, false, 0);
			vBoxRadioButtons.PackStart(radioButtonOption2, false, false, 0);
			
			var hBoxRadioButtons = new HBox();
			hBoxRadioButtons.PackStart(vBoxRadioButtons, false, false, (uint) ViewUtils.scale(20));
			
			var vBoxCat = new VBox();
			vBoxCat.PackStart(new Dummie(), false, false, (uint) ViewUtils.scaleHeight(2));
			vBoxCat.PackStart(labelChooseOption, false, false, 0);
			vBoxCat.PackStart(hBoxRadioButtons, false, false, 0);

			var hBoxCat = new HBox();
			hBoxCat.PackStart(vBoxCat, false, false, (uint) ViewUtils.scale(20));
			var vBoxMain = new VBox();
			vBoxMain.PackStart(hBoxCat, false, false, 0);
			vBoxMain.PackStart(new HSeparator(), true, true, 0);

			SkinUtilsUI.Font.SetLabelFont(labelChooseOption, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(labelChooseOption, "#000");

			vBox.PackStart(vBoxMain, true, true, 0);
			
			var labelChooseOptions = new Gtk.Label(Language.Translate(42946)){ Xalign = 0.0f };

			var labelCheckInt = new Gtk.Label(Language.Translate(43032));
			var integrateOption1 = new CheckBoxXD();
			// Each check box copies its value into _qero on every change. Its initial state is not
			// read from _qero.
			integrateOption1.ValueChanged += delegate
			{
				_qero.IntegrateLocalPoints = integrateOption1.Value;
			};
			var hboxOption1 = new HBox();
			hboxOption1.PackStart(integrateOption1, false, false, 1);
			hboxOption1.PackStart(labelCheckInt, false, false, 1);

			var labelUserPaidWithPoints = new Gtk.Label(Language.Translate(43034));
			var usePointsAsPaymentTypeOption2 = new CheckBoxXD();
			usePointsAsPaymentTypeOption2.ValueChanged += delegate
			{
				_qero.UsePointsAsPaymentType = usePointsAsPaymentTypeOption2.Value;
			};
			var hboxOption2 = new HBox();
			hboxOption2.PackStart(usePointsAsPaymentTypeOption2, false, false, 1);
			hboxOption2.PackStart(labelUserPaidWithPoints, false, false, 1);
			
			var vboxOptions = new VBox(true, ViewUtils.scaleHeight(5));
			vboxOptions.PackStart(hboxOption1, false, false, 0);
			vboxOptions.PackStart(hboxOption2, false, false, 0);
			
			var hBoxOptions = new HBox();
			hBoxOptions.PackStart(vboxOptions, false, false, (uint) ViewUtils.scale(20));

			var vBoxOptions = new VBox();
			vBoxOptions.PackStart(new Dummie(), false, false, (uint) ViewUtils.scaleHeight(2));
			vBoxOptions.PackStart(labelChooseOptions, false, false, 0);
			vBoxOptions.PackStart(hBoxOptions, false, false, 0);

			var hBox = new HBox();
			hBox.PackStart(vBoxOptions, false, false, (uint) ViewUtils.scale(20));
			var vBoxMain2 = new VBox();
			vBoxMain2.PackStart(hBox, false, false, 0);
			
			SkinUtilsUI.Font.SetLabelFont(labelChooseOptions, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(labelChooseOptions, "#000");
			
			vBox.PackStart(vBoxMain2, true, true, 0);
			
			// The page is registered with the base wizard only after all its widgets are packed.
			AddPage(Language.Translate(43062), vBox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
		}

		/// <summary>
		/// Creates an empty container for the second page and defers its contents: RefreshPage2
		/// clears and refills it according to the mode flags at the moment Next is pressed.
		/// </summary>
		private void WizardBuildSecondPage()
		{
			VBox contentVBox = new VBox(false, 0);
			
			RefreshPage2 = new Action(() =>
			{
				// MainConnect is tested first, so it would win if both flags were set, and with
				// neither set the Qero account form is shown. FormButtonFinish_Clicked uses the
				// same order, keeping form and validator in step.
				if (_qero.MainConnect) {
					BuildMainAccount(contentVBox);
				} else if (_qero.CorporateConnect) {
					BuildCorporateAccount(contentVBox);	
				} else {
					BuildQeroAccount(contentVBox);
				}
			});

			AddPage(Language.Translate(43063), contentVBox, ResourceManagerUtil.GetPixbuf("32x32.config.png"));
		}

		/// <summary>
		/// Builds the Qero account form: a read-only name from _qero.Name plus editable mobile,
		/// email, password and store name, each with a Changed handler copying its text into _qero.
		/// </summary>
		private void BuildQeroAccount(VBox contentVBox)
		{
			int firstLabelWidth = ViewUtils.scale(60);
			int firstEntryWidth = ViewUtils.scale(250);
			int secondEntryWidth = ViewUtils.scale(30);
			int buttonHeight = ViewUtils.scaleHeight(35);
			
			// Removes whatever a previous visit built. ToList takes a snapshot first so the child
			// collection is not modified while it is walked.
			contentVBox.Children.ToList().ForEach(x => contentVBox.Remove(x));

			Gtk.Label infoLabel = new Gtk.Label(Language.Translate(43023)) { Xalign = 0.0f };
			SkinUtilsUI.Font.SetLabelFont(infoLabel, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(infoLabel, "#000");
			
			Gtk.Label totalStoreNameLabel = new Gtk.Label(Language.Translate(33003)) { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			// The account name is displayed but cannot be edited and has no Changed handler.
			// SaveQero still uses _qero.Name as the login user for this mode.
			var entryStoreName = GetNewEntryText(_qero.Name, -1, 100, true);
			entryStoreName.WidthRequest = firstEntryWidth;
			entryStoreName.Sensitive = false;
			var linebox_accountName = new HBox(false, ViewUtils.scale(5));
			linebox_accountName.PackStart(totalStoreNameLabel, false, false, 0);
			linebox_accountName.PackStart(entryStoreName, false, false, 0);

			Gtk.Label phoneLabel = new Gtk.Label(Language.Translate(38513)) { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryPhone = GetNewEntryText(_qero.Mobile, -1, 100, true);
			entryPhone.WidthRequest = firstEntryWidth;
			entryPhone.Changed += delegate { _qero.Mobile = entryPhone.Text; };
			var linebox_phone = new HBox(false, ViewUtils.scale(5));
			linebox_phone.PackStart(phoneLabel, false, false, 0);
			linebox_phone.PackStart(entryPhone, false, false, 0);

			Gtk.Label emailLabel = new Gtk.Label(Language.Translate(38281)) { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryEmail = GetNewEntryText(_qero.Email, -1, 100, true);
			entryEmail.WidthRequest = firstEntryWidth;
			entryEmail.Changed += delegate { _qero.Email = entryEmail.Text; };
			var linebox_email = new HBox(false, ViewUtils.scale(5));
			linebox_email.PackStart(emailLabel, false, false, 0);
			linebox_email.PackStart(entryEmail, false, false, 0);

			// The new password entry starts empty, so the stored password is cleared to match.
			// After Back and Next, the user must type it again before ValidateQeroAccount can
			// pass.
			_qero.Password = null;
			Gtk.Label passLabel = new Gtk.Label(Language.Translate(30287)) { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryPass = GetNewEntryText("", -1, 100, true);
			// The entry is narrowed by the icon width so the entry and icon together line up with
			// the full-width entries above.
			entryPass.WidthRequest = firstEntryWidth - secondEntryWidth;
			entryPass.Visibility = false;
			entryPass.Changed += delegate { _qero.Password = entryPass.Text; };
			var eventBoxPass = new EventBox { WidthRequest = secondEntryWidth };
			eventBoxPass.VisibleWindow = false;
			eventBoxPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
			// Clicking the image beside the entry toggles between masked and plain text. This
			// changes only the display, not _qero.Password.
			eventBoxPass.ButtonReleaseEvent += delegate { entryPass.Visibility = !entryPass.Visibility; };
			var linebox_pass_2 = new HBox(false, ViewUtils.scale(5));
			linebox_pass_2.PackStart(entryPass, true, true, 0);
			linebox_pass_2.PackStart(eventBoxPass, true, true, 0);
			var linebox_pass = new HBox(false, ViewUtils.scale(5));
			linebox_pass.PackStart(passLabel, false, false, 0);
			linebox_pass.PackStart(linebox_pass_2, false, false, 0);

			Gtk.Label storeNameLabel = new Gtk.Label(Language.Translate(43025)+":") { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryStore = GetNewEntryText(_qero.StoreName, -1, 100,true);
			entryStore.WidthRequest = firstEntryWidth;
			entryStore.Changed += delegate {_qero.StoreName = entryStore.Text;};
			var linebox_store = new HBox(false, ViewUtils.scale(5));
			linebox_store.PackStart(storeNameLabel, false, false, 0);
			linebox_store.PackStart(entryStore, false, false, 0);

			// Rows are stacked with scaled spacing, and the expanding widgets packed on both sides
			// of the HBox take the free width, centring the column.
			var vbox_infos = new VBox(false, ViewUtils.scale(15));
			vbox_infos.PackStart(infoLabel, false, false, (uint) ViewUtils.scale(5));
			vbox_infos.PackStart(linebox_accountName, false, false, 0);
			vbox_infos.PackStart(linebox_phone, false, false, 0);
			vbox_infos.PackStart(linebox_email, false, false, 0);
			vbox_infos.PackStart(linebox_pass, false, false, 0);
			vbox_infos.PackStart(linebox_store, false, false, 0);

			var hbox = new HBox();
			hbox.PackStart(new Dummie(), true, true, (uint) ViewUtils.scale(10));
			hbox.PackStart(vbox_infos, false, false, 0);
			hbox.PackStart(new Dummie(), true, true, (uint) ViewUtils.scale(10));

			contentVBox.PackStart(hbox, true, true, 0);
			// ShowAll is needed because these widgets are created after the window was first
			// shown.
			contentVBox.ShowAll();
		}
		
		/// <summary>
		/// Builds the main-account form: name and password with a Validate button that checks the
		/// credentials in the background, followed by the store name.
		/// </summary>
		private void BuildMainAccount(VBox contentVBox)
		{
			int firstLabelWidth = ViewUtils.scale(60);
			int firstEntryWidth = ViewUtils.scale(250);
			int secondEntryWidth = ViewUtils.scale(30);
			int buttonHeight = ViewUtils.scaleHeight(35);
			
			contentVBox.Children.ToList().ForEach(x => contentVBox.Remove(x));

			Gtk.Label infoLabel = new Gtk.Label(Language.Translate(42979)) { Xalign = 0.0f };
			SkinUtilsUI.Font.SetLabelFont(infoLabel, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(infoLabel, "#000");
			
			Gtk.Label totalStoreNameLabel = new Gtk.Label(Language.Translate(33003)) { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryMainAccount = GetNewEntryText(_qero.MainName, -1, 100, true);
			entryMainAccount.WidthRequest = firstEntryWidth;
			var linebox_accountName = new HBox(false, ViewUtils.scale(5));
			linebox_accountName.PackStart(totalStoreNameLabel, false, false, 0);
			linebox_accountName.PackStart(entryMainAccount, false, false, 0);

			// Cleared for the same reason as in the Qero form: the new password entry starts
			// empty.
			_qero.MainPassword = null;
			Gtk.Label passLabel = new Gtk.Label(Language.Translate(30287)) { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryPass = GetNewEntryText("", -1, 100, true);
			entryPass.WidthRequest = firstEntryWidth - secondEntryWidth;
			entryPass.Visibility = false;
			var eventBoxPass = new EventBox { WidthRequest = secondEntryWidth };
			eventBoxPass.VisibleWindow = false;
			eventBoxPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
			eventBoxPass.ButtonReleaseEvent += delegate { entryPass.Visibility = !entryPass.Visibility; };
			var linebox_pass_2 = new HBox(false, ViewUtils.scale(5));
			linebox_pass_2.PackStart(entryPass, true, true, 0);
			linebox_pass_2.PackStart(eventBoxPass, true, true, 0);
			var linebox_pass = new HBox(false, ViewUtils.scale(5));
			linebox_pass.PackStart(passLabel, false, false, 0);
			linebox_pass.PackStart(linebox_pass_2, false, false, 0);

			Gtk.Label validationLabel = new Gtk.Label(Language.Translate(33461)+":") { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var buttonValidation = GetNewButton(Language.Translate(4116), -1, ButtonType.Green);
			buttonValidation.WidthRequest = firstEntryWidth - secondEntryWidth;
			buttonValidation.HeightRequest = buttonHeight;
			var lineValidation = new HBox(false, ViewUtils.scale(5));
			lineValidation.PackStart(validationLabel, false, false, 0);
			lineValidation.PackStart(buttonValidation, false, false, 0);

			// The three status images share one slot at the end of lineValidation, and the
			// handlers below swap them so that at most one is packed at a time.
			Gtk.Image imgAccountValidationSpinner = new Gtk.Image(new PixbufAnimation(Constant.PathImageControls + "spinner.gif"));
			imgAccountValidationSpinner.WidthRequest = secondEntryWidth;
			imgAccountValidationSpinner.HeightRequest = buttonHeight;
			Gtk.Image imgAccountValidationOk = new Gtk.Image(new Pixbuf(Constant.PathImageControls + "button_ok.png", secondEntryWidth, buttonHeight));
			imgAccountValidationOk.WidthRequest = secondEntryWidth;
			imgAccountValidationOk.HeightRequest = buttonHeight;
			Gtk.Image imgAccountValidationNotOk = new Gtk.Image(new Pixbuf(Constant.PathImageControls + "cross.png", secondEntryWidth, buttonHeight));
			imgAccountValidationNotOk.WidthRequest = secondEntryWidth;
			imgAccountValidationNotOk.HeightRequest = buttonHeight;
			// Red label showing the message from the last failed check. It is emptied whenever the
			// fields change or a new check starts.
			var validationError = new Gtk.Label() { Xalign = 0.0f };
			SkinUtilsUI.Font.SetLabelFontColor(validationError, "#F00");
			
			// Editing the name or password drops the previous result because it no longer matches
			// the fields. While a check runs, the edit is not copied into _qero, so the model
			// keeps the values being checked.
			entryMainAccount.Changed += delegate
			{
				if (!_validating) {
					validationError.Text = "";
					lineValidation.Remove(imgAccountValidationOk);
					lineValidation.Remove(imgAccountValidationNotOk);
					_qero.MainName = entryMainAccount.Text;
				}
			};
			entryPass.Changed += delegate
			{
				if (!_validating) {
					validationError.Text = "";
					lineValidation.Remove(imgAccountValidationOk);
					lineValidation.Remove(imgAccountValidationNotOk);
					_qero.MainPassword = entryPass.Text;
				}
			};
			// Validation runs in two stages. The local field checks run immediately, and only if
			// they pass does the remote credential lookup move to a BackgroundWorker so the window
			// stays responsive.
			buttonValidation.ButtonReleaseEvent += delegate
			{
				// Clicks are ignored while a check is already in progress.
				if (_validating) {
					return;
				}
				
				_validating = true;
				validationError.Text = "";
				lineValidation.Remove(imgAccountValidationOk);
				lineValidation.Remove(imgAccountValidationNotOk);
				lineValidation.PackStart(imgAccountValidationSpinner, false, false, 0);
				imgAccountValidationSpinner.ShowAll();

				// error is a captured local: the worker's DoWork writes it and RunWorkerCompleted
				// reads it, which is how the remote result reaches the display.
				string error;
				if (ValidateMainAccountFields(out error)) {
					var bw = new BackgroundWorker();
					bw.DoWork += (a, b) =>
					{
						ValidateMainAccountExists(out error);
					};
					bw.RunWorkerCompleted += (a, b) =>
					{
						lineValidation.Remove(imgAccountValidationSpinner);
						// An empty error means the credentials matched. Otherwise the cross image
						// and the message are shown.
						if (string.IsNullOrEmpty(error)) {
							lineValidation.PackStart(imgAccountValidationOk, false, false, 0);
							imgAccountValidationOk.ShowAll();
						} else {
							lineValidation.PackStart(imgAccountValidationNotOk, false, false, 0);
							imgAccountValidationNotOk.ShowAll();
							validationError.Text = error;
						}
						// The flag is released only after the result is displayed, so later edits
						// reach _qero again.
						_validating = false;
					};
					bw.RunWorkerAsync();
				} else {
					lineValidation.Remove(imgAccountValidationSpinner);
					lineValidation.PackStart(imgAccountValidationNotOk, false, false, 0);
					imgAccountValidationNotOk.ShowAll();
					validationError.Text = error;
					_validating = false;
				}
			};

			// Section heading for the store name, styled like the page heading.
			Gtk.Label storeNameLabel = new Gtk.Label(Language.Translate(43029)) { Xalign = 0.0f, };
			SkinUtilsUI.Font.SetLabelFont(storeNameLabel, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(storeNameLabel, "#000");
			Gtk.Label entryStoreLabel = new Gtk.Label(Language.Translate(43025)+":") { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryStore = GetNewEntryText(_qero.StoreName, -1, 100, true);
			entryStore.WidthRequest = firstEntryWidth;
			entryStore.Changed += delegate { _qero.StoreName = entryStore.Text; };
			var linebox_store = new HBox(false, ViewUtils.scale(5));
			linebox_store.PackStart(entryStoreLabel, false, false, 0);
			linebox_store.PackStart(entryStore, false, false, 0);

			var vbox_infos = new VBox(false, ViewUtils.scale(15));
			vbox_infos.PackStart(infoLabel, false, false, (uint) ViewUtils.scale(5));
			vbox_infos.PackStart(linebox_accountName, false, false, 0);
			vbox_infos.PackStart(linebox_pass, false, false, 0);
			vbox_infos.PackStart(lineValidation, false, false, 0);
			vbox_infos.PackStart(validationError, false, false, 0);
			vbox_infos.PackStart(storeNameLabel, false, false, (uint) ViewUtils.scale(5));
			vbox_infos.PackStart(linebox_store, false, false, 0);

			var hbox = new HBox();
			hbox.PackStart(new Dummie(), true, true, (uint) ViewUtils.scale(10));
			hbox.PackStart(vbox_infos, false, false, 0);
			hbox.PackStart(new Dummie(), true, true, (uint) ViewUtils.scale(10));

			contentVBox.PackStart(hbox, true, true, 0);
			contentVBox.ShowAll();
		}

		/// <summary>
		/// Builds the corporate form: backoffice URL, API URL, both API keys, store name and
		/// password, each entry writing straight into _qero. The labels are literal English text,
		/// and the label column is wider than in the other forms to fit them.
		/// </summary>
		private void BuildCorporateAccount(VBox contentVBox)
		{
			int firstLabelWidth = ViewUtils.scale(90);
			int firstEntryWidth = ViewUtils.scale(250);
			int secondEntryWidth = ViewUtils.scale(30);
			int buttonHeight = ViewUtils.scaleHeight(35);
			
			contentVBox.Children.ToList().ForEach(x => contentVBox.Remove(x));

			Gtk.Label infoLabel = new Gtk.Label(Language.Translate(43031)) { Xalign = 0.0f };
			SkinUtilsUI.Font.SetLabelFont(infoLabel, true, SkinUtilsUI.Font.FontSize.H3);
			SkinUtilsUI.Font.SetLabelFontColor(infoLabel, "#000");
			
			Gtk.Label backofficeUrlLabel = new Gtk.Label("Backoffice Url:") { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryBackofficeUrl = GetNewEntryText(_qero.BackofficeUrl, -1, 100, true);
			entryBackofficeUrl.WidthRequest = firstEntryWidth;
			entryBackofficeUrl.Changed += delegate { _qero.BackofficeUrl = entryBackofficeUrl.Text; };
			var linebox_backofficeUrl = new HBox(false, ViewUtils.scale(5));
			linebox_backofficeUrl.PackStart(backofficeUrlLabel, false, false, 0);
			linebox_backofficeUrl.PackStart(entryBackofficeUrl, false, false, 0);

			Gtk.Label apiLabel = new Gtk.Label("Api Url:") { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryApi = GetNewEntryText(_qero.ApiUrl, -1, 100, true);
			entryApi.WidthRequest = firstEntryWidth;
			entryApi.Changed += delegate { _qero.ApiUrl = entryApi.Text; };
			var linebox_api = new HBox(false, ViewUtils.scale(5));
			linebox_api.PackStart(apiLabel, false, false, 0);
			linebox_api.PackStart(entryApi, false, false, 0);

			Gtk.Label qeroApiKeyLabel = new Gtk.Label("Qero Api Key:") { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryQeroApiKey = GetNewEntryText(_qero.QeroApiKey, -1, 100, true);
			entryQeroApiKey.WidthRequest = firstEntryWidth;
			entryQeroApiKey.Changed += delegate { _qero.QeroApiKey = entryQeroApiKey.Text; };
			var linebox_qeroApiKey = new HBox(false, ViewUtils.scale(5));
			linebox_qeroApiKey.PackStart(qeroApiKeyLabel, false, false, 0);
			linebox_qeroApiKey.PackStart(entryQeroApiKey, false, false, 0);

			Gtk.Label externalApiKeyLabel = new Gtk.Label("External Api Key:") { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryExternalApiKey = GetNewEntryText(_qero.ExternalApiKey, -1, 100, true);
			entryExternalApiKey.WidthRequest = firstEntryWidth;
			entryExternalApiKey.Changed += delegate { _qero.ExternalApiKey = entryExternalApiKey.Text; };
			var linebox_externalApiKey = new HBox(false, ViewUtils.scale(5));
			linebox_externalApiKey.PackStart(externalApiKeyLabel, false, false, 0);
			linebox_externalApiKey.PackStart(entryExternalApiKey, false, false, 0);
			
			Gtk.Label storeNameLabel = new Gtk.Label(Language.Translate(43025)+":") { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryStore = GetNewEntryText(_qero.StoreName, -1, 100,true);
			entryStore.WidthRequest = firstEntryWidth;
			entryStore.Changed += delegate {_qero.StoreName = entryStore.Text;};
			var linebox_store = new HBox(false, ViewUtils.scale(5));
			linebox_store.PackStart(storeNameLabel, false, false, 0);
			linebox_store.PackStart(entryStore, false, false, 0);

			// The password is cleared to match the empty entry. SaveQero pairs it with _qero.Name
			// as the login for this mode.
			_qero.Password = null;
			Gtk.Label passLabel = new Gtk.Label(Language.Translate(30287)) { WidthRequest = firstLabelWidth, Xalign = 0.0f, };
			var entryPass = GetNewEntryText("", -1, 100, true);
			entryPass.WidthRequest = firstEntryWidth - secondEntryWidth;
			entryPass.Visibility = false;
			entryPass.Changed += delegate { _qero.Password = entryPass.Text; };
			var eventBoxPass = new EventBox { WidthRequest = secondEntryWidth };
			eventBoxPass.VisibleWindow = false;
			eventBoxPass.Add(ResourceManagerUtil.GetImage("diverse.view_image.png"));
			eventBoxPass.ButtonReleaseEvent += delegate { entryPass.Visibility = !entryPass.Visibility; };
			var linebox_pass_2 = new HBox(false, ViewUtils.scale(5));
			linebox_pass_2.PackStart(entryPass, true, true, 0);
			linebox_pass_2.PackStart(eventBoxPass, true, true, 0);
			var linebox_pass = new HBox(false, ViewUtils.scale(5));
			linebox_pass.PackStart(passLabel, false, false, 0);
			linebox_pass.PackStart(linebox_pass_2, false, false, 0);
			
			var vbox_infos = new VBox(false, ViewUtils.scale(15));
			vbox_infos.PackStart(infoLabel, false, false, (uint) ViewUtils.scale(5));
			vbox_infos.PackStart(linebox_backofficeUrl, false, false, 0);
			vbox_infos.PackStart(linebox_api, false, false, 0);
			vbox_infos.PackStart(linebox_qeroApiKey, false, false, 0);
			vbox_infos.PackStart(linebox_externalApiKey, false, false, 0);
			vbox_infos.PackStart(linebox_store, false, false, 0);
			vbox_infos.PackStart(linebox_pass, false, false, 0);

			var hbox = new HBox();
			hbox.PackStart(new Dummie(), true, true, (uint) ViewUtils.scale(10));
			hbox.PackStart(vbox_infos, false, false, 0);
			hbox.PackStart(new Dummie(), true, true, (uint) ViewUtils.scale(10));

			contentVBox.PackStart(hbox, true, true, 0);
			contentVBox.ShowAll();
		}
		
		/// <summary>
		/// Set only when Finish validates and saves successfully, just before the window is
		/// destroyed. It stays false if the wizard is left any other way.
		/// </summary>
		public bool Processed { get; private set; } = false;

		/// <summary>
		/// Delegates to the base wizard. The second page is not rebuilt on Back, so its widgets
		/// stay as they were until the next Next.
		/// </summary>
		public override void FormButtonBack_Clicked(XDctrButtonWT button)
		{
			base.FormButtonBack_Clicked(button);
		}

		/// <summary>
		/// RefreshPage2 must run before the base handler moves on, so the second page already
		/// reflects the current mode when it appears. Each rebuild also clears the page's password
		/// fields.
		/// </summary>
		public override void FormButtonNext_Clicked(XDctrButtonWT button)
		{
			RefreshPage2();
			base.FormButtonNext_Clicked(button);
		}

		/// <summary>
		/// Picks the validator in the same flag order as RefreshPage2, then saves. Because of
		/// &amp;&amp;, SaveQero is not reached when validation fails, so error holds the message
		/// from whichever step failed.
		/// </summary>
		public override void FormButtonFinish_Clicked(XDctrButtonWT button)
		{
			bool valid;
			string error;

			if (_qero.MainConnect) {
				valid = ValidateMainAccount(out error);
			} else if (_qero.CorporateConnect) {
				valid = ValidateCorporateAccount(out error);	
			} else {
				valid = ValidateQeroAccount(out error);
			}

			// On success the window is destroyed with Processed true. On failure the wizard stays
			// open and the message is shown as a warning.
			if (valid && SaveQero(out error)) {
				Processed = true;
				this.Destroy();
			} else {
				MessageDispatcher.Show(error, Language.Translate(32275), MessageButton.Ok, MessageImage.Warning);
			}
		}

		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			base.FormButtonExit_Clicked(button);
		}
		
		/// <summary>
		/// Checks the Qero account fields in order and reports only the first problem. For example,
		/// an empty mobile with a 7-character password yields just the mobile message. Passwords
		/// need at least 8 characters, and "8" is passed as the message argument.
		/// </summary>
		private bool ValidateQeroAccount(out string error)
		{
			error = null;
			if (string.IsNullOrEmpty(_qero.Mobile)) {
				error = Language.Translate(42705);
			} else if (string.IsNullOrEmpty(_qero.Email)) {
				error = Language.Translate(42704);
			} else if (string.IsNullOrEmpty(_qero.Password)) {
				error = Language.Translate(42701);
			} else if (_qero.Password.Length < 8) {
				error = Language.Translate(43039, new []{"8"});
			} else if (string.IsNullOrEmpty(_qero.StoreName)) {
				error = Language.Translate(43040);
			}
			return string.IsNullOrEmpty(error);
		}
		
		/// <summary>
		/// Runs the local field checks, then the store-name check, then the remote credential
		/// lookup. The lookup runs only when the cheaper checks pass, and it runs synchronously on
		/// the calling thread.
		/// </summary>
		private bool ValidateMainAccount(out string error)
		{
			if (ValidateMainAccountFields(out error)) {
				if (string.IsNullOrEmpty(_qero.StoreName)) {
					error = Language.Translate(43040);
					return false;
				}

				return ValidateMainAccountExists(out error);
			}

			return false;
		}

		/// <summary>
		/// Local checks only, so the Validate button can run them before starting the background
		/// lookup: a name, a password, and a password of at least 8 characters, with the first
		/// failure winning.
		/// </summary>
		private bool ValidateMainAccountFields(out string error)
		{
			error = null;
			if (string.IsNullOrEmpty(_qero.MainName)) {
				error = Language.Translate(42707);
			} else if (string.IsNullOrEmpty(_qero.MainPassword)) {
				error = Language.Translate(42701);
			} else if (_qero.MainPassword.Length < 8) {
				error = Language.Translate(43039, new []{"8"});
			}

			return string.IsNullOrEmpty(error);
		}

		/// <summary>
		/// Asks the service manager for active Qero credentials matching the main name and
		/// password. A null result becomes a translated error and an exception becomes its message,
		/// so failures come back as text instead of being thrown. Called from the worker and from
		/// Finish.
		/// </summary>
		private bool ValidateMainAccountExists(out string error)
		{
			var login = new TorveVoLogin();
			login.User = _qero.MainName;
			login.Pass = _qero.MainPassword;
			login.AppType = (int) SmartConnectionType.Qero;

			try {
				var responseCredentialsMainAccount = _serviceManager.MatchActiveCredentials(login);
				error = responseCredentialsMainAccount == null ? Language.Translate(43043) : null;
			} catch (Exception ex) {
				error = ex.Message;
			}

			return string.IsNullOrEmpty(error);
		}
		
		/// <summary>
		/// Corporate checks run in order: both URLs, both keys, then password presence and a length
		/// of at least 8, then store name. URL and key messages start with the literal field name,
		/// e.g. "Api Url " followed by the translated text.
		/// </summary>
		private bool ValidateCorporateAccount(out string error)
		{
			error = null;
			if (string.IsNullOrEmpty(_qero.BackofficeUrl)) {
				error = "Backoffice Url " + Language.Translate(43044);
			} else if (string.IsNullOrEmpty(_qero.ApiUrl)) {
				error = "Api Url " + Language.Translate(43044);
			} else if (string.IsNullOrEmpty(_qero.QeroApiKey)) {
				error = "Qero Api Key " + Language.Translate(43045);
			} else if (string.IsNullOrEmpty(_qero.ExternalApiKey)) {
				error = "External Api Key " + Language.Translate(43045);
			} else if (string.IsNullOrEmpty(_qero.Password)) {
				error = Language.Translate(42701);
			} else if (_qero.Password.Length < 8) {
				error = Language.Translate(43039, new []{"8"});
			} else if (string.IsNullOrEmpty(_qero.StoreName)) {
				error = Language.Translate(43040);
			}
			return string.IsNullOrEmpty(error);
		} 

		/// <summary>
		/// Resolves Qero credentials for the chosen mode, persists _qero, and triggers at most one
		/// follow-up store request. It returns false with error set when credential handling or the
		/// configuration save fails.
		/// </summary>
		private bool SaveQero(out string error)
		{
			error = null;
			// At most one flag ends up true: sendQeroToApi for a matched main account, or
			// updateQeroStoreName for newly registered corporate or Qero credentials. Reusing
			// existing credentials in those two modes sets neither.
			bool sendQeroToApi = false;
			bool updateQeroStoreName = false; 
			var login = new TorveVoLogin();
			login.AppType = (int) SmartConnectionType.Qero;
			var qeroManager = new QeroManager();

			// Main mode requires existing active credentials for the main account, and their id
			// and authorization become this setup's external and Qero API keys.
			if (_qero.MainConnect) {
				login.User = _qero.MainName;
				login.Pass = _qero.MainPassword;
				var responseCredentialsMainAccount = _serviceManager.MatchActiveCredentials(login);
				
				if (responseCredentialsMainAccount != null) {
					_qero.ExternalApiKey = responseCredentialsMainAccount.CredentialId;
					_qero.QeroApiKey = responseCredentialsMainAccount.Authorization;
					// When a mobile identification exists for the credential, its DeviceId goes to
					// FillCorporateConnectInfo. A missing record is skipped rather than treated as
					// an error.
					var corporateConnectData = _serviceManager.GetMobileIdentificationFromCredentials(responseCredentialsMainAccount.CredentialId);
					if (corporateConnectData != null) {
						_qero.FillCorporateConnectInfo(corporateConnectData.DeviceId);
					}

					sendQeroToApi = true;
				} else  {
					error = Language.Translate(42743);
				}
			} else if (_qero.CorporateConnect) {
				login.User = _qero.Name;
				login.Pass = _qero.Password;
				var corporateCredentials = _serviceManager.MatchActiveCredentials(login);
				
				if (corporateCredentials != null) {
					_qero.ExternalApiKey = corporateCredentials.CredentialId;
					_qero.QeroApiKey = corporateCredentials.Authorization;
					var corporateConnectData = _serviceManager.GetMobileIdentificationFromCredentials(corporateCredentials.CredentialId);
					if (corporateConnectData != null) {
						_qero.FillCorporateConnectInfo(corporateConnectData.DeviceId);
					}
				} else {
					// New credentials are stored as active for this terminal, with the External
					// Api Key as CredentialId and the Qero Api Key as Authorization.
					var credentials = new TorveVoCredentials {
						Username = login.User,
						Password = login.Pass,
						CredentialId = _qero.ExternalApiKey,
						Authorization = _qero.QeroApiKey,
						Active = true,
						Terminal = IniFile.Terminal,
						Type = SmartConnectionType.Qero
					};

					if (!_serviceManager.AddCredentials(credentials)) {
						error = Language.Translate(42739);
					} else {
						// The mobile id is keyed by the same credential id and stores the two URLs
						// as a JSON object in DeviceId, with properties ApiUrl and BackofficeUrl.
						var torvevoMobileId = new TorveVoMobileId {
							CredentialsId = credentials.CredentialId,
							ConfigurationId = credentials.CredentialId,
							ApplicationId = ((int) SmartConnectionType.Qero).ToString(),
							Alias = "Qero CorporateConnect",
							DeviceId = JObject.FromObject(new { ApiUrl = _qero.ApiUrl, BackofficeUrl = _qero.BackofficeUrl }).ToJson()
						};
						
						// If the mobile id cannot be saved, the credentials just added are removed
						// again, so the failed setup leaves no credentials registered.
						if (_serviceManager.SaveMobileId(torvevoMobileId)) {
							updateQeroStoreName = true;
						} else {
							_serviceManager.RemoveCredentials(_qero.ExternalApiKey);
							error = Language.Translate(42739);
						}
					}
				}
			} else {
				// Qero account mode reuses active credentials for the name and password when they
				// exist. Otherwise it creates the client through QeroManager first and registers
				// credentials afterwards.
				login.User = _qero.Name;
				login.Pass = _qero.Password;
				var credentialsQeroAccount = _serviceManager.MatchActiveCredentials(login);

				if (credentialsQeroAccount != null) {
					_qero.ExternalApiKey = credentialsQeroAccount.CredentialId;
					_qero.QeroApiKey = credentialsQeroAccount.Authorization;
				} else {
					if (qeroManager.CreateClient(_qero, out error)) {
						// The credentials are built after CreateClient returns, so they carry
						// whatever keys _qero holds at that point.
						var credentials = new TorveVoCredentials {
							Username = login.User,
							Password = login.Pass,
							CredentialId = _qero.ExternalApiKey,
							Authorization = _qero.QeroApiKey,
							Active = true,
							Terminal = IniFile.Terminal,
							Type = SmartConnectionType.Qero
						};

						if (!_serviceManager.AddCredentials(credentials)) {
							error = Language.Translate(42739);
						} else {
							updateQeroStoreName = true;
						}
					} else {
						// The client-creation message is appended on its own line under a
						// translated heading.
						error = Language.Translate(42736) + "\n" + error;
					}
				}
			}
			
			// Nothing is persisted unless credential handling produced no error.
			if (string.IsNullOrEmpty(error)) {
				// After a successful save, the model becomes the global Qero settings and
				// DataOperationsManager is notified of the update.
				if (new ConfigProvider().Save(_qero)) {
					GlobalVars.GlobalQeroSettings = _qero;
					DataOperationsManager.OnUpdate(_qero);

					// Store requests run only after the configuration is saved. Their failure
					// shows a message but does not undo the save, and the method still returns
					// true.
					if (sendQeroToApi) {
						if (!qeroManager.CreateStore(_qero)) {
							MessageDispatcher.Show(Language.Translate(42692), Language.Translate(32275), MessageButton.Ok);
						}
					} else if (updateQeroStoreName) {
						if (!qeroManager.ChangeStoreName(_qero, 1)) {
							MessageDispatcher.Show(Language.Translate(42693), Language.Translate(32275), MessageButton.Ok);
						}
					}

					return true;
				}

				// Reached only when the configuration save itself fails.
				error = Language.Translate(42734);
			}

			return false;
		}
	}
}
