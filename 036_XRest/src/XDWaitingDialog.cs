/*
 * A modal, undecorated Gtk dialog with a title, an optional animated spinner, a word-wrapped
 * waiting message and an optional cancel button, laid out horizontally or vertically as
 * WaitingDialogOptions says. Given a WaitingNotifier, it sets the notifier's SyncContext to a Gtk
 * synchronization context. It then subscribes handlers, so other code can change the message,
 * title, cancel action, cancel button sensitivity and visibility while the dialog is open.
 * CancelOptions is read as a tuple: Item1 shows the button, Item2 closes the dialog after a click,
 * and Item3 is the first action run on click. Destroy removes every subscription before the base
 * destroy.
 */
using System;
using Gdk;
using Gtk;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Action = System.Action;

namespace XRest
{
    public class XDWaitingDialog : Dialog
    {
        private readonly int _formWidth;
        private readonly int _formHeight;
        private readonly WaitingDialogOptions _options;
        private string _title;
        private Label _waitingMessage;
        private Label _labelTitle;
        private XDctrButtonWT _cancelButton;
        private Action _cancelAction;
        private readonly WaitingNotifier _waitingNotifier;

        /// <summary>
        /// The chained constructor builds and shows the dialog first; the notifier is attached only
        /// afterwards.
        /// </summary>
        public XDWaitingDialog(Gtk.Window parentForm, WaitingDialogOptions options, WaitingNotifier waitingNotifier) : this(parentForm, options )
        {
            _waitingNotifier = waitingNotifier;
            _waitingNotifier.SyncContext = new XRest.Util.GtkThreading.GtkSynchronizationContext();
            SubscribeWaitingNotifier();
        }

        public XDWaitingDialog(Gtk.Window parentForm, WaitingDialogOptions options)
        {
            _options = options;
            TransientFor = parentForm;

            Modal = true;

            Name = "XDWaitingDialog";
            TypeHint = Gdk.WindowTypeHint.Dialog;
            WindowPosition = Gtk.WindowPosition.CenterOnParent;
            Opacity = 50;
            Decorated = false;

            Title = _title =  options.Title;
            
            // Requested sizes are scaled through ViewUtils, and the same scaled values size the
            // background Fixed and the main box.
            WidthRequest = _formWidth = RalnoRa.Utils.ViewUtils.scale(options.Width);
            HeightRequest = _formHeight = RalnoRa.Utils.ViewUtils.scaleHeight(options.Height);

            _cancelAction = _options.CancelOptions.Item3;

            // Without Escape closing, OnDelete marks delete events as handled, so GTK does not
            // destroy the dialog on them.
            if (!options.CanCloseWithEscapeBindKey)
            {
                DeleteEvent += OnDelete;
            }

            MyBuild();

            ShowAll();
        }

        private void MyBuild()
        {
            Fixed formFixed = new Fixed {WidthRequest = _formWidth, HeightRequest = _formHeight};
            SkinUtilsUI.Background.SetFixedBackgroundColor(formFixed,_formWidth,_formHeight);
            // Here VBox is the dialog's own content area, not the widget type.
            VBox.Add(formFixed);

            // Homogeneous, so each packed row gets the same height.
            VBox mainVBox = new VBox(true, 6) { WidthRequest = _formWidth, HeightRequest = _formHeight};
            HBox loadingHBox = new HBox(false, 6);

            // Order matters: the title goes into the main box first, a vertical spinner takes the
            // next row, and the message and cancel button go into the loading row, which is packed
            // at the end.
            CreateAndAppendTitle(mainVBox);
            CreateAndAppendSpinner(loadingHBox,mainVBox);
            CreateAndAppendWaitingMessage(loadingHBox);
            CreateCancelButtonIfNeeded(loadingHBox);
            
            mainVBox.PackEnd(loadingHBox,false,false,0);

            formFixed.Put(mainVBox, 0, 0);
            formFixed.ShowAll();
        }
        
        private void CreateAndAppendTitle(VBox mainVBox)
        {
            _labelTitle = new Label(_title){Xalign = 0.5f};
            SkinUtilsUI.Font.SetLabelFont(_labelTitle,false, SkinUtilsUI.Font.FontSize.H1);
            
            HBox titleHBox = new HBox();
            titleHBox.PackStart(_labelTitle, true, true, 6);
            
            // In horizontal layout or without a spinner, an empty title is not packed, so it takes
            // no row of the homogeneous box; vertical with spinner always packs it.
            if (_options.Orientation == ItemGroupOrientation.Horizontal || !_options.WithSpinner)
            {
                if (!String.IsNullOrEmpty(_title))
                    mainVBox.PackStart(titleHBox, false, true, 0);
                return;
            }

            mainVBox.PackStart(titleHBox, false, true, 0); 
        }
        
        private void CreateAndAppendSpinner(HBox loadingHBox, VBox mainVBox)
        { 
            if (!_options.WithSpinner) return;

            var imgSpinner = new Gtk.Image
            {
                PixbufAnimation = new PixbufAnimation(Constant.PathImageControls + "spinner.gif")
            };
            
            // Horizontal puts the spinner left of the message with 20 pixels of padding; vertical
            // gives it its own row in the main box.
            if (_options.Orientation == ItemGroupOrientation.Horizontal)
                loadingHBox.PackStart(imgSpinner, false, false, 20);
            else
                mainVBox.PackStart(imgSpinner, true, false, 0);
        }

