/*
 * Edits discount series records in a window with a form on the left and a grid of every series on
 * the right. The shared list GlobalVars.GlobalListSeriesDiscount is the working set: the grid
 * shows it, SeriesDiscountBO checks ids against it and takes new ids from it, and it is reloaded
 * from SeriesDiscountProvider after saves, deletes, failed validation and window destruction. A
 * grid selection, a typed id or the New button puts a SeriesDiscountBE into _currentSerie. Refresh
 * copies that entity into the controls, and RefreshControlsVisibility shows only the sections its
 * series type uses. Saving runs FillCurrentSerie, then Validate, then an update or an insert,
 * chosen by whether the id is already in the shared list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	/// <summary>
	/// Form holding one series at a time in _currentSerie. Controls are written from it by Refresh
	/// and read back into it by FillCurrentSerie.
	/// </summary>
	public class SeriesDiscountUI : CommonFormUI
	{
		private XRest.EntryXD entryId;
		private XRest.EntryXD entryDescription;
		private Gtk.CheckButton checkConfigIsActive;
		private XRest.ComboBoxXD comboSerieType;
		private XRest.EntryXD entryStartSerie;
		private XRest.EntryXD entryEndSerie;

		/// <summary>
		/// Each optional setting sits in its own VBox so that RefreshControlsVisibility can hide
		/// the whole row for series types that do not use it.
		/// </summary>
		private Gtk.VBox vboxPriceLine;
		private XRest.ComboBoxXD comboPriceLine;

		private Gtk.VBox vboxOpenTablesOnce;
		private Gtk.CheckButton checkOpenTablesOnce;

		private Gtk.VBox vboxInitializedCards;
		private Gtk.CheckButton checkInitializedCards;

		private Gtk.VBox vboxCloseOnDayClose;
		private Gtk.CheckButton checkCloseOnDayClose;

		private Gtk.VBox vboxMinimumConsumption;
		private Gtk.CheckButton checkMinimumConsumption;
		private XRest.EntryXD entryMinimumConsumption;

		private Gtk.VBox vboxLimitConsumption;
		private Gtk.CheckButton checkLimitConsumption;
		private XRest.EntryXD entryLimitConsumption;

		private Gtk.VBox vboxEntryPrice;
		/// <summary>
		/// The two HBoxes hold the entry price amount and its "as consumption" option. Both are
		/// shown or hidden together with checkEntryPrice.
		/// </summary>
		private Gtk.HBox hboxPriceForConsumption;
		private Gtk.HBox hboxPriceForConsumption2;
		private Gtk.CheckButton checkEntryPrice;
		private XRest.EntryXD entryEntryPrice;
		private Gtk.CheckButton checkEntryPriceForConsumption;

		private Gtk.VBox vboxObservations;
		private Gtk.TextView entryObservations;

		/// <summary>
		/// Grid bound to GlobalVars.GlobalListSeriesDiscount. RefreshGrid hands it the reloaded
		/// list.
		/// </summary>
		private DataGridList<SeriesDiscountBE> grid;

		/// <summary>
		/// Series being edited. NewSerie, the id entry handler and the grid selection handler
		/// replace it, and Refresh rebuilds it with NewSerie if it is null.
		/// </summary>
		private SeriesDiscountBE _currentSerie;
		private SeriesDiscountBO _sdControl;
		private SeriesDiscountProvider _sdProvider;

		/// <summary>
		/// Sentinel for "no consumption limit". FillCurrentSerie stores it when the limit box is
		/// unchecked, and Refresh treats any MaxConsumption below it as an active limit. For
		/// example, 500 turns the limit check on, while 9999999 leaves it off.
		/// </summary>
		private static readonly decimal MAX_VALUE_LIMIT = (decimal) 9999999;

		private Gtk.VBox vboxAllowCardReactivationOnDiscoP;
		private Gtk.CheckButton checkAllowCardReactivationOnDiscoP;

		/// <summary>
		/// True when the provider reports the current series as in use. RefreshControlsVisibility
		/// then locks its type, active flag and range, and the recalc button does nothing.
		/// </summary>
		private bool _serieIsInUse;

		private PriceTableManager _priceTableManager;
		/// <summary>
		/// Price tables loaded once in the constructor. The price line combo lists them one
		/// position after a leading entry, so combo index i+1 matches list index i.
		/// </summary>
		List<PriceTable> _priceTableList;

		/// <summary>
		/// Order matters here: _priceTableList must exist before MyBuild fills the price combo.
		/// _sdControl must exist before NewSerie, which asks it for a new id.
		/// </summary>
		public SeriesDiscountUI(Gtk.Window parent) : 
			base(parent, 800, 750, "XRest.SeriesDiscountUI", Language.Translate(38877).ToString())
		{
			Initialize(FormType.DbObjectForm, true);

			// On destruction the shared list is reloaded from the database, so other code sees the
			// stored series rather than any unsaved edits.
			Destroyed += delegate
			{
				GlobalVars.GlobalListSeriesDiscount = new SeriesDiscountProvider().GetAll();
				Destroy();
			};

			_priceTableManager = new PriceTableManager();
			_priceTableList = _priceTableManager.GetAllPriceTableHeadersList(false);

			MyBuild();
			_sdControl = new SeriesDiscountBO();
			_sdProvider = new SeriesDiscountProvider();

			// NewSerie already ends with Refresh, so the second Refresh here redraws the same
			// blank series.
			NewSerie();
			Refresh();
		}

		/// <summary>
		/// Builds every control and wires its handlers. Nothing is loaded into the controls here;
		/// Refresh does that after the constructor creates the controller and provider.
		/// </summary>
		public void MyBuild()
		{
			// A local provider, captured by the id and grid handlers below. They therefore do not
			// depend on _sdProvider, which is only assigned after MyBuild returns.
			var sdProvider = new SeriesDiscountProvider();

			Gtk.HBox hboxContent = new Gtk.HBox();

			Gtk.VBox vboxGeneral = new Gtk.VBox();
			Gtk.VBox vboxList = new Gtk.VBox();
			hboxContent.PackStart(vboxGeneral, true, true, 6);
			hboxContent.PackStart(vboxList, true, true, 6);
      

			#region Vbox Geral

			Gtk.HBox hboxIdSerie = new Gtk.HBox();
			Gtk.Label labelId = GetNewLabel(Language.Translate(4251) + ":");
			entryId = GetNewEntryInt(0, false);

			// Typing an id loads that series if the shared list has it; otherwise it starts a
			// fresh series under that id with the same defaults NewSerie uses, except Active,
			// which is not set here. Ids of zero or less are ignored.
			entryId.KeyReleaseEvent += delegate
			{
				if (entryId.GetInteger() > 0)
				{
					if (_sdControl.SerieExistsInGlobalList(entryId.GetInteger()))
					{
						_currentSerie =
							GlobalVars.GlobalListSeriesDiscount.FirstOrDefault(o => o.Id == entryId.GetInteger());
						if (_currentSerie != null)
						{
							_serieIsInUse = sdProvider.VerifySerieIsInUse(_currentSerie.Id);
						}
						Refresh();
					}
					else
					{
						_serieIsInUse = false;
						_currentSerie = new SeriesDiscountBE();
						_currentSerie.Id = entryId.GetInteger();
						_currentSerie.Name = string.Empty;
						_currentSerie.MaxConsumption = MAX_VALUE_LIMIT;
						_currentSerie.SerieType = SeriesDiscountType.OfficialAndManual;
						_currentSerie.InitializedCardsOnly = true;
						_currentSerie.OpenTablesOnce = true;

						Refresh();
					}
				}
			};

			hboxIdSerie.PackStart(labelId, false, false, 6);
			hboxIdSerie.PackStart(entryId, false, false, 6);
			vboxGeneral.PackStart(hboxIdSerie, false, false, 6);

			Gtk.HBox hboxDescription = new Gtk.HBox();
			Gtk.Label labelDescription = GetNewLabel(Language.Translate(4252) + ":");
			entryDescription = GetNewEntryText("", 200, 50, false);

			hboxDescription.PackStart(labelDescription, false, false, 6);
			hboxDescription.PackStart(entryDescription, false, false, 6);
			vboxGeneral.PackStart(hboxDescription, false, false, 6);

			Gtk.HBox hboxIsActive = new Gtk.HBox();
			checkConfigIsActive = GetNewCheckBox(Language.Translate(20259), 300);
			hboxIsActive.PackStart(checkConfigIsActive, false, false, 6);
			vboxGeneral.PackStart(hboxIsActive, false, false, 6);

			Gtk.HBox hboxSerieType = new Gtk.HBox();
			Gtk.Label labelSerieType = GetNewLabel(Language.Translate(30545) + ":");
			// The combo index is cast straight to SeriesDiscountType in ComboSerieType_Changed and
			// FillCurrentSerie, so the order of these six entries must match the enum's numeric
			// values.
			string[] seriesTypes =
			{
				Language.Translate(38879) , Language.Translate(38880),
				Language.Translate(38881), Language.Translate(38882),
				Language.Translate(4073), Language.Translate(40746)
			};
			comboSerieType = GetNewComboXD(200, seriesTypes);
			comboSerieType.Changed += ComboSerieType_Changed;
			hboxSerieType.PackStart(labelSerieType, false, false, 6);
			hboxSerieType.PackStart(comboSerieType, false, false, 6);
			vboxGeneral.PackStart(hboxSerieType, false, false, 6);

			Gtk.HBox hboxSeries = new Gtk.HBox();
			Gtk.Label labelSeries = GetNewLabel(Language.Translate(38883) + ": ");
			entryStartSerie = GetNewEntryInt(0, false, 70);
			Gtk.Label labelSeriesToTo = GetNewLabel(Language.Translate(10389), 35, 0.5f);
			entryEndSerie = GetNewEntryInt(0, false, 70);
			hboxSeries.PackStart(labelSeries, false, false, 6);
			hboxSeries.PackStart(entryStartSerie, false, false, 6);
			hboxSeries.PackStart(labelSeriesToTo, false, false, 6);
			hboxSeries.PackStart(entryEndSerie, false, false, 6);
			vboxGeneral.PackStart(hboxSeries, false, false, 6);


			vboxPriceLine = new Gtk.VBox();
			Gtk.HBox hboxPriceLine = new Gtk.HBox();
			Gtk.Label labelPriceLine = GetNewLabel(Language.Translate(61) + " :");

			// Index 0 is a fixed leading entry that maps to price table id 0 in
			// GetPriceTableIdFromComboBox. Each price table follows it in list order, which gives
			// Count + 1 entries.
			string[] priceLinesNames = new string[_priceTableList.Count + 1];
			priceLinesNames[0] = Language.Translate(12333);
			for (int i = 0; i < _priceTableList.Count; i++)
			{
				priceLinesNames[i + 1] = _priceTableList[i].Description;
			}

			comboPriceLine = GetNewComboXD(120, priceLinesNames);
			hboxPriceLine.PackStart(labelPriceLine, false, false, 6);
			hboxPriceLine.PackStart(comboPriceLine, false, false, 6);
			vboxPriceLine.PackStart(hboxPriceLine, false, false, 6);
			vboxGeneral.PackStart(vboxPriceLine, false, false, 6);

			vboxOpenTablesOnce = new Gtk.VBox();
			Gtk.HBox hboxOpenTablesOnce = new Gtk.HBox();
			checkOpenTablesOnce = GetNewCheckBox(Language.Translate(12307, ""), 300);
			hboxOpenTablesOnce.PackStart(checkOpenTablesOnce, false, false, 6);
			vboxOpenTablesOnce.PackStart(hboxOpenTablesOnce, false, false, 6);
			vboxGeneral.PackStart(vboxOpenTablesOnce, false, false, 0);

			vboxInitializedCards = new Gtk.VBox();
			Gtk.HBox hboxInitializedCards = new Gtk.HBox();
			checkInitializedCards = GetNewCheckBox(Language.Translate(38884), 300);
			hboxInitializedCards.PackStart(checkInitializedCards, false, false, 6);
			vboxInitializedCards.PackStart(hboxInitializedCards, false, false, 6);
			vboxGeneral.PackStart(vboxInitializedCards, false, false, 0);

			
			vboxAllowCardReactivationOnDiscoP = new Gtk.VBox();
			Gtk.HBox hboxAllowCardReactivationOnDiscoP = new Gtk.HBox();
			checkAllowCardReactivationOnDiscoP = GetNewCheckBox(Language.Translate(47213), 410);
			hboxAllowCardReactivationOnDiscoP.PackStart(checkAllowCardReactivationOnDiscoP, false, false, 6);
			vboxAllowCardReactivationOnDiscoP.PackStart(hboxAllowCardReactivationOnDiscoP, false, false, 6);
			vboxGeneral.PackStart(vboxAllowCardReactivationOnDiscoP, false, false, 0);

			vboxCloseOnDayClose = new Gtk.VBox();
			Gtk.HBox hboxCloseOnDayClose = new Gtk.HBox();
			checkCloseOnDayClose = GetNewCheckBox(Language.Translate(38885), 300);
			hboxCloseOnDayClose.PackStart(checkCloseOnDayClose, false, false, 6);
			vboxCloseOnDayClose.PackStart(hboxCloseOnDayClose, false, false, 6);
			vboxGeneral.PackStart(vboxCloseOnDayClose, false, false, 0);


			vboxMinimumConsumption = new Gtk.VBox();
			Gtk.HBox hboxMinimumConsumption = new Gtk.HBox();
			// The amount entries start hidden, and each Toggled handler shows its entry only while
			// its checkbox is ticked. RefreshControlsVisibility reapplies the same rule.
			entryMinimumConsumption = GetNewEntryDecimal(0, false, 120);
			entryMinimumConsumption.Visible = false;
			checkMinimumConsumption = GetNewCheckBox(Language.Translate(10377));
			checkMinimumConsumption.Active = false;
			checkMinimumConsumption.Toggled += delegate
			{
				entryMinimumConsumption.Visible = checkMinimumConsumption.Active;
			};
			hboxMinimumConsumption.PackStart(checkMinimumConsumption, false, false, 6);
			hboxMinimumConsumption.PackStart(entryMinimumConsumption, false, false, 6);
			vboxMinimumConsumption.PackStart(hboxMinimumConsumption, false, false, 6);
			vboxGeneral.PackStart(vboxMinimumConsumption, false, false, 0);


			vboxLimitConsumption = new Gtk.VBox();
			Gtk.HBox hboxLimitConsumption = new Gtk.HBox();
			entryLimitConsumption = GetNewEntryDecimal(0, false, 120);
			entryLimitConsumption.Visible = false;
			checkLimitConsumption = GetNewCheckBox(Language.Translate(38886));
			checkLimitConsumption.Active = false;
			checkLimitConsumption.Toggled += delegate
			{
				entryLimitConsumption.Visible = checkLimitConsumption.Active;
			};
			hboxLimitConsumption.PackStart(checkLimitConsumption, false, false, 6);
			hboxLimitConsumption.PackStart(entryLimitConsumption, false, false, 6);
			vboxLimitConsumption.PackStart(hboxLimitConsumption, false, false, 6);
			vboxGeneral.PackStart(vboxLimitConsumption, false, false, 0);


			vboxEntryPrice = new Gtk.VBox();
			Gtk.HBox hboxEntryPrice = new Gtk.HBox();
			hboxPriceForConsumption = new Gtk.HBox();
			hboxPriceForConsumption2 = new Gtk.HBox();
			entryEntryPrice = GetNewEntryDecimal(0, false, 120);
			checkEntryPriceForConsumption = GetNewCheckBox(Language.Translate(38887), 160);
			checkEntryPrice = GetNewCheckBox(Language.Translate(14422), 160);
			checkEntryPrice.Active = false;
			// One toggle drives both rows, the amount and the "entry price as consumption" option,
			// so they always appear together.
			checkEntryPrice.Toggled += delegate
			{
				hboxPriceForConsumption.Visible = checkEntryPrice.Active;
				hboxPriceForConsumption2.Visible = checkEntryPrice.Active;
			};


			Gtk.Label labelCurrencySum = GetNewLabel(Language.Translate(20055) + ":", -1, 0, true);

			labelCurrencySum.Xalign = 1;
			Gtk.Label labelPriceForConsumption = GetNewLabel("", -1, 0, true);
			hboxEntryPrice.PackStart(checkEntryPrice, false, false, 6);

			hboxPriceForConsumption.PackStart(labelCurrencySum, false, false, 6);
			hboxPriceForConsumption.PackStart(entryEntryPrice, false, false, 6);

			hboxPriceForConsumption2.PackStart(labelPriceForConsumption, false, false, 6);
			hboxPriceForConsumption2.PackStart(checkEntryPriceForConsumption, false, false, 6);
			hboxPriceForConsumption.Visible = false;
			hboxPriceForConsumption2.Visible = false;

			vboxEntryPrice.PackStart(hboxEntryPrice, false, false, 6);
			vboxEntryPrice.PackStart(hboxPriceForConsumption);
			vboxEntryPrice.PackStart(hboxPriceForConsumption2);
			vboxGeneral.PackStart(vboxEntryPrice, false, false, 0);

			vboxObservations = new Gtk.VBox();
			var hboxObservations = new Gtk.HBox();
			var hbox = new Gtk.HBox();


			Label labelObservations = GetNewLabel(Language.Translate(30696) + ":", 90, 0, true);
			hboxObservations.PackStart(labelObservations, false, false, 6);
			entryObservations = GetNewEntryTextMultiLine(string.Empty, -1, 200, 500);
			hbox.PackStart(entryObservations, true, true, 6);

			vboxObservations.PackStart(hboxObservations, false, false, 6);
			vboxObservations.PackStart(hbox, true, true, 6);
			vboxGeneral.PackStart(vboxObservations, true, true, 0);

			#endregion


			#region Vbox Grid

			// Each column string is comma separated: a translated header, the SeriesDiscountBE
			// property to show, an alignment, and for Name a fourth value.
			string[] columns = new string[]
			{
				Language.Translate(14404) + ",Id,right",
				Language.Translate(38883) + ",IntervalHolder,left",
				Language.Translate(70) + ",Name,left,120",
				Language.Translate(14544) + ",ActiveHolder,left",
				Language.Translate(20028) + ",SerieTypeHolder,left"
			};

			grid = new DataGridList<SeriesDiscountBE>(GlobalVars.GlobalListSeriesDiscount, columns);
			grid.WidthRequest = 300;
			// Selecting a row makes that entity the current series. It is checked against the
			// database for use before the controls are redrawn, so the lock state matches the row.
			grid.TreeView.CursorChanged += (sender, e) => {
				_currentSerie = grid.GetSelectedDocument();
				if (_currentSerie != null)
				{
					_serieIsInUse = sdProvider.VerifySerieIsInUse(_currentSerie.Id);
				}
				Refresh();
			};

			vboxList.PackStart(grid, true, true, 6);

			#endregion

			Content.PackStart(hboxContent, true, true, 6);

			var buttonPrint = GetNewButton(Language.Translate(36),-1,ButtonType.Print);
			// Prints the shared list as it is in memory, converted to a DataTable, for the
			// configured terminal. Any failure is logged and reported with a generic message
			// instead of propagating.
			buttonPrint.Clicked += (a) =>
			{
				try
				{
					var dt =
						GlobalVars.GlobalListSeriesDiscount.ToDataTable();

					XCPrintSystem.PrintFunctionSERIESDISCOUNT(IniFile.Terminal, dt);
				}
				catch (Exception e)
				{
					Log.Write(e);
					MessageDG.ShowExclamation(ParentForm, Constant.ApplicationName, Language.Translate(30393));
				}
			};
			ContentButtons.PackStart(buttonPrint,false,false,6);

			var buttonCalcSerieFromGlobalList = GetNewButton(Language.Translate(10331), -1, ButtonType.Recalc);
			// Proposes a range that starts right after the highest EndSerie of any active series.
			// Example: if the active maximum is 200 and the keypad returns 50, the range becomes
			// 201 to 251. With no active series it starts at 1. Nothing happens if the series is
			// in use or the keypad result is not positive.
			buttonCalcSerieFromGlobalList.Clicked += (a) =>
			{
				if (!_serieIsInUse)
				{
					int maxSerie = 0;
					if (GlobalVars.GlobalListSeriesDiscount != null && GlobalVars.GlobalListSeriesDiscount.Count > 0)
					{
						if (GlobalVars.GlobalListSeriesDiscount.Count(o => o.Active) > 0)
						{
							maxSerie = GlobalVars.GlobalListSeriesDiscount.Where(o => o.Active)
								.Max(o => o.EndSerie);
						}
					}

					XDctrNumericKeyboardWT teclado = new XDctrNumericKeyboardWT(this,
						Language.Translate(38888), false,
						"");
					var res = teclado.Run();
					// Only the text of the range entries changes here. The entity is not touched
					// until FillCurrentSerie reads the entries on save.
					if ((int) res > 0)
					{
						entryStartSerie.Text = (maxSerie + 1).ToString();
						entryEndSerie.Text = (maxSerie + 1 + (int) res).ToString();
					}
				}
			};
			ContentButtons.PackStart(buttonCalcSerieFromGlobalList, false, false, 6);
		}


		/// <summary>
		/// Resets the form to a blank series. Its id is the next one SeriesDiscountBO derives from
		/// the shared list, limit consumption is set to the no-limit sentinel, the type defaults to
		/// OfficialAndManual and the in-use flag is cleared.
		/// </summary>
		public void NewSerie()
		{
			_currentSerie = new SeriesDiscountBE();
			_currentSerie.Id = _sdControl.GetNewIdFromGlobalList();
			_currentSerie.Name = string.Empty;
			_currentSerie.Active = true;
			_currentSerie.MaxConsumption = MAX_VALUE_LIMIT;
			_currentSerie.SerieType = SeriesDiscountType.OfficialAndManual;
			_currentSerie.InitializedCardsOnly = true;
			_currentSerie.OpenTablesOnce = true;
			_currentSerie.AllowCardReactivationOnDiscoP = false;
			_serieIsInUse = false;
			Refresh();
		}

		/// <summary>
		/// Copies _currentSerie into every control, then recomputes visibility and locking. Setting
		/// comboSerieType.Active can raise Changed, which writes the type back to the same entity,
		/// so the entity must be assigned before this runs.
		/// </summary>
		public void Refresh()
		{
			if (_currentSerie == null)
			{
				// NewSerie calls Refresh itself. That inner call finds a non-null series and
				// finishes, and then this call continues with the same series.
				NewSerie();
			}
			
			entryId.Text = _currentSerie.Id.ToString();
			entryDescription.Text = (_currentSerie.Name == null ? string.Empty : _currentSerie.Name);

			checkConfigIsActive.Active = _currentSerie.Active;
			comboSerieType.Active = (int) _currentSerie.SerieType;

			entryStartSerie.Text = _currentSerie.StartSerie.ToString();
			entryEndSerie.Text = _currentSerie.EndSerie.ToString();
			checkCloseOnDayClose.Active = _currentSerie.CloseOnDayClose;

			// A Price that matches no loaded table maps to index 0, the leading entry, so saving
			// without touching the combo stores price table id 0.
			comboPriceLine.Active = GetListIndexByPriceTableId(_currentSerie.Price);
			if (comboPriceLine.Active < 0)
			{
				comboPriceLine.Active = 0;
			}

			checkOpenTablesOnce.Active = _currentSerie.OpenTablesOnce;
			checkInitializedCards.Active = _currentSerie.InitializedCardsOnly;
			checkAllowCardReactivationOnDiscoP.Active = _currentSerie.AllowCardReactivationOnDiscoP;

			// A zero minimum leaves the box unchecked and keeps whatever text the entry already
			// had. That text is ignored on save because FillCurrentSerie only reads the entry
			// while the box is ticked.
			if (_currentSerie.MinConsumption > 0)
			{
				checkMinimumConsumption.Active = true;
				entryMinimumConsumption.Text = _currentSerie.MinConsumption.ToString("0.00");
			}
			else
			{
				checkMinimumConsumption.Active = false;
			}

			if (_currentSerie.MaxConsumption < MAX_VALUE_LIMIT)
			{
				checkLimitConsumption.Active = true;
				entryLimitConsumption.Text = _currentSerie.MaxConsumption.ToString("0.00");
			}
			else
			{
				checkLimitConsumption.Active = false;
			}

			// The "as consumption" checkbox is only loaded when there is an entry price. Otherwise
			// it keeps its previous state, which FillCurrentSerie discards by storing false.
			if (_currentSerie.EntryPrice > 0)
			{
				checkEntryPrice.Active = true;
				entryEntryPrice.Text = _currentSerie.EntryPrice.ToString("0.00");
				checkEntryPriceForConsumption.Active = _currentSerie.EntryPriceAsConsumption;
			}
			else
			{
				checkEntryPrice.Active = false;
			}

			entryObservations.Buffer.Text = (_currentSerie.Observation == null
				? string.Empty
				: _currentSerie.Observation);

			RefreshControlsVisibility();
		}

		/// <summary>
		/// Reloads the shared list from the database and rebinds the grid to it. Unsaved edits in
		/// _currentSerie are not affected.
		/// </summary>
		public void RefreshGrid()
		{
			GlobalVars.GlobalListSeriesDiscount = new SeriesDiscountProvider().GetAll();
			grid.ModifyList(GlobalVars.GlobalListSeriesDiscount);
		}

		/// <summary>
		/// Writes the new type into the entity at once so that RefreshControlsVisibility can switch
		/// sections before any save.
		/// </summary>
		private void ComboSerieType_Changed(object sender, EventArgs e)
		{
			if (_currentSerie == null)
			{
				return;
			}

			//Selected_Idx is the same bd value, it is cast
			_currentSerie.SerieType = (SeriesDiscountType) comboSerieType.Active;
			// When ClientCountryCode is 351, CardPrepayment is refused. The type is reset to
			// OfficialAndManual, and the combo goes back to index 0, which raises Changed again
			// with that index.
			if (_currentSerie.SerieType == SeriesDiscountType.CardPrepayment && SolroMex.ClientCountryCode == 351)
			{
				_currentSerie.SerieType = SeriesDiscountType.OfficialAndManual;
				MessageDG.ShowExclamation(this, Constant.ApplicationName,
					"Esta funcionalidade não está disponível no sistema fiscal do seu País.");
				comboSerieType.Active = 0;
			}

			RefreshControlsVisibility();
		}

		/// <summary>
		/// Shows the sections the current series type uses and hides the rest. A hidden section's
		/// value is not read from the control: FillCurrentSerie stores a fixed value for it
		/// instead.
		/// </summary>
		public void RefreshControlsVisibility()
		{
			if (_currentSerie == null)
			{
				return;
			}
			// The amount rows follow their checkboxes first. The switch then decides whether each
			// whole section is visible at all.
			entryMinimumConsumption.Visible = checkMinimumConsumption.Active;
			entryLimitConsumption.Visible = checkLimitConsumption.Active;
			hboxPriceForConsumption.Visible = checkEntryPrice.Active;
			hboxPriceForConsumption2.Visible = checkEntryPrice.Active;

			switch (_currentSerie.SerieType)
			{
				case SeriesDiscountType.OfficialAndManual:
					vboxPriceLine.Visible = true;
					vboxOpenTablesOnce.Visible = true;
					vboxInitializedCards.Visible = true;
					vboxMinimumConsumption.Visible = true;
					vboxLimitConsumption.Visible = true;
					vboxEntryPrice.Visible = true;
					checkEntryPriceForConsumption.Visible = true;
					vboxCloseOnDayClose.Visible = false;
					vboxAllowCardReactivationOnDiscoP.Visible = true;
					break;
				// checkEntryPriceForConsumption is left as it was because the whole entry price
				// section is hidden for this type.
				case SeriesDiscountType.Manual:
					vboxPriceLine.Visible = true;
					vboxOpenTablesOnce.Visible = true;
					vboxInitializedCards.Visible = true;
					vboxMinimumConsumption.Visible = false;
					vboxLimitConsumption.Visible = true;
					vboxEntryPrice.Visible = false;
					vboxCloseOnDayClose.Visible = false;
					vboxAllowCardReactivationOnDiscoP.Visible = true;
					break;
				case SeriesDiscountType.Official:
					vboxPriceLine.Visible = true;
					vboxOpenTablesOnce.Visible = false;
					vboxInitializedCards.Visible = true;
					vboxMinimumConsumption.Visible = true;
					vboxLimitConsumption.Visible = false;
					vboxEntryPrice.Visible = true;
					checkEntryPriceForConsumption.Visible = false;
					vboxCloseOnDayClose.Visible = false;
					vboxAllowCardReactivationOnDiscoP.Visible = true;
					break;
				case SeriesDiscountType.OfficialPrepayment:
					vboxPriceLine.Visible = true;
					vboxOpenTablesOnce.Visible = true;
					vboxInitializedCards.Visible = true;
					vboxMinimumConsumption.Visible = true;
					vboxLimitConsumption.Visible = false;
					vboxEntryPrice.Visible = true;
					checkEntryPriceForConsumption.Visible = false;
					vboxCloseOnDayClose.Visible = true;
					vboxAllowCardReactivationOnDiscoP.Visible = true;
					break;
				case SeriesDiscountType.Promotion:
					vboxPriceLine.Visible = true;
					vboxOpenTablesOnce.Visible = false;
					vboxInitializedCards.Visible = false;
					vboxMinimumConsumption.Visible = true;
					vboxLimitConsumption.Visible = true;
					vboxEntryPrice.Visible = true;
					checkEntryPriceForConsumption.Visible = true;
					vboxCloseOnDayClose.Visible = false;
					vboxAllowCardReactivationOnDiscoP.Visible = false;
					break;
				case SeriesDiscountType.CardPrepayment:
					vboxPriceLine.Visible = true;
					vboxOpenTablesOnce.Visible = true;
					vboxInitializedCards.Visible = true;
					vboxMinimumConsumption.Visible = true;
					vboxLimitConsumption.Visible = false;
					vboxEntryPrice.Visible = true;
					checkEntryPriceForConsumption.Visible = false;
					vboxCloseOnDayClose.Visible = true;
					vboxAllowCardReactivationOnDiscoP.Visible = true;
					break;
			}

			// A series that is in use keeps its type, active flag and number range locked, while
			// its other settings stay editable.
			comboSerieType.Sensitive = !_serieIsInUse;
			checkConfigIsActive.Sensitive = !_serieIsInUse;
			entryStartSerie.Sensitive = !_serieIsInUse;
			entryEndSerie.Sensitive = !_serieIsInUse;
		}

		/// <summary>
		/// Reads the controls back into _currentSerie. Fields common to every type are copied
		/// first, and then the branch for the chosen type fills the rest. Controls a type hides are
		/// ignored and replaced with fixed values: zero, false or the no-limit sentinel. The type
		/// also decides ReservedToTables, PrepaidCards and InternalConsumption.
		/// </summary>
		public void FillCurrentSerie()
		{
			if (_currentSerie == null)
			{
				_currentSerie = new SeriesDiscountBE();
			}
			

			// Campos Gerais
			_currentSerie.Id = entryId.GetInteger();
			// Ids of zero or less, such as an empty or cleared entry, are replaced with the next
			// id from the shared list.
			if (_currentSerie.Id <= 0)
			{
				_currentSerie.Id = _sdControl.GetNewIdFromGlobalList();
			}
			_currentSerie.Name = entryDescription.Text;
			if (string.IsNullOrEmpty(_currentSerie.Name))
			{
				// An empty description becomes a translated prefix followed by the id, for example
				// "<prefix> 12".
				_currentSerie.Name = Language.Translate(10449) + " " + _currentSerie.Id;
			}
			_currentSerie.Active = checkConfigIsActive.Active;
			_currentSerie.SerieType = (SeriesDiscountType) comboSerieType.Active;
			_currentSerie.StartSerie = entryStartSerie.GetInteger();
			_currentSerie.EndSerie = entryEndSerie.GetInteger();

			_currentSerie.AllowCardReactivationOnDiscoP = checkAllowCardReactivationOnDiscoP.Active;

			if (_currentSerie.SerieType == SeriesDiscountType.OfficialAndManual)
			{
				// GetPriceTableIdFromComboBox maps combo index to table id. Index 0 gives 0, and
				// index 3 gives _priceTableList[2].Id.
				_currentSerie.Price = GetPriceTableIdFromComboBox(comboPriceLine);
				_currentSerie.OpenTablesOnce = checkOpenTablesOnce.Active;
				_currentSerie.InitializedCardsOnly = checkInitializedCards.Active;
				_currentSerie.CloseOnDayClose = false;

				if (checkMinimumConsumption.Active)
				{
					_currentSerie.MinConsumption = entryMinimumConsumption.GetDecimal();
				}
				else
				{
					_currentSerie.MinConsumption = 0;
				}

				if (checkLimitConsumption.Active)
				{
					_currentSerie.MaxConsumption = entryLimitConsumption.GetDecimal();
				}
				else
				{
					_currentSerie.MaxConsumption = MAX_VALUE_LIMIT;
				}

				if (checkEntryPrice.Active)
				{
					_currentSerie.EntryPrice = entryEntryPrice.GetDecimal();
					_currentSerie.EntryPriceAsConsumption = checkEntryPriceForConsumption.Active;
				}
				else
				{
					_currentSerie.EntryPrice = 0;
					_currentSerie.EntryPriceAsConsumption = false;
				}

				_currentSerie.ReservedToTables = false;
				_currentSerie.PrepaidCards = false;
				_currentSerie.InternalConsumption = false;
			}

			if (_currentSerie.SerieType == SeriesDiscountType.Manual)
			{
				//EMPLOYEE
				_currentSerie.Price = GlobalVars.GlobalXConfigBE.ICPriceLine;
				_currentSerie.OpenTablesOnce = checkOpenTablesOnce.Active;
				_currentSerie.InitializedCardsOnly = checkInitializedCards.Active;
				_currentSerie.CloseOnDayClose = false;

				_currentSerie.MinConsumption = decimal.Zero;

				if (checkLimitConsumption.Active)
				{
					_currentSerie.MaxConsumption = entryLimitConsumption.GetDecimal();
				}
				else
				{
					_currentSerie.MaxConsumption = MAX_VALUE_LIMIT;
				}

				_currentSerie.EntryPrice = 0;
				_currentSerie.EntryPriceAsConsumption = false;

				_currentSerie.ReservedToTables = false;
				_currentSerie.PrepaidCards = false;
				_currentSerie.InternalConsumption = true;
			}

			// Official, OfficialPrepayment and CardPrepayment set PrepaidCards, which
			// FormButtonSave_Clicked checks when it decides whether to show its extra message.
			if (_currentSerie.SerieType == SeriesDiscountType.Official)
			{
				_currentSerie.Price = GetPriceTableIdFromComboBox(comboPriceLine);
				// OpenTablesOnce is forced off because its row is hidden for this type.
				_currentSerie.OpenTablesOnce = false;
				_currentSerie.InitializedCardsOnly = checkInitializedCards.Active;
				_currentSerie.CloseOnDayClose = false;

				if (checkMinimumConsumption.Active)
				{
					_currentSerie.MinConsumption = entryMinimumConsumption.GetDecimal();
				}
				else
				{
					_currentSerie.MinConsumption = 0;
				}

				_currentSerie.MaxConsumption = MAX_VALUE_LIMIT;

				if (checkEntryPrice.Active)
				{
					_currentSerie.EntryPrice = entryEntryPrice.GetDecimal();
					_currentSerie.EntryPriceAsConsumption = false;
				}
				else
				{
					_currentSerie.EntryPrice = 0;
					_currentSerie.EntryPriceAsConsumption = false;
				}

				_currentSerie.ReservedToTables = false;
				_currentSerie.PrepaidCards = true;
				_currentSerie.InternalConsumption = false;
			}

			if (_currentSerie.SerieType == SeriesDiscountType.OfficialPrepayment)
			{
				_currentSerie.Price = GetPriceTableIdFromComboBox(comboPriceLine);
				_currentSerie.OpenTablesOnce = checkOpenTablesOnce.Active;
				_currentSerie.InitializedCardsOnly = checkInitializedCards.Active;
				// Only this type and CardPrepayment show the close-on-day-close row, so only they
				// read it. Every other type stores false.
				_currentSerie.CloseOnDayClose = checkCloseOnDayClose.Active;

				if (checkMinimumConsumption.Active)
				{
					_currentSerie.MinConsumption = entryMinimumConsumption.GetDecimal();
				}
				else
				{
					_currentSerie.MinConsumption = 0;
				}

				_currentSerie.MaxConsumption = MAX_VALUE_LIMIT;

				if (checkEntryPrice.Active)
				{
					_currentSerie.EntryPrice = entryEntryPrice.GetDecimal();
					_currentSerie.EntryPriceAsConsumption = false;
				}
				else
				{
					_currentSerie.EntryPrice = 0;
					_currentSerie.EntryPriceAsConsumption = false;
				}

				_currentSerie.ReservedToTables = false;
				_currentSerie.PrepaidCards = true;
				_currentSerie.InternalConsumption = false;
			}

			// Promotion is the only type that sets ReservedToTables, and it clears both
			// card-related flags whatever the hidden checkboxes show.
			if (_currentSerie.SerieType == SeriesDiscountType.Promotion)
			{
				_currentSerie.Price = GetPriceTableIdFromComboBox(comboPriceLine);
				_currentSerie.OpenTablesOnce = false;
				_currentSerie.InitializedCardsOnly = false;
				_currentSerie.CloseOnDayClose = false;

				if (checkMinimumConsumption.Active)
				{
					_currentSerie.MinConsumption = entryMinimumConsumption.GetDecimal();
				}
				else
				{
					_currentSerie.MinConsumption = 0;
				}

				if (checkLimitConsumption.Active)
				{
					_currentSerie.MaxConsumption = entryLimitConsumption.GetDecimal();
				}
				else
				{
					_currentSerie.MaxConsumption = MAX_VALUE_LIMIT;
				}

				if (checkEntryPrice.Active)
				{
					_currentSerie.EntryPrice = entryEntryPrice.GetDecimal();
					_currentSerie.EntryPriceAsConsumption = checkEntryPriceForConsumption.Active;
				}
				else
				{
					_currentSerie.EntryPrice = 0;
					_currentSerie.EntryPriceAsConsumption = false;
				}

				_currentSerie.ReservedToTables = true;
				_currentSerie.PrepaidCards = false;
				_currentSerie.InternalConsumption = false;
			}

			if (_currentSerie.SerieType == SeriesDiscountType.CardPrepayment)
			{
				_currentSerie.Price = GetPriceTableIdFromComboBox(comboPriceLine);
				_currentSerie.OpenTablesOnce = checkOpenTablesOnce.Active;
				_currentSerie.InitializedCardsOnly = checkInitializedCards.Active;
				_currentSerie.CloseOnDayClose = checkCloseOnDayClose.Active;

				if (checkMinimumConsumption.Active)
				{
					_currentSerie.MinConsumption = entryMinimumConsumption.GetDecimal();
				}
				else
				{
					_currentSerie.MinConsumption = 0;
				}

				_currentSerie.MaxConsumption = MAX_VALUE_LIMIT;

				if (checkEntryPrice.Active)
				{
					_currentSerie.EntryPrice = entryEntryPrice.GetDecimal();
					_currentSerie.EntryPriceAsConsumption = false;
				}
				else
				{
					_currentSerie.EntryPrice = 0;
					_currentSerie.EntryPriceAsConsumption = false;
				}

				_currentSerie.ReservedToTables = false;
				_currentSerie.PrepaidCards = true;
				_currentSerie.InternalConsumption = false;
			}

			// Observations are cut to their first 250 characters. The cut text is also written
			// back into the view so that the user sees what is stored.
			if (entryObservations.Buffer.Text.Length > 250)
			{
				entryObservations.Buffer.Text = entryObservations.Buffer.Text.Substring(0, 250);
			}
			_currentSerie.Observation = entryObservations.Buffer.Text;
		}

		/// <summary>
		/// SeriesDiscountBO.ValidateSerie signals a failure by throwing. The exception message is
		/// shown as is, and the grid is reloaded from the database. FillCurrentSerie must run first
		/// so that the current control values are validated.
		/// </summary>
		public bool Validate()
		{
			try
			{
				_sdControl.ValidateSerie(_currentSerie);
				return true;
			}
			catch (Exception ex)
			{
				MessageDG.ShowExclamation(ParentForm, Constant.ApplicationName, ex.Message);
				RefreshGrid();
				return false;
			}
		}

		#region Events

		/// <summary>
		/// NewSerie already refreshes the controls. Focus then moves to the description, which is
		/// the usual first field to type.
		/// </summary>
		public override void FormButtonNew_Clicked(XDctrButtonWT button)
		{
			NewSerie();
			Refresh();
			entryDescription.GrabFocus();
		}

		public override void FormButtonDelete_Clicked(XDctrButtonWT button)
		{
			// Only a series with a positive id that is already in the shared list can be deleted.
			// Nothing happens for a new, unsaved series.
			if (_currentSerie != null && _currentSerie.Id > 0 && _sdControl.SerieExistsInGlobalList(_currentSerie.Id))
			{
				// The in-use check is repeated against the database here instead of trusting
				// _serieIsInUse, because the series may have come into use since it was selected.
				if (_sdProvider.VerifySerieIsInUse(_currentSerie.Id))
				{
					MessageDG.ShowExclamation(this.ParentForm, Constant.ApplicationName, "A série está em utilização, não pode ser eliminada!");
					return;
				}

				var response = MessageDG.ShowQuestionYesNo(ParentForm, Constant.ApplicationName,
					String.Format("Eliminar a Série ?\n\n{0} - {1}", _currentSerie.Id.ToString(), _currentSerie.Name));
				if (response == MessageDG.MessageResponse.Yes)
				{
					// After deletion the grid is reloaded and the form starts a blank series, so
					// the deleted entity is no longer current.
					_sdProvider.Delete(_currentSerie);
					RefreshGrid();
					NewSerie();
				}
			}
		}
		

		/// <summary>
		/// Sequence: read controls, validate, then write. An invalid series is never written. A
		/// database failure is reported, and the form keeps the entered values for another try.
		/// </summary>
		public override void FormButtonSave_Clicked(XDctrButtonWT button)
		{
			FillCurrentSerie();
			if (Validate())
			{
				try
				{
					// Insert or update is chosen against the in-memory shared list, not the
					// database. The list is reloaded after each save so that a later save of the
					// same id becomes an update.
					if (_sdControl.SerieExistsInGlobalList(_currentSerie.Id))
					{
						_sdProvider.Update(_currentSerie);
						DataOperationsManager.OnUpdate(_currentSerie);
					}
					else
					{
						_sdProvider.Insert(_currentSerie);
						DataOperationsManager.OnCreate(_currentSerie);
					}

					// The translated notice appears only for series that set PrepaidCards and only
					// when the terminal configuration does not allow an unlimited number of
					// tables.
					if (!IniFile.TerminalConfiguration.UnlimitedNumberTables && _currentSerie.PrepaidCards)
					{
						MessageDG.ShowInfo(this,Constant.ApplicationName,Language.Translate(39328));
					}


					// The list is fetched here and fetched again by RefreshGrid below. NewSerie
					// sits between the two, so it derives the next id from a list that already
					// holds the saved series.
					GlobalVars.GlobalListSeriesDiscount = _sdProvider.GetAll();
					NewSerie();
					Refresh();
					RefreshGrid();
				}
				catch (Exception ex)
				{
					MessageDG.ShowExclamation(ParentForm, Constant.ApplicationName, Language.Translate(14392) + "\n" + ex.Message);
				}
			}
		}


		#endregion



		/// <summary>
		/// Turns a price combo position into a price table id. Position 0 or a null combo gives 0.
		/// Position n gives the id of list entry n-1, matching the offset built in MyBuild.
		/// </summary>
		private int GetPriceTableIdFromComboBox(XRest.ComboBoxXD combo)
		{
			var res = 0;
			if (combo != null)
			{
				if (combo.Active > 0)
				{
					res = _priceTableList[combo.Active - 1].Id;
				}
			}
			return res;
		}

		/// <summary>
		/// Inverse of GetPriceTableIdFromComboBox: returns the matching list position plus one. An
		/// id that is not found returns 0, the leading entry. If two tables share an id, the first
		/// one wins.
		/// </summary>
		private int GetListIndexByPriceTableId(int id)
		{
			for (int i = 0; i < _priceTableList.Count; i++)
			{
				if (_priceTableList[i].Id == id)
				{
					return i + 1;
				}
			}
			return 0;
		}
	}
}
