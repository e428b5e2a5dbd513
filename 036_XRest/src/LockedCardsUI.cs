/*
 * Shows a dialog for locking and unlocking card key IDs. The constructor builds the widgets
 * through MyBuild, loads every stored record from the provider into a sortable grid, and wires the
 * entry and button events. Typing a key ID or activating a grid row fills _card, the working
 * record, and its description. Lock inserts or updates that record with the current time, Unlock
 * deletes it after confirmation, and both refresh the grid through ReloadList. Closing reloads the
 * global locked-card list and notifies terminals, but only when _changes was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class LockedCardsUI : Window
    {
		private VBox vbox4;
		private VBox vbox5;
		private NotebookXD notebook3;
		private HBox GridContainer;
		private ScrolledWindow scrolledwindow1;
		private NotebookXD notebook4;
		private VBox vbox6;
		private HBox hbox1;
		private Label labelCardKeyId;
		private Entry txtKeyId;
		private HBox hbox2;
		private Label labelDescription;
		private Entry txtDescription;
		private Fixed fixed1;
		private HBox hbox25;
		private XDctrButtonWT keyboardButton;
		private Fixed fixed4;
		private XDctrButtonWT buttonClose;
		private XDctrButtonWT buttonUnlock;
		private XDctrButtonWT buttonLock;

		/// <summary>
		/// The entry that last received focus. ActivateKeyboard sets it, and OpenKeyboard reads it
		/// to choose a keyboard and the entry that receives the text.
		/// </summary>
		private object currentFocusedObject = null; 

		/// <summary>
		/// Set after a lock attempt or a confirmed unlock. OnDeleteEvent reads it to decide whether
		/// to refresh the global list and notify terminals.
		/// </summary>
		private bool _changes = false;
		private Window parentWindow;		

		/// <summary>
		/// Working record for the lock and unlock buttons. A fresh record, whose Id is not above
		/// zero, means no stored card is selected, and OnButtonLockClicked then inserts instead of
		/// updating.
		/// </summary>
		private LockedCardsBE _card;
		private readonly LockedCardsProvider _cardControl;
		/// <summary>
		/// Cached provider list. OnTxtKeyIdTextChanged searches it, and ReloadList replaces it.
		/// </summary>
		private List<LockedCardsBE> _cardList;
		private DataGridList<LockedCardsBE> _gridItems;

        public LockedCardsUI(Window parent) : base(WindowType.Toplevel)
        {
            this.Decorated = false;
            parentWindow = parent;
            this.DeleteEvent += OnDeleteEvent;
            // MyBuild must run first, because it creates scrolledwindow1, which receives the grid
            // below. It also reads parentWindow, which is assigned just above.
            this.MyBuild();
            _card = new LockedCardsBE();
            _cardControl = new LockedCardsProvider();
            _cardList = _cardControl.GetAll();
            // Each column spec is a comma-separated string: translated header, property name,
            // alignment and width. For example, the first column shows KeyId left-aligned at 140.
            _gridItems = new DataGridList<LockedCardsBE>(_cardList, new string[]
				{
					$"{Language.Translate(13015)},KeyId,left,140",
					$"{Language.Translate(13016)},LockedDateHolder,left,100",
					$"{Language.Translate(13017)},Description,left,250"
				});
            _gridItems.SetSortableAndReordenable(true, true);
            _gridItems.RowActivated += OnRowActivated;
            _gridItems.ShowAll();
            this.scrolledwindow1.Add(_gridItems);

			// The keyboard button starts disabled. ActivateKeyboard enables it once one of the two
			// entries gains focus.
			this.keyboardButton.Sensitive = false;
			keyboardButton.Clicked += OpenKeyboard;
			this.txtKeyId.FocusInEvent += ActivateKeyboard;
			this.txtDescription.FocusInEvent += ActivateKeyboard;

			txtKeyId.Changed += OnTxtKeyIdTextChanged;

		}

		private void MyBuild()
		{
			Name = "XRest.LockCardsFormDG";
			Title = Language.Translate(13025);
			// parentWindow is already set by the constructor at this point, so the dialog centres
			// on and stays above the caller.
			TransientFor = this.parentWindow;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			WindowPosition = WindowPosition.CenterOnParent;
			Modal = true;
			BorderWidth = 6;
			Resizable = false;
			AllowGrow = false;
			this.Decorated = false;
			//Create
			this.vbox4 = new VBox();
			this.vbox4.Name = "vbox4";
			this.vbox4.Spacing = 6;
			//Create
			this.vbox5 = new VBox();
			this.vbox5.Name = "vbox5";
			this.vbox5.Spacing = 6;
			this.notebook3 = new NotebookXD();
			this.notebook3.CanFocus = true;
			this.notebook3.Name = "notebook3";
			//Create
			this.GridContainer = new HBox();
			this.GridContainer.Name = "GridContainer";
			this.GridContainer.Spacing = 6;
			this.scrolledwindow1 = new ScrolledWindow();
			this.scrolledwindow1.CanFocus = true;
			this.scrolledwindow1.Name = "scrolledwindow1";
			this.scrolledwindow1.ShadowType = ShadowType.In;
			this.GridContainer.Add(this.scrolledwindow1);
			((Box.BoxChild)(this.GridContainer[this.scrolledwindow1])).Position = 0;
			this.notebook3.AddNewTab(Language.Translate(13026), null, GridContainer);
			this.vbox5.Add(this.notebook3);
			((Box.BoxChild)(this.vbox5[this.notebook3])).Position = 0;
		    //Create
			this.notebook4 = new NotebookXD();
			this.notebook4.CanFocus = true;
			this.notebook4.Name = "notebook4";
			//Create
			this.vbox6 = new VBox();
			this.vbox6.Name = "vbox6";
			this.vbox6.Spacing = 6;
			//Create
			this.hbox1 = new HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			//Create
			this.labelCardKeyId = new Label();
			this.labelCardKeyId.WidthRequest = 90;
			this.labelCardKeyId.Name = "labelCardKeyId";
			this.labelCardKeyId.Xalign = 0F;
			this.labelCardKeyId.LabelProp = Language.Translate(13028);
			this.hbox1.Add(this.labelCardKeyId);
			var w1 = ((Box.BoxChild)(this.hbox1[this.labelCardKeyId]));
			w1.Position = 0;
			w1.Expand = false;
			w1.Fill = false;
			//Create
			this.txtKeyId = new Entry();
			this.txtKeyId.CanFocus = true;
			this.txtKeyId.Name = "txtKeyId";
			this.txtKeyId.IsEditable = true;
			this.txtKeyId.InvisibleChar = '●';
			this.hbox1.Add(this.txtKeyId);
			var w2 = ((Box.BoxChild)(this.hbox1[this.txtKeyId]));
			w2.Position = 1;
			w2.Expand = false;
			w2.Fill = false;
			this.vbox6.Add(this.hbox1);
			var w3 = ((Box.BoxChild)(this.vbox6[this.hbox1]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			//Create
			this.hbox2 = new HBox();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			//Create
			this.labelDescription = new Label();
			this.labelDescription.WidthRequest = 90;
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Xalign = 0F;
			this.labelDescription.LabelProp = Language.Translate(13029);
			this.hbox2.Add(this.labelDescription);
			var w4 = ((Box.BoxChild)(this.hbox2[this.labelDescription]));
			w4.Position = 0;
			w4.Expand = false;
			w4.Fill = false;
			//Create
			this.txtDescription = new Entry();
			this.txtDescription.CanFocus = true;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.IsEditable = true;
			this.txtDescription.InvisibleChar = '●';
			this.hbox2.Add(this.txtDescription);
			var w5 = ((Box.BoxChild)(this.hbox2[this.txtDescription]));
			w5.Position = 1;
			//Create
			this.fixed1 = new Fixed();
			this.fixed1.Name = "fixed1";
			this.fixed1.HasWindow = false;
			this.hbox2.Add(this.fixed1);
			var w6 = ((Box.BoxChild)(this.hbox2[this.fixed1]));
			w6.Position = 2;
			this.vbox6.Add(this.hbox2);
			var w7 = ((Box.BoxChild)(this.vbox6[this.hbox2]));
			w7.Position = 1;
			w7.Expand = false;
			w7.Fill = false;
			this.notebook4.AddNewTab(Language.Translate(13027), null, vbox6);
			this.vbox5.Add(this.notebook4);
			var w8 = ((Box.BoxChild)(this.vbox5[this.notebook4]));
			w8.Position = 1;
			w8.Expand = false;
			w8.Fill = false;
			this.vbox4.Add(this.vbox5);
			var w9 = ((Box.BoxChild)(this.vbox4[this.vbox5]));
			w9.Position = 0;
			//Create
			this.hbox25 = new HBox();
			this.hbox25.Name = "hbox25";
			this.hbox25.Spacing = 6;
			//Create
			this.keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
			this.keyboardButton.CanFocus = true;
			this.keyboardButton.Name = "keyboardButton";
			this.hbox25.Add(this.keyboardButton);
			var w10 = ((Box.BoxChild)(this.hbox25[this.keyboardButton]));
			w10.Position = 0;
			w10.Expand = false;
			w10.Fill = false;
			//Create
			this.fixed4 = new Fixed();
			this.fixed4.Name = "fixed4";
			this.fixed4.HasWindow = false;
			this.hbox25.Add(this.fixed4);
			var w11 = ((Box.BoxChild)(this.hbox25[this.fixed4]));
			w11.Position = 1;
			//Create
			this.buttonClose = new XDctrButtonWT(ButtonType.Close);
			this.buttonClose.WidthRequest = 90;
			this.buttonClose.HeightRequest = 40;
			this.buttonClose.CanFocus = true;
			this.buttonClose.Name = "buttonClose";
			this.hbox25.Add(this.buttonClose);
			var w12 = ((Box.BoxChild)(this.hbox25[this.buttonClose]));
			w12.Position = 2;
			w12.Expand = false;
			w12.Fill = false;
			//Create
			this.buttonUnlock = new XDctrButtonWT();
			this.buttonUnlock.WidthRequest = 90;
			this.buttonUnlock.HeightRequest = 40;
			this.buttonUnlock.Sensitive = false;
			this.buttonUnlock.CanFocus = true;
			this.buttonUnlock.Name = "buttonUnlock";
			this.buttonUnlock.Text = Language.Translate(13023);
			this.hbox25.Add(this.buttonUnlock);
			var w14 = ((Box.BoxChild)(this.hbox25[this.buttonUnlock]));
			w14.Position = 3;
			w14.Expand = false;
			w14.Fill = false;
			//Create
			this.buttonLock = new XDctrButtonWT();
			this.buttonLock.WidthRequest = 90;
			this.buttonLock.HeightRequest = 40;
			this.buttonLock.CanFocus = true;
			this.buttonLock.Name = "buttonLock";
			this.buttonLock.Text = Language.Translate(13022);
			this.hbox25.Add(this.buttonLock);
			var w15 = ((Box.BoxChild)(this.hbox25[this.buttonLock]));
			w15.Position = 4;
			w15.Expand = false;
			w15.Fill = false;
			this.vbox4.Add(this.hbox25);
			var w16 = ((Box.BoxChild)(this.vbox4[this.hbox25]));
			w16.Position = 1;
			w16.Expand = false;
			w16.Fill = false;
			// The inner box is 515x365 and is placed at 10,10 inside the 550x400 window. That
			// leaves a 25-pixel margin on the right and bottom (10+515=525, 10+365=375).
			this.vbox4.WidthRequest = 515;
			this.vbox4.HeightRequest = 365;
			this.WidthRequest = 550;
			this.HeightRequest = 400;


            // A Fixed container fills the whole window so the skin background can be painted
            // behind the layout.
            var fix = new Fixed();
            fix.WidthRequest = 550;
            fix.HeightRequest = 400;
            Add(fix);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, 550, 400);

            fix.Put(this.vbox4, 10, 10);
            

            // Button handlers are attached only after every widget exists.
            this.buttonClose.Clicked += OnButtonCloseClicked;
			this.buttonUnlock.Clicked += OnButtonUnlockClicked;
			this.buttonLock.Clicked += OnButtonLockClicked;
		}

		protected void OnTxtKeyIdTextChanged(object sender, EventArgs e)
		{
			// Whitespace-only text counts as empty. The lookup below compares the untrimmed text
			// exactly.
			if (txtKeyId.Text.Trim() != "") //se card nao for vazio e diferente e id
			{
				//verifica se kard ja existe.
				var c = _cardList.SingleOrDefault(a => a.KeyId == txtKeyId.Text);
				if (c != null)
				{
					// Only a stored record, with Id above zero, is adopted. A clone of it becomes
					// the working record and enables Unlock.
					if (c.Id > 0)
					{
						_card = c.Clone();
						txtDescription.Text = _card.Description;
						buttonUnlock.Sensitive = true;
					}
					else
					{
						CleanUp();
					}
				}
				else
				{
					CleanUp();
				}
			}
			else
			{
				CleanUp();
			}
		}

		/// <summary>
		/// The close button also calls this handler, passing null args, which is harmless because
		/// args is not read.
		/// </summary>
		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			if (_changes)
			{
				GlobalVars.GlobalListLockedCards = _cardControl.GetAll();
				var terminalControl = new TerminalProvider();
				terminalControl.NotifyTerminals_LockedCards();
			}

			Destroy();
		}

		protected void OnRowActivated(object o, RowActivatedArgs args)
		{
			// When the grid returns no selection, the form is reset through CleanUp instead.
			_card = _gridItems.GetSelectedDocument();
			if (_card != null)
			{
				txtKeyId.Text = _card.KeyId;
				txtDescription.Text = _card.Description;
				buttonUnlock.Sensitive = true;
				return;
			}

			CleanUp();
		}

		/// <summary>
		/// Resets only the working record and the description. The key text and the Unlock button
		/// state are left as they are.
		/// </summary>
		public void CleanUp()
		{
			_card = new LockedCardsBE();
			txtDescription.Text = "";
		}

		/// <summary>
		/// Re-queries the provider and disables Unlock, so a new selection or key match is needed
		/// before unlocking again.
		/// </summary>
		public void ReloadList()
		{
			_cardList = _cardControl.GetAll();
			_gridItems.ModifyList(_cardList);
			buttonUnlock.Sensitive = false;
		}


		protected void OnButtonLockClicked(XDctrButtonWT sender)
		{
			// A blank key ID is rejected with a warning before anything is saved.
			if (txtKeyId.Text.Trim() == "")
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13018));
				return;
			}

			// The card is looked up again by key in the provider, so an existing record is updated
			// rather than inserted twice. If nothing is found, the current working record is used.
			var c = _cardControl.Get(txtKeyId.Text);
			if (c != null)
			{
				_card = c.Clone();
			}

			// A lock date above MinValue means the card already carries a lock, so the user must
			// confirm re-locking. Answering No leaves everything unchanged.
			if (_card.LockedDate > DateTime.MinValue)
			{
				if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(6019)+" "+Language.Translate(14417)) == MessageDG.MessageResponse.No)
				{
					return;
				}
			}

			_card.KeyId = txtKeyId.Text;
			_card.Description = txtDescription.Text;
			_card.LockedDate = DateTime.Now;
			try
			{

				// A positive Id selects Update. A new record, with Id zero or below, is inserted.
				if (_card.Id > 0)
				{
					_cardControl.Update(_card);
				}
				else
				{
					_cardControl.Insert(_card);
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13019));
			}

			_changes = true;
			// Clearing the key text fires OnTxtKeyIdTextChanged, which calls CleanUp, so _card and
			// the description are reset too.
			txtKeyId.Text = "";
			ReloadList();
		}

		protected void OnButtonUnlockClicked(XDctrButtonWT sender)
		{
			// If no stored card is selected, the card is looked up by the typed key. A blank key
			// or an unknown key disables Unlock and stops.
			if (_card.Id <= 0)
			{
				if (txtKeyId.Text.Trim() == "")
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13018));
					buttonUnlock.Sensitive = false;
					
					return;
				}

				var c = _cardControl.Get(txtKeyId.Text);
				if (c == null)
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13020));
					buttonUnlock.Sensitive = false;
					return;
				}

				_card = c;
			}

			// The prompt is the translated question followed by the key ID and " ?". Only Yes
			// deletes the card and marks changes.
			if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(13021) + _card.KeyId + " ?") == MessageDG.MessageResponse.Yes)
			{
				_changes = true;
				_cardControl.Delete(_card);
				CleanUp();
				ReloadList();
			}
		}

		protected void OnButtonCloseClicked(XDctrButtonWT sender)
		{
			// Closing reuses the window-delete path, so the refresh and terminal notification
			// happen either way.
			OnDeleteEvent(this, null);
		}

		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			// Only a plain Entry qualifies, because the type check is exact.
			if (currentFocusedObject != null && currentFocusedObject.GetType() == typeof(Entry))
			{
				var entry = currentFocusedObject as Entry;

				// The key entry is recognised by the widget Name assigned in MyBuild.
				if (entry.Name.ToString().Equals("txtKeyId"))
				{
					var keyId = new XDctrNumericKeyboardWT(this, "Cartão", false, "");
					// The numeric pad's Run result is cast to double, and its string form replaces
					// the entry text.
					double keyIdRun = (double)keyId.Run();
					entry.Text = keyIdRun.ToString();
				}
				else
				{
					var entryT = currentFocusedObject as Entry;
					// The other entry is passed by reference to the text keyboard. ShowAll then
					// redisplays the window.
					new KeyboardWT(this, ref entryT, false, true);
					this.ShowAll();
				}
			}
		}

		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			// The button is disabled first, so only an Entry that really holds focus re-enables it
			// and becomes the keyboard target.
			keyboardButton.Sensitive = false;
			if (sender.GetType() == typeof(Entry) && (sender as Entry).IsFocus)
			{
				currentFocusedObject = sender;
				keyboardButton.Sensitive = true;
			}
		}
    }
}