        private void CreateAndAppendWaitingMessage(HBox loadingHBox)
        {
            // Starts with translated text 2044 and uses the options' message instead when that is
            // not empty.
            _waitingMessage = new Label(Language.Translate(2044)) {LineWrap = true, LineWrapMode = Pango.WrapMode.Word, }; 
            
            if (!String.IsNullOrEmpty(_options.WaitingMessage))
                _waitingMessage.Text = _options.WaitingMessage;

            SkinUtilsUI.Font.SetLabelFont(_waitingMessage,false, SkinUtilsUI.Font.FontSize.Paragraph1);
            
            if (_options.Orientation == ItemGroupOrientation.Horizontal)
            {
                _waitingMessage.Yalign = 0.5f;
                // Left-aligned beside a spinner, centred when alone.
                _waitingMessage.Xalign = _options.WithSpinner ? 0 : 0.5f;
                loadingHBox.PackStart(_waitingMessage,true,true,0);
                return;
            }
            
            // In vertical layout the message expands and fills only when there is no spinner.
            var defaultAlign = !_options.WithSpinner;
            _waitingMessage.Xalign = 0.5f;
            loadingHBox.PackStart(_waitingMessage, defaultAlign, defaultAlign, 18);
        }

        private void CreateCancelButtonIfNeeded(HBox loadingHBox)
        {
            if (_options.CancelOptions.Item1 != true) return;
            
            _cancelButton = new XDctrButtonWT(ButtonType.Cancel); 
            _cancelButton.Clicked += BtCancelOnClicked;
            
            if (_options.Orientation == ItemGroupOrientation.Vertical)
            {           
                loadingHBox.PackEnd(_cancelButton,false,false,18);
            }
            else
            {
                // In horizontal layout the button gets a fixed scaled height and is centred
                // vertically between two expanding empty Fixed spacers.
                _cancelButton.HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(45);
                
                var vboxWithBtn = new VBox();
                vboxWithBtn.PackStart(new Fixed(), true, true, 0);
                vboxWithBtn.PackStart(_cancelButton, false, false, 0);
                vboxWithBtn.PackEnd(new Fixed(), true, true, 0);
                
                loadingHBox.PackEnd(vboxWithBtn,false,false,20);
            }
        }
        
        private void ChangeWaitingMessage(string newWaitingMessage)
        {
            _waitingMessage.Text = newWaitingMessage;        
            // ShowAll here also shows the dialog again if DialogHidden had hidden it.
            ShowAll();
        }

        private void ChangeCancelBtnSensitive(bool sensitive)
        {
            // The button exists only when CancelOptions.Item1 was true, so enable and disable do
            // nothing otherwise.
            if (_cancelButton == null) return;
            _cancelButton.Sensitive = sensitive;
        }

        private void EnableCancelButton()
        {
            ChangeCancelBtnSensitive(true);
        }
        
        private void DisableCancelButton()
        {
            ChangeCancelBtnSensitive(false);
        }
               
        private void ChangeTitle(string title)
        {
            // Null or empty titles are ignored; otherwise the window title, the stored title and
            // the title label are set together.
            if (String.IsNullOrEmpty(title)) return;

            Title = _title = _labelTitle.Text = title;
            ShowAll();
        }

        private void ChangeCancelAction(Action cancelAction)
        {
            // Replaces the action from CancelOptions.Item3 for later cancel clicks.
            _cancelAction = cancelAction;
        }
        
        private void SubscribeWaitingNotifier()
        {
            if (_waitingNotifier == null) return;
            
            _waitingNotifier.WaitingMessageChanged +=ChangeWaitingMessage;
            _waitingNotifier.TitleMessageChanged += ChangeTitle;
            _waitingNotifier.CancelActionChanged += ChangeCancelAction;
            
            _waitingNotifier.CancelButtonEnabled += EnableCancelButton;
            _waitingNotifier.CancelButtonDisabled += DisableCancelButton;

            // Visibility events map straight onto ShowAll and HideAll.
            _waitingNotifier.DialogShown += ShowAll;
            _waitingNotifier.DialogHidden += HideAll;
        }
        
        private void UnsubscribeWaitingNotifier()
        {
            if (_waitingNotifier == null) return;
            
            _waitingNotifier.WaitingMessageChanged -= ChangeWaitingMessage;
            _waitingNotifier.TitleMessageChanged -= ChangeTitle;
            _waitingNotifier.CancelActionChanged -= ChangeCancelAction;
           
            _waitingNotifier.CancelButtonEnabled -= EnableCancelButton;
            _waitingNotifier.CancelButtonDisabled -= DisableCancelButton;
            
            _waitingNotifier.DialogShown -= ShowAll;
            _waitingNotifier.DialogHidden -= HideAll;
        }

        public void CloseDialog()
        {
            Destroy();
        }
        
        public override void Destroy()
        {
            // Unsubscribing first stops the notifier from calling handlers on a destroyed dialog;
            // removing OnDelete is harmless when it was never added.
            UnsubscribeWaitingNotifier();
            DeleteEvent -= OnDelete;
            base.Destroy();
        }

        private void OnDelete(object o, DeleteEventArgs args)
        {
            // Returning true marks the delete event handled, which stops the default close.
            args.RetVal = true;
        }
        
        private void BtCancelOnClicked(XDctrButtonWT button)
        {
            // The action runs first (skipped when null), and the dialog closes only when
            // CancelOptions.Item2 is true.
            _cancelAction?.Invoke();
            
            if (_options.CancelOptions.Item2) CloseDialog();
        }
    }
}
