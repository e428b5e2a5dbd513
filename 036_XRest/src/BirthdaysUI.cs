/*
 * Shows a modal, undecorated window listing the entities whose birthday falls between today and a
 * set number of days ahead, with a close button and, under one condition, a button to send SMS to
 * everyone listed. The constructor clamps the day count, builds the widgets in MyBuild and then
 * calls FillValues, which must come after MyBuild because it writes into dataGridList. FillValues
 * queries Entities, builds one Entity per row with a computed Age, and replaces the grid's list
 * with the result.
 */
using System;
using Gtk;
using System.Collections.Generic;
using System.Data ;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Data.Providers;

using GCP = RalnoRa.Utils.ViewUtils;

namespace XRest
{
	public  class BirthdaysUI : Gtk.Window
	{
        int formWidth = GCP.scale(1024);
        int formHeight = GCP.scaleHeight(768);
        
        Window _parentWindow;
        /// <summary>
        /// Length of the lookahead window in days, from 1 to 364 once the constructor's check has
        /// run.
        /// </summary>
        int _numberDays;
        
		Fixed fix;
		VBox mainVBox;
		Label labelTitle;

        XDctrButtonWT buttonSms;
        XDctrButtonWT buttonClose;

        XDctrListView<Entity> dataGridList;
        
        public BirthdaysUI (Window parentWindow, int numberDays) : base (Gtk.WindowType.Toplevel)
		{
            // Out-of-range counts fall back to a week: 0, -3 or 400 all become 7, while 30 is kept
            // as given.
            if (numberDays <= 0 || numberDays >= 365)
                numberDays = 7;

            _numberDays = numberDays;

            _parentWindow = parentWindow;

			MyBuild ();
			FillValues();
        }


		void MyBuild()
		{
			this.Name = "XRest.PointsConfigEditUI";
			this.Title = "PointsConfigEditUI";
            this.TypeHint = Gdk.WindowTypeHint.Utility;
			
			this.WindowPosition = WindowPosition.CenterAlways;
			this.Modal =  true;
			this.Decorated = false;
			this.BorderWidth = 3;
			this.Resizable =  	false;
			this.AllowGrow = false;
			this.TransientFor = _parentWindow;
			
			this.WidthRequest = formWidth;
			this.HeightRequest = formHeight;
			
			fix = new Fixed();
			// The Fixed gets a background at the full form size and holds the whole layout, with
			// mainVBox placed at 0,0 at the end of MyBuild.
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
			Add(fix);
			
			mainVBox = new VBox();
			mainVBox.Spacing= 6;
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
			mainVBox.HeightRequest = formHeight;
			mainVBox.WidthRequest = formWidth;
			
			//Título
			labelTitle = new Label(Language.Translate(43421));
            SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
			mainVBox.PackStart(labelTitle, false, true, 6);
			
            // Cria a grid
            var labels = new string[] 
            {
                Language.Translate(14404) + ",KeyId,left",
                Language.Translate(20001) + ",Name,left",
                Language.Translate(10151) + ",DateOfBirth,left",
                Language.Translate(38205) + ",Age,right",
                Language.Translate(31270) + ",Phone1,left",
                Language.Translate(31271) + ",Phone2,left",
                Language.Translate(31272) + ",MobilePhone1,left",
                Language.Translate(31273) + ",MobilePhone2,left",
                Language.Translate(31258) + ",ContactPhone,left",
                Language.Translate(31276) + ",Email1,left"
            };

			// Each labels entry joins a translated header, an Entity member name and an alignment
			// with commas; Age is not selected by the query and is filled in FillValues.
			dataGridList = new XDctrListView<Entity>(new List<Entity>(), labels);
            dataGridList.Sortable = true;
            dataGridList.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);

            // Formatters
            var foramtters = new Dictionary<int, string>();
            // Index 2 in labels is DateOfBirth, so that column shows the year, month and day with
            // no time part.
            foramtters.Add(2, "{0:yyyy-MM-dd}");

            dataGridList.SetColumnsFormat(foramtters);
			
			mainVBox.PackStart(dataGridList, true, true, 6);
			
            // Buttons
            var hboxBotoes = new HBox();

			buttonClose = new XDctrButtonWT(ButtonType.Exit); 
            // Closing only destroys this window; nothing is passed back to the parent.
            buttonClose.ButtonClicked += (sender, args) => Destroy();

