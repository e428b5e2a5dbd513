using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using WTK = Gtk;

namespace XRest
{
	/// <summary>
	/// Classe interna d creação e exibição de janelas de dialogo
	/// </summary>
	public class OptionsMessageDG : WTK.Dialog
	{
		WTK.VBox _mainVBox;
		WTK.Fixed _bgFixe;
		List<MessageOption> _allOptions;
		MessageOption _defaultOptionSelected;
		List<ButtonXD> _allToggleButtons;
		/// <summary>
		/// All height values below feed a manual window-height sum in Request, so they must match
		/// the padding given to PackStart.
		/// </summary>
		readonly int _mainVBoxBorderWidth = ViewUtils.scaleHeight(15);
		readonly int _mainVBoxSpacing = 10;
		readonly int _titleLabelHeight = ViewUtils.scaleHeight(20);
		readonly int _mainButtonsHBoxHeight = ViewUtils.scaleHeight(45);
		int _windowWidth = 600;


		/// <summary>
		/// Initializes a new instance of the <see cref="OptionsMessageDG"/> class.
		/// </summary>
		public OptionsMessageDG () : base("", WidgetUtil.GetActiveWindow(), WTK.DialogFlags.Modal)
		{
			// The stock dialog VBox is removed so a Fixed with a painted background can hold the
			// content instead.
			Remove (this.VBox);
			Modal = true;
			Decorated = false;
			WindowPosition = WTK.WindowPosition.CenterAlways;

			_bgFixe = new WTK.Fixed ();
			Add (_bgFixe);

			_mainVBox = new WTK.VBox (false, _mainVBoxSpacing);

			_mainVBox.BorderWidth = (uint)_mainVBoxBorderWidth;
		}

