/*
 * Shows the cards that match a set of search parameters in one grid and the consumed items of a
 * chosen card in a second grid, and lets the operator lock or unlock that card. The card grid is
 * filled from two provider queries, cards after consumption and cards in consumption, merged into
 * one table. Double-clicking a row stores that card's key in _keyId, and that key then drives the
 * items grid and both lock actions. Locking inserts or updates a lock record stamped with the
 * current time, unlocking deletes it after confirmation, and both reload the card grid afterwards.
 */
using Gdk;
using Gtk;
using System;
using System.ComponentModel.Composition;
using System.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget;

namespace XRest.UI_Forms
{
	/// <summary>
	/// Undecorated 1000x625 window that stays centred; all widgets are built and shown from the
	/// constructor.
	/// </summary>
	public class FilteredCardUI : Gtk.Window
	{
		/// <summary>
		/// Card grid; its hidden Guid column travels with each row, and its Card column is read on
		/// double-click.
		/// </summary>
		private XDctrGridView _grid; 
		/// <summary>
		/// Items grid for the card in _keyId; it starts filled with the query made while _keyId is
		/// still null.
		/// </summary>
		private XDctrGridView _gridResultItems;
		/// <summary>
		/// Search parameters given by the caller; they are reused on every reload of the card grid.
		/// </summary>
		private readonly SearchCardParameters _cardDataParams;
		private XDctrButtonWT _buttonUnlock;
		private readonly SeriesDiscountProvider _seriesDiscount = new SeriesDiscountProvider();
		private readonly LockedCardsProvider _cardControl = new LockedCardsProvider();
		/// <summary>
		/// Key of the card last double-clicked; null or empty means no card is selected, and
		/// unlocking resets it to empty.
		/// </summary>
		private string _keyId;

		public FilteredCardUI(SearchCardParameters searchCardParameters) : base(string.Empty)
		{
			// Must be set before BuildUI, because building the card grid already runs the query
			// with these parameters.
			_cardDataParams = searchCardParameters;
			BuildUI();
		}

		private void LoadGridSettings()
		{
			// Grid settings
			int fontSize = ViewUtils.scale(12);
			// The rows are 1.6 times the font size, rounded up; if scale returns 12, headers are
			// 24 high and rows ceil(19.2) = 20.
			XDctrGridView.settings gridSettings = new XDctrGridView.settings
			{
				HeaderFontSize = fontSize,
				HeaderHeight = fontSize * 2,
				RowFontSize = fontSize,
				RowHeight = (int)Math.Ceiling(fontSize * 1.6),
				CanResizeColumns = true
			};

			// Each column name must match a column of the merged table from GetData, or that
			// column cannot be filled.
			var gridColumns = new System.Collections.Generic.List<XDctrGridViewColumn.Settings>
			{
				new XDctrGridViewColumn.Settings("Card")
				{
					Caption = Language.Translate(12271),
					MinWidth = 30
				},
				new XDctrGridViewColumn.Settings("SerieName")
				{
					Caption = Language.Translate(41155),
					MinWidth = 50
				},
				new XDctrGridViewColumn.Settings("LoginDate")
				{
					Caption = Language.Translate(30543),
					MinWidth = 100
				},
				new XDctrGridViewColumn.Settings("Conta")
				{
					Caption = Language.Translate(44857),
					MinWidth = 80
				},
				new XDctrGridViewColumn.Settings("UserName")
				{
					Caption = Language.Translate(4228),
					MinWidth = 80
				},
				new XDctrGridViewColumn.Settings("Consumed")
				{
					Caption = Language.Translate(10202),
					MinWidth = 80
				},
				new XDctrGridViewColumn.Settings("STATUS")
				{
					Caption = Language.Translate(14544),
					MinWidth = 80
				},
				new XDctrGridViewColumn.Settings("Client")
				{
					Caption = Language.Translate(30152),
					MinWidth = 80
				},
				new XDctrGridViewColumn.Settings("Guid")
				{
					Caption = Language.Translate(14544),
					Visible = false
				}
			};

			// The grid is created with its data already loaded, so the database is queried while
			// the window is still being built.
			_grid = new XDctrGridView((DataTable)GetData(_cardDataParams), gridSettings, gridColumns, TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard, false);
		}
		
