/*
 * A modal, undecorated dialog for editing a grid's column settings. It has one tab for the
 * on-screen columns and one for the printed columns. The constructor stores the caller's lists and
 * callbacks, BuildLists clones the lists to be edited, and MyBuild puts each clone into its own
 * settings grid beside move, revert, save and exit buttons. Edits touch only the clones. The
 * revert buttons clone the starting lists or the defaults again, and save hands the current tab's
 * list to the save callback on a worker thread while a spinner covers the window.
 */
using System;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;
using System.Collections.Generic;
using System.Threading;
using Gdk;
using System.Linq;

namespace XRest
{
    public partial class XDctrGridView
    {
        /// <summary>
        /// Grid para edição das colunas da grid
        /// </summary>
        public class XDctrGridColumnsConfigView : Gtk.Window
        {
            #region Vars
            /// <summary>
            /// Default column lists. The second revert button clones these again. On save,
            /// _viewDefaultColumns is also the reference that tells whether a column's width was
            /// automatic by default.
            /// </summary>
            private List<XDctrGridViewColumn.Settings> _viewDefaultColumns;
            private List<XDctrGridViewColumn.Settings> _printDefaultColumns;
            /// <summary>
            /// The lists the dialog was opened with. They are never edited here. The first revert
            /// button clones them again, and on save _viewColumns is compared with the edited
            /// widths.
            /// </summary>
            private List<XDctrGridViewColumn.Settings> _viewColumns;
            private List<XDctrGridViewColumn.Settings> _printColumns;
            /// <summary>
            /// Working copies bound to the two settings grids. BuildLists replaces them with fresh
            /// clones. A null list means its tab is never built and that list is never saved.
            /// </summary>
            private List<XDctrGridViewColumn.Settings> _editViewColumns;
            private List<XDctrGridViewColumn.Settings> _editPrintColumns;
            /// <summary>
            /// Save callback taking (view list, print list). The list that is not being saved is
            /// passed as null.
            /// </summary>
            private Action<List<XDctrGridViewColumn.Settings>, List<XDctrGridViewColumn.Settings>> _saveColumnsConfig;
            /// <summary>
            /// Hides the owning grid when called with true and shows it again with false.
            /// SaveButtonClicked wraps the save call in it.
            /// </summary>
            private Action<bool> _showHideGrid;
            /// <summary>
            /// When false, the Summaries column is left out of both settings grids.
            /// </summary>
            private bool _allowSummary;
            #endregion Vars

            #region Controls
            private NotebookXD _mainNote;
            private EventBox _spinContainer;
            private XDctrGridView<XDctrGridViewColumn.Settings> _viewColumnsGrid;
            private XDctrGridView<XDctrGridViewColumn.Settings> _printColumnsGrid;
            #endregion Controls


            /// <summary>
            /// Maps each summary kind to its translated label, with none mapped to an empty string.
            /// It becomes the Values map of the Summaries column, so the cells hold summary flags
            /// while the grid shows these labels.
            /// </summary>
            private static Dictionary<object, string> _summaries = new Dictionary<object, string>()
            { {XDctrGridViewColumn.Summary.none, ""}, {XDctrGridViewColumn.Summary.count, Language.Translate(13567)}, {XDctrGridViewColumn.Summary.sum, Language.Translate(34926)}, {XDctrGridViewColumn.Summary.average, Language.Translate(34927)}, {XDctrGridViewColumn.Summary.min, Language.Translate(34930)}, {XDctrGridViewColumn.Summary.max, Language.Translate(34929)}, {XDctrGridViewColumn.Summary.countChecked, Language.Translate(44479)}, {XDctrGridViewColumn.Summary.countUnchecked, Language.Translate(44480)} };

