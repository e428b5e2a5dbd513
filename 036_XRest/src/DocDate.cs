/*
 * A modal, undecorated dialog for picking a date, seeded with the session date, which stores the
 * outcome in Value. Accept stores the chosen calendar day combined with the current time of day.
 * The no-date button stores DateTime.MinValue, which callers can test for. Each button then
 * destroys the dialog.
 */
using System;

using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class DocDate : Dialog
    {
        public DateTime Value { get; set; }
        public DocDate(string title, Window parent, DialogFlags flags, params object[] button_data) :
             base(title, parent, flags, button_data)
        {            
            this.Title = title;

            // A dialog holds a single child, so the built-in content box is removed to make room
            // for the Fixed layout added at the end of the constructor.
            this.Remove(VBox);
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterAlways;
            this.SetSizeRequest(320, 200);
            this.AllowGrow = false;
            this.Modal = true;
            this.Parent = parent;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            Fixed background =new Fixed();

            background.BorderWidth = 15;
            SkinUtilsUI.Background.SetFixedBackgroundColor(background,320,200);

            Label lblDate = new Label(Language.Translate(10151));
            lblDate.SetSizeRequest(296,25);
            lblDate.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont(lblDate,false,SkinUtilsUI.Font.FontSize.H2);

            XDctrDateCalendarWT calendar = new XDctrDateCalendarWT();
            // The calendar opens on the session date, not on today's date.
            calendar.Value = GlobalVars.GlobalXConfigBE.SessionDate;
            calendar.SetSizeRequest(180,45);

            XDctrButtonWT btnNoDate = new XDctrButtonWT(ButtonType.NoDate);
            btnNoDate.HeightRequest = 45;
            btnNoDate.BorderWidth = 5;
            XDctrButtonWT btnSet = new XDctrButtonWT(ButtonType.Accept);
            btnSet.HeightRequest = 45;
            btnSet.BorderWidth = 10;

            background.Put(lblDate, 0, 20);
            background.Put(calendar, 50, 50);

            HButtonBox hboxButton = new HButtonBox();
            hboxButton.Layout = ButtonBoxStyle.Spread;
            hboxButton.Add(btnNoDate);
            hboxButton.Add(btnSet);
            hboxButton.SetSizeRequest(300 , 50);
            
            background.Put(hboxButton, 0, 120);

            this.Add(background);
            this.ShowAll();

            //Events
            btnNoDate.Clicked += delegate
            {
                Respond(ResponseType.Cancel);
                // DateTime.MinValue is the marker for "no date", paired with the Cancel response.
                this.Value =DateTime.MinValue;
                this.Destroy();
            };
            btnSet.Clicked += delegate
            {
                Respond(ResponseType.Accept);
                // Keeps the day from the calendar but takes the hour, minute and second from the
                // clock at the moment of clicking. The value round-trips through a yyyy-MM-dd
                // HH:mm:ss string that Convert.ToDateTime parses with the current culture.
                string date = calendar.Value.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss");
                this.Value = Convert.ToDateTime(date);
                this.Destroy();
            };
            
        }

    }
}
