namespace XRest {
	using System;
	using System.IO;
	using Gtk;
	using RalnoRa.Utils;
	using RalnoRa.Entities;
	using RalnoRa.License;
	using System.Security.Cryptography;
	using System.Text;

	public class ATWebServiceConfigurationUI : Gtk.Window
	{
		private EntryXD txUser;
		private EntryXD txPass;

		//SAFT Submission
		private EntryXD txUserSaftSubmission;
		private EntryXD txPassSaftSubmission;

		private CheckButton chkTWSActive;
		private CheckButton chkActiveSaftSubmission;

		//Series Communication
		private EntryXD txUserSeriesCommunication;
		private EntryXD txPassSeriesCommunication;
		private CheckButton chkActiveSeriesCommunication;

		private XDctrButtonWT btSave;
		private XDctrButtonWT btExit;
		private XDctrButtonWT btKeyboard;
		private static XConfigBE _xconfig;

		//SAFT Submission
		private SAFTSubmissionConfig _saftSubmission;
		//Series Communication
		private SeriesCommunicationConfig _seriesCommunication;


		private static RalnoRa.Data.XConfigMemoryHelper _xconfigControl = new RalnoRa.Data.XConfigMemoryHelper();


		public ATWebServiceConfigurationUI(Gtk.Window parent, ref XConfigBE xconfig) : base(WindowType.Toplevel)
		{

			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.TransientFor = parent;
			this.Modal = true;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;

			_xconfig = xconfig;

			this.MyBuild();
			LoadConfig();
		}

		private void MyBuild()
		{

			int height = 700;
			int width = 400;

			Fixed fixed1 = new Fixed();
			fixed1.HeightRequest = ViewUtils.scaleHeight(height);
			fixed1.WidthRequest = ViewUtils.scale(width);
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixed1, ViewUtils.scale(width), ViewUtils.scaleHeight(height));
			this.Add(fixed1);

			global::Gtk.VBox vboxinfoForm = new global::Gtk.VBox();
			vboxinfoForm.BorderWidth = 10;
			vboxinfoForm.SetSizeRequest(ViewUtils.scale(width), ViewUtils.scaleHeight(height));
			fixed1.Put(vboxinfoForm, 0, 0);

			global::Gtk.VBox vboxDTTransporte = new global::Gtk.VBox();
			Gtk.HBox hboxGuiaTransporteTile = new global::Gtk.HBox();

			Gtk.Label lbDTTransporteTitle = new Gtk.Label("Envio Automático de D.Transporte");
			SkinUtilsUI.Font.SetLabelFont(lbDTTransporteTitle, true, SkinUtilsUI.Font.FontSize.H2);
			vboxDTTransporte.PackStart(lbDTTransporteTitle, false, true, 5);