            /// <summary>
            /// Label groups used by SummaryAllowedValues. They come from the same Translate calls
            /// as the matching entries of _summaries, so membership can be tested by label text.
            /// This set holds the sum, average, min and max labels, the next one min and max, and
            /// the one after the checked and unchecked counts.
            /// </summary>
            private static  HashSet<string> _numericSummaries = new HashSet<string>() { Language.Translate(34926), Language.Translate(34927), Language.Translate(34930), Language.Translate(34929) };
            private static  HashSet<string> _minAndMaxSummaries = new HashSet<string>() { Language.Translate(34930), Language.Translate(34929) };
            private static  HashSet<string> _checkAndUncheckSummaries = new HashSet<string>() { Language.Translate(44479), Language.Translate(44480) };
            /// <summary>
            /// Labels offered for every row whatever its data type: the empty none label and the
            /// count label.
            /// </summary>
            private static HashSet<string> _countSummaries = new HashSet<string>() { "", Language.Translate(13567) };

            #region Constructors
            public XDctrGridColumnsConfigView(Gtk.Window parent, List<XDctrGridViewColumn.Settings> viewDefaultColumns, List<XDctrGridViewColumn.Settings> viewColumns, List<XDctrGridViewColumn.Settings> printDefaultColumns, List<XDctrGridViewColumn.Settings> printColumns, Action<List<XDctrGridViewColumn.Settings>, List<XDctrGridViewColumn.Settings>> SaveColumnsConfig, Action<bool> ShowHideGrid, bool showKeyboard, bool allowSummary) : base(Gtk.WindowType.Toplevel)
            {
                // A modal, undecorated dialog kept above the parent window, with a fixed size that
                // matches the background painted in MyBuild.
                Modal = true;
                Decorated = false;
                TypeHint = Gdk.WindowTypeHint.Dialog;
                TransientFor = parent;
                HeightRequest = ViewUtils.scaleHeight(480);
                WidthRequest = ViewUtils.scale(640);
                WindowPosition = Gtk.WindowPosition.CenterOnParent;
                Resizable = false;
                AllowGrow = false;
                FocusOnMap = false;

                _viewDefaultColumns = viewDefaultColumns;
                _printDefaultColumns = printDefaultColumns;
                _viewColumns = viewColumns;
                _printColumns = printColumns;
                _saveColumnsConfig = SaveColumnsConfig;
                _showHideGrid = ShowHideGrid;
                _allowSummary = allowSummary;
                // BuildLists runs before MyBuild because the settings grids are created from
                // _editViewColumns and _editPrintColumns. No grid exists yet, so this call only
                // makes the clones.
                BuildLists();

                MyBuild(showKeyboard);
                ShowAll();
            }
            #endregion Constructors

