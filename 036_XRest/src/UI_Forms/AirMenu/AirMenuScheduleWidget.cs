/*
 * Lets the user pick weekdays plus an opening and a closing time, with a separate selection
 * checkbox. Day checkboxes and the AirMenuSchedule flag value are kept in step both ways. The
 * Schedule setter pushes flags into the boxes through UpdateWidgets, and ChkToggled writes each
 * box change back into the bits. Hour and minute combos are filled so that an entry's index equals
 * its value, which lets the time setters write Active directly and lets the Changed handlers
 * rebuild the DateTime fields from the index. Times are kept as DateTime values whose date part is
 * fixed, so only hour and minute carry meaning.
 */
using Gtk;
using static XRest.SkinUtilsUI;
using static XRest.SkinUtilsUI.Font;
using System;
using RalnoRa;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms.AirMenu
{
    public class AirMenuScheduleWidget : BinContainer
    {
        #region Fields

        /// <summary>
        /// Union of the seven day flags. ChkToggled stores exactly this value when every day box is
        /// ticked, and UpdateWidgets treats it as the tick-all case.
        /// </summary>
        private const AirMenuSchedule AllDays = AirMenuSchedule.SUNDAY | AirMenuSchedule.MONDAY | AirMenuSchedule.TUESDAY | AirMenuSchedule.WEDNESDAY
            | AirMenuSchedule.THURSDAY | AirMenuSchedule.FRIDAY | AirMenuSchedule.SATURDAY;

        /// <summary>
        /// Selection checkbox, independent of the day flags; each toggle is copied into IsSelected.
        /// </summary>
        CheckButton chkIsSelected;
        /// <summary>
        /// Day boxes. Each one's Name is set to its enum member name, which ChkToggled uses to tell
        /// which box fired.
        /// </summary>
        CheckButton chkFriday;
        CheckButton chkMonday;
        CheckButton chkSaturday;
        CheckButton chkSunday;
        CheckButton chkThursday;
        CheckButton chkTuesday;
        CheckButton chkWednesday;

        /// <summary>
        /// Hour combos hold 24 entries and minute combos 60, so Active is the hour or minute
        /// itself; for example, index 9 is the entry 09.
        /// </summary>
        ComboBoxXD cmbOpenHour;
        ComboBoxXD cmbOpenMinutes;
        ComboBoxXD cmbCloseHour;
        ComboBoxXD cmbCloseMinutes;

        #endregion

        #region Properties

        /// <summary>
        /// Backing flag value. ChkToggled edits it directly rather than through the setter, so user
        /// clicks don't re-run UpdateWidgets.
        /// </summary>
        private AirMenuSchedule _schedule;
        /// <summary>
        /// Written by the selection checkbox on each toggle. The auto-property has no setter logic,
        /// so assigning it does not move the checkbox.
        /// </summary>
        public bool IsSelected { get; set; }

        public AirMenuSchedule Schedule
        {
            get
            {
                return _schedule;
            }

            set
            {
                _schedule = value;
                // The value is stored before the boxes change because the Toggled handlers fired
                // by UpdateWidgets read and write _schedule.
                UpdateWidgets();
            }
        }

        /// <summary>
        /// Copies _schedule into the seven day boxes. Changing a box's Active raises Toggled, so
        /// ChkToggled runs for each box whose state flips and rewrites that day's bit from the box,
        /// which matches the bit it was just set from.
        /// </summary>
        void UpdateWidgets()
        {
            // Tick-all case: each box turning on can make AllActive true inside ChkToggled, which
            // then writes AllDays. The assignment below reasserts AllDays once every handler has
            // run.
            if (_schedule == AllDays)
            {
                chkMonday.Active = chkTuesday.Active = chkWednesday.Active = chkThursday.Active = chkFriday.Active = chkSaturday.Active = chkSunday.Active = true;
                _schedule = AllDays;
                return;
            }

            // Example: _schedule = MONDAY | FRIDAY ticks those two boxes and clears the other
            // five. If a value other than AllDays still has all seven day bits, ticking the last
            // box makes ChkToggled store plain AllDays.
            chkMonday.Active = _schedule.HasFlag(AirMenuSchedule.MONDAY);
            chkTuesday.Active = _schedule.HasFlag(AirMenuSchedule.TUESDAY);
            chkWednesday.Active = _schedule.HasFlag(AirMenuSchedule.WEDNESDAY);
            chkThursday.Active = _schedule.HasFlag(AirMenuSchedule.THURSDAY);
            chkFriday.Active = _schedule.HasFlag(AirMenuSchedule.FRIDAY);
            chkSaturday.Active = _schedule.HasFlag(AirMenuSchedule.SATURDAY);
            chkSunday.Active = _schedule.HasFlag(AirMenuSchedule.SUNDAY);
        }

        private DateTime _openingTime;
        /// <summary>
        /// Only Hour and Minute map to widgets; the combos hold no date or seconds.
        /// </summary>
        public DateTime OpeningTime
        {
            get
            {
                return _openingTime;
            }

            set
            {
                _openingTime = value;

                // The null guards keep the setter usable before the combos exist; the constructor
                // writes the field directly before creating them.
                if (cmbOpenHour != null)
                    cmbOpenHour.Active = _openingTime.Hour;

                // When an index changes, the matching Changed handler rebuilds _openingTime on the
                // fixed date with zero seconds, so an assigned 13:45:30 then reads back as
                // 13:45:00.
                if (cmbOpenMinutes != null)
                    cmbOpenMinutes.Active = _openingTime.Minute;
            }
        }

        private DateTime _closingTime;
        public DateTime ClosingTime
        {
            get
            {
                return _closingTime;
            }

            set
            {
                // Same mapping as OpeningTime, driving the close combos and their handlers.
                _closingTime = value;

                if (cmbCloseHour != null)
                    cmbCloseHour.Active = _closingTime.Hour;

                if (cmbCloseMinutes != null)
                    cmbCloseMinutes.Active = _closingTime.Minute;
            }
        }

        #endregion

        public AirMenuScheduleWidget()
        {
            // GTK boxes have no window of their own, so the EventBox is what paints the skin's
            // background colour behind the whole widget.
            EventBox ebContainer = new EventBox();
            WidgetUtil.SetBackgroundColor(ebContainer, SkinBO.GetInstance().SkinBE.SkinButton.LabelBackgroundColorMouseOut);
            Add(ebContainer);

            // Entries are zero-padded (7 becomes 07), and each entry's position equals its number.
            string[] hours = new string[24];
            string[] minutes = new string[60];
            for (int i = 0; i < 24; i++)
                hours[i] = i.ToString("00");

            for (int i = 0; i < 60; i++)
                minutes[i] = i.ToString("00");

            // Written to the fields, not the properties, because the combos are not built yet. The
            // same fixed date is used here and in every Changed handler.
            _openingTime = new DateTime(1900, 1, 1, 0, 0, 0);
            _closingTime = new DateTime(1900, 1, 1, 0, 0, 0);

            cmbOpenHour = new ComboBoxXD(hours);
            // Active is set before Changed is subscribed, so this initial selection does not run
            // the handler.
            cmbOpenHour.Active = 0;
            cmbOpenHour.WidthRequest = 90;
            cmbOpenHour.HeightRequest = 30;
            cmbOpenHour.Changed += CmbOpenHour_Changed;

            cmbCloseHour = new ComboBoxXD(hours);
            cmbCloseHour.Active = 0;
            cmbCloseHour.WidthRequest = 90;
            cmbCloseHour.HeightRequest = 30;
            cmbCloseHour.Changed += CmbCloseHour_Changed;

            cmbCloseMinutes = new ComboBoxXD(minutes);
            cmbCloseMinutes.Active = 0;
            cmbCloseMinutes.WidthRequest = 90;
            cmbCloseMinutes.HeightRequest = 30;
            cmbCloseMinutes.Changed += CmbCloseMinutes_Changed;

            cmbOpenMinutes = new ComboBoxXD(minutes);
            cmbOpenMinutes.Active = 0;
            cmbOpenMinutes.WidthRequest = 90;
            cmbOpenMinutes.HeightRequest = 30;
            cmbOpenMinutes.Changed += CmbOpenMinutes_Changed;

            HBox boxContainer = new HBox();

            chkIsSelected = new CheckButton();
            // IsSelected is still false at this point, so the box starts unticked.
            chkIsSelected.Active = IsSelected;
            chkIsSelected.Toggled += (a, b) => IsSelected = chkIsSelected.Active;
            // The font is applied only when the button's first child is a Label, so a button
            // without such a child is left as it is.
            if (chkIsSelected.Children != null && chkIsSelected.Children.Length > 0 && chkIsSelected.Children[0].GetType() == typeof(Label))
                ((Label)chkIsSelected.Children[0]).SetLabelFont(false, FontSize.Paragraph1);

            boxContainer.PackStart(chkIsSelected, false, false, 20);

            VSeparator vseparator1 = new VSeparator();

            boxContainer.PackStart(vseparator1, false, false, 0);

            VBox boundBody = new VBox();

            //Dias das semana
            HBox boxDays = new HBox();

            chkMonday = new CheckButton();
            // The enum member name becomes the widget Name that ChkToggled compares against.
            chkMonday.Name = Enum.GetName(typeof(AirMenuSchedule), AirMenuSchedule.MONDAY);
            chkMonday.Label = Language.Translate(4017); //Segunda
            // Schedule still holds its default here, so the box reflects that default. Toggled is
            // subscribed afterwards, so this assignment does not enter ChkToggled.
            chkMonday.Active = Schedule.HasFlag(AirMenuSchedule.MONDAY);
            chkMonday.Toggled += ChkToggled;
            if (chkMonday.Children != null && chkMonday.Children.Length > 0 && chkMonday.Children[0].GetType() == typeof(Label))
                ((Label)chkMonday.Children[0]).SetLabelFont(false, FontSize.Paragraph1);

            boxDays.PackStart(chkMonday, false, false, 5);

            chkTuesday = new CheckButton();
            chkTuesday.Name = Enum.GetName(typeof(AirMenuSchedule), AirMenuSchedule.TUESDAY);
            chkTuesday.Label = Language.Translate(4018); //Terça
            chkTuesday.Active = Schedule.HasFlag(AirMenuSchedule.TUESDAY);
            chkTuesday.Toggled += ChkToggled;
            if (chkTuesday.Children != null && chkTuesday.Children.Length > 0 && chkTuesday.Children[0].GetType() == typeof(Label))
                ((Label)chkTuesday.Children[0]).SetLabelFont(false, FontSize.Paragraph1);

            boxDays.PackStart(chkTuesday, false, false, 5);

            chkWednesday = new CheckButton();
            chkWednesday.Name = Enum.GetName(typeof(AirMenuSchedule), AirMenuSchedule.WEDNESDAY);
            chkWednesday.Label = Language.Translate(4019); //Quarta
            chkWednesday.Active = Schedule.HasFlag(AirMenuSchedule.WEDNESDAY);
            chkWednesday.Toggled += ChkToggled;
            if (chkWednesday.Children != null && chkWednesday.Children.Length > 0 && chkWednesday.Children[0].GetType() == typeof(Label))
                ((Label)chkWednesday.Children[0]).SetLabelFont(false, FontSize.Paragraph1);

            boxDays.PackStart(chkWednesday, false, false, 5);

            chkThursday = new CheckButton();
            chkThursday.Name = Enum.GetName(typeof(AirMenuSchedule), AirMenuSchedule.THURSDAY);
            chkThursday.Label = Language.Translate(4020); //Quinta
            chkThursday.Active = Schedule.HasFlag(AirMenuSchedule.THURSDAY);
            chkThursday.Toggled += ChkToggled;
            if (chkThursday.Children != null && chkThursday.Children.Length > 0 && chkThursday.Children[0].GetType() == typeof(Label))
                ((Label)chkThursday.Children[0]).SetLabelFont(false, FontSize.Paragraph1);

            boxDays.PackStart(chkThursday, false, false, 5);

            chkFriday = new CheckButton();
            chkFriday.Name = Enum.GetName(typeof(AirMenuSchedule), AirMenuSchedule.FRIDAY);
            chkFriday.Label = Language.Translate(4021); //Sexta
            chkFriday.Active = Schedule.HasFlag(AirMenuSchedule.FRIDAY);
            chkFriday.Toggled += ChkToggled;
            if (chkFriday.Children != null && chkFriday.Children.Length > 0 && chkFriday.Children[0].GetType() == typeof(Label))
                ((Label)chkFriday.Children[0]).SetLabelFont(false, FontSize.Paragraph1);

            boxDays.PackStart(chkFriday, false, false, 5);

            chkSaturday = new CheckButton();
            chkSaturday.Name = Enum.GetName(typeof(AirMenuSchedule), AirMenuSchedule.SATURDAY);
            chkSaturday.Label = Language.Translate(4022); //Sábado
            chkSaturday.Active = Schedule.HasFlag(AirMenuSchedule.SATURDAY);
            chkSaturday.Toggled += ChkToggled;
            if (chkSaturday.Children != null && chkSaturday.Children.Length > 0 && chkSaturday.Children[0].GetType() == typeof(Label))
                ((Label)chkSaturday.Children[0]).SetLabelFont(false, FontSize.Paragraph1);

            boxDays.PackStart(chkSaturday, false, false, 5);

            chkSunday = new CheckButton();
            chkSunday.Name = Enum.GetName(typeof(AirMenuSchedule), AirMenuSchedule.SUNDAY);
            chkSunday.Label = Language.Translate(4023); //Domingo
            chkSunday.Active = Schedule.HasFlag(AirMenuSchedule.SUNDAY);
            chkSunday.Toggled += ChkToggled;
            if (chkSunday.Children != null && chkSunday.Children.Length > 0 && chkSunday.Children[0].GetType() == typeof(Label))
                ((Label)chkSunday.Children[0]).SetLabelFont(false, FontSize.Paragraph1);

            boxDays.PackStart(chkSunday, false, false, 5);

            boundBody.PackStart(boxDays, false, false, 5);

            Label opentitle = new Label(Language.Translate(10155));
            opentitle.SetLabelFont();
            Label closetitle = new Label(Language.Translate(10168));
            closetitle.SetLabelFont();

            HBox boxSchedule = new HBox();
            boxSchedule.PackStart(opentitle, false, false, 5);
            boxSchedule.PackStart(cmbOpenHour, false, false, 5);
            boxSchedule.PackStart(cmbOpenMinutes, false, false, 5);
            // PackEnd places widgets from the right edge inward, so the row ends with close label,
            // close hour, close minutes, mirroring the opening group on the left.
            boxSchedule.PackEnd(cmbCloseMinutes, false, false, 5);
            boxSchedule.PackEnd(cmbCloseHour, false, false, 5);
            boxSchedule.PackEnd(closetitle, false, false, 5);

            boundBody.PackStart(boxSchedule, false, false, 5);

            boxContainer.PackStart(boundBody, true, true, 0);

            ebContainer.Add(boxContainer);
            // Child widgets stay hidden until shown, so this makes the whole tree visible at once.
            ShowAll();
        }

        private void CmbCloseMinutes_Changed(object sender, EventArgs e)
        {
            // Each handler rebuilds the DateTime from the combo index and the other stored
            // component; the index is used as the minute or hour directly because entry i holds
            // value i.
            _closingTime = new DateTime(1900, 1, 1, _closingTime.Hour, (sender as ComboBoxXD).Active, 0);
        }

        private void CmbOpenMinutes_Changed(object sender, EventArgs e)
        {
            _openingTime = new DateTime(1900, 1, 1, _openingTime.Hour, (sender as ComboBoxXD).Active, 0);
        }

        private void CmbCloseHour_Changed(object sender, EventArgs e)
        {
            _closingTime = new DateTime(1900, 1, 1, (sender as ComboBoxXD).Active, _closingTime.Minute, 0);
        }

        private void CmbOpenHour_Changed(object sender, EventArgs e)
        {
            _openingTime = new DateTime(1900, 1, 1, (sender as ComboBoxXD).Active, _openingTime.Minute, 0);
        }

        /// <summary>
        /// Applies the toggled box to _schedule. When all seven boxes are ticked, the value becomes
        /// exactly AllDays and any other bits it held are dropped. Otherwise only the sender's bit,
        /// found by widget Name, is set or cleared; for example, from AllDays, unticking Friday
        /// leaves AllDays without FRIDAY.
        /// </summary>
        void ChkToggled(object sender, EventArgs e)
        {
            if (AllActive())
            {
                _schedule = AllDays;
                return;
            }

            // Only the block whose name matches the sender changes a bit.
            if ((sender as CheckButton).Name == chkMonday.Name)
            {
                if (chkMonday.Active)
                    _schedule |= AirMenuSchedule.MONDAY;
                else
                    _schedule &= ~AirMenuSchedule.MONDAY;
            }

            if ((sender as CheckButton).Name == chkTuesday.Name)
            {
                if (chkTuesday.Active)
                    _schedule |= AirMenuSchedule.TUESDAY;
                else
                    _schedule &= ~AirMenuSchedule.TUESDAY;
            }

            if ((sender as CheckButton).Name == chkWednesday.Name)
            {
                if (chkWednesday.Active)
                    _schedule |= AirMenuSchedule.WEDNESDAY;
                else
                    _schedule &= ~AirMenuSchedule.WEDNESDAY;
            }

            if ((sender as CheckButton).Name == chkThursday.Name)
            {
                if (chkThursday.Active)
                    _schedule |= AirMenuSchedule.THURSDAY;
                else
                    _schedule &= ~AirMenuSchedule.THURSDAY;
            }

            if ((sender as CheckButton).Name == chkFriday.Name)
            {
                if (chkFriday.Active)
                    _schedule |= AirMenuSchedule.FRIDAY;
                else
                    _schedule &= ~AirMenuSchedule.FRIDAY;
            }

            if ((sender as CheckButton).Name == chkSaturday.Name)
            {
                if (chkSaturday.Active)
                    _schedule |= AirMenuSchedule.SATURDAY;
                else
                    _schedule &= ~AirMenuSchedule.SATURDAY;
            }

            if ((sender as CheckButton).Name == chkSunday.Name)
            {
                if (chkSunday.Active)
                    _schedule |= AirMenuSchedule.SUNDAY;
                else
                    _schedule &= ~AirMenuSchedule.SUNDAY;
            }
        }

        /// <summary>
        /// True only when every one of the seven day boxes is ticked.
        /// </summary>
        bool AllActive()
        {
            return chkMonday.Active && chkTuesday.Active && chkWednesday.Active && chkThursday.Active
                && chkFriday.Active && chkSaturday.Active && chkSunday.Active;
        }
    }
}
