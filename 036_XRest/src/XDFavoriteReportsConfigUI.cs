/*
 * Shows a modal dialog for choosing and ordering favorite reports. The left box holds the static
 * and dynamic reports that are not favorites, the right box holds the favorites, and arrow buttons
 * move the selected item between the boxes or within the favorites. Each handler edits the backing
 * list first and then rebuilds the affected box from it through ConvertList, so the lists, not the
 * widgets, carry the order. The constructor builds, lays out and runs the dialog. Pressing OK
 * passes the favorites' keys, in their current order, to SyvoVans.SaveFavorites and sets
 * DialogResult to true.
 */
using Gtk;
using System;
using System.Linq;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using RalnoRa.GC.Reports.Model;

namespace XRest
{
    /// <summary>
    /// Reports configuration UI (favorites)
    /// </summary>
    public class XDFavoriteReportsConfigUI
    {
        /// <summary>
        /// The dialog result.
        /// </summary>
        private bool _dialogResult = false;

        /// <summary>
        /// The reports list (not favorites).
        /// </summary>
        private List<KeyValuePair<object, string>> _reportsList;

        /// <summary>
        /// The favorite reports list.
        /// </summary>
        private List<KeyValuePair<object, string>> _favoritesList;

        /// <summary>
        /// The reports list (not favorites) UI.
        /// </summary>
        private ListItemSelectionBoxWT _reportsListUI;

        /// <summary>
        /// The favorite reports list UI.
        /// </summary>
        private ListItemSelectionBoxWT _favoritesListUI;


