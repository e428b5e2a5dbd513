/*
 * Builds a modal, undecorated dialog for keeping a list of SMTP email configurations. It has an
 * edit form on the left, a sortable grid of stored configurations on the right, and a row of
 * buttons at the bottom. The constructor builds both halves. UIInitialize then loads every
 * configuration from the provider into the list the grid is bound to, Behavoir wires the handlers,
 * and ClearEmailServerConfig puts the form in new-record mode. _model and _isNew are the shared
 * state: activating a row loads that record and clears _isNew, while New, a successful save or a
 * delete reset them to a fresh entity. A test send builds a throwaway configuration from the form
 * and sends it on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gdk;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest;
using Button = Gtk.Button;
using EmailConfiguration = RalnoRa.Entities.EmailConfiguration;
using RadioButton = Gtk.RadioButton;
using Rectangle = Gdk.Rectangle;

namespace XRest
{
	public class EmailConfigurationUI : Gtk.Window
	{
		private EntryXD txtDescription;
		private EntryXD txtEmail;
		private EntryXD txtPassword;
		private EntryXD txtSenderName;
		private CheckButton useSSL;
		private EntryXD txtPort;
		private EntryXD txtServer;
		private EntryXD txtUser;
		private HSeparator subjectHSeparator;
		private RadioButton rbPredefinedMailCliente;
		private RadioButton rbViaXD;
		private VBox rightVBox;
		private VBox mainVBox;
		private HBox mainHbox;
		/// <summary>
		/// Bound to _emailConfigurationsList; after that list changes, ReConnectData must be called
		/// or the grid keeps showing the old rows.
		/// </summary>
		private DataGridList<EmailConfiguration> dataGrid;
		private XDctrButtonWT btnKeyboard;
		private XDctrButtonWT btnNew;
		private XDctrButtonWT btnSendTestEmail;
		private XDctrButtonWT btnDelete;
		private XDctrButtonWT btnExit;
		private XDctrButtonWT btnSave;
		/// <summary>
		/// Shown again by the Exit button and by the delete event, and used to centre the dialog
		/// when it is not null.
		/// </summary>
		private readonly Gtk.Window parent;
		private int windowHeight;
		private int windowWidth;
		private int leftSideWidth;
		private readonly EmailConfigurationProvider _provider = new EmailConfigurationProvider();
		/// <summary>
		/// Created in GetRightWidget, so the grid must be built before UIInitialize fills it.
		/// </summary>
		private List<EmailConfiguration> _emailConfigurationsList;
		/// <summary>
		/// The record being edited. After construction it is never null, because
		/// ClearEmailServerConfig assigns a new entity and OnRowActivated assigns only non-null
		/// rows.
		/// </summary>
		private EmailConfiguration _model;
		/// <summary>
		/// Passed to the provider's Save to choose insert or update, and decides whether the saved
		/// model is appended to the list.
		/// </summary>
		private bool _isNew = true;
		/// <summary>
		/// Order matters: GetLeftWidget and GetRightWidget create the controls, list and grid that
		/// UIInitialize, Behavoir and ClearEmailServerConfig use at the end.
		/// </summary>
		public EmailConfigurationUI (Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
		{
			// Base sizes are scaled by ViewUtils, so the left column asks for 310 of the 1024 base
			// width.
			windowHeight = ViewUtils.scaleHeight (400);
			windowWidth = ViewUtils.scale (1024);
			leftSideWidth = ViewUtils.scale (310);

			Name = Language.Translate (43613);
			Title = Language.Translate (12217);

			TransientFor = parent;
			TypeHint = WindowTypeHint.Dialog;
			WindowPosition = parent != null ? WindowPosition.CenterOnParent : WindowPosition.CenterAlways;
			Modal = true;
			Resizable = false;
			AllowGrow = false;
			// With no title bar, the Exit button and the delete event are the ways to close the
			// dialog.
			Decorated = false;
			WidthRequest = windowWidth;
			HeightRequest = windowHeight;

			this.parent = parent;

			// ---------- Dialog container ----------
			Fixed mainFixed = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (mainFixed, windowWidth, windowHeight);
			Add (mainFixed);

			mainVBox = new VBox (false, 6);
			mainVBox.SetSizeRequest (windowWidth, windowHeight);
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight (15);
			mainFixed.Put (mainVBox, 0, 0);


			// ---------- Window title ----------
			HBox headerHBox = new HBox (false, 6);
			mainVBox.PackStart (headerHBox, false, false, 0);

			Label lblCaption = new Gtk.Label ();
			lblCaption.LabelProp = "<i><b>" + Language.Translate (14455) + "</b></i>";
			lblCaption.UseMarkup = true;

			SkinUtilsUI.Font.SetLabelFont (lblCaption, true, SkinUtilsUI.Font.FontSize.H2);
			headerHBox.PackStart (lblCaption, false, false, 0);
			headerHBox.PackStart (new Gtk.HSeparator (), true, true, 0);


			// ---------- Window content ----------

			HBox contentHBox = new HBox (false, 6);
			mainVBox.PackStart (contentHBox, false, false, 0);

			mainHbox = new HBox (false, 6);
			mainVBox.PackStart (mainHbox, true, true, 0);

			// Both builders return a VBox, so these casts hold.
			VBox leftVBox = (VBox)GetLeftWidget ();
			leftVBox.WidthRequest = leftSideWidth;
			mainHbox.PackStart (leftVBox, true, true, 0);

			mainHbox.PackStart (new VSeparator (), false, false, 0);

			rightVBox = (VBox)GetRightWidget ();
			mainHbox.PackStart (rightVBox, true, true, 0);

			// ---------- Buttons ----------
			HBox buttonsHBox = new HBox (false, 6);
			// PackEnd places the button row at the bottom of the dialog below the content.
			mainVBox.PackEnd (buttonsHBox, false, false, 0);

			btnKeyboard = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Keyboard);
			buttonsHBox.PackStart (btnKeyboard, false, false, 0);

			btnNew = new XDctrButtonWT (ButtonType.New);
			buttonsHBox.PackStart (btnNew, false, false, 0);

			btnSave = new XDctrButtonWT (ButtonType.Save);
			// Widgets packed with PackEnd run right to left in packing order, so the row reads,
			// from the left, test send, Delete, Exit, Save.
			buttonsHBox.PackEnd (btnSave, false, false, 0);

			btnExit = new XDctrButtonWT (ButtonType.Exit);
			buttonsHBox.PackEnd (btnExit, false, false, 0);

			btnDelete = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Delete);
			buttonsHBox.PackEnd (btnDelete, false, false, 0);

			// Reuses the New button type with its own text; that text (12226) is restored after a
			// successful test.
			btnSendTestEmail = new XDctrButtonWT (RalnoRa.Utils.ButtonType.New);
			btnSendTestEmail.Text = Language.Translate (12226);
			buttonsHBox.PackEnd (btnSendTestEmail, false, false, 0);

			UIInitialize ();
			Behavoir ();
			ClearEmailServerConfig ();
		}

		/// <summary>
		/// Builds the titled grid column; it also creates the backing list that the grid wraps.
		/// </summary>
		private Gtk.Widget GetRightWidget()
		{
			VBox innerVBox = new VBox(false, 0);

			HBox labelHBox = new HBox(false, 6);
			innerVBox.PackStart(labelHBox, false, false, 0);

			Label labelGrid = new Label();
			labelGrid.LabelProp = "Lista de configuração de emails";
			labelGrid.UseMarkup = true;
			SkinUtilsUI.Font.SetLabelFont(labelGrid, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			labelHBox.PackStart(labelGrid, false, false, 0);
			subjectHSeparator = new HSeparator();
			labelHBox.PackStart(subjectHSeparator, true, true, 0);

			_emailConfigurationsList = new List<EmailConfiguration>();
			// Each header entry packs a caption, the entity property name Description and an
			// alignment into one comma-separated string.
			string[] emailConfigHearders = {
                                               Language.Translate(70) + ",Description,left"
			};

			dataGrid = new DataGridList<EmailConfiguration>(_emailConfigurationsList, emailConfigHearders);
			// Only row activation (double-click or Enter) loads a record into the form; selecting
			// a row does nothing.
			dataGrid.RowActivated += OnRowActivated;
			dataGrid.SetDataGridLines(TreeViewGridLines.Both);
			dataGrid.SetSortableAndReordenable(true,true);
			innerVBox.PackStart(dataGrid, true, true, 0);

			return innerVBox;
		}
		
		/// <summary>
		/// Builds the form column: a label of fixed scaled width (130 base) on each row keeps the
		/// entries lined up.
		/// </summary>
		private Gtk.Widget GetLeftWidget()
		{
			Int32 widthLabel = 130;
			VBox innerVBox = new VBox(false, 3);

			HBox label = new HBox(false, 6);
			innerVBox.PackStart(label, false, false, 0);
			label.PackStart(new HSeparator(), true, true, 0);
			Label configLabel = new Label(Language.Translate(12218));
			configLabel.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(configLabel, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			label.PackStart(configLabel, false, false, 0);

			HBox modoEnvioHBox = new HBox(false, 6);
			innerVBox.PackStart(modoEnvioHBox, false, false, 0);
			Label modoEnvioLabel = new Label(Language.Translate(322));
			modoEnvioLabel.WidthRequest = ViewUtils.scale(widthLabel);
			modoEnvioLabel.Xalign = 1;
			SkinUtilsUI.Font.SetLabelFont(modoEnvioLabel);
			SkinUtilsUI.Font.SetLabelFontColor(modoEnvioLabel);
			modoEnvioHBox.PackStart(modoEnvioLabel, false, false, 0);

			rbPredefinedMailCliente = new RadioButton("Via Outlook");
			rbPredefinedMailCliente.DrawIndicator = true;
			rbPredefinedMailCliente.UseUnderline = true;
			// Starting a fresh group here and giving rbViaXD the same group makes the two radio
			// buttons mutually exclusive.
			rbPredefinedMailCliente.Group = new GLib.SList(IntPtr.Zero);
			modoEnvioHBox.PackStart(rbPredefinedMailCliente);

            rbViaXD = new RadioButton(string.Format("Via " + (Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix)));
			rbViaXD.DrawIndicator = true;
			rbViaXD.UseUnderline = true;
			rbViaXD.Group = rbPredefinedMailCliente.Group;
			modoEnvioHBox.PackStart(rbViaXD);

			HBox descriptionHBox = new HBox(false, 6);
			innerVBox.PackStart(descriptionHBox, false, false, 0);
			Label descriptionLabel = new Label(Language.Translate(70) + ":");
			descriptionLabel.WidthRequest = ViewUtils.scale(widthLabel);
			descriptionLabel.Xalign = 1;
			SkinUtilsUI.Font.SetLabelFont(descriptionLabel);
			SkinUtilsUI.Font.SetLabelFontColor(descriptionLabel);
			descriptionHBox.PackStart(descriptionLabel, false, false, 0);
			txtDescription = new EntryXD();
			descriptionHBox.Add(txtDescription);

			HBox smtpServerHBox = new HBox(false, 6);
			innerVBox.PackStart(smtpServerHBox, false, false, 0);
			Label smtpServerLabel = new Label(Language.Translate(12219));
			smtpServerLabel.WidthRequest = ViewUtils.scale(widthLabel);
			smtpServerLabel.Xalign = 1;
			SkinUtilsUI.Font.SetLabelFont(smtpServerLabel);
			SkinUtilsUI.Font.SetLabelFontColor(smtpServerLabel);
			smtpServerHBox.PackStart(smtpServerLabel, false, false, 0);
			txtServer = new EntryXD();
			smtpServerHBox.Add(txtServer);

			HBox portHBox = new HBox(false, 6);
			innerVBox.PackStart(portHBox, false, false, 0);
			Label portLabel = new Label(Language.Translate(12220));
			portLabel.Xalign = 1;
			portLabel.WidthRequest = ViewUtils.scale(widthLabel);
			SkinUtilsUI.Font.SetLabelFont(portLabel);
			SkinUtilsUI.Font.SetLabelFontColor(portLabel);
			portHBox.PackStart(portLabel, false, false, 0);
			txtPort = new EntryXD();
			// Integer format pairs with GetInteger, which SaveConfig and the test send use to read
			// the port.
			txtPort.Format = EntryXD.FormatType.Integer;
			portHBox.PackStart(txtPort, true, true, 0);

			HBox userHBox = new HBox(false, 6);
			innerVBox.PackStart(userHBox, false, false, 0);
			Label userLabel = new Label(Language.Translate(12221));
			userLabel.Xalign = 1;
			userLabel.WidthRequest = ViewUtils.scale(widthLabel);
			SkinUtilsUI.Font.SetLabelFont(userLabel);
			SkinUtilsUI.Font.SetLabelFontColor(userLabel);
			userHBox.PackStart(userLabel, false, false, 0);
			txtUser = new EntryXD();
			userHBox.PackStart(txtUser, true, true, 0);

			HBox passwordHBox = new HBox(false, 6);
			innerVBox.PackStart(passwordHBox, false, false, 0);
			Label passwordLabel = new Label(Language.Translate(12222));
			passwordLabel.Xalign = 1;
			passwordLabel.WidthRequest = ViewUtils.scale(widthLabel);
			SkinUtilsUI.Font.SetLabelFont(passwordLabel);
			SkinUtilsUI.Font.SetLabelFontColor(passwordLabel);
			passwordHBox.PackStart(passwordLabel, false, false, 0);
			txtPassword = new EntryXD();
			// Masks the typed or loaded password with the bullet character.
			txtPassword.InvisibleChar = '●';
			txtPassword.Visibility = false;
			passwordHBox.PackStart(txtPassword, true, true, 0);

			HBox emailHbox = new HBox(false, 6);
			innerVBox.PackStart(emailHbox, false, true, 0);
			Label emailLabel = new Label(Language.Translate(12223));
			emailLabel.Xalign = 1;
			emailLabel.WidthRequest = ViewUtils.scale(widthLabel);
			SkinUtilsUI.Font.SetLabelFont(emailLabel);
			SkinUtilsUI.Font.SetLabelFontColor(emailLabel);
			emailHbox.PackStart(emailLabel, false, false, 0);
			txtEmail = new EntryXD();
			emailHbox.PackStart(txtEmail, true, true, 0);

			HBox senderEmailHBox = new HBox(false, 6);
			innerVBox.PackStart(senderEmailHBox, false, false, 0);
			Label senderEmailLabel = new Label(Language.Translate(2509));
			senderEmailLabel.Xalign = 1;
			senderEmailLabel.WidthRequest = ViewUtils.scale(widthLabel);
			SkinUtilsUI.Font.SetLabelFont(senderEmailLabel);
			SkinUtilsUI.Font.SetLabelFontColor(senderEmailLabel);
			senderEmailHBox.PackStart(senderEmailLabel, false, false, 0);
			txtSenderName = new EntryXD();
			senderEmailHBox.PackStart(txtSenderName, true, true, 0);

			HBox sslHBox = new HBox(false, 6);
			innerVBox.PackStart(sslHBox, false, false, 0);
			Label sslLabel = new Label();
			sslLabel.Xalign = 1;
			sslLabel.WidthRequest = ViewUtils.scale(widthLabel);
			sslLabel.LabelProp = (Language.Translate(33562));
			SkinUtilsUI.Font.SetLabelFont(sslLabel);
			SkinUtilsUI.Font.SetLabelFontColor(sslLabel);
			sslHBox.PackStart(sslLabel, false, false, 0);
			useSSL = new CheckButton();
			sslHBox.PackStart(useSSL, false, false, 0);

			// Applied after SetLabelFont, so these labels end up at a scaled size 11; the
			// send-mode and description labels keep the skin font.
			smtpServerLabel.ModifyFont(Pango.FontDescription.FromString(ViewUtils.scale(11).ToString()));
			portLabel.ModifyFont(Pango.FontDescription.FromString(ViewUtils.scale(11).ToString()));
			userLabel.ModifyFont(Pango.FontDescription.FromString(ViewUtils.scale(11).ToString()));
			passwordLabel.ModifyFont(Pango.FontDescription.FromString(ViewUtils.scale(11).ToString()));
			emailLabel.ModifyFont(Pango.FontDescription.FromString(ViewUtils.scale(11).ToString()));
			senderEmailLabel.ModifyFont(Pango.FontDescription.FromString(ViewUtils.scale(11).ToString()));
			sslLabel.ModifyFont(Pango.FontDescription.FromString(ViewUtils.scale(11).ToString()));

			return innerVBox;
		}

		/// <summary>
		/// Stores the grid's own object in _model, so a later save edits the list entry in place;
		/// this is why SaveConfig appends only when _isNew.
		/// </summary>
		private void OnRowActivated(object o, RowActivatedArgs args)
		{
			var emailConfiguration = dataGrid.GetSelectedDocument();
			if (emailConfiguration == null)
				return;

			_model = emailConfiguration;
			LoadCurrentEmailServerConfig();
		}

		/// <summary>
		/// Re-shows the owner window when the dialog gets a delete event.
		/// </summary>
		protected void HandleHandleDeleteEvent(object o, DeleteEventArgs args)
		{
			parent.ShowAll();
		}

		/// <summary>
		/// Builds a configuration that is never stored, encrypting the password with the user name
		/// as key just as SaveConfig does, so the engine sees the form exactly as it would be
		/// saved.
		/// </summary>
		protected void HandleBtnSendTestEmailhandleClicked(XDctrButtonWT sender)
		{
			var testeEmailConfig = new RalnoRa.Entities.EmailConfiguration
			{
				SmtpServer = txtServer.Text,
				SmtpPort = txtPort.GetInteger(),
				SenderEmail = txtEmail.Text,
				SmtpUser = txtUser.Text,
				SmtpPassword = SimpleCrypt.Encrypt(txtPassword.Text.Trim(), txtUser.Text),
				SenderName = txtSenderName.Text,
				UseSSL = useSSL.Active,
			};

			// Same radio-to-client-type mapping as SaveConfig and CanSave.
			if (rbViaXD.Active)
			{
				testeEmailConfig.ClientType = EmailClientType.XD;
			}
			else if (rbPredefinedMailCliente.Active)
			{
				testeEmailConfig.ClientType = EmailClientType.Outlook;
			}
			else
			{
				testeEmailConfig.ClientType = EmailClientType.NotConfigured;
			}
			string emailTestReciver = null;
			// Required field checked by ValidateTesteEmail inside the request dialog.
			var emailChange = new RequestItem<string>(Language.Translate(38281), emailTestReciver)
				{
					CaptionPosition = LabelPosition.Left,
					Validate = ValidateTesteEmail,
					IsRequired = true
				};

			// RequestData returns true on confirmation; the value is then checked again, and an
			// invalid or cancelled entry leaves emailTestReciver null so nothing is sent.
			if (MessageDispatcher.RequestData(
									Language.Translate(43614),
									ViewUtils.scale(500), ViewUtils.scaleHeight(180),
									new[] { emailChange }))
			{
				if (!emailChange.Value.IsEmail())
				{
					MessageDG.ShowError(this, Language.Translate(12229), Language.Translate(43616));
				}
				else
				{
					emailTestReciver = emailChange.Value;
				}
			}
			else
			{
				emailTestReciver = null;
			}
			if (!string.IsNullOrEmpty(emailTestReciver))
			{
				try
				{
					// Sends off the GTK thread so the dialog stays responsive; if the engine
					// rejects the configuration, success stays false.
					var threadSendMail = new Thread(() =>
					{
						bool success = false;
						var htmlMailingEngine = new HtmlMailingEngine();
						if (htmlMailingEngine.SetEmailConfiguration(testeEmailConfig))
						{
							var messageEntity = new MessageEntity();
                            messageEntity.Layout = new EngineLayout((Branding.CurrentBrand == null ? "XD" : Branding.CurrentBrand.ProductPrefix) + " Software - Email Teste", "Email de teste enviado pela aplicação " + Constant.ApplicationName, false);
							messageEntity.AddRecipient(emailTestReciver, RecipientType.To);
							success = htmlMailingEngine.Send(messageEntity);
						}
						else
						{
							success = false;
						}

						// Widget updates are marshalled back to the GTK main loop. The button is
						// re-enabled either way, and its text shows 12226 on success or 12231 on
						// failure.
						Gtk.Application.Invoke(delegate
						{
							if (success)
							{
								btnSendTestEmail.Sensitive = true;
								btnSendTestEmail.Text = Language.Translate(12226);
							}
							else
							{
								btnSendTestEmail.Sensitive = true;
								btnSendTestEmail.Text = Language.Translate(12231);
							}
						});
					});
					// Disabled before the thread starts so a second click cannot begin another
					// send while one is running.
					btnSendTestEmail.Sensitive = false;
					btnSendTestEmail.Text = Language.Translate(12232);
					threadSendMail.Start();
				}
				catch (Exception ex)
				{
					MessageDG.ShowInfo(this, Language.Translate(12229), Language.Translate(12233));
				}
			}
		}

		/// <summary>
		/// Shows an error message box when the text is not an email address; the boolean result
		/// goes back to the request dialog.
		/// </summary>
		private bool ValidateTesteEmail(object arg)
		{
			var success = arg.ToString().IsEmail();

			if (!success)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12229), Language.Translate(20155));
			}

			return success;
		}


		/// <summary>
		/// Nothing is written unless every CanSave check passes.
		/// </summary>
		protected void HandleBtnSavehandleClicked(XDctrButtonWT sender)
		{
			if (!CanSave()) return;
			SaveConfig();
		}

		/// <summary>
		/// Destroys this dialog and then shows the owner again.
		/// </summary>
		protected void HandleBtnFecharhandleClicked(XDctrButtonWT sender)
		{
			this.Destroy();
			this.parent.ShowAll();
		}


		private void OnBtnNewClicked(XDctrButtonWT button)
		{
			ClearEmailServerConfig();
		}

		/// <summary>
		/// The error is shown when _model is null or the provider reports failure. On success every
		/// list entry with the same Id is removed, the grid refreshed and the form reset.
		/// </summary>
		private void OnBtnDeleteClicked(XDctrButtonWT button)
		{
			if (_model != null && _provider.Delete(_model))
			{
				_emailConfigurationsList.RemoveAll(x => x.Id == _model.Id);
				dataGrid.ReConnectData();
				ClearEmailServerConfig();
			}
			else
			{
				MessageDispatcher.ViewMessage(
					ViewMessageImage.Error,
					Language.Translate(65),
					Language.Translate(14312));
			}
		}


		/// <summary>
		/// Wires all button handlers once; the Realized handler calls ShowAll so the child widgets
		/// appear with the window.
		/// </summary>
		private void Behavoir()
		{
			btnKeyboard.Clicked += BtnKeyboardHandleClicked;
			btnExit.Clicked += HandleBtnFecharhandleClicked;
			DeleteEvent += HandleHandleDeleteEvent;
			btnSave.Clicked += HandleBtnSavehandleClicked;
			btnSendTestEmail.Clicked += HandleBtnSendTestEmailhandleClicked;
			btnDelete.Clicked += OnBtnDeleteClicked;
			btnNew.Clicked += OnBtnNewClicked;
            Realized += (a, b) => { ShowAll(); };
		}

		/// <summary>
		/// Compares exact runtime types, so only a focused plain Entry or EntryXD opens the
		/// on-screen keyboard, each through its own KeyboardWT overload; any other focus is
		/// ignored.
		/// </summary>
		private void BtnKeyboardHandleClicked(XDctrButtonWT button)
		{
			if (this.Focus == null)
			{
				return;
			}
			Type type = Focus.GetType();
			if (typeof(Entry).Equals(type))
			{
				Entry entry = (Entry)this.Focus;
				new KeyboardWT(this, ref entry, true, true);
			}
			else if (typeof(EntryXD).Equals(type))
			{
				EntryXD entryXD = (EntryXD)this.Focus;
				new KeyboardWT(this, ref entryXD, true);
			}
		}

		/// <summary>
		/// Fills the grid's backing list from the provider and refreshes the grid; it must run
		/// once, or rows would be added twice.
		/// </summary>
		private void UIInitialize()
		{
			_emailConfigurationsList.AddRange(_provider.GetAll());
			dataGrid.ReConnectData();
			Title = Language.Translate(12217);
		}

		/// <summary>
		/// Resets the form to the XD send mode with empty fields, and switches to insert mode with
		/// a fresh entity.
		/// </summary>
		private void ClearEmailServerConfig()
		{
			rbViaXD.Active = true;
			txtDescription.Text = string.Empty;
			txtServer.Text = string.Empty;
			txtPort.Text = string.Empty;
			txtEmail.Text = string.Empty;
			txtUser.Text = string.Empty;
			txtPassword.Text = string.Empty;
			txtSenderName.Text = string.Empty;
			useSSL.Active = false;
			_model = new EmailConfiguration();
			_isNew = true;
		}
		/// <summary>
		/// Copies _model into the form and switches to update mode.
		/// </summary>
		private void LoadCurrentEmailServerConfig()
		{
			if (_model == null)
			{
				ClearEmailServerConfig();
				return;
			}
			_isNew = false;
			// Any client type other than RalnoRa, including Unset, loads as the client option.
			if (_model.ClientType == EmailClientType.XD)
			{
				rbViaXD.Active = true;
			}
			else
			{
				rbPredefinedMailCliente.Active = true;
			}

			txtDescription.Text = _model.Description;
			txtServer.Text = _model.SmtpServer;
			// A port of zero or below is shown as an empty field, e.g. 0 becomes "".
			txtPort.Text = (_model.SmtpPort <= 0) ? "" : _model.SmtpPort.ToString();
			txtEmail.Text = _model.SenderEmail;
			txtUser.Text = _model.SmtpUser;
			// Decrypts with the stored user name as key and pads the result to at least 12
			// characters, e.g. "abc" gains nine trailing spaces; save and test send trim the text
			// before encrypting, so the padding is not stored.
			if (!string.IsNullOrWhiteSpace(_model.SmtpPassword))
				txtPassword.Text = SimpleCrypt.Decrypt(_model.SmtpPassword, _model.SmtpUser).PadRight(12);
			else
				txtPassword.Text = "";
			txtSenderName.Text = _model.SenderName;
			useSSL.Active = _model.UseSSL;
		}

		/// <summary>
		/// Reads the send mode from the radios and checks fields in a fixed order, showing the
		/// first missing one through message 45786 with that field's caption and returning false.
		/// </summary>
		private bool CanSave()
		{
			EmailClientType currentEmailClientType = EmailClientType.NotConfigured;

			// definir o tipo de envio
			if (rbViaXD.Active)
			{
				currentEmailClientType = EmailClientType.XD;
			}
			else if (rbPredefinedMailCliente.Active)
			{
				currentEmailClientType = EmailClientType.Outlook;
			}

			string msg = "";

			// Reached only when neither radio is active; Clear and Load always activate one.
			if (currentEmailClientType == EmailClientType.NotConfigured)
			{
				msg = Language.Translate(45786, Language.Translate(45776));
				MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12217), msg);
				return false;
			}

			// A description is required for both send modes.
			if ((currentEmailClientType == EmailClientType.Outlook) || (currentEmailClientType == EmailClientType.XD))
			{
				if (string.IsNullOrWhiteSpace(txtDescription.Text))
				{
					msg = Language.Translate(45786, Language.Translate(70));
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12217), msg);
					return false;
				}
			}

			// Only the XD mode also needs user, password, server and a port that is not negative.
			if (currentEmailClientType == EmailClientType.XD)
			{
				if (string.IsNullOrWhiteSpace(txtUser.Text))
				{
					msg = Language.Translate(45786, Language.Translate(12221));
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12217), msg);
					return false;
				}
				if (string.IsNullOrWhiteSpace(txtPassword.Text))
				{
					msg = Language.Translate(45786, Language.Translate(12222));
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12217), msg);
					return false;
				}

				if (string.IsNullOrWhiteSpace(txtServer.Text))
				{
					msg = Language.Translate(45786, Language.Translate(12219));
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12217), msg);
					return false;
				}

				if (txtPort.GetInteger() < 0)
				{
					msg = Language.Translate(45786, Language.Translate(12220));
					MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(12217), msg);
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Copies the form into _model and persists it.
		/// </summary>
		private void SaveConfig()
		{
			if (_model == null) return;
			_model.Description = txtDescription.Text;
			_model.SmtpServer = txtServer.Text;
			_model.SmtpPort = txtPort.GetInteger();
			_model.SenderEmail = txtEmail.Text;
			// The user name must be assigned before the password is encrypted, because it is the
			// encryption key.
			_model.SmtpUser = txtUser.Text;
			// A blank or whitespace-only password is stored as an empty string, not encrypted.
			if (txtPassword.Text.Trim().Length > 0)
				_model.SmtpPassword = SimpleCrypt.Encrypt(txtPassword.Text.Trim(), _model.SmtpUser);
			else
				_model.SmtpPassword = string.Empty;
			_model.SenderName = txtSenderName.Text;
			_model.UseSSL = useSSL.Active;
			if (rbViaXD.Active)
			{
				_model.ClientType = EmailClientType.XD;
			}
			else if (rbPredefinedMailCliente.Active)
			{
				_model.ClientType = EmailClientType.Outlook;
			}
			else
			{
				_model.ClientType = EmailClientType.NotConfigured;
			}
			// On success, a new model is appended while an edited one is already in the list, the
			// grid is refreshed and the form reset. On an exception an info message is shown and
			// the form keeps its values.
			try
			{
				_provider.Save(_model, _isNew);
				if (_isNew)
					_emailConfigurationsList.Add(_model);
				dataGrid.ReConnectData();
				ClearEmailServerConfig();
			}
			catch (Exception ex)
			{
				MessageDG.ShowInfo(this, Language.Translate(12229), Language.Translate(12234));
			}
		}
	}
}
