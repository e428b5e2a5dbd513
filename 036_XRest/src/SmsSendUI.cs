/*
 * Builds a modal Gtk dialog that sends SMS through an SmsManager, in one of two modes picked by
 * the constructor. The list constructor takes entities of type T, shows one check button per
 * phone-tagged property of T and a layout combo, and SendMultiSms renders the message template per
 * entity and sends each entity its own text. The string constructor shows a free-typed number
 * list, a sender entry and a validity-hours combo, and SendSms sends one message to all typed
 * numbers. Both modes reuse one QuameVel object and the _numberList field, which CanSendSms reads
 * after each send method fills it. Both constructors check the SMS account first and build the
 * widgets only if it passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static RalnoRa.Utils.Localization;
using Gtk;

namespace XRest
{
    /// <summary>
    /// Generic over the entity type T; in list mode T is inspected by reflection for properties
    /// that carry the PhoneNumber attribute.
    /// </summary>
    public class SmsSendUI<T> : Gtk.Dialog
    {
        /// <summary>
        /// The one outgoing-message object for the dialog's lifetime; each send method clears and
        /// refills its numbers, text and sender before calling SmsManager.SendSms.
        /// </summary>
        private RalnoRa.Entities.SMS.QuameVel _quameVel;
        /// <summary>
        /// Validity choices in hours, filled from 48 down to 1, so a value of h sits at index 48 -
        /// h (48 at index 0, 1 at index 47).
        /// </summary>
        private List<int> _ttlList = new List<int>();
        /// <summary>
        /// The current destination string with ';' separators; the send methods set it before
        /// CanSendSms, which only tests it for being non-empty.
        /// </summary>
        private string _numberList;
        /// <summary>
        /// True for the free-number constructor and false for the entity-list one; BtSend_Clicked
        /// uses it to pick SendSms or SendMultiSms.
        /// </summary>
        private bool _pontualSms;
        /// <summary>
        /// Entities passed to the list constructor; stays null in free-number mode, which makes
        /// SendMultiSms and GetPhonesListCount do nothing.
        /// </summary>
        private List<T> _objectList;
        /// <summary>
        /// Message template text: loaded from the chosen layout, replaced by the edited text on
        /// send in list mode, and then rendered per entity.
        /// </summary>
        private string _contentLayout;
        /// <summary>
        /// Layouts of type SMS for the entity listings path; null if loading throws, in which case
        /// no layout combo is built.
        /// </summary>
        private List<RalnoRa.Utils.Printing.Layout> _layouts;
        private RalnoRa.Utils.Printing.Layout _layout;
        /// <summary>
        /// Created only by Build, so it is null in list mode; only the free-number send path reads
        /// it.
        /// </summary>
        private Gtk.TextView tvDestinationList;
        private Gtk.TextView tvMessage;
        private Gtk.Label lbMessageLenghtCount;
        private Gtk.Label lbMessageCount;
        /// <summary>
        /// Created only by Build, so it exists only in free-number mode; its text becomes the
        /// QuameVel AlfaSender.
        /// </summary>
        private Gtk.Entry txtAlfaSender;
        /// <summary>
        /// Size used only by Build; SmsLayoutBuid requests its own 550 by 600 scaled size instead.
        /// </summary>
        private int _width = RalnoRa.Utils.ViewUtils.scale(800);
        private int _height = RalnoRa.Utils.ViewUtils.scaleHeight(600);

        //Lista de caracteres que contam como dois caracteres.
        private char[] _doubleChar = { '\\', '|', '{', '}', '[', ']', '€' };
        /// <summary>
        /// Holds one check button per phone property in list mode; GetPhonesList and
        /// GetPhonesListCount walk its children to know which properties to read.
        /// </summary>
        private VBox vboxTop;
        private Gtk.ComboBox cbLayout;
        private Gtk.SpinButton entryDelayTime;

        /// <summary>
        /// List-mode constructor: sets up the QuameVel defaults, checks the account, loads the SMS
        /// layouts and builds the widgets with SmsLayoutBuid.
        /// </summary>
        public SmsSendUI(Gtk.Window parent, System.Collections.Generic.List<T> objectList)
            : base()
        {
            for (int i = 48; i >= 1; i--)
            {
                _ttlList.Add(i);
            }

            _quameVel = new RalnoRa.Entities.SMS.QuameVel();
            _quameVel.TTL = 48;
            _quameVel.PhoneNumbers = new List<string>();



            // If the account check fails, one of two info messages is shown depending on demo
            // mode, and the constructor returns before the window is configured or any widget is
            // built.
            if (!new RalnoRa.Business.SMS.SmsManager().CheckAccount())
            {
                if (RalnoRa.Utils.SolroMex.IsDemo)
                {
                    MessageDG.ShowInfo(parent, RalnoRa.Utils.Localization.Language.Translate(63), RalnoRa.Utils.Localization.Language.Translate(37986)); //A sua conta não se encontra ativa. Para poder enviar as mensagens deve ativar a sua conta SMS e efetuar a carga inicial.
                    return;
                }
                else
                {
                    MessageDG.ShowInfo(parent, RalnoRa.Utils.Localization.Language.Translate(63), RalnoRa.Utils.Localization.Language.Translate(37987)); //Para poder enviar as mensagens deve ativar a sua conta SMS e efetuar a carga inicial.
                    return;
                }
            }


            this.Decorated = false;
            this.WindowPosition = Gtk.WindowPosition.Center;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Normal;

            _pontualSms = false;

            _objectList = objectList;

            try
            {
                // Picks the starting layout: the first one in the list fills the template, and any
                // later layout marked default replaces it. For layouts [A, B(default), C] the
                // choice is B; for [A, B] it is A; with two later defaults the last one wins.
                RalnoRa.Data.LayoutProvider lp = new RalnoRa.Data.LayoutProvider();
                _layouts = lp.GetLayoutsForPath("Listings.Entity", RalnoRa.Utils.Printing.LayoutTypes.SMS, true, true, true, true);

                foreach (var layout in _layouts)
                {
                    if (string.IsNullOrEmpty(_contentLayout))
                    {
                        RalnoRa.Utils.TextLayout textLayout = new RalnoRa.Utils.TextLayout();
                        textLayout.FromStream(layout);
                        _contentLayout = textLayout.GetContentString();
                        _layout = layout;
                    }
                    else if (layout.IsDefault)
                    {
                        RalnoRa.Utils.TextLayout textLayout = new RalnoRa.Utils.TextLayout();
                        textLayout.FromStream(layout);
                        _contentLayout = textLayout.GetContentString();
                        _layout = layout;
                    }
                }

            }
            catch (System.Exception ex)
            {
                Console.Write(ex);
            }

            SmsLayoutBuid();
        }

        /// <summary>
        /// Lays out the list-mode dialog: icon, delay spinner with account and balance links, the
        /// optional layout combo, the scrolled phone-property check buttons, the message editor
        /// with its counters, and the button row.
        /// </summary>
        private void SmsLayoutBuid()
        {
            int width = RalnoRa.Utils.ViewUtils.scale(550);

            int height = RalnoRa.Utils.ViewUtils.scaleHeight(600);

            this.SetSizeRequest(width, height);

            Gtk.VBox defaultVBox = new Gtk.VBox();
            defaultVBox.SetSizeRequest((int)width, height);
            defaultVBox.BorderWidth = 10;

            Gtk.Fixed fix = new Fixed();
            fix.SetSizeRequest((int)width, height);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, width, height);
            fix.Put(defaultVBox, 0, 0);
            this.VBox.Add(fix);

            Gtk.HBox topBox = new HBox();
            Gtk.Image icon = ResourceManagerUtil.GetImage("diverse.quamevel.png");
            topBox.PackStart(icon, false, false, 5);

            if (_layouts != null && _layouts.Count > 0)
            {
                cbLayout = new Gtk.ComboBox(_layouts.Select(x => x.Name).ToArray());
                // The combo items are the layout names in the same order as _layouts, so the
                // selected index maps straight back to a layout in CbLayout_Changed.
                cbLayout.Active = _layouts.IndexOf(_layout);
                cbLayout.Changed += CbLayout_Changed;
            }

            //Delay Time between sms
            Gtk.HBox hBoxDelayTime = new HBox();
            Gtk.Label lblDelayTime = new Label(Language.Translate(38148)); //Intervalo de segundos entre mensagens ( 1 mensagem a cada 10 segundos )
            lblDelayTime.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lblDelayTime, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            // Seconds to wait between contacts, from 1 to 100 in steps of 1; SendMultiSms reads
            // its Value after each entity.
            entryDelayTime = new SpinButton(1, 100, 1);
            entryDelayTime.HasFrame = true;
            entryDelayTime.Text = "1";
            entryDelayTime.Numeric = true;
            hBoxDelayTime.PackStart(lblDelayTime, false, true, 5);
            hBoxDelayTime.PackStart(entryDelayTime, false, false, 5);

            //Link para a minha conta SMS
            Gtk.Label lblMyAccount = new Label("A minha Conta");
            lblMyAccount.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lblMyAccount, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            Gtk.EventBox evMyAccount = new EventBox();
            evMyAccount.VisibleWindow = false;
            Gtk.Image imageg = ResourceManagerUtil.GetImage("32x32.internet.png");
            evMyAccount.Add(imageg);
            hBoxDelayTime.PackEnd(evMyAccount, false, false, 5);
            hBoxDelayTime.PackEnd(lblMyAccount, false, true, 5);
            evMyAccount.ButtonReleaseEvent += EvMyAccount_ButtonReleaseEvent;

            //Link para saber o saldo na conta SMS
            Gtk.Label lblBalance = new Label("Ver Saldo");
            lblMyAccount.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lblBalance, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            Gtk.EventBox evBalance = new EventBox();
            evBalance.VisibleWindow = false;
            Gtk.Image imageg2 = ResourceManagerUtil.GetImage("32x32.phone_money.png");
            evBalance.Add(imageg2);
            hBoxDelayTime.PackEnd(evBalance, false, false, 5);
            hBoxDelayTime.PackEnd(lblBalance, false, true, 5);
            evBalance.ButtonReleaseEvent += EvBalance_ButtonReleaseEvent;

            //Phones selection
            vboxTop = new VBox();
            Gtk.ScrolledWindow sw = new Gtk.ScrolledWindow();
            Viewport viewport = new Viewport();
            sw.Add(viewport);
            viewport.Add(vboxTop);

            // Only properties of T marked with the PhoneNumber attribute become choices. Each
            // check button starts checked and is named after its property, and GetPhonesList later
            // reads the property of that name. The label is the DisplayName of the last
            // DisplayNameLocalized attribute found, or empty if there is none.
            System.Reflection.PropertyInfo[] propNames = typeof(T).GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(RalnoRa.Entities.PhoneNumber))).ToArray();
            if (propNames != null && propNames.Length > 0)
            {
                for (int i = 0; i < propNames.Length; i++)
                {
                    var attributes = propNames[i].GetCustomAttributes(false).Where(x => x.GetType().Equals(typeof(RalnoRa.Utils.DisplayNameLocalized)));
                    string name = string.Empty;

                    foreach (var attribute in attributes)
                    {
                        name = (attribute as RalnoRa.Utils.DisplayNameLocalized).DisplayName;
                    }
                    Gtk.CheckButton cb = new Gtk.CheckButton(name);
                    cb.Active = true;
                    cb.Name = propNames[i].Name;
                    vboxTop.PackStart(cb, false, false, 5);
                }
            }

            //Message
            Gtk.HBox hboxCountTitle = new HBox();
            Gtk.Label lbMessage = new Gtk.Label(Language.Translate(37953)); //Mensagem a enviar
            lbMessage.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbMessage, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            Gtk.Label lbMessageInfo = new Gtk.Label(Language.Translate(37954)); //(Caracteres Especiais (Ç)= 2 Caracters)
            lbMessageInfo.Xalign = 1;
            SkinUtilsUI.Font.SetLabelFont(lbMessageInfo, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            hboxCountTitle.PackStart(lbMessage, false, false, 0);
            hboxCountTitle.PackEnd(lbMessageInfo, false, false, 0);

            lbMessageLenghtCount = new Label();
            lbMessageLenghtCount.Xalign = 1;
            lbMessageCount = new Label();
            lbMessageCount.Xalign = 0;
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lbMessageLenghtCount, lbMessageCount }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            tvMessage = new Gtk.TextView();
            tvMessage.AcceptsTab = false;
            tvMessage.WrapMode = Gtk.WrapMode.Char;
            // The template is set before the Changed handler is attached, so this first fill does
            // not update the counters; the explicit call at the end of the method does that.
            tvMessage.Buffer.Text = _contentLayout ?? "";
            tvMessage.Buffer.Changed += TvMessage_Buffer_Changed;

            VBox vBoxMessage = new VBox();
            vBoxMessage.PackStart(hboxCountTitle, false, false, 5);
            vBoxMessage.PackStart(tvMessage, true, true, 5);
            HBox hboxCount = new HBox();
            hboxCount.PackStart(lbMessageCount, false, false, 5);
            hboxCount.PackEnd(lbMessageLenghtCount, false, false, 5);
            vBoxMessage.PackStart(hboxCount, false, false, 5);

            //Buttons
            Gtk.HBox hbox = new HBox();
            // The keyboard button acts on whichever widget has focus when it is clicked; see
            // BtKeyBoard_Clicked.
            XDctrButtonWT btKeyBoard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            btKeyBoard.Clicked += BtKeyBoard_Clicked;
            XDctrButtonWT btSend = new XDctrButtonWT();
            btSend.Text = Language.Translate(37955);
            XDctrButtonWT btExit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Exit);

            hbox.PackStart(btKeyBoard, false, false, 5);
            hbox.PackEnd(btSend, false, false, 5);
            btSend.Clicked += BtSend_Clicked;
            hbox.PackEnd(btExit, false, false, 5);
            btExit.Clicked += BtExit_Clicked;


            defaultVBox.PackStart(topBox, false, false, 2);

            defaultVBox.PackStart(hBoxDelayTime, false, false, 2);

            // The combo was created only under this same condition, so the check keeps a null
            // widget out of the box.
            if (_layouts != null && _layouts.Count > 0)
            {
                defaultVBox.PackStart(cbLayout, false, false, 2);
            }

            defaultVBox.PackStart(sw, true, true, 2);
            defaultVBox.PackStart(vBoxMessage, true, true, 2);
            defaultVBox.PackEnd(hbox, false, false, 2);

            this.ShowAll();

            // Fills both counter labels for the starting template, since the Changed handler was
            // attached after the text was set.
            TvMessage_Buffer_Changed(null, null);
        }

        /// <summary>
        /// Free-number constructor: numberList, with numbers separated by ';', prefills the
        /// destination box. After the same account check as the list constructor it builds the
        /// widgets with Build.
        /// </summary>
        public SmsSendUI(Gtk.Window parent, string numberList = "")
            : base()
        {
            _pontualSms = true;
            for (int i = 48; i >= 1; i--)
            {
                _ttlList.Add(i);
            }

            _quameVel = new RalnoRa.Entities.SMS.QuameVel();
            _quameVel.TTL = 48;
            _quameVel.PhoneNumbers = new List<string>();
            _numberList = numberList;

            if (!new RalnoRa.Business.SMS.SmsManager().CheckAccount())
            {
                if (RalnoRa.Utils.SolroMex.IsDemo)
                {
                    MessageDG.ShowInfo(parent, RalnoRa.Utils.Localization.Language.Translate(63), RalnoRa.Utils.Localization.Language.Translate(37986)); //A sua conta não se encontra ativa. Para poder enviar as mensagens deve ativar a sua conta SMS e efetuar a carga inicial.
                    return;
                }
                else
                {
                    MessageDG.ShowInfo(parent, RalnoRa.Utils.Localization.Language.Translate(63), RalnoRa.Utils.Localization.Language.Translate(37987)); //Para poder enviar as mensagens deve ativar a sua conta SMS e efetuar a carga inicial.
                    return;
                }
            }

            this.Decorated = false;
            this.WindowPosition = Gtk.WindowPosition.Center;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Normal;

            Build();
        }

        /// <summary>
        /// Lays out the free-number dialog in two equal columns: left holds the destination
        /// numbers, sender and validity hours; right holds the message editor and its counters. The
        /// buttons sit below.
        /// </summary>
        private void Build()
        {
            this.SetSizeRequest(_width, _height);

            Gtk.VBox defaultVBox = new Gtk.VBox();
            defaultVBox.SetSizeRequest((int)_width, _height);
            defaultVBox.BorderWidth = 10;

            Gtk.Fixed fix = new Fixed();
            fix.SetSizeRequest((int)_width, _height);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, _width, _height);
            fix.Put(defaultVBox, 0, 0);
            this.VBox.Add(fix);

            Gtk.HBox topBox = new HBox();

            Gtk.Image icon = ResourceManagerUtil.GetImage("diverse.quamevel.png");

            Gtk.Label lblTitle = new Label(Language.Translate(37956));
            lblTitle.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lblTitle, true, SkinUtilsUI.Font.FontSize.H1);
            topBox.PackStart(icon, false, false, 5);
            topBox.PackStart(lblTitle, false, false, 10);

            //Link para a minha conta SMS
            Gtk.Label lblMyAccount = new Label("A minha Conta");
            lblMyAccount.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lblMyAccount, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            Gtk.EventBox evMyAccount = new EventBox();
            evMyAccount.VisibleWindow = false;
            Gtk.Image imageg = ResourceManagerUtil.GetImage("32x32.internet.png");
            evMyAccount.Add(imageg);
            topBox.PackEnd(evMyAccount, false, false, 5);
            topBox.PackEnd(lblMyAccount, false, true, 5);
            evMyAccount.ButtonReleaseEvent += EvMyAccount_ButtonReleaseEvent;

            //Link para saber o saldo na conta SMS
            Gtk.Label lblBalance = new Label("Ver Saldo");
            lblMyAccount.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lblBalance, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            Gtk.EventBox evBalance = new EventBox();
            evBalance.VisibleWindow = false;
            Gtk.Image imageg2 = ResourceManagerUtil.GetImage("32x32.phone_money.png");
            evBalance.Add(imageg2);
            topBox.PackEnd(evBalance, false, false, 5);
            topBox.PackEnd(lblBalance, false, true, 5);
            evBalance.ButtonReleaseEvent += EvBalance_ButtonReleaseEvent;

            Gtk.VBox vboxLeft = new VBox();

            Gtk.VBox vboxListPhones = new VBox();
            //Phones List
            Gtk.Label lbPhones = new Gtk.Label(Language.Translate(37949));
            lbPhones.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbPhones, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            tvDestinationList = new Gtk.TextView();
            // Attached before the text is set, so the digit filter also runs on the prefilled
            // number list.
            tvDestinationList.Buffer.InsertText += TvDestinationList_Buffer_InsertText;
            tvDestinationList.TooltipText = Language.Translate(37950);
            tvDestinationList.AcceptsTab = false;
            tvDestinationList.WrapMode = Gtk.WrapMode.Char;
            // A null numberList shows as empty here, and CanSendSms rejects it on send until
            // numbers are typed.
            tvDestinationList.Buffer.Text = _numberList;
            tvDestinationList.CursorVisible = true;
            vboxLeft.PackStart(lbPhones, false, false, 5);
            vboxLeft.PackStart(tvDestinationList, true, true, 5);

            //Mensagem text
            Gtk.VBox vboxRight = vboxListPhones;
            Gtk.HBox hboxCountTitle = new HBox();
            Gtk.Label lbMessage = new Gtk.Label(Language.Translate(37953));
            lbMessage.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(lbMessage, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            Gtk.Label lbMessageInfo = new Gtk.Label(Language.Translate(37954));
            lbMessageInfo.Xalign = 1;
            SkinUtilsUI.Font.SetLabelFont(lbMessageInfo, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            hboxCountTitle.PackStart(lbMessage, false, false, 0);
            hboxCountTitle.PackEnd(lbMessageInfo, false, false, 0);

            lbMessageLenghtCount = new Label();
            lbMessageLenghtCount.Xalign = 1;
            lbMessageCount = new Label();
            lbMessageCount.Xalign = 0;
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lbMessageLenghtCount, lbMessageCount }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);

            tvMessage = new Gtk.TextView();
            tvMessage.AcceptsTab = false;
            tvMessage.WrapMode = Gtk.WrapMode.Char;
            tvMessage.Buffer.Changed += TvMessage_Buffer_Changed;

            vboxRight.PackStart(hboxCountTitle, false, false, 5);
            vboxRight.PackStart(tvMessage, true, true, 5);
            HBox hboxCount = new HBox();
            hboxCount.PackStart(lbMessageCount, false, false, 5);
            hboxCount.PackEnd(lbMessageLenghtCount, false, false, 5);
            vboxRight.PackStart(hboxCount, false, false, 5);
            vboxRight.PackStart(new Gtk.Label(), false, false, 5);

            Gtk.HBox hboxDestino = new HBox();
            Gtk.Label lbAlias = new Gtk.Label(Language.Translate(37951));
            lbAlias.Xalign = 0;
            lbAlias.WidthRequest = RalnoRa.Utils.ViewUtils.scale(100);
            Gtk.Label lbTTL = new Gtk.Label(Language.Translate(37952));
            lbTTL.Xalign = 0;
            lbTTL.WidthRequest = RalnoRa.Utils.ViewUtils.scale(100);
            SkinUtilsUI.Font.SetLabelsFont(new Label[] { lbAlias, lbTTL }, false, SkinUtilsUI.Font.FontSize.Paragraph1, false);
            hboxDestino.PackStart(lbAlias, false, false, 5);
            hboxDestino.PackStart(lbTTL, false, false, 5);

            vboxLeft.PackStart(hboxDestino, false, false, 0);
            hboxDestino = new HBox();
            txtAlfaSender = new Gtk.Entry();
            // The sender entry is sized for eleven characters; its text is copied to the QuameVel
            // AlfaSender only when sending.
            txtAlfaSender.WidthChars = 11;
            txtAlfaSender.WidthRequest = RalnoRa.Utils.ViewUtils.scale(100);
            // _quameVel is always set by the constructor before Build runs, so this takes the
            // AlfaSender of a fresh QuameVel.
            txtAlfaSender.Text = (_quameVel != null ? _quameVel.AlfaSender : string.Empty);
            Gtk.ComboBox ttlList = new Gtk.ComboBox(_ttlList.Select(x => x.ToString() + " " + Language.Translate(5045)).ToArray()); //Horas
            // With TTL 48 this selects index 0. A change of selection is copied into
            // _quameVel.TTL.
            ttlList.Active = _ttlList.IndexOf(_quameVel.TTL);
            ttlList.Changed += (s, e) => { if (ttlList.Active >= 0) _quameVel.TTL = _ttlList[ttlList.Active]; };
            ttlList.WidthRequest = RalnoRa.Utils.ViewUtils.scale(100);
            hboxDestino.PackStart(txtAlfaSender, false, false, 5);
            hboxDestino.PackStart(ttlList, false, false, 5);
            vboxLeft.PackStart(hboxDestino, false, false, 5);

            //Buttons
            Gtk.HBox hbox = new HBox();
            XDctrButtonWT btKeyBoard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Keyboard);
            btKeyBoard.Clicked += BtKeyBoard_Clicked;
            XDctrButtonWT btSend = new XDctrButtonWT();
            btSend.Text = Language.Translate(37955);
            XDctrButtonWT btExit = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Exit);

            hbox.PackStart(btKeyBoard, false, false, 5);
            hbox.PackEnd(btSend, false, false, 5);
            btSend.Clicked += BtSend_Clicked;
            hbox.PackEnd(btExit, false, false, 5);
            btExit.Clicked += BtExit_Clicked;

            defaultVBox.PackStart(topBox, false, false, 5);

            // A homogeneous box, so the left and right columns get equal width.
            Gtk.HBox hbox1 = new HBox(true, 5);
            hbox1.PackStart(vboxLeft, true, true, 5);
            hbox1.PackStart(vboxRight, true, true, 5);

            defaultVBox.PackStart(hbox1, true, true, 5);
            defaultVBox.PackEnd(hbox, false, false, 5);

            this.ShowAll();
        }

        /// <summary>
        /// Sends in the dialog's mode. Any exception from either path is logged and shown as an
        /// error dialog, and the dialog stays open.
        /// </summary>
        private void BtSend_Clicked(XDctrButtonWT button)
        {
            try
            {
                if (_pontualSms)
                {
                    SendSms(txtAlfaSender.Text, tvDestinationList.Buffer.Text, tvMessage.Buffer.Text);
                }
                else
                {
                    // In list mode the edited message replaces the template, so user changes to
                    // the layout text are what gets rendered per entity.
                    _contentLayout = tvMessage.Buffer.Text;
                    SendMultiSms();
                }
            }
            catch (System.Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                MessageDG.ShowError(this, "", ex.Message);
            }
        }

        /// <summary>
        /// Destroys the dialog; nothing is sent and no state is saved.
        /// </summary>
        private void BtExit_Clicked(XDctrButtonWT button)
        {
            this.Destroy();
        }

        /// <summary>
        /// Refreshes both counter labels from the message text on every buffer change; sender and
        /// args are not read, so the code also calls it directly with nulls.
        /// </summary>
        private void TvMessage_Buffer_Changed(object sender, EventArgs e)
        {
            lbMessageLenghtCount.Text = string.Format(Language.Translate(37957), GetCharCount());
            lbMessageCount.Text = Language.Translate(37958, GetMessageCount().ToString());
        }

        /// <summary>
        /// Opens the on-screen keyboard for the focused widget. The match is on the exact runtime
        /// type, so a subclass of these types does nothing, and so does having no focus. A
        /// SpinButton is passed on as an Entry, its base type in Gtk#.
        /// </summary>
        private void BtKeyBoard_Clicked(XDctrButtonWT button)
        {
            if (this.Focus != null && this.Focus.GetType().Equals(typeof(Gtk.TextView)))
            {
                Gtk.TextView tv = (Gtk.TextView)this.Focus;
                new KeyboardWT(this, ref tv, true, true);
            }
            else if (this.Focus != null && this.Focus.GetType().Equals(typeof(Gtk.Entry)))
            {
                Gtk.Entry e = (Gtk.Entry)this.Focus;
                new KeyboardWT(this, ref e, true, true);
            }
            else if (this.Focus != null && this.Focus.GetType().Equals(typeof(EntryXD)))
            {
                EntryXD e = (EntryXD)this.Focus;
                new KeyboardWT(this, ref e, true);
            }
            else if (this.Focus != null && this.Focus.GetType().Equals(typeof(Gtk.SpinButton)))
            {
                Gtk.Entry e = (Gtk.Entry)this.Focus;
                new KeyboardWT(this, ref e, true, true);
            }
        }

        /// <summary>
        /// Filters what goes into the destination box. For each inserted character, anything other
        /// than a digit or ';' removes the character just before the insert position. A ';' that
        /// follows another ';' is also removed, so separators never double. Typing '5' keeps it;
        /// typing 'a' removes it; typing ';' after ';' removes the second.
        /// </summary>
        private void TvDestinationList_Buffer_InsertText(object o, InsertTextArgs args)
        {
            for (int i = 0; i < args.Text.Length; i++)
            {
                var iter = args.Pos;
                iter.BackwardCursorPosition();

                int num = 0;
                // Each character is parsed alone, so only the ten digits pass; a sign or space is
                // not a number by itself.
                if (!int.TryParse(args.Text[i].ToString(), out num))
                {
                    //Permite que se introduza o símbilo ';' para poder separar os números a enviar.
                    if (!args.Text[i].ToString().Equals(";"))
                    {
                        (o as Gtk.TextBuffer).Delete(iter, args.Pos);
                    }
                }

                if (args.Text[i].ToString().Equals(";"))
                {
                    var iter0 = iter;
                    iter0.BackwardCursorPosition();
                    if ((o as Gtk.TextBuffer).GetText(iter0, iter, false).Equals(";"))
                    {
                        //Se estiver o Caracter ';' duas vezes seguidas ignora o caracter inserido.
                        (o as Gtk.TextBuffer).Delete(iter, args.Pos);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the chosen layout into the editor and refreshes the counters. An Active value of
        /// -1, or any load failure, throws into the catch, which only writes to the console and
        /// leaves the previous text.
        /// </summary>
        private void CbLayout_Changed(object sender, EventArgs e)
        {
            try
            {
                if (_layouts != null)
                {
                    _layout = _layouts[(sender as Gtk.ComboBox).Active];
                    RalnoRa.Utils.TextLayout textLayout = new RalnoRa.Utils.TextLayout();
                    textLayout.FromStream(_layouts[(sender as Gtk.ComboBox).Active]);
                    _contentLayout = textLayout.GetContentString();
                    // Setting the text fires the buffer Changed handler too; the explicit call
                    // after it refreshes the counters once more.
                    tvMessage.Buffer.Text = _contentLayout;
                    TvMessage_Buffer_Changed(null, null);
                }
            }
            catch (System.Exception ex)
            {
                Console.Write(ex);
            }
        }

        /// <summary>
        /// Opens the account URL with the system handler only when the account check passes;
        /// otherwise the click does nothing.
        /// </summary>
        private void EvMyAccount_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            var smsManager = new RalnoRa.Business.SMS.SmsManager();
            if (smsManager.CheckAccount())
            {
                System.Diagnostics.Process.Start(smsManager.GetAccountUrl());
            }
        }

        /// <summary>
        /// Opens the account details dialog with this dialog as parent.
        /// </summary>
        private void EvBalance_ButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
        {
            new SmsAccountDetailsUI(this);
        }

        /// <summary>
        /// Sends the rendered template to every entity in _objectList after one confirmation.
        /// Engine.Process returns one rendered content per entity key, and each key is cast back to
        /// T to read its checked phone properties. Each entity is validated, sent, and followed by
        /// a pause of the spinner's delay. A failure either asks the user or, once the user chooses
        /// not to be asked again (closeMsg), is counted and logged.
        /// </summary>
        public void SendMultiSms()
        {
            bool closeMsg = false;
            int nrMsgErrors = 0;

            if (_objectList != null)
            {
                // This counts qualifying phone values, not entities: two entities with two
                // qualifying checked numbers each give 4 for the confirmation text.
                int nrContacts = GetPhonesListCount();
                string msg0 = string.Format(Language.Translate(37980), nrContacts);

                //Tem a certeza que pretende enviar {0} mensagem(s)?
                if (MessageDG.ShowQuestionYesNo(this, Language.Translate(37982), msg0) == MessageDG.MessageResponse.Yes)
                {
                    // The template is rendered once for the whole list, so the loop below only
                    // sends; no rendering happens between sends.
                    Dictionary<object, RalnoRa.Utils.EngineLayout> dicContent = RalnoRa.Utils.Engines.Engine.Process<List<T>>(_objectList, _contentLayout, "", null, RalnoRa.Utils.Printing.LayoutTypes.SMS);
                    var sms = new RalnoRa.Business.SMS.SmsManager();
                    // The result of this account check is not used; sending goes ahead whatever it
                    // returns.
                    sms.CheckAccount();

                    foreach (var item in dicContent)
                    {
                        // The shared QuameVel object is reset for each entity. The numbers and text
                        // from the previous contact must not carry over, and AlfaSender is always
                        // empty in this mode.
                        _quameVel.PhoneNumbers.Clear();
                        _quameVel.MessageText = item.Value.Content;
                        _quameVel.AlfaSender = string.Empty;
                        _numberList = GetPhonesList((T)item.Key);

                        string error;
                        // CanSendSms sees the _numberList just built for this entity, so an entity
                        // with no qualifying number fails here with the empty-list error.
                        if (CanSendSms(out error))
                        {
                            // Splitting the ';'-ended list gives a trailing empty entry, e.g.
                            // "911;922;" gives three parts, and the empty-string test drops it.
                            string[] numbers = _numberList.Split(';');
                            foreach (string number in numbers)
                            {
                                if (!string.IsNullOrEmpty(number))
                                {
                                    _quameVel.PhoneNumbers.Add(number);
                                }
                            }

                            var resultSms = sms.SendSms(_quameVel);
                            if (resultSms.Success)
                            {
                                string msg = string.Format(Language.Translate(37981), resultSms.NrOfInsertedMessages, resultSms.SMSIDs.Count);
                                // On success the result counts go into lbMessageCount, so that
                                // label shows send results rather than the message count during
                                // the run.
                                lbMessageCount.Text = msg;
                            }
                            else if (!closeMsg)
                            {
                                // The first question stops the whole run on No. On Yes, a second
                                // question decides whether later failures are still asked about
                                // (No) or only counted and logged (Yes).
                                if (MessageDG.ShowQuestionYesNo(this, Language.Translate(63), resultSms.GetErrorMessage() + "\n" + string.Format("{0};", _quameVel.PhoneNumbers.ToArray()) + "\n" + Language.Translate(38234)) == MessageDG.MessageResponse.No)
                                {
                                    break;
                                }
                                else
                                {
                                    if (MessageDG.ShowQuestionYesNo(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(39852)) == MessageDG.MessageResponse.Yes)
                                    {
                                        closeMsg = true;
                                    }
                                }
                            }
                            else
                            {
                                // nrMsgErrors counts only failures handled silently after closeMsg
                                // was set; failures shown in a dialog are not counted.
                                nrMsgErrors++;
                                RalnoRa.Utils.Log.Write("QUAMEVEL: " + resultSms.GetErrorMessage());
                            }
                        }
                        else if (!closeMsg)
                        {
                            // A validation failure is shown, then one question: Yes sets closeMsg
                            // and moves on to the next entity, No stops the run.
                            MessageDG.ShowExclamation(this, Language.Translate(37983), error);

                            if (MessageDG.ShowQuestionYesNo(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(39852)) == MessageDG.MessageResponse.Yes)
                            {
                                closeMsg = true;
                            }
                            else
                            {
                                break;
                            }
                        }
                        else
                        {
                            nrMsgErrors++;
                            RalnoRa.Utils.Log.Write("QUAMEVEL: " + error);
                        }

                        // Blocks for the spinner value times 1000 ms, e.g. 3 gives 3000 ms. This
                        // runs after each entity that does not end the loop, including failed ones
                        // and the last one.
                        System.Threading.Thread.Sleep((int)entryDelayTime.Value * 1000);
                    }
                }

                // Reached whether the user confirmed or not; it reports only the silently counted
                // failures.
                if (nrMsgErrors > 0)
                {
                    MessageDG.ShowExclamation(this, RalnoRa.Utils.Constant.ApplicationName, string.Format(Language.Translate(39853), nrMsgErrors));
                }
            }
        }

        /// <summary>
        /// Sends one message to all numbers in numberList. It returns true only when validation
        /// passes, the user confirms and the send succeeds. A cancel, a validation error or a
        /// failed send returns false, and each of the last two also shows a message.
        /// </summary>
        public bool SendSms(string alfaSender, string numberList, string content)
        {
            _quameVel.PhoneNumbers.Clear();
            _quameVel.MessageText = content;
            _quameVel.AlfaSender = alfaSender;
            _numberList = numberList;

            string error;
            if (CanSendSms(out error))
            {
                // Empty parts from leading, trailing or doubled ';' are dropped, so "911;;922;"
                // gives two numbers.
                string[] numbers = _numberList.Split(';');
                foreach (string number in numbers)
                {
                    if (!string.IsNullOrEmpty(number))
                    {
                        _quameVel.PhoneNumbers.Add(number);
                    }
                }

                string msg0;
                // The confirmation text uses one translation for more than one number and another
                // for zero or one; the count fills its placeholder in both.
                if (_quameVel.PhoneNumbers.Count > 1)
                {
                    msg0 = string.Format(Language.Translate(37980), _quameVel.PhoneNumbers.Count);
                }
                else
                {
                    msg0 = string.Format(Language.Translate(37998), _quameVel.PhoneNumbers.Count);
                }

                //Tem a certeza que pretende enviar {0} mensagem(s)?
                if (MessageDG.ShowQuestionYesNo(this, Language.Translate(37982), msg0) == MessageDG.MessageResponse.Yes)
                {
                    var sms = new RalnoRa.Business.SMS.SmsManager();
                    // The result of this account check is not used; the send follows regardless.
                    sms.CheckAccount();
                    var resultSms = sms.SendSms(_quameVel);
                    if (resultSms.Success)
                    {
                        string msg = string.Format(Language.Translate(37981), resultSms.NrOfInsertedMessages, resultSms.SMSIDs.Count);
                        MessageDG.ShowInfo(this, "", msg);
                        return true;
                    }
                    else
                    {
                        MessageDG.ShowExclamation(this, Language.Translate(63), resultSms.GetErrorMessage() + "\n" + string.Format("{0};", _quameVel.PhoneNumbers.ToArray()));
                        return false;
                    }
                }
                return false;
            }
            else
            {
                MessageDG.ShowExclamation(this, Language.Translate(37983), error);
                return false;
            }
        }

        /// <summary>
        /// Checks in order and keeps only the first failing reason: no internet connection, then an
        /// empty _numberList. It returns true when no reason was set, so the caller must set
        /// _numberList first.
        /// </summary>
        public bool CanSendSms(out string error)
        {
            error = string.Empty;

            if (!RalnoRa.Utils.NetworkUtils.CheckForInternetConnection(true))
            {
                error = Language.Translate(13061);
            }
            else if (string.IsNullOrEmpty(_numberList))
            {
                error = Language.Translate(37979);
            }
            else if (string.IsNullOrEmpty(_numberList))
            {
                error = Language.Translate(14054);
            }

            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Counts message length as the SMS billing sees it: each character counts one, plus one
        /// more if it is in _doubleChar. For "a{b" the count is 4; an empty text gives 0.
        /// </summary>
        private int GetCharCount()
        {
            int nrCar = 0;

            string text = this.tvMessage.Buffer.Text;

            for (int i = 0; i < text.Length; i++)
            {
                var item = text[i];
                nrCar++;

                for (int k = 0; k < _doubleChar.Length; k++)
                {
                    if (_doubleChar[k].Equals(item))
                    {
                        nrCar++;
                    }
                }
            }

            return nrCar;
        }

        /// <summary>
        /// Splits the length into 160-character parts rounded up: 160 gives 1, 161 gives 2, 321
        /// gives 3. An empty message still reports 1.
        /// </summary>
        private int GetMessageCount()
        {
            int nrCars = GetCharCount();

            if (nrCars > 0)
            {
                return (int)Math.Ceiling((decimal)nrCars / 160);
            }

            return 1;
        }

        /// <summary>
        /// Builds the ';'-ended number string for one entity from its checked phone properties,
        /// e.g. "911;922;". A property value is read by the check button's name and converted with
        /// ToString, and only values starting with one of the four listed prefixes are kept. A null
        /// entity or no match gives an empty string.
        /// </summary>
        private string GetPhonesList(T entity)
        {
            string phones = string.Empty;
            if (entity != null)
            {
                foreach (var item in this.vboxTop)
                {
                    if (item.GetType().Equals(typeof(Gtk.CheckButton)))
                    {
                        if ((item as Gtk.CheckButton).Active)
                        {
                            // Uses the entity's runtime type, so the property named by the check
                            // button must also exist there; the names come from typeof(T).
                            object value = entity.GetType().GetProperty((item as Gtk.CheckButton).Name).GetValue(entity, null);
                            string phone = value == null ? "" : value.ToString();
                            if (phone.StartsWith("91") || phone.StartsWith("92") || phone.StartsWith("93") || phone.StartsWith("96"))
                            {
                                phones += string.IsNullOrEmpty(phone) ? "" : phone + ";";
                            }
                        }
                    }
                }
            }

            return phones;
        }

        /// <summary>
        /// Counts, over all entities and all checked phone properties, the values that pass the
        /// same prefix test as GetPhonesList. The result is the number of phone numbers to send to,
        /// used only in the confirmation text.
        /// </summary>
        private int GetPhonesListCount()
        {
            int nrContacts = 0;
            if (_objectList != null)
            {
                for (int x = 0; x < _objectList.Count; x++)
                {
                    foreach (var item in this.vboxTop)
                    {
                        if (item.GetType().Equals(typeof(Gtk.CheckButton)))
                        {
                            if ((item as Gtk.CheckButton).Active)
                            {
                                object value = _objectList[x].GetType().GetProperty((item as Gtk.CheckButton).Name).GetValue(_objectList[x], null);
                                string phone = value == null ? "" : value.ToString();
                                if (phone.StartsWith("91") || phone.StartsWith("92") || phone.StartsWith("93") || phone.StartsWith("96"))
                                {
                                    // A value that passed the prefix test is never empty, so this
                                    // check does not change the count.
                                    if (!string.IsNullOrEmpty(phone))
                                    {
                                        nrContacts++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return nrContacts;
        }
    }
}