		private void LoadGridResultSettings()
		{
			//Grid result settings
			int fontSize = ViewUtils.scale(12);
			XDctrGridView.settings gridSettings = new XDctrGridView.settings
			{
				HeaderFontSize = fontSize,
				HeaderHeight = fontSize * 2,
				RowFontSize = fontSize,
				RowHeight = (int)Math.Ceiling(fontSize * 1.6),
				CanResizeColumns = true
			};
			
			var gridResultColumns = new System.Collections.Generic.List<XDctrGridViewColumn.Settings>
			{
				new XDctrGridViewColumn.Settings("ItemDescription")
				{
					Caption = Language.Translate(14043),
					MinWidth = 120
				},
				new XDctrGridViewColumn.Settings("Quantity")
				{
					Caption = Language.Translate(10302),
					MinWidth = 80
				},
				new XDctrGridViewColumn.Settings("UserName")
				{
					Caption = Language.Translate(4228),
					MinWidth = 80
				},
				new XDctrGridViewColumn.Settings("DATETIME")
				{
					Caption = Language.Translate(10152),
					MinWidth = 80
				},
				new XDctrGridViewColumn.Settings("Bar")
				{
					Caption = Language.Translate(35100),
					MinWidth = 80
				},
				new XDctrGridViewColumn.Settings("Total")
				{
					Caption = Language.Translate(10202),
					MinWidth = 80
				}
			};

			// At this point _keyId has not been set yet, so the provider is called with a null
			// key.
			_gridResultItems = new XDctrGridView((DataTable)GetDataResultItems(),  gridSettings, gridResultColumns, TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard, false );
		}
		
		private object GetDataResultItems()
		{
			// The null-conditional passes a null item when no search parameters were given,
			// instead of throwing.
			return _seriesDiscount.SelectCardResultItems(_keyId, _cardDataParams?.Item);
		}
		
		/// <summary>
		/// Both grids must exist before this point, because the row event is hooked up and the
		/// grids are packed into the layout below.
		/// </summary>
		private void BuildUI()
		{
			LoadGridSettings();
			LoadGridResultSettings();

			// The Fixed container carries the skin background at the full window size; all other
			// widgets sit in a VBox placed on it.
			Fixed fix = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, 1000, 625);
			Add(fix);

			WindowPosition = Gtk.WindowPosition.CenterAlways;
			DefaultSize = new Size(1000, 625);
			ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
			Decorated = false;

			// Grid event handler
			_grid.RowDoubleClicked += HandleRowDoubleClick;

			XDctrButtonWT buttonClose = new XDctrButtonWT(ButtonType.LockButton);
			buttonClose.Text = Language.Translate(13022);
			buttonClose.FontSize = 10;
			buttonClose.HeightRequest = 45;
			buttonClose.WidthRequest = 150;

			// Buttons
			_buttonUnlock = new XDctrButtonWT(ButtonType.UnlockButton);
			_buttonUnlock.Text = Language.Translate(13023);
			_buttonUnlock.FontSize = 10;
			_buttonUnlock.HeightRequest = 45;
			_buttonUnlock.WidthRequest = 150;

			XDctrButtonWT buttonBack = new XDctrButtonWT(ButtonType.ReturnButton);
			buttonBack.Text = Language.Translate(30108);
			buttonBack.FontSize = 10;
			// Only the back button gets an orange label background.
			buttonBack.LabelBackground = new Gdk.Color(0xEE, 0x77, 0x14);
			buttonBack.HeightRequest = 45;
			buttonBack.WidthRequest = 150;

			// Unlock and lock are packed from the left and back from the right, so back sits at
			// the far end of the row.
			HBox buttonHBox = new HBox { Spacing = 10 };
			buttonHBox.PackStart(_buttonUnlock, false, false, 0);
			buttonHBox.PackStart(buttonClose, false, false, 0);
			buttonHBox.PackEnd(buttonBack, false, false, 0);

			// The two grids share a 940x500 area and expand equally inside it.
			HBox gridHBox = new HBox { Spacing = 5 };
			gridHBox.SetSizeRequest(940, 500);
			gridHBox.PackStart(_grid, true, true, 0);
			gridHBox.PackStart(_gridResultItems, true, true, 0);
			
			VBox vBox = new VBox { Spacing = 10 };
			vBox.PackStart(gridHBox, true, true, 15);
			vBox.PackStart(buttonHBox, true, true, 5);
			fix.Put(vBox, 30, 15);
			
			// Events
			buttonBack.ButtonClicked += OnCLickBtnCancel;
			buttonClose.Clicked += OnButtonLockClicked;
			_buttonUnlock.Clicked += OnButtonUnlockClicked;
			ShowAll();
		}
		
