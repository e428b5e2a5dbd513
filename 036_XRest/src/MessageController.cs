/*
 * Builds and shows the application's modal message dialogs: information, error, exclamation and
 * success notes, yes/no and yes/no/cancel questions, a typed confirmation, a password entry, retry
 * prompts and a scrolling detail view. Each is drawn as a borderless box in a skin colour with
 * white text and buttons at fixed positions. Every Show method resets _returnValue, records the
 * dialog kind in DGType and pushes a new Dialog onto the static dialogStack, parented to the
 * current top so that messages nest. It then shows the dialog and, for blocking calls, returns
 * _returnValue once Run ends. The button handlers, which OnKeyPressEvent also calls according to
 * DGType, set the answer, destroy the dialog, pop the stack and lower the shared open-message
 * counter that each shown dialog raised.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public partial class MessageController
	{
		// The main window's auto-send timer is stopped while a message is shown and started again
		// after it (implemented in the main window's part of this class, MainWindow.PrintQueueAndDallasKey.cs).
		static partial void StopAutoSendTimer();
		static partial void ResetAutoSendTimer();

		/// <summary>
		/// Creates the shared controller lazily on the first call. Because the constructor also
		/// stores itself in _instance, any later new MessageController() replaces the instance
		/// returned here.
		/// </summary>
		public static MessageController GetInstance(){
			if(MessageController._instance == null){
				_instance = new MessageController();
			}
			return _instance;
		}

		/*The Windows Object that will display Messages*/
		Dialog win;
		/// <summary>
		/// Holds the answer of the most recent dialog. Each Show call resets it to NoResponse, and
		/// whichever button handler closes a dialog overwrites it, so it stays NoResponse if the
		/// dialog ends without a button. The win field above likewise always refers to the latest
		/// dialog built, not necessarily the one being answered.
		/// </summary>
		MessageController.MessageResponse _returnValue = MessageController.MessageResponse.NoResponse;
		/// <summary>
		/// Kind of the dialog most recently shown. OnKeyPressEvent reads it to decide which button
		/// a key acts as, so it must be set before the dialog receives key events. Only blocking
		/// MessageWindow calls restore the previous value afterwards.
		/// </summary>
		MessageController.MessageDGType DGType;
		/// <summary>
		/// Filled with the typed text only when the password dialog's OK button is pressed. It
		/// keeps that value until the next OK in a password dialog.
		/// </summary>
		public string PasswordHolder;
		/// <summary>
		/// True while a Retry/Cancel or Retry/OK dialog is running. A further retry request during
		/// that time is answered with Retry at once instead of opening a second dialog.
		/// </summary>
		private bool _onRetry;
		/// <summary>
		/// Text the user must type in the confirmation dialog before its Yes button appears.
		/// </summary>
		private string _confirmationString;
		/// <summary>
		/// Yes button that OnTxtConfirmationChanged adds once the typed text matches.
		/// </summary>
		private XDctrButtonWT _confirmationButton;
		/// <summary>
		/// Content area of the confirmation dialog. It is kept so the text-change handler can
		/// remove the entry and place the Yes button there.
		/// </summary>
		private Fixed _confirmationFix;
		/// <summary>
		/// On-screen keyboard opened together with the confirmation dialog. It is destroyed as soon
		/// as the typed text matches.
		/// </summary>
		private KeyboardWT keyboard;
		/// <summary>
		/// Static, so it is shared by every instance. It holds the open message dialogs with the
		/// newest on top; each new dialog takes the top as its parent, and each button handler pops
		/// one entry when a dialog closes.
		/// </summary>
		private static Stack<Dialog> dialogStack = new Stack<Dialog>();
		/// <summary>
		/// Check boxes created only when the confirmation dialog is asked for extra options. They
		/// are read through LockOpenCards and LockOpenCardsCustomers.
		/// </summary>
		public CheckButton CbLockOpenCards;
		public CheckButton CbLockOpenCardsCustomers;
		private static MessageController _instance;

		#region Public property
		/// <summary>
		/// False when the check box was never created, otherwise its checked state.
		/// </summary>
		public bool LockOpenCards
		{
			get
			{
				return CbLockOpenCards != null && CbLockOpenCards.Active;
			}
		}

		/// <summary>
		/// Follows the same rule as LockOpenCards, for the customers check box.
		/// </summary>
		public bool LockOpenCardsCustomers
		{
			get
			{
				return CbLockOpenCardsCustomers != null && CbLockOpenCardsCustomers.Active;
			}
		}
		#endregion

		/*Constructor*/
		public MessageController()
		{
			// Makes the newest instance the one that GetInstance returns.
			_instance = this;
		}

		#region Public Methods
		/// <summary>
		/// Blocks until OK is pressed and then returns Ok, with the entered text in PasswordHolder;
		/// if the dialog closes any other way the result is NoResponse. Unlike the other dialogs it
		/// uses a plain Gtk Button and a black Sans font, and OnKeyPressEvent has no case for
		/// PasswordInput.
		/// </summary>
		public MessageController.MessageResponse ShowPasswordInput(Window parentWindow, string title, string message) 
		{
			StopAutoSendTimer();
			_returnValue = MessageController.MessageResponse.NoResponse;
			DGType = MessageController.MessageDGType.PasswordInput;
			// When another message is already open, the new dialog is parented to it instead of to
			// the caller's window, so nested messages stack on top of one another.
			if(dialogStack.Count > 0)
			{
				parentWindow = dialogStack.Peek();
			}
			// DestroyWithParent ties this dialog's lifetime to its parent. win then points at the
			// new top of the stack.
			dialogStack.Push(new Dialog("", parentWindow, DialogFlags.DestroyWithParent));
			win = dialogStack.Peek();
			/* Define Window for Question Message Type*/
			win.KeyPressEvent += OnKeyPressEvent;
			win.WidthRequest = ViewUtils.scale(500);
			win.HeightRequest = ViewUtils.scaleHeight(300);
			win.Decorated = false;
			win.BorderWidth = 0;
			// Centres on the parent when there is one. With a null parent and an empty stack, the
			// dialog centres on the screen.
			if(parentWindow != null)
			{
				win.WindowPosition = WindowPosition.CenterOnParent;
			}
			else
			{
				win.WindowPosition = WindowPosition.CenterAlways;
			}
			// The default content box is removed so that the Fixed layout added below is the
			// window's only child.
			win.Remove(win.VBox);
			win.Modal = true;
			win.Resizable = false;
			win.TypeHint = Gdk.WindowTypeHint.Dialog;
			// Uses the possibly replaced parent, which keeps the dialog above the innermost open
			// message.
			win.TransientFor = parentWindow;

			Fixed fixGeneral = new Fixed();
			fixGeneral.WidthRequest = ViewUtils.scale(500);
			fixGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			win.Add(fixGeneral);

			// Password dialogs use the skin's question colour as their background.
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixGeneral, ViewUtils.scale(500), ViewUtils.scaleHeight(300), SkinUtilsUI.LoadedSkin.SkinMessage.QuestionColor);

			VBox vboxGeneral = new VBox(false, 0);
			vboxGeneral.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			vboxGeneral.BorderWidth = (uint) ViewUtils.scale(15);
			fixGeneral.Put(vboxGeneral, 0, 0);
			// Passing the application name as the title swaps in translated phrase 66.
			if (title == Constant.ApplicationName)
				title = Language.Translate(66);
			Gdk.Color colorLabelError = new Gdk.Color();
			Label labelTitleError = new Label(title);
			Pango.FontDescription fipLabelTitleError = Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(14).ToString());
			Gdk.Color.Parse("black", ref colorLabelError);
			labelTitleError.ModifyFont(fipLabelTitleError);
			labelTitleError.ModifyFg(StateType.Normal, colorLabelError);
			vboxGeneral.PackStart(labelTitleError, false, false, 5);

			Gdk.Color colorLabelContentError = new Gdk.Color();
			Gdk.Color.Parse("black", ref colorLabelContentError);
			Pango.FontDescription fipLabelContentError = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(11).ToString());
			Label labelMessageContentError = new Label(message);
			labelMessageContentError.ModifyFont(fipLabelContentError);
			labelMessageContentError.ModifyFg(StateType.Normal, colorLabelContentError);
			labelMessageContentError.Wrap = true;
			labelMessageContentError.WidthRequest = ViewUtils.scale(480);
			labelMessageContentError.HeightRequest = ViewUtils.scaleHeight(250);
			labelMessageContentError.SetPadding(0, 0);
			labelMessageContentError.SetAlignment(0f, 0f);
			vboxGeneral.PackStart(labelMessageContentError, true, true, 5);
			
			Button buttonOk;
			// Falls back to an untranslated caption when no Language is loaded.
			if(Language != null){
			   buttonOk = new Button(Language.Translate(20)+ " (ENTER)");
			}else{
				buttonOk = new Button("Ok (ENTER)");
			}
		   
			HBox hBoxTypePassword = new HBox();

			// Input is hidden behind '*' characters.
			Entry entryBox = new Entry();
			entryBox.HeightRequest = ViewUtils.scaleHeight(45);
			entryBox.WidthRequest = ViewUtils.scale(180);
			entryBox.InvisibleChar = '*';
			entryBox.Visibility = false;
			// Enables the keyboard button only while a Gtk.Entry actually holds focus, and
			// remembers that entry in _currentFocusedObject so the keyboard knows where to type.
			entryBox.FocusInEvent += (object sender, Gtk.FocusInEventArgs args) => { 
				_keyboardButton.Sensitive = false;
				if(sender.GetType() == typeof(Gtk.Entry) && (sender as Gtk.Entry).IsFocus)
				{
					_currentFocusedObject = sender;  
					_keyboardButton.Sensitive = true;
				}
			};
			hBoxTypePassword.PackStart(entryBox, false, false, 5);

			// Captured in a local so the handlers below act on this dialog even if a nested
			// message later changes the win field.
			Dialog passwordWin = win;
			_keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
			_keyboardButton.CanFocus = true;
			_keyboardButton.Name = "keyboardButton";
			_keyboardButton.Sensitive = false;
			// Opens the on-screen keyboard over this dialog for the remembered entry, passing it
			// by ref. A click while no entry has been focused does nothing.
			_keyboardButton.Clicked += delegate(XDctrButtonWT a) {
				if(_currentFocusedObject != null && _currentFocusedObject.GetType() == typeof(Gtk.Entry))
				{
					Gtk.Entry e = _currentFocusedObject as Gtk.Entry;
					KeyboardWT k = new KeyboardWT(passwordWin, ref e, false, true);
					passwordWin.ShowAll();
				}
			};
			hBoxTypePassword.PackStart (_keyboardButton, false, false, 5);

			// A non-focusable OK button cannot draw keyboard focus away from the password entry.
			buttonOk.CanFocus = false;
			buttonOk.HeightRequest = ViewUtils.scaleHeight(45);
			buttonOk.WidthRequest = ViewUtils.scale(180);
			hBoxTypePassword.PackEnd(buttonOk, false, false, 5);
			vboxGeneral.PackStart(hBoxTypePassword, false, false, 5);

			// Does the same bookkeeping as the shared button handlers: timer reset, result, stack
			// pop, destroy and counter decrement. It first copies the entry text into
			// PasswordHolder while the entry still exists.
			buttonOk.Clicked += (object a, EventArgs b) => { 
				ResetAutoSendTimer();
				PasswordHolder = entryBox.Text;
				this._returnValue = MessageController.MessageResponse.Ok;
				if(dialogStack.Count > 0)
				{
					dialogStack.Pop();
				}
				passwordWin.Destroy();
				DecrementCounter();
			};
			// Beeps if configured, counts the dialog as open and shows it. Run then drives a
			// nested main loop that returns once the OK handler destroys the dialog.
			this.NotifyWithSound();
			IncrementCounter();
			win.ShowAll();
			win.Modal = true;
			win.Run();

			return this._returnValue;
		}

		/// <summary>
		/// Entry last focused in the password dialog and the button that opens the on-screen
		/// keyboard for it. They are instance fields so the event handlers can share them.
		/// </summary>
		private object _currentFocusedObject;
		private XDctrButtonWT _keyboardButton;

		/// <summary>
		/// Blocking information message. Like the other MessageWindow wrappers it gets the default
		/// Exclamation kind, so Enter answers it with Ok just as the OK button does.
		/// </summary>
		public MessageController.MessageResponse ShowInfo(Window parentWindow, string title, string message)
		{
			return MessageWindow(parentWindow, title, message, SkinUtilsUI.LoadedSkin.SkinMessage.InformationColor);			
		}

		/* Displays an information message with OK Button. The message will not block the code execution, 
		 * so the controller will return inmediatly.
		 */
		public MessageController.MessageResponse ShowInfoNonBlocking(Window parentWindow, string title, string message)
		{
			// Returns NoResponse at once. A later OK click still sets _returnValue, destroys the
			// dialog and pops the stack, but no caller receives that answer.
			return MessageWindow(parentWindow, title, message, SkinUtilsUI.LoadedSkin.SkinMessage.InformationColor, false);			
		}
		
		/// <summary>
		/// Works like ShowInfo with the skin's error colour; its key behaviour is still that of the
		/// Exclamation kind.
		/// </summary>
		public MessageController.MessageResponse ShowError(Window parentWindow, string title, string message)
		{
			return MessageWindow(parentWindow, title, message, SkinUtilsUI.LoadedSkin.SkinMessage.ErrorColor);			
		}

		/// <summary>
		/// Non-blocking error message; it returns NoResponse immediately.
		/// </summary>
		public MessageController.MessageResponse ShowErrorNonBlocking(Window parentWindow, string title, string message)
		{
			return MessageWindow(parentWindow, title, message, SkinUtilsUI.LoadedSkin.SkinMessage.ErrorColor, false);	
		}
	
		/// <summary>
		/// Blocking message in the exclamation colour, answered with Ok.
		/// </summary>
		public MessageController.MessageResponse ShowExclamation(Window parentWindow, string title, string message)
		{
			return MessageWindow(parentWindow, title, message, SkinUtilsUI.LoadedSkin.SkinMessage.ExclamationColor);			
		}

		/// <summary>
		/// Uses the exclamation colour with the UnexistentBarcode kind. Escape or C close it with
		/// Ok, while Enter has no case for this kind in OnKeyPressEvent.
		/// </summary>
		public MessageController.MessageResponse ShowUnexistentBarcode(Window parentWindow, string title, string message)
		{
			return MessageWindow(parentWindow, title, message, SkinUtilsUI.LoadedSkin.SkinMessage.ExclamationColor, true, MessageController.MessageDGType.UnexistentBarcode);			
		}

		/// <summary>
		/// Non-blocking exclamation; it returns NoResponse immediately.
		/// </summary>
		public MessageController.MessageResponse ShowExclamationNonBlocking(Window parentWindow, string title, string message)
		{
			return MessageWindow(parentWindow, title, message, SkinUtilsUI.LoadedSkin.SkinMessage.ExclamationColor, false);
		}
		
		/// <summary>
		/// Uses the success colour, but the kind passed on is still Exclamation, so keys behave as
		/// for the other single-button messages.
		/// </summary>
		public MessageController.MessageResponse ShowSuccess(Window parentWindow, string title, string message)
		{
			return MessageWindow(parentWindow, title, message, SkinUtilsUI.LoadedSkin.SkinMessage.SuccessColor);			
		}

		/// <summary>
		/// Shared body for the single-button messages. Stopping the auto-send timer here and
		/// resetting it in ButtonOk_Click are both guarded by the same SolroMex licence check, so
		/// the two stay paired. With blocksCodeExecution false the dialog is shown without Run and
		/// NoResponse is returned at once, and DGType keeps dgType until another dialog sets it.
		/// </summary>
		MessageController.MessageResponse MessageWindow(Window parentWindow, string title, string message, Gdk.Color color, bool blocksCodeExecution = true, MessageDGType dgType = MessageController.MessageDGType.Exclamation)
		{
			if(SolroMex.ValidLicense || SolroMex.ValidLicenseVersion)
			{
				StopAutoSendTimer();
			}
			_returnValue = MessageController.MessageResponse.NoResponse;
			// Saved so that, after a nested blocking message closes, the outer dialog's key
			// mapping is restored.
			MessageController.MessageDGType previousType = DGType;
			DGType = dgType;
			if(dialogStack.Count > 0)
			{
				parentWindow = dialogStack.Peek();
			}
			dialogStack.Push(new Dialog("", parentWindow, DialogFlags.DestroyWithParent));
			win = dialogStack.Peek();
			win.KeyPressEvent += OnKeyPressEvent;
			win.WidthRequest = ViewUtils.scale(500);
			win.HeightRequest = ViewUtils.scaleHeight(300);
			win.Decorated = false;
			win.BorderWidth = 0;

			if(parentWindow != null)
			{
				win.WindowPosition =  WindowPosition.CenterOnParent;
			}
			else
			{
				win.WindowPosition = WindowPosition.CenterAlways;
			}
			win.Remove(win.VBox);
			win.Resizable = false;
			win.Modal = true;

			win.TypeHint = Gdk.WindowTypeHint.Dialog;
			win.TransientFor = parentWindow;

			Fixed fixGeneral = new Fixed();
			fixGeneral.WidthRequest = ViewUtils.scale(500);
			fixGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			win.Add(fixGeneral);

			SkinUtilsUI.Background.SetFixedBackgroundColor(fixGeneral, ViewUtils.scale(500), ViewUtils.scaleHeight(300), color);

			VBox vboxGeneral = new VBox(false, 0);
			vboxGeneral.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			vboxGeneral.Spacing = 0;
			fixGeneral.Put(vboxGeneral, 0, 0);

			// The title strip and the content area are stacked Fixed containers, and the labels
			// and button are placed at absolute scaled offsets inside them.
			Fixed fixTitle = new Fixed();
			fixTitle.HeightRequest = ViewUtils.scaleHeight(20); 
			fixTitle.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.Add(fixTitle);

			Fixed fixContent = new Fixed();
			fixContent.HeightRequest = ViewUtils.scaleHeight(280);
			fixContent.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.Add(fixContent);

			// An application-name title is swapped for phrase 63, or kept as it is when no
			// Language is loaded.
			if (title == Constant.ApplicationName)
			{
				if(Language != null){
					title = Language.Translate(63);
				}else{
					title = Constant.ApplicationName;
				}
			}
			Gdk.Color colorLabelError = new Gdk.Color();
			Label labelTitleError = new Label(title);
			// Text is forced to white over the skin colour, replacing the empty colour created
			// just above.
			colorLabelError = new Gdk.Color(255, 255, 255);
			SkinUtilsUI.Font.SetLabelFont(labelTitleError, true, SkinUtilsUI.Font.FontSize.H1);
			labelTitleError.ModifyFg(StateType.Normal, colorLabelError);
			labelTitleError.Wrap = false;
			labelTitleError.Xalign = 0;
			labelTitleError.WidthRequest = ViewUtils.scale(480);
			labelTitleError.HeightRequest = ViewUtils.scaleHeight(20);
			fixTitle.Put(labelTitleError, ViewUtils.scale(30), ViewUtils.scaleHeight(30) ); 
			
			Gdk.Color colorLabelContentError = new Gdk.Color();
			colorLabelContentError = new Gdk.Color(255, 255, 255);
			Label labelMessageContentError = new Label(message);
			SkinUtilsUI.Font.SetLabelFont(labelMessageContentError, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			labelMessageContentError.ModifyFg(StateType.Normal, colorLabelContentError);
			labelMessageContentError.Wrap = true;
			// Message text wraps within 380 scaled units, which leaves the right part of the
			// 500-wide box free for the OK button at x 420.
			labelMessageContentError.WidthRequest = ViewUtils.scale(380);
			labelMessageContentError.HeightRequest = ViewUtils.scaleHeight(250);
			labelMessageContentError.SetPadding(0, 0);
			labelMessageContentError.SetAlignment(0f, 0f);
			fixContent.Put(labelMessageContentError,  ViewUtils.scale(30),  ViewUtils.scaleHeight(50) ); 

			XDctrButtonWT buttonOk;
			// Prefers the skinned OK image, used only if the file exists and loads. A failed load
			// falls back to a plain Ok button, and a missing file also sets the caption to OK.
			if (System.IO.File.Exists(Constant.PathImageControls + "button_ok.png")) {
				Gdk.Pixbuf buttonOkImage = GTKViewUtils.GeneratePixbuf (Constant.PathImageControls + "button_ok.png", ViewUtils.scale (50), ViewUtils.scaleHeight (50));
				if (buttonOkImage != null) {
					buttonOk = new XDctrButtonWT (buttonOkImage);
				} else {
					buttonOk = new XDctrButtonWT (ButtonType.Ok);
				}
			} else {
				
				buttonOk = new XDctrButtonWT (ButtonType.Ok);
				buttonOk.Text = "OK";
			}
			
			buttonOk.WidthRequest = ViewUtils.scale(58);
			buttonOk.HeightRequest = ViewUtils.scaleHeight(58);
			buttonOk.CanFocus = false;
			fixContent.Put(buttonOk, ViewUtils.scale(420), ViewUtils.scaleHeight(200) ); 
			
			// ButtonOk_Click sets Ok, destroys this dialog and pops the stack.
			buttonOk.Clicked += ButtonOk_Click;
			
			this.NotifyWithSound();
			IncrementCounter();
			win.ShowAll();
			win.Modal = true;

			// Run blocks in a nested main loop until a handler destroys the dialog; only then is
			// the outer kind restored.
			if(blocksCodeExecution)
			{
				win.Run();
				DGType = previousType;
			}
			return this._returnValue;
		}
		
		/// <summary>
		/// Returns Yes or No from the buttons, or NoResponse if the dialog ends any other way.
		/// Enter maps to Yes, and Escape or C map to No.
		/// </summary>
		public MessageController.MessageResponse ShowQuestionYesNo(Window parentWindow, string title, string message) 
		{
			StopAutoSendTimer();
			_returnValue = MessageController.MessageResponse.NoResponse;
			DGType = MessageController.MessageDGType.QuestionYesNo;
			if(dialogStack.Count > 0)
			{
				parentWindow = dialogStack.Peek();
			}
			dialogStack.Push(new Dialog("", parentWindow, DialogFlags.DestroyWithParent));
			win = dialogStack.Peek();
			/* Define Window for Question Message Type*/
			win.KeyPressEvent += OnKeyPressEvent;
			win.WidthRequest = ViewUtils.scale(500);
			win.HeightRequest = ViewUtils.scaleHeight(300);
			win.Decorated = false;
			win.BorderWidth = 0;

			if(parentWindow != null)
			{
				win.WindowPosition =  WindowPosition.CenterOnParent;
			}
			else
			{
				win.WindowPosition = WindowPosition.CenterAlways;
			}
			win.Remove(win.VBox);
			win.Resizable = false;
			win.Modal = true;
			win.Resizable = false;
			win.TypeHint = Gdk.WindowTypeHint.Dialog;
			win.TransientFor = parentWindow;

			Fixed fixGeneral = new Fixed();
			fixGeneral.WidthRequest = ViewUtils.scale(500);
			fixGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			win.Add(fixGeneral);

			SkinUtilsUI.Background.SetFixedBackgroundColor(fixGeneral, ViewUtils.scale(500), ViewUtils.scaleHeight(300), SkinUtilsUI.LoadedSkin.SkinMessage.QuestionColor);

			VBox vboxGeneral = new VBox(false, 0);
			vboxGeneral.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			vboxGeneral.Spacing = 0;
			fixGeneral.Put(vboxGeneral, 0, 0);

			Fixed fixTitle = new Fixed();
			fixTitle.HeightRequest = ViewUtils.scaleHeight(20); 
			fixTitle.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.Add(fixTitle);

			Fixed fixContent = new Fixed();
			fixContent.HeightRequest = ViewUtils.scaleHeight(280);
			fixContent.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.Add(fixContent);

			// An application-name title is swapped for phrase 64 in this question.
			if (title == Constant.ApplicationName){
				if(Language != null){
					title = Language.Translate(64);
				}else{
					title = Constant.ApplicationName;
				}
			}

			Gdk.Color colorLabelError = new Gdk.Color();
			Label labelTitleError = new Label(title);
			colorLabelError = new Gdk.Color(255, 255, 255);
			SkinUtilsUI.Font.SetLabelFont(labelTitleError, true, SkinUtilsUI.Font.FontSize.H1);
			labelTitleError.ModifyFg(StateType.Normal, colorLabelError);
			labelTitleError.Wrap = false;	
			labelTitleError.Xalign = 0;
			labelTitleError.WidthRequest = ViewUtils.scale(480);
			labelTitleError.HeightRequest = ViewUtils.scaleHeight(20);
			fixTitle.Put(labelTitleError, ViewUtils.scale(30), ViewUtils.scaleHeight(30) ); 

			Gdk.Color colorLabelContentError = new Gdk.Color();
			colorLabelContentError = new Gdk.Color(255, 255, 255);
			Label labelMessageContentError = new Label(message);
			SkinUtilsUI.Font.SetLabelFont(labelMessageContentError, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			labelMessageContentError.ModifyFg(StateType.Normal, colorLabelContentError);
			labelMessageContentError.Wrap = true;
			labelMessageContentError.WidthRequest = ViewUtils.scale(380);
			labelMessageContentError.HeightRequest = ViewUtils.scaleHeight(250);
			labelMessageContentError.SetPadding(0, 0);
			labelMessageContentError.SetAlignment(0f, 0f);
			fixContent.Put(labelMessageContentError,  ViewUtils.scale(30),  ViewUtils.scaleHeight(50) ); 
			
			// Yes and No sit side by side at x 120 and 305, each 180 wide, within the 500-wide
			// box.
			XDctrButtonWT buttonYes = new XDctrButtonWT(ButtonType.Yes);
			buttonYes.CanFocus = false;
			buttonYes.HeightRequest = ViewUtils.scaleHeight(45);
			buttonYes.WidthRequest = ViewUtils.scale(180);
			fixContent.Put(buttonYes, ViewUtils.scale(120), ViewUtils.scaleHeight(220) ); 
			buttonYes.Clicked += ButtonYes_Click;

			XDctrButtonWT buttonNo = new XDctrButtonWT(ButtonType.No);
			buttonNo.CanFocus = false;
			buttonNo.HeightRequest = ViewUtils.scaleHeight(45);
			buttonNo.WidthRequest = ViewUtils.scale(180);
			fixContent.Put(buttonNo, ViewUtils.scale(305), ViewUtils.scaleHeight(220) ); 
			buttonNo.Clicked += ButtonNo_Click;
			
			this.NotifyWithSound();
			IncrementCounter();
			win.ShowAll();
			win.Modal = true;
			win.Run();

			return this._returnValue;
		}
		
		/// <summary>
		/// Three-way question that returns Yes, No or Cancel. The keys are Enter for Yes, N for No,
		/// and Escape or C for Cancel. Title, message and buttons are placed straight into
		/// fixGeneral without the VBox layout the other dialogs use.
		/// </summary>
		public MessageController.MessageResponse ShowQuestionYesNoCancel(Window parentWindow, string title, string message) 
		{
			StopAutoSendTimer();
			_returnValue = MessageController.MessageResponse.NoResponse;
			DGType = MessageController.MessageDGType.QuestionYesNoCancel;
			if(dialogStack.Count > 0)
			{
				parentWindow = dialogStack.Peek();
			}
			dialogStack.Push(new Dialog("", parentWindow, DialogFlags.DestroyWithParent));
			win = dialogStack.Peek();
			/* Define Window for Question Message Type*/
			win.KeyPressEvent += OnKeyPressEvent;
			win.WidthRequest = ViewUtils.scale(500);
			win.HeightRequest = ViewUtils.scaleHeight(300);
			win.Decorated = false;
			win.BorderWidth = 0;
			win.Resizable = false;
			if(parentWindow != null)
			{
				win.WindowPosition =  WindowPosition.CenterOnParent;
			}
			else
			{
				win.WindowPosition = WindowPosition.CenterAlways;
			}
			win.Remove(win.VBox);
			win.Modal = true;
			win.Resizable = false;
			win.TypeHint = Gdk.WindowTypeHint.Dialog;
			win.TransientFor = parentWindow;

			Fixed fixGeneral = new Fixed();
			fixGeneral.WidthRequest = ViewUtils.scale(500);
			fixGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			fixGeneral.Show();
			win.Add(fixGeneral);

			SkinUtilsUI.Background.SetFixedBackgroundColor(fixGeneral, ViewUtils.scale(500), ViewUtils.scaleHeight(300), SkinUtilsUI.LoadedSkin.SkinMessage.QuestionColor);

			// An application-name title becomes phrase 63, or stays as it is without a Language.
			if (title == Constant.ApplicationName){
				if(Language != null){
					title = Language.Translate(63);
				}else{
					title = Constant.ApplicationName;
				}
			}

			Gdk.Color colorLabelError = new Gdk.Color();
			Label labelTitleError = new Label(title);
			colorLabelError = new Gdk.Color(255, 255, 255);
			SkinUtilsUI.Font.SetLabelFont(labelTitleError, true, SkinUtilsUI.Font.FontSize.H1);
			labelTitleError.ModifyFg(StateType.Normal, colorLabelError);
			labelTitleError.Wrap = false;
			labelTitleError.Xalign = 0;
			labelTitleError.WidthRequest = ViewUtils.scale(480);
			labelTitleError.HeightRequest = ViewUtils.scaleHeight(20);
			fixGeneral.Put(labelTitleError, ViewUtils.scale(30), ViewUtils.scaleHeight(30) ); 
			
			Gdk.Color colorLabelContentError = new Gdk.Color();
			colorLabelContentError = new Gdk.Color(255, 255, 255);
			Label labelMessageContentError = new Label(message);
			SkinUtilsUI.Font.SetLabelFont(labelMessageContentError, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			labelMessageContentError.ModifyFg(StateType.Normal, colorLabelContentError);
			labelMessageContentError.Wrap = true;
			labelMessageContentError.WidthRequest = ViewUtils.scale(380);
			labelMessageContentError.HeightRequest = ViewUtils.scaleHeight(250);
			labelMessageContentError.SetPadding(0, 0);
			labelMessageContentError.SetAlignment(0f, 0f);
			// Pango markup is enabled only in this dialog, so characters such as '<' or '&' in the
			// message are read as markup.
			labelMessageContentError.UseMarkup = true;
			fixGeneral.Put(labelMessageContentError,  ViewUtils.scale(30),  ViewUtils.scaleHeight(50) ); 
			
			// Three 150-wide buttons at x 11, 170 and 330 fit inside the 500-wide box.
			XDctrButtonWT buttonYes = new XDctrButtonWT(ButtonType.Yes);
			buttonYes.CanFocus = false;
			buttonYes.HeightRequest = ViewUtils.scaleHeight(45);
			buttonYes.WidthRequest = ViewUtils.scale(150);
			fixGeneral.Put(buttonYes, ViewUtils.scale(11), ViewUtils.scaleHeight(220) ); 
			buttonYes.Clicked += ButtonYes_Click;

			XDctrButtonWT buttonNo = new XDctrButtonWT(ButtonType.No);
			buttonNo.CanFocus = false;
			buttonNo.HeightRequest = ViewUtils.scaleHeight(45);
			buttonNo.WidthRequest = ViewUtils.scale(150);
			fixGeneral.Put(buttonNo, ViewUtils.scale(170), ViewUtils.scaleHeight(220) ); 
			buttonNo.Clicked += ButtonNo_Click;

			// No is drawn as the Cancel kind (phrase 23, no); the third answer is the form's cancel (phrase 21).
			XDctrButtonWT buttonCancel = new XDctrButtonWT(ButtonType.CancelButton);
			buttonCancel.CanFocus = false;
			buttonCancel.HeightRequest = ViewUtils.scaleHeight(45);
			buttonCancel.WidthRequest = ViewUtils.scale(150);
			fixGeneral.Put(buttonCancel, ViewUtils.scale(330), ViewUtils.scaleHeight(220) ); 
			buttonCancel.Clicked += ButtonCancel_Click;
			
			this.NotifyWithSound();
			IncrementCounter();
			win.ShowAll();
			win.Modal = true;
			win.Run();

			return this._returnValue;
		}
		
		/// <summary>
		/// Yes/No question whose Yes button appears only after the user types confirmationString;
		/// until then only No exists. No key handler is attached at first, because
		/// OnTxtConfirmationChanged attaches OnKeyPressEvent only on a match; from then on Enter
		/// gives Yes and Escape or C give No. When showExtraOptions is true, two check boxes are
		/// added and can be read afterwards through the LockOpenCards properties.
		/// </summary>
		public MessageController.MessageResponse ShowQuestionYesNoWithConfirmation(Window parentWindow, string title, string message, string confirmationString, bool showExtraOptions) 
		{
			StopAutoSendTimer();
			_returnValue = MessageController.MessageResponse.NoResponse;
			DGType = MessageController.MessageDGType.QuestionYesNo;
			// Stored for OnTxtConfirmationChanged to compare against.
			this._confirmationString = confirmationString;
			if(dialogStack.Count > 0)
			{
				parentWindow = dialogStack.Peek();
			}
			dialogStack.Push(new Dialog("", parentWindow, DialogFlags.DestroyWithParent));
			win = dialogStack.Peek();
			/* Define Window for Question Message Type*/
			win.WidthRequest = ViewUtils.scale(500);
			win.HeightRequest = ViewUtils.scaleHeight(300);
			win.Decorated = false;
			win.BorderWidth = 0;
			
			if(parentWindow != null)
			{
				win.WindowPosition =  WindowPosition.CenterOnParent;
			}
			else
			{
				win.WindowPosition = WindowPosition.CenterAlways;
			}
			win.Remove(win.VBox);
			win.Resizable = false;
			win.Modal = true;
			win.TypeHint = Gdk.WindowTypeHint.Dialog;
			win.TransientFor = parentWindow;

			Fixed fixGeneral = new Fixed();
			fixGeneral.WidthRequest = ViewUtils.scale(500);
			fixGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			win.Add(fixGeneral);

			SkinUtilsUI.Background.SetFixedBackgroundColor(fixGeneral, ViewUtils.scale(500), ViewUtils.scaleHeight(300), SkinUtilsUI.LoadedSkin.SkinMessage.QuestionColor);

			VBox vboxGeneral = new VBox(false, 0);
			vboxGeneral.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			vboxGeneral.Spacing = 0;
			fixGeneral.Put(vboxGeneral, 0, 0);

			Fixed fixTitle = new Fixed();
			fixTitle.HeightRequest = ViewUtils.scaleHeight(20); 
			fixTitle.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.Add(fixTitle);

			Fixed fixContent = new Fixed();
			fixContent.HeightRequest = ViewUtils.scaleHeight(280);
			fixContent.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.Add(fixContent);

			if (title == Constant.ApplicationName)
				title = Language.Translate(63);

			Gdk.Color colorLabelError = new Gdk.Color();
			Label labelTitleError = new Label(title);
			colorLabelError = new Gdk.Color(255, 255, 255);
			SkinUtilsUI.Font.SetLabelFont(labelTitleError, true, SkinUtilsUI.Font.FontSize.H1);
			labelTitleError.ModifyFg(StateType.Normal, colorLabelError);
			labelTitleError.Wrap = false;
			labelTitleError.Xalign = 0;
			labelTitleError.WidthRequest = ViewUtils.scale(480);
			labelTitleError.HeightRequest = ViewUtils.scaleHeight(20);
			fixTitle.Put(labelTitleError, ViewUtils.scale(30), ViewUtils.scaleHeight(30) ); 
			
			Gdk.Color colorLabelContentError = new Gdk.Color();
			colorLabelContentError = new Gdk.Color(255, 255, 255);
			Label labelMessageContentError = new Label(message);
			SkinUtilsUI.Font.SetLabelFont(labelMessageContentError, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			labelMessageContentError.ModifyFg(StateType.Normal, colorLabelContentError);
			labelMessageContentError.Wrap = true;
			labelMessageContentError.WidthRequest = ViewUtils.scale(380);
			labelMessageContentError.HeightRequest = ViewUtils.scaleHeight(250);
			labelMessageContentError.SetPadding(0, 0);
			labelMessageContentError.SetAlignment(0f, 0f);
			fixContent.Put(labelMessageContentError,  ViewUtils.scale(30),  ViewUtils.scaleHeight(50) ); 

			// The entry starts empty and is checked against the confirmation text on every change.
			EntryXD txtConfirmation = new EntryXD ();
			txtConfirmation.WidthRequest = 80;
			txtConfirmation.Text = "";
			txtConfirmation.Changed += OnTxtConfirmationChanged;
			fixContent.Put (txtConfirmation, ViewUtils.scale (30), ViewUtils.scaleHeight (240));

			// Each call that asks for extra options creates new check boxes. Their captions get
			// the paragraph font through the Label that each CheckButton holds as its child.
			if(showExtraOptions)
			{
				CbLockOpenCards = new CheckButton(Language.Translate(42459));
				SkinUtilsUI.Font.SetLabelFont((Label)CbLockOpenCards.Child, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				CbLockOpenCardsCustomers = new CheckButton(Language.Translate(42460));
				SkinUtilsUI.Font.SetLabelFont((Label)CbLockOpenCardsCustomers.Child, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				fixContent.Put(CbLockOpenCards, ViewUtils.scale(30),  ViewUtils.scaleHeight(170) );
				fixContent.Put(CbLockOpenCardsCustomers, ViewUtils.scale(30),  ViewUtils.scaleHeight(190) ); 
			}

			// Kept so that the Yes button can be placed in this area later.
			_confirmationFix = fixContent;

			// No is the only answer button until the confirmation matches.
			XDctrButtonWT buttonNo = new XDctrButtonWT(ButtonType.No);
			buttonNo.CanFocus = false;
			buttonNo.HeightRequest = ViewUtils.scaleHeight(45);
			buttonNo.WidthRequest = ViewUtils.scale(180);
			fixContent.Put(buttonNo, ViewUtils.scale(305), ViewUtils.scaleHeight(220) ); 
			buttonNo.Clicked += ButtonNo_Click;
			
			this.NotifyWithSound();
			IncrementCounter();
			win.Modal = true;
			// Reads the dialog's position and moves it 100 pixels up before showing it. The
			// on-screen keyboard is then opened for the confirmation entry, passed by ref.
			int pointX;
			int pointY;
			win.GetPosition(out pointX, out pointY);
			win.Move(pointX, pointY-100);
			win.ShowAll();
			keyboard = new KeyboardWT(win, ref txtConfirmation, false);
			keyboard.ShowAll();
			// Blocks until No is pressed or, after a match, Yes.
			win.Run();

			return this._returnValue;
		}

		/// <summary>
		/// Compares the text after trimming and upper-casing both sides, so with confirmationString
		/// "Delete" the input " delete " matches while "delet" does not. On a match it removes the
		/// entry and destroys the keyboard. It then places a Yes button at x 120 beside No and
		/// attaches the key handler.
		/// </summary>
		public void OnTxtConfirmationChanged(object sender, EventArgs e){
			EntryXD txtConfirmation = (EntryXD) sender;
			if (txtConfirmation.Text.Trim ().ToUpper () == this._confirmationString.Trim ().ToUpper ()) {
				_confirmationFix.Remove (txtConfirmation);
				if (keyboard != null) {
					keyboard.Destroy ();
				}
				_confirmationButton = new XDctrButtonWT(ButtonType.Yes);
				_confirmationButton.CanFocus = false;
				_confirmationButton.HeightRequest = ViewUtils.scaleHeight(45);
				_confirmationButton.WidthRequest = ViewUtils.scale(180);
				this._confirmationFix.Put(_confirmationButton, ViewUtils.scale(120), ViewUtils.scaleHeight(220) ); 
				this._confirmationFix.ShowAll();
				_confirmationButton.Clicked += ButtonYes_Click;
				// Attaching the handler here is what makes Enter and Escape work; before a match
				// the dialog ignores keys.
				win.KeyPressEvent += OnKeyPressEvent;
			}
		}

		/// <summary>
		/// Two-button question that returns Yes or No with its own captions. The left button is a
		/// Cancel-kind button relabelled with phrase 4248 but answers Yes, and the right button
		/// uses the default ButtonType with phrase 2048 and answers No. Enter gives Yes, and Escape
		/// or C give No.
		/// </summary>
		public MessageController.MessageResponse ShowFDIAMessage(Window parentWindow, string title, string message) 
		{
			StopAutoSendTimer();
			_returnValue = MessageController.MessageResponse.NoResponse;
			DGType = MessageController.MessageDGType.FDIAMessage;
			if(dialogStack.Count > 0)
			{
				parentWindow = dialogStack.Peek();
			}
			dialogStack.Push(new Dialog("", parentWindow, DialogFlags.DestroyWithParent));
			win = dialogStack.Peek();
			/* Define Window for Question Message Type*/
			win.KeyPressEvent += OnKeyPressEvent;
			win.WidthRequest = ViewUtils.scale(500);
			win.HeightRequest = ViewUtils.scaleHeight(300);
			win.Decorated = false;
			win.Resizable = false;
			win.BorderWidth = 0;
			win.Remove(win.VBox);
			if(parentWindow != null)
			{
				win.WindowPosition =  WindowPosition.CenterOnParent;
			}
			else
			{
				win.WindowPosition = WindowPosition.CenterAlways;
			}
			win.TypeHint = Gdk.WindowTypeHint.Dialog;
			win.TransientFor = parentWindow;
			win.Modal = true;

			Fixed fixGeneral = new Fixed();
			fixGeneral.WidthRequest = ViewUtils.scale(500);
			fixGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			win.Add(fixGeneral);

			SkinUtilsUI.Background.SetFixedBackgroundColor(fixGeneral, ViewUtils.scale(500), ViewUtils.scaleHeight(300), SkinUtilsUI.LoadedSkin.SkinMessage.QuestionColor);

			VBox vboxGeneral = new VBox(false, 0);
			vboxGeneral.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.HeightRequest = ViewUtils.scaleHeight(300);
			vboxGeneral.Spacing = 0;
			fixGeneral.Put(vboxGeneral, 0, 0);

			Fixed fixTitle = new Fixed();
			fixTitle.HeightRequest = ViewUtils.scaleHeight(20); 
			fixTitle.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.Add(fixTitle);

			Fixed fixContent = new Fixed();
			fixContent.HeightRequest = ViewUtils.scaleHeight(280);
			fixContent.WidthRequest = ViewUtils.scale(500);
			vboxGeneral.Add(fixContent);

			// An application-name title is swapped for phrase 63.
			if (title == Constant.ApplicationName)
				title = Language.Translate(63);
			Gdk.Color colorLabelError = new Gdk.Color();
			Label labelTitleError = new Label(title);
			colorLabelError = new Gdk.Color(255, 255, 255);
			SkinUtilsUI.Font.SetLabelFont(labelTitleError, true, SkinUtilsUI.Font.FontSize.H1);
			labelTitleError.ModifyFg(StateType.Normal, colorLabelError);
			labelTitleError.Wrap = false;
			labelTitleError.Xalign = 0;
			labelTitleError.WidthRequest = ViewUtils.scale(480);
			labelTitleError.HeightRequest = ViewUtils.scaleHeight(20);
			fixTitle.Put(labelTitleError, ViewUtils.scale(30), ViewUtils.scaleHeight(30) ); 
			
			Gdk.Color colorLabelContentError = new Gdk.Color();
			colorLabelContentError = new Gdk.Color(255, 255, 255);
			Label labelMessageContentError = new Label(message);
			SkinUtilsUI.Font.SetLabelFont(labelMessageContentError, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			labelMessageContentError.ModifyFg(StateType.Normal, colorLabelContentError);
			labelMessageContentError.Wrap = true;
			labelMessageContentError.WidthRequest = ViewUtils.scale(380);
			labelMessageContentError.HeightRequest = ViewUtils.scaleHeight(250);
			labelMessageContentError.SetPadding(0, 0);
			labelMessageContentError.SetAlignment(0f, 0f);
			fixContent.Put(labelMessageContentError,  ViewUtils.scale(30),  ViewUtils.scaleHeight(50) ); 
			
			XDctrButtonWT buttonYes = new XDctrButtonWT(ButtonType.Cancel);
			buttonYes.Text = Language.Translate(4248) ;
			buttonYes.CanFocus = false;
			buttonYes.HeightRequest = ViewUtils.scaleHeight(45);
			buttonYes.WidthRequest = ViewUtils.scale(180);
			fixContent.Put(buttonYes, ViewUtils.scale(120), ViewUtils.scaleHeight(220) ); 
			buttonYes.Clicked += ButtonYes_Click;


			XDctrButtonWT buttonNo = new XDctrButtonWT(default(ButtonType));
			buttonNo.Text = Language.Translate(2048) ;
			buttonNo.CanFocus = false;
			buttonNo.HeightRequest = ViewUtils.scaleHeight(45);
			buttonNo.WidthRequest = ViewUtils.scale(180);
			fixContent.Put(buttonNo, ViewUtils.scale(305), ViewUtils.scaleHeight(220) ); 
			buttonNo.Clicked += ButtonNo_Click;
			
			this.NotifyWithSound();
			IncrementCounter();
			win.ShowAll();
			win.Run();

			return this._returnValue;
		}

		/// <summary>
		/// Returns Retry or Cancel; Enter or R give Retry, and Escape or C give Cancel. _onRetry is
		/// shared with ShowQuestionRetryOk, so while either retry dialog is open any further retry
		/// call returns Retry without showing anything.
		/// </summary>
		public MessageController.MessageResponse ShowQuestionRetryCancel(Window parentWindow, string title, string message)
		{
			StopAutoSendTimer();
			_returnValue = MessageController.MessageResponse.NoResponse;
			DGType = MessageController.MessageDGType.QuestionRetryCancel;
			// For example, the first call finds _onRetry false and shows the dialog, while a
			// second call made before the first closes finds it true and returns Retry at once.
			if (!this._onRetry) 
			{
				this._onRetry = true;
				if(dialogStack.Count > 0)
				{
					parentWindow = dialogStack.Peek();
				}
				dialogStack.Push(new Dialog("", parentWindow, DialogFlags.DestroyWithParent));
				win = dialogStack.Peek();
				/* Define Window for Question Message Type*/
				win.KeyPressEvent += OnKeyPressEvent;
				win.WidthRequest = ViewUtils.scale(500);
				win.HeightRequest = ViewUtils.scaleHeight(300);
				win.Decorated = false;
				win.Resizable = false;
				win.BorderWidth = 0;
				if(parentWindow != null)
				{
					win.WindowPosition =  WindowPosition.CenterOnParent;
				}
				else
				{
					win.WindowPosition = WindowPosition.CenterAlways;
				}
				win.Remove(win.VBox);
				win.Modal = true;
				win.TypeHint = Gdk.WindowTypeHint.Dialog;
				win.TransientFor = parentWindow;

				Fixed fixGeneral = new Fixed();
				fixGeneral.WidthRequest = ViewUtils.scale(500);
				fixGeneral.HeightRequest = ViewUtils.scaleHeight(300);
				win.Add(fixGeneral);

				SkinUtilsUI.Background.SetFixedBackgroundColor(fixGeneral, ViewUtils.scale(500), ViewUtils.scaleHeight(300), SkinUtilsUI.LoadedSkin.SkinMessage.QuestionColor);

				VBox vboxGeneral = new VBox(false, 0);
				vboxGeneral.WidthRequest = ViewUtils.scale(500);
				vboxGeneral.HeightRequest = ViewUtils.scaleHeight(300);
				vboxGeneral.Spacing = 0;
				fixGeneral.Put(vboxGeneral, 0, 0);

				Fixed fixTitle = new Fixed();
				fixTitle.HeightRequest = ViewUtils.scaleHeight(20); 
				fixTitle.WidthRequest = ViewUtils.scale(500);
				vboxGeneral.Add(fixTitle);

				Fixed fixContent = new Fixed();
				fixContent.HeightRequest = ViewUtils.scaleHeight(280);
				fixContent.WidthRequest = ViewUtils.scale(500);
				vboxGeneral.Add(fixContent);

				if (title == Constant.ApplicationName)
					title = Language.Translate(63);
				Gdk.Color colorLabelError = new Gdk.Color();
				Label labelTitleError = new Label(title);
				colorLabelError = new Gdk.Color(255, 255, 255);
				SkinUtilsUI.Font.SetLabelFont(labelTitleError, true, SkinUtilsUI.Font.FontSize.H1);
				labelTitleError.ModifyFg(StateType.Normal, colorLabelError);
				labelTitleError.Wrap = false;
				labelTitleError.Xalign = 0;
				labelTitleError.WidthRequest = ViewUtils.scale(480);
				labelTitleError.HeightRequest = ViewUtils.scaleHeight(20);
				fixTitle.Put(labelTitleError, ViewUtils.scale(30), ViewUtils.scaleHeight(30) ); 
				
				Gdk.Color colorLabelContentError = new Gdk.Color();
				colorLabelContentError = new Gdk.Color(255, 255, 255);
				Label labelMessageContentError = new Label(message);
				SkinUtilsUI.Font.SetLabelFont(labelMessageContentError, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				labelMessageContentError.ModifyFg(StateType.Normal, colorLabelContentError);
				labelMessageContentError.Wrap = true;
				labelMessageContentError.WidthRequest = ViewUtils.scale(380);
				labelMessageContentError.HeightRequest = ViewUtils.scaleHeight(250);
				labelMessageContentError.SetPadding(0, 0);
				labelMessageContentError.SetAlignment(0f, 0f);
				fixContent.Put(labelMessageContentError,  ViewUtils.scale(30),  ViewUtils.scaleHeight(50) ); 
				
				// The Retry button has no ButtonType; its caption is phrase 24.
				XDctrButtonWT buttonRetry = new XDctrButtonWT();
				buttonRetry.Text = Language.Translate(24) ;
				buttonRetry.CanFocus = false;
				buttonRetry.HeightRequest = ViewUtils.scaleHeight(45);
				buttonRetry.WidthRequest = ViewUtils.scale(180);
				fixContent.Put(buttonRetry, ViewUtils.scale(120), ViewUtils.scaleHeight(220) ); 
				buttonRetry.Clicked += ButtonRetry_Click;

				XDctrButtonWT buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
				buttonCancel.CanFocus = false;
				buttonCancel.HeightRequest = ViewUtils.scaleHeight(45);
				buttonCancel.WidthRequest = ViewUtils.scale(180);
				fixContent.Put(buttonCancel, ViewUtils.scale(305), ViewUtils.scaleHeight(220) ); 
				buttonCancel.Clicked += ButtonCancel_Click;
				
				this.NotifyWithSound();
				IncrementCounter();
				win.ShowAll();
				win.Modal = true;
				win.Run();
				// Cleared only after Run returns, so re-entry is blocked for the whole time the
				// dialog is open.
				this._onRetry = false;
			} 
			else 
			{
				this._returnValue = MessageController.MessageResponse.Retry;
			}

			return this._returnValue;
		}

		/// <summary>
		/// Uses the same re-entry guard as ShowQuestionRetryCancel and shares _onRetry with it; it
		/// answers Retry or Ok. OnKeyPressEvent has no case for QuestionRetryOk, so only the
		/// buttons answer this dialog.
		/// </summary>
		public MessageController.MessageResponse ShowQuestionRetryOk(Window parentWindow, string title, string message)
		{
			StopAutoSendTimer();
			_returnValue = MessageController.MessageResponse.NoResponse;
			DGType = MessageController.MessageDGType.QuestionRetryOk;
			if (!this._onRetry) 
			{
				this._onRetry = true;
				if(dialogStack.Count > 0)
				{
					parentWindow = dialogStack.Peek();
				}
				dialogStack.Push(new Dialog("", parentWindow, DialogFlags.DestroyWithParent));
				win = dialogStack.Peek();
				/* Define Window for Question Message Type*/
				win.KeyPressEvent += OnKeyPressEvent;
				win.WidthRequest = ViewUtils.scale(500);
				win.HeightRequest = ViewUtils.scaleHeight(300);
				win.Decorated = false;
				win.Resizable = false;
				win.BorderWidth = 0;
				if(parentWindow != null)
				{
					win.WindowPosition =  WindowPosition.CenterOnParent;
				}
				else
				{
					win.WindowPosition = WindowPosition.CenterAlways;
				}
				win.Remove(win.VBox);
				win.Modal = true;
				win.TypeHint = Gdk.WindowTypeHint.Dialog;
				win.TransientFor = parentWindow;

				Fixed fixGeneral = new Fixed();
				fixGeneral.WidthRequest = ViewUtils.scale(500);
				fixGeneral.HeightRequest = ViewUtils.scaleHeight(300);
				win.Add(fixGeneral);

				SkinUtilsUI.Background.SetFixedBackgroundColor(fixGeneral, ViewUtils.scale(500), ViewUtils.scaleHeight(300), SkinUtilsUI.LoadedSkin.SkinMessage.QuestionColor);

				VBox vboxGeneral = new VBox(false, 0);
				vboxGeneral.WidthRequest = ViewUtils.scale(500);
				vboxGeneral.HeightRequest = ViewUtils.scaleHeight(300);
				vboxGeneral.Spacing = 0;
				fixGeneral.Put(vboxGeneral, 0, 0);

				Fixed fixTitle = new Fixed();
				fixTitle.HeightRequest = ViewUtils.scaleHeight(20); 
				fixTitle.WidthRequest = ViewUtils.scale(500);
				vboxGeneral.Add(fixTitle);

				Fixed fixContent = new Fixed();
				fixContent.HeightRequest = ViewUtils.scaleHeight(280);
				fixContent.WidthRequest = ViewUtils.scale(500);
				vboxGeneral.Add(fixContent);

				if (title == Constant.ApplicationName)
					title = Language.Translate(63);
				Gdk.Color colorLabelError = new Gdk.Color();
				Label labelTitleError = new Label(title);
				colorLabelError = new Gdk.Color(255, 255, 255);
				SkinUtilsUI.Font.SetLabelFont(labelTitleError, true, SkinUtilsUI.Font.FontSize.H1);
				labelTitleError.ModifyFg(StateType.Normal, colorLabelError);
				labelTitleError.Wrap = false;
				labelTitleError.Xalign = 0;
				labelTitleError.WidthRequest = ViewUtils.scale(480);
				labelTitleError.HeightRequest = ViewUtils.scaleHeight(20);
				fixTitle.Put(labelTitleError, ViewUtils.scale(30), ViewUtils.scaleHeight(30) ); 
				
				Gdk.Color colorLabelContentError = new Gdk.Color();
				colorLabelContentError = new Gdk.Color(255, 255, 255);
				Label labelMessageContentError = new Label(message);
				SkinUtilsUI.Font.SetLabelFont(labelMessageContentError, false, SkinUtilsUI.Font.FontSize.Paragraph1);
				labelMessageContentError.ModifyFg(StateType.Normal, colorLabelContentError);
				labelMessageContentError.Wrap = true;
				labelMessageContentError.WidthRequest = ViewUtils.scale(380);
				labelMessageContentError.HeightRequest = ViewUtils.scaleHeight(250);
				labelMessageContentError.SetPadding(0, 0);
				labelMessageContentError.SetAlignment(0f, 0f);
				fixContent.Put(labelMessageContentError,  ViewUtils.scale(30),  ViewUtils.scaleHeight(50) ); 
				
				XDctrButtonWT buttonRetry = new XDctrButtonWT();
				buttonRetry.Text = Language.Translate(24) ;
				buttonRetry.CanFocus = false;
				buttonRetry.HeightRequest = ViewUtils.scaleHeight(45);
				buttonRetry.WidthRequest = ViewUtils.scale(180);
				fixContent.Put(buttonRetry, ViewUtils.scale(120), ViewUtils.scaleHeight(220) ); 
				buttonRetry.Clicked += ButtonRetry_Click;

				// This button answers through ButtonOk_Click, whose timer reset depends on the
				// licence check.
				XDctrButtonWT buttonOk = new XDctrButtonWT(default(ButtonType));
				buttonOk.CanFocus = false;
				buttonOk.HeightRequest = ViewUtils.scaleHeight(45);
				buttonOk.WidthRequest = ViewUtils.scale(180);
				fixContent.Put(buttonOk, ViewUtils.scale(305), ViewUtils.scaleHeight(220) ); 
				buttonOk.Clicked += ButtonOk_Click;
				
				this.NotifyWithSound();
				IncrementCounter();
				win.ShowAll();
				win.Modal = true;
				win.Run();
				this._onRetry = false;
			} 
			else 
			{
				this._returnValue = MessageController.MessageResponse.Retry;
			}

			return this._returnValue;
		}

		/// <summary>
		/// Larger 550 by 400 dialog in the information colour, meant for long text. The message
		/// goes into a read-only TextView inside a scrolled area of 499 by 245, with OK at the
		/// lower right. Its kind is Exclamation, so Enter closes it with Ok.
		/// </summary>
		public MessageController.MessageResponse ShowDetailedMessage(Window parentWindow, string title, string message)
		{
			StopAutoSendTimer();
			_returnValue = MessageController.MessageResponse.NoResponse;
			DGType = MessageController.MessageDGType.Exclamation;
			if(dialogStack.Count > 0)
			{
				parentWindow = dialogStack.Peek();
			}
			dialogStack.Push(new Dialog("", parentWindow, DialogFlags.DestroyWithParent));
			win = dialogStack.Peek();
			win.KeyPressEvent += OnKeyPressEvent;
			win.WidthRequest = ViewUtils.scale(550);
			win.HeightRequest = ViewUtils.scaleHeight(400);
			win.Decorated = false;
			win.BorderWidth = 0;
			if(parentWindow != null)
			{
				win.WindowPosition =  WindowPosition.CenterOnParent;
			}
			else
			{
				win.WindowPosition = WindowPosition.CenterAlways;
			}
			win.Remove(win.VBox);
			win.Modal = true;
			win.Resizable = false;
			win.TypeHint = Gdk.WindowTypeHint.Dialog;
			win.TransientFor = parentWindow;

			Fixed fixGeneral = new Fixed();
			fixGeneral.WidthRequest = ViewUtils.scale(550);
			fixGeneral.HeightRequest = ViewUtils.scaleHeight(400);
			win.Add(fixGeneral);

			SkinUtilsUI.Background.SetFixedBackgroundColor(fixGeneral, ViewUtils.scale(550), ViewUtils.scaleHeight(400), SkinUtilsUI.LoadedSkin.SkinMessage.InformationColor);

			VBox vboxGeneral = new VBox(false, 0);
			vboxGeneral.WidthRequest = ViewUtils.scale(550);
			vboxGeneral.HeightRequest = ViewUtils.scaleHeight(400);
			vboxGeneral.Spacing = 0;
			fixGeneral.Put(vboxGeneral, 0, 0);

			Fixed fixTitle = new Fixed();
			fixTitle.HeightRequest = ViewUtils.scaleHeight(20); 
			fixTitle.WidthRequest = ViewUtils.scale(550);
			vboxGeneral.Add(fixTitle);

			Fixed fixContent = new Fixed();
			fixContent.HeightRequest = ViewUtils.scaleHeight(380);
			fixContent.WidthRequest = ViewUtils.scale(550);
			vboxGeneral.Add(fixContent);

			// An application-name title becomes phrase 63, or stays as it is without a Language.
			if (title == Constant.ApplicationName)
			{
				if(Language != null){
				title = Language.Translate(63);
				}else{
					title = Constant.ApplicationName;
				}
			}

			Gdk.Color colorLabelError = new Gdk.Color();
			Label labelTitleError = new Label(title);
			  colorLabelError = new Gdk.Color(255, 255, 255);
			SkinUtilsUI.Font.SetLabelFont(labelTitleError, true, SkinUtilsUI.Font.FontSize.H1);
			labelTitleError.ModifyFg(StateType.Normal, colorLabelError);
			labelTitleError.Wrap = false;
			labelTitleError.Xalign = 0;
			labelTitleError.WidthRequest = ViewUtils.scale(499);
			labelTitleError.HeightRequest = ViewUtils.scaleHeight(20);
			fixTitle.Put(labelTitleError, ViewUtils.scale(30), ViewUtils.scaleHeight(30) ); 

			// The cursor is hidden and editing is off, so the text can be scrolled but not
			// changed.
			TextView tvDetailedMessage = new TextView();
			tvDetailedMessage.Buffer.Text = message;
			tvDetailedMessage.CursorVisible = false;
			tvDetailedMessage.Editable = false;
			tvDetailedMessage.Justification = Justification.Left;
			
			// The scrolled area lets text longer than the box be read without the dialog growing.
			ScrolledWindow sw = new ScrolledWindow();
			sw.WidthRequest = ViewUtils.scale(499);
			sw.HeightRequest = ViewUtils.scaleHeight(245);
			sw.AddWithViewport(tvDetailedMessage);
			fixContent.Put(sw,  ViewUtils.scale(30),  ViewUtils.scaleHeight(50) ); 

			XDctrButtonWT buttonOk = new XDctrButtonWT(GTKViewUtils.GeneratePixbuf (Constant.PathImageControls + "button_ok.png", ViewUtils.scale(50), ViewUtils.scaleHeight(50)));
			buttonOk.WidthRequest = ViewUtils.scale(58);
			buttonOk.HeightRequest = ViewUtils.scaleHeight(58);
			buttonOk.CanFocus = false;
			fixContent.Put(buttonOk, ViewUtils.scale(470), ViewUtils.scaleHeight(300) ); 
			
			buttonOk.Clicked += ButtonOk_Click;
			
			this.NotifyWithSound();
			IncrementCounter();
			win.ShowAll(); 
			win.Modal = true;
			win.Run();

			return this._returnValue;
		}

		#endregion

		/// <summary>
		/// Runs before the default handlers (ConnectBefore) and routes keys to the same handlers
		/// the buttons use, chosen by DGType. The sender is the dialog itself, whose Toplevel is
		/// the dialog, so the handlers destroy it. For example, with DGType QuestionYesNoCancel the
		/// key n calls ButtonNo_Click, which returns No. Kinds without a case, such as
		/// PasswordInput and QuestionRetryOk, ignore every key.
		/// </summary>
		[GLib.ConnectBeforeAttribute]
		void OnKeyPressEvent (object o, KeyPressEventArgs args)
		{
			Gdk.Key key = args.Event.Key;
			switch(key)
			{
			// Escape and C are the cancel keys. They give Cancel where that answer exists,
			// otherwise No, or Ok for the barcode message.
			case Gdk.Key.Escape:
			case Gdk.Key.C:
			case Gdk.Key.c:
				if(DGType == MessageController.MessageDGType.QuestionRetryCancel || DGType == MessageController.MessageDGType.QuestionYesNoCancel)
				{
					this.ButtonCancel_Click(o);
				}
				else if(DGType == MessageController.MessageDGType.FDIAMessage || DGType == MessageController.MessageDGType.QuestionYesNo)
				{
					this.ButtonNo_Click(o);
				}
				else if(DGType == MessageController.MessageDGType.UnexistentBarcode)
				{
					this.ButtonOk_Click(o);
				}
				break;
			// Enter gives Retry for retry questions, Yes for yes/no kinds and Ok for single-button
			// messages.
			case Gdk.Key.Return:
			case Gdk.Key.KP_Enter:
				if(DGType == MessageController.MessageDGType.QuestionRetryCancel){
					this.ButtonRetry_Click(o);
				}
				else if (DGType == MessageController.MessageDGType.QuestionYesNoCancel || DGType == MessageController.MessageDGType.FDIAMessage || DGType == MessageController.MessageDGType.QuestionYesNo || DGType == MessageController.MessageDGType.Success)
				{
					this.ButtonYes_Click(o);
				}
				else if (DGType == MessageController.MessageDGType.Error || DGType == MessageController.MessageDGType.Info || DGType == MessageController.MessageDGType.Exclamation)
				{
					this.ButtonOk_Click(o);
				}
				break;
			// R works only in the Retry/Cancel dialog.
			case Gdk.Key.R:
			case Gdk.Key.r:
				if(DGType == MessageController.MessageDGType.QuestionRetryCancel){
					this.ButtonRetry_Click(o);
				}
				break;
			// N works only in the three-way question; in a plain yes/no dialog it does nothing.
			case Gdk.Key.N:
			case Gdk.Key.n:
				if(DGType == MessageController.MessageDGType.QuestionYesNoCancel)
				{
					this.ButtonNo_Click(o);
				}
				break;
			}
		}

		#region Buttons Handlers
		/// <summary>
		/// Shared close path for all the handlers below. It stores the answer and hides and
		/// destroys the clicked widget's toplevel dialog, which ends Run. It then pops one stack
		/// entry and lowers the open-message counter. Here the timer reset is guarded by the
		/// licence check, matching the stop in MessageWindow.
		/// </summary>
		private void ButtonOk_Click(object obj)
		{
			if(SolroMex.ValidLicense || SolroMex.ValidLicenseVersion)
			{
				ResetAutoSendTimer();
			}	
			// Set before the dialog is destroyed, so the caller blocked in Run reads Ok as soon as
			// it resumes.
			this._returnValue = MessageController.MessageResponse.Ok;
			((Widget)obj).Toplevel.HideAll();
			((Widget)obj).Toplevel.Destroy();
			// Pops the top entry, which is this dialog when messages close in nesting order. The
			// Count check avoids the exception that Stack.Pop throws on an empty stack.
			if(dialogStack.Count > 0)
			{
				dialogStack.Pop();
			}
			DecrementCounter();
		}
		
		/// <summary>
		/// Same close path with the Yes answer and an unconditional timer reset.
		/// </summary>
		private void ButtonYes_Click(object obj)
		{
			ResetAutoSendTimer();
			this._returnValue = MessageController.MessageResponse.Yes;
			((Widget)obj).Toplevel.HideAll();
			((Widget)obj).Toplevel.Destroy();
			if(dialogStack.Count > 0)
			{
				dialogStack.Pop();
			}
			DecrementCounter();
		}
		
		/// <summary>
		/// Same close path with the No answer.
		/// </summary>
		private void ButtonNo_Click(object obj)
		{
			ResetAutoSendTimer();
			this._returnValue = MessageController.MessageResponse.No;
			((Widget)obj).Toplevel.HideAll();
			((Widget)obj).Toplevel.Destroy();
			if(dialogStack.Count > 0)
			{
				dialogStack.Pop();
			}
			DecrementCounter();
		}
		
		/// <summary>
		/// Same close path with the Retry answer.
		/// </summary>
		private void ButtonRetry_Click(object obj)
		{
			ResetAutoSendTimer();
			this._returnValue = MessageController.MessageResponse.Retry;
			((Widget)obj).Toplevel.HideAll();
			((Widget)obj).Toplevel.Destroy();
			if(dialogStack.Count > 0)
			{
				dialogStack.Pop();
			}
			DecrementCounter();
		}

		/// <summary>
		/// Same close path with the Cancel answer.
		/// </summary>
		private void ButtonCancel_Click(object obj)
		{
			ResetAutoSendTimer();
			this._returnValue = MessageController.MessageResponse.Cancel;
			((Widget)obj).Toplevel.HideAll();
			((Widget)obj).Toplevel.Destroy();
			if(dialogStack.Count > 0)
			{
				dialogStack.Pop();
			}
			DecrementCounter();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Dialog kinds used only inside this class to choose key behaviour; callers see only
		/// MessageResponse.
		/// </summary>
		private enum MessageDGType
		{ 
			Error,
			PasswordInput,
			Info,
			Exclamation,
			Success,
			QuestionYesNo,
			QuestionYesNoCancel,
			FDIAMessage,
			QuestionRetryCancel,
			QuestionRetryOk,
            UnexistentBarcode
		}

		/// <summary>
		/// NoResponse is returned when a dialog ends without a button, when a message is
		/// non-blocking, or when a retry call is answered by the guard (that case gives Retry
		/// instead).
		/// </summary>
		public enum MessageResponse
		{ 
			NoResponse,
			Ok,
			Yes,
			No,
			Retry,
			Cancel
		}

		/// <summary>
		/// Beeps only when the terminal configuration and its misc section exist and
		/// SoundOnMessages is set. It plays both a console beep and the system beep sound, and any
		/// exception is written to the log and swallowed so the dialog still opens.
		/// </summary>
		public void NotifyWithSound(){

			if(IniFile.TerminalConfiguration != null)
			{
				if(IniFile.TerminalConfiguration.TerminalMisc != null)
				{
					if(IniFile.TerminalConfiguration.TerminalMisc.SoundOnMessages)
					{
						try{
							System.Console.Beep();
							System.Media.SystemSounds.Beep.Play();
						}catch(Exception ex ){Log.Write(ex.Message);}
					}
				}
			}
		}


		#region Dialog Counter
		/// <summary>
		/// MessageDG.MessageCounter counts open messages: each dialog shown here adds one, and each
		/// button handler removes one.
		/// </summary>
		void IncrementCounter()
		{
			MessageDG.MessageCounter++;
		}
		
		/// <summary>
		/// Never drops below zero. A value at or below 0 is set to 0 instead of being decremented,
		/// so a handler firing with the counter at 0 leaves it at 0.
		/// </summary>
		void DecrementCounter()
		{
			if(MessageDG.MessageCounter <= 0)
			{
				MessageDG.MessageCounter = 0;
			}
			else 
			{
				MessageDG.MessageCounter--;
			}
		}
			
		#endregion
		#endregion

	}

}
