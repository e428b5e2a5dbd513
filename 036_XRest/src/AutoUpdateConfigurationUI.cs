/*
 * A borderless modal window edits one setting, the update network value of the configuration
 * object passed in. The constructor keeps that object in a static field and prefills the entry
 * from it. Save writes the entry text back, persists it through XConfigMemoryHelper and closes the
 * window. Focusing the entry records it so the keyboard button can open an on-screen keyboard
 * suited to its type.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace XRest
{
	public class AutoUpdateConfigurationUI : Window
	{

		private XDctrButtonWT keyboardButton;
		private object currentFocusedObject;

		#region Controls

		Label lbNetwork;
		EntryXD txNetwork;

		XDctrButtonWT btSave;
		XDctrButtonWT btExit;

		#endregion

		/// <summary>
		/// Static, so the fields are shared by every instance; constructing a new window replaces
		/// _xconfig for all of them.
		/// </summary>
		static XConfigBE _xconfig;
		static XConfigMemoryHelper _xconfigControl = new XConfigMemoryHelper();

		public AutoUpdateConfigurationUI(Window parent, ref XConfigBE xconfig) : base(Gtk.WindowType.Toplevel)
		{
			Decorated = false;
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			TransientFor = parent;
			this.Modal = true;
			TypeHint = Gdk.WindowTypeHint.Dialog;

			// Set Configuration Object
			_xconfig = xconfig;

			Fixed f = new Fixed();
			f.HeightRequest = ViewUtils.scaleHeight(120);
			f.WidthRequest = ViewUtils.scale(350);
			f.SetFixedBackgroundColor(ViewUtils.scale(350), ViewUtils.scaleHeight(120));
			this.Add(f);

			lbNetwork = new Label(Language.Translate(20110));
			lbNetwork.WidthRequest = ViewUtils.scale(150);
			lbNetwork.HeightRequest = ViewUtils.scaleHeight(30);
			lbNetwork.Xalign = 0;
			lbNetwork.SetLabelFont();
			lbNetwork.SetLabelFontColor("");
			f.Put(lbNetwork, ViewUtils.scale(20), ViewUtils.scaleHeight(20));

			txNetwork = new EntryXD();
			txNetwork.WidthRequest = ViewUtils.scale(150);
			txNetwork.HeightRequest = ViewUtils.scaleHeight(30);
			// Prefilled from the configuration, so Save without edits writes back the same value.
			txNetwork.Text = _xconfig.UpdateNetwork;
			f.Put(txNetwork, ViewUtils.scale(180), ViewUtils.scaleHeight(20));

			btSave = new XDctrButtonWT(ButtonType.Save);
			btSave.WidthRequest = ViewUtils.scale(100);
			btSave.HeightRequest = ViewUtils.scaleHeight(40);
			btSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(SaveClicked);
			f.Put(btSave, ViewUtils.scale(230), ViewUtils.scaleHeight(60));

			btExit = new XDctrButtonWT(ButtonType.Close);
			btExit.WidthRequest = ViewUtils.scale(100);
			btExit.HeightRequest = ViewUtils.scaleHeight(40);
			btExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(ExitClicked);
			f.Put(btExit, ViewUtils.scale(120), ViewUtils.scaleHeight(60));

			keyboardButton = new XDctrButtonWT(ButtonType.KeyboardButton);
			keyboardButton.WidthRequest = ViewUtils.scale(40);
			keyboardButton.Name = "keyboardButton";
			keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);
			keyboardButton.Sensitive = true;
			f.Put(keyboardButton, ViewUtils.scale(20), ViewUtils.scaleHeight(60));
			
			// Only txNetwork is hooked to ActivateKeyboard, so it is the only widget that can
			// become currentFocusedObject here.
			txNetwork.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);


			ShowAll();
		}

		private void SaveClicked(XDctrButtonWT button)
		{
			try
			{
				//Update Network
				_xconfig.UpdateNetwork = txNetwork.Text;
				_xconfigControl.Save(_xconfig, false);

				// On success a message is shown and the window closes. If Save throws, the window
				// stays open, a warning is shown and the exception is logged.
				MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(10473));

				//Destroy the window
				Destroy();

			}
			catch (Exception ex)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43408));
				Log.Write(ex);
			}
		}

		/// <summary>
		/// will close the window
		/// </summary>
		private void ExitClicked(XDctrButtonWT button)
		{
			Destroy();
		}

		#region Keyboard Actions of UI
		/// <summary>
		/// Activates or Deactivate the KeyboardButton.
		/// </summary>
		/// <param name="sender"></param>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			// The button is disabled first and re-enabled only if the sender has focus and its
			// exact runtime type is one of the four tested. GetType equality ignores subclasses,
			// so txNetwork, an EntryXD, matches only the EntryXD test.
			keyboardButton.Sensitive = false;
			if (sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
			if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
		}
		/// <summary>
		/// Receives the objects created on keyboard click and gets the text to put on widget objects
		/// </summary>
		/// <param name="sender"></param>
		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			// Does nothing until a supported widget has been focused at least once.
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(Gtk.Entry))
				{
					Gtk.Entry currentEntry = currentFocusedObject as Gtk.Entry;

					// A plain Entry with this name gets the numeric keypad; the result is cast to
					// decimal and written back as text.
					if (currentEntry.Name.ToString().Equals("XDctrNumbersEntry"))
					{
						XDctrNumericKeyboardWT x = new XDctrNumericKeyboardWT(this, "", false, "");
						decimal d = (decimal)x.Run();
						currentEntry.Text = d.ToString();
					}
					else
					{
						Gtk.Entry entryWithKey = (currentFocusedObject as Gtk.Entry);
						// The entry is passed by ref so the keyboard can write into it directly.
						KeyboardWT k = new KeyboardWT(this, ref entryWithKey, false, true);
						this.ShowAll();
					}
				}
				else if (currentFocusedObject.GetType() == typeof(Gtk.TextView))
				{
					TextView tviewWithKey = (currentFocusedObject as Gtk.TextView);
					KeyboardWT k = new KeyboardWT(this, ref tviewWithKey, false, true);
					k.Modal = true;
				}
				else if (currentFocusedObject.GetType() == typeof(EntryXD))
				{
					EntryXD currentEntry = currentFocusedObject as EntryXD;
					// An EntryXD in Text format gets the full keyboard; any other format gets the
					// numeric keypad.
					if (currentEntry.Format == EntryXD.FormatType.Text)
					{
						Gtk.Entry entryWithKey = (currentFocusedObject as Gtk.Entry);
						KeyboardWT k = new KeyboardWT(this, ref entryWithKey, false, true);
						this.ShowAll();
					}
					else
					{
						XDctrNumericKeyboardWT x = new XDctrNumericKeyboardWT(this, Language.Translate(1042), false, "");
						decimal d = (decimal)x.Run();
						currentEntry.Text = d.ToString();
					}
				}
			}
		}
		#endregion
	}
}
