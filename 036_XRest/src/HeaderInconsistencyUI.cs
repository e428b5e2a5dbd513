/*
 * Shows a borderless modal dialog that warns about a header inconsistency in the first document of
 * the list it is given. The dialog offers three ways out. The fix button asks FixCountersManager
 * whether counters can be corrected automatically and, if so, runs its scripts and closes. The
 * support button passes the same warning text to SupportUtil. The ignore button simply closes the
 * dialog.
 */
using System;
using System.Collections.Generic;
using GLib;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using Window = Gtk.Window;

namespace XRest
{
	public class HeaderInconsistencyUI: Window
	{
		#region Inicialização

		private VBox mainVBox;
		private XDctrButtonWT soportButton;
		private XDctrButtonWT fixCountersButton;
		private XDctrButtonWT ignoreButton;
		private List<Tuple<string, string>> _documentList;
		private int windowWidth = ViewUtils.scale(500);
		private int windowHeight = ViewUtils.scaleHeight(310);

		/// <summary>
		/// documentList must hold at least one tuple, because MyBuild and the support handler both
		/// read index 0; an empty list throws when MyBuild runs. TransientFor together with Modal
		/// keeps the dialog above the parent window and blocks input to the parent while it is
		/// open.
		/// </summary>
		public HeaderInconsistencyUI(Window parent, List<Tuple<string,string>> documentList):base(WindowType.Toplevel)
		{
			_documentList = documentList;
			Decorated = false;
			WindowPosition = WindowPosition.CenterAlways;
			TypeHint = Gdk.WindowTypeHint.Dialog;
			TransientFor = parent;
			Modal = true;
			Title = Language.Translate(38504);
			
			// MyBuild runs last because the heading label copies Title, which must already be set.
			MyBuild();
		}
		
		#endregion
		
		#region metodos
		
		private void MyBuild()
		{
			Fixed f = new Fixed();
				
			SkinUtilsUI.Background.SetFixedBackgroundColor(f, windowWidth, windowHeight);
			Add(f);

			mainVBox = new VBox(false, 5) {BorderWidth = 10};
			mainVBox.SetSizeRequest(windowWidth, windowHeight);

			f.Put(mainVBox, 0,0);
			
			Label lblPrincipal = new Label(Title);
			SkinUtilsUI.Font.SetLabelFont(lblPrincipal, false, SkinUtilsUI.Font.FontSize.H1);
			lblPrincipal.ModifyFg(StateType.Normal, new Gdk.Color(255, 0, 0));
			
			mainVBox.PackStart(lblPrincipal, false, true, 0);
			
			Label lblMessage = new Label();
			// Item2 fills placeholder {0} and Item1 fills {1}. Only the first tuple is shown, even
			// when the list holds more than one.
			lblMessage.LabelProp = String.Format(Language.Translate(38508), _documentList[0].Item2, _documentList[0].Item1);
			lblMessage.Wrap = true;
			lblMessage.LineWrap = true;
			lblMessage.LineWrapMode = Pango.WrapMode.Word;
			
			// Requesting a width 50 pixels below the window width makes word wrapping break lines
			// inside the dialog instead of widening it.
			lblMessage.WidthRequest = windowWidth - 50;
			
			SkinUtilsUI.Font.SetLabelFont(lblMessage, false, SkinUtilsUI.Font.FontSize.H3);

			mainVBox.PackStart(lblMessage, false, true, 0);

			HBox buttonsBox = new HBox(false, 5) {BorderWidth = 10};
			// PackEnd fills the box from the right edge, so the first button packed sits
			// rightmost. From left to right the row reads ignore, fix counters, support.
			mainVBox.PackEnd(buttonsBox, false, true, 0);
			
			soportButton = new XDctrButtonWT();
			soportButton.Text = Language.Translate(38507);
			soportButton.HeightRequest = ViewUtils.scaleHeight(45);
			soportButton.ButtonClicked += SoportButtonButtonClicked;
			buttonsBox.PackEnd(soportButton, false, false, 0);

			fixCountersButton = new XDctrButtonWT();
			fixCountersButton.Text =  Language.Translate(38506);
			fixCountersButton.HeightRequest = ViewUtils.scaleHeight(45);
			fixCountersButton.ButtonClicked += FixCountersButtonButtonClicked;
			buttonsBox.PackEnd(fixCountersButton, false, false, 0);

			ignoreButton = new XDctrButtonWT();
			ignoreButton.HeightRequest = ViewUtils.scaleHeight(45);
			ignoreButton.Text = Language.Translate(38505);
			ignoreButton.ButtonClicked += IgnoreButtonButtonClicked;
			buttonsBox.PackEnd(ignoreButton, false, false, 0);		
		}

		private void FixCountersButtonButtonClicked(object sender, EventArgs args)
		{
			FixCountersManager manager = new FixCountersManager();
			
			// When automatic correction is not possible, the dialog stays open and only the fix
			// button is disabled. The user can still choose support or ignore, but cannot retry
			// the fix.
			if (manager.CanAutomaticRectifyCounters()){
				manager.RunScripts();
				MessageDG.ShowInfo(this, Language.Translate(62), Language.Translate(38509));
				// Destroy closes the window and Dispose releases it. The ignore handler ends the
				// dialog with the same pair of calls.
				Destroy();
				Dispose();
			} else {
				MessageDG.ShowInfo(this, Language.Translate(38504), Language.Translate(38510));
				fixCountersButton.Sensitive = false;
			}
		}

		private void IgnoreButtonButtonClicked(object sender, EventArgs args)
		{
			Destroy();
			Dispose();
		}

		private void SoportButtonButtonClicked(object sender, EventArgs args)
		{
			// The support request carries the same formatted message as the label. The SupportUtil
			// instance is not kept in any field.
			new SupportUtil(this, String.Format(Language.Translate(38508), this._documentList[0].Item2, this._documentList[0].Item1), null);
		}
		#endregion
	}
}