		/// <summary>
		/// Despite its name, this reloads the card grid rather than the items grid, so that a
		/// changed lock state shows up.
		/// </summary>
		private void SetDataGridResultItems()
		{
			_grid.SetSource((DataTable)GetData(_cardDataParams));
		}

		/// <summary>
		/// Creates or renews the lock for the selected card; nothing is saved without a selected
		/// card.
		/// </summary>
		protected void OnButtonLockClicked(XDctrButtonWT sender)
		{
			LockedCardsBE cardLoked = new LockedCardsBE();

			if (string.IsNullOrEmpty(_keyId))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13018));
				return;
			}

			// An existing lock is copied with Clone, so the changes below are made on the copy and
			// then passed to Update.
			var cardLocked = _cardControl.VerifyCardIsLocked(_keyId);
			if (cardLocked != null)
			{
				cardLoked = cardLocked.Clone();
			}

			// The operator is asked only when the card already has a real lock date; answering No
			// leaves the record unchanged.
			if (cardLocked != null && cardLoked.LockedDate > DateTime.MinValue &&
			    MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName,
				    Language.Translate(6019) + " " + Language.Translate(14417)) == MessageDG.MessageResponse.No)
			{
				return;
			}

			// A new lock and a renewed one get the same values, so renewing moves the lock date to
			// now.
			cardLoked.KeyId = _keyId;
			cardLoked.Description = "None";
			cardLoked.LockedDate = DateTime.Now;

			try
			{
				// Update when a lock already exists, Insert otherwise; a false result skips the
				// success message but still reloads the grid.
				if (cardLocked != null ? _cardControl.Update(cardLoked) : _cardControl.Insert(cardLoked))
					MessageDG.ShowSuccess(this, Language.Translate(13027), Language.Translate(14390));

				SetDataGridResultItems();
				GetData(_cardDataParams);
			}
			catch (Exception)
			{
				// Any exception from saving or reloading ends up here with a single warning, and
				// the grid may then keep its old rows.
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13019));
			}
		}

		/// <summary>
		/// Removes the lock of the selected card after confirmation; the unlock button is disabled
		/// when there is no card or no lock.
		/// </summary>
		protected void OnButtonUnlockClicked(XDctrButtonWT sender)
		{
			if (string.IsNullOrEmpty(_keyId))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13018));
				_buttonUnlock.Sensitive = false;
				return;
			}

			LockedCardsBE cardLoked;

			LockedCardsBE cardLocked = _cardControl.VerifyCardIsLocked(_keyId.ToString());
			if (cardLocked == null)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(13020));
				_buttonUnlock.Sensitive = false;
				return;
			}

			cardLoked = cardLocked;

			if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName,
				    Language.Translate(13021) + " " + cardLoked.KeyId + " ?") == MessageDG.MessageResponse.Yes)
			{
				if (_cardControl.Delete(cardLoked))
					MessageDG.ShowSuccess(this, Language.Translate(12267), Language.Translate(14390));
				// The key is cleared even if Delete returns false, so a second unlock needs a new
				// double-click.
				_keyId = string.Empty;
				
				SetDataGridResultItems();
				GetData(_cardDataParams);
			}
		}

		/// <summary>
		/// The window is destroyed first, then the search-parameter window is opened with this
		/// instance as its argument.
		/// </summary>
		protected virtual void OnCLickBtnCancel(object sender, EventArgs args)
		{
			Destroy();
			new SearchCardParamsUI(this);
		}

		/// <summary>
		/// Reads the Card column of the selected row, loads that card's items and enables the
		/// unlock button.
		/// </summary>
		private void HandleRowDoubleClick(object sender, EventArgs e)
		{
			_keyId = _grid.SelectedItem["Card"].ToString();
			
			_gridResultItems.SetSource((DataTable)GetDataResultItems());
			_buttonUnlock.Sensitive = true;
		}
		
		/// <summary>
		/// Both queries use the same parameters; the provider merges the two tables into the single
		/// source of the card grid.
		/// </summary>
		private object GetData(SearchCardParameters parameters)
		{
			var usedCards = _seriesDiscount.SelectCardAfterConsumption(parameters);
			var inUsedCards = _seriesDiscount.SelectCardInConsumption(parameters);
			return _seriesDiscount.MergeDataTables(usedCards, inUsedCards);
		}
	}
}
