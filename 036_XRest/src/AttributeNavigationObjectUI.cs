/*
 * Shows one item attribute as a titled strip of value buttons, seven per page, with left and right
 * arrows to page through the values sorted by Order. Paging moves _index by the column count, and
 * RefreshTableContent rebuilds the visible buttons from it. Clicking a value button marks it
 * selected, clears the others and raises ItemAttributeValueSelected with the matching value.
 * SetAttributeElements drives the same click path to preselect a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
	public class AttributeNavigationObjectUI : BinContainer
	{
        /// <summary>
        /// Position in the sorted Values of the first button on the current page; paging starts at
        /// 0 and only moves by _columns, so it stays a multiple of 7.
        /// </summary>
        int _index = 0;
		/// <summary>
		/// A page holds _rows by _columns cells, so with one row a page is seven values.
		/// </summary>
		readonly uint _columns = 7;
		readonly uint _rows = 1;
		Table _tableContent;
		ItemAttribute _itemAttribute;

        public AttributeNavigationObjectUI(ItemAttribute itemAttribute)
        {
			_itemAttribute = itemAttribute;
            // Replaces the attribute's own Values with a copy sorted by Order, so the caller's
            // object changes too and all page indexes refer to this order.
            _itemAttribute.Values = new System.Collections.ObjectModel.ObservableCollection<ItemAttributeValue>(_itemAttribute.Values.OrderBy(x => x.Order).ToList());
			MyBuild();
        }
		#region Events

		public delegate void EventHandlerItemAttributeValueSelected(ItemAttributeValue attributeValue);
		public event EventHandlerItemAttributeValueSelected ItemAttributeValueSelected;

		public void OnItemAttributeSelected(ItemAttributeValue itemAttributeValue)
		{
			if (ItemAttributeValueSelected != null)
			{
				
				ItemAttributeValueSelected(itemAttributeValue);
			}
		}
		#endregion
		private void MyBuild()
		{

			ButtonXD leftButton = new ButtonXD();
			leftButton.BackgroundPixbuf = ResourceManagerUtil.GetPixbuf("32x32.arrow_left.png");
			leftButton.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
			leftButton.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut;
			leftButton.ResizeImage = false;
			leftButton.ButtonBorder = 2;
			leftButton.WidthRequest = ViewUtils.scale(50);
			leftButton.HeightRequest = ViewUtils.scaleHeight(90);
			leftButton.Clicked += new ButtonXD.ClickedEventHandler(LeftButton_Clicked);
			// The arrows are enabled only when the values overflow one page, e.g. 8 values with 7
			// columns.
			leftButton.Sensitive = _itemAttribute.Values.Count > _columns;


			ButtonXD rifhtButton = new ButtonXD();
			rifhtButton.BackgroundPixbuf = ResourceManagerUtil.GetPixbuf("32x32.arrow_right.png");
			rifhtButton.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
			rifhtButton.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut;
			rifhtButton.ResizeImage = false;
			rifhtButton.ButtonBorder = 2;
			rifhtButton.WidthRequest = ViewUtils.scale(50);
			rifhtButton.HeightRequest = ViewUtils.scaleHeight(90);
			rifhtButton.Clicked += new ButtonXD.ClickedEventHandler(RightButton_Clicked);
			rifhtButton.Sensitive = _itemAttribute.Values.Count > _columns;


			VBox vbox = new VBox();

			HBox table = new HBox();
			_tableContent = new Table(_rows, _columns, true);
			_tableContent.ColumnSpacing = 1;
			table.PackStart(leftButton, false, false, 2);
			table.PackStart(_tableContent, false, true, 0);
			table.PackStart(rifhtButton, false, false, 2);
			Label label = new Label();
			if (_itemAttribute != null)
			{
				label.LabelProp = _itemAttribute.Name;
			}
			label.ModifyFont(Pango.FontDescription.FromString(SkinUtilsUI.LoadedSkin.SkinFontName + " Bold " + ViewUtils.scaleHeight(12)));
			label.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOver);
			HBox separatorBox = new HBox();
			separatorBox.PackStart(new HSeparator(), true, true, 0);
			separatorBox.PackStart(label, false, true, 5);
			separatorBox.PackStart(new HSeparator(), true, true, 0);
			vbox.PackStart(separatorBox, true, false, 0);
			vbox.PackStart(table, true, true, 0);
			this.Add(vbox);
			RefreshTableContent();
		}

		private void LeftButton_Clicked(ButtonXD button)
		{
			// An int minus a uint is computed as long, so it cannot wrap; _index 14 gives 7 and
			// moves back one page, while _index 7 gives 0 and clamps to the first page.
			if (_index - _columns > 0)
			{
				_index = _index - (int)_columns;
			}
			else
			{
				_index = 0;
			}
			RefreshTableContent();
		}

		private void RightButton_Clicked(ButtonXD button)
		{
			if (_itemAttribute != null)
			{
				// Advances only if another page starts before the end: with 10 values, 0+7<10
				// moves to 7, then 7+7<10 fails and the page stays.
				if (_index + _columns < _itemAttribute.Values.Count)
				{
					_index = _index + (int)_columns;
					RefreshTableContent();
				}
			}
		}

		protected void ItemAttributeBt_Clicked(ButtonXD sender)
		{

			// Keeps at most one button in the strip selected.
			foreach (ButtonXD child in _tableContent)
			{
				if (child.State == StateType.Selected)
				{
					child.State = StateType.Normal;
				}
			}

			sender.State = StateType.Selected;
			// The button Name holds the value Id set in RefreshTableContent; if no value has that
			// Id, the event carries null.
			int attributeValueSelected = Convert.ToInt32(sender.Name);
			ItemAttributeValue itemAttributeValue = _itemAttribute.Values.FirstOrDefault(x => x.Id == attributeValueSelected);
			OnItemAttributeSelected(itemAttributeValue);
		}

		private void RefreshTableContent()
		{
			// Unhooks and destroys the previous page's buttons before the new page is built.
			foreach (ButtonXD child in _tableContent)
			{
				child.Clicked -= ItemAttributeBt_Clicked;
				_tableContent.Remove(child);
				child.Dispose();
				child.Destroy();
			}

			uint leftColumn = 0;
			uint rightColumn = 1;
			uint topRow = 0;
			uint bottomRow = 1;
			var label = new Label(_itemAttribute.Name);
			// Fills cells left to right from _index, wrapping the column counter to a new row
			// after the last column; e.g. _index 7 with 10 values adds values 7 to 9.
			for (int i = _index; i < _itemAttribute.Values.Count; i++)
			{
				ButtonXD image = new ButtonXD();
				image.Name = _itemAttribute.Values[i].Id.ToString();
				image.Label = _itemAttribute.Values[i].Value;
				image.Colors.Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut;
				image.Colors.Background = SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut;
				image.ResizeImage = false;
				image.ButtonBorder = 2;
				image.WidthRequest = ViewUtils.scale(90);
				image.HeightRequest = ViewUtils.scaleHeight(90);
				image.Clicked += ItemAttributeBt_Clicked;
				_tableContent.Attach(image, leftColumn, rightColumn, topRow, bottomRow);

				if (bottomRow >= _rows && rightColumn >= _columns)
				{
					break;
				}
				else
				{
					if (rightColumn == _columns)
					{
						leftColumn = 0;
						rightColumn = 1;
						topRow = topRow + 1;
						bottomRow = bottomRow + 1;
					}
					else
					{
						leftColumn = leftColumn + 1;
						rightColumn = rightColumn + 1;
					}
				}

				// Caps the page at _columns buttons: with _index 7 the loop breaks once i reaches
				// 13.
				if (i - _index >= _columns - 1)
				{
					break;
				}

			}
			_tableContent.ShowAll();
		}

		public void SetAttributeElements(ItemAttributeElement itemAttributeElement)
		{
			// Searches only the buttons on the current page, matching the element's value Id
			// against each button's Name.
			foreach (ButtonXD child in _tableContent)
			{
				if (child.Name == itemAttributeElement.ItemAttributeValueId.ToString())
				{
					this.ItemAttributeBt_Clicked(child);
				}
			}
		}
	}
}