            #region Build methods
            private void MyBuild(bool showKeyboard)
            {
                // Spinner shown while saving: an animated image on a coloured border, inside a
                // larger white box. SaveButtonClicked puts that box over the window and removes it
                // when the save ends.
                var s = new EventBox { Child = new Gtk.Image()
                    {
                    PixbufAnimation = new PixbufAnimation(RalnoRa.Utils.Constant.PathImageControls + "spinner.gif")
                },
                         BorderWidth = (uint)ViewUtils.scale(7)};
                s.ModifyBg(StateType.Normal, new Gdk.Color(0, 147, 204));
                _spinContainer = new EventBox { Child = s, WidthRequest = ViewUtils.scale(300), HeightRequest = ViewUtils.scale(200) };
                _spinContainer.ModifyBg(StateType.Normal, new Gdk.Color(255, 255, 255));
                // Shown now while still unparented, so putting it into the window later is enough
                // to make it visible.
                _spinContainer.ShowAll();

                Gtk.Fixed main = new Gtk.Fixed();
                Add(main);
                SkinUtilsUI.Background.SetFixedBackgroundColor(main, ViewUtils.scale(640), ViewUtils.scaleHeight(480));

                //invés de botoneira colocar um notebook para a grid viewed columns, outro para a printed columns
                //HBox com VBox cada container do notebook.

                HBox hbox = new HBox(false, ViewUtils.scale(6)) { BorderWidth = 10 };
                // Row layout: the notebook of settings grids on the left and the button column on
                // the right, inset by five scaled pixels.
                main.Put(hbox, ViewUtils.scale(5), ViewUtils.scaleHeight(5));

                _mainNote = new NotebookXD();
                hbox.Add(_mainNote);
               
                int ctrHeight = ViewUtils.scale(10);
                // Compact grid style with sorting, filtering and column resizing turned off, so
                // the rows keep the order the move buttons give them. If ViewUtils.scale returns
                // 10, headers use 10-point text on 20 pixels and rows use 10-point text on
                // Ceiling(16.0) = 16 pixels.
                XDctrGridView.settings settings = new settings() { HeaderFontSize = ctrHeight, HeaderHeight = ctrHeight * 2, RowFontSize = ctrHeight, RowHeight = int.Parse(Math.Ceiling(ctrHeight * 1.6).ToString()), CanFilter = false, CanSort = false, CanResizeColumns = false };
                // Display labels for the alignment values. The none value shows as an empty cell.
                Dictionary<object, string> hValues = new Dictionary<object, string>() { { XDctrGridViewColumn.HAlignment.none, "" }, { XDctrGridViewColumn.HAlignment.left, Language.Translate(44481) }, { XDctrGridViewColumn.HAlignment.right, Language.Translate(44482) }, { XDctrGridViewColumn.HAlignment.center, Language.Translate(44483) } };


                // Each row of a settings grid is one XDctrGridViewColumn.Settings object. These
                // entries name the properties shown and edited for it: the visibility check,
                // caption, alignment, fixed width and, when allowed, the summaries.
                List<XDctrGridViewColumn.Settings> columnsToUse = new List<XDctrGridViewColumn.Settings>();
                columnsToUse.Add(new XDctrGridViewColumn.Settings("Visible", null, null, true, true) { Caption = " " });
                columnsToUse.Add(new XDctrGridViewColumn.Settings("Caption", null, null, true, false) { Caption = Language.Translate(44484) });
                columnsToUse.Add(new XDctrGridViewColumn.Settings("HorizontalAlignment", null, null, true, true) { Caption = Language.Translate(44485), Values = hValues });
                columnsToUse.Add(new XDctrGridViewColumn.Settings("FixedWidth", null, null, true, true) { Caption = Language.Translate(44486) });
                // Summaries is edited as a bitwise set of flags. The choices for each row come
                // from SummaryAllowedValues, which depends on the data type of the row being
                // edited.
                if (_allowSummary)
                    columnsToUse.Add(new XDctrGridViewColumn.Settings("Summaries", null, null, true, true) { Caption = Language.Translate(44487), Values = _summaries, AllowedValues = SummaryAllowedValues, IsBitwise = true, HorizontalAlignment = XDctrGridViewColumn.HAlignment.left });

                // Tabs exist only for non-null lists, view before print. When only the print list
                // exists its tab has index 0, which is why the button handlers check
                // _editViewColumns before reading CurrentTab.
                if (_editViewColumns != null)
                {
                    _viewColumnsGrid = new XDctrGridView<XDctrGridViewColumn.Settings>(_editViewColumns, settings, columnsToUse, showKeyboard) { WidthRequest = ViewUtils.scale(415), HeightRequest = ViewUtils.scaleHeight(410) };
                    _mainNote.AddNewTab(Language.Translate(44488) + " ", null, _viewColumnsGrid);
                }

                if (_editPrintColumns != null)
                {
                    _printColumnsGrid = new XDctrGridView<XDctrGridViewColumn.Settings>(_editPrintColumns, settings, columnsToUse, showKeyboard) { WidthRequest = ViewUtils.scale(415), HeightRequest = ViewUtils.scaleHeight(410) };
                    _mainNote.AddNewTab(Language.Translate(44489) + " ", null, _printColumnsGrid);
                }

                VBox buttons = new VBox(false, ViewUtils.scale(6)) { WidthRequest = ViewUtils.scale(180) };
                hbox.Add(buttons);

                // Expanding spacers go above the move and revert buttons and below them. That
                // group floats in the middle and save and exit sit at the bottom.
                buttons.PackStart(new Fixed(), true, true, 0);
                var upButton = new XDctrButtonWT(new Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "move_up.png", ViewUtils.scale(22), ViewUtils.scaleHeight(32)), Language.Translate(2026))
                {
                    UseSecondBorderLineColor = true
                };
                upButton.ebImage.WidthRequest = ViewUtils.scale(35);
                upButton.Clicked += OnUpButtonClicked;
                upButton.SetSizeRequest(ViewUtils.scale(165), ViewUtils.scaleHeight(45));
                buttons.PackStart(upButton, false, false, 3);

