/*
 * Shows cashier log records in a modal, borderless dialog scaled from a 1024x768 base. The
 * constructor loads every record through the cashier log provider, then builds the layout: a fixed
 * container holding a vertical box with a filterable list of the records above a bottom row with a
 * close button. Clicking close destroys and then disposes the window.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Gdk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace XRest
{
	public class CXLogReportDG : Gtk.Window
	{

		Fixed _mainFixed;
		XDctrButtonWT exitButton;

		XDctrListFilter<CXLogBE> LogGridList;

		List<CXLogBE> DocList;
		Gtk.Window _parent;

		public CXLogReportDG(Gtk.Window parent) : base(Gtk.WindowType.Toplevel)
		{
			this._parent = parent;

			// If loading or building throws, the exception is written to the console and the log,
			// and the constructor still returns normally.
			try
			{

				DocList = 
					new RalnoRa.Data.Providers.CashierLogProvider()
					.GetAll();				

				this.MyBuild();

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				RalnoRa.Utils.Log.Write(ex);
			}


		}

		void MyBuild()
		{

			this.Decorated = false;

			this.WidthRequest = ViewUtils.scale(1024);
			this.HeightRequest = ViewUtils.scaleHeight(768);

			// Trim and ToUpper make the match ignore spacing and case, so " fullscreen " also
			// switches to full screen.
			if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
			{
				Fullscreen();
			}

			this.WindowPosition = WindowPosition.CenterAlways;
			this.Modal = true;
			this.TypeHint = WindowTypeHint.Dialog;
			// Setting TransientFor ties the dialog to the parent window passed to the constructor.
			this.TransientFor = this._parent;

			_mainFixed = new Fixed();
			this.Add(_mainFixed);


			SkinUtilsUI.Background.SetFixedBackgroundColor(_mainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));


			VBox insideVBox = new VBox();
			insideVBox.BorderWidth = 10;
			insideVBox.WidthRequest = ViewUtils.scale(1024);
			insideVBox.HeightRequest = ViewUtils.scaleHeight(768);

			_mainFixed.Put(insideVBox, 0, 0);

			// Each entry is a caption, a name and an alignment, separated by commas; only the
			// first caption is a literal rather than translated.
			string[] pHeader = new string[]
			{
				"ID,CashierAccountSessionId,right ",
				Language.Translate(4333) + ",MovTerminal,right",
				Language.Translate(10151) + ",DateHolder,left",
				Language.Translate(10152) + ",Time,left",
				Language.Translate(6006) + ",CloseUser,right",
				Language.Translate(10169) + ",CXMovs,right",
				Language.Translate(10167) + ",Sales,right",
				Language.Translate(5051) + ",Declared,right",
				Language.Translate(5052) + ",Difference,right"
			};			

			LogGridList = new XDctrListFilter<CXLogBE>(this, DocList, pHeader);
			// 954x668 is smaller than the 1024x768 box, leaving space for the border and the
			// bottom button row.
			LogGridList.Width = RalnoRa.Utils.ViewUtils.scale (954);
			LogGridList.Height = RalnoRa.Utils.ViewUtils.scaleHeight (668);
			LogGridList.DataGridList.SetTextFont("Arial 18");
			insideVBox.PackStart(LogGridList, true, true, 5);

			this.exitButton = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
			exitButton.Clicked += delegate
			{
				this.Destroy();
				this.Dispose();
			};

			HBox bottomhbox = new HBox();
			bottomhbox.PackEnd(exitButton, false, false, 5);

			insideVBox.PackEnd(bottomhbox, false, true, 0);

		}

	}
}
