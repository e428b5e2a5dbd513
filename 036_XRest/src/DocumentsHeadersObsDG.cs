/*
 * Shows a modal dialog for editing a text observation tied to one board number, kept in the
 * InvoiceObs field of that board's SaleZoneAreaObjectBE record. The constructor loads the record,
 * prefills the text view with the passed parameter, and lets a non-empty stored observation
 * replace it. Saving updates the existing record or creates a new one with default fields, copies
 * the text into the static Observation, then responds Accept and destroys the dialog. Close and
 * window deletion respond Cancel.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Framework;
using Gdk;
using RalnoRa.Data;

namespace XRest
{
	public class DocumentsHeadersObsDG : Dialog
	{
		#region Serialization

		/// <summary>
		/// Static, so it is shared by all instances; the constructor resets it to empty, and it is
		/// set only after a save call returns without throwing.
		/// </summary>
		public static string Observation
		{
			get;
			set;
		}

		#endregion Serialization

		#region Const Vars

		SaleZoneAreaObjectBE saleZoneAreaObject;
		int _boardNumber;
		Fixed _mainFix;
		VBox _mainVbox;
		HBox _hBoxButton;
		Label _labelTitle;
		TextView _textView;
		string _parameter;

		#endregion Const Vars

		#region Costructor

		public DocumentsHeadersObsDG(Gtk.Window parent, int boardNumber, String param) : base()
		{
			Decorated = false;
			Modal = true;
			TransientFor = parent;
			TypeHint = WindowTypeHint.Dialog;
			WindowPosition = Gtk.WindowPosition.CenterAlways;

			Observation = string.Empty;

			SetSizeRequest(ViewUtils.scale(400), ViewUtils.scaleHeight(300));

			_mainFix = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(_mainFix, ViewUtils.scale(400), ViewUtils.scaleHeight(300));

			_mainVbox = new VBox();
			_hBoxButton = new HBox();

			// Label Principal
			_labelTitle = new Label(Language.Translate(12238));
			_labelTitle.Xalign = 0;
			_mainVbox.PackStart(_labelTitle, true, true, 2);
			SkinUtilsUI.Font.SetLabelFont(_labelTitle, true, SkinUtilsUI.Font.FontSize.H1);
			Title = Language.Translate(12237);

			_textView = new TextView();
			_textView.SetSizeRequest(ViewUtils.scale(380), ViewUtils.scaleHeight(200));
			_mainVbox.PackStart(_textView, true, true, 2);

			XDctrButtonWT bt_keyboard = new XDctrButtonWT(ButtonType.Keyboard);
			bt_keyboard.HeightRequest = ViewUtils.scaleHeight(45);

			XDctrButtonWT bt_confirm = new XDctrButtonWT(ButtonType.Accept);
			bt_confirm.HeightRequest = ViewUtils.scaleHeight(45);

			XDctrButtonWT bt_close = new XDctrButtonWT(ButtonType.Close);
			bt_close.HeightRequest = ViewUtils.scaleHeight(45);

			_hBoxButton.PackStart(bt_keyboard, false, false, 2);
			EventBox space = new EventBox();
			space.VisibleWindow = false;
			_hBoxButton.PackStart(space, true, true, 2);
			_hBoxButton.PackStart(bt_close, false, false, 2);
			_hBoxButton.PackStart(bt_confirm, false, false, 2);

			_mainVbox.PackStart(_hBoxButton, true, true, 2);

			_mainFix.Put(_mainVbox, 10, 5);

			_parameter = param;
			_boardNumber = boardNumber;

			// May return null when the board has no record; both the prefill and the save check
			// for that.
			saleZoneAreaObject = SaleZoneAreaObjectBO.GetInstance().DbSelect(boardNumber);

			if (!string.IsNullOrEmpty(_parameter))
			{
				_textView.Buffer.Text = _parameter;
			}

			// A stored observation takes precedence over the passed parameter.
			if (saleZoneAreaObject != null && !string.IsNullOrEmpty(saleZoneAreaObject.InvoiceObs))
			{
				_textView.Buffer.Text = saleZoneAreaObject.InvoiceObs;
			}

			bt_keyboard.Clicked += OpenKeyboard;
			bt_close.Clicked += OnButtonCloseClicked;
			bt_confirm.Clicked += OnButtonSaveClicked;

			VBox.Add(_mainFix);
			ShowAll();

			DeleteEvent += OnDeleteEvent;
		}

		#endregion Costructor

		#region On Buttons

		protected void OnButtonSaveClicked (object sender)
		{
			try
			{
				var Data = new SaleZoneAreaObjectProvider();

				if (saleZoneAreaObject != null)
				{
					saleZoneAreaObject.InvoiceObs = _textView.Buffer.Text;
					// An existing record is saved with false as the last argument; a new one,
					// further down, with true.
					DataOperationsManager.Save<SaleZoneAreaObjectBE, int>(Data, saleZoneAreaObject, false);

					Observation = _textView.Buffer.Text;
				}
				else
				{
					// New records get area id 1, the board number as both id and description, Free
					// status, zero total, this terminal and customer key "0".
					saleZoneAreaObject = new SaleZoneAreaObjectBE();
					saleZoneAreaObject.Id = _boardNumber;
					saleZoneAreaObject.SaleZoneAreaId = 1;
					saleZoneAreaObject.Description = _boardNumber.ToString();
					saleZoneAreaObject.Status = Convert.ToInt32(BoardStatus.Free);
					saleZoneAreaObject.Total = 0;
					saleZoneAreaObject.Terminal = IniFile.Terminal;
					saleZoneAreaObject.InvoiceObs = _textView.Buffer.Text;
                    saleZoneAreaObject.CustomerKeyId = "0";

					DataOperationsManager.Save<SaleZoneAreaObjectBE, int>(Data, saleZoneAreaObject, true);

					Observation = _textView.Buffer.Text;
				}
			}
			catch (Exception exc)
			{
				Log.Write(exc);
			}
			finally
			{
				// Runs even when the save threw and was logged, so the caller always gets Accept
				// from this button.
				Respond (ResponseType.Accept);
				this.Destroy ();
			}
		}

		protected void OnButtonCloseClicked (XDctrButtonWT sender)
		{
			// Passes null arguments, which OnDeleteEvent never reads.
			OnDeleteEvent (this, null);
		}

		protected void OnDeleteEvent (object o, DeleteEventArgs args)
		{
			Respond (ResponseType.Cancel);
			this.Destroy ();
		}

		#endregion On Buttons

		#region Keyboard

		private void OpenKeyboard(XDctrButtonWT sender)
		{
			// The text view is passed by ref so the keyboard edits its contents; the keyboard is
			// made modal after it is created.
			KeyboardWT keyboard = new KeyboardWT(this, ref _textView, false, true);
			keyboard.Modal = true;
		}

		#endregion
	}
}