		/// <summary>
		/// Requests the specified title.
		/// </summary>
		/// <param name="allowCancel">Allow cancel.</param>
		/// <param name="title">Title.</param>
		/// <param name="caption">Caption.</param>
		/// <param name="message">Message.</param>
		/// <param name="options">Options.</param>
		/// <param name="selected">Selected option.</param>
		public bool Request (bool allowCancel, string title, string caption, string message, List<MessageOption> options, MessageOption selected)
		{
			Title = title;
			_allOptions = options;
			_defaultOptionSelected = selected;

			// Se não existir largura setada, então definimos um valor padrão
			int windowWidth = (_windowWidth > 0) ? _windowWidth : 400;

			
			// The starting height is the top and bottom border. Each block below then adds its own
			// height, so changing a PackStart padding means changing the matching addition.
			int windowHeight = _mainVBoxBorderWidth + _mainVBoxBorderWidth;

			#region Area do título e botões de rádio X e Y

			if (!String.IsNullOrEmpty (Title)) 
			{

				WTK.Label lbTitle = new WTK.Label(Title) {
					HeightRequest = _titleLabelHeight
				};

				SkinUtilsUI.Font.SetLabelsFont (new WTK.Label[]{lbTitle}, true, SkinUtilsUI.Font.FontSize.H1, false);

				_mainVBox.PackStart (lbTitle, false, false, 20);

				// Label height plus 20 padding on each side.
				windowHeight += _titleLabelHeight + 40;

				_mainVBox.PackStart (new WTK.HSeparator (), false, true, 6);

				// This reuses the title label height for the separator, plus 6 padding on each
				// side.
				windowHeight += _titleLabelHeight + 12;
			}

			if (!String.IsNullOrEmpty (caption))
			{
				WTK.Label lbCaption = new WTK.Label(caption) {
					HeightRequest = _titleLabelHeight,
					Xalign = 0
				};

				SkinUtilsUI.Font.SetLabelsFont (new WTK.Label[]{lbCaption}, true, SkinUtilsUI.Font.FontSize.H2, false);

				_mainVBox.PackStart (lbCaption, false, false, 10);

				windowHeight += (_titleLabelHeight + 20);
			}

			if (!String.IsNullOrEmpty (message))
			{
				WTK.Label lbMessage = new WTK.Label(message) {
					HeightRequest = _titleLabelHeight,
					Xalign = 0
				};

				SkinUtilsUI.Font.SetLabelsFont (new WTK.Label[]{lbMessage}, true, SkinUtilsUI.Font.FontSize.H2, false);

				_mainVBox.PackStart (lbMessage, false, false, 10);

				windowHeight += (_titleLabelHeight + 20);
			}



			// A null options list shows no option buttons, but OK still stays blocked until
			// SelectedOption is set.
			if (_allOptions != null)
			{

				// Definimos a quantidade de linhas de mensagem e acrescentamos ao tamanho da janela
				int linha = 0;
	

				_allToggleButtons = new List<ButtonXD> ();
				foreach (MessageOption opt in _allOptions) {

					ButtonXD button = new ButtonXD ();
					button.Name = "btOption_" + linha;
					button.IsToggleButton = true;
					// The label is Pango markup, so the option text is escaped before it is inserted.
					button.Label = "<span  weight=\"bold\">" + System.Security.SecurityElement.Escape (opt.Option) + "</span>\n" + System.Security.SecurityElement.Escape (opt.Description);
					button.LabelJustify = WTK.Justification.Left;
					button.Tag = opt;
					button.SetSizeRequest (560,70);
					button.Clicked += HandleButtonOptionClicked;
					// The preselected option is marked and also set as SelectedOption, so OK
					// accepts it without a further click.
					if (selected != null && selected == opt) {
						button.ToggleValue = true;
						SelectedOption = opt;
					}

					_allToggleButtons.Add (button);

					_mainVBox.PackStart (button, false, false, 0);

					// Aumenta o tamanho da janela
					linha += 1;
					// Each 70-pixel button adds 100 to the height estimate.
					windowHeight += 100;
				}
			}
			#endregion

			#region Área dos botões OK e Cancelar

			WTK.HBox main_hbox = new WTK.HBox (false, 6);
			main_hbox.HeightRequest = _mainButtonsHBoxHeight;

			_mainVBox.PackEnd (main_hbox, false, false, 0);

			XDctrButtonWT _btOk = new XDctrButtonWT (ButtonType.Confirm);
			_btOk.Clicked += OnButtonOkClicked;

			main_hbox.PackEnd (_btOk, false, false, 0);

			if (allowCancel) {
				XDctrButtonWT _btCancel = new XDctrButtonWT (ButtonType.Cancel);
				_btCancel.Clicked += OnButtonCancelClicked;

				main_hbox.PackEnd (_btCancel, false, false, 0);
			}

			windowHeight += _mainButtonsHBoxHeight;
			#endregion

			SetSizeRequest (windowWidth, windowHeight);

			_mainVBox.SetSizeRequest (windowWidth, windowHeight);

			SkinUtilsUI.Background.SetFixedBackgroundColor (_bgFixe, windowWidth, windowHeight);

			_bgFixe.Put (_mainVBox, 0, 0);

			ShowAll ();

			// Blocks until Respond is called. Returns true only when OK was accepted with an
			// option chosen.
			return Run () == (int)WTK.ResponseType.Ok;
		}


		void HandleButtonOptionClicked (ButtonXD button)
		{
			// Clearing every toggle first keeps exactly one option pressed at a time.
			this.ResetAllToggleButtons ();

			SelectedOption = (MessageOption)button.Tag;
			button.ToggleValue = true;
		}

		void ResetAllToggleButtons ()
		{
			if (_allToggleButtons != null) {
				foreach (ButtonXD tb in _allToggleButtons) {
					tb.ToggleValue = false;
				}
			}
		}

		/// <summary>
		/// Raises the button ok clicked event.
		/// </summary>
		/// <param name="button">Button.</param>
		void OnButtonOkClicked (XDctrButtonWT button)
		{
			// OK is refused until an option has been clicked.
			if (SelectedOption == null)
			{
				MessageDispatcher.Show (Language.Translate (40457), Language.Translate (32275));
				return;
			}
			this.Respond (WTK.ResponseType.Ok);
			Destroy ();
			Dispose ();
		}

		/// <summary>
		/// Raises the button cancel clicked event.
		/// </summary>
		/// <param name="button">Button.</param>
		void OnButtonCancelClicked (XDctrButtonWT button)
		{
			this.Respond (WTK.ResponseType.Cancel);
			Destroy ();
			Dispose ();
		}

		public MessageOption SelectedOption {
			get;
			set;
		}
	}
}
