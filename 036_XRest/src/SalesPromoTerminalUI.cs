/*
 * A modal, undecorated dialog that edits a sales promotion's shop description and the set of
 * terminals it applies to. The constructor loads every terminal from TerminalProvider and builds
 * one check button per terminal, named "cbTerminal" plus its Id, together with an "all terminals"
 * master box. Two toggle handlers keep the master and the individual boxes consistent, each using
 * a flag to stop the other from cascading back. Save writes the text and the checked ids into the
 * promotion held in currentPromo and closes the window, while Exit only closes it. The keyboard
 * button opens an on-screen keyboard for the last focused entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace XRest
{
    public class SalesPromoTerminalUI : Gtk.Window
    {
        private Fixed mainFixed;
        private VBox mainVBox;
        private HBox windowFooter;
        private HBox shopLine;
        private HBox terminalLine;
        private HBox spacerLine;
        private XDctrButtonWT btExit;
        private XDctrButtonWT btSave;
        private XDctrButtonWT btKeyboard;
        private Label lbShop;
        private Label lbTerminals;
        private EntryXD txShop;
        private Gtk.Frame _frameTerminals;
        private List<TerminalBE> _terminalList;
        private bool allTerminalsToggle = false;
        private bool terminalToggle = false;
        /// <summary>
        /// Static, so it is shared by every instance of this window; the constructor overwrites it
        /// and SaveClicked writes into whatever it holds at that moment.
        /// </summary>
        private static SalesPromoBE currentPromo;
        /// <summary>
        /// The last widget that gained focus with a supported type; OpenKeyboard uses it to choose
        /// the keyboard.
        /// </summary>
        private object currentEntry;
        private Gtk.ScrolledWindow _scroolBarTerminal;

        public SalesPromoTerminalUI(Gtk.Window parent, ref SalesPromoBE mCurrentPromo) : base(Gtk.WindowType.Toplevel) {
            // Any exception is logged and swallowed, so the window may be left partly built and
            // not shown.
            try {

                currentPromo = mCurrentPromo;

                Decorated = false;
                WidthRequest = RalnoRa.Utils.ViewUtils.scale(400);
                HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(300);
                WindowPosition = WindowPosition.CenterAlways;
                TypeHint = Gdk.WindowTypeHint.Dialog;
                Modal = true;
                TransientFor = parent;
                Resizable = false;
                

                mainFixed = new Fixed();
                SkinUtilsUI.Background.SetFixedBackgroundColor(mainFixed, ViewUtils.scale(400), ViewUtils.scaleHeight(300));
                this.Add(mainFixed);

                lbShop = new Label();
                lbShop.WidthRequest = ViewUtils.scale(150);
                lbShop.Text = RalnoRa.Utils.Localization.Language.Translate(14256) + ": ";
                lbShop.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbShop);
                SkinUtilsUI.Font.SetLabelFontColor(lbShop, "");

                txShop = new EntryXD();
                txShop.Text = currentPromo.ShopDescription;
                txShop.FocusInEvent += ActivateKeyboard;

                shopLine = new HBox(false, 10);
                shopLine.PackStart(lbShop, false, false, 0);
                shopLine.PackStart(txShop, false, false, 0);

                VBox terminalNameLine = new VBox();

                lbTerminals = new Label();
                lbTerminals.WidthRequest = ViewUtils.scale(150);
                lbTerminals.Text = Language.Translate(1007);
                lbTerminals.Xalign = 0;
                SkinUtilsUI.Font.SetLabelFont(lbTerminals);
                SkinUtilsUI.Font.SetLabelFontColor(lbTerminals, "");

                terminalNameLine.PackStart(lbTerminals, false, false, 0);

                _frameTerminals = new Gtk.Frame(Language.Translate(40071));
                _frameTerminals.WidthRequest = 140;
                // The frame's first child is taken to be its title label, so the title gets the
                // paragraph font.
                SkinUtilsUI.Font.SetLabelFont((_frameTerminals.Children[0]) as Gtk.Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);

                VBox frameVbox = new VBox();

                // adiciona checkbox todos os terminais
                Gtk.CheckButton cbAllTerminalBtn = new Gtk.CheckButton("("+Language.Translate(40541)+")");
                cbAllTerminalBtn.Name = "cbAllTerminals";
                // The master box starts checked and is cleared below as soon as one terminal is
                // missing from the promotion.
                cbAllTerminalBtn.Active = true;
                frameVbox.PackStart(cbAllTerminalBtn, true, true, 0);
                SkinUtilsUI.Font.SetLabelFont((cbAllTerminalBtn.Children[0]) as Gtk.Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                
                TerminalProvider terminalProvider = new TerminalProvider();
                _terminalList = terminalProvider.GetAll();

                foreach (TerminalBE terminal in _terminalList)
                {
                    Gtk.CheckButton cbTerminalBtn = new Gtk.CheckButton(terminal.Description);
                    cbTerminalBtn.Name = "cbTerminal" + terminal.Id.ToString();
                    // Membership is tested on the id as a string, matching the string ids that
                    // SaveClicked writes back.
                    if (currentPromo.TerminalList.Contains(terminal.Id.ToString()))
                    {
                        cbTerminalBtn.Active = true;
                    }
                    else
                    {
                        // For example, with three terminals and a promotion that lists two of
                        // them, the master box ends up unchecked.
                        cbAllTerminalBtn.Active = false;
                    }

                    // Attached only after Active is set, so the initial checking does not run
                    // CbTerminal_Toggled during construction.
                    cbTerminalBtn.Toggled += CbTerminal_Toggled;

                    frameVbox.PackStart(cbTerminalBtn, true, true, 0);
                    SkinUtilsUI.Font.SetLabelFont((cbTerminalBtn.Children[0]) as Gtk.Label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                }

                // An empty expanding box that absorbs spare height so the check buttons stay
                // packed at the top.
                frameVbox.PackStart(new VBox(), true, true, 0);

                // Attached after the loop, so clearing the master box at construction does not
                // uncheck every terminal.
                cbAllTerminalBtn.Toggled += CbAllTerminals_Activated;

                _frameTerminals.Add(frameVbox);

                terminalLine = new HBox(false, 10);
                terminalLine.PackStart(terminalNameLine, false, false, 0);
                terminalLine.PackStart(_frameTerminals, true, true, 0);

                spacerLine = new HBox();


                //botão salvar
                btSave = new XDctrButtonWT(ButtonType.Apply);
                btSave.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(SaveClicked);

                //botão sair
                btExit = new XDctrButtonWT(ButtonType.Close);
                btExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(ExitClicked);

                //botão teclado
                btKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
                btKeyboard.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OpenKeyboard);

                windowFooter = new HBox();
                windowFooter.PackStart(btKeyboard, false, false, 0);
                // An empty Fixed used only as a spacer between the keyboard button and the
                // right-hand buttons.
                windowFooter.PackStart(new Fixed(), false, false, 0);
                windowFooter.PackEnd(btSave, false, false, 0);
                windowFooter.PackEnd(btExit, false, false, 5);


                mainVBox = new VBox(false, 10);
                mainVBox.WidthRequest = ViewUtils.scale(400);
                mainVBox.HeightRequest = ViewUtils.scaleHeight(300);
                mainVBox.BorderWidth = (uint)ViewUtils.scale(15);
                mainVBox.PackStart(shopLine, false, false, 3);
                mainVBox.PackStart(terminalLine, true, true, 0);
                mainVBox.PackStart(spacerLine, false, false, 0);
                mainVBox.PackStart(windowFooter, false, false, 0);

                mainFixed.Put(mainVBox, 0, 0);
                ShowAll();

            } catch (Exception e) {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Reacts to a single terminal box: unchecking one clears the master box, and checking one
        /// sets the master only when every terminal is checked. The handler does nothing when
        /// allTerminalsToggle is set, because the change came from the master box.
        /// </summary>
        private void CbTerminal_Toggled(object sender, EventArgs e)
        {
            if (!allTerminalsToggle)
            {
                // Raised before changing the master box, so CbAllTerminals_Activated skips its
                // loop and does not overwrite the individual boxes.
                terminalToggle = true;
                // Looks up the master box by name inside the frame's VBox.
                CheckButton allTerminalChackBtn = (CheckButton)WidgetUtil.GetElementByName((_frameTerminals.Children[0]) as Gtk.VBox, "cbAllTerminals");

                if (!(sender as CheckButton).Active && allTerminalChackBtn != null)
                {
                    allTerminalChackBtn.Active = false;
                }
                else
                {
                    int activeCount = 0;

                    for (int i = 0; i < _terminalList.Count; i++)
                    {
                        // Each box is found by the same name built in the constructor. For
                        // example, with three terminals that are all checked, activeCount reaches
                        // 3 and the master box becomes checked.
                        if (((CheckButton)WidgetUtil.GetElementByName((_frameTerminals.Children[0]) as Gtk.VBox, "cbTerminal" + _terminalList[i].Id.ToString())).Active)
                        {
                            activeCount++;
                        }
                    }

                    allTerminalChackBtn.Active = (_terminalList.Count == activeCount) ? true : false;
                }

            }
            // Reset on every path, including when the handler was skipped.
            terminalToggle = false;
        }

        /// <summary>
        /// Copies the master box's state to every check button in the frame's VBox, including the
        /// master itself, which does not change.
        /// </summary>
        private void CbAllTerminals_Activated(object sender, EventArgs e)
        {
            if (!terminalToggle)
            {
                foreach (Gtk.Widget widget in _frameTerminals.Children)
                {
                    if (widget.GetType().Equals(typeof(Gtk.VBox)))
                    {
                        foreach (Gtk.Widget innerWidget in ((Gtk.VBox)widget).Children)
                        {
                            // The exact type is compared, so only plain CheckButton widgets match,
                            // not subclasses.
                            if (innerWidget.GetType().Equals(typeof(Gtk.CheckButton)))
                            {
                                // Set before each assignment so the Toggled event of each terminal
                                // box returns without touching the master box.
                                allTerminalsToggle = true;
                                ((Gtk.CheckButton)innerWidget).Active = (sender as CheckButton).Active;
                            }
                        }
                    }
                }
            }
            // Cleared after the loop, and also on the skipped path.
            allTerminalsToggle = false;
        }

        /// <summary>
        /// Does nothing until ActivateKeyboard has stored a focused entry.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentEntry != null)
            {
                if (currentEntry.GetType() == typeof(EntryXD))
                {
                    EntryXD _elem = currentEntry as EntryXD;
                    // An integer entry gets the numeric keyboard; the result of Run is cast to
                    // Decimal and written back as text.
                    if (_elem.Format == EntryXD.FormatType.Integer)
                    {
                        XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(this, "", false, "");
                        Decimal retValue = (Decimal)keyboard.Run();
                        ((EntryXD)_elem).Text = retValue.ToString();
                    }
                    else
                    {
                        EntryXD _tmpElem = currentEntry as EntryXD;
                        // The entry is passed by ref so the keyboard can edit it directly; ShowAll
                        // redraws this window afterwards.
                        new KeyboardWT(this, ref _tmpElem, true);
                        this.ShowAll();
                    }
                }
                else if (currentEntry.GetType() == typeof(TextView))
                {
                    TextView _tmpElem = currentEntry as TextView;
                    new KeyboardWT(this, ref _tmpElem, true, true).Modal = true;
                }
            }
        }

        /// <summary>
        /// Attached only to txShop in this class. The button is disabled first and re-enabled only
        /// when the sender's exact type is Entry, TextView or EntryXD and it has focus.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            btKeyboard.Sensitive = false;

            if ((sender.GetType() == typeof(Entry)) && ((sender as Entry).IsFocus))
            {
                // currentEntry keeps its earlier value when no branch matches.
                currentEntry = sender;
                btKeyboard.Sensitive = true;
            }

            if ((sender.GetType() == typeof(TextView)) && ((sender as TextView).IsFocus))
            {
                currentEntry = sender;
                btKeyboard.Sensitive = true;
            }

            if ((sender.GetType() == typeof(EntryXD)) && ((sender as EntryXD).IsFocus))
            {
                currentEntry = sender;
                btKeyboard.Sensitive = true;
            }
        }

        protected void ExitClicked(XDctrButtonWT button) {
            this.Destroy();
        }

        protected void SaveClicked(XDctrButtonWT button) {
            try {

                // Writes into the promotion object held in the static field, not into a copy made
                // here.
                currentPromo.ShopDescription = txShop.Text;

                // A set, so an id appears only once even if two terminals share one.
                HashSet<string> terminalIdSet = new HashSet<string>();
                
                for (int i = 0; i < _terminalList.Count; i++)
                {
                    if(((CheckButton)WidgetUtil.GetElementByName((_frameTerminals.Children[0]) as Gtk.VBox, "cbTerminal" + _terminalList[i].Id.ToString())).Active)
                    {
                        terminalIdSet.Add(_terminalList[i].Id.ToString());
                    }
                }

                // Replaces the promotion's terminal list with the checked ids; with nothing
                // checked it becomes an empty array.
                currentPromo.TerminalList = terminalIdSet.ToArray();

            } catch (Exception e) {
                Log.Write(e);
            }

            // Outside the try, so the window closes even when saving throws.
            Destroy();
        }
    }
}
