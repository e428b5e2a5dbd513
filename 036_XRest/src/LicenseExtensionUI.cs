/*
 * Shows a modal, undecorated dialog where a numeric license code is typed and confirmed.
 * Confirming verifies the code through CodeVerificationManager, saves it with SolroMex.Number,
 * informs the user, on Windows launches xdwin.exe again with any non-default ini and lic files,
 * and then shuts the application down. Focusing the entry records it and enables the keyboard
 * button, whose click opens an on-screen keyboard for the recorded widget. The exit button and the
 * window-close event both destroy the window without saving.
 */
using System;
using System.Diagnostics;
using Gdk;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class LicenseExtensionUI : Gtk.Window
	{
		/// <summary>
		/// Last widget that took focus through ActivateKeyboard; null until then, so the keyboard
		/// button does nothing before the entry is first focused.
		/// </summary>
		private object currentFocusedObject;
		private Fixed fxMain;
		private XDctrButtonWT buttonKeyboard;
		private XDctrButtonWT btConfirm;
		private XDctrButtonWT btExit;
		private Label lbMessage;
		private EntryXD txLicenseCode;

		public LicenseExtensionUI(Gtk.Window parent)
			: base(Gtk.WindowType.Toplevel)
		{
			   Decorated = false;
			   Modal = true;
			   TransientFor = parent;
			   TypeHint = WindowTypeHint.Dialog;
			   SetDefaultSize(ViewUtils.scale(500), ViewUtils.scaleHeight(250));
			   // AU_Delete destroys the window itself and marks the delete event handled.
			   DeleteEvent += new DeleteEventHandler(AU_Delete);
			   WindowPosition = WindowPosition.CenterAlways;
			fxMain = new Fixed();
			fxMain.WidthRequest = ViewUtils.scale(500);
			fxMain.HeightRequest = ViewUtils.scaleHeight(250);

			this.Add(fxMain);

			SkinUtilsUI.Background.SetFixedBackgroundColor(fxMain, ViewUtils.scale(500), ViewUtils.scaleHeight(250));

			lbMessage = new Label(Language.Translate(39410) + ":");
			lbMessage.WidthRequest = ViewUtils.scale(460);
			lbMessage.HeightRequest = ViewUtils.scaleHeight(90);
			lbMessage.Justify = Justification.Left;
			lbMessage.Xalign = 0;
			lbMessage.Wrap = true;
			lbMessage.ModifyFg(StateType.Normal, new Gdk.Color(0, 0, 0));
			lbMessage.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scaleHeight(10)));
			SkinUtilsUI.Font.SetLabelFontColor(lbMessage, "");
			fxMain.Put(lbMessage, ViewUtils.scale(20), ViewUtils.scaleHeight(20));

			txLicenseCode = new EntryXD();
			txLicenseCode.WidthRequest = ViewUtils.scale(460);
			txLicenseCode.HeightRequest = ViewUtils.scaleHeight(30);
			txLicenseCode.Xalign = 0;
			txLicenseCode.IsEditable = true;
			txLicenseCode.CanFocus = true;
			txLicenseCode.Format = EntryXD.FormatType.Integer;
			txLicenseCode.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
			fxMain.Put(txLicenseCode, ViewUtils.scale(20), ViewUtils.scaleHeight(120));

			buttonKeyboard = new XDctrButtonWT(ButtonType.XButtonKeyboard);
			buttonKeyboard.HeightRequest = ViewUtils.scaleHeight(45);
			buttonKeyboard.Clicked += OpenKeyboard;
			fxMain.Put(buttonKeyboard, ViewUtils.scale(20), ViewUtils.scaleHeight(185));

			this.btExit = new XDctrButtonWT(ButtonType.XButtonExit);
			this.btExit.WidthRequest = ViewUtils.scale(125);
			this.btExit.HeightRequest = ViewUtils.scaleHeight(45);
			this.btExit.CanFocus = true;
			this.btExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.ExitClick);
			fxMain.Put(btExit, ViewUtils.scale(210), ViewUtils.scaleHeight(185));

			this.btConfirm = new XDctrButtonWT();
			this.btConfirm.WidthRequest = ViewUtils.scale(125);
			this.btConfirm.HeightRequest = ViewUtils.scaleHeight(45);
			this.btConfirm.CanFocus = true;
			this.btConfirm.Text = Language.Translate(10368);
			this.btConfirm.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(ConfirmLicenseCode);
			fxMain.Put(btConfirm, ViewUtils.scale(355), ViewUtils.scaleHeight(185));

			this.ShowAll();
		}

		/// <summary>
		/// Closes without verifying or saving anything.
		/// </summary>
		private void ExitClick(XDctrButtonWT button)
		{
			Destroy();
		}

		private void ConfirmLicenseCode(XDctrButtonWT button)
		{
			// An empty entry makes Confirm do nothing, with no message.
			if (!string.IsNullOrEmpty(txLicenseCode.Text))
			{
				LicenseCodeProvider licenseCodeProvider = new LicenseCodeProvider();
				CodeVerificationManager cvm = new CodeVerificationManager();
				// The text is parsed as a 64-bit integer and checked with null licence data; it is
				// parsed again for the saved record.
				if (cvm.Verify(System.Convert.ToInt64(txLicenseCode.Text), (LicenceData)null))
				{
					LicenseCode licenseCode = new LicenseCode();
					licenseCode.Code = System.Convert.ToInt64(txLicenseCode.Text);
					// The saved code is tied to SolroMex.Number.
					licenseCode.LicenseNumber = SolroMex.Number;
					licenseCodeProvider.Save(licenseCode, true);
					MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(39407));

					// Only Windows launches a new instance; other platforms just shut down.
					if (Platform.IsWindows)
					{
						try
						{
							//restart application
							ProcessStartInfo processStartInfo = new ProcessStartInfo();
							processStartInfo.FileName = "xdwin.exe";
							// Arguments are added only for files that differ from "xd.ini" and
							// "xd.lic"; example: IniFile "shop.ini" gives " /IniFile=shop.ini",
							// while a default setup starts with no arguments.
							if (Constant.IniFile != "xd.ini")
								processStartInfo.Arguments += " /IniFile=" + Constant.IniFile;
							if (Constant.LicFile != "xd.lic")
								processStartInfo.Arguments += " /LicFile=" + Constant.LicFile;
							Process.Start(processStartInfo);
						}
						catch { }
					}

					// Runs after every successful verification, whether or not a new instance was
					// started.
					Shutdown.Now(false);
				}
				else
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(39408));
				}
			}
		}

		private void HandleEvExit(object sender)
		{
			this.Destroy();
			this.Dispose();
		}
		/// <summary>
		/// Setting RetVal to true marks the delete event handled after the explicit Destroy.
		/// </summary>
		private void AU_Delete (object sender, DeleteEventArgs args)
		{
			Destroy ();
			args.RetVal = true;
		}

		/// <summary>
		/// The button is disabled first and re-enabled only when the sender's exact runtime type is
		/// EntryXD, TextView or FormatedEntryWT and it holds focus, so subclasses never match; only
		/// txLicenseCode is wired to this handler here.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			buttonKeyboard.Sensitive = false;
			if (sender.GetType() == typeof(EntryXD))
			{
				if (((EntryXD)sender).IsFocus)
				{
					currentFocusedObject = sender;
					buttonKeyboard.Sensitive = true;
				}
			}
			else if (sender.GetType() == typeof(TextView))
			{
				if (((TextView)sender).IsFocus)
				{
					currentFocusedObject = sender;
					buttonKeyboard.Sensitive = true;
				}
			}
			else if (sender.GetType() == typeof(FormatedEntryWT))
			{
				if (((FormatedEntryWT)sender).IsFocus)
				{
					currentFocusedObject = sender;
					buttonKeyboard.Sensitive = true;
				}
			}
		}

		/// <summary>
		/// An EntryXD is passed by reference with true and the window is shown again afterwards; a
		/// TextView gets a keyboard created with false and true, which is then made modal.
		/// </summary>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(EntryXD))
				{
					EntryXD currentEntry = (EntryXD)currentFocusedObject;
					new KeyboardWT(this, ref currentEntry, true);

					ShowAll();
				}
				else if (currentFocusedObject.GetType() == typeof(TextView))
				{
					TextView currentEntry = (TextView)currentFocusedObject;
					KeyboardWT result = new KeyboardWT(this, ref currentEntry, false, true);
					result.Modal = true;
				}
			}
		}
	}
}
