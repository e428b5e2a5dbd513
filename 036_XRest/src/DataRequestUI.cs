/*
 * Builds a modal, undecorated GTK dialog that turns a dictionary of request items into an editable
 * form, then copies the edited values back into those items. Request sizes the window and calls
 * GetUIElement, which walks the items, recursing into groups, and asks GetLayoutItem for one
 * caption-plus-control row per item. Editors report changes to OnValueChanged, which stores them
 * in _valuesDictionary under the item's key. On OK, ViewValidation checks the controls, SetValues
 * writes the stored values into the items, and an optional global validator runs before the dialog
 * responds Ok. Group members get synthetic keys of the form "group" + group Guid in "N" format +
 * "_item" + index. GetUIElement, SetValues, GetValues and ViewValidation each rebuild those keys,
 * so all four must build them the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class DataRequestUI : Gtk.Dialog
	{
		/// <summary>
		/// Starting caption width for each new group. It grows to the widest caption measured in
		/// that group, capped at _maxLabelWidth.
		/// </summary>
		private readonly int _defaultLabelWidth = 60;
		/// <summary>
		/// These three sizes pass through ViewUtils.scaleHeight; the other pixel constants in this
		/// class are used unscaled.
		/// </summary>
		private readonly int _mainVBoxBorderWidth = ViewUtils.scaleHeight(15);
		private readonly int _widgetVBoxBorderWidth = ViewUtils.scaleHeight(15);
		private readonly int _mainButtonsHBoxHeight = ViewUtils.scaleHeight(45);
		private readonly int _controlDefaultHeight = 27;
		private readonly int _frameHeaderHeight = 27;
		private readonly int _frameInternalBorder = 10;
		private readonly int _spaceBetweenElements = 5;
		private readonly int _mainVBoxSpacing = 10;
		private readonly int _widgetVBoxSpacing = 10;
		/// <summary>
		/// Caption labels per group id, either "Main" or a group Guid. Request sets every label in
		/// a group to that group's final width once all rows exist, so labels built before a wider
		/// caption still line up.
		/// </summary>
		private Dictionary<string, List<Gtk.Label>> _allCaptionLabel = new Dictionary<string, List<Gtk.Label>>();
		private Dictionary<string, int> _groupLabelWidth = new Dictionary<string, int>();
		/// <summary>
		/// Running pixel total of frames, editors and buttons, added up while rows are built.
		/// Request uses it only when it has to compute the window height itself.
		/// </summary>
		private int _allElementHBoxHeights;
		private int _tmpInt;
		private bool validate;
		/// <summary>
		/// Current editor values, keyed like the data dictionary or by the synthetic group keys.
		/// GetUIElement seeds it with Add, so a duplicate key throws. OnValueChanged and
		/// ButtonControlClick update it, and SetValues and GetValues read it.
		/// </summary>
		private Dictionary<string, object> _valuesDictionary;
		private Dictionary<string, RalnoRa.Utils.BaseRequestItem> _data;
		/// <summary>
		/// Lets ViewValidation and refresh requests find the control built for an item. The value
		/// is null when no control was made, and ViewValidation skips such items.
		/// </summary>
		private Dictionary<DataRequestItem, IWidgetXD> _itemToUI;

		private Gtk.VBox mainVBox;
		private Gtk.VBox widgetVBox;
		private Gtk.Fixed bgFixe;
		private int _maxLabelWidth;
		/// <summary>
		/// Set from any RequestItemValidator found at any depth; if several appear, the last one
		/// walked wins.
		/// </summary>
		private Func<BaseRequestItem[], bool> _globalValidate;

		public DataRequestUI() : base("", WidgetUtil.GetActiveWindow(), Gtk.DialogFlags.Modal)
		{
			_valuesDictionary = new Dictionary<string, object>();
			// Takes out the dialog's built-in content box and puts a Gtk.Fixed in its place, so
			// Request can paint a background of an exact size and place mainVBox at 0,0.
			Remove(VBox);
			Modal = true;
			Decorated = false;
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			bgFixe = new Gtk.Fixed();
			Add(bgFixe);
			// Only the button row is packed here. The header and scrolled area are added by
			// Request, and mainVBox enters the window only there.
			mainVBox = new Gtk.VBox(false, _mainVBoxSpacing) { BorderWidth = (uint)_mainVBoxBorderWidth };
			widgetVBox = new Gtk.VBox(false, _widgetVBoxSpacing) { BorderWidth = (uint)_widgetVBoxBorderWidth };
			Gtk.HBox buttonsHBox = new Gtk.HBox(false, 6) { HeightRequest = _mainButtonsHBoxHeight };
			// The OK button is packed with PackEnd first, so it sits rightmost, with Cancel to its
			// left and the keyboard button at the far left.
			mainVBox.PackEnd(buttonsHBox, false, false, 0);

			var buttonCancel = new XDctrButtonWT(ButtonType.OkButton);
			buttonCancel.Clicked += OnButtonOkClicked;
			buttonsHBox.PackEnd(buttonCancel, false, false, 0);

			var buttonOk = new XDctrButtonWT(ButtonType.CancelButton);
			buttonOk.Clicked += OnButtonCancelClicked;
			buttonsHBox.PackEnd(buttonOk, false, false, 0);

			var buttonKeyboard = new XDctrButtonWT(ButtonType.ButtonKeyboard);
			buttonKeyboard.Clicked += OnKeyboardClicked;
			buttonsHBox.PackStart(buttonKeyboard, false, false, 0);
		}

		/// <summary>
		/// Opens the on-screen keyboard only when the focused widget is an EntryXD; otherwise it
		/// does nothing. Pressing Enter on the keyboard gives focus back to that entry.
		/// </summary>
		private void OnKeyboardClicked(XDctrButtonWT button)
		{
			var focusedWidget = Focus;

			if (!(focusedWidget is EntryXD currentEntry))
			{
				return;
			}

			KeyboardWT keyboard = new KeyboardWT(this, ref currentEntry);
			keyboard.OnEnterKeyPress += () => { Focus = currentEntry; };
		}

		/// <summary>
		/// Builds the form and blocks in Run until something calls Respond. It returns true only
		/// for an Ok response, which comes from the OK button or a ButtonClosesWindow button.
		/// Values are written into the items in data before that response.
		/// </summary>
		public bool Request(string title, int windowWidth, int windowHeight, ref Dictionary<string, BaseRequestItem> data)
		{
			_itemToUI = new Dictionary<DataRequestItem, IWidgetXD>();
			_data = data;
			// An empty or whitespace title falls back to a translated default text.
			Title = string.IsNullOrWhiteSpace(title) ? Language.Translate(43499) : title;
			var titleTextSize = GTKViewUtils.GetPangoStringSize(SkinUtilsUI.LoadedSkin.SkinFontName, ViewUtils.scaleHeight(new SkinUtilsUI.Font.FontSizes().H1), true, Title);
			var defaultWidth = titleTextSize.Width + (_mainVBoxBorderWidth * 2);
			var defaultHeight = titleTextSize.Height;
			// An explicit width wins. Otherwise the header width plus both borders is used, with
			// 400 as the minimum. Example: a 250 px title with 15 px borders gives 280, which is
			// raised to 400.
			int resultWidth = windowWidth > 0 ? windowWidth : defaultWidth < 400 ? 400 : defaultWidth;
			// Integer division happens before the multiply. For 400: 400/5 = 80, times 2 = 160.
			// For 403 it is also 160.
			_maxLabelWidth = resultWidth / 5 * 2;
			var groupId = "Main";
			// groupId is passed by reference because GetUIElement switches it to a group's id
			// while building that group, then sets it back to "Main".
			List<Gtk.Widget> elements = GetUIElement(_data, ref groupId);
			// Automatic height is both borders, the header, spacing for each element plus five,
			// the accumulated row heights and the button row. Example: 15 + 30 + 10×(3+5) + 100 +
			// 45 + 15 = 285.
			int resultHeight = windowHeight > 0 ? windowHeight : _mainVBoxBorderWidth + defaultHeight + (_mainVBoxSpacing) * (elements.Count + 5) + _allElementHBoxHeights + _mainButtonsHBoxHeight + _mainVBoxBorderWidth;
			// Both dimensions are capped at the screen resolution held in Constant.
			if (resultHeight > Constant.resolutionHeight)
			{
				resultHeight = Constant.resolutionHeight;
			}
			if (resultWidth > Constant.resolutionWidth)
			{
				resultWidth = Constant.resolutionWidth;
			}
			SetSizeRequest(resultWidth, resultHeight);
			mainVBox.SetSizeRequest(resultWidth, resultHeight);
			SkinUtilsUI.Background.SetFixedBackgroundColor(bgFixe, resultWidth, resultHeight);
			bgFixe.Put(mainVBox, 0, 0);
			Gtk.Label headerLabel = new Gtk.Label(Title) { HeightRequest = defaultHeight };
			SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { headerLabel }, true, SkinUtilsUI.Font.FontSize.H1);
			mainVBox.PackStart(headerLabel, false, false, 0);

			// This pass must follow GetUIElement, because a group's caption width is final only
			// after every row in it has been measured.
			foreach (var item in _allCaptionLabel)
			{
				var groupLabelItems = item;
				foreach (var label in groupLabelItems.Value.Where(label => label.WidthRequest != _groupLabelWidth[groupLabelItems.Key]))
				{
					label.WidthRequest = _groupLabelWidth[groupLabelItems.Key];
				}
			}

			// Rows go inside a scrolled viewport that scrolls only vertically, so content taller
			// than the clamped window can still be reached.
			var widgetScrolledWindow = new Gtk.ScrolledWindow() { Name = "ScroolBarLarge" };
			widgetScrolledWindow.HscrollbarPolicy = Gtk.PolicyType.Never;
			widgetScrolledWindow.VscrollbarPolicy = Gtk.PolicyType.Automatic;
			mainVBox.PackStart(widgetScrolledWindow, true, true, 0);

			Gtk.Viewport vp = new Gtk.Viewport();
			vp.SetBackgroundColor(SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut);
			vp.ShadowType = Gtk.ShadowType.EtchedOut;
			widgetScrolledWindow.Add(vp);
			vp.Add(widgetVBox);
			foreach (Gtk.Widget widget in elements)
			{
				widgetVBox.PackStart(widget, false, false, 0);
			}

			ShowAll();

			return Run() == (int)Gtk.ResponseType.Ok;
		}

		/// <summary>
		/// Returns the top-level widgets for one level of data. Group items become a frame or box
		/// whose contents are built by a recursive call under the group's own id.
		/// </summary>
		private List<Gtk.Widget> GetUIElement(Dictionary<string, BaseRequestItem> data, ref string groupId)
		{
			List<Gtk.Widget> result = new List<Gtk.Widget>();
			// Each group id is registered once, with its caption list and the default label width.
			if (!_allCaptionLabel.ContainsKey(groupId))
			{
				_allCaptionLabel.Add(groupId, new List<Gtk.Label>());
				_groupLabelWidth.Add(groupId, _defaultLabelWidth);
			}

			foreach (var item in data)
			{
				// Validator items add no widget; only their delegate is kept for the OK check.
				if (item.Value is RequestItemValidator requestItemValidator)
				{
					_globalValidate = requestItemValidator.Validate;
				}
				else if (item.Value.MainType == typeof(RequestItemGroup))
				{
					Gtk.Box layoutGroup;
					RequestItemGroup tmpGroup = (RequestItemGroup)item.Value;
					// From here on, rows built for this group's content measure and share caption
					// width under the group's Guid, separately from "Main".
					groupId = tmpGroup.Id.ToString("N");
					if (tmpGroup.Orientation == ItemGroupOrientation.Vertical)
					{
						layoutGroup = new Gtk.VBox(false, _spaceBetweenElements);
					}
					else
					{
						layoutGroup = new Gtk.HBox(false, _spaceBetweenElements);
					}

					// These synthetic keys become the _valuesDictionary keys for the group's
					// members.
					Dictionary<string, BaseRequestItem> tmpGroupContent = new Dictionary<string, BaseRequestItem>();
					for (var index = 0; index < tmpGroup.Content.Count; index++)
					{
						tmpGroupContent.Add("group" + groupId + "_item" + index, tmpGroup.Content[index]);
					}

					List<Gtk.Widget> groupItems;
					// An activatable group gets a frame whose header has a checkbox. Toggling it
					// sets the inner box's sensitivity and writes IsGroupActive back to the group.
					if (tmpGroup.AllowGroupActivation)
					{
						var frame = new Gtk.Frame();
						var headerLayout = new Gtk.HBox(false, _spaceBetweenElements) { HeightRequest = _frameHeaderHeight };
						CheckBoxXD checkBox = new CheckBoxXD();
						checkBox.EditValueChanged += (sender, e) =>
						{
							layoutGroup.Sensitive = (bool)e.NewValue;
							tmpGroup.IsGroupActive = (bool)e.NewValue;
						};
						checkBox.EditValue = tmpGroup.IsGroupActive;
						headerLayout.PackStart(checkBox, false, false, 0);
						var GroupHeaderLabel = new Gtk.Label(tmpGroup.Caption);
						SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { GroupHeaderLabel }, true, SkinUtilsUI.Font.FontSize.H3);
						headerLayout.PackEnd(GroupHeaderLabel, false, false, 0);
						frame.LabelWidget = headerLayout;

						layoutGroup.BorderWidth = (uint)_frameInternalBorder;
						frame.Add(layoutGroup);
						result.Add(frame);
						// With the defaults this adds (10+5)×3 + 27 = 72 px.
						_allElementHBoxHeights += (_frameInternalBorder + _spaceBetweenElements) * 3 + _frameHeaderHeight;
					}
					else if (string.IsNullOrWhiteSpace(tmpGroup.Caption) && !tmpGroup.AllowGroupActivation)
					{
						Console.WriteLine("No Visible Group Header");
						result.Add(layoutGroup);
					}
					else
					{
						var frame = new Gtk.Frame(tmpGroup.Caption);
						frame.LabelWidget.HeightRequest = _frameHeaderHeight;
						SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { (Gtk.Label)frame.LabelWidget }, true, SkinUtilsUI.Font.FontSize.H3);
						layoutGroup.BorderWidth = (uint)_frameInternalBorder;
						frame.Add(layoutGroup);
						result.Add(frame);
						// With the defaults this adds 10×2 + 27 = 47 px for the captioned frame.
						_allElementHBoxHeights += _frameInternalBorder * 2 + _frameHeaderHeight;
					}

					groupItems = GetUIElement(tmpGroupContent, ref groupId);
					if (tmpGroup.Orientation == ItemGroupOrientation.Vertical)
					{
						// Only vertical groups stack their spacing: n rows add 5×(n−1) px, so 4
						// rows add 15. Horizontal groups lay rows side by side and add nothing.
						_allElementHBoxHeights += _spaceBetweenElements * groupItems.Count - _spaceBetweenElements;
					}

					foreach (Gtk.Widget uiElement in groupItems)
					{
						layoutGroup.PackStart(uiElement, false, false, 0);
					}

					// Sets the group id back so that later siblings at this level measure against
					// "Main".
					groupId = "Main";
				}
				else
				{
					// GetLayoutItem returns null for items that are neither options nor data
					// request items.
					Gtk.Box itemUI = GetLayoutItem(item.Key, item.Value, groupId);
					if (item.Value is DataRequestItem tmpItem)
					{
						// The stored value is converted to the item's ValueType with
						// Convert.ChangeType; a null value stays null.
						_valuesDictionary.Add(item.Key, tmpItem.Value == null ? null : Convert.ChangeType(tmpItem.Value, tmpItem.ValueType));
					}

					result.Add(itemUI);
				}
			}

			return result;
		}

		/// <summary>
		/// Builds one row. A top caption uses a vertical box, except for bool items, which keep a
		/// horizontal row; every other caption position uses a horizontal row.
		/// </summary>
		private Gtk.Box GetLayoutItem(string key, BaseRequestItem baseItem, string groupId)
		{
			Gtk.Box layout;
			if (baseItem.CaptionPosition == LabelPosition.Top)
			{
				if ((baseItem is DataRequestItem item && item.ValueType == typeof(bool)))
				{
					layout = new Gtk.HBox(false, 5);
				}
				else
				{
					layout = new Gtk.VBox(false, 5);
				}
			}
			else
			{
				layout = new Gtk.HBox(false, 5);
			}

			IWidgetXD currentItem = null;
			Gtk.Widget widget = null;
			DataRequestItem tmpItem = null;
			// Options items become a combo box without free text. Since RequestItemOptions is
			// assigned to a DataRequestItem variable, it is treated as one from here on.
			if (baseItem is RequestItemOptions tmpItem2)
			{
				var captionLabel = new Gtk.Label();
				captionLabel.LabelProp = baseItem.Caption;
				captionLabel.NoShowAll = baseItem.CaptionPosition == LabelPosition.None;
				captionLabel.SetAlignment(0, 0.5f);
				SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { captionLabel }, true, SkinUtilsUI.Font.FontSize.Paragraph1);
				var labelWidth = SkinUtilsUI.Font.GetStringWidth(captionLabel.Text, true, SkinUtilsUI.Font.FontSize.Paragraph1);
				// The caption is capped at _maxLabelWidth and can only widen the group, never
				// narrow it. The label gets the group's current width, and Request corrects it
				// later if the group widens.
				if (labelWidth > _maxLabelWidth)
				{
					labelWidth = _maxLabelWidth;
				}
				if (labelWidth > _groupLabelWidth[groupId])
				{
					_groupLabelWidth[groupId] = labelWidth;
				}
				captionLabel.WidthRequest = _groupLabelWidth[groupId];
				_allCaptionLabel[groupId].Add(captionLabel);
				layout.PackStart(captionLabel, false, false, 0);
				tmpItem = tmpItem2;
				ComboBoxXD comboBoxControl = new ComboBoxXD();
				comboBoxControl.HasEntry = false;
				// Big makes the combo 400×55, Address makes it 300 wide at the default height, and
				// other sizes keep the control's own size.
				if (baseItem.ItemSize == DataRequestItemHeight.Big)
				{
					comboBoxControl.WidthRequest = 400;
					comboBoxControl.HeightRequest = 55;
				}
				else if (baseItem.ItemSize == DataRequestItemHeight.Address)
				{
					comboBoxControl.WidthRequest = 300;
					comboBoxControl.HeightRequest = _controlDefaultHeight;
				}

				var i = 0;
				List<Node> model = new List<Node>();
				// Each entry becomes a Node numbered from 0 with parent −1. Its text is the
				// DisplayMember property or ToString(), and its value is the ValueMember property
				// or the item itself. SetValues and GetValues later unwrap a Node through
				// Content[1].
				model.AddRange(tmpItem2.Values.Cast<object>().Select(item => new Node(i++, -1, string.IsNullOrWhiteSpace(tmpItem2.DisplayMember) ? item.ToString() : item.GetPropertyValue(tmpItem2.DisplayMember).ToString(), string.IsNullOrWhiteSpace(tmpItem2.ValueMember) ? item : item.GetPropertyValue(tmpItem2.ValueMember))));
				comboBoxControl.ModifyList(model);
				currentItem = comboBoxControl;
			}
			else if (baseItem.MainType == typeof(DataRequestItem) || baseItem.MainType.BaseType == typeof(DataRequestItem))
			{
				tmpItem = (DataRequestItem)baseItem;
				// Lets the item push a new Value into its control later, through
				// OnDataRequestItemRefreshValueRequest.
				tmpItem.OnRefreshValueRequest += OnDataRequestItemRefreshValueRequest;
				var captionLabel = new Gtk.Label();
				captionLabel.LabelProp = baseItem.Caption;
				captionLabel.NoShowAll = baseItem.CaptionPosition == LabelPosition.None;
				captionLabel.TooltipText = baseItem.Tooltip;
				captionLabel.SetAlignment(0, 0.5f);
				SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { captionLabel }, true, SkinUtilsUI.Font.FontSize.Paragraph1);
				var labelWidth = SkinUtilsUI.Font.GetStringWidth(captionLabel.Text, true, SkinUtilsUI.Font.FontSize.Paragraph1);
				if (labelWidth > _maxLabelWidth)
				{
					labelWidth = _maxLabelWidth;
				}
				// Bool captions do not widen the group, because they sit beside the checkbox and
				// are not aligned with the other captions.
				if (labelWidth > _groupLabelWidth[groupId] && tmpItem.ValueType != typeof(bool))
				{
					_groupLabelWidth[groupId] = labelWidth;
				}
				captionLabel.WidthRequest = _groupLabelWidth[groupId];
				_allCaptionLabel[groupId].Add(captionLabel);
				layout.PackStart(captionLabel, false, false, 0);
				if (tmpItem.ValueType == typeof(DateTime))
				{
					currentItem = new XDctrDateCalendarWT();
				}
				else if (tmpItem.ValueType == typeof(int))
				{
					currentItem = new EntryXD();
					((EntryXD)currentItem).Format = EntryXD.FormatType.Integer;
				}
				else if (tmpItem.ValueType == typeof(decimal) || tmpItem.ValueType == typeof(double))
				{
					currentItem = new EntryXD();
					((EntryXD)currentItem).Format = EntryXD.FormatType.Decimal;
				}
				else if (tmpItem.ValueType == typeof(bool))
				{
					// For bool items the caption moves after the checkbox and expands. It is
					// dropped from the group list so Request does not resize it, and the checkbox
					// is packed here rather than at the end of the method.
					currentItem = new CheckBoxXD();
					currentItem.GetWidget().TooltipText = baseItem.Tooltip;
					layout.Remove(captionLabel);
					layout.PackStart(currentItem.GetWidget(), false, false, 0);
					layout.PackEnd(captionLabel, true, true, 0);
					_allCaptionLabel[groupId].Remove(captionLabel);
				}
				else if (tmpItem.ValueType == typeof(string))
				{
					switch (tmpItem.Template)
					{
						case ItemTemplate.Path:
						case ItemTemplate.File:
							{
								var hBox = new Gtk.HBox(false, 0);
								currentItem = new EntryXD();
								hBox.PackStart((EntryXD)currentItem, true, true, 0);
								XDctrButtonWT searchButton = new XDctrButtonWT(ButtonType.ImageFile)
								{
									HeightRequest = _controlDefaultHeight - 2,
									WidthRequest = _controlDefaultHeight - 2,
								};
								// The lambda reads currentItem when clicked, which by then holds
								// this row's entry. The folder or file choice is made in
								// OnSearchFileCommand.
								searchButton.Clicked += (_) => this.OnSearchFileCommand((EntryXD)currentItem, tmpItem);
								hBox.PackEnd(searchButton, false, false, 0);
								widget = hBox;
							}
							break;
						case ItemTemplate.FileSave:
							{
								var hBox = new Gtk.HBox(false, 0);
								currentItem = new EntryXD();
								hBox.PackStart((EntryXD)currentItem, true, true, 0);
								XDctrButtonWT button = new XDctrButtonWT(ButtonType.ImageFileSave) { HeightRequest = _controlDefaultHeight - 2, WidthRequest = _controlDefaultHeight, Text = string.Empty };
								button.Clicked += (_) => this.OnFileSaveCommand(currentItem);
								hBox.PackEnd(button, false, false, 0);
								widget = hBox;
							}
							break;
						// The button collects every current value by item Guid, copies the entry
						// text into the item, then calls the item's Action. That Action must be an
						// Action<BaseRequestItem, Dictionary<Guid, object>>, or the cast throws.
						case ItemTemplate.Path2:
							{
								var hBox = new Gtk.HBox(false, 2);
								currentItem = new EntryXD();
								if (tmpItem.ItemSize != DataRequestItemHeight.Normal)
								{
									currentItem.WidthRequest = 300;
								}
								hBox.PackStart((EntryXD)currentItem, false, false, 0);
								XDctrButtonWT btnSearchFolder = new XDctrButtonWT(ButtonType.BlueButton, "...");
								btnSearchFolder.Clicked += (a) =>
								{
									Dictionary<Guid, object> tmpValue = this.GetValues(this._data);
									tmpItem.Value = ((EntryXD)currentItem).Text;
									((Action<BaseRequestItem, Dictionary<Guid, object>>)tmpItem.Action)(tmpItem, tmpValue);
								};
								hBox.PackStart(btnSearchFolder, false, false, 0);
								widget = hBox;
							}
							break;
						// The entry holds an entity key id, the button opens an entity search, and
						// lbName shows the matching name.
						case ItemTemplate.TextBoxDate:
							{
								var hBox = new Gtk.HBox(false, 0);
								currentItem = new EntryXD();
								currentItem.WidthRequest = 70;
								Gtk.Label lbName = new Gtk.Label();
								((Gtk.Misc)lbName).SetAlignment(0, 0.5f);
								SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { lbName }, false, SkinUtilsUI.Font.FontSize.Paragraph1);
								XDctrButtonWT searchButton = new XDctrButtonWT(ButtonType.ImageFile) { HeightRequest = _controlDefaultHeight - 2, WidthRequest = _controlDefaultHeight - 2, };
								searchButton.Clicked += (a) =>
								{
									SearchEntityWT<RalnoRa.Entities.Entity> searchControl = new SearchEntityWT<RalnoRa.Entities.Entity>(GlobalVars.GlobalListEntity);
									// Starts from the entity whose KeyId matches the typed text.
									// Only the OK button replaces it with the grid selection, so
									// closing the search another way keeps the typed match.
									RalnoRa.Entities.Entity searchEntity = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == ((EntryXD)currentItem).Text);
									var window = new CommonFormUI(this, 800, 600, Language.Translate(10432), "") { Modal = true };
									window.Initialize(CommonFormUI.FormType.OkCancelForm, true);
									window.Content.PackStart(searchControl, true, true, 0);
									window.FormButtonOK.Clicked += (b) =>
									{
										searchEntity = searchControl.DataGrid.GetSelectedDocument();
										window.Destroy();
										window.Dispose();
									};
									window.ShowAll();
									window.Run();
									if (searchEntity != null)
									{
										((EntryXD)currentItem).EditValue = searchEntity.KeyId;
										lbName.Text = searchEntity.Name;
									}
									else
									{
										lbName.Text = "";
									}
								};
								((EntryXD)currentItem).KeyReleaseEvent += (sender, krea) =>
								{
									// Left-tab or any Enter key, and leaving the entry (below),
									// look up the typed key in GlobalDictionaryEntities. The label
									// shows the matching name, or is cleared when the key is not
									// found.
									if ((krea.Event.Key == Gdk.Key.ISO_Left_Tab) ||
										(krea.Event.Key == Gdk.Key.Key_3270_Enter) ||
										(krea.Event.Key == Gdk.Key.KP_Enter) ||
										(krea.Event.Key == Gdk.Key.Return))
									{
										if (currentItem is EntryXD entity)
										{
											string tmpkeyId = "";
											if (entity.EditValue != null)
											{
												tmpkeyId = entity.EditValue.ToString();
											}

											if (GlobalVars.GlobalDictionaryEntities.ContainsKey(tmpkeyId))
											{
												lbName.Text = ((RalnoRa.Entities.Account)GlobalVars.GlobalDictionaryEntities[tmpkeyId]).Name;
											}
											else
											{
												lbName.Text = "";
											}
										}
									}
								};
								((EntryXD)currentItem).FocusOutEvent += (a, b) =>
								{
									if (currentItem is EntryXD entity)
									{
										string tmpkeyId = "";
										if (entity.EditValue != null)
										{
											tmpkeyId = entity.EditValue.ToString();
										}

										if (GlobalVars.GlobalDictionaryEntities.ContainsKey(tmpkeyId))
										{
											lbName.Text = ((RalnoRa.Entities.Account)GlobalVars.GlobalDictionaryEntities[tmpkeyId]).Name;
										}
										else
										{
											lbName.Text = "";
										}
									}
								};
								hBox.PackStart((EntryXD)currentItem, false, false, 0);
								hBox.PackStart(searchButton, false, false, 0);
								hBox.PackStart(lbName, false, false, 5);
								widget = hBox;
							}
							break;
						case ItemTemplate.PasswordEntry:
							// Visibility false makes the entry mask its characters. Sizes other
							// than Normal widen it to 300.
							currentItem = new EntryXD();
							((EntryXD)currentItem).Visibility = false;
							if (tmpItem.ItemSize != DataRequestItemHeight.Normal)
							{
								currentItem.WidthRequest = 300;
							}
							break;
						case ItemTemplate.Label:
							{
								Gtk.Label tmpLabel = new Gtk.Label();
								tmpLabel.SetAlignment(0, 0.5f);
								SkinUtilsUI.Font.SetLabelsFont(new Gtk.Label[] { tmpLabel }, false, SkinUtilsUI.Font.FontSize.Paragraph1);
								tmpLabel.Text = tmpItem.Caption;
							}
							break;
						case ItemTemplate.Entry:
						// Plain entry for the Entry template and any template not listed; sizes
						// other than Normal widen it to 300.
						default:
							currentItem = new EntryXD();
							if (tmpItem.ItemSize != DataRequestItemHeight.Normal)
							{
								currentItem.WidthRequest = 300;
							}
							break;
					}
				}
				else if (tmpItem.ValueType != null && tmpItem.ValueType.IsEnum)
				{
					// Enum items list every enum value, showing its ToString() and keeping the
					// enum value itself as the value.
					currentItem = new ComboBoxXD();
					Array enumValuesName = Enum.GetValues(tmpItem.ValueType);
					List<Node> model = new List<Node>(enumValuesName.Length);
					var counter = 0;
					model.AddRange(enumValuesName.Cast<object>().Select(enumItem => new Node(counter++, -1, enumItem.ToString(), enumItem)));
					((ComboBoxXD)currentItem).HasEntry = false;
					((ComboBoxXD)currentItem).ModifyList(model);
				}
				else if (tmpItem.ValueType != null && tmpItem.ValueType == typeof(Action))
				{
					// Action items become a 50 px button captioned with the item caption and sized
					// by ItemSize, and the plain caption label is removed. A click runs the
					// Action. For ButtonClosesWindow it then writes values to the items and
					// responds Ok without running ViewValidation or the global validator.
					if (tmpItem.Template == ItemTemplate.Button || tmpItem.Template == ItemTemplate.ButtonClosesWindow)
					{
						layout.Remove(captionLabel);
						Gtk.HBox mainHbox = new Gtk.HBox(false, 4);
						currentItem = new XDctrButtonWT(ButtonType.BlueButton, tmpItem.Caption);
						currentItem.HeightRequest = 50;
						_allElementHBoxHeights += currentItem.HeightRequest;
						if (tmpItem.ItemSize == DataRequestItemHeight.Normal)
						{
							currentItem.WidthRequest = 100;
						}
						else if (tmpItem.ItemSize == DataRequestItemHeight.Big)
						{
							currentItem.WidthRequest = 300;
						}
						else if (tmpItem.ItemSize == DataRequestItemHeight.Address)
						{
							currentItem.WidthRequest = 200;
						}
						else if (tmpItem.ItemSize == DataRequestItemHeight.Double)
						{
							currentItem.WidthRequest = 200;
						}

						currentItem.GetWidget().TooltipText = baseItem.Tooltip;
						mainHbox.PackStart((XDctrButtonWT)currentItem, false, false, 0);
						((XDctrButtonWT)currentItem).Clicked += (a) =>
						{
							((Action)tmpItem.Value)();
							if (tmpItem.Template == ItemTemplate.ButtonClosesWindow)
							{
								SetValues(this._data);
								Respond(Gtk.ResponseType.Ok);
								Destroy();
							}
						};
						mainHbox.PackStart((Gtk.Widget)currentItem, false, false, 0);
						widget = mainHbox;
					}
				}
			}

			// Only items that are neither options nor data request items reach here with tmpItem
			// null.
			if (tmpItem == null)
			{
				return null;
			}
			if (currentItem is IEditorWidgetXD editorWidget)
			{
				// The key becomes the editor's Name, so OnValueChanged can store changes under the
				// same key that SetValues reads.
				editorWidget.Name = key;
				editorWidget.IsEnabled = tmpItem.AllowEdit;
				editorWidget.EditValue = tmpItem.Value;
				editorWidget.EditValueChanged += this.OnValueChanged;
				// A height of 5 px or less counts as unset and becomes 27. Top captions add
				// another 10 px to the running total.
				editorWidget.HeightRequest = editorWidget.HeightRequest <= 5 ? _controlDefaultHeight : editorWidget.HeightRequest;
				_allElementHBoxHeights += editorWidget.HeightRequest + ((baseItem.CaptionPosition == LabelPosition.Top) ? 10 : 0);
				_tmpInt += editorWidget.HeightRequest;
				if (tmpItem.IsRequired)
				{
					// A validate delegate is attached only for required items, so ViewValidation
					// checks only those.
					editorWidget.Validate = tmpItem.Validate;
				}
			}
			else
			{
				if (currentItem is XDctrButtonWT buttonControl && (tmpItem.Template != ItemTemplate.Button && tmpItem.Template != ItemTemplate.ButtonClosesWindow))
				{
					buttonControl.Text = tmpItem.Value.ToString();
					buttonControl.Clicked += ButtonControlClick;
				}
			}

			// The first control registered for an item is kept; later rows for the same item do
			// not replace it.
			if (!_itemToUI.ContainsKey(tmpItem))
			{
				_itemToUI.Add(tmpItem, currentItem);
			}

			// A compound row, such as an entry with its buttons, is packed instead of the bare
			// control. Checkboxes are skipped here because the bool branch already packed them.
			if (widget != null)
			{
				layout.PackStart(widget, true, true, 0);
			}
			else if (currentItem != null && currentItem.GetType() != typeof(CheckBoxXD))
			{
				layout.PackStart(currentItem.GetWidget(), true, true, 0);
			}

			return layout;
		}

		/// <summary>
		/// Sent by a data item when its Value should be shown again. Senders that are not items, or
		/// items without a control here, are ignored.
		/// </summary>
		private void OnDataRequestItemRefreshValueRequest(object sender, EventArgs e)
		{
			if (!(sender is DataRequestItem tmpItem))
			{
				return;
			}

			if (!this._itemToUI.ContainsKey(tmpItem))
			{
				return;
			}

			if (this._itemToUI[tmpItem] is IEditorWidgetXD wt)
			{
				wt.EditValue = tmpItem.Value;
			}
		}

		/// <summary>
		/// Shows a folder picker. On OK it shows the path on the button and stores it under the
		/// button's Name; any other result changes nothing.
		/// </summary>
		private void ButtonControlClick(XDctrButtonWT button)
		{
			FolderBrowserDialog tmpFolderDialog = new FolderBrowserDialog() { ShowNewFolderButton = true };
			if (tmpFolderDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			button.Text = tmpFolderDialog.SelectedPath;
			this._valuesDictionary[button.Name] = tmpFolderDialog.SelectedPath;
		}

		/// <summary>
		/// Maps the item's template to a chooser mode, defaulting to Open, and pre-fills the name
		/// with the item's current Value rather than the entry text. On Accept the chosen path goes
		/// into the editor. The chooser is destroyed whatever the user picks.
		/// </summary>
		private void OnSearchFileCommand(IEditorWidgetXD editor, DataRequestItem requestItem)
		{
			Gtk.FileChooserAction action = Gtk.FileChooserAction.Open;
			switch (requestItem.Template)
			{
				case ItemTemplate.File:
					action = Gtk.FileChooserAction.Open;
					break;
				case ItemTemplate.Path:
					action = Gtk.FileChooserAction.SelectFolder;
					break;
				case ItemTemplate.FileSave:
					action = Gtk.FileChooserAction.Save;
					break;
				default:
					break;
			}
			Gtk.FileChooserDialog fileChooser = new Gtk.FileChooserDialog(Language.Translate(10102), this, action, Language.Translate(21), Gtk.ResponseType.Cancel, Language.Translate(35), Gtk.ResponseType.Accept);
			fileChooser.CurrentName = requestItem.Value?.ToString() ?? string.Empty;

			if (fileChooser.Run() == (int)Gtk.ResponseType.Accept)
			{
				editor.EditValue = fileChooser.Filename;
			}

			fileChooser.Destroy();
		}

		private void OnFileSaveCommand(object obj)
		{
		}

		/// <summary>
		/// Any editor change is stored under the editor's Name, replacing the previous value.
		/// Senders that are not editors are ignored.
		/// </summary>
		private void OnValueChanged(object sender, EditValueChangedEventArgs e)
		{
			var tmpEntry = sender as IEditorWidgetXD;
			if (tmpEntry == null)
			{
				return;
			}
			this._valuesDictionary[tmpEntry.Name] = e.NewValue;
			validate = false;
		}

		/// <summary>
		/// Walks the data the same way GetUIElement did, recursing into groups with the same
		/// synthetic keys, and writes each data item's stored value back into it. A Node is
		/// unwrapped through Content[1]. A key that was never seeded throws.
		/// </summary>
		private void SetValues(Dictionary<string, BaseRequestItem> data)
		{
			foreach (var keyValue in data)
			{
				if (!(keyValue.Value is RequestItemGroup requestItemGroup))
				{
					if (!(keyValue.Value is DataRequestItem tmpItem))
					{
						continue;
					}
					tmpItem.Value = this._valuesDictionary[keyValue.Key] is Node tmpNode ? tmpNode.Content[1] : this._valuesDictionary[keyValue.Key];
					continue;
				}

				var tmpGroupContent = new Dictionary<string, BaseRequestItem>();
				for (var index = 0; index < requestItemGroup.Content.Count; index++)
				{
					tmpGroupContent.Add("group" + requestItemGroup.Id.ToString("N") + "_item" + index, requestItemGroup.Content[index]);
				}

				SetValues(tmpGroupContent);
			}
		}

		/// <summary>
		/// Same walk as SetValues, but results are keyed by item Guid and flattened across groups.
		/// Two items with the same Id make Add throw.
		/// </summary>
		private Dictionary<Guid, object> GetValues(Dictionary<string, BaseRequestItem> data)
		{
			var result = new Dictionary<Guid, object>();
			foreach (var keyValue in data)
			{
				if (!(keyValue.Value is RequestItemGroup requestItemGroup))
				{
					if (!(keyValue.Value is DataRequestItem tmpItem))
					{
						continue;
					}
					result.Add(tmpItem.Id, this._valuesDictionary[keyValue.Key] is Node tmpNode ? tmpNode.Content[1] : this._valuesDictionary[keyValue.Key]);
					continue;
				}

				var tmpGroupContent = new Dictionary<string, BaseRequestItem>();
				for (var index = 0; index < requestItemGroup.Content.Count; index++)
				{
					tmpGroupContent.Add("group" + requestItemGroup.Id.ToString("N") + "_item" + index, requestItemGroup.Content[index]);
				}

				foreach (var item in this.GetValues(tmpGroupContent))
				{
					result.Add(item.Key, item.Value);
				}
			}

			return result;
		}

		/// <summary>
		/// Depth-first check that stops at the first failing required editor, gives it focus and
		/// returns false. A failing nested group stops the outer loop too. The _itemToUI indexer
		/// throws for an item with no entry.
		/// </summary>
		private bool ViewValidation(Dictionary<string, BaseRequestItem> data)
		{
			var result = true;
			foreach (var keyValue in data)
			{
				if (keyValue.Value is RequestItemGroup requestItemGroup)
				{
					var tmpGroupContent = new Dictionary<string, BaseRequestItem>();
					for (var index = 0; index < requestItemGroup.Content.Count; index++)
					{
						tmpGroupContent.Add("group" + requestItemGroup.Id.ToString("N") + "_item" + index, requestItemGroup.Content[index]);
					}

					result = this.ViewValidation(tmpGroupContent);
					if (!result)
					{
						break;
					}
				}
				else if (keyValue.Value is DataRequestItem tmpItem)
				{
					var tmpControl = this._itemToUI[tmpItem] as IEditorWidgetXD;
					if (tmpControl != null)
					{
						if (tmpControl.Validate != null && !tmpControl.Validate(tmpControl.EditValue))
						{
							tmpControl.GetWidget().GrabFocus();
							result = false;
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The Cancel response makes Run return, so Request returns false.
		/// </summary>
		void OnButtonCancelClicked(XDctrButtonWT button)
		{
			this.Respond(Gtk.ResponseType.Cancel);
			this.Destroy();
			this.Dispose();
		}

		/// <summary>
		/// Controls are checked first. Values are then written into the items, so the global
		/// validator sees the edited values. It receives the top-level items except the validator
		/// itself, with group members passed inside their group objects. If it fails, the items
		/// keep the new values and the dialog stays open.
		/// </summary>
		void OnButtonOkClicked(XDctrButtonWT button)
		{
			if (!ViewValidation(this._data))
			{
				return;
			}

			SetValues(this._data);
			if (_globalValidate != null)
			{
				if (!_globalValidate(_data.Values.Where(x => x.GetType() != typeof(RequestItemValidator)).ToArray()))
				{
					return;
				}
			}

			this.Respond(Gtk.ResponseType.Ok);
			this.Destroy();
			this.Dispose();
		}
	}
}
