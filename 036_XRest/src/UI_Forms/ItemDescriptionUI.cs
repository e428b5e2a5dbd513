/*
 * Builds a modal, undecorated dialog for editing the per-language translations of one item
 * description held by the view model. The left column has a language picker, a title entry and a
 * description text view, with New, Add and Remove buttons below them. The grid on the right shows
 * DataContext.Translations. Selecting a row copies its language, title and description into the
 * editors. Add builds a translation from the editors, Remove deletes the selected one, and each
 * refreshes the grid from the same list. Save calls the view model's Save and closes, Exit only
 * closes, and the keyboard button opens an on-screen keyboard for the focused widget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using XDctrButtonWT = XRest.XDctrButtonWT;
using XDctrGridView = XRest.XDctrGridView;
using XDctrGridViewColumn = XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using ViewUtils = RalnoRa.Utils.ViewUtils;

namespace XRest.UI_Forms
{
    /// <summary>
    /// Window bound to ItemDescriptionViewModel; all widgets and their handlers are created in the
    /// constructor, so the editors live only as captured locals.
    /// </summary>
    public class ItemDescriptionUI : BindableWindow<ItemDescriptionViewModel>
    {
        private XDctrButtonWT btNew;
        private XDctrButtonWT btAdd;
        private XDctrButtonWT btRemove;
        /// <summary>
        /// Assigned late in the constructor, after the Remove handler that reads it is attached;
        /// the handler only runs on a click, by which time the field is set.
        /// </summary>
        private XDctrGridView<ItemDescription> gridView;
        private XDctrButtonWT btnSave;
        private XDctrButtonWT btnExit;
        private XDctrButtonWT btnKeyboard;
        
        public ItemDescriptionUI(ItemDescriptionViewModel viewModel)
        {
            
            // Set first because later lines read DataContext (the label text, KeyId, Type,
            // Translations) and BindWidgetProperty needs a source.
            DataContext = viewModel;
            Decorated = false;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            TransientFor = WidgetUtil.GetActiveWindow();
            // The layout is designed at 800x400 and scaled; the background Fixed and the inner box
            // use the same scaled sizes so they cover the window.
            WidthRequest = ViewUtils.scale(800);
            HeightRequest = ViewUtils.scaleHeight(400);
            WindowPosition = WindowPosition.CenterAlways;
            Title = "ItemDescriptionUI";

            Fixed fixBg = new Fixed();
            fixBg.WidthRequest = ViewUtils.scale(800);
            fixBg.HeightRequest = ViewUtils.scaleHeight(400);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixBg, ViewUtils.scale(800), ViewUtils.scaleHeight(400));
            
            VBox.Add(fixBg);
            
            var box = new VBox
            {
                BorderWidth = 10
            };
            box.SetSizeRequest(ViewUtils.scale(800) - 4, ViewUtils.scaleHeight(400));

            fixBg.Put(box, 0, 0);
                        
            var boxHor = new HBox();
            var boxVer = new VBox();
            var labelItemDescription = new Label
            {
                Xalign = 0,
                Text = DataContext.ItemDescription
            };
            SkinUtilsUI.Font.SetLabelFont(labelItemDescription, true, SkinUtilsUI.Font.FontSize.H4);
            // The label gets its starting text above, and this binding keeps it in step when
            // ItemDescription changes later.
            BindWidgetProperty(labelItemDescription, "Text", "ItemDescription");
            boxVer.PackStart(labelItemDescription, false, false, 0);
            var box1 = new HBox();
            var lblTransl = new Label(Language.Translate(4261)) {Xalign = 0};
            SkinUtilsUI.Font.SetLabelFont(lblTransl);
            box1.PackStart(lblTransl, false, false, 0);
            // Each pair's Key is what gets stored as a translation's IsoCode (Add) and matched
            // against it (row selection, initial fill); Value is the text shown beside it.
            List<KeyValuePair<string, string>> cbgCountryItems = viewModel.GetAllLanguages();
            var columns =
                new Dictionary<string, Tuple<string, int>>
                {
                    {
                        "Key",
                        new Tuple<string, int>(Language.Translate(4251),
                            ViewUtils.scale(30))
                    },
                    {
                        "Value",
                        new Tuple<string, int>(Language.Translate(4256),
                            ViewUtils.scale(80))
                    }
                };
            // With an entry, typed text is autocompleted against column index 1, and HasToMatch is
            // set so the text has to match an item.
            var cbgCountry = new ComboBoxGridXD(columns)
            {
                HasEntry = true,
                HasToMatch = true,
                AutoCompleteColumn = 1
            };
            cbgCountry.SetItemsSource(cbgCountryItems);
            cbgCountry.WidthRequest = ViewUtils.scale(200);
            box1.PackEnd(cbgCountry, false, false, 0);
            boxVer.PackStart(box1, false, false, 5);
            var box2 = new HBox();
            var lblDescriptionTitle = new Label(Language.Translate(LanguageIndex.Title)) {Xalign = 0};
            SkinUtilsUI.Font.SetLabelFont(lblDescriptionTitle);
            box2.PackStart(lblDescriptionTitle, false, false, 0);
            var txTitle = new EntryXD {WidthRequest = ViewUtils.scale(200)};
            box2.PackEnd(txTitle, false, false, 0);
            boxVer.PackStart(box2, false, false, 5);
            var boxD = new VBox();
            var lblDescription = new Label(Language.Translate(LanguageIndex.DESCRIPTION)) {Xalign = 0};
            SkinUtilsUI.Font.SetLabelFont(lblDescription);
            boxD.PackStart(lblDescription, false, false, 0);
            var tvDescription = new TextView();
            boxD.PackStart(tvDescription, true, true, 0);
            boxVer.PackStart(boxD, true, true, 5);

            var box3 = new HBox();
            btNew = new XDctrButtonWT(ButtonType.New);
            btNew.Clicked += ba =>
            {
                // Only clears the editors and selects the first language; Translations and the
                // grid are not touched until Add is pressed.
                cbgCountry.Active = 0;
                txTitle.Text = "";
                tvDescription.Buffer.Text = "";
            };
            box3.PackStart(btNew, false, false, 5);
            btRemove = new XDctrButtonWT(ButtonType.Remove);
            btRemove.Clicked += ba =>
            {
                if (gridView.SelectedItem != null)
                {
                    var tmpDesc = gridView.SelectedItem;
                    // Removes every translation whose IsoCode and KeyId both match the selected
                    // one, so duplicates go together; SetSource then redraws the grid from the
                    // changed list.
                    DataContext.Translations.RemoveAll(desc => (desc.IsoCode == tmpDesc.IsoCode) && (desc.KeyId == tmpDesc.KeyId));
                    gridView.SetSource(DataContext.Translations);
                }
                else
                {
                    MessageDispatcher.Show(Language.Translate(LanguageIndex.NO_TRANSLATION_SELECTED), Constant.ApplicationName, MessageButton.OK,
                        MessageImage.Stop);
                }
            };

            box3.PackEnd(btRemove, false, false, 5);
            btAdd = new XDctrButtonWT(ButtonType.Add);
            btAdd.Clicked += ba =>
            {
                var tmpItemDescription = new ItemDescription();
                tmpItemDescription.KeyId = DataContext.KeyId;
                // With no language selected the code is an empty string, and that empty code then
                // goes through the duplicate check like any other.
                tmpItemDescription.IsoCode = cbgCountry.Selected != null ? ((KeyValuePair<string, string>)cbgCountry.Selected).Key : "";
                tmpItemDescription.Title = txTitle.Text;
                tmpItemDescription.Description = tvDescription.Buffer.Text;
                tmpItemDescription.Type = DataContext.Type;
                
                // Duplicates are judged by IsoCode alone, not KeyId. If a "de" entry exists,
                // adding "de" again shows the message with "de" put into the format and returns
                // without adding, so changing a translation means Remove, then Add.
                if (DataContext.Translations.Any(item => (item.IsoCode == tmpItemDescription.IsoCode)))
                {
                    MessageDispatcher.Show(String.Format(Language.Translate(LanguageIndex.TRANSLATION_ALREADY_ADDED), tmpItemDescription.IsoCode), Constant.ApplicationName, MessageButton.OK,
                        MessageImage.Stop);
                    return;
                }
                DataContext.Translations.Add(tmpItemDescription);
                gridView.SetSource(DataContext.Translations);
            };
            box3.PackEnd(btAdd, false, false, 5);
            boxVer.PackStart(box3, false, false, 0);
            boxHor.PackStart(boxVer, false, false, 5);

            var columnsGrid = new List<XDctrGridViewColumn.Settings>();
            columnsGrid.Add(new XDctrGridViewColumn.Settings("IsoCode", typeof(string), true, false)
            {
                Caption = "IsoCode",
            });
            columnsGrid.Add(new XDctrGridViewColumn.Settings("Title", typeof(string), true, false)
            {
                Caption = Language.Translate(LanguageIndex.Title),
            });
            // The grid gets the same list object the handlers change in place; each change is
            // followed by SetSource so the rows follow the list.
            gridView = new XDctrGridView<ItemDescription>(DataContext.Translations, null, columnsGrid, false, false);
            gridView.SelectedItemChanged += delegate(object sender, EventArgs args)
            {
                if (gridView.SelectedItem != null)
                {
                    // If no language has this IsoCode, FirstOrDefault yields a default pair with a
                    // null Key rather than throwing.
                    cbgCountry.Selected = cbgCountryItems.FirstOrDefault(x => x.Key == gridView.SelectedItem.IsoCode);
                    txTitle.Text = gridView.SelectedItem.Title;
                    tvDescription.Buffer.Text = gridView.SelectedItem.Description;
                }
            };
            boxHor.PackEnd(gridView, true, true, 5);

            box.PackStart(boxHor, true, true, 0);

            var buttonBox = new HBox();
            btnKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
            btnKeyboard.Clicked += OnButtonKeyboardClicked;
            buttonBox.PackStart(btnKeyboard, false, false, 5);
            btnSave = new XDctrButtonWT(ButtonType.Save);
            btnSave.Clicked += OnButtonSaveClicked;
            buttonBox.PackEnd(btnSave, false, false, 5);
            btnExit = new XDctrButtonWT(ButtonType.Exit);
            btnExit.Clicked += OnButtonExitClicked;
            buttonBox.PackEnd(btnExit, false, false, 5);
            // An empty Fixed packed with padding 10 acts as a gap between the edit area and the
            // bottom buttons.
            box.PackStart(new Fixed(), false, false, 10);
            box.PackEnd(buttonBox, false, false, 5);

            //Fill form
            if ((DataContext.Translations != null) && (DataContext.Translations.Count > 0))
            {
                // Preloads the editors from the first visible row; FindIndex gives -1 when that
                // row's IsoCode is not among the languages.
                cbgCountry.Active = cbgCountryItems.FindIndex(x => x.Key == gridView.VisibleRows[0].IsoCode);
                txTitle.Text = gridView.VisibleRows[0].Title;
                tvDescription.Buffer.Text = gridView.VisibleRows[0].Description;
            }
            
            ShowAll();
        }

        private void OnButtonExitClicked(XDctrButtonWT button)
        {
            // Add and Remove have already changed DataContext.Translations in place; Exit does not
            // undo those changes, it only skips Save.
            Destroy();
        }

        private void OnButtonSaveClicked(XDctrButtonWT button)
        {
            // Save runs before Destroy, so the view model persists while the window still exists.
            DataContext.Save();
            Destroy();
        }

        private void OnButtonKeyboardClicked(XDctrButtonWT button)
        {
            if (Focus != null) 
            {
                // Types are compared exactly, so subclasses of these widgets match no branch, and
                // an EntryXD never falls through to the plain Entry branch.
                if (Focus.GetType() == typeof(EntryXD))
                {
                    var entry = Focus as EntryXD;
                    EntryXD textEntry;
                    // Text-format entries get the full keyboard; any other format gets the numeric
                    // keypad instead.
                    if (entry.Format == EntryXD.FormatType.Text)
                    {
                        textEntry = Focus as EntryXD;
                        new KeyboardWT(this, ref textEntry, true);
                    }
                    else
                    {
                        XDctrNumericKeyboardWT frmKeyb = new XDctrNumericKeyboardWT(this, "", false, "");
                        var fl = frmKeyb.Run();
                        // The keypad result is cast to decimal and written as a string, e.g. 12.5
                        // becomes "12.5" in the entry.
                        entry.Text = ((decimal)fl).ToString();
                    }
                }
                else if (Focus.GetType() == typeof(TextView))
                {
                    var textView = Focus as TextView;
                    // Only this keyboard, opened for the multi-line description, is marked modal
                    // after it is created.
                    new KeyboardWT(this, ref textView, true, true).Modal = true;
                }
                else if (Focus.GetType() == typeof(Entry))
                {
                    Entry plainEntry = Focus as Entry;
                    new KeyboardWT(this, ref plainEntry, true, true);
                }
                else if (Focus.GetType() == typeof(SpinButton))
                {
                    SpinButton spinButton = Focus as SpinButton;
                    XDctrNumericKeyboardWT frmKeyb = new XDctrNumericKeyboardWT(this, "", false, "");
                    var fl = frmKeyb.Run();
                    // The keypad result is assigned to the spin button's Value directly, without
                    // going through text.
                    spinButton.Value = fl;
                }
            }
        }
    }
}
