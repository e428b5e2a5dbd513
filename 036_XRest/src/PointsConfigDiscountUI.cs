/*
 * Shows a modal window for editing the list of points-to-discount tiers stored in
 * PointSystemSettings. The constructor loads the settings through ConfigProvider, and MyBuild then
 * lays out a grid bound to ConfigDiscountList, two numeric entries and the buttons. Save validates
 * the new pair, appends it, sorts the list by Points, persists it and reloads it. Delete removes
 * the selected row, sorts, persists and reloads in the same way. After either change the grid is
 * refreshed with ModifyList, and focus events remember the active entry so the keyboard button can
 * fill it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using Autofac;
using NLog;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Action = Gtk.Action;

namespace XRest
{
	public class PointsConfigDiscountUI : Gtk.Window
	{
		/// <summary>
		/// Set by ActivateKeyboard when a supported widget gains focus and read by OpenKeyboard; it
		/// stays null until an entry is focused, and the keyboard button then does nothing.
		/// </summary>
		private object currentFocusedObject;
		int formWidth = ViewUtils.scale(500);
		int formHeight = ViewUtils.scaleHeight(400);
		private Gtk.Window _parentWindow;

		Gtk.VBox mainVBox;
		Gtk.Fixed fix;
		DataGridList<PointsConfigDiscount> dataGridList;
		RalnoRa.Data.ConfigProvider _configProvider;
		PointSystemSettings _pointsControl;

		Gtk.Label labelTitle;
		Gtk.Label labelPoints;
		EntryXD entryPoints;
		Gtk.Label labelValue;
		EntryXD entryValue;

		XDctrButtonWT buttonKeyboard;
		XDctrButtonWT buttonSave;
		XDctrButtonWT buttonDelete;
		XDctrButtonWT buttonClose;

		public PointsConfigDiscountUI (Gtk.Window parentWindow) : base (Gtk.WindowType.Toplevel)
		{
			_parentWindow = parentWindow;
			_configProvider = new RalnoRa.Data.ConfigProvider ();
			_pointsControl = new PointSystemSettings();
			// Get fills _pointsControl in place; the list can still be null afterwards, so it is
			// replaced with an empty list that the grid, Validate and the handlers can call Count
			// and Add on.
			_configProvider.Get (_pointsControl);

			if (_pointsControl.ConfigDiscountList == null) {
				_pointsControl.ConfigDiscountList = new List<PointsConfigDiscount> ();
			}

			MyBuild ();
		}

		private void MyBuild ()
		{
			this.Name = "XRest.PointsConfigDiscountUI";
			Title = Language.Translate (44229);
			TypeHint = Gdk.WindowTypeHint.Utility;
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			Modal = true;
			Decorated = false;
			this.BorderWidth = 3;
			this.Resizable = false;
			this.AllowGrow = false;
			this.TransientFor = _parentWindow;
			this.WidthRequest = formWidth;
			this.HeightRequest = formHeight;

			//Fixed
			fix = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix,formWidth,formHeight);
			this.Add (fix);

			//mainVBox
			mainVBox = new VBox ();
			mainVBox.Spacing = 6;
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight (15);
			mainVBox.HeightRequest = formHeight;
			mainVBox.WidthRequest = formWidth;

			// Label Title
			labelTitle = new Label(Language.Translate(44242));
			SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
			mainVBox.PackStart(labelTitle, false, true, 6);

			// List
			dataGridList = new DataGridList<PointsConfigDiscount>(
				_pointsControl.ConfigDiscountList,
				new []
				{
					Language.Translate(34972) + ",Points,right,200",
					Language.Translate(35331) + ",Value,right,200" 
				});
			// Delete removes ConfigDiscountList at SelectedRow, so the grid rows must stay in the
			// same order as the list; every change re-sorts the list and passes it back through
			// ModifyList.
			dataGridList.RowActivated += OnDataGridListRowActivated;
			mainVBox.PackStart(dataGridList, true, true, 6);

			// Points
			HBox boxHour = new HBox();
			labelPoints = new Label(Language.Translate(34972) + ":");
			labelPoints.WidthRequest = 70;
			labelPoints.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(labelPoints, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			boxHour.PackStart(labelPoints, false, false, 6);

			entryPoints = new EntryXD();
			entryPoints.Format = EntryXD.FormatType.Integer;
			entryPoints.WidthRequest = 100;
			// Focusing either entry records it as the target for the on-screen keyboard.
			entryPoints.FocusInEvent += ActivateKeyboard;
			boxHour.PackStart(entryPoints, false, true, 6);

			labelValue = new Label(Language.Translate(35331) + ":");
			labelValue.WidthRequest = 70;
			labelValue.Xalign = 0;
			SkinUtilsUI.Font.SetLabelFont(labelValue, false, SkinUtilsUI.Font.FontSize.Paragraph1);
			boxHour.PackStart(labelValue, false, false, 6);

			entryValue = new EntryXD();
			entryValue.Format = EntryXD.FormatType.Decimal;
			entryValue.WidthRequest = 100;
			entryValue.FocusInEvent += ActivateKeyboard;
			boxHour.PackStart(entryValue, false, true, 6);

			mainVBox.PackStart(boxHour, false, false, 6);

			// Buttons
			HBox hboxButtons = new HBox();

			buttonKeyboard = new XDctrButtonWT(ButtonType.Keyboard);
			buttonKeyboard.Clicked += OpenKeyboard;
			hboxButtons.PackStart(buttonKeyboard, false, false, 6);

			hboxButtons.PackStart(new Fixed(), true, false, 6);

			buttonDelete = new XDctrButtonWT(ButtonType.Cancel);
			// Delete stays disabled until a row is activated, and the delete handler disables it
			// again after each use.
			buttonDelete.Sensitive = false;
			buttonDelete.ButtonClicked += OnButtonDeleteClicked;
			hboxButtons.PackStart(buttonDelete, false, false, 6);

			buttonClose = new XDctrButtonWT(ButtonType.Close);
			buttonClose.ButtonClicked += delegate {
				this.Destroy();
			};
			hboxButtons.PackStart(buttonClose, false, false, 6);

			buttonSave = new XDctrButtonWT(ButtonType.Save);
			buttonSave.ButtonClicked += OnButtonSaveClicked;
			hboxButtons.PackStart(buttonSave, false, false, 6);

			mainVBox.PackStart(hboxButtons, false, false, 6);

			fix.Put (mainVBox, 0, 0);

			// Both entries start at zero, which Validate rejects, so pressing Save without typing
			// shows the warning.
			this.entryPoints.Text = "0";
			this.entryValue.Text = "0";
		}

		protected void OnButtonDeleteClicked(object sender, EventArgs args)
		{
			// A negative SelectedRow means nothing is selected: the list is left untouched, but
			// the grid is still refreshed and Delete is disabled.
			if(dataGridList.SelectedRow >= 0) {
				_pointsControl.ConfigDiscountList.RemoveAt(dataGridList.SelectedRow);
				// Sorting keeps the tiers ascending by Points; calling Get after Save reloads the
				// stored settings so _pointsControl matches what was persisted.
				_pointsControl.ConfigDiscountList = _pointsControl.ConfigDiscountList.OrderBy(o => o.Points).ToList();
				_configProvider.Save(_pointsControl);
				_configProvider.Get(_pointsControl);
			}
			dataGridList.ModifyList(_pointsControl.ConfigDiscountList);
			buttonDelete.Sensitive = false;
		}

		protected void OnButtonSaveClicked(object sender, EventArgs args)
		{
			// Validate shows its own warning on failure, so this method only has to stop here.
			if (!Validate())
			{
				return;
			}

			// The new tier is appended and then sorted into place, so the stored list stays
			// ordered by Points.
			_pointsControl.ConfigDiscountList.Add(new PointsConfigDiscount() { Points = entryPoints.GetDecimal(), Value = entryValue.GetDecimal() });
			_pointsControl.ConfigDiscountList = _pointsControl.ConfigDiscountList.OrderBy(o => o.Points).ToList();

			_configProvider.Save(_pointsControl);
			_configProvider.Get(_pointsControl);

			// The entries are reset so the next tier starts from zero.
			this.entryPoints.Text = "0";
			this.entryValue.Text = "0";
			dataGridList.ModifyList(_pointsControl.ConfigDiscountList);
		}

		/// <summary>
		/// Values must be positive, Points must be unique, and Value must rise strictly with
		/// Points, checked only against the new tier's neighbours. Example: with (100,5) and
		/// (300,15), a new (200,10) lands at index 1 and passes because 5&lt;10&lt;15, while
		/// (200,20) fails because 20 is not below 15.
		/// </summary>
		public bool Validate()
		{
			if(entryPoints.GetInteger() <= 0 || entryValue.GetDecimal() <= 0)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44252));
				return false;
			}

			// The check runs on a copy, so a rejected tier never reaches the real list.
			var listTmp = new List<PointsConfigDiscount>();

			for(int i = 0; i < _pointsControl.ConfigDiscountList.Count; i++)
			{
				listTmp.Add(_pointsControl.ConfigDiscountList[i]);
			}

			PointsConfigDiscount _configDiscount = new PointsConfigDiscount();
			_configDiscount.Points = entryPoints.GetDecimal();
			_configDiscount.Value = entryValue.GetDecimal();

			listTmp.Add(_configDiscount);
			listTmp = listTmp.OrderBy(x => x.Points).ToList();

			// ReferenceEquals finds the new object itself, even when an existing tier has equal
			// values.
			var indexAdded = listTmp.FindIndex(x => ReferenceEquals(x, _configDiscount));

			// A duplicate Points value shows the same message as an ordering violation.
			if(listTmp.Count(x => x.Points == _configDiscount.Points) > 1)
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44253));
				return false;
			}

			// When the new tier is first, its Value must be below the next tier's.
			if(indexAdded == 0 && listTmp.Count >= 2)
			{
				if(listTmp[indexAdded].Value < listTmp[indexAdded + 1].Value)
				{
					return true;
				}
				else
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44253));
					return false;
				}
			}
			else if(indexAdded > 0 && indexAdded < listTmp.Count - 1)
			{
				// When the new tier falls between two others, its Value must lie strictly between
				// theirs.
				if(listTmp[indexAdded - 1].Value < listTmp[indexAdded].Value && listTmp[indexAdded].Value < listTmp[indexAdded + 1].Value)
				{
					return true;
				}
				else
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44253));
					return false;
				}
			}
			else if(indexAdded == listTmp.Count -1 && listTmp.Count >= 2) // IF LASTITEM
			{
				// When the new tier is last, its Value must exceed the previous one.
				if(listTmp[indexAdded - 1].Value < listTmp[indexAdded].Value)
				{
					return true;
				}
				else
				{
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44253));
					return false;
				}
			}
			// Only an empty existing list reaches this line, and a single tier always passes.
			return true;
		}

		void OnDataGridListRowActivated(object o, RowActivatedArgs args)
		{
			var selectedIndex = dataGridList.SelectedRow;

			// Delete is enabled only while the grid reports a selected row.
			if(selectedIndex >= 0)
			{
				buttonDelete.Sensitive = true;
			}
			else
			{
				buttonDelete.Sensitive = false;
			}
		}

		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
			// The button is disabled first and re-enabled only if the sender's exact type (a
			// subclass does not count) is one of the three checked types and it has focus.
			buttonKeyboard.Sensitive = false;

			if(sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
			{
				currentFocusedObject = sender;
				buttonKeyboard.Sensitive = true;
			}
			if(sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
			{
				currentFocusedObject = sender;
				buttonKeyboard.Sensitive = true;
			}
			if(sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				currentFocusedObject = sender;
				buttonKeyboard.Sensitive = true;
			}
		}

		protected void OpenKeyboard(XDctrButtonWT sender)
		{
			if(currentFocusedObject != null)
			{
				// Verifica se o objeto clicado é uma string, numerica ou alfanumerica.
				if(currentFocusedObject.GetType() == typeof(EntryXD))
				{
					var entryXD = currentFocusedObject as EntryXD;

					// Text-format entries open the full keyboard, which receives the entry by
					// reference.
					if(entryXD.Format == EntryXD.FormatType.Text)
					{
						EntryXD entryXD1 = currentFocusedObject as EntryXD;

						new KeyboardWT(this, ref entryXD1, false);
						this.ShowAll();
					}
					else
					{
						// Integer and Decimal entries, which both entries here are, use the
						// numeric keypad; the result of Run is cast to decimal and written back as
						// the entry's text.
						var XDctrNumericKeyboard = new XDctrNumericKeyboardWT (this, "", false, "");
						var value = (decimal)XDctrNumericKeyboard.Run ();
						entryXD.Text = value.ToString ();
					}
				}
				else if(currentFocusedObject.GetType() == typeof(TextView))
				{
					var textView = currentFocusedObject as TextView;
					// A focused TextView also gets the full keyboard, set modal over this window.
					new KeyboardWT(this, ref textView, false, true).Modal = true;
				}
			}
		}
	}
}
