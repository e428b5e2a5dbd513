/*
 * Shows a screen holding one large button that displays the configured wait message, and closes
 * the screen when that button is long-pressed. The constructor loads this terminal's configuration
 * before calling Build, so Build can read the font, colours and message from it. ShowAll runs
 * last, so every widget packed by Build is displayed.
 */
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using CONSTANT = RalnoRa.Utils.Constant;
using XRest.Util;

namespace XRest
{
    /// <summary>
    /// Tela de pedido
    /// </summary>
    public class CustomerItemWeightUI : CommonFormUI
    {
        /// <summary>
        /// Filled once in the constructor and read by Build. Build may overwrite its colour arrays,
        /// so the corrected values stay on this config object.
        /// </summary>
        RalnoRa.Business.CustomerItemWeightManager _manager;
        RalnoRa.Entities.CustomerItemWeightConfig _config;

        public CustomerItemWeightUI(Gtk.Window parent)
            : base(parent, 1024, 768, "XRest.CustomerItemWeightUI", Language.Translate(40335))
        {           
            _manager = new RalnoRa.Business.CustomerItemWeightManager();
            // Build reads _config without a null check, so the configuration has to be loaded
            // here, before Build runs.
            _config = _manager.GetConfig(RalnoRa.Utils.IniFile.Terminal);

            Initialize(FormType.EmptyForm, true);

            // constroi a tela
            Build();

            // mostra os componentes da tela
            ShowAll();
        }

        public void Build()
        {
            VBox vbox1 = new Gtk.VBox();

            Gtk.Fixed fixedContainer = new Gtk.Fixed();

            CustomButtonCC buttonMessage = new CustomButtonCC();
            buttonMessage.HeightRequest = ViewUtils.scaleHeight(100);
            buttonMessage.LongPress += Button_LongPress;

            // FontDefinition is parsed as a Pango font description string, and the result styles
            // the message text.
            Pango.FontDescription fontDescription = Pango.FontDescription.FromString(_config.FontDefinition);
            Gdk.Color colorForeground = new Gdk.Color();
            Gdk.Color colorBackground = new Gdk.Color();

            // A colour array that is null, or that does not hold exactly three entries, is
            // replaced, so the index reads below can never go out of range. Gdk colour channels
            // are 16-bit, so 65535 on all three channels gives white.
            if (_config.MessageForegroundColor == null || _config.MessageForegroundColor.Length != 3)
            {
                _config.MessageForegroundColor = new ushort[] { 65535, 65535, 65535 };
            }

            if (_config.MessageBackgroundColor == null || _config.MessageBackgroundColor.Length != 3)
            {
                _config.MessageBackgroundColor = new ushort[] { 255, 255, 255 };
            }

            colorForeground.Red = _config.MessageForegroundColor[0];
            colorForeground.Green = _config.MessageForegroundColor[1];
            colorForeground.Blue = _config.MessageForegroundColor[2];
            colorBackground.Red = _config.MessageBackgroundColor[0];
            colorBackground.Green = _config.MessageBackgroundColor[1];
            colorBackground.Blue = _config.MessageBackgroundColor[2];

            // Draws the wait message centred on the button, using the parsed font and the
            // foreground colour.
            buttonMessage.CurrentItemTextBE = new CustomButtonCC.ItemTextBE(_config.WaitMessage, CustomButtonCC.Position.CenterCenter, true, fontDescription, colorForeground);

            Gtk.HBox hbox2 = new Gtk.HBox();
            hbox2.PackStart(buttonMessage, true, true, 0);

            // The Fixed container is packed to expand and take the spare height, which pushes the
            // message strip, 100 scaled pixels high, to the bottom of the content area.
            this.Content.PackStart(fixedContainer, true, true, 0);
            this.Content.PackStart(hbox2, false, false, 0);
        }

        /// <summary>
        /// A long press on the message button destroys the window. A plain press goes unchanged to
        /// the base handler in OnButtonPressEvent.
        /// </summary>
        void Button_LongPress(CustomButtonCC buttoncc)
        {
            this.Destroy();
        }

        protected override bool OnButtonPressEvent(Gdk.EventButton evnt)
        {
            return base.OnButtonPressEvent(evnt);
        }
    }
}