        /// <summary>
        /// Initializes a new instance of the <see cref="XDFavoriteReportsConfigUI"/> class.
        /// </summary>
        /// <param name="parent">Parent window.</param>
        public XDFavoriteReportsConfigUI(Gtk.Window parent)
        {
            #region UI Variables

            // common form margin
            int formInnerMargin = ViewUtils.scale(10);
            int formInnerVerticalMargin = ViewUtils.scaleHeight(10);
            int favoritesButtonSize = ViewUtils.scale(40);
            // lists
            int listBoxWidth = ViewUtils.scaleHeight(328);
            int listBoxHeight = ViewUtils.scaleHeight(520);

            #endregion

            // prepare lists
            _reportsList = (from x in SyvoVans.Reports where !SyvoVans.ContainsFavorite(x.Key) select new KeyValuePair<object, string>(x.Key, x.Value)).ToList();
            // Dynamic reports join the same list keyed by their Guid value, while the favorites
            // test uses the Guid's string form; static reports keep their own key.
            _reportsList.AddRange((from x in SyvoVans.DynamicReports where !SyvoVans.ContainsFavorite(x.Guid.ToString()) select new KeyValuePair<object, string>(x.Guid, x.Name)).ToList());
            // This takes the list SyvoVans hands out, with no copy made here, so moves in this
            // dialog act on that list before OK is pressed.
            _favoritesList = SyvoVans.FavoriteReports;

            // Both boxes are filled from the backing lists through ConvertList, and every later
            // change rebuilds a box the same way rather than editing its nodes.
            _reportsListUI = new ListItemSelectionBoxWT(ConvertList(_reportsList), false) { WidthRequest = listBoxWidth, HeightRequest = listBoxHeight };
            _favoritesListUI = new ListItemSelectionBoxWT(ConvertList(_favoritesList), false) { WidthRequest = listBoxWidth, HeightRequest = listBoxHeight };

            #region Buttons

            // All six arrow buttons share one scaled size, and each Clicked handler below acts on
            // the current selection of one of the boxes.
            XDctrButtonWT buttonAdd = new XDctrButtonWT(ResourceManagerUtil.GetPixbuf("32x32.blue_arrow_right.png")) { WidthRequest = favoritesButtonSize, HeightRequest = favoritesButtonSize };
            buttonAdd.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(buttonAdd_Clicked);
            XDctrButtonWT buttonRemove = new XDctrButtonWT(ResourceManagerUtil.GetPixbuf("32x32.blue_arrow_left.png")) { WidthRequest = favoritesButtonSize, HeightRequest = favoritesButtonSize };
            buttonRemove.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(buttonRemove_Clicked);
            XDctrButtonWT buttonAllUp = new XDctrButtonWT(ResourceManagerUtil.GetPixbuf("32x32.blue_arrow_fast_up.png")) { WidthRequest = favoritesButtonSize, HeightRequest = favoritesButtonSize };
            buttonAllUp.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(buttonAllUp_Clicked);
            XDctrButtonWT buttonUp = new XDctrButtonWT(ResourceManagerUtil.GetPixbuf("32x32.blue_arrow_up.png")) { WidthRequest = favoritesButtonSize, HeightRequest = favoritesButtonSize };
            buttonUp.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(buttonUp_Clicked);
            XDctrButtonWT buttonDown = new XDctrButtonWT(ResourceManagerUtil.GetPixbuf("32x32.blue_arrow_down.png")) { WidthRequest = favoritesButtonSize, HeightRequest = favoritesButtonSize };
            buttonDown.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(buttonDown_Clicked);
            XDctrButtonWT buttonAllDown = new XDctrButtonWT(ResourceManagerUtil.GetPixbuf("32x32.blue_arrow_fast_down.png")) { WidthRequest = favoritesButtonSize, HeightRequest = favoritesButtonSize };
            buttonAllDown.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(buttonAllDown_Clicked);

            // Add is enabled only while a report on the left is selected.
            _reportsListUI.ValueChanged += (a, b) => buttonAdd.Sensitive = _reportsListUI.SelectedNode != null;
            // Sets the favorites buttons from the selection: Remove needs any selection, the two
            // up buttons turn off at index 0, and the two down buttons turn off at the last index.
            // With a single favorite selected, index 0 is also the last, so all four move buttons
            // are off and only Remove stays on; with no selection all five are off.
            _favoritesListUI.ValueChanged += (a, b) =>
            {
                if (_favoritesListUI.SelectedNode != null)
                {
                    buttonRemove.Sensitive = true;
                    if (_favoritesListUI.SelectedIndex == 0)
                    {
                        buttonAllUp.Sensitive = false;
                        buttonUp.Sensitive = false;
                    }
                    else
                    {
                        buttonAllUp.Sensitive = true;
                        buttonUp.Sensitive = true;
                    }

                    if (_favoritesListUI.SelectedIndex == _favoritesList.Count - 1)
                    {
                        buttonDown.Sensitive = false;
                        buttonAllDown.Sensitive = false;
                    }
                    else
                    {
                        buttonDown.Sensitive = true;
                        buttonAllDown.Sensitive = true;
                    }
                }
                else
                {
                    buttonRemove.Sensitive = false;
                    buttonAllUp.Sensitive = false;
                    buttonUp.Sensitive = false;
                    buttonDown.Sensitive = false;
                    buttonAllDown.Sensitive = false;
                }
            };

            #endregion

            // Add/Remove buttons
            VBox vb = new VBox(false, formInnerVerticalMargin);
            // The two Dummie entries are packed with expand and fill on, so they share the spare
            // height and keep Add and Remove between them in the middle of the column.
            vb.PackStart(new Dummie(), true, true, 0);
            vb.PackStart(buttonAdd, false, false, 0);
            vb.PackStart(buttonRemove, false, false, 0);
            vb.PackStart(new Dummie(), true, true, 0);

            // Up/Down buttons
            VBox vb2 = new VBox(false, formInnerVerticalMargin);
            vb2.PackStart(new Dummie(), true, true, 0);
            vb2.PackStart(buttonAllUp, false, false, 0);
            vb2.PackStart(buttonUp, false, false, 0);
            vb2.PackStart(buttonDown, false, false, 0);
            vb2.PackStart(buttonAllDown, false, false, 0);
            vb2.PackStart(new Dummie(), true, true, 0);

            // lists
            HBox hb = new HBox(false, formInnerMargin);
            // Left to right: available reports, the Add/Remove column, favorites, then the
            // ordering column; only the button columns fill vertically.
            hb.PackStart(_reportsListUI, false, false, 0);
            hb.PackStart(vb, false, true, 0);
            hb.PackStart(_favoritesListUI, false, false, 0);
            hb.PackStart(vb2, false, true, 0);

            // main form window
            
            int sizeWidth = 100 + ViewUtils.scaleBase(300) + ViewUtils.scale(400);
            int sizeHeight = 500 + ViewUtils.scaleHeight(30) + ViewUtils.scaleBaseHeight(170);
            CommonFormUI window = new CommonFormUI(parent, sizeWidth, sizeHeight, "FavoritesConfig", Language.Translate(43287));
            window.Content.PackStart(hb, true, true, 0);

            // Only the OK handler below sets the result and calls the save, so closing the dialog
            // any other way leaves DialogResult false.
            window.Initialize(CommonFormUI.FormType.OkCancelForm, true);
            window.Modal = true;

            // OK button.
            window.FormButtonOK.Clicked += ((a) =>
            {
                // save favorites
                SyvoVans.SaveFavorites(_favoritesList.Select(x => x.Key).ToList());
                // return positive result
                _dialogResult = true;
                // destroy window
                window.Destroy();
            });

            // Run dialog
            window.ShowAll();
            // select first items
            if (_reportsList.Count > 0)
            {
                // A box is preselected only when its list has items, so an empty box keeps no
                // selection.
                _reportsListUI.SelectedIndex = 0;
            }
            if (_favoritesList.Count > 0)
            {
                _favoritesListUI.SelectedIndex = 0;
            }
            window.Run();
        }