			Gtk.Label lbUserNameAT = new Gtk.Label("Utilizador: ");
			lbUserNameAT.WidthRequest = ViewUtils.scale(150);
			lbUserNameAT.HeightRequest = ViewUtils.scaleHeight(30);
			lbUserNameAT.Xalign = 0.0f;
			SkinUtilsUI.Font.SetLabelFont(lbUserNameAT, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			this.txUser = new EntryXD();
			this.txUser.WidthRequest = ViewUtils.scale(150);
			this.txUser.HeightRequest = ViewUtils.scaleHeight(30);
			this.txUser.Text = _xconfig.UsernameAT;

			hboxGuiaTransporteTile.PackStart(lbUserNameAT, false, false, 5);
			hboxGuiaTransporteTile.PackStart(this.txUser, false, false, 5);
			vboxDTTransporte.PackStart(hboxGuiaTransporteTile, false, false, 5);

			hboxGuiaTransporteTile = new global::Gtk.HBox();
			Gtk.Label lbPasswordAT = new Gtk.Label("Password: ");
			lbPasswordAT.WidthRequest = ViewUtils.scale(150);
			lbPasswordAT.HeightRequest = ViewUtils.scaleHeight(30);
			lbPasswordAT.Xalign = 0.0f;
			SkinUtilsUI.Font.SetLabelFont(lbPasswordAT, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			this.txPass = new EntryXD();
			this.txPass.WidthRequest = ViewUtils.scale(150);
			this.txPass.HeightRequest = ViewUtils.scaleHeight(30);
			this.txPass.Text = Decrypt(_xconfig.PasswordAT, _xconfig.UsernameAT);
			this.txPass.Visibility = false;

			hboxGuiaTransporteTile.PackStart(lbPasswordAT, false, false, 5);
			hboxGuiaTransporteTile.PackStart(this.txPass, false, false, 5);
			vboxDTTransporte.PackStart(hboxGuiaTransporteTile, false, false, 5);

			Gtk.Label lbComPermisaoWDT = new Gtk.Label("Com permissão WDT");
			lbComPermisaoWDT.Xalign = 0.0f;
			SkinUtilsUI.Font.SetLabelFont(lbComPermisaoWDT, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			vboxDTTransporte.PackStart(lbComPermisaoWDT, false, false, 5);

			hboxGuiaTransporteTile = new global::Gtk.HBox();
			chkTWSActive = new CheckButton("Activar");
			chkTWSActive.WidthRequest = ViewUtils.scale(300);
			chkTWSActive.HeightRequest = ViewUtils.scaleHeight(30);
			chkTWSActive.Active = _xconfig.UseTransportationWS;
			SkinUtilsUI.Font.SetLabelFont((Label)chkTWSActive.Children[0], false, SkinUtilsUI.Font.FontSize.Paragraph1);
			hboxGuiaTransporteTile.PackStart(chkTWSActive, false, false, 5);
			vboxDTTransporte.PackStart(hboxGuiaTransporteTile, false, false, 5);
			vboxDTTransporte.PackStart(new HSeparator(), false, true, 5);

			if (SolroMex.XDProgramLine == XDProgLine.LC || SolroMex.IsActiveProtectionExpired)
			{
				vboxDTTransporte.Sensitive = false;
			}

			vboxinfoForm.PackStart(vboxDTTransporte, false, false, 5);

			//SAFT Submission

			global::Gtk.VBox vboxSaftSubmission = new global::Gtk.VBox();

			hboxGuiaTransporteTile = new global::Gtk.HBox();

			Gtk.Label lbSaftSubmissionTitle = new Gtk.Label("Submissão de SAFT Automático");
			SkinUtilsUI.Font.SetLabelFont(lbSaftSubmissionTitle, true, SkinUtilsUI.Font.FontSize.H2);
			vboxSaftSubmission.PackStart(lbSaftSubmissionTitle, false, true, 5);

			Gtk.Label lbUsernameSAFTSubmission = new Gtk.Label("Utilizador: ");
			lbUsernameSAFTSubmission.Xalign = 0.0f;
			lbUsernameSAFTSubmission.WidthRequest = ViewUtils.scale(150);
			lbUsernameSAFTSubmission.HeightRequest = ViewUtils.scaleHeight(30);
			SkinUtilsUI.Font.SetLabelFont(lbUsernameSAFTSubmission, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			this.txUserSaftSubmission = new EntryXD();
			this.txUserSaftSubmission.WidthRequest = ViewUtils.scale(150);
			this.txUserSaftSubmission.HeightRequest = ViewUtils.scaleHeight(30);

			hboxGuiaTransporteTile.PackStart(lbUsernameSAFTSubmission, false, false, 5);
			hboxGuiaTransporteTile.PackStart(this.txUserSaftSubmission, false, false, 5);
			vboxSaftSubmission.PackStart(hboxGuiaTransporteTile, false, false, 5);

			hboxGuiaTransporteTile = new global::Gtk.HBox();

			Gtk.Label lbPasswordSAFTSubmission = new Gtk.Label("Password: ");
			lbPasswordSAFTSubmission.Xalign = 0.0f;
			lbPasswordSAFTSubmission.WidthRequest = ViewUtils.scale(150);
			lbPasswordSAFTSubmission.HeightRequest = ViewUtils.scaleHeight(30);
			SkinUtilsUI.Font.SetLabelFont(lbPasswordSAFTSubmission, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			this.txPassSaftSubmission = new EntryXD();
			this.txPassSaftSubmission.Visibility = false;
			this.txPassSaftSubmission.WidthRequest = ViewUtils.scale(150);
			this.txPassSaftSubmission.HeightRequest = ViewUtils.scaleHeight(30);

			hboxGuiaTransporteTile.PackStart(lbPasswordSAFTSubmission, false, false, 5);
			hboxGuiaTransporteTile.PackStart(this.txPassSaftSubmission, false, false, 5);
			vboxSaftSubmission.PackStart(hboxGuiaTransporteTile, false, false, 5);

			hboxGuiaTransporteTile = new global::Gtk.HBox();

			chkActiveSaftSubmission = new CheckButton("Activar");
			chkActiveSaftSubmission.WidthRequest = ViewUtils.scale(300);
			chkActiveSaftSubmission.HeightRequest = ViewUtils.scaleHeight(30);
			SkinUtilsUI.Font.SetLabelFont((Label)chkActiveSaftSubmission.Children[0], false, SkinUtilsUI.Font.FontSize.Paragraph1);
			hboxGuiaTransporteTile.PackStart(chkActiveSaftSubmission, false, false, 5);
			vboxSaftSubmission.PackStart(hboxGuiaTransporteTile, false, false, 5);
			vboxSaftSubmission.PackStart(new HSeparator(), false, true, 5);

			if (SolroMex.IsActiveProtectionExpired)
			{
				vboxSaftSubmission.Sensitive = false;
			}

			vboxinfoForm.PackStart(vboxSaftSubmission, false, false, 5);

			//Series Communication
			global::Gtk.VBox vboxSeriesCommunication = new global::Gtk.VBox();

			hboxGuiaTransporteTile = new global::Gtk.HBox();

			Gtk.Label lbSeriesCommunicationTitle = new Gtk.Label("Comunicação de Séries");
			SkinUtilsUI.Font.SetLabelFont(lbSeriesCommunicationTitle, true, SkinUtilsUI.Font.FontSize.H2);
			vboxSeriesCommunication.PackStart(lbSeriesCommunicationTitle, false, true, 5);

			Gtk.Label lbUserNameSeriesCommunication = new Gtk.Label("Utilizador: ");
			lbUserNameSeriesCommunication.WidthRequest = ViewUtils.scale(150);
			lbUserNameSeriesCommunication.HeightRequest = ViewUtils.scaleHeight(30);
			lbUserNameSeriesCommunication.Xalign = 0.0f;
			SkinUtilsUI.Font.SetLabelFont(lbUserNameSeriesCommunication, false, SkinUtilsUI.Font.FontSize.Paragraph1);


			this.txUserSeriesCommunication = new EntryXD();
			this.txUserSeriesCommunication.WidthRequest = ViewUtils.scale(150);
			this.txUserSeriesCommunication.HeightRequest = ViewUtils.scaleHeight(30);

			hboxGuiaTransporteTile.PackStart(lbUserNameSeriesCommunication, false, false, 5);
			hboxGuiaTransporteTile.PackStart(this.txUserSeriesCommunication, false, false, 5);
			vboxSeriesCommunication.PackStart(hboxGuiaTransporteTile, false, false, 5);

			hboxGuiaTransporteTile = new global::Gtk.HBox();

			Gtk.Label lbPasswordSeriesCommunication = new Gtk.Label("Password: ");
			lbPasswordSeriesCommunication.WidthRequest = ViewUtils.scale(150);
			lbPasswordSeriesCommunication.HeightRequest = ViewUtils.scaleHeight(30);
			lbPasswordSeriesCommunication.Xalign = 0.0f;
			SkinUtilsUI.Font.SetLabelFont(lbPasswordSeriesCommunication, false, SkinUtilsUI.Font.FontSize.Paragraph1);

			this.txPassSeriesCommunication = new EntryXD();
			this.txPassSeriesCommunication.WidthRequest = ViewUtils.scale(150);
			this.txPassSeriesCommunication.HeightRequest = ViewUtils.scaleHeight(30);
			this.txPassSeriesCommunication.Visibility = false;

			hboxGuiaTransporteTile.PackStart(lbPasswordSeriesCommunication, false, false, 5);
			hboxGuiaTransporteTile.PackStart(this.txPassSeriesCommunication, false, false, 5);
			vboxSeriesCommunication.PackStart(hboxGuiaTransporteTile, false, false, 5);


			Gtk.Label lbWSSeriesActive = new Gtk.Label("Com permissão WSE");
			lbWSSeriesActive.Xalign = 0.0f;
			SkinUtilsUI.Font.SetLabelFont(lbWSSeriesActive, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			vboxSeriesCommunication.PackStart(lbWSSeriesActive, false, false, 5);

			hboxGuiaTransporteTile = new global::Gtk.HBox();
			chkActiveSeriesCommunication = new CheckButton("Activar");
			chkActiveSeriesCommunication.WidthRequest = ViewUtils.scale(300);
			chkActiveSeriesCommunication.HeightRequest = ViewUtils.scaleHeight(30);
			chkActiveSeriesCommunication.Active = _xconfig.UseTransportationWS;
			SkinUtilsUI.Font.SetLabelFont((Label)chkActiveSeriesCommunication.Children[0], false, SkinUtilsUI.Font.FontSize.Paragraph1);
			hboxGuiaTransporteTile.PackStart(chkActiveSeriesCommunication, false, false, 5);
			vboxSeriesCommunication.PackStart(hboxGuiaTransporteTile, false, false, 5);

			var btTest = new XDctrButtonWT();
			btTest.Text = "Testar";
			btTest.Clicked += btTestSerieComunicationServiceClicked;
			vboxSeriesCommunication.PackStart(btTest, false, false, 5);

			vboxinfoForm.PackStart(vboxSeriesCommunication, false, false, 5);

			var hboxBotoes = new global::Gtk.HBox();

			this.btSave = new XDctrButtonWT(ButtonType.Accept);
			this.btSave.WidthRequest = ViewUtils.scale(100);
			this.btSave.HeightRequest = ViewUtils.scaleHeight(40);
			this.btSave.Clicked += SaveClicked;
			hboxBotoes.PackEnd(this.btSave, false, false, 5);

			this.btExit = new XDctrButtonWT(ButtonType.Cancel);
			this.btExit.WidthRequest = ViewUtils.scale(100);
			this.btExit.HeightRequest = ViewUtils.scaleHeight(40);
			this.btExit.Clicked += ExitClicked;

			this.btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
			this.btKeyboard.Text = String.Empty;
			this.btKeyboard.Clicked += BtKeyboard_Clicked;
			hboxBotoes.PackStart(btKeyboard, false, false, 5);

			hboxBotoes.PackEnd(this.btExit, false, false, 5);

			vboxinfoForm.PackEnd(hboxBotoes, false, false, 5);

			this.ShowAll();
		}


		private void LoadConfig()
		{
			try
			{
				//SAFTSubmission
				_saftSubmission = new SAFTSubmissionConfig();

				var configProvider = new RalnoRa.Data.ConfigProvider();
				if (!configProvider.Get(_saftSubmission))
				{
					_saftSubmission = new SAFTSubmissionConfig();
				}

				this.txUserSaftSubmission.Text = _saftSubmission.Username;
				this.txPassSaftSubmission.Text = _saftSubmission.Password;

				this.chkActiveSaftSubmission.Active = _saftSubmission.Active;

				//SeriesCommunication
				_seriesCommunication = new SeriesCommunicationConfig();

				if (!configProvider.Get(_seriesCommunication))
				{
					_seriesCommunication = new SeriesCommunicationConfig();
				}

				this.txUserSeriesCommunication.Text = _seriesCommunication.Username;

				if (_seriesCommunication != null && !string.IsNullOrWhiteSpace(_seriesCommunication.Password))
				{
					this.txPassSeriesCommunication.Text = SimpleCrypt.Decrypt(_seriesCommunication.Password, _seriesCommunication.Username);
				}
				else
				{
					this.txPassSeriesCommunication.Text = "";
				}

				this.chkActiveSeriesCommunication.Active = _seriesCommunication.Active;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		private void SaveClicked(XDctrButtonWT button)
		{

			try
			{
				if (this.chkTWSActive.Active)
				{
					if (string.IsNullOrEmpty(txUser.Text)
						|| string.IsNullOrEmpty(txPass.Text))
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "Por favor preencha o seu nome de utilizador e password.");
						return;
					}
				}

				if (this.chkActiveSaftSubmission.Active)
				{
					if (string.IsNullOrEmpty(txUserSaftSubmission.Text)
					   || string.IsNullOrEmpty(txPassSaftSubmission.Text))
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "Por favor preencha o seu nome de utilizador e password.");
						return;
					}
				}

				if (this.chkActiveSeriesCommunication.Active)
				{
					if (string.IsNullOrEmpty(txUserSeriesCommunication.Text) ||
					string.IsNullOrEmpty(txPassSeriesCommunication.Text))
					{
						MessageDG.ShowExclamation(this, Constant.ApplicationName, "Por favor preencha o seu nome de utilizador e password.");
						return;
					}
				}


				var encriptedPass = Encrypt(txPass.Text, txUser.Text.Trim());

				_xconfig.UsernameAT = txUser.Text.Trim();
				_xconfig.PasswordAT = encriptedPass;
				_xconfig.UseTransportationWS = this.chkTWSActive.Active;

				_xconfigControl.Save(_xconfig, false);

				GlobalVars.GlobalXConfigBE = _xconfig;

				if (_saftSubmission == null)
				{
					_saftSubmission = new SAFTSubmissionConfig();
				}

				var configProvider = new RalnoRa.Data.ConfigProvider();
				_saftSubmission.Username = txUserSaftSubmission.Text.Trim();
				_saftSubmission.Password = txPassSaftSubmission.Text;
				_saftSubmission.Active = this.chkActiveSaftSubmission.Active;

				configProvider.Save(_saftSubmission);

				if (_seriesCommunication == null)
				{
					_seriesCommunication = new SeriesCommunicationConfig();
				}

				_seriesCommunication.Username = txUserSeriesCommunication.Text.Trim();
				_seriesCommunication.Password = SimpleCrypt.Encrypt(txPassSeriesCommunication.Text, _seriesCommunication.Username);
				_seriesCommunication.Active = this.chkActiveSeriesCommunication.Active;

				configProvider.Save(_seriesCommunication);

				MessageDG.ShowSuccess(this, Constant.ApplicationName, "Dados gravados com sucesso!");
				this.Destroy();
			}
			catch (Exception ex)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, "Ocorreu um erro a gravar os seus dados. Para mais informação consulte o errorlog.");
				Log.Write(ex);

			}
		}

		private void ExitClicked(XDctrButtonWT button)
		{
			this.Destroy();
		}


		private string Encrypt(string text, string salt)
		{
			try
			{
				using (var aesAlg = new AesManaged())
				{
					using (var key = new Rfc2898DeriveBytes
						 (System.Text.Encoding.UTF8.GetString(IVa, 0, IVa.Length), Encoding.UTF8.GetBytes("SALT_PLACEHOLDER" + salt + "SALT_PLACEHOLDER")))
					{
						aesAlg.Key = key.GetBytes(16);
					}
					aesAlg.IV = aesAlg.Key;

					ICryptoTransform encryptor = aesAlg.CreateEncryptor();

					using (MemoryStream memoryStream = new MemoryStream())
					{
						using (CryptoStream csEncrypt = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
						{
							byte[] toEncrypt = System.Text.Encoding.UTF8.GetBytes(text);
							csEncrypt.Write(toEncrypt, 0, toEncrypt.Length);
							csEncrypt.FlushFinalBlock();
						}

						return Convert.ToBase64String(memoryStream.ToArray());
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return String.Empty;
			}
		}

		public static string Decrypt(string text, string salt)
		{
			try
			{
				using (var aesAlg = new AesManaged())
				{
					using (var key = new Rfc2898DeriveBytes
						  (System.Text.Encoding.UTF8.GetString(IVa, 0, IVa.Length), Encoding.UTF8.GetBytes("SALT_PLACEHOLDER" + salt + "SALT_PLACEHOLDER")))
					{
						aesAlg.Key = key.GetBytes(16);
					}

					aesAlg.IV = aesAlg.Key;

					ICryptoTransform decryptor = aesAlg.CreateDecryptor();
					using (MemoryStream msDecrypt = new MemoryStream())
					{
						using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
						{
							byte[] msChipered = Convert.FromBase64String(text);
							csDecrypt.Write(msChipered, 0, msChipered.Length);
							csDecrypt.Flush();
						}

						var arrDecrypt = msDecrypt.ToArray();
						return System.Text.Encoding.UTF8.GetString(arrDecrypt, 0, arrDecrypt.Length);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return String.Empty;
			}
		}

		private void BtKeyboard_Clicked(XDctrButtonWT button)
		{
			if (this.Focus != null && this.Focus.GetType().Equals(typeof(Entry)))
			{
				Entry focusedEntry = (Entry)this.Focus;
				var newKeyboard = new KeyboardWT(this, ref focusedEntry, true, true);
			}
			else if (this.Focus != null && this.Focus.GetType().Equals(typeof(EntryXD)))
			{
				EntryXD focusedEntry = (EntryXD)this.Focus;
				var newKeyboard = new KeyboardWT(this, ref focusedEntry, true);
			}
		}

		private static readonly byte[] IVa = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d };

		private void btTestSerieComunicationServiceClicked(XDctrButtonWT button)
		{
			var cts = RalnoRa.Framework.MessageDispatcher.ShowWaitingDialog("A testar ligação...", true);

			try
			{
				var password2 = SimpleCrypt.Encrypt(this.txPassSeriesCommunication.Text, this.txUserSeriesCommunication.Text);
				var service = new RalnoRa.Entities.SeriesCommunicationWebService(this.txUserSeriesCommunication.Text, password2);
				var req1 = new RalnoRa.Entities.ConsultSeriesRequest();
				req1.DataRegistoDeField = DateTime.Now.AddDays(-1);
				req1.DataRegistoAteField = DateTime.Now;
				var resp1 = service.ConsultOperation(req1);

				if (resp1.InfoResultOper.CodResultOper == "2002")
				{
					cts.Cancel();
					RalnoRa.Framework.MessageDispatcher.ViewMessage("Informação", "Ligação efectuada com sucesso.");
				}
				else
				{
					cts.Cancel();
					RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, "Atenção", resp1.InfoResultOper.MsgResultOper);
				}
			}
			catch (Exception ex)
			{
				cts.Cancel();
				RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, "Atenção", ex.Message);
			}
		}
	}
}
