/*
 * Shows the pending temporary orders loaded by TmpBodyBO in a searchable grid inside a borderless
 * modal dialog, and lets the user pick one. MyBuild lays out the widgets and then calls LoadGrid,
 * which creates the business object that the search handler shares; every change to the search
 * text reloads the orders and filters them again. Enter, Escape and typed characters all pass
 * through the dialog-level key handler, which routes them to the OK button, the Cancel button or
 * the search entry. On OK the chosen row is stored in SelectedTmpBody and the dialog responds
 * Accept before destroying itself, so callers read that field after the response.
 */
using System;
using RalnoRa.Entities;
using Gtk;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using RalnoRa.Business;
using System.Linq;
using RalnoRa.Utils;

namespace XRest
{
    public partial class TmpFilesUI : Dialog
    {
        private struct GridStruct
        {
            public string Number
            {
                get;
                set;
            }

            public string Date
            {
                get;
                set;
            }

            public string Price
            {
                get;
                set;
            }
        }

        #region "UI Components Declarations"

        private VBox vboxGrid;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT cancelButton;
        private XDctrButtonWT deleteAllButton;
        private XDctrButtonWT okButton;
        private Label labelTotal;

        private HBox hboxSearch;
        private Entry entrySearch;
        private Label labelSearch;

        private DataGridList<TmpBodyBE> dataGrid;

        #endregion "UI Components Declarations"

        private TmpBodyBO control;
        /// <summary>
        /// Set only by OnOkButtonClicked; it stays null when the dialog is cancelled or closed
        /// without a usable selection.
        /// </summary>
        public TmpBodyBE SelectedTmpBody = null;
        /// <summary>
        /// Holds the last widget that ActivateKeyboard saw holding focus, and OpenKeyboard attaches
        /// the on-screen keyboard to it. It stays null until an eligible widget gains focus and is
        /// never cleared afterwards.
        /// </summary>
        private object currentFocusedObject;
        public int DocNumber = 0;
        public string DocPrice = "";

        public TmpFilesUI(Gtk.Window parent, string title)
        {
            MyBuild(parent, title);
        }

