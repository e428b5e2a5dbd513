/*
 * Part of the menu configuration window that opens an on-screen keyboard for the focused widget
 * and builds and fills the groupable-line controls. Keyboard_Clicked picks a text or numeric
 * keyboard from the focused widget's type. The helpers add a check-button row, place a spacer in
 * the table and set eight check buttons from ListController.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.GC.Reports;
using static RalnoRa.Utils.Localization;
using Table = Gtk.Table;

namespace XRest
{
	public partial class MenuConfigDG: Gtk.Window 
	{
		void Keyboard_Clicked(XDctrButtonWT button)
		{
			if (this.Focus != null)
			{
				// GetType() is compared exactly, so a subclass of any listed widget type matches
				// no branch and gets no keyboard.
				if (this.Focus.GetType() == typeof(EntryXD))
				{
					EntryXD entry = this.Focus as EntryXD;

					if (entry.Format == EntryXD.FormatType.Text)
					{
						EntryXD entryKeyBoard = this.Focus as EntryXD;
						new KeyboardWT(this, ref entryKeyBoard, true);
					}
					else
					{
						// Any format other than Text uses the numeric keyboard, and its Run result
						// is written back as text using current-culture formatting.
						XDctrNumericKeyboardWT numericKeyboardWt =
						new XDctrNumericKeyboardWT(this, "", false, "");

						Decimal result = (Decimal)numericKeyboardWt.Run();
						entry.Text = result.ToString();
					}
				}
				else if (this.Focus.GetType() == typeof(Gtk.TextView))
				{
					TextView txtView = this.Focus as TextView;
					KeyboardWT keyboard = new KeyboardWT(this, ref txtView, true, true);
					keyboard.Modal = true;
				}
				else if (this.Focus.GetType() == typeof(Gtk.Entry))
				{
					Gtk.Entry entryKeyBoard = this.Focus as Gtk.Entry;
					new KeyboardWT(this, ref entryKeyBoard, true, true);
				}
				else if (this.Focus.GetType() == typeof(Gtk.SpinButton))
				{
					SpinButton spin = this.Focus as SpinButton;
					XDctrNumericKeyboardWT numericKeyboardWt =
						new XDctrNumericKeyboardWT(this, "", false, "");
					// The numeric result goes straight into the spin button's Value with no range
					// check here.
					var result = numericKeyboardWt.Run();
					spin.Value = result;
				}
			}
		}

		/// <summary>
		/// Packs a check button and its translated label into one 23-pixel row without expand or
		/// fill, and returns the check button so the caller can keep it.
		/// </summary>
		Gtk.CheckButton CreateGroupableLineCheckButton(Gtk.Box box)
		{
			Gtk.HBox hboxGroupable1 = new Gtk.HBox();
			Gtk.CheckButton checkBtn = new Gtk.CheckButton();
			hboxGroupable1.PackStart(checkBtn, false, false, 0);
			Gtk.Label txtLinha = new Gtk.Label();
			txtLinha.Text = Language.Translate(46564);
			hboxGroupable1.PackStart(txtLinha, false, false, 2);
			hboxGroupable1.HeightRequest = 23;
			box.PackStart(hboxGroupable1, false, false, 0);
			return checkBtn;
		}

		void AddDummieAtTable(Table table)
		{
			Dummie dummiesList = new Dummie();
			dummiesList.HeightRequest = 5;
			table.Add(dummiesList);
			// The child record is only reachable after Add, so the attach options are set
			// afterwards.
			Table.TableChild dummieChild = (Table.TableChild)table[dummiesList];
			dummieChild.BottomAttach = ((uint)(6));
			dummieChild.TopAttach = ((uint)(6));
			dummieChild.XOptions = Gtk.AttachOptions.Fill;
			dummieChild.YOptions = Gtk.AttachOptions.Fill;
		}

		void FillCheckButtonGroupable()
		{
			// A button is active when at least one groupable entry has that level, so levels
			// outside 1 to 8 affect no button.
			checkButtonGroupable1.Active = ListController.Exists(x => x.IsGroupable && x.LineLevel == 1);
			checkButtonGroupable2.Active = ListController.Exists(x => x.IsGroupable && x.LineLevel == 2);
			checkButtonGroupable3.Active = ListController.Exists(x => x.IsGroupable && x.LineLevel == 3);
			checkButtonGroupable4.Active = ListController.Exists(x => x.IsGroupable && x.LineLevel == 4);
			checkButtonGroupable5.Active = ListController.Exists(x => x.IsGroupable && x.LineLevel == 5);
			checkButtonGroupable6.Active = ListController.Exists(x => x.IsGroupable && x.LineLevel == 6);
			checkButtonGroupable7.Active = ListController.Exists(x => x.IsGroupable && x.LineLevel == 7);
			checkButtonGroupable8.Active = ListController.Exists(x => x.IsGroupable && x.LineLevel == 8);
		}
	}
}