        /// <summary>
        /// Gets a value indicating whether the <see cref="XDFavoriteReportsConfigUI"/> dialog result succeeded.
        /// </summary>
        public bool DialogResult
        {
            // True only after OK has saved the favorites; false otherwise.
            get
            {
                return _dialogResult;
            }
        }

        /// <summary>
        /// Converts list.
        /// </summary>
        /// <returns>List for Node selection box.</returns>
        /// <param name="list">Dictionary list</param>
        private List<Node> ConvertList(List<KeyValuePair<dynamic, string>> list)
        {
            // Each node gets the pair's position as its id, with the display text placed before
            // the key in its values. IndexOf compares pairs by both key and text, so two equal
            // pairs would both get the first one's index.
            return list.Select(x => new Node(list.IndexOf(x), -1, new dynamic[] { x.Value, x.Key })).ToList();
        }

        /// <summary>
        /// Handles add button click
        /// </summary>
        /// <param name="sender">Sender</param>
        private void buttonAdd_Clicked(object sender)
        {
            int oldIndex = _reportsListUI.SelectedIndex;

            // The index must also fall inside the backing list before it is used to pick the item
            // to move.
            if (_reportsListUI.SelectedNode != null && oldIndex < _reportsList.Count)
            {
                var item = _reportsList[oldIndex];
                // Remove drops the first pair equal to the selected one, and the item is then
                // appended to the end of the favorites.
                _reportsList.Remove(item);
                _favoritesList.Add(item);

                _reportsListUI.ModifyList(ConvertList(_reportsList));
                _favoritesListUI.ModifyList(ConvertList(_favoritesList));

                // select 
                _reportsListUI.SelectedIndex = oldIndex == _reportsList.Count ? oldIndex - 1 : oldIndex;
                // The reports box keeps the same index so the next item takes the selected place.
                // If the moved item was last, for example count 3 and index 2 becoming count 2, it
                // steps back to 1, and an emptied list gets -1. The new favorite, appended last,
                // is selected.
                _favoritesListUI.SelectedIndex = _favoritesList.Count - 1;
            }
        }

