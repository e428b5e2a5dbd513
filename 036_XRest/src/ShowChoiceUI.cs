/*
 * Shows a modal, borderless window that lists one row per caller-supplied entry. Each row has a
 * status icon, a name and a 'Configurar' button that runs the entry's action and then closes the
 * window. The icon is a tick when VerifyConfigIsActive finds the entry's name in _configStatus,
 * ConfigProvider loads that config, and the config is Active. In every other case it shows a
 * cross. The window closes when it loses focus, when the exit button is pressed, or after any
 * configure action.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Pango;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.AnotaAi;
using RalnoRa.Entities.Brazil.Keeta;
using RalnoRa.Entities.Brazil.NinetyNineFood;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Business.Brazil.IFood;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using File = System.IO.File;
using Image = Gtk.Image;
using Action = System.Action;

namespace XRest
{
	internal class ShowChoiceUI : Window
	{
		readonly Gdk.Pixbuf _pixStatusOk;
		readonly Gdk.Pixbuf _pixStatusNotOk;

		/// <summary>
		/// The keys must equal the button names exactly, including the line break in
		/// "IcBox\n(Bina)". Any name that is not listed here always shows the cross icon.
		/// </summary>
		readonly Dictionary<string, IConfig> _configStatus = new Dictionary<string, IConfig>()
		{
			{"IcBox\n(Bina)", new IcBoxConfig(){TerminalId = IniFile.Terminal}},
			{"IFOOD", new IFoodConfig(){SecondaryId = IniFile.Terminal.ToString()}},
			{"PediZap", new PediZapConfig(){SecondaryId = IniFile.Terminal.ToString()}},
			{"AnotaAi", new AnotaAiConfig(){SecondaryId = IniFile.Terminal.ToString()}},
			{"Keeta", new KeetaConfig()},
			{"99Food", new NinetyNineFoodConfig()}
		};
		

		public ShowChoiceUI(Window parent, string title, List<Tuple<string, bool, Action>> buttons) : base(WindowType.Toplevel)
		{
			
			// Both icons are loaded once per window and scaled to 25 units, so each row can reuse
			// them.
			_pixStatusOk = new Gdk.Pixbuf(Constant.PathImageControls + "success.png", ViewUtils.scaleHeight(25), 
				ViewUtils.scaleHeight(25), true);
			
			_pixStatusNotOk = new Gdk.Pixbuf(Constant.PathImageControls + "cross.png", ViewUtils.scaleHeight(25), 
				ViewUtils.scaleHeight(25), true);
			
			this.DefaultWidth = ViewUtils.scale(550);
			
			this.DefaultHeight = ViewUtils.scaleHeight(400);
			
			this.TransientFor = parent;
			
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			
			this.WindowPosition = WindowPosition.Center;
			
			this.Modal = true;
			
			this.Decorated = false;
			
			// Losing focus destroys the window, so clicking outside it works the same as pressing
			// the exit button.
			this.FocusOutEvent += (_, _) => Destroy();

			Build(title, buttons);
			this.ShowWithBackground();
		}
		
		
		private void Build(string title, List<Tuple<string, bool, Action>> buttons)
		{
			var content = new Label(title) { Xalign = 0.5f };
			SkinUtilsUI.Font.SetLabelFont(content, false, SkinUtilsUI.Font.FontSize.H1);
			
			var title1 = new HBox(false, 0);
			title1.PackStart(content, true, true, (uint)ViewUtils.scaleHeight(10));

			// [ Separator ]
			var pdivisor2 = new HBox(false, 0);
			pdivisor2.PackStart(new Gtk.HSeparator(), true, true, (uint)ViewUtils.scaleHeight(10));
			
			var contentBox = new VBox(false, 0)
			{
				BorderWidth = (uint)ViewUtils.scale(10),
                WidthRequest = ViewUtils.scale(530)
			};

			var eventBox = new EventBox();  
			
			for (int i = 0; i < buttons.Count; i++)
			{
				
				// The icon is taken from VerifyConfigIsActive, not from the tuple's bool.
				var (name, status, onClick) = buttons[i];
				var ok = VerifyConfigIsActive(name);
				
				// Linha para este item
				var itemBox = new HBox(false, ViewUtils.scale(20));
				
				// Adiciona a bolinha com o status
				var itemStatus = new Image(ok ? _pixStatusOk : _pixStatusNotOk){ 
					WidthRequest = ViewUtils.scaleHeight(25), HeightRequest = ViewUtils.scaleHeight(25) 
				};
				itemBox.PackStart(itemStatus, false, false, (uint)ViewUtils.scale(10));

				// Label com o nome
				var itemNameLabel = new Label(name)
					{ Xalign = 0f, Yalign = 0.5f};
				itemNameLabel.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scale(12)));
				itemBox.PackStart(itemNameLabel, true, true, (uint)ViewUtils.scale(10));

				// Botão 'Configurar'
				var btnConfigure = new XDctrButtonWT()
				{
					Text = "Configurar",
					Sensitive = true,
					WidthRequest = ViewUtils.scale(100),
					HeightRequest = ViewUtils.scaleHeight(50)
				};
				// The action runs before Destroy, so it can open its own window while this one
				// closes.
				btnConfigure.Clicked += (_) => {
					onClick?.Invoke();
					Destroy();
				};

				itemBox.PackEnd(btnConfigure, false, false, (uint)ViewUtils.scale(10));
				
				contentBox.PackStart(itemBox, false, false, (uint)ViewUtils.scaleHeight(5));
				// Separators go only between rows; three entries, for example, get two separators.
				if (i < buttons.Count - 1)
				{
					var separator = new HSeparator();
					contentBox.PackStart(separator, false, false, (uint)ViewUtils.scaleHeight(5));
				}
				
			}

			eventBox.Add(contentBox);
			eventBox.BorderWidth = (uint)ViewUtils.scale(5);
			
			// Pra ficar branco no fundo
			WidgetUtil.SetBackgroundColor(eventBox, new Gdk.Color(255,255,255));
			
			
			// cria uma moldura
			var frame = new Frame() { 
				ShadowType = ShadowType.None,
				BorderWidth = (uint)ViewUtils.scale(5)
			};
			frame.Add(eventBox);
				
			// Botão fechar
			var exitButton = new XDctrButtonWT(ButtonType.Inative);
			exitButton.Clicked += (_) => Destroy();

			var exitButtonBox = new HBox(false, 0);
			exitButtonBox.PackEnd(exitButton, false, false, (uint)ViewUtils.scale(10));
			
			
			var vbox = new VBox(false, 0);
			vbox.PackStart(title1, false, false, (uint)ViewUtils.scaleHeight(10));
			vbox.PackStart(pdivisor2, false, false, (uint)ViewUtils.scaleHeight(2));
			vbox.PackStart(frame, true, true, (uint)ViewUtils.scaleHeight(2));
			vbox.PackStart(exitButtonBox, false, false, (uint)ViewUtils.scaleHeight(10));
				
			this.Add(vbox);
		}

		private bool VerifyConfigIsActive(string configName)
		{
			// Each lookup creates a new ConfigProvider, one per row.
			if (_configStatus.TryGetValue(configName, out var config))
			{
				var cp = new ConfigProvider();

				// Each case matches the concrete config type and returns its Active flag only when
				// cp.Get succeeds. If Get returns false, the case fails and the result falls
				// through to false.
				switch (config)
				{
					case IcBoxConfig icbox when cp.Get(icbox):
						return icbox.Active;
					
					case IFoodConfig ifood when cp.Get(ifood):
						return ifood.Active;
					
					case PediZapConfig pediZap when cp.Get(pediZap):
						return pediZap.Active;
					
					case AnotaAiConfig anotaAi when cp.Get(anotaAi):
						return anotaAi.Active;
					
					case KeetaConfig keeta when cp.Get(keeta):
						return keeta.Active;
					
					case NinetyNineFoodConfig ninetyNnineFoodConfig when cp.Get(ninetyNnineFoodConfig):
						return ninetyNnineFoodConfig.Active;
					
					default:
						return false;
				}
			}

			return false;
		}
		
	}
}
