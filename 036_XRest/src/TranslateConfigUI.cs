/*
 * Modal, undecorated dialog for editing a terminal's translate configuration: an original phrase,
 * two further phrases and a required flag for each of the two. The constructor builds the widgets
 * in MyBuild and then fills them in LoadConfig from GlobalVars.GlobalTranslateConfigLangBE, which
 * the config provider is asked to load. That order matters because LoadConfig writes into the
 * entries and check buttons that MyBuild creates. Save replaces the global object with one built
 * from the widgets, writes it through the same provider and closes the dialog. Entries report
 * focus to ActivateKeyboard, which records the widget that OpenKeyboard later hands to an
 * on-screen keyboard.
 */
using System;
using Gtk;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using Gdk;
using RalnoRa.Entities;


namespace XRest
{
	public class TranslateConfigUI : Gtk.Dialog
	{

		/// <summary>
		/// Terminal id passed to the constructor; it goes into every config object this dialog
		/// saves.
		/// </summary>
		int _currentTerminalId;
        private Gtk.CheckButton _cbSecoundPhraseRequired;
        private Gtk.CheckButton _cbFirstPhraseRequired;

        /// <summary>
        /// Last widget reported by ActivateKeyboard. It is not cleared when focus leaves, so
        /// OpenKeyboard targets the most recently focused field.
        /// </summary>
        private object currentFocusedObject;
		private ConfigProvider _configProvider;

		private XDctrButtonWT keyboardButton;

        private EntryXD _entryOriginalPhrase;
        private EntryXD _entryFirstPhrase;
        private EntryXD _entrySecoundPhrase;


		/// <summary>
		/// Window flags are set before MyBuild, so the dialog is modal and transient for parent.
		/// MyBuild must run before LoadConfig, which writes into the widgets MyBuild creates.
		/// </summary>
		public TranslateConfigUI (Gtk.Window parent, int terminalId)
        {
			_currentTerminalId = terminalId;


			Decorated 		= false;
			WindowPosition 	= Gtk.WindowPosition.CenterAlways;
			Modal 			= true;
			TransientFor 	= parent;
			TypeHint 		= WindowTypeHint.Dialog;

			_configProvider = new ConfigProvider ();


			MyBuild ();
            LoadConfig ();
		}

