/*
 * Shows a Gtk report window that lists command execution log entries filtered by a date range, an
 * optional terminal and an optional user. Build lays out two date pickers and two combos, each
 * combo holding a translated leading item followed by one entry per terminal or employee from the
 * global lists. Every change to a date or combo calls Load, which fetches all entries from the
 * provider, filters them in memory and replaces the grid's list. The delete button asks for
 * confirmation, then deletes through the provider using the initial date and reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Gtk;

namespace XRest
{
	public class FunctionLogReportUI : CommonFormUI
	{
		#region Declarations
		private XDctrListView<CommandExecutionLog> _grid;
		private XDctrDateCalendarWT _initialDate;
		private XDctrDateCalendarWT _finalDate;
		/// <summary>
		/// Combo index 0 is the leading item, and index i &gt; 0 maps to the global list at i - 1,
		/// so combo order must match that list's order.
		/// </summary>
		private ComboBox _terminalCombo;
		private ComboBox _userCombo;

		#endregion
		#region Constructor
		public FunctionLogReportUI(Gtk.Window parentForm)
			: base(parentForm, 1024, 768, Language.Translate((int)39942), String.Empty)
		{
			Initialize(FormType.ExitOnlyForm, true);

			XDctrButtonWT newButton = new XDctrButtonWT(ButtonType.EXCEL);
			newButton.Clicked += ExportXLS_Clicked;

			XDctrButtonWT printButton = new XDctrButtonWT(ButtonType.EXCEL);
			printButton.Clicked += Print_Clicked;

			// Build must run before Load, because Load reads the date widgets and combos that
			// Build creates.
			Build();
			Load();
		}
		#endregion

		#region Widget Events
		private void Build()
		{
			VBox content = new VBox();

			HBox center = new HBox();

			_initialDate = new XDctrDateCalendarWT();
			_initialDate.HeightRequest = 45;
			// The default range runs from the first day of the current month through today.
			_initialDate.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);

			_finalDate = new XDctrDateCalendarWT();
			_finalDate.Value = DateTime.Now;

			VBox terminalHbox = new VBox();
			Label terminalLabel = GetNewLabel(Language.Translate((int)1100), 120, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			_terminalCombo = GetNewCombo(120, true);
			_terminalCombo.AppendText(Language.Translate((int)14412));
			for (int i = 0; i < GlobalVars.GlobalListTerminals.Count; i++)
			{
				_terminalCombo.AppendText(GlobalVars.GlobalListTerminals[i].Id.ToString() + "-" + GlobalVars.GlobalListTerminals[i].Description);
			}
			_terminalCombo.Active = 0;
			terminalHbox.PackStart(terminalLabel, false, false, 1);
			terminalHbox.PackStart(_terminalCombo, false, false, 1);

			VBox userBox = new VBox();
			Label userLabel = GetNewLabel(Language.Translate((int)30008), 120, 0f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			_userCombo = GetNewCombo(120, true);
			_userCombo.AppendText(Language.Translate((int)14412));
			for (int i = 0; i < GlobalVars.GlobalListEmployee.Count; i++)
			{
				_userCombo.AppendText(GlobalVars.GlobalListEmployee[i].Id.ToString() + "-" + GlobalVars.GlobalListEmployee[i].Name);
			}
			_userCombo.Active = 0;
			userBox.PackStart(userLabel, false, false, 1);
			userBox.PackStart(_userCombo, false, false, 1);

			XDctrButtonWT deleteButton = new XDctrButtonWT(ButtonType.DELETE);
			deleteButton.Text = string.Empty;
			deleteButton.Clicked += ClearButton_Clicked;

			// These handlers are attached after Active is set to 0, so the initial selections do
			// not trigger Load; the constructor calls it once instead.
			_userCombo.Changed += Combo_Changed;
			_terminalCombo.Changed += Combo_Changed;
			_initialDate.ValueChanged += Date_ValueChanged;
			_finalDate.ValueChanged += Date_ValueChanged;

			_grid = new XDctrListView<CommandExecutionLog>(new List<CommandExecutionLog>(),
																		new string[]
																		{
																			"UserId,UserId,Right",
																			"CommandId,CommandId,Left",
																			"ViewId,ViewId,Left",
																			"Terminal,Terminal,Left",
																			"OSDate,OSDate,Left"
																		});
			_grid.Sortable = true;

			center.PackStart(_initialDate, false, false, 5);
			center.PackStart(_finalDate, false, false, 5);
			center.PackStart(terminalHbox, false, true, 2);
			center.PackStart(userBox, false, true, 2);
			center.PackEnd(deleteButton, false, false, 5);

			content.PackStart(center, false, true, 5);
			content.PackStart(_grid, true, true, 5);

			Content.Add(content);
			ShowAll();
		}

		private void ClearButton_Clicked(XDctrButtonWT button)
		{
			// The prompt shows the initial date as yyyy-MM-dd, and only a Yes answer deletes
			// anything.
			if (MessageDG.ShowQuestionYesNo(this, Language.Translate((int)32275), Language.Translate((int)42833) + " " + _initialDate.Value.ToString("yyyy-MM-dd") + ".\n" + Language.Translate((int)38234)) == MessageDG.MessageResponse.Yes)
			{
				// Only the initial date is passed; the final date and the terminal and user
				// selections do not affect the deletion.
				new RalnoRa.Data.CommandExecutionLogProvider().DeleteAll(_initialDate.Value);

				this.Load();
			}
		}

		private void Date_ValueChanged(XDctrDateCalendarWT sender, DateTime date)
		{
			this.Load();
		}

		private void Combo_Changed(object sender, EventArgs e)
		{
			this.Load();
		}
		#endregion

		#region Methods
		private void Load()
		{
			DateTime initialDate = _initialDate.Value;
			DateTime finalDate = _finalDate.Value;

			// Zero means no terminal filter; for example, Active 3 gives
			// GlobalListTerminals[2].Id, while Active 0 or -1 (nothing selected) leaves it at 0.
			int terminal = 0;
			if (_terminalCombo.Active > 0)
			{
				terminal = GlobalVars.GlobalListTerminals[_terminalCombo.Active - 1].Id;
			}

			int user = 0;
			if (_userCombo.Active > 0)
			{
				user = GlobalVars.GlobalListEmployee[_userCombo.Active - 1].Id;
			}

			// The full log is loaded on every call, and all filtering below happens in memory.
			List<CommandExecutionLog> basedata = new RalnoRa.Data.CommandExecutionLogProvider().GetAll();
			// Four branches cover each mix of the terminal and user filters, and an Id of 0 or
			// less counts as no filter. Dates are compared by .Date, so the time of day is ignored
			// and both ends are inclusive. An initial date after the final date yields an empty
			// list.
			if (terminal > 0)
			{
				if (user > 0)
				{
					basedata = basedata.Where(x => (x.OSDate.Date >= initialDate.Date && x.OSDate.Date <= finalDate.Date && x.Terminal == terminal && x.UserId == user)).ToList();
				}
				else
				{
					basedata = basedata.Where(x => (x.OSDate.Date >= initialDate.Date && x.OSDate.Date <= finalDate.Date && x.Terminal == terminal)).ToList();
				}
			}
			else if (user > 0)
			{
				basedata = basedata.Where(x => (x.OSDate.Date >= initialDate.Date && x.OSDate.Date <= finalDate.Date && x.UserId == user)).ToList();
			}
			else
			{
				basedata = basedata.Where(x => (x.OSDate.Date >= initialDate.Date && x.OSDate.Date <= finalDate.Date)).ToList();
			}

			_grid.ModifyList(basedata);
		}

		private void Print_Clicked(XDctrButtonWT button)
		{
		}

		private void ExportXLS_Clicked(XDctrButtonWT button)
		{
		}
		#endregion
	}
}
