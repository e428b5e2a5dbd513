/*
 * Shows the items of a selected item group as a paged grid of buttons in a GTK Table, with a
 * FamixNavigationBar in the top row. The constructor reuses or creates the table, Build attaches
 * the navigation bar, and InitFamily picks a starting group. After that, the bar's events drive
 * SetFamily, which gathers and sorts the items, resolves display settings and calls
 * RefreshContent. RefreshContent clears the previous item buttons and lays out one page starting
 * at _itemStartIndex, building each button in AddItem; CalculatePages and SetPageLabel then update
 * the page count. The ButtonBE matrix is kept in step with the table: AddItem inserts each button,
 * ClearPage removes it, and layout skips cells held by other buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Business;
using RalnoRa.Data;
using Constant = RalnoRa.Utils.Constant;
using static XRest.Function;
using ButtonContentAlignment = RalnoRa.Utils.ButtonContentAlignment;

namespace XRest
{
	/// <summary>
	/// FORM ITENS ORDERING
	/// </summary>
	public class FamixContent
	{
		/// <summary>
		/// Group whose items are shown; the Id int.MaxValue marks the favorites group, which
		/// SetFamily fills from favorite items instead of by group.
		/// </summary>
		ItemGroupBE _family;

		/// <summary>
		/// Items of the current group, plus those of its descendants unless group-items-only is
		/// set, in display order; paging indexes into this list.
		/// </summary>
		List<ItemBE> _currentItemList;

		FamixNavigationBar _navigationBar;

		/// <summary>
		/// Grid with the navigation bar in row 0 and item buttons in rows 1 to _rows - 1.
		/// </summary>
		Table _itemsContent;

		/// <summary>
		/// Defaults used for a new table; the constructor replaces them with the size of an
		/// existing global page.
		/// </summary>
		uint _rows = 8, _columns = 8;

		int _nPages = 1, _currentPage = 1;

		/// <summary>
		/// _itemStartIndex is the list index of the first button on the current page,
		/// _nButtonsInPage is how many buttons RefreshContent placed, and _lastStep is the page
		/// size recorded by NextPage, used to step back and to count pages.
		/// </summary>
		int _itemStartIndex = 0, _nButtonsInPage = 0, _lastStep = 0;

		/// <summary>
		/// Cells below the navigation row; with 8 x 8 this is 7 * 8 = 56.
		/// </summary>
		int MaxContentItems => ((int)_rows - 1) * ((int)_columns);

		/// <summary>
		/// Records which ButtonBE occupies each table cell; RefreshContent reads it to skip cells
		/// taken by buttons that are not item buttons.
		/// </summary>
		ButtonMatrixBE _matrix;

		private string _currentPageStr => _currentPage + "/" + _nPages;

		public ItemGroupBE CurrentItemGroup => _family;

		/// <summary>
		/// Filled from configuration in Build; decides whether the favorites group can be chosen as
		/// the starting group.
		/// </summary>
		FavoritesVisibility favoritesVisibility = new FavoritesVisibility();

		/// <summary>
		/// Settings resolved for _family by GetParentDisplaySettingsRecursive, used for items that
		/// have no item or group settings of their own.
		/// </summary>
		ItemGroupDisplaySettings _currentItemGroupDisplaySettings;
		private PriceTableManager _priceTableManager;

		public FamixContent()
		{
			_priceTableManager = new PriceTableManager();
			// TryGetValue sets _itemsContent to the existing page table, so its size and button
			// matrix are adopted and item buttons share cells with that page's other buttons.
			if (MainWindow.GlobalPages.ContainsKey(GlobalVars.FamixPlus_PageNumber) && MainWindow.GlobalPages.TryGetValue(GlobalVars.FamixPlus_PageNumber, out _itemsContent))
			{
				_rows = _itemsContent.NRows;
				_columns = _itemsContent.NColumns;
				_matrix = PageBO.GetInstance().FindMatrix(MainWindow.listMatrixBE, GlobalVars.FamixPlus_PageNumber);
			}
			else
			{
				// A homogeneous 8 x 8 table with an empty matrix when no global page exists.
				_itemsContent = new Table(_rows, _columns, true);
				_matrix = new ButtonMatrixBE();
			}

			// Build must run before InitFamily, because InitFamily calls into the navigation bar
			// that Build creates.
			Build();
			//Initialize family
			InitFamily();
		}

		/// <summary>
		/// Looks up a group visible on this terminal by id; if none matches, null is passed on and
		/// the configured initial group is used instead.
		/// </summary>
		public void InitFamily(int familyId)
		{
			if (GlobalVars.GlobalListItemGroups != null)
				InitFamily(
					GlobalVars.GlobalListItemGroups.FirstOrDefault(x =>
						x.Id == familyId && x.IsVisibleOnCurrentTerminal()));
		}

		/// <summary>
		/// Starts on the given group, else the configured initial group, else a root group. The
		/// navigation bar is set to the group itself when it has visible subgroups, otherwise to
		/// its parent.
		/// </summary>
		public void InitFamily(ItemGroupBE family = null)
		{
			if (family == null)
				family = GlobalVars.GlobalListItemGroups.FirstOrDefault(x =>
					x.Id == IniFile.TerminalConfiguration.FamixInitialGroupId && x.IsVisibleOnCurrentTerminal());
			if (family != null)
			{
				if (GlobalVars.GlobalListItemGroups.Any(x => x.IdParent == family.Id && x.IsVisibleOnCurrentTerminal()))
				{
					_navigationBar.SetFamily(family.Id);
				}
				else
				{
					_navigationBar.SetFamily(family.IdParent);
				}

				SetFamily(family);
				_navigationBar.InitNavigationTreeBar();
				_navigationBar.RefreshNavigationTree(family.Id);
				return;
			}

			// Reached only without a usable given or configured group; with no groups loaded at
			// all, nothing is shown.
			if (GlobalVars.GlobalListItemGroups == null || GlobalVars.GlobalListItemGroups.Count <= 0)
				return;

			ItemGroupBE firstRootFamily = null;
			//It has favorites?
			if (GlobalVars.GlobalListItemBE.Exists(x => x.IsFavorite) && favoritesVisibility.FamixVisibility)
			{
				firstRootFamily = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == int.MaxValue);
			}
			else if (IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemGroupsByName)
			{
				firstRootFamily =
					(from f in GlobalVars.GlobalListItemGroups.OrderBy(f => f.Description)
						where f.IdParent == 0 && f.IsVisibleOnCurrentTerminal()
						select f).FirstOrDefault();
			}
			else
			{
				// This condition can match only when favorites are not shown in this view;
				// otherwise it yields null and the fallback below takes the first visible root
				// group.
				firstRootFamily = GlobalVars.GlobalListItemGroups.FirstOrDefault(x =>
					x.IdParent == 0 && x.IsVisibleOnCurrentTerminal() && !favoritesVisibility.FamixVisibility && x.Id != int.MaxValue);
			}

			if (firstRootFamily == null)
			{
				firstRootFamily = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.IdParent == 0 && x.IsVisibleOnCurrentTerminal());
			}

			if (firstRootFamily == null)
				return;

			// The bar descends into the chosen root group only in Grid navigation mode when that
			// group has visible children; otherwise it is set to the group's parent, which is 0
			// for a root.
			if (IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode() == FamixNavigation.Grid &&
				GlobalVars.GlobalListItemGroups.Any(x => x.IdParent == firstRootFamily.Id && x.IsVisibleOnCurrentTerminal()))
			{
				_navigationBar.SetFamily(firstRootFamily.Id);
			}
			else
			{
				_navigationBar.SetFamily(firstRootFamily.IdParent);
			}

			SetFamily(firstRootFamily);
			_navigationBar.InitNavigationTreeBar();
			_navigationBar.RefreshNavigationTree(firstRootFamily.Id);
		}

		/// <summary>
		/// Sets the table.
		/// </summary>
		/// <param name="table">Table.</param>
		public void SetTable(Table table)
		{
			_itemsContent = table;
		}

		/// <summary>
		/// Builds this instance.
		/// </summary>
		void Build()
		{
			// Attached across every column of row 0, which is why item layout in RefreshContent
			// starts at row 1.
			_navigationBar = new FamixNavigationBar(_columns - 2, _columns, _rows);
			_navigationBar.FamilySelected += NavigationBar_FamilySelected;
			_navigationBar.FilterSelected += NavigationBar_FilterSelected;
			_navigationBar.Init += NavigationBar_Init;
			_itemsContent.Attach(_navigationBar, 0, _columns, 0, 1);

			var configProvider = new ConfigProvider();
			// Loads the favorites visibility setting that InitFamily consults.
			configProvider.Get(favoritesVisibility);
		}

		/// <summary>
		/// Navigations the bar family selected.
		/// </summary>
		/// <param name="family">Family.</param>
		protected void NavigationBar_FamilySelected(ItemGroupBE family)
		{
			SetFamily(family);
		}

		/// <summary>
		/// A filter replaces the list directly and returns to page 1 without regrouping or
		/// re-sorting; _family stays unchanged.
		/// </summary>
		protected void NavigationBar_FilterSelected(List<ItemBE> itemList)
		{
			_currentPage = 1;
			_itemStartIndex = 0;
			_currentItemList = itemList;
			RefreshContent();
		}

		protected void NavigationBar_Init(object sender, EventArgs args)
		{
			// Re-runs starting-group selection whenever the bar raises Init.
			InitFamily();
		}

		/// <summary>
		/// Sets the family.
		/// </summary>
		/// <param name="family">Family.</param>
		void SetFamily(ItemGroupBE family)
		{
			// Rebuilds _currentItemList for the group and shows page 1.
			_itemStartIndex = 0;
			_family = family;

			// If the global item list is null, the previous list stays and only the page, display
			// settings and content are refreshed.
			if (GlobalVars.GlobalListItemBE != null)
			{
				if (_currentItemList == null)
					_currentItemList = new List<ItemBE>();
				else
					_currentItemList.Clear();

				// Favorites group: the list holds every favorite item, regardless of group or
				// visibility flags.
				if (family.Id == int.MaxValue)
				{
					_currentItemList = GlobalVars.GlobalListItemBE.Where(x => x.IsFavorite).ToList();
				}
				else
				{
					ItemBE item = null;
					for (int i = 0; i < GlobalVars.GlobalListItemBE.Count; i++)
					{ 
						item = GlobalVars.GlobalListItemBE[i];

                        // Discontinued items, items of other groups and comment items are skipped;
                        // combos whose key starts with an underscore are skipped as well.
                        if (!item.Discontinued && item.GroupId == family.Id && item.ItemType != (int)ItemType.comment)
						{
							if ((item.ItemType == (int)ItemType.Combo && item.KeyId.StartsWith("_")))
								continue;

							// VisibleOnFamiX 1 always shows the item, 0 defers to the group's
							// VisibleOnFAMIX flag, and any other value hides it.
							if (((item.VisibleOnFamiX == 0 && family.VisibleOnFAMIX) || item.VisibleOnFamiX == 1))
							{
								_currentItemList.Add(item);
							}
						} 
                    }
				}

				// Descendant items are appended after the group's own items, and without name
				// sorting the merged list is ordered by Id. With group-items-only set and no name
				// sorting, the global list order is kept.
				if (!IniFile.TerminalConfiguration.TerminalMisc.FamixShowGroupItemsOnly)
				{
					FillFamilyList(family);

					if(!IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemsByName)
                        _currentItemList = _currentItemList.OrderBy(item => item.Id).ToList();
				}

				// Name sorting applies in both modes and replaces the Id ordering above.
				if (IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemsByName)
				{
					_currentItemList = _currentItemList.OrderBy(item => item.Description).ToList();
				}
			}

			_currentPage = 1;
			// Settings must be resolved before RefreshContent, which uses them for items without
			// their own settings.
			GetParentDisplaySettingsRecursive(family);
			RefreshContent();
			SetPageLabel();
		}

		/// <summary>
		/// Walks up the parent chain until it finds a group with display settings and keeps a clone
		/// of them; reaching a root or a missing parent gives default settings. Example: group 5
		/// sits under group 2, which sits under the root, and only group 2 has settings, so the
		/// result is a clone of group 2's settings.
		/// </summary>
		void GetParentDisplaySettingsRecursive(ItemGroupBE family)
		{
			if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(family.Id))
			{
				_currentItemGroupDisplaySettings = GlobalVars.GlobalItemGroupDisplaySettings[family.Id].Clone();
			}
			else
			{
				if (family.IdParent > 0)
				{
					var parent = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == family.IdParent);
					if (parent != null)
					{
						GetParentDisplaySettingsRecursive(parent);
					}
					else
					{
						_currentItemGroupDisplaySettings = new ItemGroupDisplaySettings();
					}
				}
				else
					_currentItemGroupDisplaySettings = new ItemGroupDisplaySettings();
			}
		}

		/// <summary>
		/// Appends, depth first, the qualifying items of each visible child group and then those of
		/// that child's subgroups. It uses the same filters as SetFamily but checks the child's
		/// VisibleOnFAMIX flag. Example: for A with children B and C, where B has child D, the
		/// order is B, D, C.
		/// </summary>
		public void FillFamilyList(ItemGroupBE family)
		{
			List<ItemGroupBE> childFamilyList =
				GlobalVars.GlobalListItemGroups.Where(x => x.IdParent == family.Id && x.IsVisibleOnCurrentTerminal()).ToList();
			if (childFamilyList != null && childFamilyList.Count > 0)
			{
				ItemGroupBE childFamily = null;

				ItemBE item = null;
				for (int x = 0; x < childFamilyList.Count; x++)
				{
					childFamily = childFamilyList[x];

					for (int i = 0; i < GlobalVars.GlobalListItemBE.Count; i++)
					{
						item = GlobalVars.GlobalListItemBE[i];
						if (!item.Discontinued && item.GroupId == childFamily.Id && item.ItemType != (int)ItemType.comment)
						{
							if ((item.ItemType == (int)ItemType.Combo && item.KeyId.StartsWith("_")))
								continue;

							if (((item.VisibleOnFamiX == 0 && childFamily.VisibleOnFAMIX) || item.VisibleOnFamiX == 1))
							{
								_currentItemList.Add(item);
							}
						}
					}
					FillFamilyList(childFamily);
				}
			}
		}

		/// <summary>
		/// Removes the navigation bar.
		/// </summary>
		public void RemoveNavigationBar()
		{
			// Removes only the first child whose exact type is FamixNavigationBar, then stops.
			foreach (Widget item in _itemsContent.Children)
			{
			    if (@item.GetType() != typeof(FamixNavigationBar)) continue;
			    _itemsContent.Remove(@item);
			    return;
			}
		}

		/// <summary>
		/// Sets the navigation bar.
		/// </summary>
		public void SetNavigationBar()
		{
			// A bar created here is sized for 8 x 8 and wired only to FamilySelected, unlike the
			// one created in Build.
			if (_navigationBar == null)
			{
				_navigationBar = new FamixNavigationBar(_columns - 2, 8, 8);
				_navigationBar.FamilySelected += NavigationBar_FamilySelected;
			}
			_itemsContent.Attach(_navigationBar, 0, _columns, 0, 1);
		}

		/// <summary>
		/// Clears the page.
		/// </summary>
		public void ClearPage()
		{
			// Only children named FAMIX, the name AddItem gives every item button, are removed, so
			// the navigation bar and other buttons of a shared page stay.
			foreach (Widget item in _itemsContent.Children)
			{
				if (item.Name.Equals("FAMIX"))
				{
					if (item.GetType() != typeof(FamixNavigationBar))
					{
						_itemsContent.Remove(item);

						// Detaches the handlers that AddItem attached before the widget is
						// destroyed.
						if (item.GetType() == typeof(CustomButtonCC))
						{
							((CustomButtonCC)item).Clicked -= ItemsSelectionWT.GetInstance().ButtonClicked;
							((CustomButtonCC)item).LongPress -= HandleLongPress;
						}

						// Also removes the matching ButtonBE from the matrix, so RefreshContent
						// treats the cell as free again.
						ButtonBE button = ButtonBO.GetInstance().FindById(_matrix, ((CustomButtonCC)item).Id);
						ButtonBO.GetInstance().RemoveFromMatrix(button, ref _matrix);
						item.Dispose();
						item.Destroy();
					}
				}
			}

			_navigationBar.SetIniIndex(_family);
			_navigationBar.SetState(_family);
		}

		/// <summary>
		/// Refreshs the content.
		/// </summary>
		void RefreshContent()
		{
			// Nothing is laid out until a list exists.
			if (_currentItemList != null)
			{
				ClearPage();

				_nButtonsInPage = 0;
				// left/right give the column span and metaRow/row the top/bottom row span of the
				// next cell; starting at row 1 leaves row 0 for the navigation bar.
				uint left = 0, right = 1, metaRow = 1, row = 2;
				for (int i = _itemStartIndex; i < _currentItemList.Count; i++)
				{
					// The matrix is indexed [top, left]. A cell is used when it is empty or holds
					// an item button; otherwise i-- retries the same item in the next cell.
					if (_matrix.Matrix[row - 1, right - 1] == null ||
						((Widget)_matrix.Matrix[row - 1, right - 1].Button).Name == "FAMIX")
					{
						// Settings precedence is the item's own settings (by upper-cased KeyId),
						// then its group's item settings, then those inherited from _family. The
						// first two are cloned, while the inherited object is passed as is.
						if (GlobalVars.GlobalItemDisplaySettings.ContainsKey(_currentItemList[i].KeyId.ToUpper()))
						{
							AddItem(GlobalVars.GlobalItemDisplaySettings[_currentItemList[i].KeyId.ToUpper()].Clone(),
								RalnoRa.Utils.Localization.TranslateFunction("ITEM_N"),
								IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? _currentItemList[i].ShortName1 : _currentItemList[i].Description,
								_currentItemList[i].KeyId, left, right, metaRow, row, "", _currentItemList[i]);
						}
						else
						{
							if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(_currentItemList[i].GroupId))
							{
								AddItem(GlobalVars.GlobalItemGroupDisplaySettings[_currentItemList[i].GroupId].ItemDisplaySettings.Clone(),
								RalnoRa.Utils.Localization.TranslateFunction("ITEM_N"),
								IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? _currentItemList[i].ShortName1 : _currentItemList[i].Description,
									_currentItemList[i].KeyId, left, right, metaRow, row, "", _currentItemList[i]);
							}
							else
							{
								AddItem(_currentItemGroupDisplaySettings.ItemDisplaySettings,
								RalnoRa.Utils.Localization.TranslateFunction("ITEM_N"),
								IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? _currentItemList[i].ShortName1 : _currentItemList[i].Description,
									_currentItemList[i].KeyId, left, right, metaRow, row, "", _currentItemList[i]);
							}
						}
						_nButtonsInPage++;
					}
					else
					{
						i--;
					}
					// Layout stops after the bottom-right cell or when the list runs out; with 8 x
					// 8 a page holds at most 56 buttons, and fewer if other buttons occupy cells.
					if (row >= _rows && right >= _columns)
						break;
					else
					{
						// At the last column, wrap to column 0 of the next row.
						if (right == _columns)
						{
							left = 0;
							right = 1;
							metaRow++;
							row++;
						}
						else
						{
							left++;
							right++;
						}
					}
				}

				// _nButtonsInPage is final at this point, so the page count and label reflect this
				// page.
				CalculatePages();
			}
		}

		/// <summary>
		/// Calculates the pages.
		/// </summary>
		void CalculatePages()
		{
			// Takes the ceiling of list size over page size, where page size is _lastStep once
			// NextPage has run, since the last page may hold fewer buttons. Example: 130 items at
			// 56 per page gives 2.32, truncated to 2 and raised to 3 pages. A list that fits on
			// the current page gives 1.
			decimal result = 1;
			if (_currentItemList.Count > _nButtonsInPage && _nButtonsInPage > 0)
			{
				result = (decimal)_currentItemList.Count / (_lastStep > 0 ? _lastStep : _nButtonsInPage);
			}
			if (result <= 1)
				result = 1;

			_nPages = (int)Math.Truncate(result);
			if ((result - _nPages) > 0)
				_nPages += 1;

			SetPageLabel();
		}

		/// <summary>
		/// Nexts the page.
		/// </summary>
		public void NextPage()
		{
			// Advances only while items remain after the current page; this page's button count
			// becomes the step used by PreviousPage and CalculatePages.
			if (_currentItemList != null && (_itemStartIndex + _nButtonsInPage) < _currentItemList.Count)
			{
				_itemStartIndex += _nButtonsInPage;
				_lastStep = _nButtonsInPage;
				_currentPage++;
				RefreshContent();
			}
		}

		/// <summary>
		/// Previouses the page.
		/// </summary>
		public void PreviousPage()
		{
			// Steps back by _lastStep, or to page 1 when that would reach or pass the start.
			// Example: start 112 with step 56 goes to 56 and page 2; from 56 the result is 0, so
			// the else branch sets index 0 and page 1.
			if ((_itemStartIndex - _lastStep) > 0)
			{
				_itemStartIndex -= _lastStep;
				_currentPage -= 1;
			}
			else
			{
				_itemStartIndex = 0;
				_currentPage = 1;
			}
			// RefreshContent also updates the page label, through CalculatePages.
			RefreshContent();
		}

		void SetPageLabel()
		{
			// Shows the Famix page number, a line break, then current/total, such as 2/3.
			ItemsSelectionWT.GetInstance().labelPageNumber.LabelProp = GlobalVars.FamixPlus_PageNumber + "\n " + _currentPageStr;
		}

		/// <summary>
		/// Adds the item.
		/// </summary>
		/// <param name="function">Function.</param>
		/// <param name="buttonText">Button text.</param>
		/// <param name="parameter">Parameter.</param>
		/// <param name="left">Left.</param>
		/// <param name="right">Right.</param>
		/// <param name="top">Top.</param>
		/// <param name="bottom">Bottom.</param>
		void AddItem(DisplaySettings displaySettings, string function, string buttonText, string parameter, uint left, uint right, uint top, uint bottom, string buttonId, ItemBE item)
		{
			// Defaults used when no settings were resolved: white text and font size 7 + (10 -
			// columns), which is sans 9 for 8 columns. "[ Select ]" serves as the no-image marker
			// that is checked further down.
			if (displaySettings == null)
			{
				displaySettings = new DisplaySettings();
				displaySettings.Font = "sans " + (7 + (10 - _columns));
				displaySettings.FontColor = new MyColor(65535, 65535, 65535);
				displaySettings.BackgroudImagePath = "2";
				displaySettings.ImagePosition = ButtonContentAlignment.MiddleCenter;
				displaySettings.ImagePath = "[ Select ]";
			}
			// Only a plain DisplaySettings, not a subclass, takes the item's text.
			if (displaySettings.GetType().Equals(typeof(DisplaySettings)))
			{
				displaySettings.Text = buttonText;
			}

			int pageNumber = GlobalVars.FamixPlus_PageNumber;
			bool wordWrap = false;
			int width = 0, height = 0;
			// Cell width is the window width minus 250, divided by the columns and scaled when a
			// scale factor is set; height divides the window height by the rows. Both then lose 5.
			// Example: 1274 wide with 8 columns gives 128, then 123.
			if (ViewUtils.scaleSizeWidth == 0)
			{
				width = ((ItemsSelectionWT.GetInstance().mainWindow.Allocation.Width - 250) / Convert.ToInt32(_columns));
			}
			else
			{
				width = ViewUtils.scaleBase((ItemsSelectionWT.GetInstance().mainWindow.Allocation.Width - ViewUtils.scale(250)) / Convert.ToInt32(_columns));
			}
			if (ViewUtils.scaleSizeHeight == 0)
			{
				height = ItemsSelectionWT.GetInstance().mainWindow.Allocation.Height / Convert.ToInt32(_rows);
			}
			else
			{
				height = ViewUtils.scaleBaseHeight(ItemsSelectionWT.GetInstance().mainWindow.Allocation.Height / Convert.ToInt32(_rows));
			}

			width = width - 5;
			height = height - 5;

			ButtonBE buttonBE = new ButtonBE();
			CustomButtonCC butCC;
		    CustomButtonCC.ItemImageBE itemImageBE = null;

			string id = Guid.NewGuid().ToString();

			Gdk.Color color = new Gdk.Color();
			color.Red = displaySettings.FontColor.Red;
			color.Green = displaySettings.FontColor.Green;
			color.Blue = displaySettings.FontColor.Blue;
			color.Pixel = displaySettings.FontColor.Pixel;

			// The background image is looked up in the style colour folder first, then in the user
			// buttons folder.
			string image = Constant.PathStyleImageColor + displaySettings.BackgroudImagePath + ".png";
			if (!System.IO.File.Exists(image))
			{
				image = Constant.PathUserButtons + displaySettings.BackgroudImagePath + ".png";
			}

			buttonBE.PageNumber = pageNumber;
			buttonBE.Width = width;
			buttonBE.Height = height;
			buttonBE.Left = left;
			buttonBE.Top = top;
			buttonBE.Right = right;
			buttonBE.Bottom = bottom;
			buttonBE.Id = id;
			buttonBE.Text = displaySettings.Text;
			buttonBE.FontColor = color;
			buttonBE.FontDescription = displaySettings.Font;
			buttonBE.Align = displaySettings.FontPosition.ToString();
			buttonBE.Image = displaySettings.ImagePath;
			buttonBE.Style = displaySettings.BackgroudImagePath;
			buttonBE.Function = function;
			buttonBE.Script = "[ Select ]";
			buttonBE.Parameter = parameter;

			if (buttonId == "ITEM_N")
				itemImageBE = new CustomButtonCC.ItemImageBE();

			// The text's crop size and the button size together yield the target image size used
			// by every image branch below.
			int widthTMP = Function.GetCropSizeWidth(buttonBE.Width, buttonBE.Text);
			int heigthTMP = Function.GetCropSizeHeight(buttonBE.Height, buttonBE.Text);

			//Get result image
			int targetImageWidth = 0, targetImageHeight = 0;
			ButtonBO.GetInstance().GetItemImageOnButtonSize(buttonBE.Width, buttonBE.Height, widthTMP, heigthTMP, out targetImageWidth, out targetImageHeight);

			//Acha uma imagem referente a esse item
			System.IO.Stream imageStream = null;

			//Get the image on the button image if exists
			if (item.ThumbId != System.Guid.Empty)
			{
				imageStream = new PictureResourceManager().GetImageStream(item.ThumbId);
				itemImageBE = new CustomButtonCC.ItemImageBE(string.Empty, targetImageWidth, targetImageHeight, displaySettings.ImagePosition);
			}
			else if (!string.IsNullOrEmpty(item.Image))
			{
				string fileName = System.IO.Path.GetFileName(item.Image);
				string path = System.IO.Path.Combine(Constant.PathUserItems, fileName);

				// Copies the item image into the user items folder only when it is not there yet;
				// the button then refers to it by file name without extension.
				if (!System.IO.File.Exists(path) && System.IO.File.Exists(item.Image))
				{
					System.IO.File.Copy(item.Image, path, true);
				}

				System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
				string fName = fileInfo.Name;
				buttonBE.Image = System.IO.Path.GetFileNameWithoutExtension(fName);
				itemImageBE = new CustomButtonCC.ItemImageBE(path, targetImageWidth, targetImageHeight, displaySettings.ImagePosition);
			}
			else if (displaySettings.ImagePath != "[ Select ]")
			{
				//Verifie se existe alguma imagem de boto com este nome definida pelo usuario
				string imagePath = System.IO.Path.Combine(Constant.PathUserItems, displaySettings.ImagePath + ".png");

				//Se no encontrar a imagem no diretrio dela ento vai procurar na outra
				if (!System.IO.File.Exists(imagePath))
				{
					imagePath = System.IO.Path.Combine(Constant.PathStyleImageIcon, displaySettings.ImagePath + ".png");
				}

				itemImageBE = new CustomButtonCC.ItemImageBE(imagePath, targetImageWidth, targetImageHeight, displaySettings.ImagePosition);
			}

			butCC = new CustomButtonCC(image, width, height, true);

			#region Show price on button

			// Shows the tax-included price from the price line active for the current customer,
			// board, board series discount and bar. It is formatted with the currency mask, with
			// spaces removed.
			if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons || IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons)
			{
				var priceLineId = ItemsSelectionWT.GetInstance().documentController.GetActivePriceLineId(
					GlobalVars.GlobalCustomer, GlobalVars.GlobalBoardNumber,
					TableManager.GetInstance().GetSeriesDiscountForTable(GlobalVars.GlobalBoardNumber),
					GlobalVars.GlobalBar, item, null);
				var values = _priceTableManager.GetPriceAndDiscounts(priceLineId, item.KeyId);
				butCC.SetPrice(string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons, true) + "}", values.Prices.TaxIncludedPrice).Replace(" ", ""));
			}

			#endregion

			// ClearPage removes only buttons with this name.
			butCC.Name = "FAMIX";
			buttonBE.Button = butCC;

			// All three branches set the same alignment and text; they differ only in whether a
			// thumbnail stream, an image file or no image is added.
			if (imageStream != null)
			{
				buttonBE.Align = displaySettings.FontPosition.ToString();
				buttonBE.AlignImage = displaySettings.ImagePosition.ToString();

				var textBuffer = new CustomButtonCC.ItemTextBE(buttonBE.Text, displaySettings.FontPosition, wordWrap,
					Pango.FontDescription.FromString(displaySettings.Font), color);

				butCC.AddItemImageBE(itemImageBE, true, imageStream);

				butCC.AddItemTextBE(textBuffer);
			}
			else if (itemImageBE != null)
			{
				buttonBE.Align = displaySettings.FontPosition.ToString();
				buttonBE.AlignImage = displaySettings.ImagePosition.ToString();

				var textBuffer = new CustomButtonCC.ItemTextBE(buttonBE.Text, displaySettings.FontPosition, wordWrap,
					Pango.FontDescription.FromString(displaySettings.Font), color);

				butCC.AddItemImageBE(itemImageBE);

				butCC.AddItemTextBE(textBuffer);
			}
			else
			{
				buttonBE.Align = displaySettings.FontPosition.ToString();
				buttonBE.AlignImage = displaySettings.ImagePosition.ToString();

				var textBuffer = new CustomButtonCC.ItemTextBE(buttonBE.Text, displaySettings.FontPosition, wordWrap,
					Pango.FontDescription.FromString(displaySettings.Font), color);

				butCC.AddItemTextBE(textBuffer);
			}

			butCC.Id = id;
			butCC.HeightRequest = 10;
			butCC.Clicked += ItemsSelectionWT.GetInstance().ButtonClicked;
			butCC.LongPress += HandleLongPress;

			_itemsContent.Attach(buttonBE.Button, left, right, top, bottom);

			// Recording the button in the matrix lets ClearPage remove it and lets RefreshContent
			// treat its cell as reusable.
			ButtonBO.GetInstance().InsertIntoMatrix(buttonBE, ref _matrix);

		}

		/// <summary>
		/// Recomputes the price label of each item button on the table, finding the item by the
		/// button's parameter key, first in the current list and then in the global list. Unlike
		/// AddItem, it does not check the show-price settings.
		/// </summary>
		public void RefreshPrices()
		{
		    foreach (Widget wc in _itemsContent)
		    {
		        if ((wc.GetType() != typeof(CustomButtonCC))) continue;
		        var button = ButtonBO.GetInstance().FindById(_matrix, ((CustomButtonCC)wc).Id);
		        // Only buttons whose stored function equals ITEM_N, ignoring case, and that carry
		        // a key are priced.
		        if (!button.Function.Equals("ITEM_N", StringComparison.InvariantCultureIgnoreCase)
		            || string.IsNullOrEmpty(button.Parameter)) continue;
		        var item = _currentItemList.FirstOrDefault(x => x.KeyId.Equals(button.Parameter));
		        if (item == null)
		        {
		            item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId.Equals(button.Parameter));
		        }
		        if (item != null)
		        {

		            var priceLineId = ItemsSelectionWT.GetInstance().documentController.GetActivePriceLineId(
		                GlobalVars.GlobalCustomer,
		                GlobalVars.GlobalBoardNumber,
		                TableManager.GetInstance().GetSeriesDiscountForTable(GlobalVars.GlobalBoardNumber),
		                GlobalVars.GlobalBar, item, null);
		            var values = _priceTableManager.GetPriceAndDiscounts(priceLineId, item.KeyId);
		            ((CustomButtonCC)wc).SetPrice(string
		                .Format(
		                    "{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(
		                             IniFile.TerminalConfiguration.TerminalMisc
		                                 .ShowPriceInItemsButtons, true) + "}",
		                    values.Prices.TaxIncludedPrice).Replace(" ", ""));
		            ((CustomButtonCC)wc).ShowLabelPrice();
		        }
		        else
		        {
		            // Reached when no item has the button's key.
		            Console.WriteLine("Button is null!");
		        }
		    }

		}
		
		protected void HandleLongPress(CustomButtonCC buttoncc)
		{
			// Application.Invoke queues the call on the GTK main loop, so the long-press handling
			// runs on the UI thread.
			Application.Invoke((a, b) =>
			{
				ItemsSelectionWT.GetInstance().ARTIGOS(buttoncc);
			});
		}
	}
}