        private void MyBuild()
        {
            // Any exception while building is written to the log and swallowed, and the
            // constructor still goes on to LoadConfig.
            try
            {
                Gtk.Label labelTitle = new Gtk.Label(Language.Translate(14314));
                SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);

				Gtk.Label label = new Gtk.Label(Language.Translate(14315));
				SkinUtilsUI.Font.SetLabelFont(label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				label.Xalign = 0;
				label.WidthRequest = 100;

				Gtk.Label labelInfo = new Gtk.Label(Language.Translate (14317));
				labelInfo.Xalign = 0;
				SkinUtilsUI.Font.SetLabelFont(labelInfo, false, SkinUtilsUI.Font.FontSize.Paragraph1);

				_entryOriginalPhrase = new EntryXD ();
				_entryOriginalPhrase.HasFrame = true;
				_entryOriginalPhrase.FocusInEvent += new FocusInEventHandler (ActivateKeyboard);




				Gtk.Label labelFirstPhrase = new Gtk.Label(Language.Translate(14316));
				SkinUtilsUI.Font.SetLabelFont(labelFirstPhrase, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				labelFirstPhrase.Xalign = 0;
				labelFirstPhrase.WidthRequest = 100;

				_entryFirstPhrase = new EntryXD ();
				_entryFirstPhrase.HasFrame = true;
				_entryFirstPhrase.FocusInEvent += new FocusInEventHandler (ActivateKeyboard);

				_cbFirstPhraseRequired = new CheckButton ();
				_cbFirstPhraseRequired.WidthRequest = 100;
                // Unchecking the first required flag also unchecks the second. The null test
                // guards the reference to _cbSecoundPhraseRequired, which is only created further
                // down in this method.
                _cbFirstPhraseRequired.Toggled += new EventHandler((a, b) => 
                {
                    if(_cbSecoundPhraseRequired != null)
                    {
                        if(!_cbFirstPhraseRequired.Active)
                        {
                            _cbSecoundPhraseRequired.Active = false;
                        }
                    }
				});



				Gtk.Label labelSecoundPhrase = new Gtk.Label(Language.Translate(14316));
				SkinUtilsUI.Font.SetLabelFont(labelSecoundPhrase, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				labelSecoundPhrase.Xalign = 0;
				labelSecoundPhrase.WidthRequest = 100;

				_entrySecoundPhrase = new EntryXD ();
				_entrySecoundPhrase.HasFrame = true;
				_entrySecoundPhrase.FocusInEvent += new FocusInEventHandler (ActivateKeyboard);

                _cbSecoundPhraseRequired = new CheckButton();
				_cbSecoundPhraseRequired.WidthRequest = 100;
                // Turning the second flag on while the first is unchecked sets it straight back to
                // false. Together with the first handler, this means the second flag can only be
                // active while the first one is.
                _cbSecoundPhraseRequired.Toggled += new EventHandler((a, b) => 
				{
					if(_cbFirstPhraseRequired != null)
					{
						if(!_cbFirstPhraseRequired.Active)
						{
							_cbSecoundPhraseRequired.Active = false;
						}
					}
				});

				XDctrButtonWT saveButton = new XDctrButtonWT(ButtonType.Save);
                saveButton.HeightRequest = 45;
                saveButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnSaveClickedHandler);

                XDctrButtonWT exitButton = new XDctrButtonWT(ButtonType.Exit);
                exitButton.HeightRequest = 45;
                exitButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnExitClickedHandler);

				keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
                keyboardButton.HeightRequest = 45;
                keyboardButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OpenKeyboard);

                // The window is 455×305 and the Fixed panel gets the same size with the skin
                // background. The VBox is placed at (5,5) with 435×295, which leaves a margin
                // inside the panel.
                SetSizeRequest(455, 305);

                // PANEL
                Gtk.Fixed fix = new Gtk.Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(fix, 455, 305);

                Gtk.VBox vbox = new VBox();
                vbox.SetSizeRequest(435, 295);

                HBox hbox = new HBox(true,2);
                hbox.PackStart(labelTitle, true, true, 10);
                vbox.PackStart(hbox, true, true, 10);

                hbox = new HBox();
				hbox.PackStart(label, false, false, 10);
				hbox.PackStart(_entryOriginalPhrase, true, true, 10);
				hbox.PackStart(labelInfo, true, true, 10);
                vbox.PackStart(hbox, true, true, 10);

				hbox = new HBox();
				hbox.PackStart(labelFirstPhrase, false, false, 10);
				hbox.PackStart(_entryFirstPhrase, true, true, 10);
                hbox.PackStart(_cbFirstPhraseRequired, false, false, 10);
				vbox.PackStart(hbox, true, true, 10);

				hbox = new HBox();
				hbox.PackStart(labelSecoundPhrase, false, false, 10);
				hbox.PackStart(_entrySecoundPhrase, true, true, 10);
                hbox.PackStart(_cbSecoundPhraseRequired, false, false, 10);
				vbox.PackStart(hbox, true, true, 10);

                // The keyboard button packs at the left. With PackEnd, Save goes to the far right
                // and Exit to its left, because each later PackEnd call packs further inward.
                hbox = new HBox();
                hbox.PackStart(keyboardButton, false, false, 10);
                hbox.PackEnd(saveButton, false, false, 3);
                hbox.PackEnd(exitButton, false, false, 3);
                vbox.PackStart(hbox, false, false, 10);

                fix.Put(vbox, 5, 5);
                this.VBox.Add(fix);
                ShowAll();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }


