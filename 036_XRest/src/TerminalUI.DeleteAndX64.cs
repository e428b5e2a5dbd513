/*
 * Handles the button and checkbox events of the terminal settings window: deleting the terminal
 * whose id is in the form after a yes/no question, closing, opening the advanced window and
 * picking an external program. Three helpers turn a record id into its list position. The toggle
 * handlers enable or disable dependent controls to match their checkbox.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using Gdk;

namespace XRest
{
	public partial class TerminalUI : Gtk.Window
	{
		protected void OnButtonDeleteClicked(XDctrButtonWT sender)
		{
			// Fetches the terminal again by the id field instead of using the cached one; if no
			// record is found, the handler quietly stops.
			_terminal = _terminalProvider.Get(Convert.ToInt32(txtTerminalId.Value));
			if (_terminal == null) { return; }
			if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(4106)) == MessageDG.MessageResponse.No) { return; }
			try {
				this._terminalProvider.Delete(_terminal);
				// The deleted entity is swapped for a new empty one and the form is cleared; if
				// any step throws, the exception is only logged.
				_terminal = new TerminalBE();
				ClearAll();
			}
			catch (Exception ex) { Log.Write(ex); }
		}

		protected void OnButtonCloseClicked(XDctrButtonWT sender)
		{
			OnDeleteEvent(this, null);
			KeyboardMapper.RefreshComandList();
		}

		/// <summary>
		/// Linear search: if id 7 sits at position 2, this returns 2; an unknown id gives -1.
		/// </summary>
		private int GetSerieComboIndex(int id)
		{
			for (int i = 0; i < _listDocSeries.Count; i++)
			{
				if (_listDocSeries[i].Id == id) { return i; }
			}
			return -1;
		}

		private int GetDocTypeComboIndex(int id)
		{
			for (int i = 0; i < _listDocType.Count; i++)
			{
				if (_listDocType[i].Id == id) { return i; }
			}
			return -1;
		}

		private int GetCurrencyIndex(int id)
		{
			// A null currency list gives -1, the same as no match.
			if (GlobalVars.GlobalCurrencyList != null)
			{
				for (var i = 0; i < GlobalVars.GlobalCurrencyList.Count; i++)
				{
					if (GlobalVars.GlobalCurrencyList[i].Id == id) { return i; }
				}
			}
			return -1;
		}

		protected void OnChkX64Toggled(object sender, EventArgs e)
		{
			// Setting Active to false here fires this handler again, which then takes the branch
			// that disables the controls.
			if (SolroMex.IsActiveProtectionExpired && chkX64.Active)
			{
				X64Controls.Sensitive = false;
				chkX64.Active = false;
				MessageDG.ShowInfo(this, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage(null));
				return;
			}

			if (chkX64.Active) {X64Controls.Sensitive = true;}
			else { X64Controls.Sensitive = false; }
		}

		protected void HandleChkDirectBarcodehandleToggled(object sender, EventArgs e)
		{
			if (chkDirectBarcode.Active) {
				chkHideBCInput.Sensitive = true;
				chkAltBarcode.Sensitive = true;
			} else {
				// Unchecking direct barcode also unchecks the dependent options, so none of them
				// stays on.
				chkHideBCInput.Sensitive = false;
				chkHideBCInput.Active = false;
				chkAltBarcode.Sensitive = false;
				chkAltBarcode.Active = false;
			}
		}

		protected void OnButtonX64AdvancedClicked(XDctrButtonWT sender)
		{
			// The advanced window gets parentWindow as its parent, because this window is
			// destroyed before that one is shown.
			var nextWindow = new X64UI(parentWindow);
			this.Destroy();
			nextWindow.ShowAll();
		}

		protected void OnButtonExternalApplicationClicked(XDctrButtonWT sender)
		{
			FileChooserDialog dialog = new FileChooserDialog(
				Language.Translate(4107),
				null,
				FileChooserAction.Open
			);
			dialog.Modal = true;
			dialog.TransientFor = this;
			dialog.TypeHint = WindowTypeHint.Dialog;
			dialog.AddButton(Gtk.Stock.Cancel, ResponseType.Cancel);
			dialog.AddButton(Gtk.Stock.Open, ResponseType.Ok);
			// Only .exe, .com and .bat files can be chosen; the path is copied only on OK, and the
			// dialog is destroyed either way.
			dialog.Filter = new FileFilter();
			dialog.Filter.AddPattern("*.exe");
			dialog.Filter.AddPattern("*.com");
			dialog.Filter.AddPattern("*.bat");
			dialog.SelectMultiple = false;

			if (dialog.Run() == (int)ResponseType.Ok)
			{
				txtExternalApplication.Text = dialog.Filename.ToString();
			}
			dialog.Destroy();
		}
	}
}
