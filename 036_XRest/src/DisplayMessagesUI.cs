/*
 * Builds and runs a modal editor for a terminal's display settings: a welcome message, a final
 * message, a display timeout and a check box tied to DspLicenceMsg. The constructor calls MyBuild
 * to create the widgets, then fills them from the given TerminalBE, limits both message entries to
 * displayLines characters and wires the handlers. Pressing OK copies the values into static fields
 * of TerminalUI. Close and the window's delete event just destroy the window. A keyboard button is
 * enabled only while a supported widget has focus, and it opens an on-screen keyboard for that
 * widget.
 */
using Gdk;
using Gtk;
using GtkSharp;
using System;
using System.Web;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace XRest
{
	/// <summary>
	/// On platforms other than Unix the parent window is hidden while this window is open. Each
	/// close path (OK, Close and the delete event) shows the parent again, so any new close path
	/// must do the same.
	/// </summary>
	public class DisplayMessagesUI : Gtk.Window
	{
		private Gtk.Fixed fix;
		private Gtk.VBox vbox2;
		private NotebookXD nbDisplayMessages;
		private Gtk.VBox vbox3;
		private Gtk.Table table3;
		private Gtk.Entry entryFinalMessage;
		private Gtk.Entry entryInitialMessage;
		private Gtk.HBox hbox8;
		private XDctrNumbersWT entryTimout;
		private Gtk.Label lbDisplayFinal;
		private Gtk.Label lbDisplayInicial;
		private Gtk.Label lbTimout;
		private Gtk.HBox hbox4;
		private XDctrButtonWT keyboardButton;
		private Gtk.Fixed fixed2;
		private XDctrButtonWT btClose;
		private XDctrButtonWT btOK;

        private Gtk.Window parentWindow;

		private Gtk.CheckButton chkDspMsg;
		/// <summary>
		/// Holds the last widget that passed the type check in ActivateKeyboard, and OpenKeyboard
		/// reads it. It is not cleared when focus moves to another widget.
		/// </summary>
		private object currentFocusedObject;

		/// <summary>
		/// displayLines becomes the MaxLength of both message entries; for example, 20 lets each
		/// message hold at most 20 characters. A null terminal leaves the values from MyBuild, such
		/// as the timeout text 10000.
		/// </summary>
		public DisplayMessagesUI(TerminalBE terminal, Gtk.Window parent, int displayLines) :
			base(Gtk.WindowType.Toplevel)
		{
			Modal = true;
            parentWindow = parent;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Utility;
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                parent.Hide();
            }
            
			// The check box is created before MyBuild but added to vbox3 only after it, so it sits
			// below table3 in the tab. MyBuild's ShowAll runs before the box is added, so the
			// ShowAll at the end of the constructor is what makes it visible.
			chkDspMsg = new Gtk.CheckButton(RalnoRa.Utils.Localization.Language.Translate(4344));

			this.MyBuild ();
			this.Title = RalnoRa.Utils.Localization.Language.Translate(4088);
			// These replace the literal texts that MyBuild gave the two labels; lbTimout keeps its
			// literal text.
			lbDisplayInicial.Text = RalnoRa.Utils.Localization.Language.Translate(4346);
			lbDisplayFinal.Text = RalnoRa.Utils.Localization.Language.Translate(4347);

			((Gtk.Container)vbox3).Add(chkDspMsg);

			if (terminal != null)
			{
				entryInitialMessage.Text = terminal.InitialDisplayMessage;
				entryFinalMessage.Text = terminal.FinalDisplayMessage;
				// The timeout is shown as text, and HandleBtOKClicked parses it back to a number.
				entryTimout.Text = terminal.DisplayTimout.ToString();
				chkDspMsg.Active = terminal.DspLicenceMsg;
			}

			btOK.Clicked += HandleBtOKClicked;
			btClose.Clicked += HandleBtCloseClicked;
			entryInitialMessage.MaxLength = displayLines;
			entryFinalMessage.MaxLength = displayLines;
			
			DeleteEvent += HandleHandleDeleteEvent;

			// The button starts disabled, and ActivateKeyboard turns it on when a supported widget
			// takes focus.
			keyboardButton.Sensitive = false;
			keyboardButton.Clicked += OpenKeyboard;

			entryInitialMessage.FocusInEvent += ActivateKeyboard;
			entryFinalMessage.FocusInEvent += ActivateKeyboard;

			// The timeout control is hooked through its inner CurrentEntry, so ActivateKeyboard
			// receives that entry as the sender rather than the XDctrNumbersWT itself.
			entryTimout.CurrentEntry.FocusInEvent += ActivateKeyboard;

            ShowAll();
		}

		/// <summary>
		/// Creates the widget tree: a Fixed that fills the window holds vbox2, which stacks the
		/// notebook over a button row. The notebook has one tab, vbox3, containing the table of
		/// labels and inputs. Sizes go through ViewUtils.scale and scaleHeight, so 500 by 300 is a
		/// base size, not final pixels.
		/// </summary>
		private void MyBuild()
		{
			// Widget DisplayMessagesDG
			this.Name = "XRest.DisplayMessagesDG";
			this.Title = string.Format(RalnoRa.Utils.Localization.Language.Translate(43503), new object[] {  });
			this.WindowPosition = Gtk.WindowPosition.CenterAlways;
			this.Modal = true;
			this.Decorated = false;
			this.SetSizeRequest(ViewUtils.scale(500), ViewUtils.scaleHeight(300));
			// Container child DisplayMessagesDG.Gtk.Container+ContainerChild
			this.fix = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(this.fix, ViewUtils.scale(500) ,ViewUtils.scaleHeight(300));
			this.Add(this.fix);
			// Container child fix.Gtk.Container+ContainerChild
			this.vbox2 = new Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			this.vbox2.BorderWidth = ((uint)(15));
			this.vbox2.WidthRequest = ViewUtils.scale(500);
			this.vbox2.HeightRequest = ViewUtils.scaleHeight(300);
			// Container child vbox2.Gtk.Box+BoxChild
			nbDisplayMessages = new NotebookXD();
			this.nbDisplayMessages.Name = "nbDisplayMessages";
			// Container child nbDisplayMessages.Gtk.Notebook+NotebookChild
			this.vbox3 = new Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			// Container child vbox3.Gtk.Box+BoxChild
			this.table3 = new Gtk.Table(((uint)(3)), ((uint)(3)), false);
			this.table3.Name = "table3";
			this.table3.RowSpacing = ((uint)(6));
			this.table3.ColumnSpacing = ((uint)(6));
			this.table3.BorderWidth = ((uint)(5));
			// Container child table3.Gtk.Table+TableChild
			this.entryFinalMessage = new Gtk.Entry();
			this.entryFinalMessage.CanFocus = true;
			this.entryFinalMessage.Name = "entryFinalMessage";
			this.entryFinalMessage.IsEditable = true;
			this.entryFinalMessage.InvisibleChar = '●';
			this.table3.Add(this.entryFinalMessage);
			Gtk.Table.TableChild w1 = ((Gtk.Table.TableChild)(this.table3[this.entryFinalMessage]));
			w1.TopAttach = ((uint)(1));
			w1.BottomAttach = ((uint)(2));
			w1.LeftAttach = ((uint)(1));
			w1.RightAttach = ((uint)(2));
			w1.YOptions = Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.entryInitialMessage = new Gtk.Entry();
			this.entryInitialMessage.CanFocus = true;
			this.entryInitialMessage.Name = "entryInitialMessage";
			this.entryInitialMessage.IsEditable = true;
			this.entryInitialMessage.InvisibleChar = '●';
			this.table3.Add(this.entryInitialMessage);
			Gtk.Table.TableChild w2 = ((Gtk.Table.TableChild)(this.table3[this.entryInitialMessage]));
			w2.LeftAttach = ((uint)(1));
			w2.RightAttach = ((uint)(2));
			w2.YOptions = Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.hbox8 = new Gtk.HBox();
			this.hbox8.Name = "hbox8";
			this.hbox8.Spacing = 6;
			// Container child hbox8.Gtk.Box+BoxChild
			this.entryTimout = new XDctrNumbersWT();
			this.entryTimout.WidthRequest = 75;
			this.entryTimout.Events = Gdk.EventMask.ButtonPressMask;
			this.entryTimout.Name = "entryTimout";
			this.entryTimout.MaxCharacters = 0;
			// This is the text shown when no terminal is passed, and the same 10000 is the
			// fallback in HandleBtOKClicked.
			this.entryTimout.Text = "10000";
			this.entryTimout.ShowValidationsIcon = false;
			this.entryTimout.FontSize = 0;
			this.entryTimout.Desabled = false;
			this.entryTimout.AceptNull = false;
			this.entryTimout.AceptNegativeSignal = false;
			this.entryTimout.Height = 0;
			this.entryTimout.Width = 0;
			this.hbox8.Add(this.entryTimout);
			Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.hbox8[this.entryTimout]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			this.table3.Add(this.hbox8);
			Gtk.Table.TableChild w4 = ((Gtk.Table.TableChild)(this.table3[this.hbox8]));
			w4.TopAttach = ((uint)(2));
			w4.BottomAttach = ((uint)(3));
			w4.LeftAttach = ((uint)(1));
			w4.RightAttach = ((uint)(2));
			w4.YOptions = Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.lbDisplayFinal = new Gtk.Label();
			this.lbDisplayFinal.Name = "lbDisplayFinal";
			this.lbDisplayFinal.Xalign = 0F;
			this.lbDisplayFinal.LabelProp = string.Format("Mensagem Final", new object[] {  });
			this.table3.Add(this.lbDisplayFinal);
			Gtk.Table.TableChild w5 = ((Gtk.Table.TableChild)(this.table3[this.lbDisplayFinal]));
			w5.TopAttach = ((uint)(1));
			w5.BottomAttach = ((uint)(2));
			w5.XOptions = Gtk.AttachOptions.Fill;
			w5.YOptions = Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.lbDisplayInicial = new Gtk.Label();
			this.lbDisplayInicial.Name = "lbDisplayInicial";
			this.lbDisplayInicial.Xalign = 0F;
			this.lbDisplayInicial.LabelProp = string.Format("Mensagem Boas Vindas", new object[] {  });
			this.table3.Add(this.lbDisplayInicial);
			Gtk.Table.TableChild w6 = ((Gtk.Table.TableChild)(this.table3[this.lbDisplayInicial]));
			w6.XOptions = Gtk.AttachOptions.Fill;
			w6.YOptions = Gtk.AttachOptions.Fill;
			// Container child table3.Gtk.Table+TableChild
			this.lbTimout = new Gtk.Label();
			this.lbTimout.Name = "lbTimout";
			this.lbTimout.Xalign = 0F;
			this.lbTimout.LabelProp = string.Format("Timout Display", new object[] {  });
			this.table3.Add(this.lbTimout);
			Gtk.Table.TableChild w7 = ((Gtk.Table.TableChild)(this.table3[this.lbTimout]));
			w7.TopAttach = ((uint)(2));
			w7.BottomAttach = ((uint)(3));
			w7.XOptions = Gtk.AttachOptions.Fill;
			w7.YOptions = Gtk.AttachOptions.Fill;
			this.vbox3.Add(this.table3);
			Gtk.Box.BoxChild w8 = ((Gtk.Box.BoxChild)(this.vbox3[this.table3]));
			w8.Position = 0;
			w8.Expand = true;
			w8.Fill = true;
			this.nbDisplayMessages.AddNewTab(RalnoRa.Utils.Localization.Language.Translate(4088),null, vbox3);

			this.vbox2.Add(this.nbDisplayMessages);
			Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(this.vbox2[this.nbDisplayMessages]));
			w9.Position = 0;
			w9.Padding = 10;
			// Container child vbox2.Gtk.Box+BoxChild
			this.hbox4 = new Gtk.HBox();
			this.hbox4.Name = "hbox4";
			this.hbox4.Spacing = 6;
			// Container child hbox4.Gtk.Box+BoxChild
			this.keyboardButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
			this.keyboardButton.Name = "keyboardButton";
			this.keyboardButton.HeightRequest = ViewUtils.scaleHeight(40);
			Gtk.Alignment w10 = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			Gtk.HBox w11 = new Gtk.HBox();
			w11.Spacing = 2;
			Gtk.Image w12 = new Gtk.Image();
			w11.Add(w12);
			Gtk.Label w13 = new Gtk.Label();
			w11.Add(w13);
			w10.Add(w11);
			this.hbox4.Add(this.keyboardButton);
			Gtk.Box.BoxChild w17 = ((Gtk.Box.BoxChild)(this.hbox4[this.keyboardButton]));
			w17.Position = 0;
			w17.Expand = false;
			w17.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.fixed2 = new Gtk.Fixed();
			this.fixed2.Name = "fixed2";
			// With HasWindow false, this Fixed is a windowless filler between the keyboard button
			// and the Close and OK buttons.
			this.fixed2.HasWindow = false;
			this.hbox4.Add(this.fixed2);
			Gtk.Box.BoxChild w18 = ((Gtk.Box.BoxChild)(this.hbox4[this.fixed2]));
			w18.Position = 1;
			// Container child hbox4.Gtk.Box+BoxChild
			this.btClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Cancel);
			this.btClose.Name = "btClose";
			this.btClose.HeightRequest = ViewUtils.scaleHeight(40);
			Gtk.Alignment w19 = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			Gtk.HBox w20 = new Gtk.HBox();
			w20.Spacing = 2;
			Gtk.Image w21 = new Gtk.Image();
			w20.Add(w21);
			Gtk.Label w22 = new Gtk.Label();
			w20.Add(w22);
			w19.Add(w20);
			this.hbox4.Add(this.btClose);
			Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.hbox4[this.btClose]));
			w26.Position = 2;
			w26.Expand = false;
			w26.Fill = false;
			// Container child hbox4.Gtk.Box+BoxChild
			this.btOK = new XDctrButtonWT(RalnoRa.Utils.ButtonType.OK);
			this.btOK.Name = "btOK";
			this.btOK.HeightRequest = ViewUtils.scaleHeight(40);
			Gtk.Alignment w27 = new Gtk.Alignment(0.5F, 0.5F, 0F, 0F);
			Gtk.HBox w28 = new Gtk.HBox();
			w28.Spacing = 2;
			Gtk.Image w29 = new Gtk.Image();
			w28.Add(w29);
			Gtk.Label w30 = new Gtk.Label();
			w28.Add(w30);
			w27.Add(w28);
			this.hbox4.Add(this.btOK);
			Gtk.Box.BoxChild w34 = ((Gtk.Box.BoxChild)(this.hbox4[this.btOK]));
			w34.Position = 3;
			w34.Expand = false;
			w34.Fill = false;
			this.vbox2.Add(this.hbox4);
			Gtk.Box.BoxChild w35 = ((Gtk.Box.BoxChild)(this.vbox2[this.hbox4]));
			w35.Position = 1;
			w35.Expand = false;
			w35.Fill = false;
			// vbox2 is placed at the origin of the Fixed, and its scaled 500 by 300 request
			// matches the window's size request.
			this.fix.Put(this.vbox2, ((int)(0)), ((int)(0)));
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}

			this.Show();
		}
		
		/// <summary>
		/// Runs when the window is closed from outside the buttons. On non-Unix platforms it shows
		/// the parent again, because the constructor hid it there, and then it destroys this window
		/// without saving anything.
		/// </summary>
		private void HandleHandleDeleteEvent(object o, DeleteEventArgs args)
		{
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                parentWindow.ShowAll();
            }
			Destroy();
		}

		/// <summary>
		/// Saves the values by writing static TerminalUI fields; this handler does not touch the
		/// TerminalBE passed to the constructor.
		/// </summary>
		private void HandleBtOKClicked(XDctrButtonWT sender)
		{
			TerminalUI._initialDisplayMessage = entryInitialMessage.Text;
			TerminalUI._finalDisplayMessage = entryFinalMessage.Text;

			// Text that does not parse, such as "" or "abc", falls back to 10000.
			int timout = 10000;
			// TryParse sets timout to 0 when parsing fails, so the initializer alone would not
			// keep 10000; the assignment below restores it.
			if (!int.TryParse(entryTimout.Text, out timout))
				timout = 10000;
			TerminalUI._displayTimout = timout;

			TerminalUI._dspLicenceMsg = chkDspMsg.Active;
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                parentWindow.ShowAll();
            }
			Destroy();
		}

		/// <summary>
		/// Discards all edits, because nothing is written to TerminalUI.
		/// </summary>
		private void HandleBtCloseClicked(XDctrButtonWT sender)
		{
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                parentWindow.ShowAll();
            }
			Destroy();
		}

		/// <summary>
		/// Disables the keyboard button first, then enables it again only if the sender has focus
		/// and its exact runtime type is Gtk.Entry, Gtk.TextView or FormatedEntryWT. Because the
		/// check compares GetType() for equality, subclasses of these types do not match and the
		/// button stays disabled.
		/// </summary>
		protected void ActivateKeyboard (object sender, FocusInEventArgs args)
		{
			keyboardButton.Sensitive = false;

			if (sender.GetType () == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus) {
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}

			if (sender.GetType () == typeof(Gtk.TextView) && (sender as Gtk.TextView).IsFocus) {
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}

			if (sender.GetType () == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus) {
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}

		}

		/// <summary>
		/// Does nothing when no widget has been recorded. For a plain Gtk.Entry, the widget's name
		/// decides between the numeric keypad and the text keyboard.
		/// </summary>
		protected void OpenKeyboard (XDctrButtonWT sender)
		{
			if (currentFocusedObject != null) {

				if (currentFocusedObject.GetType () == typeof(Gtk.Entry)) {
					Gtk.Entry objetoGtk = currentFocusedObject as Gtk.Entry;

					// The keypad's Run result is cast to decimal and written back as text,
					// replacing the entry's content; for example, a result of 15 sets the text to
					// "15".
					if (objetoGtk.Name.ToString ().Equals ("XDctrNumbersEntry")) {

						XDctrNumericKeyboardWT _numericKeyboard = new XDctrNumericKeyboardWT (this, "", false, "");
						decimal resultadoDecimal = (decimal)_numericKeyboard.Run ();
						objetoGtk.Text = resultadoDecimal.ToString ();
					} else {
						
						// The entry is passed by ref to KeyboardWT with this window as owner, and
						// ShowAll then displays this window again.
						KeyboardWT _sceenKeyboard = new KeyboardWT(this, ref objetoGtk, false, true);
						this.ShowAll ();
					}
				} else {
					// Only Gtk.Entry and Gtk.TextView are handled here; a recorded widget of any
					// other type falls through without opening a keyboard.
					if (currentFocusedObject.GetType () == typeof(Gtk.TextView)) {
						Gtk.TextView objetoGtk = currentFocusedObject as Gtk.TextView;

						KeyboardWT _sceenKeyboard = new KeyboardWT(this, ref objetoGtk, false, true);
						_sceenKeyboard.Modal = true;
					}
				}

			}
		}
		
	}
}
