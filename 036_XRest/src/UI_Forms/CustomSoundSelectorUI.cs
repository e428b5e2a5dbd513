/*
 * Runs a modal, undecorated dialog for choosing a sound file and a repeat count for one
 * sound-system tag, and reports the result through the Updated event. OK fills MediaInfo from the
 * fields (creating it if needed), raises Updated and destroys the window. Restore defaults sets
 * MediaInfo to null, raises Updated and destroys it. Cancel only destroys it. Setting MediaInfo
 * copies its path, repetitions and tag into the widgets, so a caller can prefill the dialog after
 * construction. A keyboard button opens an on-screen keyboard for the focused widget.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms
{
	public class CustomSoundSelectorUI : Gtk.Window
	{

        XDctrButtonWT btOk, btCancel, btBrowse, btRestoreDefaults, btKeyboard;
		EntryXD txFilePath, txRepetitions;

        /// <summary>
        /// Starts as the tag passed by the caller. UpdateWidgets replaces it with the MediaInfo tag
        /// whenever that tag is non-null.
        /// </summary>
        private string _soundSystem;
        private MediaProcessInfo _mediaInfo;



        /// <summary>
        /// The setter also refreshes the entries. Assigning null leaves the widgets as they are.
        /// </summary>
        public MediaProcessInfo MediaInfo
        {
            get
            {
                return _mediaInfo;
            }
            set
            {
                _mediaInfo = value;
                UpdateWidgets(_mediaInfo);
            }
        }
        public event EventHandler Updated;
        /// <summary>
        /// Every shown call passes null event args, so handlers should read MediaInfo, not the
        /// args.
        /// </summary>
        protected virtual void OnUpdated(EventArgs e)
        {
            if (Updated != null)
                Updated(this, e);
        }

		public CustomSoundSelectorUI(Gtk.Window parent, string soundSystemTag) : base(Gtk.WindowType.Toplevel)
        {
            _soundSystem = soundSystemTag;
            int width = ViewUtils.scale(500);
            int height = ViewUtils.scaleHeight(150);

            this.Decorated = false;
			this.WidthRequest = width;
			this.HeightRequest = height;
			this.TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.Modal = true;

			// A background-coloured Fixed holds the padded VBox at its origin and fills the whole
			// window.
			Fixed father = new Fixed();
			father.WidthRequest= width;
			father.HeightRequest = height;
			SkinUtilsUI.Background.SetFixedBackgroundColor(father, width, height);
			Add(father);		
			
			VBox box = new VBox ();
			box.WidthRequest = width;
			box.HeightRequest = height;
			box.BorderWidth = (uint)ViewUtils.scale(15);
			father.Put(box, 0,0);


			HBox containerFilePath = new HBox();
			Label lbFilePath = new Label(Language.Translate(12007)); // selecionar o arquivo
            lbFilePath.WidthChars = 12;
			lbFilePath.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(lbFilePath);
			containerFilePath.PackStart(lbFilePath, false, false, 0);
            // Read-only and unfocusable, so the path can only be filled by the browse dialog or by
            // MediaInfo.
            txFilePath = new EntryXD();
            txFilePath.IsEditable = false;
            txFilePath.CanFocus = false;
            containerFilePath.PackStart(txFilePath, true, true, 5);

            btBrowse = new XDctrButtonWT(ButtonType.Search);
            btBrowse.Clicked += (XDctrButtonWT a) =>
            {

                // Cria a ui de busca por dialogo
                FileChooserDialog fc = new FileChooserDialog(Language.Translate(10102), this,
                                                             FileChooserAction.Open,
                                                             Language.Translate(21), ResponseType.Cancel,
                                                             Language.Translate(35), ResponseType.Accept);

                // Only Accept copies the chosen filename. The dialog is destroyed on both
                // branches.
                if (fc.Run() == (int)ResponseType.Accept)
                {
                    txFilePath.Text = fc.Filename;
                    fc.Destroy();
                }
                else
                {
                    fc.Destroy();
                }
            };
            containerFilePath.PackEnd(btBrowse, false, false, 0);
			box.PackStart(containerFilePath, false, false, 0);

            HBox containerRepetitions = new HBox();
            Label lbRepetitions = new Label(Language.Translate(24)); // repetições
            lbRepetitions.WidthChars = 12;
            lbRepetitions.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbRepetitions);
            containerRepetitions.PackStart(lbRepetitions, false, false, 0);

            txRepetitions = new EntryXD();
            txRepetitions.Format = EntryXD.FormatType.Integer;
            // A fresh dialog starts with zero repetitions until MediaInfo supplies a value.
            txRepetitions.Text = "0";

            containerRepetitions.PackStart(txRepetitions, false, false, 5);
            Label lbAdvice = new Label(Language.Translate(43458));
            SkinUtilsUI.Font.SetLabelFont(lbAdvice);
            containerRepetitions.PackStart(lbAdvice, false, false, 0);
            box.PackStart(containerRepetitions, false, false, 0);

            HBox container = new HBox();


            btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
            btKeyboard.Clicked += BtKeyboard_Clicked;
            container.PackStart(btKeyboard, false, false, 0);

            // Botão que deleta o registro e restaura 
            // padrões do sistema
            btRestoreDefaults = new XDctrButtonWT(ButtonType.DefaultConfig, Language.Translate(32960));
            // Raising Updated with MediaInfo null lets listeners tell a restore apart from OK,
            // which always leaves MediaInfo non-null.
            btRestoreDefaults.Clicked += (XDctrButtonWT a) => {
                MediaInfo = null;
                OnUpdated(null);
                this.Destroy();
            };
            container.PackStart(btRestoreDefaults, false, false, 5);

            // Botão que salva 
            // configurações
            btOk = new XDctrButtonWT(ButtonType.Ok);
			btOk.Clicked += (XDctrButtonWT a) =>
			{
                // An existing instance is edited in place, so any holder of the same reference
                // sees the new path, count and tag.
                if (MediaInfo == null)
                    MediaInfo = new MediaProcessInfo();
                
                // seta o caminho completo para processar
                MediaInfo.AbsolutePath = txFilePath.Text;
                MediaInfo.Repetitions = this.txRepetitions.GetInteger();
                MediaInfo.SoundSystemTag = _soundSystem;

                OnUpdated(null);
                this.Destroy();
			};
			container.PackEnd(btOk, false, false, 0);

            btCancel = new XDctrButtonWT(ButtonType.Cancel);
			// Closes without raising Updated, so listeners keep their previous settings.
			btCancel.Clicked += (XDctrButtonWT a) => {
				this.Destroy();
			};
			container.PackEnd(btCancel, false, false, 5);
			box.PackEnd(container, false, false, 0);

            // Atualiza configurações nos widgets
            UpdateWidgets(MediaInfo);

			this.ShowAll ();
        }

        private void UpdateWidgets(MediaProcessInfo mediaInfo)
        {
            // Verifica se as configurações dos sinais já foram setadas e atualiza
            if (mediaInfo != null)
            {
                this.txFilePath.Text = mediaInfo.AbsolutePath;
                this.txRepetitions.Text = mediaInfo.Repetitions.ToString();
                // A null tag in the incoming info keeps the tag already held.
                this._soundSystem = mediaInfo.SoundSystemTag ?? _soundSystem;
            }
        }

        /// <summary>
        /// Picks a keyboard by the focused widget's exact runtime type. An EntryXD in Text format
        /// gets the full keyboard, and other formats get the numeric pad with the result written as
        /// text. A TextView or plain Entry gets the full keyboard, and a SpinButton gets the
        /// numeric pad's value. Other widgets get nothing.
        /// </summary>
        private void BtKeyboard_Clicked(XDctrButtonWT button)
        {
            if (base.Focus != null)
            {
                if (base.Focus.GetType() == typeof(EntryXD))
                {
                    EntryXD Ent = base.Focus as EntryXD;
                    if (Ent.Format == EntryXD.FormatType.Text)
                    {
                        EntryXD tempEnt = base.Focus as EntryXD;
                        KeyboardWT tempKey = new KeyboardWT(this, ref tempEnt, true);
                    }
                    else
                    {
                        // abre o teclado numerico
                        XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(this, "", false, "");
                        // The pad's result is converted to decimal before being written as text
                        // into the entry.
                        decimal t = (decimal)keyboard.Run();
                        Ent.Text = t.ToString();
                    }
                }
                else if (base.Focus.GetType() == typeof(Gtk.TextView))
                {
                    Gtk.TextView tempTex = base.Focus as Gtk.TextView;
                    KeyboardWT tempKey = new KeyboardWT(this, ref tempTex, true, true);
                    tempKey.Modal = true;
                }
                else if (base.Focus.GetType() == typeof(Gtk.Entry))
                {
                    Gtk.Entry tempEnt = base.Focus as Gtk.Entry;
                    KeyboardWT tempKey = new KeyboardWT(this, ref tempEnt, true, true);
                }
                else if (base.Focus.GetType() == typeof(Gtk.SpinButton))
                {
                    Gtk.SpinButton tempEnt = base.Focus as Gtk.SpinButton;
                    XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(this, "", false, "");
                    Double t = keyboard.Run();
                    tempEnt.Value = t;
                }
            }
        }
    }
}
