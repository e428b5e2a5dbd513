/*
 * Builds a framed GTK widget for editing one ItemAttribute. It splits the attribute's possible
 * values into two DataGridList grids: the ones not chosen sit on the left and the chosen ones on
 * the right, with arrow buttons to move values between the grids and to reorder the right grid.
 * The constructor stores the attribute and a sorted copy of the chosen values, and MyBuild then
 * lays everything out. GetSelectedItemAttribute writes the right grid's row order and the two
 * checkbox states back into the attribute object and returns it. Header buttons move the whole
 * control within a parent VBox or raise ItemAttributeRemoved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class ItemAttributeGridControl : BinContainer
    {
        /// <summary>
        /// The attribute being edited; GetSelectedItemAttribute changes and returns this same
        /// instance instead of a new one.
        /// </summary>
        private ItemAttribute _itemAttribute;
        /// <summary>
        /// Starting contents of the right grid, never null; MyBuild hands this list to the right
        /// grid and uses its Ids to filter the left grid.
        /// </summary>
        private List<ItemAttributeValue> _selectedValues;
        /// <summary>
        /// Holds the values not yet chosen; the arrow buttons move documents between it and the
        /// right grid.
        /// </summary>
        private DataGridList<ItemAttributeValue> _leftAttributeGrid;
        /// <summary>
        /// Holds the chosen values; its row order becomes each value's Order when
        /// GetSelectedItemAttribute is read.
        /// </summary>
        private DataGridList<ItemAttributeValue> _rightAttributeGrid;
        /// <summary>
        /// Set from the attribute's StockControl when built and copied back only when
        /// GetSelectedItemAttribute is read.
        /// </summary>
        private CheckButton _cbStock;
        /// <summary>
        /// Set from the attribute's AskPrice when built and copied back only when
        /// GetSelectedItemAttribute is read.
        /// </summary>
        private CheckButton _cbAskPrice;

        public delegate void EventHandlerItemAttributeRemoved(ItemAttributeGridControl sender, ItemAttribute itemAttribute);

        /// <summary>
        /// Raised by the remove button in the header, carrying this control and its attribute.
        /// </summary>
        public event EventHandlerItemAttributeRemoved ItemAttributeRemoved;

        /// <summary>
        /// Raises ItemAttributeRemoved if a handler is attached; RemoveButton_Clicked is its only
        /// caller.
        /// </summary>
        private void OnItemAdded(ItemAttribute itemattribute)
        {
            if (ItemAttributeRemoved != null) ItemAttributeRemoved(this, itemattribute);
        }

        /// <summary>
        /// Reading this property has side effects: it sets Order on the shared value objects and
        /// replaces the attribute's Values and flags. For example, a right grid showing B, A, C
        /// gives B.Order = 0, A.Order = 1 and C.Order = 2, and Values becomes a new collection in
        /// that order. An empty right grid yields an empty Values collection.
        /// </summary>
        public ItemAttribute GetSelectedItemAttribute
        {
            get
            {
                ItemAttribute ret = _itemAttribute;

                var valuesattributes = new System.Collections.ObjectModel.ObservableCollection<ItemAttributeValue>();
                for (int i = 0; i < _rightAttributeGrid.DocumentList.Count; i++)
                {
                    ItemAttributeValue itemattribobj = _rightAttributeGrid.DocumentList[i];
                    // Order is set directly on the value objects. A later constructor call that
                    // sorts by Order therefore brings back this row order.
                    itemattribobj.Order = i;
                    valuesattributes.Add(itemattribobj);
                }
                ret.StockControl = _cbStock.Active;
                ret.AskPrice = _cbAskPrice.Active;
                ret.Values = valuesattributes;

                return ret;
            }
        }

        public ItemAttributeGridControl(ItemAttribute itemAttribute, List<ItemAttributeValue> selectedValues)
        {
            this._itemAttribute = itemAttribute;
            // A null list becomes an empty one. Otherwise OrderBy plus ToList builds a new list
            // sorted by Order, so the caller's list is not reordered.
            this._selectedValues = selectedValues == null ? new List<ItemAttributeValue>() : selectedValues.OrderBy(x=>x.Order).ToList();
            MyBuild();
        }

        /// <summary>
        /// Reads _itemAttribute and _selectedValues, so it must run after the constructor has set
        /// them. The layout is a frame titled with the attribute name. Inside it are a header row
        /// of remove, up and down buttons, then a main row of left grid, move buttons, right grid
        /// and reorder buttons, and then a footer row with the two checkboxes.
        /// </summary>
        private void MyBuild()
        {
            var _vbox = new VBox();

            var _hbox_box_header = new HBox();
            var _button_remove = new Button(ResourceManagerUtil.GetImage("16x16.delete2.png"));
            _button_remove.Clicked += RemoveButton_Clicked;
            _button_remove.BorderWidth = 0;
            _button_remove.Xalign = 0.5f;
            _button_remove.Yalign = 0.5f;
            _button_remove.Relief = ReliefStyle.None;
            _button_remove.HeightRequest = 22;
            _button_remove.WidthRequest = 25;
            _button_remove.CanFocus = false;
            // Setting the style thickness to zero removes the button's padding so the 16x16 icon
            // fits the 25x22 size request.
            RcStyle _rcstyle_remove = _button_remove.ModifierStyle;_rcstyle_remove.Xthickness = 0;_rcstyle_remove.Ythickness = 0;_button_remove.ModifyStyle(_rcstyle_remove);

            var _button_up = new Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_up.png"));
            _button_up.Clicked += OrderUpButton_Clicked;
            _button_up.BorderWidth = 0;
            _button_up.Xalign = 0.5f;
            _button_up.Yalign = 0.5f;
            _button_up.Relief = ReliefStyle.None;
            _button_up.HeightRequest = 22;
            _button_up.WidthRequest = 25;
            _button_up.CanFocus = false;
            RcStyle _rcstyle_up = _button_up.ModifierStyle;_rcstyle_up.Xthickness = 0;_rcstyle_up.Ythickness = 0;_button_up.ModifyStyle(_rcstyle_up);

            var _button_down = new Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_down.png"));
            _button_down.Clicked += OrderDownButton_Clicked;
            _button_down.BorderWidth = 0;
            _button_down.Xalign = 0.5f;
            _button_down.Yalign = 0.5f;
            _button_down.Relief = ReliefStyle.None;
            _button_down.HeightRequest = 22;
            _button_down.WidthRequest = 25;
            _button_down.CanFocus = false;
            RcStyle _rcstyle_down = _button_up.ModifierStyle;_rcstyle_down.Xthickness = 0;_rcstyle_down.Ythickness = 0;_button_down.ModifyStyle(_rcstyle_down);

            var _frame_attribute = new Frame(_itemAttribute.Name);
            // Treats the frame's first child as its title label and makes it bold, with the font
            // size passed through ViewUtils.scale.
            var _labelfr = (_frame_attribute.Children[0] as Label);_labelfr.ModifyFont(FontDescription.FromString("Sans Bold " + ViewUtils.scale(12).ToString()));

            // PackEnd fills from the right edge. Because remove is packed first it sits rightmost,
            // so the buttons read down, up, remove from left to right.
            _hbox_box_header.PackEnd(_button_remove, false, false, 1);
            _hbox_box_header.PackEnd(_button_up, false, false, 1);
            _hbox_box_header.PackEnd(_button_down, false, false, 1);

            var mainhbox = new HBox();
            var _vbox_middle = new VBox();

            // The full set of values for this attribute comes from the global dictionary entry
            // keyed by the attribute's Id, not from the attribute object passed in.
            var allValuesList = GlobalVars.GlobalDicItemAttribute[_itemAttribute.Id].Values.ToList();
            // Values are matched by Id, not by reference. With all values {1,2,3,4} and selected
            // {2,4}, the left grid gets {1,3}, so at the start each Id shows in only one grid.
            var excludedIDs = new HashSet<int>(_selectedValues.Select(o => o.Id)); //values to exclude

            var leftlist = allValuesList.Where(p => !excludedIDs.Contains(p.Id)).ToList();
            _leftAttributeGrid = new DataGridList<ItemAttributeValue>(leftlist, 
                "Id,Id,right",
                "Value,Value, left");
            _leftAttributeGrid.WidthRequest = ViewUtils.scale(150);

            // The right grid is built on _selectedValues, the sorted copy made in the constructor.
            _rightAttributeGrid = new DataGridList<ItemAttributeValue>(_selectedValues,
                "Id,Id,right",
                "Value,Value, left");
            _rightAttributeGrid.WidthRequest = ViewUtils.scale(150);

            var _button_right = new Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_right.png"));
            _button_right.Clicked += RightButton_Clicked;
            _button_right.BorderWidth = 0;
            _button_right.Xalign = 0.5f;
            _button_right.Yalign = 0.5f;
            _button_right.Relief = ReliefStyle.None;
            _button_right.HeightRequest = 22;
            _button_right.WidthRequest = 25;
            _button_right.CanFocus = false;
            RcStyle _rcstyle_right = _button_right.ModifierStyle;_rcstyle_right.Xthickness = 0;_rcstyle_right.Ythickness = 0;_button_right.ModifyStyle(_rcstyle_right);

            var _button_fastright = new Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_fast_right.png"));
            _button_fastright.Clicked += FastRightButton_Clicked;
            _button_fastright.BorderWidth = 0;
            _button_fastright.Xalign = 0.5f;
            _button_fastright.Yalign = 0.5f;
            _button_fastright.Relief = ReliefStyle.None;
            _button_fastright.HeightRequest = 22;
            _button_fastright.WidthRequest = 25;
            _button_fastright.CanFocus = false;
            RcStyle _rcstyle_fastright = _button_fastright.ModifierStyle;_rcstyle_fastright.Xthickness = 0;_rcstyle_fastright.Ythickness = 0;_button_fastright.ModifyStyle(_rcstyle_fastright);

            var _button_left = new Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_left.png"));
            _button_left.Clicked += LeftButton_Clicked;
            _button_left.BorderWidth = 0;
            _button_left.Xalign = 0.5f;
            _button_left.Yalign = 0.5f;
            _button_left.Relief = ReliefStyle.None;
            _button_left.HeightRequest = 22;
            _button_left.WidthRequest = 25;
            _button_left.CanFocus = false;
            RcStyle _rcstyle_left = _button_left.ModifierStyle; _rcstyle_left.Xthickness = 0; _rcstyle_left.Ythickness = 0; _button_left.ModifyStyle(_rcstyle_left);

            var _button_fastleft = new Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_fast_left.png"));
            _button_fastleft.Clicked += FastLeftButton_Clicked;
            _button_fastleft.BorderWidth = 0;
            _button_fastleft.Xalign = 0.5f;
            _button_fastleft.Yalign = 0.5f;
            _button_fastleft.Relief = ReliefStyle.None;
            _button_fastleft.HeightRequest = 22;
            _button_fastleft.WidthRequest = 25;
            _button_fastleft.CanFocus = false;
            RcStyle _rcstyle_fastleft = _button_fastleft.ModifierStyle;_rcstyle_fastleft.Xthickness = 0;_rcstyle_fastleft.Ythickness = 0;_button_fastleft.ModifyStyle(_rcstyle_fastleft);

            // The two 20-pixel Fixed spacers split the column into a group of right-moving buttons
            // and a group of left-moving buttons.
            _vbox_middle.PackStart(new Fixed { HeightRequest = 20 }, true, false, 1);
            _vbox_middle.PackStart(_button_right, true, false, 1);
            _vbox_middle.PackStart(_button_fastright, true, false, 1);
            _vbox_middle.PackStart(new Fixed { HeightRequest = 20 }, true, false, 1);
            _vbox_middle.PackStart(_button_left, true, false, 1);
            _vbox_middle.PackStart(_button_fastleft, true, false, 1);

            var _button_rigth_up = new Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_up.png"));
            _button_rigth_up.Clicked += UpButton_Clicked;
            _button_rigth_up.BorderWidth = 0;
            _button_rigth_up.Xalign = 0.5f;
            _button_rigth_up.Yalign = 0.5f;
            _button_rigth_up.Relief = ReliefStyle.None;
            _button_rigth_up.HeightRequest = 22;
            _button_rigth_up.WidthRequest = 25;
            _button_rigth_up.CanFocus = false;
            RcStyle _rcstyle_right_up = _button_rigth_up.ModifierStyle;_rcstyle_right_up.Xthickness = 0;_rcstyle_right_up.Ythickness = 0;_button_rigth_up.ModifyStyle(_rcstyle_right_up);

            var _button_rigth_down = new Button(ResourceManagerUtil.GetImage("16x16.blue_arrow_down.png"));
            _button_rigth_down.Clicked += DownButton_Clicked;
            _button_rigth_down.BorderWidth = 0;
            _button_rigth_down.Xalign = 0.5f;
            _button_rigth_down.Yalign = 0.5f;
            _button_rigth_down.Relief = ReliefStyle.None;
            _button_rigth_down.HeightRequest = 22;
            _button_rigth_down.WidthRequest = 25;
            _button_rigth_down.CanFocus = false;
            RcStyle _rcstyle_right_down = _button_rigth_down.ModifierStyle;_rcstyle_right_down.Xthickness = 0;_rcstyle_right_down.Ythickness = 0;_button_rigth_down.ModifyStyle(_rcstyle_right_down);

            var _vbox_right_buttons = new VBox();
            _vbox_right_buttons.PackStart(_button_rigth_up, true, true, 1);
            _vbox_right_buttons.PackStart(_button_rigth_down, true, true, 1);

            var _vbox_left = new VBox();
            var _vbox_right = new VBox();

            var labelLeft = new Label(Language.Translate(38942));
            labelLeft.Xalign = 0f;
            var labelRight = new Label(Language.Translate(39487));
            labelRight.Xalign = 0f;
            _vbox_left.PackStart(labelLeft, false, false, 1);
            _vbox_left.PackStart(_leftAttributeGrid, true, true, 1);

            _vbox_right.PackStart(labelRight, false, false, 1);
            _vbox_right.PackStart(_rightAttributeGrid, true, true, 1);
            mainhbox.PackStart(_vbox_left, true, true, 5);
            mainhbox.PackStart(_vbox_middle, false, false, 5);
            mainhbox.PackStart(_vbox_right, true, true, 5);
            mainhbox.PackStart(_vbox_right_buttons, false, false, 5);

            var _hbox_footer = new HBox();
            _cbStock = new CheckButton(Language.Translate(812));
            // The checkbox starts from the attribute's flag. Toggling it does not change the
            // attribute until GetSelectedItemAttribute is read.
            _cbStock.Active = _itemAttribute.StockControl;
            _cbAskPrice = new CheckButton(Language.Translate(42496));
            _cbAskPrice.Active = _itemAttribute.AskPrice;
            _hbox_footer.PackStart(_cbStock, false, false, 5);
            _hbox_footer.PackStart(_cbAskPrice, false, false, 5);

            _vbox.PackStart(_hbox_box_header, false, false, 1);
            _vbox.PackStart(mainhbox, true, true, 1);
            _vbox.PackStart(_hbox_footer, false, false, 1);

            _frame_attribute.Add(_vbox);
            // The frame becomes the single child of this BinContainer, and ShowAll makes the whole
            // tree visible.
            this.Add(_frame_attribute);
            ShowAll();
        }

        /// <summary>
        /// Moves the selected right-grid value one row down. Nothing happens if no row is selected
        /// or the row is already last. For example, with three rows and index 1 selected, the value
        /// is removed and reinserted at index 2. The grid is then refreshed and row 2 is selected
        /// again, so repeated clicks keep moving the same value.
        /// </summary>
        private void DownButton_Clicked(object sender, EventArgs e)
        {
            var itemattribobj = _rightAttributeGrid.GetSelectedDocument();
            if (itemattribobj != null)
            {
                int index = _rightAttributeGrid.DocumentList.IndexOf(itemattribobj);
                if (index < _rightAttributeGrid.DocumentList.Count - 1)
                {
                    _rightAttributeGrid.DocumentList.RemoveAt(index);
                    _rightAttributeGrid.DocumentList.Insert(index + 1, itemattribobj);
                    _rightAttributeGrid.ReConnectData();
                    _rightAttributeGrid.SelectedRow = index + 1;
                }
            }
        }

        /// <summary>
        /// Mirror of DownButton_Clicked: moves the selected right-grid value one row up and does
        /// nothing at index 0 or with no selection. Reselecting the new index lets repeated clicks
        /// keep moving the same value.
        /// </summary>
        private void UpButton_Clicked(object sender, EventArgs e)
        {
            var itemattribobj = _rightAttributeGrid.GetSelectedDocument();
            if (itemattribobj != null)
            {
                int index = _rightAttributeGrid.DocumentList.IndexOf(itemattribobj);
                if (index > 0)
                {
                    _rightAttributeGrid.DocumentList.RemoveAt(index);
                    _rightAttributeGrid.DocumentList.Insert(index - 1, itemattribobj);
                    _rightAttributeGrid.ReConnectData();
                    _rightAttributeGrid.SelectedRow = index - 1;
                }
            }
        }

        /// <summary>
        /// Moves the selected left value into the right grid. Both grids are refreshed even when
        /// nothing was selected.
        /// </summary>
        private void RightButton_Clicked(object sender, EventArgs e)
        {
            var itemattribobj = this._leftAttributeGrid.GetSelectedDocument();
            if (itemattribobj != null)
            {
                _leftAttributeGrid.RemoveDocument(itemattribobj);
                _rightAttributeGrid.AddDocument(itemattribobj);
            }
            _leftAttributeGrid.ReConnectData();
            _rightAttributeGrid.ReConnectData();
        }

        /// <summary>
        /// Copies every left value into the right grid in the left grid's order. The left grid is
        /// then emptied by giving it a new empty list rather than removing rows inside the loop,
        /// which would change the list being walked.
        /// </summary>
        private void FastRightButton_Clicked(object sender, EventArgs e)
        {
            foreach (var item in _leftAttributeGrid.DocumentList)
            {
                _rightAttributeGrid.AddDocument(item);
            }
            _leftAttributeGrid.ModifyList(new List<ItemAttributeValue>());
            _rightAttributeGrid.ReConnectData();
        }

        /// <summary>
        /// Mirror of RightButton_Clicked: moves the selected right value back into the left grid
        /// and refreshes both grids.
        /// </summary>
        private void LeftButton_Clicked(object sender, EventArgs e)
        {
            var itemattribobj = _rightAttributeGrid.GetSelectedDocument();
            if (itemattribobj != null)
            {
                _rightAttributeGrid.RemoveDocument(itemattribobj);
                _leftAttributeGrid.AddDocument(itemattribobj);
            }
            _leftAttributeGrid.ReConnectData();
            _rightAttributeGrid.ReConnectData();
        }

        /// <summary>
        /// Mirror of FastRightButton_Clicked: copies every right value into the left grid, then
        /// gives the right grid a new empty list.
        /// </summary>
        private void FastLeftButton_Clicked(object sender, EventArgs e)
        {
            foreach (var item in _rightAttributeGrid.DocumentList)
            {
                _leftAttributeGrid.AddDocument(item);
            }
            _rightAttributeGrid.ModifyList(new List<ItemAttributeValue>());
            _leftAttributeGrid.ReConnectData();
        }

        /// <summary>
        /// Moves this whole control one slot down among its parent's children. It works only when
        /// the parent's exact runtime type is VBox, since a subclass fails the GetType comparison.
        /// Position is kept at most Children.Length - 1, so the last control stays put.
        /// </summary>
        private void OrderDownButton_Clicked(object sender, EventArgs e)
        {
            if (this.Parent.GetType() == typeof(VBox))
            {
                Box.BoxChild mychild = (Box.BoxChild)((this.Parent as VBox)[this]);
                if (mychild.Position < ((Container)(this.Parent as VBox)).Children.Length - 1)
                {
                    mychild.Position += 1;
                }
            }
        }

        /// <summary>
        /// Moves this whole control one slot up within a parent whose exact type is VBox. At
        /// position 0 it stays where it is.
        /// </summary>
        private void OrderUpButton_Clicked(object sender, EventArgs e)
        {
            if (this.Parent.GetType() == typeof(VBox))
            {
                Box.BoxChild mychild = (Box.BoxChild)((this.Parent as VBox)[this]);
                if (mychild.Position > 0)
                {
                    mychild.Position -= 1;
                }
            }
        }

        /// <summary>
        /// Only raises ItemAttributeRemoved through OnItemAdded. The control does not detach
        /// itself, so taking it out of the layout is left to the event's handler.
        /// </summary>
        private void RemoveButton_Clicked(object sender, EventArgs e)
        {
            this.OnItemAdded(this._itemAttribute);
        }
    }
}