            buttonSms = new XDctrButtonWT ();
            buttonSms.Image = ResourceManagerUtil.GetPixbuf ("32x32.xd_sms.png");
            buttonSms.ButtonClicked += (sender, args) =>
            {
                // The SMS window gets the whole displayed list and opens only when that list holds
                // at least one entity.
                if (dataGridList.ObjectList != null && dataGridList.ObjectList.Count > 0)
                    new SmsSendUI<Entity>(this, dataGridList.ObjectList);
            };

            var user = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);

            // The SMS button is always created but is packed only when SolroMex.ClientCountryCode
            // is 351 and an employee is found for GlobalVars.GlobalEmployeeNumber.
            if (SolroMex.ClientCountryCode == 351 && user != null)
                hboxBotoes.PackStart(buttonSms, false, false, 6);


            hboxBotoes.PackEnd(buttonClose, false, false, 6);

            mainVBox.PackEnd(hboxBotoes, false, false, 6);


			fix.Put(mainVBox, 0, 0);
			
			this.ShowAll ();
		}

		public void FillValues()
		{
			try 
			{
                // Birthdays are compared by moving month and day into the leap year 2000, which ignores the
                // birth year. Because the window end is today plus N days, a window that crosses
                // New Year rolls into 2001, so birthdays are also checked in 2001. The day count is
                // an int, so splicing it into the SQL text adds only digits.
                DataTable dt = Db.CurrentDatabase.GetDataTable(@"
					SELECT 
					    KeyId, Name, DateOfBirth,
                        Phone1, Phone2, MobilePhone1, MobilePhone2, ContactPhone, Email1
					FROM
					    Entities
					WHERE
					    (DATE(CONCAT('2000-', MONTH(DateOfBirth), '-', DAY(DateOfBirth))) 
					    BETWEEN 
					    DATE(CONCAT('2000-', MONTH(NOW()), '-', DAY(NOW())))
					    AND
					    DATE_ADD(DATE(CONCAT('2000-', MONTH(NOW()), '-', DAY(NOW()))),INTERVAL <<DAYS>> DAY)
					    OR
					    DATE(CONCAT('2001-', MONTH(DateOfBirth), '-', DAY(DateOfBirth))) 
					    BETWEEN 
					    DATE(CONCAT('2000-', MONTH(NOW()), '-', DAY(NOW())))
					    AND
					    DATE_ADD(DATE(CONCAT('2000-', MONTH(NOW()), '-', DAY(NOW()))),INTERVAL <<DAYS>> DAY))
					ORDER BY DateOfBirth;
				".Replace("<<DAYS>>", _numberDays.ToString()));

                // Rows arrive ordered by full birth date including the year, so older entities
                // come first rather than the nearest upcoming birthday.
                var ents = new List<Entity>();
                Entity ent = null;

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ent = new Entity();
                    ent.KeyId = dt.Rows[i]["KeyId"].ToString();
                    ent.Name = dt.Rows[i]["Name"].ToString();
                    // A NULL DateOfBirth makes MONTH and DAY NULL, so both BETWEEN tests fail and
                    // such rows never reach this conversion.
                    ent.DateOfBirth = Convert.ToDateTime(dt.Rows[i]["DateOfBirth"]);
                    // Age is the current year minus the birth year, the age reached on this year's
                    // birthday, whether or not that day has passed. For 29 February the last day
                    // of February in the current year is used, so a non-leap year builds the 28th
                    // instead of throwing; someone born 30 years before the current year gets 30.
                    ent.Age = (ent.DateOfBirth.Month == 2 && ent.DateOfBirth.Day == 29 ? (new DateTime(DateTime.Now.Year, ent.DateOfBirth.Month, DateTime.DaysInMonth(DateTime.Now.Year, ent.DateOfBirth.Month)).Year - ent.DateOfBirth.Year) : (new DateTime(DateTime.Now.Year, ent.DateOfBirth.Month, ent.DateOfBirth.Day).Year - ent.DateOfBirth.Year));
                    ent.Phone1 = dt.Rows[i]["Phone1"].ToString();
                    ent.Phone2 = dt.Rows[i]["Phone2"].ToString();
                    ent.MobilePhone1 = dt.Rows[i]["MobilePhone1"].ToString();
                    ent.MobilePhone2 = dt.Rows[i]["MobilePhone2"].ToString();
                    ent.ContactPhone = dt.Rows[i]["ContactPhone"].ToString();
                    ent.Email1 = dt.Rows[i]["Email1"].ToString();

                    ents.Add(ent);
				}

                // ModifyList swaps in the new list; if anything above throws, the grid keeps its
                // previous contents and the message below is shown.
                dataGridList.ModifyList(ents);

			}
			catch (Exception ex) 
			{
				MessageDG.ShowExclamation (this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(43433));
				Log.Write(ex);
			}	
        }    
    }
}
