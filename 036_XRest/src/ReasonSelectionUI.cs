/*
 * Shows a modal OK/Cancel form that lists the given reasons as radio buttons, optionally with a
 * free-text description entry, and hands the chosen reason back through the constructor's out
 * parameter. The constructor builds, shows and runs the form, then reads _selectedReason. The
 * radio handlers set that field, the OK override validates and keeps it, and the Exit override
 * clears it to null. With a null or empty list no controls are built, nothing can set the field,
 * and the out value is always null.
 */
using System.Collections.Generic;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class ReasonSelectionUI : CommonFormUI
	{
		private List<Reason> _reasons;
		private Reason _selectedReason;
		private bool _hasDescription;

		private EntryXD _description;
		private Label _error;

		public ReasonSelectionUI(Window parent, string title, List<Reason> reasons, out Reason reason, int width = 600, int height = 500)
			: base(parent, width, height, title.Trim(), title)
		{
			_reasons = reasons;

			TypeHint = Gdk.WindowTypeHint.Dialog;
			Initialize(FormType.OkCancelForm, true);

			if (_reasons?.Count > 0)
			{
				// The description row is shown when at least one reason in the list allows a
				// description, not only when the selected one does.
				_hasDescription = _reasons.Exists(x => x.CanHaveDescription);
				MyBuild();
			}

			ShowAll();
			Run();

			reason = _selectedReason;
		}

		private void MyBuild()
		{
			VBox vbox = new VBox();
			List<XDctrRadioButton> radios = new List<XDctrRadioButton>();
			// Each lambda captures its own loop variable, so activating a radio stores the
			// matching reason and clears any earlier error text.
			foreach (Reason reason in _reasons)
			{
				XDctrRadioButton radio = new XDctrRadioButton($"{reason.Id} - {reason.Motive}", radios);
				radio.HeightRequest = ViewUtils.scaleHeight(35);
				radio.ModifyFont(FontDescription.FromString("Sans 11"));

				radio.ActiveChanged += (a, b) =>
				{
					if (radio.Active)
					{
						_selectedReason = reason;
						_error.Text = string.Empty;
					}
				};
				vbox.PackStart(radio, false, false, 0);
			}

			HBox hbox = new HBox();
			hbox.PackStart(new ScrolledWindow()
			{
				WidthRequest = (int)(_formWidth / 1.3),
				CanFocus = true,
				Name = "ScroolBarLarge",
				ShadowType = ShadowType.None,
				Child = new Viewport()
				{
					Child = vbox,
					ShadowType = ShadowType.None
				}
			}, true, false, 0);
			Content.PackStart(hbox);

			_error = GetNewLabel("", -1, 0.5f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			SkinUtilsUI.Font.SetLabelFontColor(_error, "Red");

			if (_hasDescription)
			{
				HBox hbox2 = new HBox();
				hbox2.PackStart(GetNewLabel(Language.Translate(70), -1, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 0);
				hbox2.PackStart(_error, true, true, 0);
				Content.PackStart(hbox2, false, true, 5);

				//limit 255 caso seja Brazil
				this._description = GetNewEntryText("", -1, (SolroMex.ClientCountryCode == 55) ? 255 : 50, true);
				this._description.HeightRequest = ViewUtils.scaleHeight(45);
				this._description.ModifyFont(FontDescription.FromString("Sans 14"));
				this._description.Changed += (a, b) => { _error.Text = string.Empty; };
				Content.PackStart(_description, false, true, 0);
			}
			else
			{
				Content.PackStart(new Dummie(), false, false, 2);
				Content.PackStart(_error, false, true, 0);
			}

			// This runs last because the ActiveChanged handlers write to _error, which exists only
			// from this point on. The radios list holds at least one entry, since MyBuild runs
			// only for a non-empty list.
			radios[0].Active = true;
		}

		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			if (_selectedReason == null)
			{
				if (_error != null)
					_error.Text = Language.Translate(45708);
				return;
			}

			// A description made only of whitespace counts as missing.
			if (_selectedReason.MandatoryDescription && string.IsNullOrWhiteSpace(this._description?.Text))
			{
				_error.Text = Language.Translate(45709);
				return;
			}

			// Writes onto the Reason object taken from the caller's list, then closes through the
			// base Exit handler so that the override below does not clear the selection.
			this._selectedReason.Description = this._description?.Text;
			base.FormButtonExit_Clicked(button);
		}

		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			_selectedReason = null;
			base.FormButtonExit_Clicked(button);
		}
	}
}