        /// <summary>
        /// The widgets are filled only when _configProvider.Get reports success for the global
        /// config object; otherwise they keep their empty defaults. The first flag is set before
        /// the second. So if stored data has the second flag on and the first off, the second check
        /// button's handler resets it to false.
        /// </summary>
        private void LoadConfig ()
        {
            if (_configProvider.Get(GlobalVars.GlobalTranslateConfigLangBE))
            {
                _entryOriginalPhrase.Text = GlobalVars.GlobalTranslateConfigLangBE.OriginalPhrase;
				_entryFirstPhrase.Text = GlobalVars.GlobalTranslateConfigLangBE.FirstPhrase;
				_entrySecoundPhrase.Text = GlobalVars.GlobalTranslateConfigLangBE.SecoundPhrase;

                _cbFirstPhraseRequired.Active = GlobalVars.GlobalTranslateConfigLangBE.FirstPhraseRequired;
                _cbSecoundPhraseRequired.Active = GlobalVars.GlobalTranslateConfigLangBE.SecoundPhraseRequired;

			}
        }

        protected void OnSaveClickedHandler(XDctrButtonWT button)
		{
			// Get's result decides the flag passed to Save: false when a config could be loaded
			// and true when none was. Both branches build the same new object from the widgets and
			// replace the global reference rather than updating it in place.
			if (_configProvider.Get(GlobalVars.GlobalTranslateConfigLangBE))
            {

                GlobalVars.GlobalTranslateConfigLangBE = new TranslateConfigLangBE(_currentTerminalId,
																				   _entryOriginalPhrase.Text,
																				   _entryFirstPhrase.Text,																				   
																				   _entrySecoundPhrase.Text,																				  
																				   _cbFirstPhraseRequired.Active,
																				   _cbSecoundPhraseRequired.Active);

                _configProvider.Save(GlobalVars.GlobalTranslateConfigLangBE, false);

			}
			else 
			{
				GlobalVars.GlobalTranslateConfigLangBE = new TranslateConfigLangBE(_currentTerminalId,
                                                                                   _entryOriginalPhrase.Text,
                                                                                   _entryFirstPhrase.Text,                                                                                 
																				   _entrySecoundPhrase.Text,																				  
																				   _cbFirstPhraseRequired.Active,
                                                                                   _cbSecoundPhraseRequired.Active);

                _configProvider.Save(GlobalVars.GlobalTranslateConfigLangBE, true);
			}
		


			// Closes the dialog after either save path.
			OnExitClickedHandler(null);
		}

		protected void OnExitClickedHandler(XDctrButtonWT button)
		{
			this.Destroy();
		}

		/// <summary>
		/// Uses exact type comparisons, so a subclass of any of the four listed types does not
		/// match. A matching sender that still has focus becomes the keyboard target and the
		/// keyboard button is enabled. Nothing in this method disables the button.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            if (sender.GetType() == typeof(EntryXD) && (sender as Gtk.Entry).IsFocus)
            {
                currentFocusedObject = sender;

				keyboardButton.Sensitive = true;
            }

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
		}

		/// <summary>
		/// Does nothing until a field has had focus. An EntryXD named XDctrNumbersEntry gets the
		/// numeric keyboard, and its Run result is written back as a decimal string. Any other
		/// EntryXD is passed by ref to KeyboardWT, and a TextView gets the same keyboard made
		/// modal. Any other recorded type opens nothing.
		/// </summary>
		protected void  OpenKeyboard(XDctrButtonWT sender)
        {
			if (currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType() == typeof(EntryXD))
				{
					Gtk.Entry entry = currentFocusedObject as Gtk.Entry;

					if (entry.Name.ToString().Equals("XDctrNumbersEntry"))
					{
						XDctrNumericKeyboardWT numericKeyboardDialog = new XDctrNumericKeyboardWT(this, "", false, "");

						decimal down = (decimal)numericKeyboardDialog.Run();

						entry.Text = down.ToString();
					}
					else
					{
						Gtk.Entry _entry = currentFocusedObject as Gtk.Entry;
						KeyboardWT keyBoardDiaolog = new KeyboardWT(this, ref _entry, false, true);
						ShowAll();
					}
				}
				else if (currentFocusedObject.GetType() == typeof(TextView))
				{
					TextView entry = currentFocusedObject as TextView;
					KeyboardWT keyBoardDiaolog = new KeyboardWT(this, ref entry, false, true);

					keyBoardDiaolog.Modal = true;
				}
			}
        }
    }

}