        /// <summary>
        /// Handles remove button click
        /// </summary>
        /// <param name="sender">Sender</param>
        private void buttonRemove_Clicked(object sender)
        {
            int oldIndex = _favoritesListUI.SelectedIndex;

            if (_favoritesListUI.SelectedNode != null && oldIndex < _favoritesList.Count)
            {
                var item = _favoritesList[oldIndex];
                // A removed favorite is appended to the end of the left list, not returned to its
                // earlier place.
                _favoritesList.Remove(item);
                _reportsList.Add(item);

                // Both boxes are rebuilt. The returned report, now last on the left, is then
                // selected, and the favorites keep the same index unless the last one was removed,
                // for example index 1 of two steps back to 0.
                _reportsListUI.ModifyList(ConvertList(_reportsList));
                _favoritesListUI.ModifyList(ConvertList(_favoritesList));

                // select 
                _reportsListUI.SelectedIndex = _reportsList.Count - 1;
                _favoritesListUI.SelectedIndex = oldIndex == _favoritesList.Count ? oldIndex - 1 : oldIndex;
            }
        }

        /// <summary>
        /// Handles all up button click
        /// </summary>
        /// <param name="sender">Sender</param>
        private void buttonAllUp_Clicked(object sender)
        {
            int oldIndex = _favoritesListUI.SelectedIndex;

            // Index 0 is already first and -1 means nothing is selected, so both cases are
            // skipped.
            if (oldIndex > 0)
            {
                var item = _favoritesList[oldIndex];
                _favoritesList.Remove(item);
                // Moving to the front shifts every earlier item down by one, for example [A,B,C]
                // with C selected becomes [C,A,B].
                _favoritesList.Insert(0, item);

                // Only the favorites box is rebuilt, since the left list is unchanged by
                // reordering.
                _favoritesListUI.ModifyList(ConvertList(_favoritesList));

                // select 
                _favoritesListUI.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Handles up button click
        /// </summary>
        /// <param name="sender">Sender</param>
        private void buttonUp_Clicked(object sender)
        {
            int oldIndex = _favoritesListUI.SelectedIndex;

            if (oldIndex > 0)
            {
                var item = _favoritesList[oldIndex];
                _favoritesList.Remove(item);
                // The insert index counts in the list already shortened by Remove: [A,B,C] with C
                // at 2 becomes [A,B], then C goes in at 1, giving [A,C,B].
                _favoritesList.Insert(oldIndex - 1, item);

                _favoritesListUI.ModifyList(ConvertList(_favoritesList));

                // select 
                _favoritesListUI.SelectedIndex = oldIndex - 1;
            }
        }

        /// <summary>
        /// Handles down button click
        /// </summary>
        /// <param name="sender">Sender</param>
        private void buttonDown_Clicked(object sender)
        {
            int oldIndex = _favoritesListUI.SelectedIndex;

            // Excludes the last favorite, which cannot move further down.
            if (oldIndex < _favoritesList.Count - 1)
            {
                var item = _favoritesList[oldIndex];
                _favoritesList.Remove(item);
                // After Remove the list is one shorter, so oldIndex + 1 is at most its count and
                // the insert stays in range: [A,B,C] with A at 0 becomes [B,C], then A goes in at
                // 1, giving [B,A,C].
                _favoritesList.Insert(oldIndex + 1, item);

                _favoritesListUI.ModifyList(ConvertList(_favoritesList));

                // select 
                _favoritesListUI.SelectedIndex = oldIndex + 1;
            }
        }

        /// <summary>
        /// Handles all down button click
        /// </summary>
        /// <param name="sender">Sender</param>
        private void buttonAllDown_Clicked(object sender)
        {
            int oldIndex = _favoritesListUI.SelectedIndex;

            if (oldIndex < _favoritesList.Count - 1)
            {
                var item = _favoritesList[oldIndex];
                _favoritesList.Remove(item);
                // Appending after Remove puts the item last, for example [A,B,C] with A selected
                // becomes [B,C,A], and that last index is then selected.
                _favoritesList.Add(item);

                _favoritesListUI.ModifyList(ConvertList(_favoritesList));

                // select 
                _favoritesListUI.SelectedIndex = _favoritesList.Count - 1;
            }
        }
    }
}