        private void MyBuild(Gtk.Window parent, string title)
        {
            Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            WidthRequest = ViewUtils.scale(600);
            HeightRequest = ViewUtils.scaleHeight(600);
            var outterVBox = new VBox();
            outterVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            outterVBox.WidthRequest = ViewUtils.scale(600);
            outterVBox.HeightRequest = ViewUtils.scaleHeight(600);
            var fixedOut = new Fixed();
            // The Fixed container carries the skin background, and outterVBox is placed at its
            // origin, so both use the same scaled 600x600 size.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedOut, ViewUtils.scale(600), ViewUtils.scaleHeight(600));

            //=== Title ===

            Label labelTitle = new Label(title);
            SkinUtilsUI.Font.SetLabelFont(labelTitle, true, SkinUtilsUI.Font.FontSize.H2);

            //=== Button panel HBox ===//

            // Label & entry for searching

            labelSearch = new Label(Language.Translate(29));
            SkinUtilsUI.Font.SetLabelFont(labelSearch, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            labelSearch.Xalign = 0;
            labelSearch.SetPadding(5, 0);
            labelSearch.HeightRequest = ViewUtils.scaleHeight(40);
            entrySearch = new Entry();
            entrySearch.HeightRequest = ViewUtils.scaleHeight(40);

            // When user focus on any entry
            entrySearch.FocusInEvent += ActivateKeyboard;
            // Every edit re-runs the search filter, including characters inserted by
            // OnKeyboardRelease and by the on-screen keyboard.
            entrySearch.Changed += OnTextInsert;

            // Create keyboarsd button
            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboardButton.WidthRequest = ViewUtils.scaleHeight(40);
            keyboardButton.HeightRequest = ViewUtils.scaleHeight(40);
            // Stays disabled until ActivateKeyboard sees an eligible widget take focus.
            keyboardButton.Sensitive = false;
            keyboardButton.Clicked += OpenKeyboard;

            hboxSearch = new HBox();
            hboxSearch.PackStart(labelSearch, false, false, 5);
            hboxSearch.PackStart(entrySearch, true, true, 5);
            hboxSearch.PackStart(keyboardButton, false, false, 5);

            cancelButton = new XDctrButtonWT(ButtonType.Cancel);
            cancelButton.HeightRequest = ViewUtils.scaleHeight(45);
            cancelButton.Clicked += OnCancelCancelClicked;

            deleteAllButton = new XDctrButtonWT(ButtonType.Trash);
            deleteAllButton.HeightRequest = ViewUtils.scaleHeight(45);
            deleteAllButton.Clicked += OnDeleteAllButtonClicked;

            okButton = new XDctrButtonWT(ButtonType.Accept);
            okButton.HeightRequest = ViewUtils.scaleHeight(45);
            okButton.Clicked += OnOkButtonClicked;

            // Only OK and Cancel are packed here; PackEnd places the first packed widget
            // rightmost, so OK ends up to the right of Cancel.
            HBox hbButtons = new HBox();
            hbButtons.PackEnd(okButton, false, false, 5);
            hbButtons.PackEnd(cancelButton, false, false, 5);

            vboxGrid = new VBox();

            //=== Packing ===

            outterVBox.PackStart(labelTitle, false, true, 5);
            outterVBox.PackStart(hboxSearch, false, true, 5);
            outterVBox.PackStart(vboxGrid, true, true, 5);

            outterVBox.PackStart(hbButtons, false, true, 5);

            fixedOut.Put(outterVBox, 0, 0);

            base.VBox.Add(fixedOut);

            // LoadGrid packs into vboxGrid and creates the control object that OnTextInsert relies
            // on, so it must run after vboxGrid exists and before any search text is typed.
            LoadGrid();

            KeyReleaseEvent += OnKeyboardRelease;

            // Because the buttons cannot take focus, keyboard focus stays on the search entry or
            // the grid, and Enter and Escape reach only OnKeyboardRelease instead of activating a
            // focused button.
            okButton.CanFocus = false;
            deleteAllButton.CanFocus = false;
            cancelButton.CanFocus = false;
            keyboardButton.CanFocus = false;

            ShowAll();
        }

        /// <summary>
        /// Handles keys on release at dialog level. Enter or keypad Enter clicks OK, and Escape
        /// clicks Cancel. When the grid lacks focus, Up or Down moves focus into it and selects the
        /// first row, but only if there is at least one row. A number, letter or special character
        /// typed while the search entry is unfocused moves focus there and inserts that character,
        /// which fires Changed and filters the grid.
        /// </summary>
        protected void OnKeyboardRelease(object o, KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                okButton.Click();
                return;
            }
            else if (args.Event.Key == Gdk.Key.Escape)
            {
                cancelButton.Click();
                return;
            }
            else if (Focus != dataGrid.TreeView)
            {
                if (args.Event.Key == Gdk.Key.Down || args.Event.Key == Gdk.Key.Up)
                {
                    if (dataGrid.DocumentList.Count > 0)
                    {
                        dataGrid.TreeView.GrabFocus();
                        dataGrid.SelectedRow = 0;
                        return;
                    }
                }
            }

            if (KeyboardMapper.IsNumber(args.Event.Key) || KeyboardMapper.IsLetter(args.Event.Key) || KeyboardMapper.IsSpecialCharacter(args.Event.KeyValue))
            {
                if (Focus != entrySearch)
                {
                    Focus = entrySearch;
                    entrySearch.InsertText(KeyboardMapper.GetCharFromKey(args.Event.KeyValue));
                }
            }
        }

        #region "Button Events"

        /// <summary>
        /// Responds Cancel before destroying, so code waiting on the response sees Cancel and
        /// SelectedTmpBody is left null.
        /// </summary>
        protected void OnCancelCancelClicked(XDctrButtonWT sender)
        {
            base.Respond(ResponseType.Cancel);
            this.Destroy();
        }

        /// <summary>
        /// Does nothing, and leaves the dialog open, when no row is selected (-1) or when the grid
        /// returns no document for the selected row.
        /// </summary>
        protected void OnOkButtonClicked(XDctrButtonWT sender)
        {
            if (dataGrid.SelectedRow != -1)
            {
                SelectedTmpBody = (TmpBodyBE)dataGrid.GetSelectedDocument();

                if (SelectedTmpBody == null)
                {
                    return;
                }
                base.Respond(ResponseType.Accept);
                this.Destroy();
            }
        }

        #endregion "Buttons Events"

        /// <summary>
        /// Builds the grid from a fresh TmpBodyBO load. Each column spec is a comma-separated
        /// header text, entity property, alignment and width; for example, the first column shows
        /// Number right-aligned at width 70. The total label beneath the grid is built once from
        /// control.TotalHolder, and later searches do not refresh it.
        /// </summary>
        private void LoadGrid()
        {
            control = new TmpBodyBO();
            control.LoadAll();
            dataGrid = new DataGridList<TmpBodyBE>(control.TemporaryOrdersList, new string[]
            {
                Language.Translate(8655) + ",Number,right,70",
                Language.Translate(13047) + ",UserId,right,50",
                Language.Translate(10325) + ",UserName,left,200",
                Language.Translate(8656) + ",OrderDateHolder,left,150",
                Language.Translate(8657) + ",TotalHolder,right,100",
                Language.Translate(4236) + ",CustomerKeyId,right,70",
                Language.Translate(4256) + ",CustomerName,left,200"
            });
            dataGrid.WidthRequest = 400;
            dataGrid.HeightRequest = 350;
            dataGrid.HeadersClickable = false;
            dataGrid.SetSortableAndReordenable(false, false);
            dataGrid.SetTextMargin(40);
            dataGrid.SetTextFont("Bold 12");
            dataGrid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);

