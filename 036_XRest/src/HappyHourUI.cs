/*
 * Edits happy-hour records through a form whose left column holds the id, name, date range, hour
 * range, terminal range, price table and weekday inputs, and whose right column is a grid of the
 * records cached in GlobalVars.GlobalListHappyHour. All editing goes through the shared
 * _currentHappyHour: PopulateValues copies it into the widgets, SetValues copies the widgets back,
 * and the "any date", "any hour" and "all terminals" toggles write full-range sentinel values
 * straight into it. The constructor must set that record before Build, because the date widgets
 * are created from it, and Refresh then loads the grid and the form. Saving and deleting go
 * through HappyHourProvider, reload the global cache from it and reset the form to a new record.
 */
using System;
using Gtk;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Dialog for creating, editing and deleting happy hours, built on the common form with its
    /// New, Save and Delete buttons.
    /// </summary>
    public class HappyHourUI : CommonFormUI
    {
        #region Private Variables

        private Label labelId;
        /// <summary>
        /// True while the form holds a record not yet stored; it enables the id entry, makes Delete
        /// do nothing and tells the provider whether to insert or update.
        /// </summary>
        private bool _isNew;
        private EntryXD entryId;
        private CheckButton checkInactive;
        private Label labelDescription;
        private EntryXD entryDescription;
        private CheckButton checkAnyDate;
        private HBox hboxDate1;
        private Label labelStartDate;
        private XDctrDateCalendarWT entryStartDate;
        private Label labelEndDate;
        private XDctrDateCalendarWT entryEndDate;
        private CheckButton checkAnyHour;
        private HBox hboxTime;
        private Label labelStartHour;
        private HourPickerXD entryStartHour;
        private Label labelEndHour;
        private HourPickerXD entryEndHour;
        private HBox hboxTerminals;
        private CheckButton checkAllTerminals;
        private Label labelStartTerminal;
        private EntryXD entryStartTerminal;
        private Label labelEndTerminal;
        private EntryXD entryEndTerminal;
        /// <summary>
        /// Price table headers are loaded once in the constructor; the combo items are appended in
        /// this list's order, so a combo index is also an index into this list.
        /// </summary>
        private PriceTableManager _priceTableManager;
        private List<PriceTable> _priceTableList;
        private Label labelPriceLine;
        private ComboBox comboPriceLine;
        private CheckButton checkOSDate;
        private DataGridList<HappyHourBE> grid;
        private CheckButton checkMonday;
        private CheckButton checkTuesday;
        private CheckButton checkWednesday;
        private CheckButton checkThursday;
        private CheckButton checkFriday;
        private CheckButton checkSaturday;
        private CheckButton checkSunday;

        /// <summary>
        /// The record the form is bound to. It is replaced by SetNew, by a grid selection and by
        /// typing a known id, and it is never null once the constructor has run.
        /// </summary>
        private HappyHourBE _currentHappyHour;
        /// <summary>
        /// Set only while PopulateValues writes the weekday boxes, so OnCheckValueChanged does not
        /// re-check all days when a record's days are being loaded one box at a time.
        /// </summary>
        private bool _populatingWeekDays;
        /// <summary>
        /// Only the time of day matters here: 08:00, used as the default start hour, with 18:00
        /// (ten hours later) as the default end hour.
        /// </summary>
        private DateTime _defaultInitialHour = new DateTime(1900, 1, 1, 8, 0, 0);

        /// <summary>
        /// Width for the left-hand captions; boxSize is the width for the entries and combos beside
        /// them.
        /// </summary>
        private int labelSize = 80;
        private int boxSize = 150;

        #endregion

        #region Public Constructors

        /// <summary>
        /// A null happyHour opens the form on a fresh record, while any other value opens it on
        /// that record in edit mode.
        /// </summary>
        public HappyHourUI(Window parent, HappyHourBE happyHour)
            : base(parent, 1024, 768, "XRest.ItemPriceTableConfigNewUI", "Happy Hours")
        {
            _priceTableManager = new PriceTableManager();
            // The false argument is passed through to the manager as it stands; the resulting list
            // feeds the price combo and both price lookups.
            _priceTableList = _priceTableManager.GetAllPriceTableHeadersList(false);

            if (happyHour == null)
            {
                // SetNew runs before Build, so its guarded checkbox code is skipped here because
                // the widgets do not exist yet.
                SetNew();
            }
            else
            {
                _currentHappyHour = happyHour;
                _isNew = false;
            }

            // Base initialization must come before Build, since Build packs into Content and hooks
            // the FormButton* buttons that the base class provides.
            base.Initialize(FormType.DbObjectForm, true);
            this.Build();
            // Loads the grid and copies _currentHappyHour into the freshly built widgets.
            Refresh();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates every widget and wires all handlers; it depends on _currentHappyHour already
        /// being set. entryId.Changed is hooked last, so none of the setup here can trigger an id
        /// lookup.
        /// </summary>
        public void Build()
        {
            HBox hTop = new HBox();

            VBox vLeft = new VBox();
            VBox vRight = new VBox();

            //------------------------------------------------
            // ENTRY ID
            //------------------------------------------------
            var boxId = new HBox();
            labelId = GetNewLabel(Language.Translate(4251) + ":", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            // The id entry can be edited only for new records; for existing ones the id identifies
            // the stored row.
            entryId = GetNewEntryInt(0, false, boxSize, false);
            entryId.Sensitive = _isNew;

            boxId.PackStart(labelId, false, false, 5);
            boxId.PackStart(entryId, false, false, 5);
            boxId.PackStart(new Fixed(), true, true, 5);

            vLeft.PackStart(boxId, false, false, 5);

            //------------------------------------------------
            // INACTIVE CHECKBOX
            //------------------------------------------------
            var boxInactive = new HBox();
            Label labelInactive = GetNewLabel("", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            checkInactive = GetNewCheckBox(Language.Translate(10447), 250);
            boxInactive.PackStart(labelInactive, false, false, 5);
            boxInactive.PackStart(checkInactive, false, false, 5);

            vLeft.PackStart(boxInactive, false, false, 0);

            //------------------------------------------------
            // ENTRY DESCRIPTION
            //------------------------------------------------
            var boxDescription = new HBox();
            labelDescription = GetNewLabel(Language.Translate(4252) + ":", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            entryDescription = GetNewEntryText("", 250);

            boxDescription.PackStart(labelDescription, false, false, 5);
            boxDescription.PackStart(entryDescription, false, false, 5);
            boxDescription.PackStart(new Fixed(), true, true, 5);

            vLeft.PackStart(boxDescription, false, false, 5);

            //------------------------------------------------
            // CHECK ANY DATE CHECKBOX
            //------------------------------------------------
            var boxAnyDate = new HBox();
            Label labelAnyDate = GetNewLabel("", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            checkAnyDate = GetNewCheckBox(Language.Translate(39976));
            checkAnyDate.Toggled += CheckAnyDate_Toggled;

            boxAnyDate.PackStart(labelAnyDate, false, false, 5);
            boxAnyDate.PackStart(checkAnyDate, true, true, 5);
            vLeft.PackStart(boxAnyDate, false, false, 0);

            //------------------------------------------------
            // DATE INTERVAL
            //------------------------------------------------
            hboxDate1 = new HBox();
            labelStartDate = GetNewLabel(Language.Translate(10369), labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            // The date widgets start from the current record's dates, which is why
            // _currentHappyHour must exist before Build.
            entryStartDate = GetNewDateCalendar(_currentHappyHour.StartDate, boxSize);
            labelEndDate = GetNewLabel(Language.Translate(10370), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            labelEndDate.Xalign = 0.5f;
            entryEndDate = GetNewDateCalendar(_currentHappyHour.EndDate, boxSize);

            hboxDate1.PackStart(labelStartDate, false, false, 5);
            hboxDate1.PackStart(entryStartDate, false, false, 5);
            hboxDate1.PackStart(labelEndDate, false, false, 5);
            hboxDate1.PackStart(entryEndDate, false, false, 5);
            vLeft.PackStart(hboxDate1, false, false, 5);

            //------------------------------------------------
            // CHECK ANY HOUR CHECKBOX
            //------------------------------------------------
            var boxAnyHour = new HBox();
            Label labelAnyHour = GetNewLabel("", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            checkAnyHour = GetNewCheckBox(Language.Translate(39977));
            checkAnyHour.Toggled += CheckAnyHour_Toggled;

            boxAnyHour.PackStart(labelAnyHour, false, false, 5);
            boxAnyHour.PackStart(checkAnyHour, true, true, 5);
            vLeft.PackStart(boxAnyHour, false, false, 0);

            //------------------------------------------------
            // TIME INTERVAL
            //------------------------------------------------
            hboxTime = new HBox();
            labelStartHour = GetNewLabel(Language.Translate(10371) + ":", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            // Both hour pickers start at the current time only as a placeholder; PopulateValues,
            // run by Refresh, replaces these with the record's hours.
            entryStartHour = GetNewTimeWT(DateTime.Now, boxSize);
            labelEndHour = GetNewLabel(Language.Translate(10372) + ":", -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            labelEndHour.Xalign = 0.5f;
            entryEndHour = GetNewTimeWT(DateTime.Now, boxSize);

            hboxTime.PackStart(labelStartHour, false, false, 5);
            hboxTime.PackStart(entryStartHour, false, false, 5);
            hboxTime.PackStart(labelEndHour, false, false, 5);
            hboxTime.PackStart(entryEndHour, false, false, 5);
            vLeft.PackStart(hboxTime, false, false, 5);

            //------------------------------------------------
            // CHECK ALL TERMINALS CHECKBOX
            //------------------------------------------------
            var boxAll = new HBox();
            Label labelAll = GetNewLabel("", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            checkAllTerminals = GetNewCheckBox(Language.Translate(39979));
            checkAllTerminals.Toggled += CheckAllTerminals_Toggled;

            boxAll.PackStart(labelAll, false, false, 5);
            boxAll.PackStart(checkAllTerminals, true, true, 5);
            vLeft.PackStart(boxAll, false, false, 0);

            //------------------------------------------------
            // TERMINALS INTERVAL
            //------------------------------------------------
            hboxTerminals = new HBox();
            labelStartTerminal = GetNewLabel(Language.Translate(10373) + ":", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            // Terminal entries start at 1 and Int32.MaxValue, the same pair the code treats as
            // "all terminals".
            entryStartTerminal = GetNewEntryInt(1, false, boxSize, true);
            labelEndTerminal = GetNewLabel(Language.Translate(10374) + ":", -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            labelEndTerminal.Xalign = 0.5f;
            entryEndTerminal = GetNewEntryInt(Int32.MaxValue, false, boxSize, true);

            hboxTerminals.PackStart(labelStartTerminal, false, false, 5);
            hboxTerminals.PackStart(entryStartTerminal, false, false, 5);
            hboxTerminals.PackStart(labelEndTerminal, false, false, 5);
            hboxTerminals.PackStart(entryEndTerminal, false, false, 5);
            vLeft.PackStart(hboxTerminals, false, false, 5);

            //------------------------------------------------
            // PRICE LINE COMBO
            //------------------------------------------------
            var boxPrice = new HBox();
            labelPriceLine = GetNewLabel(Language.Translate(31495), labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            comboPriceLine = GetNewCombo(boxSize);

            // Add items to combo
            for (int i = 0; i < _priceTableList.Count; i++)
            {
                // The combo is filled in list order, which GetPriceTableIdFromComboBox and
                // GetListIndexByPriceTableId rely on to map between combo index and price table
                // id.
                comboPriceLine.AppendText(_priceTableList[i].Description);
            }

            boxPrice.PackStart(labelPriceLine, false, false, 5);
            boxPrice.PackStart(comboPriceLine, false, false, 5);
            vLeft.PackStart(boxPrice, false, false, 5);

            //------------------------------------------------
            // CHECK USE OUTSTANDING DATE CHECKBOX
            //------------------------------------------------
            var boxOSDate = new HBox();
            Label labelOSDate = GetNewLabel("", labelSize, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            checkOSDate = GetNewCheckBox(Language.Translate(14423), 300);

            boxOSDate.PackStart(labelOSDate, false, false, 5);
            boxOSDate.PackStart(checkOSDate, false, false, 5);
            vLeft.PackStart(boxOSDate, false, false, 0);

            //------------------------------------------------
            // DAYS OF WEEK
            //------------------------------------------------
            var boxWeekdayTitle = new HBox();
            boxWeekdayTitle.PackStart(GetNewLabel(Language.Translate(40542) + ":", -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1), true, true, 5);
            vLeft.PackStart(boxWeekdayTitle, false, false, 5);

            var vboxWeekDays = new VBox();
            var hboxWeekDays1 = new HBox();

            checkMonday = GetNewCheckBox(Language.Translate(31849), 110);
            checkTuesday = GetNewCheckBox(Language.Translate(31850), 110);
            checkWednesday = GetNewCheckBox(Language.Translate(31851), 110);
            checkThursday = GetNewCheckBox(Language.Translate(31852), 110);

            hboxWeekDays1.PackStart(checkMonday, false, false, 5);
            hboxWeekDays1.PackStart(checkTuesday, false, false, 5);
            hboxWeekDays1.PackStart(checkWednesday, false, false, 5);
            hboxWeekDays1.PackStart(checkThursday, false, false, 5);

            var hboxWeekDays2 = new HBox();

            checkFriday = GetNewCheckBox(Language.Translate(31853), 110);
            checkSaturday = GetNewCheckBox(Language.Translate(31854), 110);
            checkSunday = GetNewCheckBox(Language.Translate(31848), 110);

            hboxWeekDays2.PackStart(checkFriday, false, true, 5);
            hboxWeekDays2.PackStart(checkSaturday, false, true, 5);
            hboxWeekDays2.PackStart(checkSunday, false, true, 5);

            vboxWeekDays.PackStart(hboxWeekDays1, false, true, 5);
            vboxWeekDays.PackStart(hboxWeekDays2, false, true, 5);

            vLeft.PackStart(vboxWeekDays, false, false, 0);

            //------------------------------------------------
            // LIST ASSIGNMENTS
            //------------------------------------------------
            List<HappyHourBE> list = new List<HappyHourBE>();
            // The grid gets a new list holding the cached items, so a later replacement of the
            // global list shows only after Refresh calls ModifyList.
            list.AddRange(GlobalVars.GlobalListHappyHour);

            // Each column spec is "header,property,alignment"; the Replace calls remove any colon
            // from the reused captions.
            grid = new DataGridList<HappyHourBE>(list,
                new String[]{
                    Language.Translate(13051) + ",Id,right",
                    Language.Translate(103) + ",Name,left",
                    Language.Translate(10369).Replace(":", "") + ",StartDateHolder,center",
                    Language.Translate(10370).Replace(":", "") + ",EndDateHolder,center",
                    Language.Translate(10371).Replace(":", "") + ",StartHourHolder,center",
                    Language.Translate(10372).Replace(":", "") + ",EndHourHolder,center",
                    Language.Translate(312) + ",InactiveHolder,left"
            });

            // Selecting a grid row puts that record into edit mode and loads it into the form; a
            // cursor change with no selected row leaves the form as it is.
            grid.TreeView.CursorChanged += (s, e) =>
            {
                HappyHourBE objSelected = grid.GetSelectedDocument();
                if (objSelected != null)
                {
                    _isNew = false;
                    _currentHappyHour = objSelected;
                    PopulateValues();
                }
            };

            grid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
            vRight.PackStart(grid, true, true, 5);

            //------------------------------------------------
            // PACK ALL
            //------------------------------------------------
            hTop.PackStart(vLeft, false, false, 0);
            hTop.PackStart(vRight, true, true, 0);

            Content.PackStart(hTop, true, true, 0);

            //------------------------------------------------
            // CALLBACKS
            //------------------------------------------------
            checkMonday.Toggled += OnCheckValueChanged;
            checkTuesday.Toggled += OnCheckValueChanged;
            checkWednesday.Toggled += OnCheckValueChanged;
            checkThursday.Toggled += OnCheckValueChanged;
            checkFriday.Toggled += OnCheckValueChanged;
            checkSaturday.Toggled += OnCheckValueChanged;
            checkSunday.Toggled += OnCheckValueChanged;

            // New discards the form's contents and shows a fresh record with the next id.
            FormButtonNew.Clicked += (a) =>
            {
                SetNew();
                Refresh();
            };

            // A failed validation throws from Save, so SetNew is skipped and the user's input
            // stays on the form with the messages shown. Otherwise the form is reset afterwards,
            // which also happens when the provider reports a failed save.
            FormButtonSave.Clicked += (a) =>
            {
                try
                {
                    SetValues();
                    Save();
                    SetNew();
                    Refresh();
                }
                catch (Exception ex)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, ex.Message);
                }
            };

            FormButtonDelete.Clicked += (a) =>
            {
                // A record that was never saved has nothing to delete.
                if (_isNew)
                {
                    return;
                }

                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(39978)) == MessageDG.MessageResponse.No)
                    return;

                var happyHourProvider = new HappyHourProvider();
                happyHourProvider.Delete(_currentHappyHour);
                DataOperationsManager.OnDelete(_currentHappyHour);

                // The cache is reloaded from the provider instead of having the item removed
                // locally, so the grid shows what the store now holds.
                GlobalVars.GlobalListHappyHour = happyHourProvider.GetAll();

                SetNew();
                Refresh();
            };

            entryId.Changed += OnEntryIdChanged;
        }

        /// <summary>
        /// Checking the box stores the 1..Int32.MaxValue sentinel range and hides the range row.
        /// Unchecking it turns the sentinels back into a usable range: a start of 0 or less becomes
        /// 1, and an end of Int32.MaxValue becomes the highest cached terminal id. For example,
        /// with terminals 1, 2 and 4 the row shows 1 to 4.
        /// </summary>
        void CheckAllTerminals_Toggled(object sender, EventArgs e)
        {
            if (checkAllTerminals.Active)
            {
                _currentHappyHour.StartTerminal = 1;
                _currentHappyHour.EndTerminal = Int32.MaxValue;
                entryStartTerminal.Text = "1";
                entryEndTerminal.Text = Int32.MaxValue.ToString();
                hboxTerminals.Visible = false;
            }
            else
            {
                if (entryStartTerminal.GetInteger() <= 0)
                {
                    entryStartTerminal.Text = "1";
                }

                if (entryEndTerminal.GetInteger() == Int32.MaxValue)
                {
                    // At least one terminal must be cached, because Max on an empty sequence
                    // throws.
                    entryEndTerminal.Text = GlobalVars.GlobalListTerminals.Max(o => o.Id).ToString();
                }

                _currentHappyHour.StartTerminal = entryStartTerminal.GetInteger();
                _currentHappyHour.EndTerminal = entryEndTerminal.GetInteger();
                hboxTerminals.Visible = true;
            }
        }

        /// <summary>
        /// Checking the box stores the global minimum and maximum dates and hides the date row.
        /// Unchecking it replaces those sentinels with the session date and a week later, keeps any
        /// real dates already in the entries, and stores the result in the record.
        /// </summary>
        void CheckAnyDate_Toggled(object sender, EventArgs e)
        {
            if (checkAnyDate.Active)
            {
                _currentHappyHour.StartDate = GlobalVars.GlobalMinValueDate;
                _currentHappyHour.EndDate = GlobalVars.GlobalMaxValueDate;
                entryStartDate.SetMinValue();
                entryEndDate.SetMaxValue();
                hboxDate1.Visible = false;
            }
            else
            {
                if (entryStartDate.Value.CompareTo(GlobalVars.GlobalMinValueDate) == 0)
                {
                    entryStartDate.Value = Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE);
                }

                if (entryEndDate.Value.CompareTo(GlobalVars.GlobalMaxValueDate) == 0)
                {
                    // The end date is derived from the start date just set, so clearing both
                    // sentinels gives a seven-day range, for example 10th to 17th.
                    entryEndDate.Value = entryStartDate.Value.AddDays(7.0d);
                }

                _currentHappyHour.StartDate = entryStartDate.Value;
                _currentHappyHour.EndDate = entryEndDate.Value;
                hboxDate1.Visible = true;
            }
        }

        /// <summary>
        /// Works like the date toggle, but uses the global minimum and maximum hours as sentinels,
        /// with 08:00 to 18:00 as the fallback when unchecking.
        /// </summary>
        void CheckAnyHour_Toggled(object sender, EventArgs e)
        {
            if (checkAnyHour.Active)
            {
                _currentHappyHour.StartHour = GlobalVars.GlobalMinValueHour;
                _currentHappyHour.EndHour = GlobalVars.GlobalMaxValueHour;
                entryStartHour.SetMinValue();
                entryEndHour.SetMaxValue();
                hboxTime.Visible = false;
            }
            else
            {
                if (entryStartHour.Value.CompareTo(GlobalVars.GlobalMinValueHour) == 0)
                {
                    entryStartHour.Value = _defaultInitialHour;
                }

                if (entryEndHour.Value.CompareTo(GlobalVars.GlobalMaxValueHour) == 0)
                {
                    entryEndHour.Value = _defaultInitialHour.AddHours(10);
                }

                _currentHappyHour.StartHour = entryStartHour.Value;
                _currentHappyHour.EndHour = entryEndHour.Value;
                hboxTime.Visible = true;
            }
        }

        /// <summary>
        /// Typing an id that exists in the cache switches the form to that record. Any other text,
        /// including text that does not parse (read as 0), starts a new record with the next free
        /// id. PopulateValues then rewrites the entry, which is why it unhooks this handler first.
        /// </summary>
        private void OnEntryIdChanged(object sender, EventArgs args)
        {
            var happyHour = GlobalVars.GlobalListHappyHour.FirstOrDefault(o => o.Id == StringUtils.StringToIntIgnoreErrors(entryId.Text, 0));

            if (happyHour != null)
            {
                _currentHappyHour = happyHour;
                _isNew = false;
            }
            else
            {
                SetNew();
            }

            PopulateValues();
        }

        /// <summary>
        /// Runs on each weekday toggle. When the last checked day is cleared, all seven are checked
        /// again. The re-checks raise this handler again, but by then at least one box is active,
        /// so there is no loop.
        /// </summary>
        private void OnCheckValueChanged(object sender, EventArgs args)
        {
            if (_populatingWeekDays)
                return;

            if (!checkMonday.Active && !checkTuesday.Active && !checkWednesday.Active && !checkThursday.Active && !checkFriday.Active && !checkSaturday.Active && !checkSunday.Active)
            {
                // Recovers automatically all weekdays if all have been unchecked
                checkMonday.Active = true;
                checkTuesday.Active = true;
                checkWednesday.Active = true;
                checkThursday.Active = true;
                checkFriday.Active = true;
                checkSaturday.Active = true;
                checkSunday.Active = true;
            }
        }

        /// <summary>
        /// Reloads the grid from the global cache and then reloads the form from _currentHappyHour;
        /// callers set the record first.
        /// </summary>
        public void Refresh()
        {
            List<HappyHourBE> list = new List<HappyHourBE>();
            list.AddRange(GlobalVars.GlobalListHappyHour);

            grid.ModifyList(list);
            grid.ReConnectData();

            PopulateValues();
        }

        /// <summary>
        /// Copies _currentHappyHour into every widget, then sets the three range checkboxes from
        /// the stored values. A checkbox whose state changes runs its Toggled handler, which hides
        /// or shows its row and writes the range back into the record.
        /// </summary>
        public void PopulateValues()
        {
            // Writing entryId.Text below would otherwise raise OnEntryIdChanged, which replaces
            // _currentHappyHour while this method is still reading it.
            entryId.Changed -= OnEntryIdChanged; // Event Deactived because cant be readjust itself

            //Active Form
            entryId.Text = _currentHappyHour.Id.ToString();
            checkInactive.Active = _currentHappyHour.Inactive;
            entryDescription.Text = _currentHappyHour.Name;
            entryStartDate.Value = _currentHappyHour.StartDate;
            entryEndDate.Value = _currentHappyHour.EndDate;
            entryStartHour.Value = _currentHappyHour.StartHour;
            entryEndHour.Value = _currentHappyHour.EndHour;
            entryStartTerminal.Text = _currentHappyHour.StartTerminal.ToString();
            entryEndTerminal.Text = _currentHappyHour.EndTerminal.ToString();
            // A price id not found in the list selects the first entry, because
            // GetListIndexByPriceTableId returns 0 for unknown ids.
            comboPriceLine.Active = GetListIndexByPriceTableId(_currentHappyHour.Price);
            checkOSDate.Active = _currentHappyHour.UseOSDate;
            // With the guard off, loading a record with several days unchecked could clear all
            // boxes midway, and OnCheckValueChanged would then re-check every day.
            _populatingWeekDays = true;
            checkMonday.Active = _currentHappyHour.IsWeekDayActive(WeekDay.Monday);
            checkTuesday.Active = _currentHappyHour.IsWeekDayActive(WeekDay.Tuesday);
            checkWednesday.Active = _currentHappyHour.IsWeekDayActive(WeekDay.Wednesday);
            checkThursday.Active = _currentHappyHour.IsWeekDayActive(WeekDay.Thursday);
            checkFriday.Active = _currentHappyHour.IsWeekDayActive(WeekDay.Friday);
            checkSaturday.Active = _currentHappyHour.IsWeekDayActive(WeekDay.Saturday);
            checkSunday.Active = _currentHappyHour.IsWeekDayActive(WeekDay.Sunday);
            _populatingWeekDays = false;

            entryId.Changed += OnEntryIdChanged; // Event Active to detect changes
            entryId.Sensitive = _isNew;

            // Only the exact minimum and maximum sentinel pair counts as "any date"; any other
            // range keeps the date row visible.
            if ((_currentHappyHour.StartDate.CompareTo(GlobalVars.GlobalMinValueDate) == 0) &&
                (_currentHappyHour.EndDate.CompareTo(GlobalVars.GlobalMaxValueDate) == 0))
            {
                checkAnyDate.Active = true;
            }
            else
            {
                checkAnyDate.Active = false;
            }

            if ((_currentHappyHour.StartHour.CompareTo(GlobalVars.GlobalMinValueHour) == 0) &&
                (_currentHappyHour.EndHour.CompareTo(GlobalVars.GlobalMaxValueHour) == 0))
            {
                checkAnyHour.Active = true;
            }
            else
            {
                checkAnyHour.Active = false;
            }

            // A start of 1 or less together with an end of Int32.MaxValue counts as "all
            // terminals", so 0..Int32.MaxValue is treated as all terminals too.
            if ((_currentHappyHour.StartTerminal <= 1) && (_currentHappyHour.EndTerminal == Int32.MaxValue))
            {
                checkAllTerminals.Active = true;
            }
            else
            {
                checkAllTerminals.Active = false;
            }
        }

        /// <summary>
        /// Copies the widgets into _currentHappyHour without validating; Save does the checks.
        /// Terminal text that does not parse becomes 0, which Save then rejects.
        /// </summary>
        public void SetValues()
        {
            _currentHappyHour.Id = StringUtils.StringToIntIgnoreErrors(entryId.Text, 0);
            _currentHappyHour.Inactive = checkInactive.Active;
            _currentHappyHour.Name = entryDescription.Text;
            _currentHappyHour.StartDate = entryStartDate.Value;
            _currentHappyHour.EndDate = entryEndDate.Value;
            _currentHappyHour.StartHour = entryStartHour.Value;
            _currentHappyHour.EndHour = entryEndHour.Value;
            _currentHappyHour.StartTerminal = StringUtils.StringToIntIgnoreErrors(entryStartTerminal.Text.ToString(), 0);
            _currentHappyHour.EndTerminal = StringUtils.StringToIntIgnoreErrors(entryEndTerminal.Text.ToString(), 0);
            // Stores 0 when no price table is selected, which Save rejects as an invalid price.
            _currentHappyHour.Price = GetPriceTableIdFromComboBox(comboPriceLine);
            _currentHappyHour.UseOSDate = checkOSDate.Active;
            // The weekday flags are rebuilt from None on every call, so days unchecked since the
            // last save are dropped.
            _currentHappyHour.WeekDays = WeekDay.None;

            if (checkMonday.Active)
                _currentHappyHour.WeekDays |= WeekDay.Monday;

            if (checkTuesday.Active)
                _currentHappyHour.WeekDays |= WeekDay.Tuesday;

            if (checkWednesday.Active)
                _currentHappyHour.WeekDays |= WeekDay.Wednesday;

            if (checkThursday.Active)
                _currentHappyHour.WeekDays |= WeekDay.Thursday;

            if (checkFriday.Active)
                _currentHappyHour.WeekDays |= WeekDay.Friday;

            if (checkSaturday.Active)
                _currentHappyHour.WeekDays |= WeekDay.Saturday;

            if (checkSunday.Active)
                _currentHappyHour.WeekDays |= WeekDay.Sunday;
        }

        /// <summary>
        /// Replaces the current record with a default one and marks the form as new. It is also
        /// called from the constructor before the widgets exist, hence the null checks on the
        /// checkboxes.
        /// </summary>
        public void SetNew()
        {
            _currentHappyHour = new HappyHourBE();
            // The next id is one above the highest cached id, e.g. cached ids 1, 2 and 5 give id 6.
            _currentHappyHour.Id = GlobalVars.GlobalListHappyHour.Select(o => o.Id).DefaultIfEmpty(0).Max() + 1; // Defaulting to next id
            _currentHappyHour.Name = String.Empty;
            _currentHappyHour.StartDate = Function.GetSessionDateTime();
            // Default range: the session date plus seven days. The hours default to 08:00 to
            // 18:00, and terminals run from 1 to the highest cached terminal id.
            _currentHappyHour.EndDate = _currentHappyHour.StartDate.AddDays(7.0d);
            _currentHappyHour.StartHour = _defaultInitialHour;
            _currentHappyHour.EndHour = _defaultInitialHour.AddHours(10.0d);
            _currentHappyHour.StartTerminal = 1;
            _currentHappyHour.EndTerminal = GlobalVars.GlobalListTerminals.Max(o => o.Id);
            // Stores the value 1 directly; if no price table has id 1, the combo shows the first
            // entry and the next SetValues saves that entry's id instead.
            _currentHappyHour.Price = 1;                                                 // Defaulting to first price list
            _currentHappyHour.WeekDays = WeekDay.All;

            if (checkAnyDate != null)
            {
                // When a box was checked, clearing it runs its Toggled handler against the new
                // record, which copies the entry values into it; Refresh afterwards rewrites the
                // entries from the record.
                checkAnyDate.Active = false;
            }

            if (checkAnyHour != null)
            {
                checkAnyHour.Active = false;
            }

            if (checkAllTerminals != null)
            {
                checkAllTerminals.Active = false;
            }

            _isNew = true;
        }

        /// <summary>
        /// Normalizes the id, collects every validation message into one newline-separated text and
        /// throws it as a single Exception. Only a valid record is passed to the provider, and on
        /// success the cache is reloaded, other parts are notified, and the form is reset.
        /// </summary>
        public void Save()
        {
            var happyHourProvider = new HappyHourProvider();

            string validationResult = string.Empty;

            // Negative ids are folded to 0, so the checks below only need to handle 0.
            if (_currentHappyHour.Id <= 0)
            {
                _currentHappyHour.Id = 0;
            }

            if (_isNew && _currentHappyHour.Id <= 0)
            {
                // A new record without an id gets the next one after the cached maximum, for
                // example 4 when the cached ids are 1, 3 and 3.
                _currentHappyHour.Id = GlobalVars.GlobalListHappyHour.Select(o => o.Id).DefaultIfEmpty(0).Max() + 1;
            }
            else if (!_isNew && _currentHappyHour.Id <= 0)
            {
                AddValidationResult(ref validationResult, Language.Translate(43710));
            }

            if (string.IsNullOrEmpty(_currentHappyHour.Name))
            {
                AddValidationResult(ref validationResult, Language.Translate(4215));
            }

            if (_currentHappyHour.StartDate.CompareTo(_currentHappyHour.EndDate) > 0)
            {
                AddValidationResult(ref validationResult, Language.Translate(43717));
            }

            // Only equal start and end hours are rejected; a start later than the end, such as
            // 22:00 to 02:00, passes.
            if (_currentHappyHour.StartHour.CompareTo(_currentHappyHour.EndHour) == 0)
            {
                AddValidationResult(ref validationResult, Language.Translate(43719));
            }

            // The terminal range must start at 1 or above and must not be reversed; for example,
            // 5..3 fails.
            if ((_currentHappyHour.StartTerminal <= 0) || (_currentHappyHour.StartTerminal > _currentHappyHour.EndTerminal))
            {
                AddValidationResult(ref validationResult, Language.Translate(43720));
            }

            if (_currentHappyHour.Price <= 0)
            {
                AddValidationResult(ref validationResult, Language.Translate(43726));
            }

            // An inactive record only produces a notice; it does not stop the save.
            if (_currentHappyHour.Inactive)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43727));
            }

            if (!string.IsNullOrEmpty(validationResult))
            {
                throw new Exception(validationResult);
            }

            // A false result from the provider is shown as a message and not thrown, so the caller
            // cannot tell it apart from success.
            if (!happyHourProvider.Save(_currentHappyHour, _isNew))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43729));
            }
            else
            {
                GlobalVars.GlobalListHappyHour = happyHourProvider.GetAll();

                // Create or update is chosen from _isNew before SetNew resets it.
                if (_isNew)
                    DataOperationsManager.OnCreate(_currentHappyHour);
                else
                    DataOperationsManager.OnUpdate(_currentHappyHour);

                SetNew();
                Refresh();
            }
        }

        /// <summary>
        /// Appends a message on a new line after any existing ones. For example, "" plus "A" gives
        /// "A", and then adding "B" gives "A\nB".
        /// </summary>
        public void AddValidationResult(ref String validationResult, String message)
        {
            if (!string.IsNullOrEmpty(validationResult))
            {
                validationResult = validationResult + "\n";
            }
            validationResult = validationResult + message;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps the combo's active index to the price table id at the same list position. It
        /// returns 0 when the combo is null or nothing is selected (Active is -1).
        /// </summary>
        private int GetPriceTableIdFromComboBox(ComboBox combo)
        {
            int idx = 0;
            if (combo != null)
            {
                if (combo.Active >= 0)
                {
                    idx = _priceTableList[combo.Active].Id;
                }
            }

            return idx;
        }

        /// <summary>
        /// Linear search for the list position of a price table id. It returns 0, the first entry,
        /// when the id is absent, so an unknown price shows as the first table.
        /// </summary>
        private int GetListIndexByPriceTableId(int id)
        {
            for (int i = 0; i < _priceTableList.Count; i++)
            {
                if (_priceTableList[i].Id == id)
                {
                    return i;
                }
            }

            return 0;
        }

        #endregion
    }
}
