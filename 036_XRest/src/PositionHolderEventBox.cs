/*
 * A GTK event box stands for one table at one half-hour slot in a reservation grid and shows a
 * free or a full image. Setting State swaps the image inside the Fixed container and rebinds the
 * click handler. A click on an empty slot opens a new-reservation dialog for that table, using the
 * date selected on the window's calendar. A click on a full slot shows the stored reservation's
 * details.
 */
using Gtk;
using System;
using RalnoRa.Entities;

namespace XRest
{
    public class PositionHolderEventBox : EventBox
    {
        public enum PositionHolderEventBoxState
        {
            EMPTY, FULL
        }

        PositionHolderEventBoxState state;

        public ReservationBE ReservationBE;

        int tableNumber;

        /// <summary>
        /// Half-hour slot index: an even value means the whole hour value/2, and an odd value means
        /// half past (int)(value/2).
        /// </summary>
        int hour;

        Image stateEmptyImage;

        Image stateFullImage;

        Fixed fxd;

        TableReservationDG window;

        public int Hour
        {
            get => hour;
            set => hour = value;
        }

        public PositionHolderEventBoxState State 
        { 
            get => state; 
            set 
            {
                if(value == PositionHolderEventBoxState.EMPTY)
                {
                    fxd.Remove(stateFullImage);
                    fxd.HideAll();

                    fxd.Add(stateEmptyImage);
                    fxd.ShowAll();
                    
                    // Both handlers are removed before one is added, so setting State repeatedly
                    // never leaves two subscriptions; removing a handler that is not attached does
                    // nothing.
                    ButtonPressEvent -= FullBoxClicked;
                    ButtonPressEvent -= EmptyBoxClicked;
                    ButtonPressEvent += EmptyBoxClicked;
                }
                else
                {
                    fxd.Remove(stateEmptyImage);
                    fxd.HideAll();

                    fxd.Add(stateFullImage);
                    fxd.ShowAll();

                    ButtonPressEvent -= EmptyBoxClicked;
                    ButtonPressEvent -= FullBoxClicked;
                    ButtonPressEvent += FullBoxClicked;
                }

                state = value;
            }
        }

        private void FullBoxClicked(object o, ButtonPressEventArgs args)
        {
            window.ShowInfoDlg(ReservationBE);
        }

        private void EmptyBoxClicked(object o, ButtonPressEventArgs args)
        {
            DateTime hour;

            // Worked values: 27 gives 13:30, 48 gives 00:00 and 49 gives 00:30, because a result
            // of 24 wraps to midnight.
            if (this.hour % 2 == 0)
            {
                if((int)(this.hour/2) == 24)
                    hour = new DateTime(1990, 1, 1, 0, 0, 0);
                else
                    hour = new DateTime(1990, 1, 1, (int)(this.hour / 2), 0, 0);
            }
            else
            {
                if(this.hour/2.0 == 24.5)
                    hour = new DateTime(1990, 1, 1, 0, 30, 0);
                else
                    hour = new DateTime(1990, 1, 1, (int)(this.hour / 2), 30, 0);
            }

            var calendar = window.getMainCalendar();

            // The GTK calendar month is zero-based, hence the +1; the 1990 value only carries the
            // hour and minute.
            DateTime dt = new DateTime(calendar.Year, calendar.Month + 1, calendar.Day, hour.Hour, hour.Minute, 0);

            MakeReservationDG makeReservationDG = new MakeReservationDG(window,tableNumber, dt);
            makeReservationDG.ShowAll();
        }

        public int TableNumber
        {
            get => tableNumber;
            set => tableNumber = value;
        }

        public TableReservationDG Window
        {
            get => window;
            set => window = value;
        }

        public PositionHolderEventBox(TableReservationDG window, PositionHolderEventBoxState state, int tableNumber, int hour): base()
        {
            this.window = window;

            this.tableNumber = tableNumber;

            stateEmptyImage = new Image(window.FreeImagePixbuf);
            stateFullImage = new Image(window.FullImagePixbuf);
            
            this.hour = hour;

            fxd = new Fixed();

            fxd.Add(stateEmptyImage);

            this.Add(fxd);

            // Runs after fxd and both images exist, because the setter uses them.
            State = state;

            // The box still receives button presses but paints no background of its own.
            VisibleWindow = false;

            WidthRequest = RalnoRa.Utils.ViewUtils.scale(110);

            HeightRequest = RalnoRa.Utils.ViewUtils.scaleHeight(35);

            stateEmptyImage.Visible = false;
            stateEmptyImage.Hide();
        }

        public override void Destroy()
        {
            // Clears both images, including the one not currently shown, before the base teardown.
            stateEmptyImage.Clear();
            stateFullImage.Clear();
            stateEmptyImage.Dispose();
            stateFullImage.Dispose();
            base.Destroy();
        }
    }
}