            dataGrid.ShowAll();

            Pango.FontDescription fontDescription = Pango.FontDescription.FromString("Sans 14");
            labelTotal = new Label(Language.Translate(10202) + ": " + control.TotalHolder);
            SkinUtilsUI.Font.SetLabelFont(labelTotal, true, SkinUtilsUI.Font.FontSize.H2);
            labelTotal.ModifyFont(fontDescription);
            labelTotal.SetSizeRequest(310, 50);
            labelTotal.Xalign = 1;

            vboxGrid.PackStart(dataGrid, true, true, 5);
            vboxGrid.PackStart(labelTotal, false, true, 5);
            vboxGrid.ShowAll();
        }

        /// <summary>
        /// Runs on every text change. It reloads all orders through control.LoadAll, then shows the
        /// whole list when the text is blank or only whitespace, and otherwise only the matching
        /// rows.
        /// </summary>
        protected void OnTextInsert(object sender, EventArgs args)
        {
            control.LoadAll();
            if (entrySearch.Text.Trim().Equals(""))
            {
                dataGrid.ModifyList(control.TemporaryOrdersList);
            }
            else
            {
                List<TmpBodyBE> list = new List<TmpBodyBE>();
                try
                {
                    // The lookup is lowercased, and every field except Number and TotalHolder is
                    // lowercased before comparing, so those two match only the text exactly as it
                    // is produced.
                    string lookup = entrySearch.Text.ToLower();
                    // A row matches when any of Number, OrderDate, CustomerKeyId, CustomerName,
                    // UserId, UserName or TotalHolder contains the lookup. The nested checks reach
                    // TotalHolder only when every earlier field misses. For example, the lookup
                    // "12" keeps order 312 at the first check.
                    list = control.TemporaryOrdersList.Where(delegate (TmpBodyBE item)
                    {
                        if (!item.Number.ToString().Contains(lookup))
                        {
                            if (!item.OrderDate.ToString().ToLower().Contains(lookup) &&
                                !item.CustomerKeyId.ToLower().Contains(lookup) &&
                                !item.CustomerName.ToLower().Contains(lookup))
                            {
                                if (!item.UserId.ToString().ToLower().Contains(lookup) &&
                                    !item.UserName.ToLower().Contains(lookup))
                                {
                                    return item.TotalHolder.Contains(lookup);
                                }
                                return true;
                            }
                            return true;
                        }
                        return true;
                    }).ToList();
                }
                catch (Exception)
                {
                }
                // If the filter throws, for example on a null text field, list keeps its empty
                // initial value and the grid shows no rows.
                if (list == null)
                {
                    dataGrid.ModifyList(control.TemporaryOrdersList);
                }
                else
                {
                    dataGrid.ModifyList(list);
                }
            }
            dataGrid.ShowAll();
        }

        #region "Other Events"

        protected void OnDeleteAllButtonClicked(XDctrButtonWT sender)
        {
        }

        /// <summary>
        /// Enables the keyboard button only when the sender's exact runtime type is Entry, TextView
        /// or FormatedEntryWT and that widget holds focus; subclasses of these types do not match.
        /// The button is disabled first, so focus on anything else leaves it off, while
        /// currentFocusedObject keeps its previous value.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;

            // If selected widget is an entry
            if (sender.GetType() == typeof(Entry) && (sender as Entry).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
            // If selected widget is a TextView
            if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
            // If selected widget is a formatted entry
            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }

        /// <summary>
        /// Opens a KeyboardWT bound by reference to the stored Entry or TextView. Any other stored
        /// type falls through both branches and opens nothing.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(Entry))
                {
                    Entry entry = currentFocusedObject as Entry;
                    KeyboardWT keyboardWT = new KeyboardWT(this, ref entry, false, true);

                    ShowAll();
                }
                else if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView textView = currentFocusedObject as TextView;
                    KeyboardWT keyboardWT = new KeyboardWT(this, ref textView, false, true);
                    keyboardWT.Modal = true;
                }
            }
        }

        #endregion "Other Events"
    } 
}