                var downButton = new XDctrButtonWT(new Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "move_down.png", ViewUtils.scale(22), ViewUtils.scaleHeight(32)), Language.Translate(2027))
                {
                    UseSecondBorderLineColor = true
                };
                downButton.ebImage.WidthRequest = ViewUtils.scale(35);
                downButton.SetSizeRequest(ViewUtils.scale(165), ViewUtils.scaleHeight(45));
                downButton.Clicked += OnDownButtonClicked;
                buttons.PackStart(downButton, false, false, 3);


                var sourceRevertButton = new XDctrButtonWT(new Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "revert.png", ViewUtils.scale(32), ViewUtils.scaleHeight(32)), Language.Translate(44490))
                {
                    UseSecondBorderLineColor = true
                };
                // Reverts to the lists the dialog was opened with; the next button reverts to the
                // defaults. Both rebuild the clones and rebind the grids, dropping every unsaved
                // edit in both tabs.
                sourceRevertButton.Clicked += (button) => {  BuildLists(); };
                sourceRevertButton.ebImage.WidthRequest = ViewUtils.scale(35);
                sourceRevertButton.SetSizeRequest(ViewUtils.scale(165), ViewUtils.scaleHeight(45));
                buttons.PackStart(sourceRevertButton, false, false, 3);

                var originalRevertButton = new XDctrButtonWT(new Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "revert.png", ViewUtils.scale(32), ViewUtils.scaleHeight(32)), Language.Translate(44491))
                {
                    UseSecondBorderLineColor = true
                };
                originalRevertButton.Clicked += (button) => { BuildLists(true); };
                originalRevertButton.ebImage.WidthRequest = ViewUtils.scale(35);
                originalRevertButton.SetSizeRequest(ViewUtils.scale(165), ViewUtils.scaleHeight(45));
                buttons.PackStart(originalRevertButton, false, false, 3);

                buttons.PackStart(new Fixed(), true, true, 0);

                //save and exit
                var saveButton = new XDctrButtonWT(new Pixbuf(RalnoRa.Utils.Constant.PathImagePageConfig + "save.png", ViewUtils.scale(32), ViewUtils.scaleHeight(32)), Language.Translate(2022))
                {
                    UseSecondBorderLineColor = true
                };
                saveButton.ebImage.WidthRequest = ViewUtils.scale(35);
                saveButton.SetSizeRequest(ViewUtils.scale(165), ViewUtils.scaleHeight(45));
                saveButton.Clicked += SaveButtonClicked;
                buttons.PackStart(saveButton, false, false, 3);

                var exitButton = new XDctrButtonWT(new Pixbuf(RalnoRa.Utils.Constant.PathImageControls + "exit.png", ViewUtils.scale(32), ViewUtils.scaleHeight(32)), Language.Translate(2023))
                {
                    UseSecondBorderLineColor = true
                };
                exitButton.ebImage.WidthRequest = ViewUtils.scale(35);
                exitButton.SetSizeRequest(ViewUtils.scale(165), ViewUtils.scaleHeight(45));
                // Closes without saving. The edited clones are dropped with the window.
                exitButton.Clicked += (button) => { Destroy(); Dispose(); };
                buttons.PackStart(exitButton, false, false, 3);

            }

            /// <summary>
            /// Makes new clones of the starting lists, or of the defaults when called with true, so
            /// edits never reach the caller's objects before save. A null source list leaves the
            /// matching working list as it was.
            /// </summary>
            private void BuildLists(bool original = false)
            {
                List<XDctrGridViewColumn.Settings> viewCols, printCols;
                if (original)
                {
                    viewCols = _viewDefaultColumns;
                    printCols = _printDefaultColumns;
                }
                else
                {
                    viewCols = _viewColumns;
                    printCols = _printColumns;
                }

                // Each working list gets its own clones, so changing a row in the grid never
                // changes the source list's objects.
                if (viewCols != null)
                    _editViewColumns = (from x in viewCols select x.Clone()).ToList();
                if (printCols != null)
                    _editPrintColumns = (from x in printCols select x.Clone()).ToList();

                // The grids are still null during the constructor's call and exist afterwards, so
                // on revert the new clones are handed to the grids already on screen.
                if (_viewColumnsGrid != null)
                    _viewColumnsGrid.SetSource(_editViewColumns, null);
                if (_printColumnsGrid != null)
                    _printColumnsGrid.SetSource(_editPrintColumns, null);
            }

            #endregion Build methods

            #region Events Handler
            /// <summary>
            /// Saves the list of the current tab. The owning grid is hidden and the spinner shown
            /// on the main thread, the width check and save callback run on a worker thread, and
            /// Application.Invoke brings the grid back and removes the spinner.
            /// </summary>
            void SaveButtonClicked(XDctrButtonWT button)
            {
                // Unless the print tab of a two-tab dialog is current, the owning grid is swapped
                // for its blank box while saving. The end of the worker shows it again.
                if (_mainNote.CurrentTab != 1)
                    _showHideGrid(true);

                Fixed main = (Fixed)Child;
                // Centres the spinner in the window's current allocation. With a 640 by 480
                // allocation and a 300 by 200 spinner it is put at 170, 140.
                main.Put(_spinContainer, (main.Allocation.Width - _spinContainer.WidthRequest) / 2, (main.Allocation.Height - _spinContainer.HeightRequest) / 2);


                // From here the work runs off the main thread. The spinner stays up until the
                // queued callback at the end removes it.
                new Thread(new ThreadStart(() =>
                {
                    if (_editViewColumns != null)
                    {
                        Dictionary<string, XDctrGridViewColumn.Settings> oldCols = null;
                        Dictionary<string, XDctrGridViewColumn.Settings> viewCols = null;

                        for (int i = 0; i < _editViewColumns.Count; i++)
                        {
                            // A non-zero FixedWidth may just be the live width ShowColumnsConfig
                            // read from the grid. The width is reset to 0 when the default for
                            // that column is automatic (0), the opening list held the same width,
                            // and it differs from the width saved before. The dialog treats that
                            // width as not set here, so the column stays automatic.
                            if (_editViewColumns[i].FixedWidth != 0)
                            {
                                string field = string.IsNullOrEmpty(_editViewColumns[i].FieldAlias) ? _editViewColumns[i].Field : _editViewColumns[i].FieldAlias;

                                if (oldCols == null)
                                {
                                    // Both lookups are built once, on first need, and keyed by
                                    // alias or, without one, by field. A key repeated within
                                    // either list makes ToDictionary throw.
                                    oldCols = _viewDefaultColumns.ToDictionary((x) => { return string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias; });
                                }

                                if (oldCols.ContainsKey(field) && oldCols[field].FixedWidth == 0)
                                {
                                    if (viewCols == null)
                                    {
                                        viewCols = _viewColumns.ToDictionary((x) => { return string.IsNullOrEmpty(x.FieldAlias) ? x.Field : x.FieldAlias; });
                                    }

                                    if (viewCols.ContainsKey(field))
                                    {
                                        // Example: default 0, opening width 120, edited 120 and
                                        // saved width 0 give 0. Editing the width to 150, or a
                                        // saved width of 120, keeps the value.
                                        if (viewCols[field].FixedWidth == _editViewColumns[i].FixedWidth && _editViewColumns[i].FixedWidth != _editViewColumns[i].SavedFixedWidth)
                                            _editViewColumns[i].FixedWidth = 0;
                                    }
                                }
                            }
                        }

                        try
                        {
                            // With both tabs present, only the list of the visible tab is passed,
                            // and the other argument is null.
                            _saveColumnsConfig(_mainNote.CurrentTab == 0 ? _editViewColumns : null, _mainNote.CurrentTab == 1 ? _editPrintColumns : null);
                        }
                        catch { }
                    }
                    else
                    {
                        // Only a print list exists, so it is saved whatever tab is current. No
                        // width check applies to print columns.
                        try
                        {
                            _saveColumnsConfig(null, _editPrintColumns);
                        }
                        catch { }
                    }

                    // Widgets must be changed on the GTK main loop, so showing the grid and
                    // removing the spinner are queued there. The save calls above swallow
                    // exceptions, so this step is reached even when the callback throws.
                    Application.Invoke((a, e) =>
                    {
                        _showHideGrid(false);
                        main.Remove(_spinContainer);
                    });
                })).Start();
            }

            /// <summary>
            /// Moves the selected settings row up in the grid of the current tab. With only the
            /// print list, that grid is the only one.
            /// </summary>
            void OnUpButtonClicked(XDctrButtonWT button)
            {
                if (_editViewColumns != null)
                {
                    if (_mainNote.CurrentTab == 0)
                        _viewColumnsGrid.MoveSelectedRowUp();
                    else if (_mainNote.CurrentTab == 1)
                        _printColumnsGrid.MoveSelectedRowUp();
                }
                else
                {
                    _printColumnsGrid.MoveSelectedRowUp();
                }
            }
            /// <summary>
            /// Same tab choice as OnUpButtonClicked, moving the selected row down instead.
            /// </summary>
            void OnDownButtonClicked(XDctrButtonWT button)
            {
                if (_editViewColumns != null)
                {
                    if (_mainNote.CurrentTab == 0)
                        _viewColumnsGrid.MoveSelectedRowDown();
                    else if (_mainNote.CurrentTab == 1)
                        _printColumnsGrid.MoveSelectedRowDown();
                }
                else
                {
                    _printColumnsGrid.MoveSelectedRowDown();
                }
            }

            /// <summary>
            /// Lists the summary choices one cell of the Summaries column may take, as
            /// value-to-label pairs. Empty and count are always offered. Numeric rows add sum,
            /// average, min and max; string, date and time rows add min and max; bool rows add the
            /// checked and unchecked counts. Without a selected row or a DataType, only empty and
            /// count are returned.
            /// </summary>
            private Dictionary<object, string> SummaryAllowedValues(XDctrGridViewColumn column)
            {
                Dictionary<object, string> values = new Dictionary<object, string>();
                if (column != null)
                {
                    if (column.Field == "Summaries")
                    {
                        foreach (string value in _countSummaries)
                        {
                            // ViewValues is looked up by label and gives the value stored in the
                            // cell, so each pair is added the other way round: value, then label.
                            if (column.ViewValues.ContainsKey(value))
                                values.Add(column.ViewValues[value], value);
                        }

                        // The selected row comes from the view grid on tab 0 and the print grid on
                        // tab 1. When no view grid exists, the print grid is used whatever tab is
                        // current.
                        XDctrGridViewColumn.Settings otherColumn = _viewColumnsGrid == null ? (_printColumnsGrid != null ? _printColumnsGrid.SelectedItem as XDctrGridViewColumn.Settings : null) : (_mainNote.CurrentTab == 0 ? _viewColumnsGrid.SelectedItem as XDctrGridViewColumn.Settings : (_mainNote.CurrentTab == 1 ? _printColumnsGrid.SelectedItem as XDctrGridViewColumn.Settings : null));
                        if (otherColumn != null && otherColumn.DataType != null)
                        {
                            if (XDctrGridView._canSum.Contains(otherColumn.DataType))
                            {
                                foreach (string value in _numericSummaries)
                                {
                                    if (column.ViewValues.ContainsKey(value))
                                        values.Add(column.ViewValues[value], value);
                                }
                            }
                            else if (XDctrGridView._canMinAndMax.Contains(otherColumn.DataType))
                            {
                                foreach (string value in _minAndMaxSummaries)
                                {
                                    if (column.ViewValues.ContainsKey(value))
                                        values.Add(column.ViewValues[value], value);
                                }
                            }
                            else if (typeof(bool).Equals(otherColumn.DataType))
                            {
                                foreach (string value in _checkAndUncheckSummaries)
                                {
                                    if (column.ViewValues.ContainsKey(value))
                                        values.Add(column.ViewValues[value], value);
                                }
                            }
                        }
                    }
                }
                return values;
            }
            #endregion Events Handler
        }
    }
}
